// The run's side of the TLS jobs: a CA trusted through SSL_CERT_FILE and an HTTPS server on 127.0.0.1.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

public static class LocalCa
{
    /// <summary>
    /// Calls the C library directly so the variable lands in the native process environment, where
    /// OpenSSL reads it; on Unix, Environment.SetEnvironmentVariable only changes .NET's own copy.
    /// </summary>
    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    /// <summary>CA trusted by this process: the native SSL_CERT_FILE (read by X509Chain) names a file holding it.</summary>
    public static readonly X509Certificate2 Root;

    /// <summary>
    /// Runs on first use of LocalCa, for example the first Leaf call, so the CA file is written and
    /// SSL_CERT_FILE is set before any server presents a certificate chained to Root.
    /// </summary>
    static LocalCa() => Root = Trust(NewCa("BCHttps Local CA"));

    /// <summary>
    /// Self-signed P-256 CA valid from one day back to 30 days ahead. Basic constraints and key
    /// usage are both critical. With hasPathLengthConstraint false, the 0 is ignored.
    /// </summary>
    public static X509Certificate2 NewCa(string name)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var req = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
        return req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
    }

    /// <summary>Server certificate naming the host (DNS name, or IP address when it parses as one).</summary>
    public static X509Certificate2 Leaf(string host, X509Certificate2 ca = null)
    {
        // Defaults to Root, so Leaf("localhost") gives a certificate that chains to the CA the
        // process trusts.
        ca ??= Root;
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var req = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
        var san = new SubjectAlternativeNameBuilder();
        if (IPAddress.TryParse(host, out var ip)) san.AddIpAddress(ip); else san.AddDnsName(host);
        req.CertificateExtensions.Add(san.Build());
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        // Signed with the CA's private key, with a random 8-byte serial and a 10-day validity
        // inside the CA's 30 days. The result has no private key, so the fresh key is attached for
        // SslStream to use.
        using var cert = req.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(10), RandomNumberGenerator.GetBytes(8));
        return cert.CopyWithPrivateKey(key);
    }

    static X509Certificate2 Trust(X509Certificate2 ca)
    {
        // The process id in the name keeps concurrent runs from sharing one file.
        string file = Path.Combine(Path.GetTempPath(), "bchttps-ca-" + Environment.ProcessId + ".pem");
        File.WriteAllText(file, ca.ExportCertificatePem());
        // The 1 for overwrite replaces any SSL_CERT_FILE already set, so this file becomes the one
        // the native store reads.
        setenv("SSL_CERT_FILE", file, 1);
        // The file must outlive every chain check, so it is removed only when the process exits.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => File.Delete(file);
        return ca;
    }
}

