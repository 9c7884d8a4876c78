// Example: HTTPS requests through BCHttpsRequest to a local server whose certificate chains to a CA
// this run trusts through SSL_CERT_FILE.
using System.Net;
using System.Text;
using Infra.Net.BCHttps;
using Org.BouncyCastle.Crypto.Tls;

// Touching LocalCa here runs its static constructor, so SSL_CERT_FILE is set before the first
// request.
using var server = new TlsHttpServer(LocalCa.Leaf("localhost"));
string site = "https://localhost:" + server.Port;

Show(new BCHttpsRequest(new Uri(site + "/hello")));
Show(new BCHttpsRequest(new Uri(site + "/chunked")));

var post = new BCHttpsRequest(new Uri(site + "/echo")) { Method = "POST", ContentType = "text/plain; charset=utf-8" };
using (Stream body = post.GetRequestStream())
{
    body.Write(Encoding.UTF8.GetBytes("first part, "));
    body.Write(Encoding.UTF8.GetBytes("second part"));
}
Show(post);
// The requests run one after another, so the POST's head and echoed body are the last entry.
Console.WriteLine("Server received:\n" + server.Requests.Last());

// This certificate names otherhost while the request goes to localhost, so the handshake is
// expected to fail. Only a TlsFatalAlert is caught; any other exception propagates.
using var other = new TlsHttpServer(LocalCa.Leaf("otherhost"));
try
{
    new BCHttpsRequest(new Uri("https://localhost:" + other.Port + "/")).GetResponse();
}
catch (TlsFatalAlert e)
{
    Console.WriteLine("Certificate for otherhost: TLS alert " + AlertDescription.GetText(e.AlertDescription));
}

static void Show(WebRequest request)
{
    // The cast assumes GetResponse returns a BCHttpResponse; anything else throws
    // InvalidCastException.
    using var response = (BCHttpResponse)request.GetResponse();
    Console.WriteLine(request.Method + " " + request.RequestUri + " -> " + (int)response.StatusCode + " " + response.StatusDescription);
    foreach (string name in response.Headers) Console.WriteLine("  " + name + ": " + response.Headers[name]);
    Console.WriteLine("  body: " + new StreamReader(response.GetResponseStream()).ReadToEnd());
}
