using System.Formats.Tar;
using System.IO.Compression;
using Prism.Formats;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace Prism.Core;

/// <summary>
/// Reads, extracts and creates archives for the explorer, and lists folders and the Home and This
/// PC views in the same form. Reading goes through SharpCompress (ZIP, JAR, .mcpack, TAR, tar.gz,
/// 7z, RAR, with passwords where the format has them); ZIP, JAR, TAR and tar.gz are written with
/// System.IO.Compression and System.Formats.Tar, 7z with <see cref="SevenZipWriter"/>.
/// </summary>
public sealed partial class ArchiveService
{
    /// <summary>File name endings the explorer opens as archives, longest first.</summary>
    public static readonly string[] Extensions =
        [".tar.gz", ".tgz", ".zip", ".jar", ".mcpack", ".7z", ".rar", ".tar", ".gz"];

    public static bool IsSupported(string path) =>
        Extensions.Any(x => path.EndsWith(x, StringComparison.OrdinalIgnoreCase));

    /// <summary>Probes the content, for files whose name does not tell.</summary>
    public static bool CanOpen(string path, CancellationToken cancellation)
    {
        cancellation.ThrowIfCancellationRequested();
        // Zero-filled files pass as empty tar archives, so a tar counts only with an entry in it.
        try { return ArchiveFactory.IsArchive(path, out var type, 65536) && (type != ArchiveType.Tar || new ArchiveService().List(path).Entries.Count > 0); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or SharpCompressException) { return false; }
    }

    /// <summary>Every entry of an archive, folders ending in '/'.</summary>
    public ArchiveListing List(string path, string? password = null, CancellationToken cancellation = default)
    {
        using var reading = new Reading(path, password, true);
        var entries = new List<ArchiveEntry>();
        foreach (var (entry, _) in reading.Entries)
        {
            cancellation.ThrowIfCancellationRequested();
            var key = Key(entry, path);
            if (key.Length > 0) entries.Add(new(key, entry.IsDirectory, entry.Size, entry.LastModifiedTime, entry.IsEncrypted));
        }
        return new(reading.Format, path, "", entries);
    }

