using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace Prism.Core;

/// <summary>
/// The explorer's saved folder sizes: every measured folder with the totals of its tree. Measured
/// folders are watched; a change is queued (ChangesPending) and ProcessChanges re-reads only the
/// folders that hold changed items, then corrects the totals above them. The index is saved as
/// JSON (sizes-v1.json); sizes loaded from it are stale until the folder is measured again, or
/// until the NTFS change journal shows what changed meanwhile (RecoverJournalChanges).
/// </summary>
public sealed class FolderSizeIndex : IDisposable
{
    private readonly object gate = new();
    private readonly Dictionary<string, FolderNode> nodes = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, FileSystemWatcher> watchers = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> pending = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> staleAtSave = new(StringComparer.OrdinalIgnoreCase);
    private readonly Stopwatch checkpointClock = Stopwatch.StartNew();
    private List<JournalMark> journals = [];
    private long metadataReads;

    /// <summary>Each file and folder a scan reads, for the search catalog.</summary>
    public Action<CatalogEntry>? EntryObserved { get; set; }
    /// <summary>Each changed item that still exists, after ProcessChanges re-read it.</summary>
    public Action<CatalogEntry>? EntryChanged { get; set; }
    /// <summary>A folder whose direct items have all been reported by a scan.</summary>
    public Action<string>? DirectoryCompleted { get; set; }
    public Action<string>? PathRemoved { get; set; }
    /// <summary>An item a scan could not read, with the reason.</summary>
    public Action<string, string>? SkippedItem { get; set; }
    /// <summary>Called at most every 30 seconds during a long scan, to save the index.</summary>
    public Action? Checkpoint { get; set; }
    public Func<string, bool>? ExcludePath { get; set; }
    /// <summary>Called before each folder is read; may pause to pace the scan.</summary>
    public Action<CancellationToken>? YieldScan { get; set; }
    public event Action? ChangesPending;

    /// <summary>How many files and folders have been read so far, by scans and by change updates.</summary>
    public long MetadataReads => Interlocked.Read(ref metadataReads);

    public bool TryGet(string path, [MaybeNullWhen(false)] out FolderSizeSnapshot snapshot)
    {
        lock (gate)
        {
            snapshot = nodes.TryGetValue(Path.TrimEndingDirectorySeparator(path), out var node) ? Snapshot(node) : null;
            return snapshot is not null;
        }
    }

    /// <summary>
    /// Measures a folder tree with the index's hooks and records it. Unless forced, subfolders that
    /// are watched and up to date are taken from the index instead of being read again.
    /// </summary>
    public FolderSizeSnapshot Measure(string path, IProgress<FolderSizeResult>? progress, CancellationToken cancellation, bool force = false, int parallel = 1)
    {
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        var sizer = Sizer(cancellation, progress, EntryObserved);
        sizer.Parallel = parallel;
        if (!force)
            sizer.Reuse = folder => { lock (gate) return nodes.TryGetValue(folder, out var node) && node is { Stale: false, Partial: false } && IsLive(folder) ? node : null; };
        sizer.FolderCompleted = node =>
        {
            // Finished subtrees join the index at once, so a checkpoint keeps them; the root joins
            // in Record, which corrects the folders above it.
            if (node.Path.Equals(root, StringComparison.OrdinalIgnoreCase)) return;
            lock (gate) nodes[node.Path] = node;
            if (Checkpoint is { } checkpoint && checkpointClock.Elapsed >= TimeSpan.FromSeconds(30)) { checkpointClock.Restart(); checkpoint(); }
        };
        return Record(root, sizer.Measure(root));
    }

    /// <summary>Stores a measured tree (its folders become known too), corrects the folders above it and watches it.</summary>
    public FolderSizeSnapshot Record(string path, FolderSizeResult result)
    {
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        var tree = result.Tree ?? [new FolderNode { Path = root, Bytes = result.Bytes, Allocated = result.Allocated, Files = result.Files, Folders = result.Folders, Partial = result.IsPartial, Skipped = result.Skipped, Updated = DateTime.Now }];
        result.Tree = null;
        lock (gate)
        {
            nodes.TryGetValue(root, out var old);
            foreach (var node in tree) nodes[node.Path] = node;
            var added = nodes[root];
            Prune(root);
            if (old is null && Path.GetDirectoryName(root) is { } parent && nodes.TryGetValue(parent, out var holder))
            {
                if (!holder.Children.Contains(Path.GetFileName(root), StringComparer.OrdinalIgnoreCase)) holder.Children = [.. holder.Children, Path.GetFileName(root)];
                Adjust(root, added.Bytes, added.Allocated, added.Files, added.Folders + 1);
            }
            else Adjust(root, added.Bytes - (old?.Bytes ?? 0), added.Allocated - (old?.Allocated ?? 0), added.Files - (old?.Files ?? 0), added.Folders - (old?.Folders ?? 0));
            staleAtSave.RemoveWhere(x => ScanLocations.Contains(root, x));
            Watch(root);
            return Snapshot(added);
        }
    }

