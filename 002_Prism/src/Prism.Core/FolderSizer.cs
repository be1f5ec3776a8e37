using System.Diagnostics;

namespace Prism.Core;

/// <summary>
/// Adds up a folder tree on disk, or the folders of an archive listing. Folders that can't be read
/// are skipped and make the result partial; links to other folders are not followed. Progress
/// reports running totals about every 200 ms. The size index sets the hooks to see each entry and
/// to reuse folders it already knows.
/// </summary>
public sealed class FolderSizer(CancellationToken cancellation, IProgress<FolderSizeResult>? progress)
{
    internal Action<CatalogEntry>? EntryObserved { get; set; }
    internal Action<string>? DirectoryCompleted { get; set; }
    internal Action<string, string>? SkippedItem { get; set; }
    internal Func<string, bool>? ExcludePath { get; set; }
    internal Action<CancellationToken>? YieldScan { get; set; }
    /// <summary>A folder whose known totals may stand in for reading it again, or null.</summary>
    internal Func<string, FolderNode?>? Reuse { get; set; }
    internal Action<FolderNode>? FolderCompleted { get; set; }
    internal Action? MetadataRead { get; set; }
    internal int Parallel { get; set; } = 1;

    private readonly Stopwatch clock = Stopwatch.StartNew();
    private readonly List<FolderNode> tree = [];
    private long bytes, allocated, files, folders, lastReport;
    private string? skipped;

    private static readonly EnumerationOptions Options = new() { IgnoreInaccessible = false, AttributesToSkip = 0, RecurseSubdirectories = false };

    /// <summary>The totals of a folder tree; DirectoryNotFoundException when the folder isn't there.</summary>
    public FolderSizeResult Measure(string path)
    {
        if (!Directory.Exists(path)) throw new DirectoryNotFoundException($"Location is unavailable: {path}");
        var root = Walk(Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)), Parallel);
        var result = root.Result();
        result.Tree = tree;
        return result;
    }

    /// <summary>One snapshot per folder of the archive (the root is ""), from its metadata.</summary>
    public IEnumerable<FolderSizeSnapshot> MeasureArchive(ArchiveListing archive) => ArchiveFolderSizes.Calculate(archive, cancellation).Values;

    internal static long Cluster(long length) => (length + 4095) / 4096 * 4096;

    internal FolderNode Walk(string path, int parallel = 1)
    {
        cancellation.ThrowIfCancellationRequested();
        YieldScan?.Invoke(cancellation);
        var node = new FolderNode { Path = path, Updated = DateTime.Now };
        var subfolders = new List<string>();
        try
        {
            foreach (var info in new DirectoryInfo(path).EnumerateFileSystemInfos("*", Options))
            {
                cancellation.ThrowIfCancellationRequested();
                MetadataRead?.Invoke();
                if (ExcludePath?.Invoke(info.FullName) == true) continue;
                if (!info.Exists)
                {
                    // Listed but its metadata can't be read (a name the system can't open, or gone).
                    Skip(node, info.FullName, "The item could not be read.");
                    continue;
                }
                if (info is DirectoryInfo)
                {
                    // Junctions and links to folders are not followed, so nothing counts twice.
                    if (info.Attributes.HasFlag(FileAttributes.ReparsePoint)) continue;
                    subfolders.Add(info.FullName);
                    node.Children.Add(info.Name);
                    EntryObserved?.Invoke(new(info.FullName, info.Name, true, 0, info.LastWriteTime, ""));
                    continue;
                }
                var length = ((FileInfo)info).Length;
                node.OwnBytes += length;
                node.OwnAllocated += Cluster(length);
                node.OwnFiles++;
                Interlocked.Add(ref bytes, length);
                Interlocked.Add(ref allocated, Cluster(length));
                Interlocked.Increment(ref files);
                EntryObserved?.Invoke(new(info.FullName, info.Name, false, length, info.LastWriteTime, ""));
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            Skip(node, path, error.Message);
        }
        DirectoryCompleted?.Invoke(path);
        var children = new FolderNode[subfolders.Count];
        void Child(int index)
        {
            var child = Reuse?.Invoke(subfolders[index]);
            if (child is not null)
            {
                Interlocked.Add(ref bytes, child.Bytes);
                Interlocked.Add(ref allocated, child.Allocated);
                Interlocked.Add(ref files, child.Files);
                Interlocked.Add(ref folders, child.Folders);
            }
            children[index] = child ?? Walk(subfolders[index]);
            Interlocked.Increment(ref folders);
        }
        if (parallel > 1)
            try { System.Threading.Tasks.Parallel.For(0, children.Length, new ParallelOptions { MaxDegreeOfParallelism = parallel, CancellationToken = cancellation }, Child); }
            catch (AggregateException error) when (error.InnerExceptions.All(x => x is OperationCanceledException)) { throw new OperationCanceledException(cancellation); }
        else
            for (var index = 0; index < children.Length; index++) Child(index);
        node.Bytes = node.OwnBytes; node.Allocated = node.OwnAllocated; node.Files = node.OwnFiles;
        foreach (var child in children)
        {
            node.Bytes += child.Bytes; node.Allocated += child.Allocated; node.Files += child.Files;
            node.Folders += child.Folders + 1;
            node.Partial |= child.Partial;
            node.Skipped ??= child.Skipped;
        }
        lock (tree) tree.Add(node);
        FolderCompleted?.Invoke(node);
        Report();
        return node;
    }

    private void Skip(FolderNode node, string path, string reason)
    {
        node.Partial = true;
        node.Skipped ??= reason;
        Interlocked.CompareExchange(ref skipped, reason, null);
        SkippedItem?.Invoke(path, reason);
    }

    private void Report()
    {
        var now = clock.ElapsedMilliseconds;
        if (progress is null || now - Interlocked.Read(ref lastReport) < 200) return;
        Interlocked.Exchange(ref lastReport, now);
        progress.Report(new(ArchivePath.Empty, null, skipped is null, skipped, Interlocked.Read(ref bytes), Interlocked.Read(ref allocated),
            Interlocked.Read(ref files) + Interlocked.Read(ref folders), Interlocked.Read(ref folders), Interlocked.Read(ref files), tree.Count));
    }
}
