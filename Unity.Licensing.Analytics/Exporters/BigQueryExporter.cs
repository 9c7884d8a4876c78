/*
 * Sends batches of OpenTelemetry Activity objects to an HTTP endpoint as newline-delimited JSON.
 * Export returns at once when analytics is disabled; otherwise SendData keeps only the activities
 * whose event name passes the opt-out check and has a schema. For each kept activity it turns the
 * tags and baggage into JSON elements, filters them against the schema, and posts one header line
 * followed by one line per event. The header is serialized on the first batch that has entries and
 * reused after that. A value that cannot be serialized does not fail the batch, but any error
 * while building or sending the request returns Failure for the whole batch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using OpenTelemetry;
using Unity.Licensing.Analytics.Serialization;

namespace Unity.Licensing.Analytics.Exporters
{
    public class BigQueryExporter : BaseExporter<Activity>
    {
        /// <summary>
        /// When this tag holds a string, it names the event in place of OperationName, both for the
        /// schema lookup and for the Type written out.
        /// </summary>
        public const string EventNameTagKey = "bigQuery.event.name";
        private const string k_ContentTypeApplicationJson = "application/json";

        /// <summary>
        /// One output line. It is written with the camel-case options, so it appears as {"type":
        /// ..., "msg": {...}}, and keys inside Msg are camel-cased too: "EventName" becomes
        /// "eventName".
        /// </summary>
        public class AnalyticData
        {
            public string Type { get; set; }
            public IDictionary<string, JsonElement> Msg { get; set; }
        }

        private readonly IAnalyticConfiguration m_Configuration;
        private readonly HttpClient m_HttpClient;
        private readonly ILogger m_Logger;
        /// <summary>
        /// Maps event names to schemas; an event with no entry is never sent.
        /// </summary>
        private IDictionary<string, AnalyticSchema> m_EventPropertySchemas;
        /// <summary>
        /// Event names that are still sent when the user has opted out.
        /// </summary>
        private ISet<string>                        m_OptOutExemptList;
        private Lazy<string>                        m_SerializedBigqueryHeader;
        private CompositeJsonContext                m_CompositeJsonContext;
        private BigQueryExporterJsonContext         m_BigQueryExporterJsonContext;

        public BigQueryExporter(
            ILogger<BigQueryExporter> logger,
            IAnalyticConfiguration config,
            HttpClient httpClient,
            CompositeJsonContext compositeJsonContext,
            Lazy<AnalyticHeader> header,
            ISet<string> optOutExemptList,
            IDictionary<string, AnalyticSchema> eventPropertySchemas)
        {
            m_CompositeJsonContext     = compositeJsonContext;
            m_Logger                   = logger;
            m_Configuration            = config;
            m_HttpClient               = httpClient;
            m_OptOutExemptList         = optOutExemptList;
            m_EventPropertySchemas     = eventPropertySchemas;
            // Gives the context its own copy of the static SerializerOptions instead of binding
            // the shared instance.
            m_BigQueryExporterJsonContext = new BigQueryExporterJsonContext(new JsonSerializerOptions(SerializerOptions));
            // The header is read only when the first non-empty batch is sent; a null Lazy or a
            // null header yields a null line.
            m_SerializedBigqueryHeader = new Lazy<string>(() => BuildHeader(header?.Value));
        }

        public override ExportResult Export(in Batch<Activity> batch)
        {
            // Reports Success, so the batch counts as handled and no request is made.
            if (m_Configuration.IsAnalyticsDisabled)
                return ExportResult.Success;

            // Keeps the outgoing HTTP call from being instrumented and recorded as new activities
            // while the batch is exported.
            using var suppressInstrumentationScope = SuppressInstrumentationScope.Begin();
            return SendData(batch);
        }

        private ExportResult SendData(Batch<Activity> batch)
        {
            try
            {
                var bigQueryEntries = new List<AnalyticData>();
                foreach (var activity in batch)
                {
                    if (CheckIfShouldSendAndTryGetSchema(activity, out AnalyticSchema schema))
                    {
                        bigQueryEntries.Add(CreateAnalyticData(activity, m_CompositeJsonContext, schema));
                    }
                }

                // When no activity passed the checks, no request is sent.
                if (!bigQueryEntries.Any())
                    return ExportResult.Success;

                // The body is the header, then the events, joined by "\n": header H with events A
                // and B gives "H\nA\nB". A null header counts as empty, giving "\nA\nB".
                var serialized = string.Join("\n", new[]
                    {
                        m_SerializedBigqueryHeader.Value,
                        string.Join("\n", bigQueryEntries.Select(x => JsonSerializer.Serialize(x, m_BigQueryExporterJsonContext.Options))),
                    }
                );
                
                using var message = new HttpRequestMessage(HttpMethod.Post, m_Configuration.BigQueryExportUrl)
                {
                    Content    = new StringContent(serialized, Encoding.UTF8, k_ContentTypeApplicationJson)
                };

                m_Logger.LogTrace($"Sending [{message.Method}] event to [{m_Configuration.BigQueryExportUrl}{message.RequestUri}]:\n{serialized}");
                // Blocks on the async send. EnsureSuccessStatusCode throws on a non-success
                // status, so the catch below turns that status into Failure.
                m_HttpClient.SendAsync(message).ConfigureAwait(false).GetAwaiter().GetResult().EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                // Any exception thrown in the block above, an error status included, discards the
                // whole batch as Failure.
                m_Logger.LogError(e.Message);
                return ExportResult.Failure;
            }

            return ExportResult.Success;
        }
        
        private bool CheckIfShouldSendAndTryGetSchema(Activity activity, out AnalyticSchema schema)
        {
            schema = null;
            var operationName = activity.GetTagItem(EventNameTagKey) as string ?? activity.OperationName;
            // The || and && short-circuit. If the user opted out and "x" is not exempt, the result
            // is false with no lookup and schema stays null. If the user did not opt out but has
            // no schema for "x", the result is also false.
            return (m_OptOutExemptList.Contains(operationName) || !m_Configuration.IsOptedOut) && m_EventPropertySchemas.TryGetValue(operationName, out schema);
		}

        /// <summary>
        /// Relaxed escaping leaves characters such as '&lt;' and non-ASCII text unescaped. Property
        /// names and dictionary keys are camel-cased.
        /// </summary>
        public static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions()
        {
            Encoder               = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            PropertyNamingPolicy  = JsonNamingPolicy.CamelCase,
            DictionaryKeyPolicy   = JsonNamingPolicy.CamelCase,
        };
        
        /// <summary>
        /// Wraps the header data under one property, serialized as {"common": ...}.
        /// </summary>
        public class BigqueryAnalyticHeader
        {
            public object Common { get; set; }
        }
        
        private string BuildHeader(AnalyticHeader header = null)
        {
            // A missing header or an empty HeaderData gives no header line.
            if (header == null || !header.HeaderData.Any())
                return null;
            
            return JsonSerializer.Serialize(new BigqueryAnalyticHeader
            {
                Common = header.HeaderData,
            }, m_BigQueryExporterJsonContext.BigqueryAnalyticHeader);
        }

        private AnalyticData CreateAnalyticData(Activity activity, CompositeJsonContext context, AnalyticSchema schema)
        {
            var originalEvent = new Dictionary<string, JsonElement>();
            foreach (var tagObject in activity.TagObjects)
            {
                originalEvent[tagObject.Key] = SerializeWithFallback(tagObject.Value, tagObject.Key, context);
            }
            // Baggage is written after the tags, so a baggage item with the same key as a tag
            // replaces the tag's value.
            foreach (var keyValue in activity.Baggage)
            {
                originalEvent[keyValue.Key] = SerializeWithFallback(keyValue.Value, keyValue.Key, context);
            }

            IDictionary<string, JsonElement> filteredEvent = AnalyticDataFilter.Filter(originalEvent, schema);

            return new AnalyticData
            {
                Type = activity.GetTagItem(EventNameTagKey) as string ?? activity.OperationName,
                Msg = filteredEvent
            };
        }
        
        /// <summary>
        /// When any context is registered, serialization uses the value's runtime type. A null
        /// value then throws on GetType and ends up as default. The reflection path instead writes
        /// JSON null.
        /// </summary>
        private JsonElement SerializeWithFallback(object value, string key, CompositeJsonContext context)
        {
            try
            {
                // Any context registered source generated serialization will be used
                // Fallback to reflection based serialization
                return context.Contexts.Any() ? JsonSerializer.SerializeToElement(value, value.GetType(), context) : JsonSerializer.SerializeToElement(value, SerializerOptions);
            }
            catch (Exception e)
            {
                m_Logger.LogDebug($"Fallback serialization failed for key [{key}]: {e.Message}");
                // default(JsonElement) has ValueKind Undefined, and AnalyticDataFilter drops the
                // key from the event.
                return default;
            }
        }
    }
}
