/*
 * Supplies the servers and skip rules for the integration tests. FtpServerFixture hosts an
 * in-process anonymous FTP server on loopback. Its port is chosen by briefly binding port 0, and
 * it serves a fresh temp folder that is deleted again on dispose. SftpServer reads the external
 * SFTP server's address and login from environment variables, falling back to defaults, and probes
 * it with a plain TCP connect. The two fact attributes run that probe, and an architecture check,
 * in their constructors and set Skip. Tests are then reported as skipped rather than failed when
 * the SFTP server or an x64 process is missing.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using FubarDev.FtpServer;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;

namespace calvalor.SDK.FTP.Tests;

/// <summary>A real FTP server (FubarDev.FtpServer, anonymous login) on 127.0.0.1 and a free port, serving a temp folder.</summary>
public sealed class FtpServerFixture : IAsyncLifetime
{
    public string Root { get; } = Directory.CreateTempSubdirectory("ftp003-").FullName;
    public int Port { get; } = FreePort();
    private ServiceProvider _services;

    static int FreePort()
    {
        // Binding to port 0 lets the operating system pick an unused port. The listener is stopped
        // right away so the FTP server can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public async Task InitializeAsync()
    {
        // Root and Port are set by their initializers before InitializeAsync runs, so they are
        // ready here. UseSingleRoot makes every session see the same Root folder.
        _services = new ServiceCollection()
            .Configure<DotNetFileSystemOptions>(o => o.RootPath = Root)
            .Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = Port; })
            .AddFtpServer(b => b.UseDotNetFileSystem().UseSingleRoot().EnableAnonymousAuthentication())
            .BuildServiceProvider();
        await _services.GetRequiredService<IFtpServerHost>().StartAsync(CancellationToken.None);
    }

    public async Task DisposeAsync()
    {
        // The server is stopped before its service provider is disposed. The temp folder is then
        // removed together with everything the tests wrote into it.
        await _services.GetRequiredService<IFtpServerHost>().StopAsync(CancellationToken.None);
        await _services.DisposeAsync();
        Directory.Delete(Root, true);
    }
}

/// <summary>The SFTP server test.sh starts (Debian's sshd); tests skip when nothing listens there.</summary>
public static class SftpServer
{
    public static string Host => Environment.GetEnvironmentVariable("SFTP_HOST") ?? "127.0.0.1";
    /// <summary>
    /// A non-numeric SFTP_PORT makes int.Parse throw a FormatException on every access.
    /// </summary>
    public static int Port => int.Parse(Environment.GetEnvironmentVariable("SFTP_PORT") ?? "2222");
    public static string User => Environment.GetEnvironmentVariable("SFTP_USER") ?? "sftptest";
    public static string Password => Environment.GetEnvironmentVariable("SFTP_PASSWORD") ?? "sftptest";

    public static bool Listening()
    {
        try
        {
            using var client = new TcpClient();
            // Wait returns false when the connect does not finish within 2000 ms. A refused or
            // failed connect surfaces from Wait as an exception, which the catch turns into false.
            return client.ConnectAsync(Host, Port).Wait(2000) && client.Connected;
        }
        catch (Exception) { return false; }
    }
}

public sealed class SftpFactAttribute : FactAttribute
{
    public SftpFactAttribute()
    {
        // The probe runs each time an attribute instance is constructed, so every marked test pays
        // up to two seconds when no server answers.
        if (!SftpServer.Listening())
            Skip = $"No SFTP server listens on {SftpServer.Host}:{SftpServer.Port} (test.sh starts sshd there).";
    }
}

public sealed class V8FactAttribute : FactAttribute
{
    public V8FactAttribute(bool sftp = false)
    {
        // The architecture is checked first, so the SFTP probe runs only on x64 processes and only
        // when sftp is requested.
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            Skip = $"The V8 engine's native package is x64 only; this is {RuntimeInformation.ProcessArchitecture}.";
        else if (sftp && !SftpServer.Listening())
            Skip = $"No SFTP server listens on {SftpServer.Host}:{SftpServer.Port} (test.sh starts sshd there).";
    }
}
