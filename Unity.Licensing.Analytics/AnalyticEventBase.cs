/*
 * Base for events that start an activity when constructed, add tags through AddData, and stop it
 * in Send. Every member tolerates a null Activity, so the event does nothing when StartActivity
 * returns null.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Unity.Licensing.Analytics
{
    public abstract class AnalyticEventBase
    {
        public Activity Activity { get; }

        public AnalyticEventBase(string name)
        {
            Activity = AnalyticService.StartActivity(name);
        }

        public string CorrelationId => Activity?.RootId;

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
            // ToList runs a lazy query now, so the tag holds its values as of this call.
            AddData(key, (object)value?.ToList());
        }

        public virtual void Send()
        {
            Activity?.Stop();
            Activity?.Dispose();
        }
    }
}
