/*
 * Keeps a SQLite table of disk items and archive entries that callers fill through Observe and
 * CompleteDirectory, then query by name, size, extension, time and folder. Observations and
 * completed folders wait in two lists under one lock until Flush writes them in a single
 * transaction. That happens when 2000 observations pile up, and before any remove, search,
 * breakdown or dispose, so readers see pending work. Each row carries the generation of the pass
 * that last saw it, and completing a folder deletes its rows from older passes. Archive files
 * found on disk are listed during the flush, and their entries are stored beside them.
 */
using Microsoft.Data.Sqlite;

namespace Prism.Core;

/// <summary>
/// The explorer's search index (catalog-v2.db, SQLite): the files and folders that scans and change
/// updates observed, and the entries of the archives among them. Observations are written in
/// batches; a folder a scan completed loses the items that pass did not see again.
/// </summary>
public sealed class SearchCatalog : IDisposable
{
    /// <summary>
    /// Batch is how many buffered observations trigger a flush; MaxResults caps each search.
    /// </summary>
    private const int Batch = 2000, MaxResults = 500;
    /// <summary>
    /// Guards the two buffers, the open transaction and the connection, which callers may share
    /// across threads.
    /// </summary>
    private readonly object gate = new();
    private readonly SqliteConnection connection;
    private readonly List<(CatalogEntry Entry, long Generation)> observed = [];
    private readonly List<(string Folder, long Generation)> completed = [];
    private readonly ArchiveService archives = new();
    private SqliteTransaction? transaction;

