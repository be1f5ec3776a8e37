namespace Prism.Core;

/// <summary>
/// Copies entries out of an archive into a staging folder of their own under root, for nested
/// archives, the clipboard and drag and drop. A staged archive can itself be staged from, so
/// archives nested at any depth open the same way.
/// </summary>
public sealed class ArchiveTransfer(string root)
{
    /// <summary>Staged copies younger than this are kept by Prune: they may still be in use.</summary>
    public static readonly TimeSpan GracePeriod = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Extracts the entries (inner paths, folders with everything under them) without the prefix
    /// and returns the staged top-level files and folders, one per entry.
    /// </summary>
    public string[] Stage(ArchiveService archives, string archive, string prefix, IReadOnlyCollection<string> entries, string? password,
        long maxBytes, IProgress<WorkProgress>? progress, CancellationToken cancellation)
    {
        var folder = Path.Combine(root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try { archives.Extract(archive, new(folder, ConflictPolicy.Overwrite, maxBytes, 200000), entries, password, progress, cancellation, prefix); }
        catch
        {
            Directory.Delete(folder, true);
            throw;
        }
        return entries
            .Select(x => (x.StartsWith(prefix, StringComparison.Ordinal) ? x[prefix.Length..] : x).TrimEnd('/').Split('/')[0])
            .Distinct()
            .Select(x => Path.Combine(folder, x))
            .Where(x => File.Exists(x) || Directory.Exists(x))
            .ToArray();
    }

    /// <summary>
    /// Deletes staged folders older than the grace period unless they hold one of the protected
    /// paths (archives still open, files still on the clipboard). Folders in use are left.
    /// </summary>
    public void Prune(IEnumerable<string> protectedPaths, DateTime now)
    {
        if (!Directory.Exists(root)) return;
        var kept = protectedPaths.Select(Path.GetFullPath).ToArray();
        foreach (var folder in Directory.EnumerateDirectories(root))
        {
            if (now - Directory.GetLastWriteTimeUtc(folder) < GracePeriod
                || kept.Any(x => x.StartsWith(folder + Path.DirectorySeparatorChar, FileOperations.PathComparison))) continue;
            try
            {
                PathSafety.RejectReparsePoints(folder);
                Directory.Delete(folder, true);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
        }
    }
}
