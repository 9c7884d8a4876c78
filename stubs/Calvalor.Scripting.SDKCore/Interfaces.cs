// Stand-in for the scripting platform's plug-in contracts (Calvalor.Scripting.SDKCore), with the receiver and object constructor the host hands in.
using Microsoft.ClearScript;
using Microsoft.ClearScript.JavaScript;

namespace Calvalor.Scripting.SDKCore.Interfaces
{
    public interface ISupportConvertToJavaScriptObject
    {
        IJavaScriptObject ToJavaScriptObject();
    }

    /// <summary>Set as ScriptEngine.HostData: turns a host object into a plain script object.</summary>
    public interface IScriptEngineJavaScriptObjectConstructor
    {
        IJavaScriptObject ConstructJsObject(string typeName, string className, object source);
    }

    public sealed class JavaScriptObjectConstructor : IScriptEngineJavaScriptObjectConstructor
    {
        private readonly ScriptEngine _engine;
        private ScriptObject _factory;

        public JavaScriptObjectConstructor(ScriptEngine engine) { _engine = engine; }

        /// <summary>Copies the public properties of source (except [SDKIgnore]) into a new object tagged with className.</summary>
        public IJavaScriptObject ConstructJsObject(string typeName, string className, object source)
        {
            _factory ??= (ScriptObject)_engine.Evaluate("(tag, names, values) => { const o = {}; for (let i = 0; i < names.length; i++) o[names[i]] = values[i];"
                + " Object.defineProperty(o, Symbol.toStringTag, { value: tag }); return o; }");
            var props = source.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0
                && !p.IsDefined(typeof(SDKIgnoreAttribute), true)).ToArray();
            var names = (ScriptObject)_engine.Evaluate("[]");
            var values = (ScriptObject)_engine.Evaluate("[]");
            for (var i = 0; i < props.Length; i++)
            {
                names.SetProperty(i, props[i].Name);
                values.SetProperty(i, props[i].GetValue(source));
            }
            return (IJavaScriptObject)_factory.InvokeAsFunction(className ?? typeName, names, values);
        }
    }
}

namespace Calvalor.Scripting.SDKCore.Factory
{
    public interface ISDKFactory
    {
        static abstract void BuildInto(ISDKReceiver receiver, Dictionary<string, object> parameters);
    }

    public interface IModuleSDKFactory
    {
        static abstract void AppendModuleContext(IDictionary<string, object> map, Dictionary<string, object> parameters);
    }

    /// <summary>What a plug-in registers its global objects into.</summary>
    public interface ISDKReceiver
    {
        ScriptEngine Engine { get; }
    }

    public sealed class ScriptEngineReceiver : ISDKReceiver
    {
        public ScriptEngineReceiver(ScriptEngine engine) { Engine = engine; }
        public ScriptEngine Engine { get; }
    }
}
