namespace Prism.Core;

/// <summary>Lists a folder on disk item by item, so a large folder can be shown while it is read.</summary>
public static class Enumerate
{
    /// <summary>Hands each item of the folder (and, when recursive, of its subfolders) to found.</summary>
    public static void Run(string path, Action<FileItem> found, bool recursive, CancellationToken cancellation)
    {
        var options = new EnumerationOptions { RecurseSubdirectories = recursive, IgnoreInaccessible = recursive, AttributesToSkip = 0 };
        foreach (var info in new DirectoryInfo(path).EnumerateFileSystemInfos("*", options))
        {
            cancellation.ThrowIfCancellationRequested();
            var directory = info is DirectoryInfo;
            found(new(info.Name, info.FullName, directory, directory ? 0 : ((FileInfo)info).Length, info.LastWriteTimeUtc,
                !directory && ArchiveService.IsSupported(info.Name), false));
        }
    }
}
