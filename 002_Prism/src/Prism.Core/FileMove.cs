namespace Prism.Core;

/// <summary>
/// Moves files and folders into a destination folder with the same conflict rules as
/// <see cref="FileOperations.Copy"/>. Within a volume an item is renamed in one step; across
/// volumes, and when folders are merged, it is copied and the source deleted afterwards.
/// </summary>
public static class FileMove
{
    public static void Move(IReadOnlyList<string> paths, string destination, ConflictPolicy policy, IProgress<WorkProgress>? progress, CancellationToken cancellation)
    {
        var folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(destination));
        for (var index = 0; index < paths.Count; index++)
        {
            cancellation.ThrowIfCancellationRequested();
            var source = Path.TrimEndingDirectorySeparator(Path.GetFullPath(paths[index]));
            // An item already in the destination folder stays where it is.
            if (string.Equals(Path.GetDirectoryName(source), folder, FileOperations.PathComparison)) continue;
            progress?.Report(new WorkProgress("Moving " + Path.GetFileName(source), index * 100d / paths.Count, paths.Count));
            if (FileOperations.Target(source, folder, policy) is not { } target) continue;
            if (Directory.Exists(source)) MoveDirectory(source, target, cancellation);
            else File.Move(source, target, true);
        }
    }

    static void MoveDirectory(string source, string target, CancellationToken cancellation)
    {
        cancellation.ThrowIfCancellationRequested();
        FileOperations.RefuseInsideItself(source, target);
        if (!Directory.Exists(target))
        {
            try { Directory.Move(source, target); return; }
            // Directory.Move can't cross volumes: the contents move one by one below instead.
            catch (IOException) when (Directory.Exists(source) && !Directory.Exists(target)) { }
        }

        Directory.CreateDirectory(target);
        foreach (var child in Directory.EnumerateFileSystemEntries(source).ToArray())
        {
            cancellation.ThrowIfCancellationRequested();
            var next = Path.Combine(target, Path.GetFileName(child));
            if (Directory.Exists(child)) MoveDirectory(child, next, cancellation);
            else File.Move(child, next, true);
        }

        Directory.Delete(source);
    }
}
