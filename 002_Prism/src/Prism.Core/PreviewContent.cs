using System.IO.Compression;
using System.Text;
using System.Xml;

namespace Prism.Core;

/// <summary>
/// What the details pane can show for a file type, and the text it shows for documents, text
/// files and everything else (a hex dump). Extensions are compared ignoring case.
/// </summary>
public static class PreviewContent
{
    public static readonly IReadOnlySet<string> Media = Set(".mp3 .wav .wma .m4a .aac .flac .ogg .mp4 .m4v .mov .wmv .avi .mkv .webm .mpg .mpeg");
    public static readonly IReadOnlySet<string> Images = Set(".png .jpg .jpeg .jfif .gif .bmp .tif .tiff .ico .webp");
    public static readonly IReadOnlySet<string> Documents = Set(".docx .xlsx .pptx .odt .ods .odp");
    public static readonly IReadOnlySet<string> Text = Set(".txt .md .markdown .json .xml .yaml .yml .csv .log .ini .cfg .conf .toml .properties .lang .mcmeta .mcfunction .cs .java .js .ts .py .c .cpp .h .hpp .css .html .htm .svg .sh .ps1 .bat .cmd .sql .gradle .gitignore");

    const int MaxText = 64 * 1024;
    const string Cut = "\n\n… preview truncated";

    static HashSet<string> Set(string extensions) => new(extensions.Split(' '), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The text of an Office Open XML or OpenDocument file: paragraphs (and spreadsheet strings)
    /// one a line, at most 64 K characters.
    /// </summary>
    public static string Document(byte[] bytes, string extension, CancellationToken cancellation)
    {
        using var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read);
        var parts = zip.Entries.Where(entry => extension.ToLowerInvariant() switch
        {
            ".docx" => entry.FullName == "word/document.xml",
            ".xlsx" => entry.FullName == "xl/sharedStrings.xml",
            ".pptx" => entry.FullName.StartsWith("ppt/slides/slide", StringComparison.Ordinal) && entry.FullName.EndsWith(".xml", StringComparison.Ordinal),
            _ => entry.FullName == "content.xml"
        }).OrderBy(entry => entry.FullName.Length).ThenBy(entry => entry.FullName, StringComparer.Ordinal);
        var text = new StringBuilder();
        foreach (var part in parts)
        {
            using var reader = XmlReader.Create(part.Open(), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
            while (text.Length < MaxText && reader.Read())
            {
                cancellation.ThrowIfCancellationRequested();
                if (reader.NodeType is XmlNodeType.Text or XmlNodeType.SignificantWhitespace) text.Append(reader.Value);
                else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName is "p" or "h" or "si") text.Append('\n');
            }
        }

        var result = text.ToString().Trim();
        return result.Length == 0 ? "This document has no text to preview." : result.Length > MaxText ? result[..MaxText] + Cut : result;
    }

    /// <summary>Text by its byte-order mark, else UTF-8, else Latin-1 when the bytes aren't UTF-8.</summary>
    public static string DecodeText(byte[] bytes, bool truncated)
    {
        string text;
        if (bytes is [0xFF, 0xFE, ..]) text = Encoding.Unicode.GetString(bytes, 2, (bytes.Length - 2) & ~1);
        else if (bytes is [0xFE, 0xFF, ..]) text = Encoding.BigEndianUnicode.GetString(bytes, 2, (bytes.Length - 2) & ~1);
        else
        {
            var start = bytes is [0xEF, 0xBB, 0xBF, ..] ? 3 : 0;
            try
            {
                // A cut-off file may end inside a character: without a flush the decoder keeps
                // those last bytes back instead of failing on them.
                var decoder = new UTF8Encoding(false, true).GetDecoder();
                var chars = new char[bytes.Length];
                text = new string(chars, 0, decoder.GetChars(bytes, start, bytes.Length - start, chars, 0, !truncated));
            }
            catch (DecoderFallbackException) { text = Encoding.Latin1.GetString(bytes, start, bytes.Length - start); }
        }

        return truncated ? text + Cut : text;
    }

    /// <summary>Offset, 16 bytes in hex and the printable ASCII characters, one row a line.</summary>
    public static string Hex(byte[] bytes, bool truncated)
    {
        var text = new StringBuilder();
        for (var offset = 0; offset < bytes.Length; offset += 16)
        {
            var row = bytes.AsSpan(offset, Math.Min(16, bytes.Length - offset));
            text.Append(offset.ToString("X8")).Append("  ").Append(string.Join(' ', row.ToArray().Select(b => b.ToString("X2"))).PadRight(48))
                .Append(' ').Append(row.ToArray().Select(b => b is >= 0x20 and < 0x7F ? (char)b : '.').ToArray()).Append('\n');
        }

        return text.ToString().TrimEnd('\n') + (truncated ? Cut : "");
    }
}