    /// <summary>The largest known folders under root (root itself not included), largest first.</summary>
    public IReadOnlyList<KeyValuePair<string, FolderSizeSnapshot>> LargestFolders(string root, int count)
    {
        lock (gate)
            return nodes.Values.Where(x => !x.Path.Equals(Path.TrimEndingDirectorySeparator(root), StringComparison.OrdinalIgnoreCase) && ScanLocations.Contains(root, x.Path))
                .OrderByDescending(x => x.Bytes).Take(count).Select(x => KeyValuePair.Create(x.Path, Snapshot(x))).ToArray();
    }

    /// <summary>
    /// Forgets a folder's sizes. The folders above it no longer add up, so they turn stale; when
    /// they are watched, the folder is read again with the next ProcessChanges.
    /// </summary>
    public void Invalidate(string path)
    {
        var folder = Path.TrimEndingDirectorySeparator(path);
        bool queued;
        lock (gate)
        {
            if (nodes.TryGetValue(folder, out var old)) Adjust(folder, -old.Bytes, -old.Allocated, -old.Files, -old.Folders - 1);
            foreach (var key in nodes.Keys.Where(x => ScanLocations.Contains(folder, x)).ToArray()) nodes.Remove(key);
            foreach (var root in watchers.Keys.Where(x => ScanLocations.Contains(folder, x)).ToArray()) { watchers[root].Dispose(); watchers.Remove(root); }
            ClearSnapshots();
            queued = MarkStale(folder) is not null && IsLive(folder) && pending.Add(folder);
        }
        if (queued) ChangesPending?.Invoke();
    }

