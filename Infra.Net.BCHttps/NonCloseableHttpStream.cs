/*
 * Wraps the TLS stream to frame an HTTP body. When chunked, writes become HTTP/1.1 chunks and
 * reads decode them; otherwise bytes pass through, and reads stop once a known length has been
 * read. Closing it does not close the wrapped stream, so the connection outlives a finished
 * request body and can still carry the response. Position, seeking and length calls go straight to
 * the wrapped stream, and chunk state lives in per-instance fields, so a body must be read through
 * one instance.
 */
using System;
using System.IO;
using System.Text;

namespace Infra.Net.BCHttps
{
    internal class NonCloseableHttpStream : Stream
    {
        /// <summary>
        /// With no length given, non-chunked reads pass through until the wrapped stream ends.
        /// </summary>
        public NonCloseableHttpStream(Stream baseStream)
            : this(baseStream, false)
        {
        }

        public NonCloseableHttpStream(Stream baseStream, bool chunked)
        {
            this.stream = baseStream;
            this.chunked = chunked;
        }

        public NonCloseableHttpStream(Stream baseStream, bool chunked, long? contentLengthToRead)
        {
            this.stream = baseStream;
            this.chunked = chunked;
            this.contentLengthToRead = contentLengthToRead;
        }

        public override bool CanRead
        {
            get { return this.stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return this.stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return this.stream.CanWrite; }
        }

        public override long Length
        {
            get { return this.stream.Length; }
        }

        public override long Position
        {
            get
            {
                return this.stream.Position;
            }
            set
            {
                this.stream.Position = value;
            }
        }

        public override void Flush()
        {
            this.stream.Flush();
        }

        /// <summary>
        /// Returns 0 once the body is done, either because the known length has been reached or
        /// because the zero-size chunk has been read. A chunked read never goes past the current
        /// chunk, so it can return fewer bytes than asked even when more chunks follow.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int ret = 0;
            if (!chunked)
            {
                // With a length of 100 and 100 bytes already read, the stream is not touched and 0
                // is returned.
                if (!this.contentLengthToRead.HasValue || this.bytesReadFromStream < this.contentLengthToRead)
                {
                    ret = this.stream.Read(buffer, offset, count);
                    this.bytesReadFromStream += ret;
                }
            }
            else
            {
                // bytesInChunk is what remains of the current chunk; when it reaches 0, the next
                // size line is read unless the last chunk has already been seen.
                int bytesInChunk = this.internalChunkBufferLen - this.internalChunkBufferOffset;
                if (bytesInChunk == 0 && !this.lastChunkRead)
                {
                    // no bytes left in current chunk, read the next chunk size
                    byte[] sizeBytes = StreamHelper.ReadResponseUntilByteSequence(this.stream, crLf);
                    // The size line comes back with its CRLF, which is cut off before hex parsing,
                    // so "1A\r\n" gives 26. Hex parsing can yield a negative int ("FFFFFFFF" gives
                    // -1), hence the check below.
                    int size = int.Parse(Encoding.ASCII.GetString(sizeBytes, 0, sizeBytes.Length - 2), System.Globalization.NumberStyles.HexNumber);
                    if (size < 0)
                    {
                        throw new InvalidDataException("Invalid chunk size");
                    }
                    this.internalChunkBufferLen = size;
                    this.internalChunkBufferOffset = 0;
                    // A zero-size chunk ends the body, and later reads return 0; two bytes are
                    // skipped assuming no trailer headers follow.
                    if (size == 0)
                    {
                        this.lastChunkRead = true;
                        this.stream.ReadByte(); // \r
                        this.stream.ReadByte(); // \n
                    }
                    bytesInChunk = size;
                }
                if (bytesInChunk > 0)
                {
                    int toRead = Math.Min(bytesInChunk, count);
                    if (toRead > 0)
                    {
                        ret = this.stream.Read(buffer, offset, toRead);
                        // A stream that ends inside a chunk is treated as an error, not as a
                        // normal end of the body.
                        if (ret == 0)
                        {
                            throw new EndOfStreamException();
                        }
                        this.internalChunkBufferOffset += ret;
                        // Once the whole chunk has been handed out, the CRLF after its data is
                        // skipped so that the next read starts at a size line.
                        if (this.internalChunkBufferOffset == this.internalChunkBufferLen)
                        {
                            this.stream.ReadByte(); // \r
                            this.stream.ReadByte(); // \n
                        }
                    }
                }
                else
                {
                    ret = 0;
                }
            }
            return ret;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Non-chunked writes pass through unchanged, so the caller must send exactly the
            // declared Content-Length.
            if (!this.chunked)
            {
                this.stream.Write(buffer, offset, count);
            }
            else if (count > 0)
            {
                // Each Write becomes one chunk with a hex size, e.g. 300 bytes are sent as
                // "12C\r\n" + data + "\r\n"; a zero-count write sends nothing, as a zero-size
                // chunk would end the body.
                byte[] sizeBytes = Encoding.ASCII.GetBytes(count.ToString("X"));
                this.stream.Write(sizeBytes, 0, sizeBytes.Length);
                this.stream.Write(crLf, 0, crLf.Length);
                this.stream.Write(buffer, offset, count);
                this.stream.Write(crLf, 0, crLf.Length);
            }
        }

        /// <summary>
        /// Ends a chunked body with "0\r\n\r\n" and no trailer headers, then flushes; the wrapped
        /// stream stays open for the response.
        /// </summary>
        public override void Close()
        {
            if (this.chunked)
            {
                // Write empty chunk to mark the end of the stream
                byte[] sizeBytes = Encoding.ASCII.GetBytes(0.ToString("X"));
                this.stream.Write(sizeBytes, 0, sizeBytes.Length);
                this.stream.Write(crLf, 0, crLf.Length);
                this.stream.Write(crLf, 0, crLf.Length);
                this.stream.Flush();
            }
        }
        
        private Stream stream;

        private readonly byte[] crLf = Encoding.ASCII.GetBytes("\r\n");

        private bool chunked;
        /// <summary>
        /// Null means no length limit; only the three-argument constructor sets it.
        /// </summary>
        private long? contentLengthToRead = null;
        private long bytesReadFromStream = 0;
        /// <summary>
        /// The current chunk's size and how much of it has been returned; when the two are equal,
        /// the chunk is used up.
        /// </summary>
        private int internalChunkBufferLen = 0;
        private int internalChunkBufferOffset = 0;
        private bool lastChunkRead = false;
    }
}
