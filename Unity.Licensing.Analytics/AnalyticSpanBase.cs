using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Unity.Licensing.Analytics
{
    /// <summary>
    /// Base class for analytic spans that can be sent later on.
    ///
    /// Spans are reported with two sets of timestamps.
    /// - One is the time when the span was created and is the normal activity start/stop timestamps. In this class those
    /// are called 'spanStartTime' and 'spanEndTime'.
    /// - The other timestamps are supposed to be the timestamps of the contained spans. In this class this is the 'duration' tag.
    /// </summary>
    public abstract class AnalyticSpanBase : IDisposable
    {
        public const string SpanStartTimeKey = "spanStartTime";
        public const string SpanEndTimeKey = "spanEndTime";
        public const string DurationKey = "duration";
        /// <summary>
        /// Captured when the instance is created, before the constructor body starts the activity.
        /// </summary>
        protected DateTime SpanStartTime { get; } = DateTime.UtcNow;

        public Activity Activity { get; }

        protected AnalyticSpanBase(string name, bool forceNewSpan = false)
        {
            Activity = AnalyticService.StartActivity(name, forceNewSpan);
            AddData(SpanStartTimeKey, SpanStartTime);
        }

        public string CorrelationId => Activity?.RootId;

        long? m_Duration;

        /// <summary>
        /// Milliseconds from construction to Send. Stays null until Send runs.
        /// </summary>
        public long? Duration
        {
            get => m_Duration;
            private set
            {
                m_Duration = value;
                AddData(DurationKey, value);
            }
        }

        protected void AddData(string key, object value)
        {
            Activity?.SetTag(key, value);
        }

        protected void AddData(string key, string value)
        {
            AddData(key, (object)value);
        }

        protected void AddData<T>(string key, IEnumerable<T> value)
        {
            AddData(key, (object)value?.ToList());
        }

        protected void AddContext(string key, string value)
        {
            // The value goes to baggage rather than tags, so child activities see it. The first
            // value for a key wins.
            AnalyticService.SetTraceContext(Activity, key, value);
        }

        public virtual void Send()
        {
            var spanEndTime = DateTime.UtcNow;
            AddData(SpanEndTimeKey, DateTime.UtcNow);
            // Convert.ToInt64 rounds ties to even: 1234.5 ms gives 1234 and 1235.5 ms gives 1236.
            // The duration tag is set before Stop, so processors that export at stop see it.
            Duration = Convert.ToInt64((spanEndTime - SpanStartTime).TotalMilliseconds);
            Activity?.Stop();
            Activity?.Dispose();
        }

        /// <summary>
        /// A using block sends the span when it ends.
        /// </summary>
        public void Dispose()
        {
            Send();
        }
    }
}
