/*
 * Reads and exposes the HTTP response that arrives over an already established TLS connection. The
 * constructor parses the status line and headers at once, leaving the body unread on the TLS
 * stream. GetResponseStream then wraps that same stream, so the body is read either as chunks or
 * up to the Content-Length. Status codes other than 200, 201 and 202 end construction with a
 * WebException that carries this response, and Close shuts the TLS connection that the request
 * opened.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Org.BouncyCastle.Crypto.Tls;
using System.Globalization;

namespace Infra.Net.BCHttps
{
    public class BCHttpResponse : WebResponse
    {
        internal BCHttpResponse(Uri responseUri, TlsClientProtocol tlsProtocol)
        {
            this.responseUri = responseUri;
            this.tlsProtocol = tlsProtocol;
            this.headers = new WebHeaderCollection();
            this.ContentLength = -1;
            // Headers are parsed before the status check so that the response handed over inside
            // the WebException already has its status and headers filled in.
            ReadResponseHeaders(tlsProtocol.Stream);
            if (this.StatusCode != HttpStatusCode.OK && this.StatusCode != HttpStatusCode.Created 
                && this.StatusCode != HttpStatusCode.Accepted)
            {
                throw new WebException("Erroneous Status Code", null, WebExceptionStatus.UnknownError, this);
            }
        }

        public string HttpVersion
        {
            get;
            set;
        }

        public HttpStatusCode StatusCode
        {
            get;
            set;
        }

        public string StatusDescription
        {
            get;
            set;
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
            get { return headers; }
        }

        public override Uri ResponseUri
        {
            get { return responseUri; }
        }

        public override void Close()
        {
            // Ends the TLS connection shared with the request, and the body stream wraps that same
            // connection, so read the body before calling this.
            tlsProtocol.Close();
        }

        public override Stream GetResponseStream()
        {
            bool chunked = false;
            string encoding = this.Headers.Get("Transfer-Encoding");
            // Only the exact, case-sensitive value "chunked" turns on chunk decoding; a value such
            // as "Chunked" or "gzip, chunked" is read as a raw body.
            if (!string.IsNullOrEmpty(encoding) && encoding == "chunked")
            {
                chunked = true;
            }
            long? contentLengthToRead = null;
            // A missing Content-Length (-1) is treated as unknown, so the body is read until the
            // connection ends.
            if (this.ContentLength != -1)
            {
                contentLengthToRead = this.ContentLength;
            }
            // Each call makes a new wrapper with fresh length and chunk counters over the same TLS
            // stream, so read a body through one returned stream only.
            return new NonCloseableHttpStream(tlsProtocol.Stream, chunked, contentLengthToRead);
        }

        public override bool IsFromCache
        {
            get { return false; }
        }

        public override bool IsMutuallyAuthenticated
        {
            get { return false; }
        }

        private void ReadResponseHeaders(Stream stream)
        {
            // The header block is read byte by byte up to and including the blank line, so the
            // first byte of the body stays unread on the stream.
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            byte[] responseData = StreamHelper.ReadResponseUntilByteSequence(stream, headerEnd);
            // Removing empty entries drops the trailing blank line, which leaves the status line
            // first and then one entry per header line.
            string[] lines = Encoding.ASCII.GetString(responseData).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
            {
                throw new WebException("Bad response received", WebExceptionStatus.ReceiveFailure);
            }
            // For "HTTP/1.1 404 Not Found" this gives version "HTTP/1.1", status 404 and
            // description "Not Found", with the words after the code joined again by single
            // spaces.
            string[] statusHeaderTokens = lines[0].Split(new char[] { ' ' });
            this.HttpVersion = statusHeaderTokens[0];
            this.StatusCode = (HttpStatusCode)int.Parse(statusHeaderTokens[1]);
            this.StatusDescription = string.Join(" ", statusHeaderTokens, 2, statusHeaderTokens.Length - 2);
            if (lines.Length > 1)
            {
                for (int i = 1; i < lines.Length; i++)
                {
                    string line = lines[i];
                    // Lines with no colon, or starting with one, are skipped; TrimEnd and
                    // TrimStart with an empty array strip white space, so "Content-Length: 42"
                    // gives name "Content-Length" and value "42".
                    int sepPos = line.IndexOf(':');
                    if (sepPos > 0)
                    {
                        string name = line.Substring(0, sepPos).TrimEnd(new char[] { });
                        string value = line.Substring(sepPos + 1).TrimStart(new char[] { });
                        Headers.Add(name, value);
                        // Content-Type and Content-Length are matched without regard to case and
                        // copied into the properties that GetResponseStream and callers read.
                        if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            ContentType = value;
                        }
                        else if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
                        {
                            long len = 0;
                            // NumberStyles.None accepts digits only; a signed or malformed length
                            // is ignored and ContentLength stays -1.
                            if (long.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out len))
                            {
                                this.ContentLength = len;
                            }
                        }
                    }
                }
            }
        }

        private Uri responseUri;
        private TlsClientProtocol tlsProtocol;
        private WebHeaderCollection headers;
    }
}