    public SearchCatalog(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        // Without pooling, disposing the connection closes the database file instead of keeping it
        // for reuse.
        connection = new(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        connection.Open();
        // Path columns use NOCASE so lookups ignore case; extension does not, so Insert and Search
        // both lower-case it. The parent index serves the deletes for completed folders, and the
        // size index serves the size range and the largest-first order.
        Execute("""
            PRAGMA journal_mode = WAL;
            CREATE TABLE IF NOT EXISTS entries (archive TEXT NOT NULL COLLATE NOCASE, path TEXT NOT NULL COLLATE NOCASE,
                parent TEXT NOT NULL COLLATE NOCASE, name TEXT NOT NULL COLLATE NOCASE, extension TEXT NOT NULL,
                directory INTEGER NOT NULL, size INTEGER NOT NULL, updated INTEGER NOT NULL, generation INTEGER NOT NULL,
                PRIMARY KEY (archive, path));
            CREATE INDEX IF NOT EXISTS entries_parent ON entries (parent);
            CREATE INDEX IF NOT EXISTS entries_size ON entries (size);
            """);
    }

    /// <summary>Adds or updates an item seen by the scan pass tagged generation.</summary>
    public void Observe(CatalogEntry entry, long generation)
    {
        lock (gate)
        {
            observed.Add((entry, generation));
            // Flush takes the same lock again, which works because the monitor is re-entrant on
            // the same thread.
            if (observed.Count >= Batch) Flush();
        }
    }

    /// <summary>Every item of folder has been observed by the pass tagged generation; older ones are gone.</summary>
    public void CompleteDirectory(string folder, long generation)
    {
        // Only queued: stale rows are deleted at the next flush, after that flush's insertions, so
        // items observed in the same batch keep their new generation.
        lock (gate) completed.Add((folder, generation));
    }

    /// <summary>Forgets an item, everything under it and the entries of archives among them.</summary>
    public void Remove(string path)
    {
        lock (gate)
        {
            // Pending observations go first; otherwise a later flush would write back items under
            // the removed path.
            Flush();
            // The added separator keeps siblings apart: removing "C:\a" matches "C:\a\b" through
            // the prefix "C:\a\", but not "C:\ab".
            var prefix = Prefix(path);
            Execute("DELETE FROM entries WHERE (archive = '' AND (path = $path OR substr(path, 1, length($prefix)) = $prefix COLLATE NOCASE)) OR archive = $path OR substr(archive, 1, length($prefix)) = $prefix COLLATE NOCASE",
                ("$path", path), ("$prefix", prefix));
        }
    }

    /// <summary>Writes the observations so far in one transaction.</summary>
    public void Flush()
    {
        lock (gate)
        {
            if (observed.Count == 0 && completed.Count == 0) return;
            // Assigning the field as well makes Command attach every statement of this flush,
            // including ObserveArchive's, to the transaction.
            using var transaction = this.transaction = connection.BeginTransaction();
            foreach (var (entry, generation) in observed)
            {
                // ObserveArchive runs before the archive's own row is upserted because it compares
                // the new size and time with the stored row. In the other order it would always
                // find them unchanged and never re-read a changed archive.
                if (!entry.IsDirectory && entry.Archive.Length == 0 && ArchiveService.IsSupported(entry.Path)) ObserveArchive(entry, generation);
                Insert(entry, Path.GetDirectoryName(entry.Path) ?? "", generation);
            }
            // Archive entries are stored with the archive's folder as parent, so completing that
            // folder also drops entries of archives that are gone or were not refreshed to this
            // generation.
            foreach (var (folder, generation) in completed)
                Execute("DELETE FROM entries WHERE parent = $folder AND generation < $generation", ("$folder", folder), ("$generation", generation));
            transaction.Commit();
            this.transaction = null;
            observed.Clear();
            completed.Clear();
        }
    }

    /// <summary>
    /// Up to 500 items matching the query, by name; with storage, the largest files first.
    /// </summary>
    public IReadOnlyList<CatalogEntry> Search(SearchQuery query, CancellationToken cancellation, bool storage)
    {
        var where = new List<string> { "size >= $minimum", "size <= $maximum" };
        var values = new List<(string, object)> { ("$minimum", query.MinimumBytes), ("$maximum", query.MaximumBytes) };
        if (query.Name.Trim().Length > 0)
        {
            where.Add(@"name LIKE $name ESCAPE '\'");
            // LIKE wildcards in the typed text are escaped so they match literally: "50%_a"
            // becomes "%50\%\_a%".
            values.Add(("$name", "%" + query.Name.Trim().Replace(@"\", @"\\").Replace("%", @"\%").Replace("_", @"\_") + "%"));
        }
        // "*.TXT", ".txt" and "txt" all become ".txt", matching the lower-cased stored extension.
        if (query.Extension.Trim().TrimStart('*').TrimStart('.') is { Length: > 0 } extension)
        {
            where.Add("extension = $extension");
            values.Add(("$extension", "." + extension.ToLowerInvariant()));
        }
        if (query.ModifiedAfter is { } after)
        {
            where.Add("updated >= $after");
            // Stored times are UTC ticks, so the bound is converted the same way.
            values.Add(("$after", after.ToUniversalTime().Ticks));
        }
        if (!query.IncludeArchives) where.Add("archive = ''");
        if (storage) where.Add("directory = 0");
        Within(query.Root, where, values);
        var sql = $"SELECT archive, path, name, directory, size, updated FROM entries WHERE {string.Join(" AND ", where)} ORDER BY {(storage ? "size DESC" : "name, path")} LIMIT {MaxResults}";
        var results = new List<CatalogEntry>();
        lock (gate)
        {
            // Buffered observations are written first so the results include them.
            Flush();
            using var command = Command(sql, [.. values]);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                cancellation.ThrowIfCancellationRequested();
                // Columns come back as archive, path, name, directory, size, updated; the UTC
                // ticks are turned back into local time.
                results.Add(new(reader.GetString(1), reader.GetString(2), reader.GetInt64(3) != 0, reader.GetInt64(4),
                    new DateTime(reader.GetInt64(5), DateTimeKind.Utc).ToLocalTime(), reader.GetString(0)));
            }
        }
        return results;
    }

    /// <summary>The files on disk under root ("" for all) by extension, largest share first.</summary>
    public StorageGroup[] Breakdown(string root, CancellationToken cancellation)
    {
        var where = new List<string> { "archive = ''", "directory = 0" };
        var values = new List<(string, object)>();
        Within(root, where, values);
        var groups = new List<(string Extension, long Bytes, long Files)>();
        lock (gate)
        {
            Flush();
            using var command = Command($"SELECT extension, SUM(size), COUNT(*) FROM entries WHERE {string.Join(" AND ", where)} GROUP BY extension ORDER BY 2 DESC", [.. values]);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                cancellation.ThrowIfCancellationRequested();
                groups.Add((reader.GetString(0), reader.GetInt64(1), reader.GetInt64(2)));
            }
        }
        // The floor of 1 avoids dividing by zero when no files match. With 300 bytes of .mp4 and
        // 100 of .txt, the shares are 0.75 and 0.25.
        var total = Math.Max(1, groups.Sum(x => x.Bytes));
        return [.. groups.Select(x => new StorageGroup(x.Extension.Length > 0 ? x.Extension.ToUpperInvariant() : "No extension", x.Bytes, x.Files, (double)x.Bytes / total))];
    }

    public void Dispose()
    {
        lock (gate)
        {
            // Writes whatever is still buffered before the connection closes.
            Flush();
            connection.Dispose();
        }
    }

    /// <summary>
    /// The entries of an archive file, held under the archive's folder. An archive whose size and
    /// time are unchanged keeps its entries; one that can't be read (damaged, encrypted) has none.
    /// </summary>
    private void ObserveArchive(CatalogEntry archive, long generation)
    {
        var updated = archive.Updated.ToUniversalTime().Ticks;
        using var query = Command("SELECT COUNT(*) FROM entries WHERE archive = '' AND path = $path AND size = $size AND updated = $updated",
            ("$path", archive.Path), ("$size", archive.Size), ("$updated", updated));
        // Only the archive's own disk row is compared, by size and time in UTC ticks; the
        // archive's content is not checked.
        var same = query.ExecuteScalar() is long count && count > 0;
        if (same)
        {
            // When nothing changed, the old entries are kept and stamped with this pass's
            // generation, so completing the folder does not drop them.
            Execute("UPDATE entries SET generation = $generation WHERE archive = $archive", ("$generation", generation), ("$archive", archive.Path));
            return;
        }
        Execute("DELETE FROM entries WHERE archive = $archive", ("$archive", archive.Path));
        ArchiveListing listing;
        // Any listing failure leaves the archive with no entries, because the old ones were
        // already deleted.
        try { listing = archives.List(archive.Path); }
        catch (Exception) { return; }
        var folder = Path.GetDirectoryName(archive.Path) ?? "";
        // An entry's name is its last path segment ("a/b/" gives "b"); a negative size counts as
        // 0, and a missing time takes the archive's own.
        foreach (var entry in listing.Entries)
            Insert(new(entry.Path, entry.Path.TrimEnd('/').Split('/')[^1], entry.IsDirectory, Math.Max(entry.Size, 0), entry.Modified ?? archive.Updated, archive.Path), folder, generation);
    }

    /// <summary>
    /// Upserts on (archive, path), so an item seen again is updated in place; directories get an
    /// empty extension and files a lower-cased one.
    /// </summary>
    private void Insert(CatalogEntry entry, string parent, long generation) =>
        Execute("""
            INSERT INTO entries (archive, path, parent, name, extension, directory, size, updated, generation)
            VALUES ($archive, $path, $parent, $name, $extension, $directory, $size, $updated, $generation)
            ON CONFLICT (archive, path) DO UPDATE SET parent = excluded.parent, name = excluded.name, extension = excluded.extension,
                directory = excluded.directory, size = excluded.size, updated = excluded.updated, generation = excluded.generation
            """, ("$archive", entry.Archive), ("$path", entry.Path), ("$parent", parent), ("$name", entry.Name),
            ("$extension", entry.IsDirectory ? "" : Path.GetExtension(entry.Name).ToLowerInvariant()), ("$directory", entry.IsDirectory ? 1 : 0),
            ("$size", entry.Size), ("$updated", entry.Updated.ToUniversalTime().Ticks), ("$generation", generation));

    /// <summary>Limits a query to what lies under root: items on disk, and entries of archives there.</summary>
    private static void Within(string root, List<string> where, List<(string, object)> values)
    {
        // An empty root leaves the query unfiltered.
        if (root.Length == 0) return;
        where.Add("substr(CASE archive WHEN '' THEN path ELSE archive END, 1, length($prefix)) = $prefix COLLATE NOCASE");
        // Archive entries are matched by the archive file's path, so root "C:\data" finds entries
        // of "C:\data\x.zip" whatever their inner paths.
        values.Add(("$prefix", Prefix(root)));
    }

    private static string Prefix(string path) => Path.EndsInDirectorySeparator(path) ? path : path + Path.DirectorySeparatorChar;

    private void Execute(string sql, params (string Name, object Value)[] values)
    {
        using var command = Command(sql, values);
        command.ExecuteNonQuery();
    }

    private SqliteCommand Command(string sql, params (string Name, object Value)[] values)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        // Null outside a flush, so reads and removes run without an explicit transaction.
        command.Transaction = transaction;
        foreach (var (name, value) in values) command.Parameters.AddWithValue(name, value);
        return command;
    }
}
