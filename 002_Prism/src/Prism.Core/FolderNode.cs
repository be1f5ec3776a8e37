namespace Prism.Core;

/// <summary>
/// One folder of a measured tree: the files directly inside it (Own*), the totals of its whole
/// tree, and the names of its subfolders. The size index keeps one per folder and saves them.
/// </summary>
internal sealed class FolderNode
{
    public string Path { get; set; } = "";
    public long OwnBytes { get; set; }
    public long OwnAllocated { get; set; }
    public long OwnFiles { get; set; }
    public long Bytes { get; set; }
    public long Allocated { get; set; }
    public long Files { get; set; }
    public long Folders { get; set; }
    public bool Partial { get; set; }
    public string? Skipped { get; set; }
    public DateTime Updated { get; set; }
    public bool Stale { get; set; }
    public List<string> Children { get; set; } = [];
    /// <summary>The snapshot handed out last; cleared whenever the node or its watching changes.</summary>
    internal FolderSizeSnapshot? Cached;

    public FolderSizeResult Result() =>
        new(ArchivePath.Empty, null, !Partial, Skipped, Bytes, Allocated, Files + Folders, Folders, Files, Folders + 1);
}
