/*
 * Supplies System.Text.Json contracts for nine types: string, int, long, bool, double, DateTime,
 * IEnumerable<string>, List<string> and string[]. A lookup through Options reaches the explicit
 * IJsonTypeInfoResolver.GetTypeInfo, which matches the requested type exactly and calls its
 * Create_ method. Each Create_ method first looks for a matching converter in the options and
 * builds the built-in contract only when none is found; in both cases it marks this context as the
 * originating resolver. The typed properties fetch their contract from Options on first read and
 * cache it. RegisterTypes adds the same nine types to a JsonTypeRegistry through the
 * IContextModule interface.
 */
#pragma warning disable 219, 162

namespace Unity.Licensing.Analytics.Serialization
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    
    /// <summary>
    /// Each attribute names a type this context resolves. The list matches the branches of the
    /// explicit GetTypeInfo and the calls in RegisterTypes.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(string))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(int))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(long))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(bool))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(double))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.DateTime))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.IEnumerable<global::System.String>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::System.String>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.String[]))]
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "8.0.12.31117")]
    public class PrimitiveContext : JsonSerializerContext, IContextModule<PrimitiveContext>, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Shared default options. Default wraps a copy of them, and GeneratedSerializerOptions
        /// returns this instance itself.
        /// </summary>
        private static readonly global::System.Text.Json.JsonSerializerOptions s_defaultOptions = new();
        /// <summary>
        /// The default <see cref="JsonSerializerContext"/> associated with a default <see cref="JsonSerializerOptions"/> instance.
        /// </summary>
        public static PrimitiveContext Default { get; } = new PrimitiveContext(new JsonSerializerOptions(s_defaultOptions));
        /// <summary>
        /// Creates a new <see cref="JsonSerializerContext"/> instance by using the options instance provided.
        /// </summary>
        public static PrimitiveContext Create(JsonSerializerOptions options)
        {
            // Binds the given options to a new context instead of the default copy.
            return new PrimitiveContext(options);
        }
        /// <summary>
        /// Same nine types as the attributes and the resolver branches, in a different order. A
        /// type added to one list and not the others resolves in one place but not another.
        /// </summary>
        public void RegisterTypes(JsonTypeRegistry registry)
        {
            registry.AddType<string>();
            registry.AddType<int>();
            registry.AddType<bool>();
            registry.AddType<double>();
            registry.AddType<global::System.DateTime>();
            registry.AddType<long>();
            registry.AddType<global::System.Collections.Generic.IEnumerable<global::System.String>>();
            registry.AddType<global::System.Collections.Generic.List<global::System.String>>();
            registry.AddType<global::System.String[]>();
        }
        /// <summary>
        /// Null until Boolean is first read, then it holds the contract Options returned.
        /// </summary>
        private JsonTypeInfo<bool>? _Boolean;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<bool> Boolean
        {
            // Options.GetTypeInfo goes through the options' resolver chain. When this context is
            // the resolver, that chain ends in Create_Boolean. Later reads return the cached
            // instance.
            get => _Boolean ??= (JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool));
        }

        private JsonTypeInfo<bool> Create_Boolean(JsonSerializerOptions options)
        {
            // A converter in options.Converters that accepts bool takes precedence over the
            // built-in BooleanConverter.
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out JsonTypeInfo<bool> jsonTypeInfo))
            {

                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<bool>(options, JsonMetadataServices.BooleanConverter);
            }

            // Records this context as the resolver that produced the contract.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<double>? _Double;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<double> Double
        {
            // Same lazy caching as Boolean, keyed on typeof(double).
            get => _Double ??= (JsonTypeInfo<double>)Options.GetTypeInfo(typeof(double));
        }

        private JsonTypeInfo<double> Create_Double(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<double>(options, out JsonTypeInfo<double> jsonTypeInfo))
            {

                // Without a custom converter, doubles use the built-in converter, and number
                // handling comes from the options.
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<double>(options, JsonMetadataServices.DoubleConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<global::System.Collections.Generic.IEnumerable<global::System.String>>? _IEnumerableString;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IEnumerable<global::System.String>> IEnumerableString
        {
            // Only an exact IEnumerable<string> request resolves here. For example, a LINQ
            // iterator passed by its runtime type is a different type and does not match.
            get => _IEnumerableString ??= (JsonTypeInfo<global::System.Collections.Generic.IEnumerable<global::System.String>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IEnumerable<global::System.String>));
        }

        private JsonTypeInfo<global::System.Collections.Generic.IEnumerable<string>> Create_IEnumerableString(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IEnumerable<global::System.String>>(options, out JsonTypeInfo<global::System.Collections.Generic.IEnumerable<global::System.String>> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.IEnumerable<global::System.String>>
                {
                    // Null because an interface has no constructor to call.
                    ObjectCreator = null,
                    SerializeHandler = IEnumerableStringSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IEnumerable<string>, string>(options, collectionInfo);
                // Null leaves number handling to whatever the options specify.
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes the sequence as a JSON array of strings. A null sequence becomes JSON null, and a
        /// null element is written as null, so ["a", null] stays ["a",null].
        /// </summary>
        private void IEnumerableStringSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IEnumerable<global::System.String>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();

            // Enumerates with foreach, since the interface offers no indexed access.
            foreach (var element in value)
            {

                writer.WriteStringValue(element);
            }
            writer.WriteEndArray();
        }


        private JsonTypeInfo<global::System.Collections.Generic.List<global::System.String>>? _ListString;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<global::System.String>> ListString
        {
            // Cached contract for List<string>, fetched from Options on first read.
            get => _ListString ??= (JsonTypeInfo<global::System.Collections.Generic.List<global::System.String>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::System.String>));
        }

        private JsonTypeInfo<global::System.Collections.Generic.List<string>> Create_ListString(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::System.String>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<global::System.String>> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::System.String>>
                {
                    // Gives the contract a way to create an empty list when reading JSON into a
                    // List<string>.
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::System.String>(),
                    SerializeHandler = ListStringSerializeHandler
                };

                // Builds list metadata that combines the creator above with the write handler
                // below.
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<string>, string>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void ListStringSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<global::System.String>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();

            // Walks the list by index up to Count rather than through an enumerator.
            for (int i = 0; i < value.Count; i++)
            {

                writer.WriteStringValue(value[i]);
            }
            writer.WriteEndArray();
        }


        private JsonTypeInfo<global::System.DateTime>? _DateTime;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.DateTime> DateTime
        {
            // Cached contract for DateTime, fetched from Options on first read.
            get => _DateTime ??= (JsonTypeInfo<global::System.DateTime>)Options.GetTypeInfo(typeof(global::System.DateTime));
        }

        private JsonTypeInfo<global::System.DateTime> Create_DateTime(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTime>(options, out JsonTypeInfo<global::System.DateTime> jsonTypeInfo))
            {

                // The built-in DateTime converter writes values as ISO 8601 strings.
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.DateTime>(options, JsonMetadataServices.DateTimeConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<int>? _Int32;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<int> Int32
        {
            // Cached contract for int, fetched from Options on first read.
            get => _Int32 ??= (JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int));
        }

        private JsonTypeInfo<int> Create_Int32(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out JsonTypeInfo<int> jsonTypeInfo))
            {

                // Built-in 32-bit integer converter.
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<int>(options, JsonMetadataServices.Int32Converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<long>? _Int64;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<long> Int64
        {
            // Cached contract for long, fetched from Options on first read.
            get => _Int64 ??= (JsonTypeInfo<long>)Options.GetTypeInfo(typeof(long));
        }

        private JsonTypeInfo<long> Create_Int64(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<long>(options, out JsonTypeInfo<long> jsonTypeInfo))
            {

                // Built-in 64-bit integer converter. It is separate from int, so a long tag value
                // does not resolve through the Int32 branch.
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<long>(options, JsonMetadataServices.Int64Converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<string>? _String;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<string> String
        {
            // Cached contract for string, fetched from Options on first read.
            get => _String ??= (JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string));
        }

        private JsonTypeInfo<string> Create_String(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out JsonTypeInfo<string> jsonTypeInfo))
            {

                // Built-in string converter. Escaping follows the options' encoder.
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<string>(options, JsonMetadataServices.StringConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<global::System.String[]>? _StringArray;
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.String[]> StringArray
        {
            // Cached contract for string[], fetched from Options on first read.
            get => _StringArray ??= (JsonTypeInfo<global::System.String[]>)Options.GetTypeInfo(typeof(global::System.String[]));
        }

        private JsonTypeInfo<global::System.String[]> Create_StringArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.String[]>(options, out JsonTypeInfo<global::System.String[]> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<global::System.String[]>
                {
                    // Arrays are not built through ObjectCreator, so none is given.
                    ObjectCreator = null,
                    SerializeHandler = StringArraySerializeHandler
                };

                // Array metadata takes only the element type, string, as its type argument.
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::System.String>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Same output as the list handler: a null array gives JSON null, and each element is
        /// written with WriteStringValue, which also writes null for a null entry.
        /// </summary>
        private void StringArraySerializeHandler(Utf8JsonWriter writer, global::System.String[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {

                writer.WriteStringValue(value[i]);
            }
            writer.WriteEndArray();
        }


        /// <summary>
        /// Returns the shared default instance, not the copy held by Default.
        /// </summary>
        protected override JsonSerializerOptions GeneratedSerializerOptions { get; } = s_defaultOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrimitiveContext"/> class.
        /// </summary>
        public PrimitiveContext() : base(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrimitiveContext"/> class
        /// bound to a specific <see cref="JsonSerializerOptions"/>.
        /// </summary>
        public PrimitiveContext(JsonSerializerOptions options) : base(options)
        {
        }

        /// <summary>
        /// Returns a <see cref="JsonTypeInfo{T}"/>, if requested and feasible, using a runtime converter instead of source generation.
        /// </summary>
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            // If a converter is registered, the returned contract is a plain value contract around
            // it, even for collection types. A custom converter for List<string> therefore
            // replaces ListStringSerializeHandler entirely.
            JsonConverter? converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (!(converter is null))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }
            // Null with false tells the caller to build the built-in contract.
            jsonTypeInfo = null;
            return false;
        }

        private static JsonConverter? GetRuntimeConverterForType(Type type, JsonSerializerOptions options)
        {
            // Checks converters in registration order and returns the first one whose CanConvert
            // accepts the type. Null entries are skipped by the ?. check.
            for (int i = 0; i < options.Converters.Count; i++)
            {
                JsonConverter? converter = options.Converters[i];
                if (converter?.CanConvert(type) == true)
                {
                    // CanConvert was just checked, so it is not checked again.
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }

            return null;
        }

        private static JsonConverter ExpandConverter(Type type, JsonConverter converter, JsonSerializerOptions options, bool validateCanConvert = true)
        {
            // This path is used only when a caller asks for validation. The call above does not.
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new InvalidOperationException(string.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
            }

            // A factory is replaced by the concrete converter it creates for this type.
            if (converter is JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options);

                // A factory must yield a concrete, non-factory converter; anything else throws.
                if (converter is null || converter is JsonConverterFactory)
                {
                    throw new InvalidOperationException(string.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
                }
            }

            return converter;
        }

        /// <inheritdoc/>
        public override JsonTypeInfo? GetTypeInfo(Type type)
        {
            // Resolves through Options, so an unsupported type returns null instead of throwing.
            Options.TryGetTypeInfo(type, out JsonTypeInfo? typeInfo);
            return typeInfo;
        }

        /// <summary>
        /// Compares types exactly, so related types such as HashSet&lt;string&gt; or float match no
        /// branch.
        /// </summary>
        JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(Type type, JsonSerializerOptions options)
        {
            if (type == typeof(bool))
            {
                return Create_Boolean(options);
            }

            if (type == typeof(double))
            {
                return Create_Double(options);
            }

            if (type == typeof(global::System.Collections.Generic.IEnumerable<global::System.String>))
            {
                return Create_IEnumerableString(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::System.String>))
            {
                return Create_ListString(options);
            }

            if (type == typeof(global::System.DateTime))
            {
                return Create_DateTime(options);
            }

            if (type == typeof(int))
            {
                return Create_Int32(options);
            }

            if (type == typeof(long))
            {
                return Create_Int64(options);
            }

            if (type == typeof(string))
            {
                return Create_String(options);
            }

            if (type == typeof(global::System.String[]))
            {
                return Create_StringArray(options);
            }

            // Null for any other type, so other resolvers in the options can be tried.
            return null;
        }
    }
}
