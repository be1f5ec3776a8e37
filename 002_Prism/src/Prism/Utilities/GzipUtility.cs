/*
 * Detects gzip data by its two-byte magic header and inflates gzip byte arrays.
 */
using System.IO;
using System.IO.Compression;


namespace Prism.Utilities
{
    public static class GzipUtility
    {
        // Header ID used to identify a file as being compressed with Gzip
        private static readonly ushort GzipMagicHeader = 0x1f8b;


        /// <summary>
        /// Combines the first two bytes in big-endian order before comparing. Buffers shorter than
        /// two bytes are reported as not gzip.
        /// </summary>
        public static bool IsGzip(byte[] buffer)
        {
            return (buffer.Length >= 2)
                && ((buffer[0] << 8 | buffer[1]) == GzipUtility.GzipMagicHeader);
        }

        public static bool IsGzip(Stream stream)
        {
            // Reads two bytes and then rewinds to position zero rather than to the earlier
            // position, so the stream must be seekable. A short stream yields -1 from ReadByte,
            // and the comparison fails.
            var header = (stream.ReadByte() << 8 | stream.ReadByte());
            stream.Seek(0, SeekOrigin.Begin);

            return header == GzipUtility.GzipMagicHeader;
        }

        /// <summary>
        /// Wraps the bytes in a decompressing GZipStream and drains it through StreamUtility.Read.
        /// </summary>
        public static byte[] Decompress(byte[] buffer)
        {
            using (var stream = new MemoryStream(buffer))
            {
                using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
                {
                    return StreamUtility.Read(gzip);
                }
            }
        }
    }
}
