/*
 * Sends an HTTPS request over a TLS connection built with BouncyCastle, optionally tunnelled
 * through an HTTP proxy with CONNECT. The constructor copies the default proxy, method, content
 * type, length and timeout from a standard HttpWebRequest for the same address. Whichever of
 * GetRequestStream or GetResponse is called first opens the socket, runs any proxy tunnel and the
 * TLS handshake, and writes the request line and headers, so header changes made after that are
 * not sent. GetRequestStream returns a writer for the body, and GetResponse reads the reply from
 * the same TLS stream into a BCHttpResponse. A static handler loads library assemblies embedded in
 * this assembly when the runtime cannot find them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Security;
using System.Globalization;

namespace Infra.Net.BCHttps
{
    public class BCHttpsRequest : WebRequest
    {
        /// <summary>
        /// Runs once per AppDomain before the type is first used, so the resolve handler is in
        /// place before any request is built.
        /// </summary>
        static BCHttpsRequest()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(FindAssem);
        }

        /// <summary>
        /// Caches each assembly that FindAssem loaded under its simple name, so a later resolve of
        /// the same name returns the same Assembly instead of loading the bytes again.
        /// </summary>
        private static Dictionary<string, Assembly> libs = new Dictionary<string,Assembly>();
        /// <summary>
        /// Cuts the requested full name down to its simple name and reads the embedded resource
        /// named by Lib's namespace, that simple name and ".dll". Any failure, including a missing
        /// resource, is swallowed and null is returned, which tells the runtime the name was not
        /// resolved.
        /// </summary>
        private static Assembly FindAssem(object sender, ResolveEventArgs args)
        {
            Assembly asm = null;
            string libName = new AssemblyName(args.Name).Name;
            if (libs.ContainsKey(libName))
            {
                return libs[libName];
            }
            try
            {
                using (Stream libStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(lib.Lib), libName + ".dll"))
                {
                    // The result is cached only after loading succeeds, so a name that failed is
                    // tried again on its next resolve.
                    asm = Assembly.Load(new BinaryReader(libStream).ReadBytes((int)libStream.Length));
                    libs[libName] = asm;
                }
            }
            catch { }
            return asm;
        }

        private Uri requestUri;

        public BCHttpsRequest(Uri uri)
        {
            this.requestUri = uri;
            this.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Default);
            this.Headers = new WebHeaderCollection();
            // Host is added as an ordinary header because CreateRequestHeader writes out only what
            // is in Headers; the authority keeps a non-default port.
            Headers.Add("Host", requestUri.Authority);
            // A standard HttpWebRequest is built only to copy its defaults: the default proxy,
            // method "GET", no content type, ContentLength -1 and a Timeout of 100 seconds.
            HttpWebRequest originalRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
            this.Proxy = originalRequest.Proxy;
            this.Method = originalRequest.Method;
            this.ContentType = originalRequest.ContentType;
            this.ContentLength = originalRequest.ContentLength;
            this.Timeout = originalRequest.Timeout;
        }

        public override long ContentLength
        {
            get;
            set;
        }

        public override string ContentType
        {
            get;
            set;
        }

        public override WebHeaderCollection Headers
        {
            get;
            set;
        }

        public override IWebProxy Proxy
        {
            get;
            set;
        }

        public override string Method
        {
            get;
            set;
        }

        public override Uri RequestUri
        {
            get { return requestUri; }
        }

        public override int Timeout
        {
            get;
            set;
        }

        public override RequestCachePolicy CachePolicy
        {
            get;
            set;
        }

        public override string ConnectionGroupName
        {
            get;
            set;
        }

        public override ICredentials Credentials
        {
            get
            {
                return base.Credentials;
            }

            set
            {
                base.Credentials = value;
            }
        }

        public override bool PreAuthenticate
        {
            get;
            set;
        }

        public override bool UseDefaultCredentials
        {
            get;
            set;
        }

        /// <summary>
        /// Connects and sends the head on first use. Closing the returned stream does not close the
        /// connection, but for a chunked body it writes the final zero-size chunk, so close it
        /// before calling GetResponse.
        /// </summary>
        public override Stream GetRequestStream()
        {
            if (tlsProtocol == null)
            {
                EstablishConnection(true);
            }
            bool chunked = false;
            string encoding = Headers.Get("Transfer-Encoding");
            if (!string.IsNullOrEmpty(encoding) && encoding == "chunked")
            {
                chunked = true;
            }
            return new NonCloseableHttpStream(tlsProtocol.Stream, chunked);
        }

        /// <summary>
        /// Without an earlier GetRequestStream call, the head is sent here with no body before the
        /// reply is read from the same TLS stream.
        /// </summary>
        public override WebResponse GetResponse()
        {
            if (tlsProtocol == null)
            {
                EstablishConnection(false);
            }
            return new BCHttpResponse(requestUri, tlsProtocol);
        }

        /// <summary>
        /// Opens the connection at most once per request; a second call throws instead of sending
        /// the request line and headers again.
        /// </summary>
        private void EstablishConnection(bool setChunkedIfNoLength)
        {
            if (tlsProtocol != null)
            {
                throw new InvalidOperationException("Connection already established");
            }
            bool isProxyConnection;
            Uri targetUri;
            // With no proxy, or a proxy that bypasses this address, the socket goes straight to
            // the server; otherwise it goes to the proxy's host and port and reaches the server
            // through a CONNECT tunnel.
            if (this.Proxy == null || this.Proxy.IsBypassed(requestUri))
            {
                isProxyConnection = false;
                targetUri = requestUri;
            }
            else
            {
                isProxyConnection = true;
                targetUri = Proxy.GetProxy(requestUri);
            }
            // The socket takes IPv6 and IPv4 addresses alike, and each address the host resolves to
            // is tried in turn; Timeout bounds every send and receive on it.
            socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            socket.SendTimeout = Timeout;
            socket.ReceiveTimeout = Timeout;
            socket.Connect(Dns.GetHostAddresses(targetUri.Host), targetUri.Port);
            // Separate read and write streams over one socket are what TlsClientProtocol's
            // two-stream constructor expects; they own the socket, so closing the TLS connection
            // closes it.
            NetworkStream writeStream = new NetworkStream(socket, FileAccess.Write, true);
            NetworkStream readStream = new NetworkStream(socket, FileAccess.Read, true);
            // A failed tunnel or handshake closes the socket before the exception leaves.
            try
            {
                if (isProxyConnection)
                {
                    string LINE_TERMINATOR = "\r\n";
                    // The tunnel request names the server as host:port, e.g. "CONNECT
                    // example.com:443 HTTP/1.1", ends with a blank line and is sent in clear text
                    // before any TLS.
                    string connectString = "CONNECT " + requestUri.Host + ":" + requestUri.Port + " HTTP/1.1" + LINE_TERMINATOR;
                    WriteAscii(writeStream, connectString);
                    WriteAscii(writeStream, LINE_TERMINATOR);
                    byte[] responseEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
                    // The proxy's reply is read only up to its blank line, so the next bytes on
                    // the stream belong to the tunnel and the TLS handshake.
                    byte[] responseData = StreamHelper.ReadResponseUntilByteSequence(readStream, responseEnd);
                    string[] headerLines = Encoding.ASCII.GetString(responseData).Split(new string[] { LINE_TERMINATOR }, StringSplitOptions.RemoveEmptyEntries);
                    if (headerLines.Length == 0)
                    {
                        throw new WebException("Bad response received from proxy server", WebExceptionStatus.ReceiveFailure);
                    }
                    string[] statusHeaderTokens = headerLines[0].Split(new char[] { ' ' });
                    string httpVersion = statusHeaderTokens[0];
                    HttpStatusCode statusCode = (HttpStatusCode)int.Parse(statusHeaderTokens[1]);
                    string statusDescription = string.Join(" ", statusHeaderTokens, 2, statusHeaderTokens.Length - 2);
                    // Only 200, 201 and 202 count as success; any other code, such as 407, fails
                    // with that code and its description in the message.
                    if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Created && statusCode != HttpStatusCode.Accepted)
                    {
                        throw new WebException("Proxy server rejected request: " + ((int)statusCode) + " " + statusDescription, WebExceptionStatus.ReceiveFailure);
                    }
                }
                // The handshake runs over the raw read and write streams, inside the tunnel when
                // there is one, and the certificate is checked against the request host, not the
                // proxy.
                SecureRandom rand = new SecureRandom();
                tlsProtocol = new TlsClientProtocol(readStream, writeStream, rand);
                MyDefaultTlsClient client = new MyDefaultTlsClient(requestUri.Host);
                tlsProtocol.Connect(client);
            }
            catch
            {
                socket.Close();
                throw;
            }
            // A non-empty ContentType or a positive ContentLength replaces a header of the same
            // name that was added by hand; a ContentLength of 0 or -1 adds no Content-Length
            // header.
            if (!string.IsNullOrEmpty(this.ContentType))
            {
                Headers["Content-Type"] = ContentType;
            }
            if (ContentLength > 0)
            {
                Headers["Content-Length"] = ContentLength.ToString(CultureInfo.InvariantCulture);
            }
            // A body type with no length and no transfer coding turns on chunking: ContentType
            // "application/json" with ContentLength -1 (or 0) gives "Transfer-Encoding: chunked",
            // which GetRequestStream then follows.
            if (string.IsNullOrEmpty(Headers["Content-Length"]) && !string.IsNullOrEmpty(Headers["Content-Type"])
                && string.IsNullOrEmpty(Headers.Get("Transfer-Encoding")))
            {
                Headers["Transfer-Encoding"] = "chunked";
            }
            byte[] header = CreateRequestHeader(this.Method, requestUri.OriginalString, this.Headers);
            tlsProtocol.Stream.Write(header, 0, header.Length);
        }

        /// <summary>
        /// Offers no client certificate and checks the server's certificate chain and name using
        /// the platform's X509Chain.
        /// </summary>
        private class MyTlsAuthentication : TlsAuthentication
        {
            private readonly string host;

            public MyTlsAuthentication(string host)
            {
                this.host = host;
            }

            public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
            {
                return null;
            }

            /// <summary>
            /// Runs during the handshake; throwing TlsFatalAlert aborts Connect with a
            /// bad_certificate alert, and EstablishConnection then closes the socket.
            /// </summary>
            public void NotifyServerCertificate(Certificate serverCertificate)
            {
                Org.BouncyCastle.Asn1.X509.X509CertificateStructure[] chainCerts = serverCertificate == null ? null : serverCertificate.GetCertificateList();
                if (chainCerts == null || chainCerts.Length == 0)
                {
                    throw new TlsFatalAlert(AlertDescription.bad_certificate);
                }
                // The first certificate is taken as the server's own, and the rest go into
                // ExtraStore as intermediates; the chain must end in a root the system trusts, and
                // revocation is not checked.
                System.Security.Cryptography.X509Certificates.X509Certificate2 leaf = new System.Security.Cryptography.X509Certificates.X509Certificate2(chainCerts[0].GetEncoded());
                System.Security.Cryptography.X509Certificates.X509Chain chain = new System.Security.Cryptography.X509Certificates.X509Chain();
                chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
                for (int i = 1; i < chainCerts.Length; i++)
                {
                    chain.ChainPolicy.ExtraStore.Add(new System.Security.Cryptography.X509Certificates.X509Certificate2(chainCerts[i].GetEncoded()));
                }
                if (!chain.Build(leaf) || !MatchesHost(chainCerts[0], leaf))
                {
                    throw new TlsFatalAlert(AlertDescription.bad_certificate);
                }
            }

            /// <summary>
            /// Collects DNS and IP address alternative names and falls back to the DNS name the
            /// platform reports for the certificate only when there are none of those.
            /// </summary>
            private bool MatchesHost(Org.BouncyCastle.Asn1.X509.X509CertificateStructure leafStructure, System.Security.Cryptography.X509Certificates.X509Certificate2 leaf)
            {
                List<string> names = new List<string>();
                System.Collections.ICollection altNames = new Org.BouncyCastle.X509.X509Certificate(leafStructure).GetSubjectAlternativeNames();
                if (altNames != null)
                {
                    foreach (System.Collections.IList altName in altNames)
                    {
                        int nameType = (int)altName[0];
                        if (nameType == Org.BouncyCastle.Asn1.X509.GeneralName.DnsName || nameType == Org.BouncyCastle.Asn1.X509.GeneralName.IPAddress)
                        {
                            // BouncyCastle gives an IP address as "#" and its hex bytes.
                            names.Add(nameType == Org.BouncyCastle.Asn1.X509.GeneralName.IPAddress ? new IPAddress(Org.BouncyCastle.Utilities.Encoders.Hex.Decode(((string)altName[1]).Substring(1))).ToString() : altName[1] as string);
                        }
                    }
                }
                if (names.Count == 0)
                {
                    names.Add(leaf.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.DnsName, false));
                }
                foreach (string name in names)
                {
                    if (name == null)
                    {
                        continue;
                    }
                    if (string.Equals(name, host, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    // A wildcard covers exactly one label: for "*.example.com", the host
                    // "api.example.com" gives dotPos 3 and ".example.com" on both sides, which
                    // matches, while "a.b.example.com" compares ".b.example.com" and fails. A host
                    // with no dot never matches a wildcard.
                    int dotPos = host.IndexOf('.');
                    if (name.StartsWith("*.") && dotPos > 0
                        && string.Equals(host.Substring(dotPos), name.Substring(1), StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Uses the default BouncyCastle client settings but checks the server against the host
        /// passed in at construction.
        /// </summary>
        private class MyDefaultTlsClient : DefaultTlsClient
        {
            private readonly string host;

            public MyDefaultTlsClient(string host)
            {
                this.host = host;
            }

            public override TlsAuthentication GetAuthentication()
            {
                return new MyTlsAuthentication(host);
            }
        }

        /// <summary>
        /// Builds the request line, one "Name: value" line per header and the blank line that ends
        /// the head; characters outside ASCII become '?'.
        /// </summary>
        private byte[] CreateRequestHeader(string method, string address, WebHeaderCollection headers)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(method).Append(" ").Append(address).Append(" HTTP/1.1").Append("\r\n");
            foreach (string name in headers.Keys)
            {
                string value = headers[name];
                builder.Append(name).Append(": ").Append(value).Append("\r\n");
            }
            builder.Append("\r\n");

            return Encoding.ASCII.GetBytes(builder.ToString());
        }

        /// <summary>
        /// Writes straight to the socket without TLS and is called only for the proxy CONNECT
        /// exchange.
        /// </summary>
        private void WriteAscii(NetworkStream stream, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Both stay null until EstablishConnection runs; tlsProtocol is set once the handshake
        /// starts and is handed to the response, whose Close shuts it.
        /// </summary>
        private Socket socket;
        private TlsClientProtocol tlsProtocol;
    }
}
