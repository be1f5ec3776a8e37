/*
 * Tests SearchCatalog fed by a FolderSizeIndex scan of a small tree: a 20-byte config.json, a
 * 2000-byte docs/notes.md, a 30-byte docs/old.md dated 2020, and pack.zip holding
 * inner/readme.json. The catalog database lives in the tree's state folder, which the index
 * excludes so the scan doesn't catalogue it. Each scan tags what it observes and each folder it
 * completes with a new generation, and the rescan test expects items not seen again to be
 * forgotten.
 */
using System.IO.Compression;

namespace Prism.Core.Tests;

public sealed class SearchCatalogTests : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("prism-catalog-").FullName;
    readonly FolderSizeIndex index = new();
    readonly SearchCatalog catalog;

    public SearchCatalogTests()
    {
        Write("config.json", 20);
        Write("docs/notes.md", 2000);
        Write("docs/old.md", 30);
        File.SetLastWriteTime(Path.Combine(root, "docs", "old.md"), new DateTime(2020, 1, 1));
        using (var zip = ZipFile.Open(Path.Combine(root, "pack.zip"), ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("inner/readme.json").Open()))
            writer.Write("{\"a\": 1}");
        catalog = new(Path.Combine(root, "state", "catalog-v2.db"));
        index.ExcludePath = path => path.StartsWith(Path.Combine(root, "state"), StringComparison.Ordinal);
        Scan();
    }

    public void Dispose()
    {
        index.Dispose();
        catalog.Dispose();
        Directory.Delete(root, true);
    }

    void Write(string relative, int size)
    {
        var path = Path.Combine(root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, new byte[size]);
    }

    /// <summary>A scan that feeds the catalog, as the explorer joins them.</summary>
    void Scan()
    {
        // Ticks of the current time serve as this scan's generation.
        var generation = DateTime.UtcNow.Ticks;
        index.EntryObserved = entry => catalog.Observe(entry, generation);
        index.DirectoryCompleted = path => catalog.CompleteDirectory(path, generation);
        index.Measure(root, null, default, true);
        // Flush runs once the whole measure has returned and before any search.
        catalog.Flush();
    }

    /// <summary>
    /// A year of 0 means no date filter, and an empty under means the whole root. Archive entries
    /// come back as the zip's name, '&gt;', and the inner path; other hits come back relative to
    /// root.
    /// </summary>
    string[] Find(string name, string extension, long minimum, long maximum, int afterYear, bool archives, string under = "") =>
        [.. catalog.Search(new(name, extension, minimum, maximum, afterYear > 0 ? new DateTime(afterYear, 1, 1) : null, under.Length > 0 ? Path.Combine(root, under) : root, archives), default, false)
            .Select(x => x.Archive.Length > 0 ? Path.GetFileName(x.Archive) + ">" + x.Path : Path.GetRelativePath(root, x.Path))];

    /// <summary>
    /// Name and extension match ignoring case, and the extension matches with or without its dot.
    /// Size bounds include both ends, as 30 and 2000 show. Only the archives flag brings in the
    /// zip's entry, and '%' is taken literally, so it finds nothing.
    /// </summary>
    [Theory]
    [InlineData("CONF", "", 0, long.MaxValue, 0, false, "", "config.json")]
    [InlineData("", ".json", 0, long.MaxValue, 0, false, "", "config.json")]
    [InlineData("", "json", 0, long.MaxValue, 0, true, "", "config.json|pack.zip>inner/readme.json")]
    [InlineData("", "md", 30, 2000, 0, false, "", "docs/notes.md|docs/old.md")]
    [InlineData("", "", 1000, 2000, 0, false, "", "docs/notes.md")]
    [InlineData("", "md", 0, long.MaxValue, 2021, false, "", "docs/notes.md")]
    [InlineData("e", "", 0, long.MaxValue, 0, true, "docs", "docs/notes.md")]
    [InlineData("%", "", 0, long.MaxValue, 0, true, "", "")]
    public void SearchFiltersByNameExtensionSizeDateRootAndArchives(string name, string extension, long minimum, long maximum, int afterYear, bool archives, string under, string expected) =>
        Assert.Equal(expected.Split('|', StringSplitOptions.RemoveEmptyEntries), Find(name, extension, minimum, maximum, afterYear, archives, under).Order());

    [Fact]
    public void StorageGroupsFilesOnDiskByExtension()
    {
        var groups = catalog.Breakdown(root, default);
        // Groups are named by upper-case extension and ordered by total bytes. .MD holds 2000 + 30
        // = 2030 bytes in two files, and .JSON holds only the 20-byte config.json, because the
        // entry inside pack.zip isn't on disk.
        Assert.Equal([".MD", ".ZIP", ".JSON"], groups.Select(x => x.Name));
        Assert.Equal((2030L, 2L), (groups[0].Bytes, groups[0].Files));
        Assert.StartsWith(".JSON · 20 bytes · 1 file", groups[2].Summary);
        // With the final flag set, the 2000-byte notes.md comes first.
        Assert.Equal("notes.md", catalog.Search(new("", "", 0, long.MaxValue, null, root, true), default, true)[0].Name);
    }

    [Fact]
    public void RescanForgetsRemovedItems()
    {
        File.Delete(Path.Combine(root, "docs", "notes.md"));
        File.Delete(Path.Combine(root, "pack.zip"));
        // The rescan's newer generation must drop the deleted file and the entry inside the
        // deleted archive.
        Scan();
        Assert.Equal(["docs/old.md"], Find("", "", 0, long.MaxValue, 0, true, "docs"));
        Assert.Empty(Find("readme", "", 0, long.MaxValue, 0, true));
    }
}
