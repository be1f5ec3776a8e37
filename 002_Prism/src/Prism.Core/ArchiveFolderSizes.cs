namespace Prism.Core;

/// <summary>
/// The unpacked size of every folder of an archive, from its listing alone (nothing is extracted).
/// Keys are inner folders with one trailing slash, "" for the root; folders that only appear in
/// deeper paths count too. Entries of unknown size count as zero.
/// </summary>
public static class ArchiveFolderSizes
{
    public static Dictionary<string, FolderSizeSnapshot> Calculate(ArchiveListing archive, CancellationToken cancellation)
    {
        // Per folder: bytes, allocated, files, folders.
        var totals = new Dictionary<string, long[]>(StringComparer.OrdinalIgnoreCase) { [""] = new long[4] };
        void Ensure(string folder)
        {
            if (totals.ContainsKey(folder)) return;
            Ensure(Parent(folder));
            totals[folder] = new long[4];
            for (var above = Parent(folder); ; above = Parent(above)) { totals[above][3]++; if (above.Length == 0) break; }
        }
        foreach (var entry in archive.Entries)
        {
            cancellation.ThrowIfCancellationRequested();
            var path = entry.Path.Replace('\\', '/').TrimStart('/');
            if (entry.IsDirectory) { if (path.Length > 0) Ensure(path.TrimEnd('/') + "/"); continue; }
            var folder = Parent(path);
            Ensure(folder);
            var size = Math.Max(entry.Size, 0);
            for (var above = folder; ; above = Parent(above))
            {
                var total = totals[above];
                total[0] += size; total[1] += FolderSizer.Cluster(size); total[2]++;
                if (above.Length == 0) break;
            }
        }
        var now = DateTime.Now;
        return totals.ToDictionary(x => x.Key, x => new FolderSizeSnapshot(now, x.Key,
            new(new ArchivePath(x.Key), null, true, null, x.Value[0], x.Value[1], x.Value[2] + x.Value[3], x.Value[3], x.Value[2], 1)), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>"a/b/c" and "a/b/c/" are in "a/b/"; top-level items are in "".</summary>
    private static string Parent(string path)
    {
        var slash = path.TrimEnd('/').LastIndexOf('/');
        return slash < 0 ? "" : path[..(slash + 1)];
    }
}
