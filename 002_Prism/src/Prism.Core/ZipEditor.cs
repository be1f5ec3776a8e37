using System.IO.Compression;

namespace Prism.Core;

/// <summary>
/// Adds, replaces and removes entries of ZIP-based archives (ZIP, JAR, .mcpack, …). The archive
/// is copied to a ".prism-backup" file first; the backup is removed once the edited archive has
/// replaced the original, and kept when the edit fails.
/// </summary>
public static class ZipEditor
{
    /// <summary>True for a file that starts with a ZIP signature, whatever its extension.</summary>
    public static bool Supports(string path)
    {
        try
        {
            using var stream = File.OpenRead(path);
            Span<byte> start = stackalloc byte[4];
            return stream.ReadAtLeast(start, 4, false) == 4 && start[0] == 'P' && start[1] == 'K'
                && (start[2], start[3]) is (3, 4) or (5, 6);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException) { return false; }
    }

    /// <summary>
    /// Removes the entries named (folders with everything under them), then adds the files and
    /// folders under the prefix, replacing entries of the same name. Returns the backup's path.
    /// </summary>
    public static string Edit(string path, IReadOnlyList<string> additions, IReadOnlyList<string> removals, string prefix, long limit,
        IProgress<WorkProgress>? progress, CancellationToken cancellation)
    {
        var files = new List<(string Source, string Name)>();
        foreach (var addition in additions.Select(x => Path.TrimEndingDirectorySeparator(Path.GetFullPath(x))))
        {
            var name = prefix + Path.GetFileName(addition);
            if (!Directory.Exists(addition)) { files.Add((addition, name)); continue; }
            files.AddRange(Directory.EnumerateFiles(addition, "*", SearchOption.AllDirectories)
                .Select(x => (x, name + "/" + Path.GetRelativePath(addition, x).Replace('\\', '/'))));
        }
        if (files.Sum(x => new FileInfo(x.Source).Length) > limit)
            throw new InvalidDataException($"The files to add pass the {FileItem.FormatSize(limit)} limit.");
        var backup = path + ".prism-backup";
        if (File.Exists(backup)) backup = FileOperations.FreeName(backup, false);
        var work = path + ".prism-edit";
        File.Copy(path, backup);
        try
        {
            File.Copy(path, work, true);
            using (var zip = ZipFile.Open(work, ZipArchiveMode.Update))
            {
                bool Removed(string name) => removals.Any(x => name == x || name.StartsWith(x.TrimEnd('/') + "/", StringComparison.Ordinal))
                    || files.Any(x => x.Name == name);
                foreach (var entry in zip.Entries.Where(x => Removed(x.FullName)).ToArray()) entry.Delete();
                for (var i = 0; i < files.Count; i++)
                {
                    cancellation.ThrowIfCancellationRequested();
                    progress?.Report(new("Adding " + files[i].Name, i * 100d / files.Count, files.Count));
                    zip.CreateEntryFromFile(files[i].Source, files[i].Name, CompressionLevel.Optimal);
                }
            }
            File.Move(work, path, true);
        }
        catch
        {
            File.Delete(work);
            throw;
        }
        File.Delete(backup);
        return backup;
    }
}
