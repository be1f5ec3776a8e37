using Prism.Formats;

namespace Prism.Core;

/// <summary>
/// The entries read from an archive (or a folder). Root is the inner folder the entries were
/// listed under ("" for a whole archive) or the folder on disk. Compared by reference: the
/// explorer keys its caches on the listing instance.
/// </summary>
public sealed class ArchiveListing(ArchiveFormat format, string path, string root, IReadOnlyList<ArchiveEntry> entries)
{
    public ArchiveFormat Format { get; } = format;
    public string Path { get; } = path;
    public string Root { get; } = root;
    public IReadOnlyList<ArchiveEntry> Entries { get; } = entries;

    /// <summary>Unpacked size of the files; entries of unknown size count as zero.</summary>
    public long TotalSize => Entries.Where(x => !x.IsDirectory && x.Size > 0).Sum(x => x.Size);
}
