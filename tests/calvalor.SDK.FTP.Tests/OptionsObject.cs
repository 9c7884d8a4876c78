using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.ClearScript;
using Microsoft.ClearScript.JavaScript;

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

/// <summary>
/// A script byte array for the C#-side tests: its memory is readable only inside InvokeWithDirectAccess and is
/// overwritten with zeros once the callback returns, as a script engine's memory may move then.
/// </summary>
public class ScriptBytes : DispatchProxy
{
    byte[] _data;

    public static ITypedArray<byte> Of(string text)
    {
        var array = Create<ITypedArray<byte>, ScriptBytes>();
        ((ScriptBytes)(object)array)._data = System.Text.Encoding.ASCII.GetBytes(text);
        return array;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        if (method.Name == "get_Size")
            return (ulong)_data.Length;
        if (method.Name != "InvokeWithDirectAccess" || args is not [Delegate callback])
            throw new NotSupportedException(method.Name);
        // Left allocated, so a late read sees zeros and not freed memory.
        var ptr = Marshal.AllocHGlobal(_data.Length);
        Marshal.Copy(_data, 0, ptr, _data.Length);
        var result = callback.DynamicInvoke(ptr);
        Marshal.Copy(new byte[_data.Length], 0, ptr, _data.Length);
        return result;
    }
}
