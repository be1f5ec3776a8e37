/*
 * Builds a preview for one file, read from disk or through ArchiveService when an archive path is
 * given, and returns a PreviewResult holding text, an image or a message. Load picks a byte cap by
 * file kind and reads up to one byte past it so that truncation shows. It then routes the bytes to
 * DecodeImage, the PDF renderer, document text extraction, or text or hex output. Media files and
 * archives are answered from their metadata alone, and cancellation is checked during and after
 * reading.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Prism.Core;
using WinRT.Interop;

namespace Prism.App;

public static class PreviewService
{
    public static async Task<PreviewResult> Load(FileItem item, string? archive, string? password, int page, CancellationToken cancellation, int imageDimension = 768)
    {
        var ext = item.Extension;
        if (PreviewContent.Media.Contains(ext))
            return new PreviewResult("", null, ext.TrimStart('.').ToUpperInvariant() + " · " + item.SizeText, 0, true);
        if (item.IsArchive)
            return new PreviewResult("Open this archive to browse its contents.", null, "", 0, false);

        bool image = PreviewContent.Images.Contains(ext);
        bool pdf = ext == ".pdf";
        bool document = PreviewContent.Documents.Contains(ext);
        // Caps are 32 MiB for PDFs, 16 MiB for images and documents, 64 KiB for text, and 512
        // bytes for anything else, which is shown as hex.
        int max = pdf ? 32 * 1024 * 1024 : image || document ? 16 * 1024 * 1024 : PreviewContent.Text.Contains(ext) ? 64 * 1024 : 512;
        // Rejects by the recorded size before reading anything; text and binary files are never
        // rejected here, only cut to the cap.
        if ((image || pdf || document) && item.Size > max)
            return new PreviewResult($"Preview is limited to {FileItem.FormatSize(max)} for this file type. Copy or open the file for its full contents.", null, "", 0, false);
        byte[] bytes;
        if (archive is not null)
        {
            // Asking for max + 1 bytes lets an over-limit entry come back longer than max, which
            // the truncation check below relies on.
            bytes = new ArchiveService().Preview(archive, item.Path, password, cancellation, max + 1);
        }
        else
        {
            using FileStream source = new(item.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            // The buffer is the smaller of cap + 1 and the file length, so a 10,000-byte text file
            // gets 10,000 bytes and a 1 MB one gets 65,537.
            bytes = new byte[(int)Math.Min(max + 1L, source.Length)];
            int used = 0;
            // Read may return fewer bytes than asked, so this loops until the buffer is full or
            // the stream ends.
            while (used < bytes.Length)
            {
                cancellation.ThrowIfCancellationRequested();
                int read = source.Read(bytes, used, bytes.Length - used);
                if (read == 0)
                    break;
                used += read;
            }

            // The file is opened with write and delete sharing and can shrink while it is read, so
            // the buffer is cut to what actually arrived.
            if (used != bytes.Length)
                Array.Resize(ref bytes, used);
        }

        cancellation.ThrowIfCancellationRequested();
        // Truncated when more than max bytes came back or the recorded size exceeds what was read:
        // a 100 KB .txt reads 65,537 bytes, is marked truncated and trimmed to 65,536.
        var truncated = bytes.Length > max || item.Size > bytes.Length;
        if (bytes.Length > max)
            Array.Resize(ref bytes, max);
        // Images, PDFs and documents are never shown from partial bytes.
        if ((image || pdf || document) && truncated)
            return new PreviewResult("This file exceeds the preview size limit.", null, "", 0, false);
        if (image)
            return DecodeImage(bytes, ext, imageDimension);
        if (pdf)
            return await Pdf(bytes, page, cancellation);
        if (document)
            return new PreviewResult(PreviewContent.Document(bytes, ext, cancellation), null, "Document text", 0, false);
        return new PreviewResult(PreviewContent.Text.Contains(ext) ? PreviewContent.DecodeText(bytes, truncated) : PreviewContent.Hex(bytes, truncated),
            null, PreviewContent.Text.Contains(ext) ? ext == ".svg" ? "SVG source" : "Text preview" : "Binary preview");
    }

    /// <summary>
    /// Reads only the header first to get the dimensions, then decodes again scaled so the longer
    /// side is at most maximumDimension, clamped to 32–768. A 4000×3000 image gets DecodePixelWidth
    /// 768, and WPF keeps the aspect ratio when only one side is set. Math.Min keeps small images
    /// from being enlarged. OnLoad plus Freeze let the bitmap outlive its stream and be used from
    /// other threads.
    /// </summary>
    public static PreviewResult DecodeImage(byte[] bytes, string extension, int maximumDimension = 768)
    {
        using var stream = new MemoryStream(bytes);
        var fullSize = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.OnDemand).Frames[0];
        // The product is taken as long so that huge dimensions cannot overflow int before the 100
        // megapixel check.
        if ((long)fullSize.PixelWidth * fullSize.PixelHeight > 100_000_000)
            return new PreviewResult("Image exceeds the 100 megapixel preview limit.", null, "", 0, false);

        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        using var decode = new MemoryStream(bytes);
        image.StreamSource = decode;
        maximumDimension = Math.Clamp(maximumDimension, 32, 768);
        if (fullSize.PixelWidth >= fullSize.PixelHeight)
            image.DecodePixelWidth = Math.Min(maximumDimension, fullSize.PixelWidth);
        else
            image.DecodePixelHeight = Math.Min(maximumDimension, fullSize.PixelHeight);
        image.EndInit();
        image.Freeze();
        // Only frame zero is decoded, so formats that may hold several frames are labelled as
        // showing the first.
        var animated = extension is ".gif" or ".tif" or ".tiff";
        return new PreviewResult("", image,
            $"{fullSize.PixelWidth:N0} × {fullSize.PixelHeight:N0} · {extension.TrimStart('.').ToUpperInvariant()}" + (animated ? " · first frame" : ""));
    }

    /// <summary>
    /// Copies the bytes into a WinRT in-memory stream, detaching the writer so that disposing it
    /// leaves the stream open, and rewinds before loading. The page index is clamped, so index 9 on
    /// a 3-page PDF shows "Page 3 of 3". The page is scaled so its longer side is 768 pixels:
    /// 612×792 gives about 593×768. The page count is returned so the caller can offer paging.
    /// </summary>
    private static async Task<PreviewResult> Pdf(byte[] bytes, int index, CancellationToken cancellation)
    {
        using var source = new Windows.Storage.Streams.InMemoryRandomAccessStream();
        using (var writer = new Windows.Storage.Streams.DataWriter(source))
        {
            writer.WriteBytes(bytes);
            await writer.StoreAsync().AsTask(cancellation);
            writer.DetachStream();
        }

        source.Seek(0);
        var document = await Windows.Data.Pdf.PdfDocument.LoadFromStreamAsync(source).AsTask(cancellation);
        if (document.PageCount == 0)
            return new PreviewResult("This PDF has no pages.", null, "", 0, false);

        index = Math.Clamp(index, 0, (int)document.PageCount - 1);
        using var page = document.GetPage((uint)index);
        using var output = new Windows.Storage.Streams.InMemoryRandomAccessStream();
        var scale = 768d / Math.Max(page.Size.Width, page.Size.Height);
        await page.RenderToStreamAsync(output, new Windows.Data.Pdf.PdfPageRenderOptions
        {
            DestinationWidth = (uint)Math.Max(1, page.Size.Width * scale),
            DestinationHeight = (uint)Math.Max(1, page.Size.Height * scale)
        }).AsTask(cancellation);
        cancellation.ThrowIfCancellationRequested();

        output.Seek(0);
        using var read = output.AsStreamForRead();
        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = read;
        image.EndInit();
        image.Freeze();
        return new PreviewResult("", image, $"Page {index + 1} of {document.PageCount}", (int)document.PageCount);
    }
}
