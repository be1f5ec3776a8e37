using System.Buffers.Binary;
using System.Text;
using SharpCompress.Compressors.LZMA;

namespace Prism.Core;

/// <summary>
/// Writes a 7z archive, which SharpCompress can read but not write: the files' data as one solid
/// LZMA stream (SharpCompress's encoder), then the header with names, times and attributes.
/// Items without data are folders. The output must be seekable: the start header is written last.
/// </summary>
internal static class SevenZipWriter
{
    public static void Write(Stream output, (string Name, Func<Stream>? Open, DateTime Modified)[] items, CancellationToken cancellation)
    {
        var start = output.Position;
        output.Write(new byte[32]);
        var sizes = new List<long>();
        var crcs = new List<uint>();
        byte[] properties;
        using (var lzma = new LzmaStream(new LzmaEncoderProperties(), false, new KeepOpen(output)))
        {
            properties = lzma.Properties;
            var buffer = new byte[81920];
            foreach (var item in items.Where(x => x.Open is not null))
            {
                using var source = item.Open!();
                long size = 0;
                uint crc = 0;
                for (int read; (read = source.Read(buffer)) > 0; size += read)
                {
                    cancellation.ThrowIfCancellationRequested();
                    crc = Crc(buffer.AsSpan(0, read), crc);
                    lzma.Write(buffer, 0, read);
                }
                sizes.Add(size); crcs.Add(crc);
            }
        }
        var packed = output.Position - start - 32;

        var header = new MemoryStream();
        void Byte(int value) => header.WriteByte((byte)value);
        void Number(long value)
        {
            // 7z numbers: the count of leading one bits in the first byte gives the extra bytes.
            var v = (ulong)value;
            int first = 0, mask = 0x80, i;
            for (i = 0; i < 8; i++)
            {
                if (v < 1UL << (7 * (i + 1))) { first |= (int)(v >> (8 * i)); break; }
                first |= mask; mask >>= 1;
            }
            Byte(first);
            for (; i > 0; i--) { Byte((int)(v & 0xFF)); v >>= 8; }
        }
        void Property(int id, byte[] data) { Byte(id); Number(data.Length); header.Write(data); }

        Byte(0x01);                                                          // Header
        if (sizes.Count > 0)
        {
            Byte(0x04);                                                      // MainStreamsInfo
            Byte(0x06); Number(0); Number(1); Byte(0x09); Number(packed); Byte(0x00);
            Byte(0x07); Byte(0x0B); Number(1); Byte(0x00);                   // one folder, inline
            Number(1); Byte(0x23); header.Write([3, 1, 1]); Number(properties.Length); header.Write(properties);
            Byte(0x0C); Number(sizes.Sum()); Byte(0x00);
            Byte(0x08); Byte(0x0D); Number(sizes.Count);                     // SubStreamsInfo
            Byte(0x09); foreach (var size in sizes.SkipLast(1)) Number(size);
            Byte(0x0A); Byte(1); foreach (var crc in crcs) header.Write(BitConverter.GetBytes(crc));
            Byte(0x00);
            Byte(0x00);
        }
        Byte(0x05); Number(items.Length);                                    // FilesInfo
        if (items.Any(x => x.Open is null))
        {
            var empty = new byte[(items.Length + 7) / 8];
            for (var i = 0; i < items.Length; i++) if (items[i].Open is null) empty[i / 8] |= (byte)(0x80 >> (i % 8));
            Property(0x0E, empty);
        }
        Property(0x11, [0, .. items.SelectMany(x => Encoding.Unicode.GetBytes(x.Name + "\0"))]);
        Property(0x14, [1, 0, .. items.SelectMany(x => BitConverter.GetBytes(x.Modified.ToFileTimeUtc()))]);
        Property(0x15, [1, 0, .. items.SelectMany(x => BitConverter.GetBytes(x.Open is null ? 0x10 : 0x20))]);
        Byte(0x00);
        Byte(0x00);

        var bytes = header.ToArray();
        output.Write(bytes);
        var end = output.Position;
        var signature = new byte[32];
        new byte[] { (byte)'7', (byte)'z', 0xBC, 0xAF, 0x27, 0x1C, 0, 4 }.CopyTo(signature, 0);
        BinaryPrimitives.WriteInt64LittleEndian(signature.AsSpan(12), packed);
        BinaryPrimitives.WriteInt64LittleEndian(signature.AsSpan(20), bytes.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(signature.AsSpan(28), Crc(bytes));
        BinaryPrimitives.WriteUInt32LittleEndian(signature.AsSpan(8), Crc(signature.AsSpan(12)));
        output.Position = start;
        output.Write(signature);
        output.Position = end;
    }

    /// <summary>CRC-32 (IEEE), continued from a previous value.</summary>
    private static uint Crc(ReadOnlySpan<byte> data, uint crc = 0)
    {
        crc = ~crc;
        foreach (var value in data)
        {
            crc ^= value;
            for (var bit = 0; bit < 8; bit++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
        }
        return ~crc;
    }

    /// <summary>Lets the encoder finish its stream without closing the archive file.</summary>
    private sealed class KeepOpen(Stream inner) : Stream
    {
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => inner.Length;
        public override long Position { get => inner.Position; set => throw new NotSupportedException(); }
        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
    }
}
