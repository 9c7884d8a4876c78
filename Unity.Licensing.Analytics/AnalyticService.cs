/*
 * Owns the activity source and tracer provider that record analytics spans, and replays spans
 * recorded before it existed. SetupCaptureActivitiesBeforeInit can be called early: it creates the
 * static source and a listener that buffers every activity started on that source while
 * s_IsInitialized is false. The constructor replaces the source, builds the tracer provider, sets
 * s_IsInitialized and sends buffered, already stopped activities to each exporter. Source,
 * CorrelationId, the listener and the buffer are static, so StartActivity works without an
 * instance, and Dispose resets them for the whole process.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using OpenTelemetry;
using OpenTelemetry.Trace;

namespace Unity.Licensing.Analytics
{
    public class AnalyticService : IAnalyticService, IDisposable
    {
        private static Version s_AnalyticVersion = new Version("1.0");
        private static bool s_IsInitialized = false;
        /// <summary>
        /// Keyed by Activity.Id. The buffer is filled only while s_IsInitialized is false.
        /// </summary>
        private static ConcurrentDictionary<string, Activity> s_AccumulatedActivities = new ConcurrentDictionary<string, Activity>();

        static ActivitySource Source { get; set; }
        static ActivityTraceId CorrelationId { get; set; }
        TracerProvider m_TracerProvider;
        static ActivityListener s_ActivityListener;
        readonly System.Collections.Generic.IList<BaseExporter<Activity>> m_Exporters;
        readonly EventHandler m_ProcessExitHandler;
        bool m_Disposed;

        public static void SetupCaptureActivitiesBeforeInit(string sourceName, ActivityTraceId correlationId)
        {
            // Only the first call takes effect, so later calls keep the first source name and
            // correlation id.
            if (s_ActivityListener != null)
                return;

            CorrelationId = correlationId;
            Source ??= new ActivitySource(sourceName, s_AnalyticVersion.ToString());
            
            // AllData makes every activity of this source get created and recorded even before a
            // tracer provider exists. The buffer therefore receives real Activity objects instead
            // of nulls.
            s_ActivityListener = new ActivityListener
            {
                ShouldListenTo = activitySource => activitySource.Name == sourceName,
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.AllData,
                ActivityStarted = activity =>
                {
                    // Activities started after initialization are not buffered; the tracer
                    // provider's processors handle them instead.
                    if (!s_IsInitialized && !string.IsNullOrEmpty(activity.Id))
                    {
                        s_AccumulatedActivities.AddOrUpdate(activity.Id, activity, (key, existingValue) => activity);
                    }
                },
                ActivityStopped = activity => {}
            };
            ActivitySource.AddActivityListener(s_ActivityListener);
        }

        public AnalyticService(TracerProviderBuilder tracerProviderBuilder, System.Collections.Generic.IList<BaseExporter<Activity>> exporters, string sourceName, ActivityTraceId correlationId = default)
        {
            // This is assigned unconditionally and replaces any source created by
            // SetupCaptureActivitiesBeforeInit.
            Source = new ActivitySource(sourceName, s_AnalyticVersion.ToString());
            m_Exporters = exporters;
            CorrelationId = correlationId;

            // Pending spans are flushed when the process exits, even if Dispose is never called.
            // Dispose removes the handler.
            m_ProcessExitHandler = (sender, e) => { FlushAndShutDown(); };
            AppDomain.CurrentDomain.ProcessExit += m_ProcessExitHandler;
            // A null builder, as when analytics is disabled, leaves m_TracerProvider null. The
            // null-conditional calls in the flush and shutdown paths then report true.
            m_TracerProvider = tracerProviderBuilder?.Build();
            // The flag is set before the replay, so activities started during the replay are not
            // added to the buffer being exported.
            s_IsInitialized = true;
            SendPreInitAnalytics();
        }

        /// <summary>
        /// For example, with three buffered activities of which two are stopped, each exporter gets
        /// a batch of two, and afterwards only the running one stays buffered. With no exporters,
        /// nothing is exported or removed.
        /// </summary>
        private void SendPreInitAnalytics()
        {
            Activity[] preInitActivities = null;
            foreach (var exporter in m_Exporters)
            {
                if (s_AccumulatedActivities == null)
                    break;
                
                if (s_AccumulatedActivities.Count == 0)
                    return;

                // Only stopped activities are replayed, and running ones stay buffered. Every
                // exporter receives the same activities, which are removed after the replay.
                preInitActivities ??= s_AccumulatedActivities.Values.Where(x => x.IsStopped).ToArray();
                var aggregatedActivities = new Batch<Activity>(preInitActivities, preInitActivities.Length);

                if (aggregatedActivities.Count > 0)
                    exporter.Export(in aggregatedActivities);
            }

            foreach (var activity in preInitActivities ?? Array.Empty<Activity>())
                s_AccumulatedActivities.TryRemove(activity.Id, out _);
        }

        public static Activity StartActivity(string name, bool forceNewSpan = false)
        {
            if (Source == null)
            {
                return null;
            }

            // A new root is made when there is no ambient activity or when forceNewSpan is set.
            // Otherwise the activity nests under Activity.Current.
            var spanToCreate = Activity.Current == null | forceNewSpan;

            Activity activity = null;
            
            if (spanToCreate && CorrelationId != default)
            {
                // The parent context carries the correlation id as its trace id, with an empty
                // span id. Every such root span therefore shares that trace id.
                activity = Source.StartActivity(name, ActivityKind.Internal, parentContext: new ActivityContext(CorrelationId, default, ActivityTraceFlags.Recorded));
            }
            else
            {
                // Falls back to the ambient parent, or to a fresh trace when no correlation id was
                // set. The result is null when no listener samples this source.
                activity = Source.StartActivity(name, ActivityKind.Internal);
            }

            return activity;
        }
        
        /// <summary>
        /// Only the first value for a key is kept. A key already in the baggage of the activity or
        /// of one of its parents is left unchanged. A null value or a null activity changes
        /// nothing.
        /// </summary>
        public static void SetTraceContext(Activity activity, string key, string value)
        {
            if (value == null)
                return;

            if (activity?.GetBaggageItem(key) == null)
                activity?.AddBaggage(key, value);
        }

        public Task<bool> ForceFlush(int timeoutMilliseconds = Timeout.Infinite)
        {
            // Runs the blocking flush on a thread-pool thread. With no provider, the result is
            // true.
            return Task.Run(() => m_TracerProvider?.ForceFlush(timeoutMilliseconds) ?? true);
        }

        public bool ShutDown(int timeoutMilliseconds = Timeout.Infinite)
        {
            return FlushAndShutDown(timeoutMilliseconds);
        }

        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }

            try
            {
                // The handler is removed first, so process exit does not flush a second time after
                // disposal.
                AppDomain.CurrentDomain.ProcessExit -= m_ProcessExitHandler;
                FlushAndShutDown();

                using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(500));
                // Provider disposal gets 500 ms. On timeout, Wait throws and is swallowed, and
                // cleanup continues while that task keeps running; the provider is disposed only
                // there.
                try
                {
                    Task.Run(() => { m_TracerProvider?.Dispose(); }).Wait(cts.Token);
                }
                catch (OperationCanceledException)
                {
                }

                if (s_ActivityListener != null)
                {
                    s_ActivityListener.Dispose();
                    s_ActivityListener = null;
                }

                Source?.Dispose();
                Source = null;
                s_AccumulatedActivities?.Clear();
                // m_Exporters is the list passed in (the builder's Exporters under AddAnalytics),
                // so clearing it empties that list too.
                m_Exporters?.Clear();
                s_IsInitialized = false;
                CorrelationId = default;
            }
            finally
            {
                m_Disposed = true;
            }
        }

        public bool FlushAndShutDown(int timeoutMilliseconds = Timeout.Infinite)
        {
            // Disposing the ambient activity stops it, so the processors record it before the
            // flush.
            Activity.Current?.Dispose();
            m_TracerProvider?.ForceFlush(timeoutMilliseconds);
            return m_TracerProvider?.Shutdown(timeoutMilliseconds) ?? true;
        }
    }
}
