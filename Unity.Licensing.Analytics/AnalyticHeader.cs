/*
 * Wraps a dictionary of header values. The dictionary is stored by reference, not copied.
 */
using System.Collections.Generic;

namespace Unity.Licensing.Analytics
{
    public class AnalyticHeader
    {
        public IDictionary<string, object> HeaderData { get; set; }

        public AnalyticHeader(IDictionary<string, object> headerData)
        {
            HeaderData = headerData;
        }
    }
}
