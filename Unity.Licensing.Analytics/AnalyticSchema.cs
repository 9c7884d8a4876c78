/*
 * A tree of fields to keep. A null value marks a leaf that is kept whole, and a nested schema
 * keeps only the sub-fields it lists. Adding the same name twice throws.
 */
using System.Collections.Generic;

namespace Unity.Licensing.Analytics
{
    public class AnalyticSchema : Dictionary<string, AnalyticSchema>
    {
        public AnalyticSchema With(string name)
        {
            Add(name, null);
            return this;
        }
        public AnalyticSchema WithNested(string name, AnalyticSchema subSchema)
        {
            Add(name, subSchema);
            return this;
        }

        public AnalyticSchema ShallowCopy()
        {
            return (AnalyticSchema) MemberwiseClone();
        }
    }
}
