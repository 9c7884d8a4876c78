/*
 * Reads a stream one byte at a time until a given byte sequence has been seen and returns every
 * byte read, including the sequence. Reading byte by byte means nothing past the sequence is
 * consumed, so the stream is left at the next byte, such as the first byte of a body.
 */
using System.IO;

namespace Infra.Net.BCHttps
{
    internal class StreamHelper
    {
        /// <summary>
        /// An empty sequence is never found, so reading goes on until the stream ends and
        /// EndOfStreamException is thrown.
        /// </summary>
        internal static byte[] ReadResponseUntilByteSequence(Stream stream, byte[] sequence)
        {
            byte[] singleByteBuffer = new byte[1];
            bool continueReading = true;
            using (MemoryStream memstream = new MemoryStream())
            {
                // When a byte equals sequence[0], the inner loop reads further bytes as long as
                // each one matches the next sequence byte; any mismatch returns to the outer loop,
                // which reads a fresh byte.
                while(continueReading)
                {
                    ReadByteFromStream(stream, memstream, singleByteBuffer);
                    for(int i = 0; i < sequence.Length; i++)
                    {
                        if (singleByteBuffer[0] != sequence[i])
                        {
                            break;
                        }
                        if (i == sequence.Length - 1)
                        {
                            // Seen the sequence we wanted, break out
                            continueReading = false;
                            break;
                        }
                        ReadByteFromStream(stream, memstream, singleByteBuffer);
                    }
                }
                return memstream.ToArray();
            }
        }

        private static void ReadByteFromStream(Stream inStream, MemoryStream memStream, byte[] singleByteBuffer)
        {
            // A stream that ends before the sequence is seen throws EndOfStreamException instead
            // of returning partial data.
            if (inStream.Read(singleByteBuffer, 0, 1) == 1)
            {
                memStream.WriteByte(singleByteBuffer[0]);
            }
            else
            {
                throw new EndOfStreamException();
            }
        }
    }
}
