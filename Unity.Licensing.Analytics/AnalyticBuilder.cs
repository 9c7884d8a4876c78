/*
 * Collects analytics settings through chained With calls and turns them into an OpenTelemetry
 * tracer provider builder. Each With method stores one value and returns the same builder, so the
 * calls can come in any order before BuildTraceProvider. BuildTraceProvider reads
 * IAnalyticConfiguration from the service provider and returns null when analytics is disabled.
 * Otherwise it adds the BigQuery batch processor and any custom exporter, and records each
 * exporter in Exporters. The DI registration passes Header, CompositeJsonContext, OptOutExemptList
 * and EventsSchemaProperties to the BigQuery exporter when it is constructed, so the exporter gets
 * the objects held at that moment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using Unity.Licensing.Analytics.Exporters;
using Unity.Licensing.Analytics.Serialization;
using JsonSerializerOptions = System.Text.Json.JsonSerializerOptions;

namespace Unity.Licensing.Analytics
{
    public class AnalyticBuilder
    {
        private readonly IServiceProvider m_ServiceProvider;
        private bool m_IsBigQueryProcessorEnabled = false;
        /// <summary>
        /// This delay is used only after WithBigQueryProcessor has been called. It is 5000 ms
        /// unless WithBigQueryScheduledDelay sets another value.
        /// </summary>
        private int m_BigQueryScheduledDelayMilliseconds = 5000;
        /// <summary>
        /// An optional hook that may add its own processors to the tracer builder. The exporter it
        /// returns is appended to Exporters, so it also receives the activities that
        /// AnalyticService replays from before initialization.
        /// </summary>
        private Func<TracerProviderBuilder, IServiceProvider, BaseExporter<Activity>> m_ConfigureProvider;

        /// <summary>
        /// These are the shared base options: camel-case names for properties and dictionary keys,
        /// and relaxed escaping. Consumers get copies made with the copy constructor, so this
        /// static instance is never handed out directly.
        /// </summary>
        private static JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
            DictionaryKeyPolicy = System.Text.Json.JsonNamingPolicy.CamelCase
        };

        public Lazy<AnalyticHeader> Header { get; private set; }

        public string SourceName { get; private set; }

        public ActivityTraceId CorrelationId { get; private set; }

        public IConfiguration CustomConfiguration { get; set; }

        public CompositeJsonContext CompositeJsonContext { get; private set; } = new(new JsonSerializerOptions(SerializerOptions));
        public IDictionary<string, AnalyticSchema> EventsSchemaProperties { get; set; } = new Dictionary<string, AnalyticSchema>();
        public IList<BaseExporter<Activity>> Exporters { get; set; } = new List<BaseExporter<Activity>>();
        /// <summary>
        /// Given to the BigQueryExporter when it is constructed. WithOptOutExemptList replaces this
        /// set; it does not merge into it.
        /// </summary>
        public ISet<string> OptOutExemptList { get; private set; } = new HashSet<string>();

        public AnalyticBuilder(IServiceProvider serviceProvider)
        {
            m_ServiceProvider = serviceProvider;
        }

        public AnalyticBuilder WithOptOutExemptList(ISet<string> events)
        {
            OptOutExemptList = events;
            return this;
        }

        public AnalyticBuilder WithConfiguration(IConfiguration conf)
        {
            CustomConfiguration = conf;
            return this;
        }

        public AnalyticBuilder WithCorrelationId(ActivityTraceId correlationId)
        {
            CorrelationId = correlationId;
            return this;
        }

        public AnalyticBuilder WithSourceName(string sourceName)
        {
            SourceName = sourceName;
            return this;
        }

        public AnalyticBuilder WithCommonHeader(Lazy<AnalyticHeader> headerData)
        {
            Header = headerData;
            return this;
        }

        /// <summary>
        /// Wraps an existing header in a Lazy whose Value is that same instance. Both overloads
        /// therefore expose one Lazy&lt;AnalyticHeader&gt; shape to the exporter.
        /// </summary>
        public AnalyticBuilder WithCommonHeader(AnalyticHeader headerData)
        {
            Header = new Lazy<AnalyticHeader>(headerData);
            return this;
        }

        public AnalyticBuilder WithEventSchema(string eventName, AnalyticSchema schema)
        {
            // Dictionary.Add throws ArgumentException if the same event name is registered twice.
            EventsSchemaProperties.Add(eventName, schema);
            return this;
        }

        public AnalyticBuilder WithBigQueryProcessor()
        {
            m_IsBigQueryProcessorEnabled = true;
            return this;
        }

        public AnalyticBuilder WithBigQueryScheduledDelay(int scheduledDelayMilliseconds)
        {
            m_BigQueryScheduledDelayMilliseconds = scheduledDelayMilliseconds;
            return this;
        }

        public AnalyticBuilder WithCustomProviderConfiguration(Func<TracerProviderBuilder, IServiceProvider, BaseExporter<Activity>> configureProvider)
        {
            m_ConfigureProvider = configureProvider;
            return this;
        }

        public TracerProviderBuilder BuildTraceProvider()
        {
            if(CompositeJsonContext.Contexts.Any())
            {
                CompositeJsonContext.RegisterModule(new PrimitiveContext(new JsonSerializerOptions(SerializerOptions)));
            }

            // Under AddAnalytics, this configuration is built from CustomConfiguration, or from
            // the host IConfiguration when none was set.
            var config = m_ServiceProvider.GetService<IAnalyticConfiguration>();
            if (config.IsAnalyticsDisabled)
            {
                // The method returns null here, so callers such as AnalyticService must accept a
                // null builder.
                return null;
            }

            var tracerBuilder = Sdk.CreateTracerProviderBuilder()
                .SetResourceBuilder(ResourceBuilder.CreateDefault().AddService("Licensing.Analytic"))
                .AddSource(SourceName);

            if (m_IsBigQueryProcessorEnabled)
            {
                // Resolving the exporter from DI reads this builder's header, exempt list and
                // schemas. The batch processor exports once per scheduled delay or when a batch
                // fills, not each time a span stops.
                var bigQueryExporter = m_ServiceProvider.GetService<BigQueryExporter>();
                Exporters.Add(bigQueryExporter);
                var batchProcessor = new BatchActivityExportProcessor(bigQueryExporter, scheduledDelayMilliseconds: m_BigQueryScheduledDelayMilliseconds);
                tracerBuilder.AddProcessor(batchProcessor);
            }

            if (m_ConfigureProvider != null)
            {
                Exporters.Add(m_ConfigureProvider.Invoke(tracerBuilder, m_ServiceProvider));
            }

            // These are process-wide statics. Every Activity created afterwards uses W3C ids,
            // which match the ActivityTraceId that StartActivity uses as its parent trace. They
            // are set only when analytics is enabled.
            Activity.DefaultIdFormat = ActivityIdFormat.W3C;
            Activity.ForceDefaultIdFormat = true;
            return tracerBuilder;
        }
    }
}