    /// <summary>
    /// What the explorer shows at a location: the folders of Home, the drives of This PC, a
    /// folder's items, or the items directly under an archive's inner folder (folders that only
    /// appear in deeper paths included).
    /// </summary>
    public ArchiveListing List(Location location, Action<WorkProgress>? progress)
    {
        if (location.InArchive)
        {
            progress?.Invoke(new("Reading " + System.IO.Path.GetFileName(location.ArchivePath)));
            var archive = List(location.ArchivePath!);
            var prefix = location.Prefix;
            var children = new Dictionary<string, ArchiveEntry>(StringComparer.Ordinal);
            foreach (var entry in archive.Entries.Where(x => x.Path.StartsWith(prefix, StringComparison.Ordinal) && x.Path != prefix))
            {
                var slash = entry.Path.IndexOf('/', prefix.Length);
                if (slash < 0 || slash == entry.Path.Length - 1) children[entry.Path] = entry;
                else children.TryAdd(entry.Path[..(slash + 1)], new(entry.Path[..(slash + 1)], true, 0));
            }
            if (prefix.Length > 0 && children.Count == 0 && !archive.Entries.Any(x => x.Path == prefix))
                throw new DirectoryNotFoundException($"{prefix} is not in {System.IO.Path.GetFileName(location.ArchivePath)}.");
            return new(archive.Format, archive.Path, prefix, children.Values.ToArray());
        }
        if (location.Path == "Home")
        {
            var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string[] folders = [Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), System.IO.Path.Combine(profile, "Downloads"),
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)];
            return new(ArchiveFormat.Folder, "Home", "Home", folders.Where(x => x.Length > 0 && Directory.Exists(x)).Distinct()
                .Select(x => new ArchiveEntry(x, true, 0, Directory.GetLastWriteTimeUtc(x))).ToArray());
        }
        if (location.Path == "This PC")
            return new(ArchiveFormat.Folder, "This PC", "This PC", DriveInfo.GetDrives().Where(x => x.IsReady)
                .Select(x => new ArchiveEntry(x.RootDirectory.FullName, true, 0)).ToArray());
        var items = new List<ArchiveEntry>();
        foreach (var info in new DirectoryInfo(location.Path).EnumerateFileSystemInfos())
        {
            items.Add(new(info.FullName, info is DirectoryInfo, info is FileInfo file ? file.Length : 0, info.LastWriteTimeUtc));
            if (items.Count % 1000 == 0) progress?.Invoke(new($"Reading folder · {items.Count:N0} items"));
        }
        return new(ArchiveFormat.Folder, location.Path, location.Path, items);
    }

    /// <summary>
    /// Extracts the chosen entries (all when null; a folder entry takes everything under it) into
    /// the destination. The prefix is removed from the written paths, so extracting "a/b/c.txt"
    /// with prefix "a/b/" writes "c.txt". Existing files follow the policy; the byte and entry
    /// limits stop the extraction; a file cut off by an error or cancellation is removed.
    /// </summary>
    public ExtractionResult Extract(string archive, ExtractionOptions options, IReadOnlyCollection<string>? entries, string? password,
        IProgress<WorkProgress>? progress, CancellationToken cancellation, string prefix = "") =>
        Decrypting(password, () => ExtractEntries(archive, options, entries, password, progress, cancellation, prefix));

    private ExtractionResult ExtractEntries(string archive, ExtractionOptions options, IReadOnlyCollection<string>? entries, string? password,
        IProgress<WorkProgress>? progress, CancellationToken cancellation, string prefix)
    {
        var destination = System.IO.Path.GetFullPath(options.Destination);
        bool Chosen(string key) => entries is null || entries.Any(x => key == x || key.StartsWith(x.TrimEnd('/') + "/", StringComparison.Ordinal));
        var total = List(archive, password, cancellation).Entries.Where(x => !x.IsDirectory && Chosen(x.Path)).Sum(x => Math.Max(0, x.Size));
        long written = 0;
        int files = 0, skipped = 0, count = 0;
        Directory.CreateDirectory(destination);
        using var reading = new Reading(archive, password);
        foreach (var (entry, open) in reading.Entries)
        {
            cancellation.ThrowIfCancellationRequested();
            var key = Key(entry, archive);
            if (key.Length == 0 || !Chosen(key)) continue;
            if (++count > options.MaxEntries)
                throw new InvalidDataException($"The archive holds more than {options.MaxEntries:N0} entries, the extraction limit.");
            var relative = prefix.Length > 0 && key.StartsWith(prefix, StringComparison.Ordinal) ? key[prefix.Length..] : key;
            if (relative.Trim('/').Length == 0) continue;
            var target = PathSafety.Inside(destination, relative);
            if (entry.IsDirectory) { Directory.CreateDirectory(target); continue; }
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target)!);
            if (File.Exists(target) || Directory.Exists(target))
            {
                if (options.Policy == ConflictPolicy.Skip || options.Policy == ConflictPolicy.Overwrite && Directory.Exists(target)) { skipped++; continue; }
                if (options.Policy == ConflictPolicy.KeepBoth) target = FileOperations.FreeName(target, false);
            }
            progress?.Report(new("Extracting " + relative, total > 0 ? Math.Min(100, written * 100d / total) : 0, total));
            using var source = OpenEntry(entry, open, password);
            try
            {
                using var output = new FileStream(target, FileMode.Create, FileAccess.Write);
                written = Copy(source, output, written, options.MaxBytes, cancellation);
            }
            catch
            {
                File.Delete(target);
                throw;
            }
            if (entry.LastModifiedTime is { } time) File.SetLastWriteTime(target, time);
            files++;
        }
        return new(files, skipped, destination);
    }

    /// <summary>
    /// Writes a new archive of the given files and folders (folders with everything in them,
    /// under their own name). An existing file at the path is replaced; a failed or cancelled
    /// write leaves nothing behind.
    /// </summary>
    public void Create(string path, IReadOnlyList<string> sources, CreateFormat format = CreateFormat.Zip,
        IProgress<WorkProgress>? progress = null, CancellationToken cancellation = default)
    {
        path = System.IO.Path.GetFullPath(path);
        var items = new List<(string Name, string Source, bool Directory)>();
        foreach (var source in sources.Select(x => System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(x))))
        {
            var name = System.IO.Path.GetFileName(source);
            if (!Directory.Exists(source)) { items.Add((name, source, false)); continue; }
            items.Add((name + "/", source, true));
            foreach (var info in new DirectoryInfo(source).EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
                items.Add((name + "/" + System.IO.Path.GetRelativePath(source, info.FullName).Replace('\\', '/') + (info is DirectoryInfo ? "/" : ""), info.FullName, info is DirectoryInfo));
        }
        // The archive being written is never read into itself.
        items.RemoveAll(x => string.Equals(x.Source, path, FileOperations.PathComparison));
        if (format == CreateFormat.GZip && items is not [{ Directory: false }])
            throw new ArgumentException("GZip accepts one file. Choose ZIP, 7z or TAR for folders and several files.");
        var total = items.Where(x => !x.Directory).Sum(x => new FileInfo(x.Source).Length);
        long done = 0;
        Stream OpenSource((string Name, string Source, bool Directory) item)
        {
            cancellation.ThrowIfCancellationRequested();
            progress?.Report(new("Adding " + item.Name, total > 0 ? done * 100d / total : 0, total));
            var stream = new FileStream(item.Source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            done += stream.Length;
            return stream;
        }
        try
        {
            using var output = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            switch (format)
            {
                case CreateFormat.Zip or CreateFormat.Jar:
                    using (var zip = new ZipArchive(output, ZipArchiveMode.Create))
                        foreach (var item in items)
                        {
                            var entry = zip.CreateEntry(item.Name, item.Directory ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
                            // ZIP keeps times from 1980 to 2107 only; others keep the time of writing.
                            var time = item.Directory ? Directory.GetLastWriteTime(item.Source) : File.GetLastWriteTime(item.Source);
                            if (time.Year is >= 1980 and <= 2107) entry.LastWriteTime = time;
                            if (item.Directory) continue;
                            using var source = OpenSource(item);
                            using var target = entry.Open();
                            source.CopyTo(target);
                        }
                    break;
                case CreateFormat.Tar:
                    var gzip = path.EndsWith(".gz", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".tgz", StringComparison.OrdinalIgnoreCase);
                    using (var stream = gzip ? new GZipStream(output, CompressionLevel.Optimal, true) : (Stream)output)
                    using (var tar = new TarWriter(stream, TarEntryFormat.Gnu, true))
                        foreach (var item in items)
                        {
                            if (item.Directory) { tar.WriteEntry(new GnuTarEntry(TarEntryType.Directory, item.Name) { ModificationTime = Directory.GetLastWriteTimeUtc(item.Source) }); continue; }
                            using var source = OpenSource(item);
                            tar.WriteEntry(new GnuTarEntry(TarEntryType.RegularFile, item.Name) { DataStream = source, ModificationTime = File.GetLastWriteTimeUtc(item.Source) });
                        }
                    break;
                case CreateFormat.GZip:
                    using (var source = OpenSource(items[0]))
                    using (var stream = new GZipStream(output, CompressionLevel.Optimal))
                        source.CopyTo(stream);
                    break;
                case CreateFormat.SevenZip:
                    SevenZipWriter.Write(output, items.Select(x => (x.Name.TrimEnd('/'), x.Directory ? null : (Func<Stream>)(() => OpenSource(x)),
                        x.Directory ? Directory.GetLastWriteTimeUtc(x.Source) : File.GetLastWriteTimeUtc(x.Source))).ToArray(), cancellation);
                    break;
            }
        }
        catch
        {
            File.Delete(path);
            throw;
        }
        progress?.Report(new("Created " + System.IO.Path.GetFileName(path), 100, total));
    }

    /// <summary>The first bytes of one entry, at most max.</summary>
    public byte[] Preview(string archive, string entry, string? password, CancellationToken cancellation, int max) =>
        Decrypting(password, () => PreviewEntry(archive, entry, password, cancellation, max));

    private byte[] PreviewEntry(string archive, string entry, string? password, CancellationToken cancellation, int max)
    {
        using var reading = new Reading(archive, password);
        foreach (var (item, open) in reading.Entries)
        {
            cancellation.ThrowIfCancellationRequested();
            if (item.IsDirectory || Key(item, archive) != entry) continue;
            using var source = OpenEntry(item, open, password);
            var buffer = new byte[(int)Math.Min(max, item.Size is > 0 and < int.MaxValue ? item.Size + 1 : max)];
            var used = 0;
            for (int read; used < buffer.Length && (read = source.Read(buffer, used, buffer.Length - used)) > 0; used += read)
                cancellation.ThrowIfCancellationRequested();
            return buffer[..used];
        }
        throw new FileNotFoundException($"{entry} is not in {System.IO.Path.GetFileName(archive)}.");
    }

    /// <summary>An entry's path with '/' separators, no leading "./" or "/", folders ending in '/'.</summary>
    private static string Key(IEntry entry, string archive)
    {
        var key = (entry.Key ?? "").Replace('\\', '/');
        while (key.StartsWith("./", StringComparison.Ordinal)) key = key[2..];
        key = key.TrimStart('/');
        // A lone gzip stream names no entry: it holds the archive's name without ".gz".
        if (key.Length == 0 && !entry.IsDirectory) key = System.IO.Path.GetFileNameWithoutExtension(archive);
        return entry.IsDirectory && key.Length > 0 && !key.EndsWith('/') ? key + "/" : key;
    }

    private static Stream OpenEntry(IEntry entry, Func<Stream> open, string? password)
    {
        if (entry.IsEncrypted && string.IsNullOrEmpty(password))
            throw new ArchivePasswordException("This archive is protected by a password. Enter the password to continue.");
        try { return open(); }
        catch (CryptographicException) { throw new ArchivePasswordException("The password is wrong."); }
    }

    /// <summary>A wrong 7z password shows as the decoder's data error, not as a CryptographicException.</summary>
    private static T Decrypting<T>(string? password, Func<T> read)
    {
        try { return read(); }
        catch (SharpCompressException error) when (!string.IsNullOrEmpty(password) && error.GetType().Name == "DataErrorException")
        { throw new ArchivePasswordException("The password is wrong."); }
    }

    /// <summary>Copies with cancellation, stopping once the running total passes the limit.</summary>
    private static long Copy(Stream source, Stream target, long written, long limit, CancellationToken cancellation)
    {
        var buffer = new byte[81920];
        try
        {
            for (int read; (read = source.Read(buffer)) > 0;)
            {
                cancellation.ThrowIfCancellationRequested();
                written += read;
                if (written > limit)
                    throw new InvalidDataException($"The extracted data passes the {FileItem.FormatSize(limit)} limit. Raise the limit in Settings to extract this archive.");
                target.Write(buffer, 0, read);
            }
        }
        catch (CryptographicException) { throw new ArchivePasswordException("The password is wrong."); }
        return written;
    }

    /// <summary>
    /// The entries of an archive in stored order, each with a way to open its data that is valid
    /// until the next entry. Solid archives and gzip streams (tar.gz) are read front to back.
    /// </summary>
    private sealed class Reading : IDisposable
    {
        private readonly List<IDisposable> owned = [];

        public Reading(string path, string? password, bool names = false)
        {
            var options = new ReaderOptions { Password = password };
            try
            {
                var archive = ArchiveFactory.Open(path, options);
                owned.Add(archive);
                Format = archive.Type switch
                {
                    ArchiveType.Zip => ArchiveFormat.Zip,
                    ArchiveType.Tar => ArchiveFormat.Tar,
                    ArchiveType.SevenZip => ArchiveFormat.SevenZip,
                    ArchiveType.Rar => ArchiveFormat.Rar,
                    _ => ArchiveFormat.GZip
                };
                if (archive.Type == ArchiveType.GZip)
                {
                    var stream = File.OpenRead(path);
                    owned.Add(stream);
                    var reader = ReaderFactory.Open(stream, options);
                    owned.Add(reader);
                    if (reader.ArchiveType == ArchiveType.Tar) Format = ArchiveFormat.TarGz;
                    Entries = Forward(reader);
                }
                // 7z names come from the archive's header, which marks encrypted entries without
                // decrypting them; its contents are read front to back.
                else if (archive.Type == ArchiveType.SevenZip ? !names : archive.IsSolid)
                {
                    var reader = archive.ExtractAllEntries();
                    owned.Add(reader);
                    Entries = Forward(reader);
                }
                else Entries = archive.Entries.Select(x => ((IEntry)x, (Func<Stream>)x.OpenEntryStream));
            }
            catch (CryptographicException) { Dispose(); throw new ArchivePasswordException(password is null ? "This archive's file list is protected by a password." : "The password is wrong."); }
            catch { Dispose(); throw; }
        }

        public ArchiveFormat Format { get; }
        public IEnumerable<(IEntry Entry, Func<Stream> Open)> Entries { get; } = [];

        private static IEnumerable<(IEntry, Func<Stream>)> Forward(IReader reader)
        {
            while (reader.MoveToNextEntry()) yield return (reader.Entry, reader.OpenEntryStream);
        }

        public void Dispose()
        {
            for (var i = owned.Count - 1; i >= 0; i--) owned[i].Dispose();
            owned.Clear();
        }
    }
}

/// <summary>A password is needed, or the one given is wrong.</summary>
public sealed class ArchivePasswordException(string message) : IOException(message);
