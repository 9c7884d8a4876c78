using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Unity.Licensing.Analytics.Serialization
{
    /// <summary>
    /// Composite JsonContext that will lazily register context when needed.
    /// This allows us to handle types external from us without forcing developers into doing
    /// more steps than they may want.
    /// 
    /// If performance is required, then developers can choose to provide a custom jsonContext
    /// and provide the type info pre-generated. This type context will be used first, but only
    /// for the types specified by the custom context.
    /// </summary>
    public class CompositeJsonContext : System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Each type maps to one module, and a later registration of the same type overwrites the
        /// earlier one.
        /// </summary>
        public Dictionary<Type, System.Text.Json.Serialization.JsonSerializerContext> Contexts { get; private set; } = new();
        public CompositeJsonContext(JsonSerializerOptions options) : base(options)
        {
            
        }

        public void RegisterModule<T>(T module)
            where T: System.Text.Json.Serialization.JsonSerializerContext,IContextModule<T>
        {
            var registry = new JsonTypeRegistry();
            // The module reports the types it serves into the registry.
            module.RegisterTypes(registry);

            foreach(var type in registry.Types)
            {
                Contexts[type] = module;
            }
        }

        /// <summary>
        /// Types with no registered module return null.
        /// </summary>
        public override JsonTypeInfo GetTypeInfo(Type type)
        {
            if (Contexts.TryGetValue(type, out var jsonContext))
            {
                return jsonContext.GetTypeInfo(type);
            }

            return null;
        }

        protected override JsonSerializerOptions GeneratedSerializerOptions { get; }
    }
    
    /// <summary>
    /// Duplicate types are allowed and end up mapped to the same module.
    /// </summary>
    public class JsonTypeRegistry
    {
        readonly List<Type> m_Types = new();

        public void AddType<T>()
        {
            m_Types.Add(typeof(T));
        }

        public IReadOnlyList<Type> Types => m_Types;
    }
}