/// <summary>
/// One request per connection: GET /chunked answers chunked, GET /missing 404, a POST echoes its body,
/// any other GET a fixed text with Content-Length. Requests (head + decoded body) are kept.
/// </summary>
public sealed class TlsHttpServer : IDisposable
{
    /// <summary>
    /// Port 0 lets the OS pick a free loopback port, which Port reads back after Start.
    /// </summary>
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly X509Certificate2 cert;
    /// <summary>
    /// Filled from connection tasks and read by the caller; each entry is the request head followed
    /// by the decoded body text.
    /// </summary>
    public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();
    public readonly BlockingCollection<Exception> Errors = new BlockingCollection<Exception>();
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public TlsHttpServer(X509Certificate2 cert)
    {
        this.cert = cert;
        listener.Start();
        // Accept loop on its own task, with each connection served on a further task. It ends when
        // Dispose stops the listener and AcceptTcpClientAsync throws.
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); } catch { return; }
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    void Serve(TcpClient client)
    {
        using (client)
        using (var ssl = new SslStream(client.GetStream()))
        {
            try
            {
                // Serve uses synchronous reads, so a client that stalls for 5 seconds makes a read
                // throw, and the exception goes to Errors.
                client.ReceiveTimeout = 5000;
                // TLS 1.2 only, with no client certificate and no revocation check.
                ssl.AuthenticateAsServer(cert, false, SslProtocols.Tls12, false);
                // Reads byte by byte up to and including the blank line, so no body bytes are
                // consumed here.
                string head = ReadLine(ssl, "\r\n\r\n");
                string[] line = head.Split(' ');
                // The chunked test is a case-sensitive text match on the head. Without a
                // Content-Length header the body is taken as empty.
                byte[] body = head.Contains("Transfer-Encoding: chunked") ? ReadChunks(ssl)
                    : ReadBytes(ssl, int.Parse(Header(head, "Content-Length") ?? "0"));
                Requests.Add(head + Encoding.UTF8.GetString(body));
                string path = line[1].StartsWith("/") ? line[1] : new Uri(line[1]).AbsolutePath;
                // A POST is echoed with its own Content-Type. When that header is missing, Header
                // gives null and the line goes out as "Content-Type: ".
                string answer = line[0] == "POST"
                    ? Answer("200 OK", "Content-Type: " + Header(head, "Content-Type"), Encoding.UTF8.GetString(body))
                    : path == "/chunked" ? "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nTransfer-Encoding: chunked\r\n\r\n7\r\nHello, \r\n10\r\nchunked response\r\n0\r\n\r\n"
                    : path == "/missing" ? Answer("404 Not Found", "Content-Type: text/plain", "no such page")
                    : Answer("200 OK", "Content-Type: text/plain\r\nX-Server: local", "Hello over BouncyCastle TLS");
                ssl.Write(Encoding.UTF8.GetBytes(answer));
                // Drains until the client closes, so the server does not close the connection
                // first.
                while (ssl.Read(new byte[256]) > 0) { }
            }
            catch (Exception e) { Errors.Add(e); }
        }
    }

    /// <summary>
    /// Content-Length counts UTF-8 bytes, not characters: "no such page" gives 12.
    /// </summary>
    static string Answer(string status, string headers, string body) =>
        "HTTP/1.1 " + status + "\r\n" + headers + "\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body;

    /// <summary>
    /// Gives the value after "Name: " on the first line that starts with it, ignoring case, or null
    /// if none. The request line is scanned too.
    /// </summary>
    static string Header(string head, string name) =>
        head.Split("\r\n").Where(h => h.StartsWith(name + ": ", StringComparison.OrdinalIgnoreCase)).Select(h => h.Substring(name.Length + 2)).FirstOrDefault();

    /// <summary>
    /// The returned text includes the terminator. Reaching end of stream first throws, so a
    /// truncated head is never returned.
    /// </summary>
    public static string ReadLine(Stream s, string end)
    {
        var sb = new StringBuilder();
        while (!sb.ToString().EndsWith(end))
        {
            int b = s.ReadByte();
            if (b < 0) throw new EndOfStreamException();
            // Each byte becomes one char (0–255), so multi-byte UTF-8 in a head is not decoded.
            sb.Append((char)b);
        }
        return sb.ToString();
    }

    /// <summary>
    /// ReadExactly throws when the stream ends early; a count of 0 gives an empty array.
    /// </summary>
    static byte[] ReadBytes(Stream s, int count)
    {
        var data = new byte[count];
        s.ReadExactly(data);
        return data;
    }

    static byte[] ReadChunks(Stream s)
    {
        var body = new MemoryStream();
        // Each pass parses the hex size line, reads that many bytes, then consumes the CRLF after
        // the data. "5\r\nhello\r\n0\r\n\r\n" yields "hello". A size of 0 ends the loop.
        for (int size; (size = Convert.ToInt32(ReadLine(s, "\r\n").Trim(), 16)) > 0; ReadLine(s, "\r\n"))
            body.Write(ReadBytes(s, size));
        // Consumes the empty line after the zero-size chunk.
        ReadLine(s, "\r\n");
        return body.ToArray();
    }

    /// <summary>
    /// Stopping the listener also ends the accept loop.
    /// </summary>
    public void Dispose() => listener.Stop();
}
