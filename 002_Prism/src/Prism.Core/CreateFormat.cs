namespace Prism.Core;

/// <summary>
/// The container a new archive is written in. Tar is compressed with gzip when the file name ends
/// in .gz or .tgz; GZip compresses one file.
/// </summary>
public enum CreateFormat { Zip, SevenZip, Jar, Tar, GZip }

/// <summary>One choice of the compression dialog.</summary>
public sealed record ArchiveChoice(string Label, CreateFormat Format, string Extension, bool SingleFile = false);

public static class ArchiveFormats
{
    /// <summary>The formats offered when creating an archive, in the dialog's order.</summary>
    public static readonly ArchiveChoice[] Choices =
    [
        new("ZIP", CreateFormat.Zip, ".zip"),
        new("7z", CreateFormat.SevenZip, ".7z"),
        new("JAR", CreateFormat.Jar, ".jar"),
        new("TAR.GZ", CreateFormat.Tar, ".tar.gz"),
        new("TAR", CreateFormat.Tar, ".tar"),
        new("GZip (one file)", CreateFormat.GZip, ".gz", true)
    ];
}
