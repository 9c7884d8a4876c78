/*
 * Tests BCHttpsRequest, an HTTPS client whose TLS runs on BouncyCastle, against local
 * TlsHttpServer instances with leaf certificates from LocalCa. It covers the embedded-assembly
 * resolver, plain and chunked responses, a chunked POST body, error statuses raised as
 * WebException, and certificate checks that end the handshake with a bad_certificate alert. It
 * also covers tunnelling through an HTTP proxy. The plain tests share one server; certificate and
 * proxy tests start their own server with a leaf made for them, and a one-connection proxy built
 * on TcpListener hands back the CONNECT head it received.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Infra.Net.BCHttps;
using Org.BouncyCastle.Crypto.Tls;
using Xunit;

public class BCHttpsRequestTests
{
    /// <summary>
    /// One server for the whole class, with a leaf for localhost. Its Requests list grows across
    /// tests, so the POST test reads only the last entry.
    /// </summary>
    static readonly TlsHttpServer Server = new TlsHttpServer(LocalCa.Leaf("localhost"));

    /// <summary>
    /// Port 0 selects the shared server.
    /// </summary>
    static string Url(string path, int port = 0) => "https://localhost:" + (port == 0 ? Server.Port : port) + path;

    static string Body(WebResponse response) => new StreamReader(response.GetResponseStream()).ReadToEnd();

    [Fact]
    public void FindAssem_LoadsEmbeddedBouncyCastle()
    {
        MethodInfo find = typeof(BCHttpsRequest).GetMethod("FindAssem", BindingFlags.NonPublic | BindingFlags.Static);
        // Calls the private handler as AppDomain.AssemblyResolve would. An empty Location is what
        // Assembly.Load gives for an assembly loaded from bytes, so BouncyCastle must come from
        // embedded data rather than a file.
        var asm = (Assembly)find.Invoke(null, new object[] { null, new ResolveEventArgs("BouncyCastle.Crypto, Version=1.8.10.0") });
        Assert.Equal("BouncyCastle.Crypto", asm.GetName().Name);
        Assert.Equal("", asm.Location);
        Assert.NotNull(asm.GetType("Org.BouncyCastle.Crypto.Tls.TlsClientProtocol"));
    }

    [Theory]
    [InlineData("/hello", "Content-Length", "27", "Hello over BouncyCastle TLS")]
    [InlineData("/chunked", "Transfer-Encoding", "chunked", "Hello, chunked response")]
    public void Get_ReturnsStatusHeadersAndBody(string path, string header, string value, string body)
    {
        // The same Body reader must work whether the server sends Content-Length or chunked
        // encoding.
        using var response = (BCHttpResponse)new BCHttpsRequest(new Uri(Url(path))).GetResponse();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("text/plain", response.ContentType);
        Assert.Equal(value, response.Headers[header]);
        Assert.Equal(body, Body(response));
    }

    [Fact]
    public void Post_WithContentTypeAndNoLength_IsSentChunked()
    {
        // No ContentLength is set and the body arrives in two writes, of 5 and 5001 bytes. The
        // client cannot know the length up front, so the server must see chunked encoding and no
        // Content-Length.
        var request = new BCHttpsRequest(new Uri(Url("/echo"))) { Method = "POST", ContentType = "application/json" };
        using (Stream stream = request.GetRequestStream())
        {
            stream.Write(Encoding.UTF8.GetBytes("{\"a\":"));
            stream.Write(Encoding.UTF8.GetBytes(new string('x', 5000) + "}"));
        }
        using WebResponse response = request.GetResponse();
        string expected = "{\"a\":" + new string('x', 5000) + "}";
        Assert.Equal(expected, Body(response));
        string received = Server.Requests.Last();
        // The request line carries the absolute URL, not just the path.
        Assert.StartsWith("POST " + Url("/echo") + " HTTP/1.1\r\n", received);
        Assert.Contains("Transfer-Encoding: chunked\r\n", received);
        Assert.DoesNotContain("Content-Length", received);
        // As the server records it, the request ends with the blank line after the headers
        // followed by the whole body, joined in order.
        Assert.EndsWith("\r\n\r\n" + expected, received);
    }

    [Fact]
    public void ContentLengthZero_GivesEmptyBody()
    {
        using WebResponse response = new BCHttpsRequest(new Uri(Url("/echo"))) { Method = "POST" }.GetResponse();
        // A POST that never opens the request stream must still get a response whose body reads as
        // an empty string.
        Assert.Equal("", Body(response));
    }

    [Fact]
    public void ErrorStatus_ThrowsWebExceptionWithResponse()
    {
        // A 404 must surface as a WebException whose Response is the BCHttpResponse, with status
        // and description intact.
        var e = Assert.Throws<WebException>(() => new BCHttpsRequest(new Uri(Url("/missing"))).GetResponse());
        var response = (BCHttpResponse)e.Response;
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Equal("Not Found", response.StatusDescription);
        response.Close();
    }

    [Theory]
    [InlineData("otherhost", false)]
    [InlineData("localhost", true)]
    public void UnacceptedCertificate_EndsHandshakeWithBadCertificate(string name, bool untrustedCa)
    {
        // Two rejections. An otherhost leaf fails the name check, and a localhost leaf from a
        // freshly made "Untrusted CA" fails the chain check. Both must end in bad_certificate on
        // the client, and the server must log the alert within 5 seconds.
        using var server = new TlsHttpServer(LocalCa.Leaf(name, untrustedCa ? LocalCa.NewCa("Untrusted CA") : null));
        var e = Assert.Throws<TlsFatalAlert>(() => new BCHttpsRequest(new Uri(Url("/", server.Port))).GetResponse());
        Assert.Equal(AlertDescription.bad_certificate, e.AlertDescription);
        Assert.True(server.Errors.TryTake(out Exception serverError, 5000));
        Assert.Contains("bad certificate", serverError.ToString());
    }

    [Fact]
    public void IpAddressHost_MatchesIpSubjectAlternativeName()
    {
        using var server = new TlsHttpServer(LocalCa.Leaf("127.0.0.1"));
        using WebResponse response = new BCHttpsRequest(new Uri("https://127.0.0.1:" + server.Port + "/")).GetResponse();
        Assert.Equal("Hello over BouncyCastle TLS", Body(response));
    }

    /// <summary>Proxy on the given loopback address that tunnels a CONNECT to the given local port, or answers 407 when it is 0.</summary>
    static (WebProxy, Task<string>) StartProxy(int port, string address = "127.0.0.1")
    {
        // Port 0 lets the system pick a free port. The listener stops after the first accept, so
        // each proxy serves exactly one connection.
        var listener = new TcpListener(IPAddress.Parse(address), 0);
        listener.Start();
        return (new WebProxy("http://" + address + ":" + ((IPEndPoint)listener.LocalEndpoint).Port), Task.Run(async () =>
        {
            using TcpClient client = await listener.AcceptTcpClientAsync();
            listener.Stop();
            NetworkStream stream = client.GetStream();
            // The head is read up to the blank line and returned so the test can compare the exact
            // CONNECT request.
            string head = TlsHttpServer.ReadLine(stream, "\r\n\r\n");
            if (port == 0)
            {
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 407 Proxy Authentication Required\r\n\r\n"));
                return head;
            }
            using var target = new TcpClient("127.0.0.1", port);
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            // Copies bytes both ways and finishes as soon as either direction ends, which disposes
            // both connections.
            await Task.WhenAny(stream.CopyToAsync(target.GetStream()), target.GetStream().CopyToAsync(stream));
            return head;
        }));
    }

    [Theory]
    [InlineData("localhost", "localhost", true)]
    [InlineData("www.example.test", "*.example.test", true)]
    [InlineData("a.www.example.test", "*.example.test", false)]
    [InlineData("localhost", "localhost", true, "[::1]")]
    public void Proxy_TunnelsThroughConnect(string host, string certName, bool accepted, string proxyAddress = "127.0.0.1")
    {
        using var server = new TlsHttpServer(LocalCa.Leaf(certName));
        var (proxy, seen) = StartProxy(server.Port, proxyAddress);
        var request = new BCHttpsRequest(new Uri("https://" + host + ":" + server.Port + "/hello")) { Proxy = proxy };
        if (accepted)
        {
            using WebResponse response = request.GetResponse();
            Assert.Equal("Hello over BouncyCastle TLS", Body(response));
        }
        else
        {
            Assert.Equal(AlertDescription.bad_certificate, Assert.Throws<TlsFatalAlert>(() => request.GetResponse()).AlertDescription);
        }
        Assert.True(seen.Wait(5000));
        // The proxy must have received exactly the request line with host:port, followed by the
        // blank line and no headers.
        Assert.Equal("CONNECT " + host + ":" + server.Port + " HTTP/1.1\r\n\r\n", seen.Result);
    }

    [Fact]
    public void Proxy_Answering407_ThrowsWebException()
    {
        var (proxy, _) = StartProxy(0);
        var request = new BCHttpsRequest(new Uri(Url("/hello"))) { Proxy = proxy };
        // The proxy's 407 status line must appear in the exception message as shown.
        Assert.Equal("Proxy server rejected request: 407 Proxy Authentication Required", Assert.Throws<WebException>(() => request.GetResponse()).Message);
    }
}
