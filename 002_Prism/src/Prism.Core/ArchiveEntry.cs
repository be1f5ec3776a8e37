namespace Prism.Core;

/// <summary>
/// One entry of a listing. In an archive Path is the inner path with '/' separators and folders end
/// in '/'; in a folder listing it is the full path on disk. A Size below zero means unknown.
/// </summary>
public sealed record ArchiveEntry(string Path, bool IsDirectory, long Size, DateTime? Modified = null, bool Encrypted = false);
