namespace Prism.Core;

/// <summary>
/// One file or folder of the search catalog. Archive is "" on disk; for an entry inside an archive
/// it is the archive file and Path the inner path ('/' separators, folders ending in '/').
/// Updated is the local last-write time.
/// </summary>
public sealed record CatalogEntry(string Path, string Name, bool IsDirectory, long Size, DateTime Updated, string Archive);
