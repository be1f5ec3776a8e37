/*
 * Tests folder sizes on a fixed tree of 1000, 234 and 10 zero-filled bytes in root, sub and
 * sub/deep, plus one empty folder. Sizes are measured directly through FolderSizer and through
 * FolderSizeIndex, which keeps one snapshot per folder, saves and reloads them, and updates them
 * from observed file changes. Archive listings, path containment and the combining of scan
 * locations are checked on their own. Dispose disposes the index before deleting the tree, and
 * deletes the saved JSON separately because it sits beside root, not inside it.
 */
using System.Runtime.InteropServices;
using Prism.Formats;

namespace Prism.Core.Tests;

public sealed class FolderSizeTests : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("prism-sizes-").FullName;
    readonly FolderSizeIndex index = new();

    public FolderSizeTests()
    {
        Write("a.bin", 1000);
        Write("sub/b.bin", 234);
        Write("sub/deep/c.bin", 10);
        Directory.CreateDirectory(Path.Combine(root, "empty"));
    }

    public void Dispose()
    {
        index.Dispose();
        // The non-UTF-8 folder is removed through libc by its raw bytes before the recursive
        // delete; in tests that never made it, the call simply fails and its result is ignored.
        if (OperatingSystem.IsLinux()) rmdir(Unreadable);
        Directory.Delete(root, true);
        File.Delete(root + ".json");
    }

    string Write(string relative, int size)
    {
        var path = Path.Combine(root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, new byte[size]);
        return path;
    }

    /// <summary>
    /// Gives the stored byte total of a root-relative folder, or -1 when the index holds no entry
    /// for it.
    /// </summary>
    long Bytes(string relative) => index.TryGet(Path.Combine(root, relative), out var snapshot) ? snapshot.Result.Bytes : -1;

    [Fact]
    public void MeasureAddsUpTheTree()
    {
        var result = new FolderSizer(default, null).Measure(root);
        // 1244 = 1000 + 234 + 10. The three folders are sub, sub/deep and empty, so root itself
        // isn't counted, and items are files plus folders. The allocated total expects 4096 bytes
        // for each of the three small files.
        Assert.Equal((1244L, 3 * 4096L, 3L, 3L, 6L, false), (result.Bytes, result.Allocated, result.Files, result.Folders, result.Items, result.IsPartial));
        Assert.Contains("3 files · 3 folders", result.Summary);
        Assert.Throws<DirectoryNotFoundException>(() => new FolderSizer(default, null).Measure(Path.Combine(root, "missing")));
    }

    [DllImport("libc")]
    static extern int mkdir(byte[] path, uint mode);

    [DllImport("libc")]
    static extern int rmdir(byte[] path);

    // A name that isn't UTF-8 is listed but can't be opened, whoever runs the test.
    byte[] Unreadable => [.. System.Text.Encoding.UTF8.GetBytes(Path.Combine(root, "sub") + "/"), 0xFF, 0];

    [Fact]
    public void UnreadableFolderMakesThePartialResultAndIsReported()
    {
        if (!OperatingSystem.IsLinux()) return;
        // The raw path ends in a zero byte because libc reads it as a C string.
        Assert.Equal(0, mkdir(Unreadable, 0x1ff));
        var skipped = new List<string>();
        index.SkippedItem = (path, reason) => skipped.Add(path);
        var snapshot = index.Measure(root, null, default);
        Assert.True(snapshot.Result.IsPartial);
        // The skipped folder is empty, so the partial total still equals the full 1244.
        Assert.Equal(1244, snapshot.Result.Bytes);
        Assert.True(index.TryGet(Path.Combine(root, "sub"), out var sub) && sub.Result.IsPartial);
        // Partial reaches the skipped folder's parent sub and the folders above it, but not its
        // sibling sub/deep.
        Assert.False(index.TryGet(Path.Combine(root, "sub", "deep"), out var deep) && deep.Result.IsPartial);
        Assert.Single(skipped);
    }

    [Fact]
    public void IndexKeepsSubfoldersLargestFirstAndReloadsThemStale()
    {
        var snapshot = index.Measure(root, null, default, false, 4);
        Assert.True(snapshot is { IsLive: true, IsStale: false });
        // sub is 234 + 10 = 244 because it includes sub/deep, and the empty folder has an entry of
        // 0 rather than none.
        Assert.Equal((244L, 10L, 0L), (Bytes("sub"), Bytes("sub/deep"), Bytes("empty")));
        // LargestFolders lists root's descendants by size: 244, then 10, then 0.
        Assert.Equal([Path.Combine(root, "sub"), Path.Combine(root, "sub", "deep"), Path.Combine(root, "empty")], index.LargestFolders(root, 3).Select(x => x.Key));
        var file = root + ".json";
        index.Save(file);
        using var loaded = new FolderSizeIndex();
        loaded.Load(file);
        // Recovery leaves these entries stale here, so they keep their saved values but aren't
        // marked live.
        loaded.RecoverJournalChanges(default);
        // Without a change journal the saved sizes stay stale until measured again.
        Assert.True(loaded.TryGet(Path.Combine(root, "sub"), out var sub) && sub is { IsStale: true, IsLive: false, Result.Bytes: 244, Result.Files: 2 });
        // Measuring again replaces the stale snapshot of root with a fresh one.
        Assert.Equal(1244, loaded.Measure(root, null, default).Result.Bytes);
        Assert.True(loaded.TryGet(root, out var measured) && !measured.IsStale);
    }

    [Fact]
    public async Task ObservedChangeRereadsOnlyItsFolderAndCorrectsTheTotalsAbove()
    {
        // The index is filled through Record from a direct FolderSizer measurement, not through
        // its own Measure.
        var rescanned = index.Record(root, new FolderSizer(default, null).Measure(root));
        var changed = new List<string>();
        var removed = new List<string>();
        index.EntryChanged = entry => changed.Add(entry.Path);
        index.PathRemoved = removed.Add;
        // Waits up to ten seconds for the index to signal pending changes, then 200 ms more so
        // that events from the same change arrive before ProcessChanges runs. The handler is
        // removed so a later change can't complete this source.
        async Task Apply(Action change)
        {
            var pending = new TaskCompletionSource();
            Action signal = () => pending.TrySetResult();
            index.ChangesPending += signal;
            change();
            await pending.Task.WaitAsync(TimeSpan.FromSeconds(10));
            await Task.Delay(200);
            index.ChangesPending -= signal;
            index.ProcessChanges(default);
        }
        var reads = index.MetadataReads;
        await Apply(() => Write("sub/deep/c.bin", 5000));
        // c.bin grows from 10 to 5000 bytes, so sub/deep becomes 5000, sub becomes 234 + 5000 =
        // 5234, and root becomes 1000 + 5234 = 6234.
        Assert.Equal((6234L, 5234L, 5000L), (Bytes(""), Bytes("sub"), Bytes("sub/deep")));
        // Between one and four metadata reads shows that only the changed folder was reread, not
        // the whole tree.
        Assert.InRange(index.MetadataReads - reads, 1, 4);
        Assert.Contains(Path.Combine(root, "sub", "deep", "c.bin"), changed);
        await Apply(() => Directory.Delete(Path.Combine(root, "sub", "deep"), true));
        // Deleting sub/deep removes 5000 bytes and one folder, leaving 1234 bytes and the two
        // folders sub and empty.
        Assert.True(index.TryGet(root, out var total) && total is { Result.Bytes: 1234, Result.Folders: 2, IsLive: true, IsStale: false });
        Assert.False(index.TryGet(Path.Combine(root, "sub", "deep"), out _));
        Assert.Contains(Path.Combine(root, "sub", "deep"), removed);
    }

    [Fact]
    public void ArchiveFoldersAddUpFromTheListing()
    {
        var listing = new ArchiveListing(ArchiveFormat.Zip, "x.zip", "", [new("a/b/c.txt", false, 10), new("a/d.txt", false, 5), new("e.txt", false, 1), new("f/", true, 0), new("g.bin", false, -1)]);
        // Folder keys end in '/', and the archive root is the empty string.
        var sizes = new FolderSizer(default, null).MeasureArchive(listing).ToDictionary(x => x.Path!);
        // The root holds 10 + 5 + 1 = 16 bytes, so g.bin's size of -1 adds nothing, yet it still
        // counts as one of four files. The three folders are a/, a/b/ and f/, and a/b/ exists only
        // through an entry's path.
        Assert.Equal((16L, 4L, 3L), (sizes[""].Result.Bytes, sizes[""].Result.Files, sizes[""].Result.Folders));
        Assert.Equal((15L, 1L), (sizes["a/"].Result.Bytes, sizes["a/"].Result.Folders));
        Assert.Equal(10, sizes["a/b/"].Result.Bytes);
        Assert.Equal(0, sizes["f/"].Result.Bytes);
    }

    /// <summary>
    /// Containment ignores case and a trailing separator and matches whole folder names only:
    /// /data/a doesn't contain /data/ab, and a child never contains its parent.
    /// </summary>
    [Theory]
    [InlineData("/data/a", "/data/a", true)]
    [InlineData("/data/a/", "/data/A/b", true)]
    [InlineData("/data/a", "/data/ab", false)]
    [InlineData("/", "/data", true)]
    [InlineData("/data/a/b", "/data/a", false)]
    public void ContainsMatchesWholeFolderNames(string folder, string path, bool expected) => Assert.Equal(expected, ScanLocations.Contains(folder, path));

    [Fact]
    public void CombineNormalizesAndDropsCoveredLocations()
    {
        // Entries are trimmed and lose their trailing separator. /data/a/b is dropped because
        // /data/a covers it, and /DATA/A is dropped because it differs only in case, so the first
        // spelling is kept.
        Assert.Equal(["/data/a", "/other"], ScanLocations.Combine(["/data/a/", " /data/a/b ", "/other", "/DATA/A"]));
        // A covering folder removes its child even when it comes later in the list.
        Assert.Equal(["/data"], ScanLocations.Combine(["/data/a", "/data"]));
        // A relative path anywhere in the list is refused.
        Assert.Throws<ArgumentException>(() => ScanLocations.Combine(["/data", "relative/path"]));
    }
}
