namespace Prism.Core;

/// <summary>
/// Reads, extracts and creates archives for the explorer, and lists folders and the Home and This
/// PC views in the same form. ZIP and JAR go through System.IO.Compression and SharpCompress,
/// TAR, tar.gz, 7z and RAR through SharpCompress; 7z is written by SevenZipWriter.
/// </summary>
public sealed partial class ArchiveService
{
    /// <summary>File name endings the explorer opens as archives, longest first.</summary>
    public static readonly string[] Extensions =
        [".tar.gz", ".tgz", ".zip", ".jar", ".mcpack", ".7z", ".rar", ".tar", ".gz"];

    public static bool IsSupported(string path) =>
        Extensions.Any(x => path.EndsWith(x, StringComparison.OrdinalIgnoreCase));
}
