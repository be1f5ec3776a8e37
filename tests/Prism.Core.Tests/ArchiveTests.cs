/*
 * Covers ArchiveService listing, format detection, creation, extraction and preview. It also
 * covers in-place ZIP editing with ZipEditor, staging nested archives with ArchiveTransfer, and
 * tab history in ExplorerTab. Each test gets its own temp root, removed in Dispose, and Bundle
 * builds a small source tree there and archives part of it. Extraction is driven by
 * ExtractionOptions, which carry the destination, conflict policy, byte limit and entry limit. The
 * tests check entry counts, written files, thrown exception types and that nothing lands outside
 * the destination. WriteEncryptedZip writes an encrypted ZIP by hand because the creation path
 * here makes none.
 */
using System.IO.Compression;
using System.Text;
using Prism.Core;
using Prism.Formats;

namespace Prism.Core.Tests;

public sealed class ArchiveTests : IDisposable
{
    /// <summary>
    /// xUnit creates an instance per test, so every test gets a fresh directory, which Dispose
    /// deletes recursively.
    /// </summary>
    readonly string root = Directory.CreateTempSubdirectory("prism-archives-").FullName;
    readonly ArchiveService archives = new();

    public void Dispose() => Directory.Delete(root, true);

    /// <summary>
    /// Parent folders are created first so that nested relative paths can be written in one call.
    /// The full path is returned.
    /// </summary>
    string Write(string relative, string text)
    {
        var path = Path.Combine(root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>"bundle.zip": notes/release.md, notes/deep/x.txt, README.md.</summary>
    string Bundle(string name = "bundle.zip", CreateFormat format = CreateFormat.Zip)
    {
        Write("src/notes/release.md", "Release notes");
        Write("src/notes/deep/x.txt", "x");
        Write("src/README.md", "# Prism\nA modern file explorer.");
        var path = Path.Combine(root, name);
        archives.Create(path, [Path.Combine(root, "src", "notes"), Path.Combine(root, "src", "README.md")], format);
        return path;
    }

    /// <summary>
    /// Sorting ordinally keeps the assertions independent of the order inside the archive.
    /// Uppercase "README.md" sorts before "notes/".
    /// </summary>
    static string[] Names(ArchiveListing listing) => listing.Entries.Select(x => x.Path).Order(StringComparer.Ordinal).ToArray();

    [Fact]
    public void Listing_a_folder_and_an_archive_gives_the_rows_the_explorer_shows()
    {
        var zip = Bundle();
        var folder = new Location(root);
        // Listing a plain folder yields the zip and the src folder, and the zip's row is flagged
        // IsArchive.
        var rows = archives.List(folder, null).Entries.Select(x => new FileItem(folder, x)).ToArray();
        Assert.Equal(["bundle.zip", "src"], rows.Select(x => x.Name).Order());
        Assert.True(rows.Single(x => x.Name == "bundle.zip").IsArchive);
        // An archive behind an unfamiliar extension is found by its content.
        File.Copy(zip, Path.Combine(root, "package.custom"));
        // CanOpen judges the content, not the name. A zip renamed ".custom" opens, while 1024 zero
        // bytes and a markdown file do not.
        Assert.True(ArchiveService.CanOpen(Path.Combine(root, "package.custom"), default));
        File.WriteAllBytes(Path.Combine(root, "zeros.bin"), new byte[1024]);
        Assert.False(ArchiveService.CanOpen(Path.Combine(root, "zeros.bin"), default));
        Assert.False(ArchiveService.CanOpen(Path.Combine(root, "src", "README.md"), default));

        // A Location with an archive path lists inside that archive. The top level shows only
        // direct children, the file and the "notes/" folder.
        var inside = new Location(root, zip);
        var top = archives.List(inside, null);
        Assert.Equal(ArchiveFormat.Zip, top.Format);
        Assert.Equal(["README.md", "notes/"], Names(top));
        // A folder known only from deeper entries is listed too.
        File.Delete(zip);
        // This zip has just "a/b/c.txt" and no folder entries, yet listing under "a/" still yields
        // folder "b" with path "a/b/".
        using (var bare = ZipFile.Open(zip, ZipArchiveMode.Create)) bare.CreateEntry("a/b/c.txt");
        var sub = archives.List(inside with { Prefix = "a/" }, null).Entries.Select(x => new FileItem(inside, x)).Single();
        Assert.True(sub.IsDirectory);
        Assert.Equal(("b", "a/b/"), (sub.Name, sub.Path));
        // A prefix matching no entry throws instead of returning an empty listing.
        Assert.Throws<DirectoryNotFoundException>(() => archives.List(inside with { Prefix = "missing/" }, null));
    }

    [Theory]
    [InlineData("out.zip", CreateFormat.Zip, ArchiveFormat.Zip)]
    [InlineData("out.jar", CreateFormat.Jar, ArchiveFormat.Zip)]
    [InlineData("out.tar", CreateFormat.Tar, ArchiveFormat.Tar)]
    [InlineData("out.tar.gz", CreateFormat.Tar, ArchiveFormat.TarGz)]
    [InlineData("out.7z", CreateFormat.SevenZip, ArchiveFormat.SevenZip)]
    public void Each_format_is_created_and_read_back(string name, CreateFormat format, ArchiveFormat read)
    {
        // A time ZIP can't hold (before 1980) doesn't stop the archive from being written.
        File.SetLastWriteTimeUtc(Write("src/notes/empty.txt", ""), DateTime.UnixEpoch);
        // The format read back can differ from the one requested: ".jar" reads as Zip, and Tar
        // written to ".tar.gz" reads as TarGz, so the compression follows the file name.
        var path = Bundle(name, format);
        var listing = archives.List(path, null, default);
        Assert.Equal(read, listing.Format);
        // Every format lists the folders "notes/" and "notes/deep/" as their own entries.
        Assert.Equal(["README.md", "notes/", "notes/deep/", "notes/deep/x.txt", "notes/empty.txt", "notes/release.md"], Names(listing));
        // 1 << 20 is a byte limit of 1,048,576 and 100 is the entry limit. Written is 4 because it
        // counts the four files, not the folders.
        var result = archives.Extract(path, new(Path.Combine(root, "out"), ConflictPolicy.KeepBoth, 1 << 20, 100), null, null, null, default);
        Assert.Equal(4, result.Written);
        Assert.Equal("Release notes", File.ReadAllText(Path.Combine(root, "out", "notes", "release.md")));
        Assert.Equal("", File.ReadAllText(Path.Combine(root, "out", "notes", "empty.txt")));
    }

    [Fact]
    public void GZip_takes_exactly_one_file()
    {
        var file = Write("a.txt", "hello");
        archives.Create(Path.Combine(root, "a.txt.gz"), [file], CreateFormat.GZip);
        // The single entry is named "a.txt", the archive name with ".gz" removed.
        Assert.Equal("hello", Encoding.UTF8.GetString(archives.Preview(Path.Combine(root, "a.txt.gz"), "a.txt", null, default, 100)));
        // A second input is refused, and no partial "b.gz" is left behind.
        Assert.Throws<ArgumentException>(() => archives.Create(Path.Combine(root, "b.gz"), [file, file], CreateFormat.GZip));
        Assert.False(File.Exists(Path.Combine(root, "b.gz")));
    }

    [Theory]
    [InlineData(ConflictPolicy.KeepBoth)]
    [InlineData(ConflictPolicy.Skip)]
    [InlineData(ConflictPolicy.Overwrite)]
    public void Extraction_follows_the_conflict_policy(ConflictPolicy policy)
    {
        var zip = Bundle();
        Write("dst/release.md", "old");
        // Only "notes/release.md" is extracted, and the "notes/" prefix is stripped, so it lands
        // on the existing dst/release.md. KeepBoth writes "release (2).md" and leaves "old",
        // giving (1, 0). Skip writes nothing, giving (0, 1). Overwrite replaces the file, giving
        // (1, 0).
        var result = archives.Extract(zip, new(Path.Combine(root, "dst"), policy, 1 << 20, 100), ["notes/release.md"], null, null, default, "notes/");
        Assert.Equal(policy == ConflictPolicy.Overwrite ? "Release notes" : "old", File.ReadAllText(Path.Combine(root, "dst", "release.md")));
        Assert.Equal(policy == ConflictPolicy.KeepBoth, File.Exists(Path.Combine(root, "dst", "release (2).md")));
        Assert.Equal((policy == ConflictPolicy.Skip ? 0 : 1, policy == ConflictPolicy.Skip ? 1 : 0), (result.Written, result.Skipped));
    }

    [Theory]
    [InlineData(10L, 100)]
    [InlineData(1L << 20, 2)]
    public void Extraction_stops_at_the_byte_and_entry_limits(long bytes, int entries)
    {
        var zip = Bundle();
        var destination = Path.Combine(root, "dst");
        // With 10 bytes, "Release notes" (13 bytes) alone is over the limit. With 2 entries, the
        // bundle's three files exceed the count. Either limit throws InvalidDataException.
        Assert.Throws<InvalidDataException>(() => archives.Extract(zip, new(destination, ConflictPolicy.KeepBoth, bytes, entries), null, null, null, default));
        // The file cut off at the byte limit is removed.
        Assert.DoesNotContain(Directory.EnumerateFiles(destination, "*", SearchOption.AllDirectories), x => new FileInfo(x).Length > bytes);
    }

    [Theory]
    [InlineData("../evil.txt")]
    [InlineData("a/../../evil.txt")]
    public void An_entry_climbing_out_of_the_destination_is_refused(string name)
    {
        var zip = Path.Combine(root, "bad.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write("x");
        // The destination is dst/inner. Both "../evil.txt" and "a/../../evil.txt" resolve to
        // dst/evil.txt, so extraction throws, and neither that path nor one level higher gets a
        // file.
        Assert.Throws<IOException>(() => archives.Extract(zip, new(Path.Combine(root, "dst", "inner"), ConflictPolicy.Overwrite, 1 << 20, 100), null, null, null, default));
        Assert.False(File.Exists(Path.Combine(root, "dst", "evil.txt")));
        Assert.False(File.Exists(Path.Combine(root, "evil.txt")));
    }

    [Fact]
    public void An_entry_is_not_written_through_a_link_in_the_destination()
    {
        var zip = Path.Combine(root, "link.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(archive.CreateEntry("dir/evil.txt").Open())) writer.Write("x");
        var outside = Write("outside/target.txt", "keep");
        Directory.CreateDirectory(Path.Combine(root, "dst", "dir"));
        // dst/dir/evil.txt already exists as a link to a file outside dst. Overwriting must throw
        // rather than write through the link, so the target keeps "keep".
        File.CreateSymbolicLink(Path.Combine(root, "dst", "dir", "evil.txt"), outside);
        Assert.Throws<IOException>(() => archives.Extract(zip, new(Path.Combine(root, "dst"), ConflictPolicy.Overwrite, 1 << 20, 100), null, null, null, default));
        Assert.Equal("keep", File.ReadAllText(outside));
    }

    [Fact]
    public void A_nested_archive_is_staged_and_opened()
    {
        var inner = Bundle("inner.zip");
        var outer = Path.Combine(root, "outer.zip");
        Directory.CreateDirectory(Path.Combine(root, "wrap"));
        File.Move(inner, Path.Combine(root, "wrap", "inner.zip"));
        archives.Create(outer, [Path.Combine(root, "wrap")]);
        var transfer = new ArchiveTransfer(Path.Combine(root, "staging"));

        // Staging extracts the chosen entry into the staging folder with "wrap/" stripped and
        // returns its path. The result opens as an archive in its own right.
        var staged = transfer.Stage(archives, outer, "wrap/", ["wrap/inner.zip"], null, 1 << 20, null, default).Single();
        Assert.Equal("inner.zip", Path.GetFileName(staged));
        Assert.Equal(["README.md", "notes/"], Names(archives.List(new Location(Path.GetDirectoryName(staged)!, staged), null)));

        // Prune keeps what is still open and what is new, and removes the rest.
        var other = transfer.Stage(archives, outer, "", ["wrap/"], null, 1 << 20, null, default).Single();
        // At the current time nothing is removed because "other" is still within the grace period.
        transfer.Prune([staged], DateTime.UtcNow);
        Assert.True(Directory.Exists(other));
        // Two grace periods later, "other" is past the grace period and not in the list, so it is
        // deleted. "staged" stays because it is listed as still open.
        transfer.Prune([staged], DateTime.UtcNow + ArchiveTransfer.GracePeriod * 2);
        Assert.True(File.Exists(staged));
        Assert.False(Directory.Exists(other));
    }

    [Fact]
    public void Editing_a_zip_adds_replaces_and_removes_entries()
    {
        var zip = Bundle();
        var readme = Write("new/README.md", "replaced");
        var added = Write("new/added.txt", "added");

        // The README of the same name is replaced, added.txt is added, and "notes/deep/" removes
        // that folder with its content. After a successful edit the returned backup no longer
        // exists.
        var backup = ZipEditor.Edit(zip, [readme, added], ["notes/deep/"], "", 1 << 20, null, default);
        Assert.Equal(["README.md", "added.txt", "notes/", "notes/release.md"], Names(archives.List(zip)));
        Assert.Equal("replaced", Encoding.UTF8.GetString(archives.Preview(zip, "README.md", null, default, 100)));
        Assert.False(File.Exists(backup));

        var before = File.ReadAllBytes(zip);
        // A token that is already cancelled stops the edit. The zip is left byte-for-byte as
        // before, and the ".prism-backup" file beside it holds the same bytes.
        Assert.ThrowsAny<OperationCanceledException>(() => ZipEditor.Edit(zip, [added], [], "", 1 << 20, null, new CancellationToken(true)));
        Assert.Equal(before, File.ReadAllBytes(zip));
        Assert.Equal(before, File.ReadAllBytes(zip + ".prism-backup"));
        Assert.True(ZipEditor.Supports(zip));
        Assert.False(ZipEditor.Supports(readme));
    }

    [Fact]
    public void Preview_returns_the_first_bytes_of_an_entry()
    {
        var zip = Bundle("bundle.7z", CreateFormat.SevenZip);
        // The last argument caps the preview at 7 bytes, which is "# Prism", the start of
        // README.md.
        Assert.Equal("# Prism", Encoding.UTF8.GetString(archives.Preview(zip, "README.md", null, default, 7)));
        Assert.Throws<FileNotFoundException>(() => archives.Preview(zip, "nothing.md", null, default, 7));
    }

    [Fact]
    public void A_missing_or_wrong_password_is_reported_as_such()
    {
        var zip = Path.Combine(root, "locked.zip");
        WriteEncryptedZip(zip, "secret.txt", Encoding.ASCII.GetBytes("top secret"), "right");
        // The listing flags the entry as encrypted before any password is given.
        Assert.True(archives.List(zip).Entries.Single().Encrypted);
        var options = new ExtractionOptions(Path.Combine(root, "dst"), ConflictPolicy.KeepBoth, 1 << 20, 100);
        Assert.Contains("password", Assert.Throws<ArchivePasswordException>(() => archives.Extract(zip, options, null, null, null, default)).Message);
        // A file that would be replaced survives a refused password.
        Write("dst/secret.txt", "mine");
        // A wrong password fails before the existing file is replaced, so "mine" survives even
        // under Overwrite.
        Assert.Contains("wrong", Assert.Throws<ArchivePasswordException>(() => archives.Extract(zip, options with { Policy = ConflictPolicy.Overwrite }, null, "nope", null, default)).Message);
        Assert.Equal("mine", File.ReadAllText(Path.Combine(root, "dst", "secret.txt")));
        Assert.Equal("top secret", Encoding.ASCII.GetString(archives.Preview(zip, "secret.txt", "right", default, 100)));
    }

    [Fact]
    public void A_password_protected_7z_lists_its_names_and_asks_for_the_password()
    {
        // locked.7z: "7z a -psecret" of secret.txt ("top secret"), names not encrypted. 7z keeps no
        // password check, so "wrong" is one whose decoding fails (some others decode to garbage).
        var seven = Path.Combine(AppContext.BaseDirectory, "locked.7z");
        // Entry names in this archive are readable without the password, so listing works and
        // marks the file encrypted.
        Assert.True(archives.List(new Location(root, seven), null).Entries.Single(x => x.Path == "secret.txt").Encrypted);
        var options = new ExtractionOptions(Path.Combine(root, "dst"), ConflictPolicy.KeepBoth, 1 << 20, 100);
        archives.Extract(seven, options, null, "secret", null, default);
        Assert.Equal("top secret", File.ReadAllText(Path.Combine(root, "dst", "secret.txt")));
        Assert.Equal("The password is wrong.", Assert.Throws<ArchivePasswordException>(() => archives.Extract(seven, options, null, "wrong", null, default)).Message);
    }

    [Fact]
    public void Tab_history_steps_back_and_forward_and_forgets_a_left_archive()
    {
        var tab = new ExplorerTab();
        // The history is built from Home, then the archive root, then the folder "x/" inside the
        // same archive.
        tab.SetLocation(new("Home"), true);
        tab.Navigate(new(root, Path.Combine(root, "a.zip")));
        tab.Password = "pw";
        tab.Navigate(new(root, Path.Combine(root, "a.zip"), "x/"));
        // Moving within the same archive keeps the password, and moving back to Home (outside it)
        // clears it.
        Assert.Equal("pw", tab.Password);
        tab.SetLocation(tab.History[0], false);
        Assert.Null(tab.Password);
        tab.HistoryIndex = 0;
        // Navigating from index 0 drops the later archive locations and appends root, leaving
        // [Home, root].
        tab.Navigate(new(root));
        Assert.Equal([new("Home"), new Location(root)], tab.History);
    }

    /// <summary>A stored ZIP entry under traditional PKWARE encryption, which no served writer makes.</summary>
    static void WriteEncryptedZip(string path, string name, byte[] data, string password)
    {
        // Builds a 256-entry lookup table for CRC-32, which Crc uses to fold one byte into a
        // running value.
        var table = Enumerable.Range(0, 256).Select(n => { var c = (uint)n; for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; return c; }).ToArray();
        uint Crc(uint crc, byte b) => table[(crc ^ b) & 0xff] ^ (crc >> 8);
        // The CRC of the plain data goes into both headers. The top byte of the same value is also
        // placed in the encryption header.
        var crc = ~data.Aggregate(0xFFFFFFFFu, Crc);
        uint k0 = 0x12345678, k1 = 0x23456789, k2 = 0x34567890;
        // Each byte mixes into the three running keys in turn: k0 by CRC, k1 from k0's low byte,
        // and k2 by CRC of k1's top byte.
        void Update(byte b) { k0 = Crc(k0, b); k1 = (k1 + (k0 & 0xff)) * 134775813 + 1; k2 = Crc(k2, (byte)(k1 >> 24)); }
        // The mask comes from k2 before the update, and the keys are then updated with the plain
        // byte. A reader decrypting step by step sees the same key sequence.
        byte Encrypt(byte b) { var t = k2 | 2; var mask = (byte)(((t * (t ^ 1)) >> 8) & 0xff); Update(b); return (byte)(b ^ mask); }
        // The password bytes are mixed into the keys before any data is encrypted.
        foreach (var b in Encoding.ASCII.GetBytes(password)) Update(b);
        var header = new byte[12];
        // The 12-byte header is zeros except its last byte, the CRC's top byte, which a reader
        // checks after decryption to spot a wrong password.
        header[11] = (byte)(crc >> 24);
        // The header is encrypted before the data, so the keys have moved on by 12 bytes when the
        // data starts. The stored size is data length plus 12.
        var body = header.Concat(data).Select(Encrypt).ToArray();
        var nameBytes = Encoding.ASCII.GetBytes(name);
        using var w = new BinaryWriter(File.Create(path));
        // These fields are shared by the local and central headers: version 20, flag 1 marking
        // encryption, method 0 meaning stored without compression, a fixed time and date, CRC,
        // both sizes, name length and no extra field.
        void Common() { w.Write((ushort)20); w.Write((ushort)1); w.Write((ushort)0); w.Write(0x00210000u); w.Write(crc); w.Write(body.Length); w.Write(data.Length); w.Write((ushort)nameBytes.Length); w.Write((ushort)0); }
        // The local header comes first, at offset 0, followed by the name and the encrypted body.
        w.Write(0x04034b50u); Common(); w.Write(nameBytes); w.Write(body);
        var central = w.BaseStream.Position;
        // The central entry adds comment length, disk number, internal and external attributes,
        // and offset 0 pointing back to the local header.
        w.Write(0x02014b50u); w.Write((ushort)20); Common(); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0); w.Write(0u); w.Write(0u); w.Write(nameBytes);
        var end = w.BaseStream.Position;
        // The end record uses one uint for both disk numbers, gives 1 entry on this disk and in
        // total, then the central directory's size and offset and an empty comment.
        w.Write(0x06054b50u); w.Write(0u); w.Write((ushort)1); w.Write((ushort)1); w.Write((uint)(end - central)); w.Write((uint)central); w.Write((ushort)0);
    }
}
