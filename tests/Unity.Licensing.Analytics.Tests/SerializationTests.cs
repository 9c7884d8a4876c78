/*
 * Unit tests for schema filtering of JSON event data, type lookup in CompositeJsonContext, and how
 * AnalyticConfiguration parses opt-out, disabled, URL and delay settings with their fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Unity.Licensing.Analytics.Serialization;
using Xunit;

namespace Unity.Licensing.Analytics.Tests
{
    public class SerializationTests
    {
        [Fact]
        public void FilterKeepsSchemaKeysInNestedObjectsAndArrays()
        {
            var data = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(
                "{\"e\":4,\"a\":1,\"b\":{\"c\":2,\"d\":3},\"f\":[{\"c\":5,\"d\":6},7],\"g\":8}");
            // Schema: top-level a, nested c under b, f and g, and a key named missing that the
            // data lacks.
            var schema = new AnalyticSchema().With("a")
                .WithNested("b", new AnalyticSchema().With("c"))
                .WithNested("f", new AnalyticSchema().With("c"))
                .WithNested("g", new AnalyticSchema().With("c"))
                .With("missing");

            // e is dropped and a kept. b shrinks to c, and the objects in f shrink to c while the
            // number 7 stays. g is a number, so it is kept whole despite its nested schema.
            // missing is not added.
            Assert.Equal("{\"a\":1,\"b\":{\"c\":2},\"f\":[{\"c\":5},7],\"g\":8}",
                JsonSerializer.Serialize(AnalyticDataFilter.Filter(data, schema)));
        }

        [Fact]
        public void CompositeContextServesOnlyRegisteredModuleTypes()
        {
            var composite = new CompositeJsonContext(new JsonSerializerOptions());
            // With no module registered, the composite resolves no type info, not even for string.
            Assert.Null(composite.GetTypeInfo(typeof(string)));

            composite.RegisterModule(new PrimitiveContext(new JsonSerializerOptions()));
            // After PrimitiveContext is registered, a List<string> serializes through the
            // composite.
            Assert.Equal("[\"a\",\"b\"]", JsonSerializer.SerializeToElement(new List<string> { "a", "b" }, typeof(List<string>), composite).GetRawText());
            // Guid is still unresolved, because no registered module covers it.
            Assert.Null(composite.GetTypeInfo(typeof(Guid)));
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("false", false)]
        [InlineData("no", true)]
        public void OptOutHoldsUnlessSetToFalse(string value, bool optedOut)
        {
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                [AnalyticConfiguration.IsAnalyticsOptedOutConfigKey] = value,
            }).Build();
            Assert.Equal(optedOut, new AnalyticConfiguration(config).IsOptedOut);
        }

        [Fact]
        public void UnsetOrUnparsableSettingsFallBackToDefaults()
        {
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                [AnalyticConfiguration.BigQueryExportUrlConfigKey] = "",
                [AnalyticConfiguration.BigQueryScheduledDelayMillisecondsConfigKey] = "soon",
                [AnalyticConfiguration.IsAnalyticsDisabledConfigKey] = "1",
            }).Build();
            var configuration = new AnalyticConfiguration(config);

            Assert.Equal(new AnalyticConfiguration(null).BigQueryExportUrl, configuration.BigQueryExportUrl);
            Assert.Equal(5000, configuration.BigQueryScheduledDelayMilliseconds);
            Assert.False(configuration.IsAnalyticsDisabled);
        }
    }
}
