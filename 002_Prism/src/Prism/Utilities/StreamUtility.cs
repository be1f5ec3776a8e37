/*
 * Reads a stream to its end into one byte array.
 */
using System;
using System.IO;


namespace Prism.Utilities
{
    public static class StreamUtility
    {
        public static byte[] Read(Stream stream)
        {
            var buffer = new byte[0];

            var chunk = new byte[8092];
            int length;

            while ((length = stream.Read(chunk, 0, chunk.Length)) != 0)
            {
                // The result grows by each chunk read, the whole buffer is copied on every resize,
                // and the new bytes go at its tail. A stream already at its end gives an empty
                // array.
                Array.Resize(ref buffer, buffer.Length + length);
                Array.Copy(chunk, 0, buffer, buffer.Length - length, length);
            }

            return buffer;
        }
    }
}
