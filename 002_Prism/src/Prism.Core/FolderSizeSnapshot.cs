namespace Prism.Core;

/// <summary>
/// A folder's size as the explorer shows it: the result, when it was taken (local time), and the
/// folder it belongs to (a path on disk, an inner archive folder, or null for a whole archive).
/// IsStale: saved in an earlier session or changed since and not yet re-read. IsLive: the folder
/// is watched, so changes are applied as they happen.
/// </summary>
public sealed record FolderSizeSnapshot(DateTime Updated, string? Path, FolderSizeResult Result)
{
    public bool IsStale { get; init; }
    public bool IsLive { get; init; }
}
