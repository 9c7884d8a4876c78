using System.Collections.Generic;
using System.Text.Json.Serialization;
using Unity.Licensing.Analytics.Exporters;

namespace Unity.Licensing.Analytics.Serialization
{
    /// <summary>
    /// Source-generated metadata for the exporter's payload. The header's common data is an
    /// object, so its dictionary and the usual value types are listed too.
    /// </summary>
    [JsonSerializable(typeof(BigQueryExporter.AnalyticData))]
    [JsonSerializable(typeof(BigQueryExporter.BigqueryAnalyticHeader))]
    [JsonSerializable(typeof(Dictionary<string, object>))]
    [JsonSerializable(typeof(string))]
    [JsonSerializable(typeof(int))]
    [JsonSerializable(typeof(long))]
    [JsonSerializable(typeof(double))]
    [JsonSerializable(typeof(bool))]
    internal partial class BigQueryExporterJsonContext : JsonSerializerContext
    {
    }
}
