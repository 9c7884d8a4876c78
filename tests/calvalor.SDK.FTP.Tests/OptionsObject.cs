using Microsoft.ClearScript;

namespace calvalor.SDK.FTP.Tests;

/// <summary>A script options object ({ name: value }) for the C#-side tests, where no script engine runs.</summary>
public sealed class OptionsObject(Dictionary<string, object> values) : IScriptObject
{
    public object GetProperty(string name, params object[] args) => values.TryGetValue(name, out var v) ? v : Undefined.Value;
    public ScriptEngine Engine => null;
    public IEnumerable<string> PropertyNames => values.Keys;
    public IEnumerable<int> PropertyIndices => [];
    public object this[string name, params object[] args] { get => GetProperty(name); set => values[name] = value; }
    public object this[int index] { get => Undefined.Value; set => throw new NotSupportedException(); }
    public void SetProperty(string name, params object[] args) => values[name] = args[^1];
    public bool DeleteProperty(string name) => values.Remove(name);
    public object GetProperty(int index) => Undefined.Value;
    public void SetProperty(int index, object value) => throw new NotSupportedException();
    public bool DeleteProperty(int index) => false;
    public object Invoke(bool asConstructor, params object[] args) => throw new NotSupportedException();
    public object InvokeMethod(string name, params object[] args) => throw new NotSupportedException();
    public object InvokeAsFunction(params object[] args) => throw new NotSupportedException();
    public void Dispose() { }
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
