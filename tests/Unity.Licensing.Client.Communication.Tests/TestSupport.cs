/*
 * Shared harness for the client tests: a per-run HOME folder, a config file that switches floating
 * licensing on or off, and a ClientHost that runs the real services and pipe server. It also holds
 * JSON accessors for answers and a fake HTTP server that answers every request with one fixed
 * status. ClientHost writes the config before building services and stops the pipe loop before
 * disposing them.
 */
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Unity.Licensing.Client.Communication;
using Unity.Licensing.Client.Services.Helpers;
using Unity.Licensing.Ipc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Unity.Licensing.Client.Communication.Tests;

internal static class TestHome
{
    /// <summary>
    /// The GUID suffix keeps each run's folder apart from earlier runs.
    /// </summary>
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "lc-tests-" + Guid.NewGuid().ToString("N"));

    // Every path of the client hangs off HOME: point it at a fresh folder before any test runs.
    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("HOME", Home);
        // Clearing XDG_DATA_HOME leaves HOME as the only variable set here for data locations.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
    }

    /// <summary>Writes the client's config naming the server, or removes it (floating licensing off).</summary>
    public static void WriteConfig(string serverUrl)
    {
        Directory.CreateDirectory(LicensingClientPaths.ClientFolder);
        if (serverUrl == null)
        {
            File.Delete(LicensingClientPaths.ConfigFilePath);
            return;
        }
        // Both the licensing and the seats base URL point at the same server.
        File.WriteAllText(LicensingClientPaths.ConfigFilePath,
            JsonSerializer.Serialize(new { licensingServiceBaseUrl = serverUrl, seatsServiceBaseUrl = serverUrl }));
    }

    public static int FreePort()
    {
        // Port 0 makes the OS pick a free port. The listener is stopped before returning, so
        // callers get a port where nothing listens at that moment.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>The client program as it runs: its services and pipe server on a fresh pipe name.</summary>
internal sealed class ClientHost : IAsyncDisposable
{
    private readonly string m_PipeName = "lc-test-" + Guid.NewGuid().ToString("N");
    private readonly CancellationTokenSource m_Stop = new();
    private readonly Task m_Server;
    public ServiceProvider Services { get; }

    public ClientHost(string serverUrl)
    {
        // The config is written before BuildServices so the new services see this test's setting.
        TestHome.WriteConfig(serverUrl);
        Services = Program.BuildServices();
        // The pipe loop is started but not awaited; the task is kept so DisposeAsync can wait for
        // it.
        m_Server = new PipeServer(m_PipeName, Services, new MessageDispatcher(Program.ControllerTypes)).RunAsync(m_Stop.Token);
    }

    /// <summary>Sends each request on one connection and returns the answers.</summary>
    public async Task<JsonElement[]> Send(params string[] requests)
    {
        await using var pipe = new NamedPipeClientStream(".", m_PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        // Gives up if the server does not accept within 5000 ms.
        await pipe.ConnectAsync(5000);
        using var reader = new StreamReader(pipe);
        await using var writer = new StreamWriter(pipe) { AutoFlush = true };
        var answers = new List<JsonElement>();
        foreach (var request in requests)
        {
            await writer.WriteLineAsync(request);
            // Each read waits at most 30 seconds. A closed pipe yields null, which is parsed as
            // JSON null, and Clone keeps the element usable after its document is gone.
            answers.Add(JsonDocument.Parse(await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(30)) ?? "null").RootElement.Clone());
        }
        return answers.ToArray();
    }

    public async Task<JsonElement> SendOne(string request) => (await Send(request))[0];

    /// <summary>
    /// Cancelling and awaiting the pipe loop before disposing services keeps requests from reaching
    /// disposed services.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        m_Stop.Cancel();
        await m_Server;
        await Services.DisposeAsync();
    }
}

internal static class JsonExtensions
{
    public static int Code(this JsonElement e) => e.GetProperty("responseCode").GetInt32();
    public static string Status(this JsonElement e) => e.GetProperty("responseStatus").GetString();
    public static string Str(this JsonElement e, string name) => e.GetProperty(name).GetString();
}

/// <summary>Answers every HTTP request with one given error status and no body.</summary>
internal sealed class ErrorStatusServer : IDisposable
{
    private readonly TcpListener m_Listener = new(IPAddress.Loopback, 0);

    public ErrorStatusServer(int status)
    {
        m_Listener.Start();
        // The accept loop runs in the background for the life of the listener and is never
        // awaited.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await m_Listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                // Reads header lines up to the blank line that ends them; any request body is
                // ignored.
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                {
                }
                // Content-Length 0 and Connection: close tell the client that no body follows and
                // the connection will not be reused.
                await stream.WriteAsync(System.Text.Encoding.ASCII.GetBytes(
                    $"HTTP/1.1 {status} Error\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
            }
        });
    }

    /// <summary>
    /// Reports the port the OS assigned when the listener started.
    /// </summary>
    public string BaseUrl => $"http://127.0.0.1:{((IPEndPoint)m_Listener.LocalEndpoint).Port}";

    public void Dispose() => m_Listener.Stop();
}
