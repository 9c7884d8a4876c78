// Host example for 003: does the scripting platform's part (V8 engine, registration of the plug-in, providers from
// connection settings) and runs the script file given on the command line.
using System.Runtime.InteropServices;
using calvalor.SDK.FTP;
using calvalor.SDK.FTP.Classes.Ftp;
using calvalor.SDK.FTP.Classes.SFtp;
using calvalor.SDK.FTP.Internal.Factory;
using Calvalor.Scripting.SDKCore.Factory;
using Calvalor.Scripting.SDKCore.Hosting;
using Calvalor.Scripting.SDKCore.Interfaces;
using Microsoft.ClearScript.V8;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project examples/calvalor.SDK.FTP.Example -- script.js");
            return 2;
        }
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
        {
            Console.Error.WriteLine($"The V8 engine's native package is x64 only; this process is {RuntimeInformation.ProcessArchitecture}.");
            return 3;
        }
        string Env(string name, string fallback = null) => Environment.GetEnvironmentVariable(name) ?? fallback;

        using var engine = CreateEngine();
        using var ftp = Env("FTP_HOST") is { } ftpHost ? new FTPProvider(new FTPConnectionSettings
        {
            host = ftpHost, port = int.Parse(Env("FTP_PORT", "21")), username = Env("FTP_USER", "anonymous"),
            password = Env("FTP_PASSWORD", "anonymous"), path = Env("FTP_PATH")
        }) : null;
        using var sftp = Env("SFTP_HOST") is { } sftpHost ? new SFTPProvider(new SFTPConnectionSettings
        {
            host = sftpHost, port = int.Parse(Env("SFTP_PORT", "22")), username = Env("SFTP_USER"),
            password = Env("SFTP_PASSWORD"), path = Env("SFTP_PATH")
        }) : null;
        if (ftp != null)
            engine.AddHostObject("ftpProvider", ftp);
        if (sftp != null)
            engine.AddHostObject("sftpProvider", sftp);

        ScriptRunner.Run(engine, File.ReadAllText(args[0]));
        return 0;
    }

    /// <summary>A V8 engine with the plug-in's types registered as the platform registers them.</summary>
    public static V8ScriptEngine CreateEngine()
    {
        var engine = new V8ScriptEngine(V8ScriptEngineFlags.EnableTaskPromiseConversion | V8ScriptEngineFlags.UseSynchronizationContexts);
        engine.HostData = new JavaScriptObjectConstructor(engine);
        Register<SDKFactory>(engine);
        return engine;
    }

    static void Register<TFactory>(V8ScriptEngine engine) where TFactory : ISDKFactory, IModuleSDKFactory
    {
        var parameters = new Dictionary<string, object>();
        var map = new Dictionary<string, object>();
        // The host types are made for the engine that is calling, so this runs as a call from script.
        ScriptRunner.HostInvoke(engine, () => TFactory.AppendModuleContext(map, parameters));
        foreach (var entry in map)
            engine.AddHostObject(entry.Key, entry.Value);
        TFactory.BuildInto(new ScriptEngineReceiver(engine), parameters);
    }
}