    /// <summary>
    /// Re-reads the folders that hold the items changed since the last call, measures new
    /// subfolders, drops removed ones and corrects the totals above them.
    /// </summary>
    public void ProcessChanges(CancellationToken cancellation)
    {
        string[] changed;
        var folders = new SortedSet<string>(Comparer<string>.Create((a, b) => b.Length != a.Length ? b.Length - a.Length : string.Compare(a, b, StringComparison.OrdinalIgnoreCase)));
        lock (gate)
        {
            changed = [.. pending];
            pending.Clear();
            foreach (var path in changed)
                if ((nodes.ContainsKey(path) && Directory.Exists(path) ? path : Holder(path)) is { } folder) folders.Add(folder);
        }
        // Deeper folders first, so a folder above them adds up their new totals.
        foreach (var folder in folders)
        {
            cancellation.ThrowIfCancellationRequested();
            Refresh(folder, cancellation);
        }
        foreach (var path in changed)
        {
            if (ExcludePath?.Invoke(path) == true) continue;
            Interlocked.Increment(ref metadataReads);
            FileSystemInfo info = Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path);
            if (!info.Exists) PathRemoved?.Invoke(path);
            else EntryChanged?.Invoke(new(info.FullName, info.Name, info is DirectoryInfo, info is FileInfo file ? file.Length : 0, info.LastWriteTime, ""));
        }
    }

    public void Load(string path)
    {
        if (!File.Exists(path)) return;
        var file = JsonSerializer.Deserialize<IndexFile>(File.ReadAllBytes(path)) ?? throw new JsonException("The size index is empty.");
        lock (gate)
        {
            nodes.Clear();
            staleAtSave.Clear();
            foreach (var node in file.Folders)
            {
                if (node.Stale) staleAtSave.Add(node.Path);
                node.Stale = true;
                nodes[node.Path] = node;
            }
            journals = file.Journals;
        }
    }

    /// <summary>Writes the index (through a temporary file), with each volume's change journal position.</summary>
    public void Save(string path)
    {
        string[] volumes;
        lock (gate) volumes = nodes.Keys.Select(x => Path.GetPathRoot(x) ?? "").Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        var marks = volumes.Select(x => NtfsJournal.Position(x) is { } position ? new JournalMark(x, position.Id, position.Usn) : null).OfType<JournalMark>().ToList();
        byte[] data;
        lock (gate) data = JsonSerializer.SerializeToUtf8Bytes(new IndexFile(1, marks, [.. nodes.Values]));
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllBytes(path + ".tmp", data);
        File.Move(path + ".tmp", path, true);
    }

    /// <summary>
    /// After Load: on a volume whose change journal still reaches back to the saved position, the
    /// saved sizes become current again, the folders changed since are queued for ProcessChanges
    /// and the trees are watched. Elsewhere no journal is available and the sizes stay stale, to
    /// be measured again.
    /// </summary>
    public void RecoverJournalChanges(CancellationToken cancellation)
    {
        var queued = false;
        foreach (var mark in journals)
        {
            var changed = NtfsJournal.ChangedFolders(mark.Volume, mark.Id, mark.Usn, cancellation);
            if (changed is null) continue;
            lock (gate)
            {
                var volume = nodes.Values.Where(x => string.Equals(Path.GetPathRoot(x.Path), mark.Volume, StringComparison.OrdinalIgnoreCase)).ToArray();
                foreach (var node in volume) node.Stale = staleAtSave.Contains(node.Path);
                foreach (var folder in changed.Where(x => Holder(x) is not null)) { pending.Add(folder); MarkStale(folder); queued = true; }
                foreach (var root in volume.Where(x => Path.GetDirectoryName(x.Path) is not { } parent || !nodes.ContainsKey(parent))) Watch(root.Path);
                ClearSnapshots();
            }
        }
        if (queued) ChangesPending?.Invoke();
    }

    public void Dispose()
    {
        lock (gate)
        {
            foreach (var watcher in watchers.Values) watcher.Dispose();
            watchers.Clear();
        }
    }

    private FolderSizer Sizer(CancellationToken cancellation, IProgress<FolderSizeResult>? progress, Action<CatalogEntry>? observed) => new(cancellation, progress)
    {
        EntryObserved = observed,
        DirectoryCompleted = DirectoryCompleted,
        SkippedItem = SkippedItem,
        ExcludePath = ExcludePath,
        YieldScan = YieldScan,
        MetadataRead = () => Interlocked.Increment(ref metadataReads),
    };

    /// <summary>Reads one folder's direct items again and corrects its totals and those above it.</summary>
    private void Refresh(string folder, CancellationToken cancellation)
    {
        long bytes = 0, allocated = 0, files = 0;
        var names = new List<string>();
        string? error = null;
        try
        {
            foreach (var info in new DirectoryInfo(folder).EnumerateFileSystemInfos())
            {
                Interlocked.Increment(ref metadataReads);
                if (ExcludePath?.Invoke(info.FullName) == true) continue;
                if (info is FileInfo file) { bytes += file.Length; allocated += FolderSizer.Cluster(file.Length); files++; }
                else if (!info.Attributes.HasFlag(FileAttributes.ReparsePoint)) names.Add(info.Name);
            }
        }
        catch (DirectoryNotFoundException) when (!Directory.Exists(folder))
        {
            // The folder itself is gone: its holder is read again instead.
            string? holder;
            lock (gate) holder = Holder(folder);
            if (holder is not null) Refresh(holder, cancellation);
            return;
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException) { error = failure.Message; }
        List<string> known;
        string[] missing;
        lock (gate)
        {
            if (!nodes.TryGetValue(folder, out var node)) return;
            known = node.Children;
            missing = names.Select(x => Path.Combine(folder, x)).Where(x => !nodes.ContainsKey(x)).ToArray();
        }
        // New subfolders, and known ones the index has lost, are measured; removed ones are dropped.
        var sizer = Sizer(cancellation, null, EntryChanged);
        var measured = missing.Select(x => sizer.Walk(x)).ToArray();
        lock (gate)
        {
            if (!nodes.TryGetValue(folder, out var node)) return;
            foreach (var child in measured) nodes[child.Path] = child;
            foreach (var name in known.Except(names, StringComparer.OrdinalIgnoreCase))
                foreach (var key in nodes.Keys.Where(x => ScanLocations.Contains(Path.Combine(folder, name), x)).ToArray()) nodes.Remove(key);
            var children = names.Select(x => nodes.GetValueOrDefault(Path.Combine(folder, x))).OfType<FolderNode>().ToArray();
            node.OwnBytes = bytes; node.OwnAllocated = allocated; node.OwnFiles = files;
            node.Children = names;
            node.Partial = error is not null || children.Any(x => x.Partial);
            node.Skipped = error ?? children.FirstOrDefault(x => x.Skipped is not null)?.Skipped;
            var before = (node.Bytes, node.Allocated, node.Files, node.Folders);
            node.Bytes = bytes + children.Sum(x => x.Bytes);
            node.Allocated = allocated + children.Sum(x => x.Allocated);
            node.Files = files + children.Sum(x => x.Files);
            node.Folders = children.Sum(x => x.Folders + 1);
            Adjust(folder, node.Bytes - before.Bytes, node.Allocated - before.Allocated, node.Files - before.Files, node.Folders - before.Folders);
            for (var current = folder; current is not null && nodes.TryGetValue(current, out var above) && IsLive(current) && !staleAtSave.Contains(current); current = Path.GetDirectoryName(current))
                above.Stale = pending.Any(x => ScanLocations.Contains(current, x));
            ClearSnapshots();
        }
    }

    /// <summary>Adds a change of a folder's totals to every known folder above it and dates them.</summary>
    private void Adjust(string folder, long bytes, long allocated, long files, long folders)
    {
        var now = DateTime.Now;
        if (nodes.TryGetValue(folder, out var self)) { self.Updated = now; self.Cached = null; }
        for (var current = Path.GetDirectoryName(folder); current is not null && nodes.TryGetValue(current, out var node); current = Path.GetDirectoryName(current))
        {
            node.Bytes += bytes; node.Allocated += allocated; node.Files += files; node.Folders += folders;
            node.Updated = now; node.Cached = null;
        }
    }

    /// <summary>Drops the folders under root that its tree no longer reaches.</summary>
    private void Prune(string root)
    {
        var reached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var queue = new Queue<string>([root]);
        while (queue.TryDequeue(out var current))
            if (reached.Add(current) && nodes.TryGetValue(current, out var node))
                foreach (var name in node.Children) queue.Enqueue(Path.Combine(current, name));
        foreach (var key in nodes.Keys.Where(x => ScanLocations.Contains(root, x) && !reached.Contains(x)).ToArray()) nodes.Remove(key);
    }

    /// <summary>The nearest known folder that holds path (path itself excluded).</summary>
    private string? Holder(string path)
    {
        for (var current = Path.GetDirectoryName(path); current is not null; current = Path.GetDirectoryName(current))
            if (nodes.ContainsKey(current)) return current;
        return null;
    }

    /// <summary>Marks the known folders holding path (and path itself) stale; returns the nearest.</summary>
    private string? MarkStale(string path)
    {
        string? nearest = null;
        for (var current = path; current is not null; current = Path.GetDirectoryName(current))
            if (nodes.TryGetValue(current, out var node)) { nearest ??= current; node.Stale = true; node.Cached = null; }
        return nearest;
    }

    private bool IsLive(string path) => watchers.Keys.Any(x => ScanLocations.Contains(x, path));

    private FolderSizeSnapshot Snapshot(FolderNode node) =>
        node.Cached ??= new(node.Updated, node.Path, node.Result()) { IsStale = node.Stale, IsLive = IsLive(node.Path) };

    private void ClearSnapshots()
    {
        foreach (var node in nodes.Values) node.Cached = null;
    }

    private void Watch(string root)
    {
        if (watchers.Keys.Any(x => ScanLocations.Contains(x, root))) return;
        foreach (var covered in watchers.Keys.Where(x => ScanLocations.Contains(root, x)).ToArray()) { watchers[covered].Dispose(); watchers.Remove(covered); }
        try
        {
            var watcher = new FileSystemWatcher(root)
            {
                IncludeSubdirectories = true,
                InternalBufferSize = 65536,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite,
            };
            watcher.Changed += (_, e) => Changed(e.FullPath);
            watcher.Created += (_, e) => Changed(e.FullPath);
            watcher.Deleted += (_, e) => Changed(e.FullPath);
            watcher.Renamed += (_, e) => { Changed(e.OldFullPath); Changed(e.FullPath); };
            watcher.Error += (_, _) => Lost(root);
            watcher.EnableRaisingEvents = true;
            watchers[root] = watcher;
        }
        catch (Exception error) when (error is IOException or ArgumentException or UnauthorizedAccessException or PlatformNotSupportedException) { }
        ClearSnapshots();
    }

    private void Changed(string path)
    {
        if (ExcludePath?.Invoke(path) == true) return;
        lock (gate)
        {
            pending.Add(Path.TrimEndingDirectorySeparator(path));
            MarkStale(path);
        }
        ChangesPending?.Invoke();
    }

    /// <summary>The watcher missed changes (its buffer overflowed): the tree is no longer live and turns stale.</summary>
    private void Lost(string root)
    {
        lock (gate)
        {
            if (watchers.Remove(root, out var watcher)) watcher.Dispose();
            foreach (var node in nodes.Values.Where(x => ScanLocations.Contains(root, x.Path))) node.Stale = true;
            ClearSnapshots();
        }
        ChangesPending?.Invoke();
    }

    private sealed record JournalMark(string Volume, ulong Id, long Usn);

    private sealed record IndexFile(int Version, List<JournalMark> Journals, List<FolderNode> Folders);
}
