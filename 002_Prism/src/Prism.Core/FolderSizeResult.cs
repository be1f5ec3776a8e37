using Prism.Formats;

namespace Prism.Core;

/// <summary>
/// The totals of a folder tree on disk, or of a folder inside an archive (Path names it there).
/// A result is partial when some item could not be read; Skipped then holds the first reason.
/// Entries counts the folders the result was added up from.
/// </summary>
public sealed class FolderSizeResult(ArchivePath path, ArchiveSizes? archive, bool complete, string? skipped,
    long bytes, long allocated, long items, long folders, long files, long entries)
{
    public ArchivePath Path { get; } = path;
    public ArchiveSizes? Archive { get; } = archive;
    public string? Skipped { get; } = skipped;
    public long Bytes { get; } = bytes;
    /// <summary>Space taken on disk: each file rounded up to whole 4 KB clusters.</summary>
    public long Allocated { get; } = allocated;
    public long Items { get; } = items;
    public long Folders { get; } = folders;
    public long Files { get; } = files;
    public long Entries { get; } = entries;
    public bool IsPartial => !complete;

    /// <summary>"1.21 KB · 3 files · 2 folders", with "· partial" when some items were skipped.</summary>
    public string Summary => $"{FileItem.FormatSize(Bytes)} · {Files:N0} {(Files == 1 ? "file" : "files")} · {Folders:N0} {(Folders == 1 ? "folder" : "folders")}{(IsPartial ? " · partial" : "")}";

    /// <summary>Per-folder totals of a measured tree on disk, handed to the size index by Record.</summary>
    internal IReadOnlyList<FolderNode>? Tree { get; set; }
}

/// <summary>The archive a size result was read from, with the per-folder snapshots it adds up.</summary>
public sealed record ArchiveSizes(ArchiveFormat Format, string Path, string Root, IReadOnlyList<FolderSizeSnapshot> Folders, bool FromMetadata);
