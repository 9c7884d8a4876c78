// Stand-in for the scripting platform's script-value helpers (Calvalor.Scripting.SDKCore): reading options objects and making script arrays and dates.
using System.Collections;
using Microsoft.ClearScript;
using Microsoft.ClearScript.JavaScript;

namespace Calvalor.Scripting.SDKCore.Extensions
{
    public static class ScriptObjectExtensions
    {
        private static object Read(IScriptObject obj, string name)
        {
            var value = obj.GetProperty(name);
            return value is Undefined ? null : value;
        }

        /// <summary>Reads a property as T; enums accept a member name (any case) or a number. A missing value gives defaultValue.</summary>
        public static T GetProperty<T>(this IScriptObject obj, string name, T defaultValue)
        {
            var value = Read(obj, name);
            if (value == null)
                return defaultValue;
            if (value is T typed)
                return typed;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return (T)(value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, Convert.ToInt64(value)));
            }
            return (T)Convert.ChangeType(value, type);
        }

        public static long? GetLongProperty(this IScriptObject obj, string name, long? defaultValue) => obj.GetProperty<long?>(name, defaultValue);

        public static bool? GetBoolProperty(this IScriptObject obj, string name, bool? defaultValue) => obj.GetProperty<bool?>(name, defaultValue);

        /// <summary>Returns the property when it is a script object (a function or object), otherwise null.</summary>
        public static object GetScriptObjectProperty(this IScriptObject obj, string name) => Read(obj, name) as ScriptObject;

        private static ScriptEngine Engine => ScriptEngine.Current ?? throw new InvalidOperationException("No script engine is calling on this thread.");

        public static object ConvertToJsArray(this IEnumerable items)
        {
            var array = (ScriptObject)Engine.Evaluate("[]");
            var i = 0;
            foreach (var item in items)
                array.SetProperty(i++, item);
            return array;
        }

        public static ITypedArray<byte> ToJsTypedArray(this byte[] bytes)
        {
            var array = (ITypedArray<byte>)((ScriptObject)Engine.Global.GetProperty("Uint8Array")).Invoke(true, bytes.Length);
            array.Write(bytes, 0, (ulong)bytes.Length, 0);
            return array;
        }

        /// <summary>Copies the whole stream, from its start, into a new Uint8Array in chunks of bufferSize bytes.</summary>
        public static ITypedArray<byte> ToTypedArray(this Stream stream, int bufferSize)
        {
            stream.Position = 0;
            var array = (ITypedArray<byte>)((ScriptObject)Engine.Global.GetProperty("Uint8Array")).Invoke(true, stream.Length);
            var buffer = new byte[bufferSize];
            ulong offset = 0;
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                array.Write(buffer, 0, (ulong)read, offset);
                offset += (ulong)read;
            }
            return array;
        }
    }
}

namespace Calvalor.Scripting.SDKCore.Helper
{
    public static class DateTimeHelper
    {
        /// <summary>Makes a script Date for the given time (unspecified kinds count as local time).</summary>
        public static object ToJsDate(DateTime value)
        {
            var engine = ScriptEngine.Current ?? throw new InvalidOperationException("No script engine is calling on this thread.");
            var ms = (value.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
            return ((ScriptObject)engine.Global.GetProperty("Date")).Invoke(true, ms);
        }
    }
}
