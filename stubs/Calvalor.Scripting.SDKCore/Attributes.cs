// Stand-in for the scripting platform's SDK attributes (Calvalor.Scripting.SDKCore): they only carry the metadata plug-ins declare.
using Calvalor.Scripting.SDKCore.Enums;

namespace Calvalor.Scripting.SDKCore
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SDKClassAttribute : Attribute
    {
        public SDKClassAttribute(string name = null, string variableName = null, SDKInitializationType sdkInitialization = SDKInitializationType.OnStart,
            SDKAvailability sdkAvailability = SDKAvailability.Always, bool silent = false, bool includeScriptDisposer = false,
            string description = null, bool autoRegister = false, bool globalConstructor = false)
        {
            Name = name; VariableName = variableName; Initialization = sdkInitialization; Availability = sdkAvailability;
            Silent = silent; IncludeScriptDisposer = includeScriptDisposer; Description = description;
            AutoRegister = autoRegister; GlobalConstructor = globalConstructor;
        }

        public SDKClassAttribute(SDKInitializationType initType, bool autoRegister, bool globalConstructor, SDKAvailability availability)
            : this(null, null, initType, availability, false, false, null, autoRegister, globalConstructor) { }

        public string Name { get; }
        public string VariableName { get; }
        public SDKInitializationType Initialization { get; }
        public SDKAvailability Availability { get; }
        public bool Silent { get; }
        public bool IncludeScriptDisposer { get; }
        public string Description { get; }
        public bool AutoRegister { get; }
        public bool GlobalConstructor { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class SDKInterfaceAttribute : Attribute
    {
        public SDKInterfaceAttribute(string name) { Name = name; }
        public string Name { get; }
        public bool Inline { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SDKPropertyTypeAttribute : Attribute
    {
        public SDKPropertyTypeAttribute(Type type, bool optional = false) { Type = type; Optional = optional; }
        public Type Type { get; }
        public bool Optional { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class SDKIgnoreAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class SDKParamAttribute : Attribute
    {
        public SDKParamAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class SDKReturnTypeAttribute : Attribute
    {
        public SDKReturnTypeAttribute(Type type) { Type = type; }
        public Type Type { get; }
        public bool IsJsType { get; set; }
    }
}

namespace Calvalor.Scripting.SDKCore.Enums
{
    public enum SDKInitializationType { OnStart, assigned, InitializeByParameters }

    public enum SDKAvailability { Always, FullAvailable, All }
}
