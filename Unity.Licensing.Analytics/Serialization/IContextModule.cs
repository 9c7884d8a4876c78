using System.Text.Json.Serialization;

namespace Unity.Licensing.Analytics.Serialization
{
    /// <summary>
    /// A context that reports to CompositeJsonContext the types it serves.
    /// </summary>
    public interface IContextModule<T> where T : JsonSerializerContext, IContextModule<T>
    {
        void RegisterTypes(JsonTypeRegistry registry);
    }
}
