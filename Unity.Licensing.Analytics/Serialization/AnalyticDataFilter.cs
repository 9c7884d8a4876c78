/*
 * Prunes JSON event data to the fields an AnalyticSchema allows, recursing into nested objects and
 * into objects inside arrays. Filter walks the schema and copies matching values.
 * ConvertToJsonElement and ConvertArrayToJsonElement serialize the filtered pieces again into
 * standalone JsonElements, so each rebuilt element outlives the temporary document it was parsed
 * from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Unity.Licensing.Analytics.Serialization
{
    /// <summary>
    /// Filters the provided data based on the schema
    /// </summary>
    public static class AnalyticDataFilter
    {
        /// <summary>
        /// Only keys named in the schema are kept, in schema order, and schema keys missing from
        /// the data, or whose value could not be serialized (Undefined), are skipped. For example,
        /// data {a:1, b:{c:2, d:3}, e:4} with schema {a, b:{c}} gives {a:1, b:{c:2}}.
        /// </summary>
        public static IDictionary<string, JsonElement> Filter(IDictionary<string, JsonElement> msgData, AnalyticSchema schema)
        {
            var dictionary = new Dictionary<string, JsonElement>();
            foreach (var propName in schema.Keys)
            {
                if (msgData.TryGetValue(propName, out var value) && value.ValueKind != JsonValueKind.Undefined)
                {
                    var subSchema = schema[propName];
                    // A null sub-schema keeps the value whole, whatever its kind.
                    if (subSchema == null)
                    {
                        dictionary.Add(propName,value);
                    }
                    else if (value.ValueKind == JsonValueKind.Object)
                    {
                        // A nested schema on an object recurses into it. For example, the value
                        // {c:2, d:3} with sub-schema {c} becomes {c:2}.
                        var filteredDict = Filter(value.EnumerateObject().ToDictionary(p => p.Name, p => p.Value), subSchema);
                        dictionary.Add(propName, ConvertToJsonElement(filteredDict));
                    }
                    else if (value.ValueKind == JsonValueKind.Array){
                        var elementList = new List<JsonElement>();
                        foreach (var jsonElement in value.EnumerateArray())
                        {
                            // Inside arrays, only object elements are filtered by the sub-schema;
                            // numbers, strings, nested arrays and nulls are kept as they are. For
                            // example, [{c:1, d:2}, 5] with sub-schema {c} gives [{c:1}, 5].
                            if (jsonElement.ValueKind == JsonValueKind.Object){
                                var filteredDict = Filter(jsonElement.EnumerateObject().ToDictionary(p => p.Name, p => p.Value), subSchema);
                                elementList.Add(ConvertToJsonElement(filteredDict));
                            }else
                            {
                                elementList.Add(jsonElement.Clone());
                            }
                        }

                        dictionary.Add(propName, ConvertArrayToJsonElement(elementList));
                    }
                    else
                    {
                        // A nested schema on a scalar or null value keeps that value unfiltered.
                        dictionary.Add(propName,value);
                    }
                }
            }

            return dictionary;
        }
        
        static JsonElement ConvertToJsonElement(IDictionary<string, JsonElement> dict)
        {
            // The writer is disposed, which flushes it, before the stream is rewound and parsed.
            // Parsing any earlier would read an incomplete buffer.
            using var ms = new MemoryStream();
            using(var writer = new Utf8JsonWriter(ms))
            {
                writer.WriteStartObject();
                foreach (var kvp in dict)
                {
                    writer.WritePropertyName(kvp.Key);
                    kvp.Value.WriteTo(writer);
                }
                writer.WriteEndObject();
            }
            ms.Position = 0;
            using var document = JsonDocument.Parse(ms);
            // Clone detaches the element from the document, which is disposed when the method
            // returns.
            return document.RootElement.Clone();
        }
        
        static JsonElement ConvertArrayToJsonElement(List<JsonElement> elements)
        {
            using var ms = new MemoryStream();
            using(var writer = new Utf8JsonWriter(ms))
            {
                writer.WriteStartArray();
                foreach (var element in elements)
                {
                    element.WriteTo(writer);
                }
                writer.WriteEndArray();
            }
            ms.Position = 0;
            using var document = JsonDocument.Parse(ms);
            return document.RootElement.Clone();
        }
    }
}
