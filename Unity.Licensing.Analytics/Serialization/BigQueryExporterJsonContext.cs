using System.Collections.Generic;
using System.Text.Json.Serialization;
using Unity.Licensing.Analytics.Exporters;

namespace Unity.Licensing.Analytics.Serialization
{
    /// <summary>
    /// Source-generated metadata for the exporter's payload. The header's common data is an
    /// object, so its dictionary and the value types PrimitiveContext knows are listed too.
    /// </summary>
    [JsonSerializable(typeof(BigQueryExporter.AnalyticData))]
    [JsonSerializable(typeof(BigQueryExporter.BigqueryAnalyticHeader))]
    [JsonSerializable(typeof(Dictionary<string, object>))]
    [JsonSerializable(typeof(string))]
    [JsonSerializable(typeof(int))]
    [JsonSerializable(typeof(long))]
    [JsonSerializable(typeof(double))]
    [JsonSerializable(typeof(bool))]
    [JsonSerializable(typeof(System.DateTime))]
    [JsonSerializable(typeof(IEnumerable<string>))]
    [JsonSerializable(typeof(List<string>))]
    [JsonSerializable(typeof(string[]))]
    internal partial class BigQueryExporterJsonContext : JsonSerializerContext
    {
    }
}
