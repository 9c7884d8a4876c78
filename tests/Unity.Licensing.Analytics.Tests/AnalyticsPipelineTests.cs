/*
 * Runs the analytics pipeline end to end against a local Collector that records HTTP posts. Build
 * writes an in-memory configuration with the export URL and the opt-out and disabled flags, then
 * registers analytics for the "Tests.Analytics" source. The registration adds a common header, a
 * "test.event" schema that allows only Mode, the BigQuery processor and a 30-second scheduled
 * delay. Tests send TestSpans and force flushes, then check the posted body: a header line
 * followed by one filtered line per event. Other tests cover default opt-out with exempt events,
 * spans buffered before init, duration tags seen through a Recorder exporter, and disabled
 * analytics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AnalyticsCollector;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry;
using OpenTelemetry.Trace;
using Unity.Licensing.Analytics.Serialization;
using Xunit;

namespace Unity.Licensing.Analytics.Tests
{
    // The service keeps its source and pre-init buffer in static state, so these tests share one
    // class and run one at a time.
    public class AnalyticsPipelineTests
    {
        /// <summary>
        /// Each span carries the schema key Mode and also MachineName, which no schema allows, so
        /// the posted lines show that filtering happens.
        /// </summary>
        class TestSpan : AnalyticSpanBase
        {
            public TestSpan(string name, string mode) : base(name)
            {
                AddData("Mode", mode);
                AddData("MachineName", "not-in-schema");
            }
        }

        // Records each exported span's mode and whether it carried the duration tag.
        class Recorder : BaseExporter<Activity>
        {
            public readonly List<string> Seen = new List<string>();

            /// <summary>
            /// Records each exported activity as its Mode, a space and whether the duration tag is
            /// present, for example "a True".
            /// </summary>
            public override ExportResult Export(in Batch<Activity> batch)
            {
                foreach (var activity in batch)
                    Seen.Add($"{activity.GetTagItem("Mode")} {activity.GetTagItem(AnalyticSpanBase.DurationKey) != null}");
                return ExportResult.Success;
            }
        }

        /// <summary>
        /// Passing null for optOut or disabled leaves that key without a value, so the
        /// configuration falls back to its default.
        /// </summary>
        static ServiceProvider Build(Collector collector, string optOut, Func<AnalyticBuilder, AnalyticBuilder> configure = null, string disabled = null)
        {
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                [AnalyticConfiguration.BigQueryExportUrlConfigKey] = collector.Url,
                [AnalyticConfiguration.IsAnalyticsOptedOutConfigKey] = optOut,
                [AnalyticConfiguration.IsAnalyticsDisabledConfigKey] = disabled,
            }).Build();
            return new ServiceCollection()
                .AddSingleton<IConfiguration>(config)
                .AddAnalytics((builder, _) => (configure ?? (b => b))(builder
                    .WithSourceName("Tests.Analytics")
                    .WithCommonHeader(new AnalyticHeader(new Dictionary<string, object> { ["AppName"] = "tests", ["BuildNumber"] = 7, ["Built"] = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc) }))
                    .WithEventSchema("test.event", new AnalyticSchema().With("Mode"))
                    .WithBigQueryProcessor()
                    .WithBigQueryScheduledDelay(30_000)))
                .BuildServiceProvider();
        }

        /// <summary>
        /// Skips the header line of each body and reads msg.mode from every event line. A body with
        /// a header and events a and b yields ["a", "b"].
        /// </summary>
        static string[] Modes(Collector collector) => collector.Requests
            .SelectMany(r => r.Body.Split('\n').Skip(1))
            .Select(line => JsonDocument.Parse(line).RootElement.GetProperty("msg").GetProperty("mode").GetString())
            .ToArray();

        [Fact]
        public async Task SpansArePostedAsHeaderLineAndSchemaFilteredEventLines()
        {
            using var collector = new Collector();
            // PrimitiveContext is registered so the string Mode values can be serialized.
            using (var provider = Build(collector, "false", b => { b.CompositeJsonContext.RegisterModule(new PrimitiveContext(new JsonSerializerOptions())); return b; }))
            {
                var analytics = provider.InitAnalytics();
                new TestSpan("test.event", "a").Send();
                new TestSpan("test.event", "b").Send();
                // No schema is registered for "no.schema", so this event is expected to be left
                // out of the post.
                new TestSpan("no.schema", "c").Send();
                // No registered module serializes a Guid, so only that key is dropped.
                var unserializable = new TestSpan("test.event", "d");
                // Replacing the string with a Guid makes this event post as an empty msg, the last
                // expected line.
                unserializable.Activity.SetTag("Mode", Guid.Empty);
                unserializable.Send();
                Assert.True(await analytics.ForceFlush(5000));
            }

            // All four sends are expected in one POST, because the flush exports them together.
            var request = Assert.Single(collector.Requests);
            Assert.Equal("POST", request.Method);
            Assert.StartsWith("application/json", request.ContentType);
            Assert.Equal(new[]
            {
                "{\"common\":{\"appName\":\"tests\",\"buildNumber\":7,\"built\":\"2026-01-02T00:00:00Z\"}}",
                "{\"type\":\"test.event\",\"msg\":{\"mode\":\"a\"}}",
                "{\"type\":\"test.event\",\"msg\":{\"mode\":\"b\"}}",
                "{\"type\":\"test.event\",\"msg\":{}}",
            }, request.Body.Split('\n'));
        }

        [Fact]
        public async Task OptOutByDefaultPostsOnlyExemptEvents()
        {
            using var collector = new Collector();
            // A null opt-out value counts as opted out, so only events on the exempt list are
            // posted.
            using var provider = Build(collector, null, b => b
                .WithEventSchema("exempt.event", new AnalyticSchema().With("Mode"))
                .WithOptOutExemptList(new HashSet<string> { "exempt.event" }));
            var analytics = provider.InitAnalytics();

            new TestSpan("test.event", "a").Send();
            await analytics.ForceFlush(5000);
            // Opted out and not exempt, so even a forced flush posts nothing.
            Assert.Empty(collector.Requests);

            new TestSpan("test.event", "b").Send();
            new TestSpan("exempt.event", "c").Send();
            await analytics.ForceFlush(5000);
            Assert.Single(collector.Requests);
            // Only the exempt event c is posted; b, sent alongside it, is dropped.
            Assert.Equal(new[] { "c" }, Modes(collector));
        }

        [Fact]
        public async Task EventsBeforeInitArePostedOnceAtInit()
        {
            using var collector = new Collector();
            var recorder = new Recorder();
            using var provider = Build(collector, "false", b => b.WithCustomProviderConfiguration((_, _) => recorder));
            var correlationId = ActivityTraceId.CreateRandom();
            // Must run before the span is sent, so the early span is captured and takes this
            // correlation id.
            AnalyticService.SetupCaptureActivitiesBeforeInit("Tests.Analytics", correlationId);

            var early = new TestSpan("test.event", "early");
            early.Send();
            Assert.Equal(correlationId.ToHexString(), early.CorrelationId);
            // Before InitAnalytics the span is only held in the buffer, so nothing is posted yet.
            Assert.Empty(collector.Requests);

            var analytics = provider.InitAnalytics();
            // InitAnalytics itself posts the buffered span, with no ForceFlush.
            Assert.Single(collector.Requests);
            // The buffered span reaches the custom exporter with its duration tag.
            Assert.Equal(new[] { "early True" }, recorder.Seen);
            new TestSpan("test.event", "late").Send();
            await analytics.ForceFlush(5000);
            // The early event is expected once and before the late one across all posts, so it is
            // not sent a second time at the flush.
            Assert.Equal(new[] { "early", "late" }, Modes(collector));
        }

        [Fact]
        public void SpanExportedAtStopCarriesItsDuration()
        {
            using var collector = new Collector();
            var recorder = new Recorder();
            using var provider = Build(collector, "false", b => b.WithCustomProviderConfiguration((tracer, _) =>
            {
                // SimpleActivityExportProcessor exports when the activity stops, so Seen is filled
                // as soon as Send returns, with no flush.
                tracer.AddProcessor(new SimpleActivityExportProcessor(recorder));
                return recorder;
            }));
            provider.InitAnalytics();

            new TestSpan("test.event", "a").Send();
            Assert.Equal(new[] { "a True" }, recorder.Seen);
        }

        [Fact]
        public async Task DisabledAnalyticsStartsNoActivityAndPostsNothing()
        {
            using var collector = new Collector();
            using var provider = Build(collector, "false", disabled: "true");
            var analytics = provider.InitAnalytics();
            var span = new TestSpan("test.event", "a");
            span.Send();

            // With analytics disabled, no Activity is started for the span, and the flush still
            // reports success with no post.
            Assert.Null(span.Activity);
            Assert.True(await analytics.ForceFlush(5000));
            Assert.Empty(collector.Requests);
        }
    }
}
