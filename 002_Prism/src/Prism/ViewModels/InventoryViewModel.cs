/*
 * Keeps an in-memory list of certificate inventory entries loaded from InventoryStore and shows a
 * filtered, searched and sorted view of it in FilteredEntries for binding. Certificate files are
 * parsed on the thread pool, and CSV files are read directly; new entries are added only when no
 * existing entry has the same DeduplicationKey, then the list is saved. PrepareImportAsync stages
 * parsed certificates in PendingItems, and ConfirmImport later commits a chosen subset, optionally
 * storing the file bytes in the vault. ImportFilesAsync skips the staging step. Each public method
 * that changes the list ends by calling Refresh, and changes to search, filter or sort also call
 * it through the generated change hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PRISM.Models;
using PRISM.Services;
using System.Text;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PRISM.ViewModels;

public sealed partial class InventoryViewModel : ObservableObject
{
    /// <summary>
    /// These strings must match the cases in Refresh exactly; any other value falls to the default
    /// arm and shows every entry.
    /// </summary>
    public static readonly string[] Filters = { "All", "Valid", "Expiring Soon", "Expired", "Root CA", "Intermediate CA", "Server Certificate" };
    /// <summary>
    /// A value that matches no case in Refresh sorts by soonest expiry.
    /// </summary>
    public static readonly string[] SortOrders = { "Expiry (Soonest)", "Expiry (Latest)", "Name (A-Z)", "Name (Z-A)", "Recently Added" };

    public string[] FilterOptions => Filters;
    public string[] SortOptions => SortOrders;

    /// <summary>
    /// The field initializer runs before the constructor, so the Refresh call there already sees
    /// the loaded entries. FilteredEntries holds the same entry objects, not copies.
    /// </summary>
    private readonly List<InventoryEntry> _entries = InventoryStore.Load();

    [ObservableProperty] private string  _searchText     = string.Empty;
    [ObservableProperty] private string  _selectedFilter = "All";
    [ObservableProperty] private string  _selectedSort   = "Expiry (Soonest)";
    [ObservableProperty] private bool    _isImporting    = false;
    [ObservableProperty] private bool    _hasError       = false;
    [ObservableProperty] private string  _errorMessage   = string.Empty;
    [ObservableProperty] private bool    _isEditing      = false;

    /// <summary>
    /// Only Refresh sets this count, and setting it raises change notifications for HasEntries,
    /// ShowEmptyState and CanEdit.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasEntries))]
    [NotifyPropertyChangedFor(nameof(ShowEmptyState))]
    [NotifyPropertyChangedFor(nameof(CanEdit))]
    private int _totalCount = 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAlerts))]
    private int _alertCount = 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanEdit))]
    private bool _isReadOnly = false;

    public InventoryViewModel()
    {
        Refresh();
    }

    public ObservableCollection<InventoryEntry> FilteredEntries { get; } = new();
    /// <summary>Certs from dropped files awaiting user confirmation.</summary>
    public ObservableCollection<PendingImportItem> PendingItems { get; } = new();

    /// <summary>
    /// Each call clears the previous staged batch. CSV files skip staging and are imported and
    /// saved at once. Staged items are not deduplicated here; that happens in ConfirmImport. If any
    /// file throws, later files are not read, items staged from earlier files remain, and Refresh
    /// is skipped.
    /// </summary>
    public async Task PrepareImportAsync(IEnumerable<string> paths)
    {
        IsImporting = true;
        HasError    = false;
        PendingItems.Clear();

        try
        {
            foreach (var path in paths)
            {
                var ext = Path.GetExtension(path).ToLowerInvariant();
                if (ext == ".csv") { ImportCsv(path); continue; }

                // A single file can yield several parsed certificates, and each one becomes its
                // own pending item.
                var allDetails = await Task.Run(() =>
                    CertificateService.ParseCertDetailsFromFile(path));

                var fileName = Path.GetFileName(path);
                foreach (var details in allDetails)
                    PendingItems.Add(new PendingImportItem(details, fileName, path));
            }
            // This is needed because CSV rows may have been added to the list during the loop.
            Refresh();
        }
        catch (Exception ex) { ErrorMessage = ex.Message; HasError = true; }
        finally             { IsImporting   = false; }
    }

    /// <summary>
    /// The duplicate check runs against _entries, which already holds items added earlier in this
    /// loop, so duplicates within the selection collapse to the first one. A vault failure still
    /// adds the entry, just without VaultEntryId, and only the last failure message is kept.
    /// </summary>
    public void ConfirmImport(IEnumerable<PendingImportItem> selected, bool useVault = false)
    {
        int added = 0;
        foreach (var item in selected)
        {
            var entry = InventoryEntry.FromCertDetails(item.Details, item.FileName);
            if (_entries.All(e => e.DeduplicationKey != entry.DeduplicationKey))
            {
                // If any of the three conditions is false, the entry is added without a vault link
                // and no error is reported.
                if (useVault && VaultService.Instance.IsUnlocked && item.SourceFilePath is not null)
                {
                    try
                    {
                        byte[] bytes = File.ReadAllBytes(item.SourceFilePath);
                        VaultService.Instance.StoreFile(bytes, entry.Id, "signedCert");
                        // The vault link is set only after StoreFile returns without throwing, and
                        // its value is the entry's own Id.
                        entry.VaultEntryId = entry.Id;
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage = $"Vault encryption failed for {entry.CommonName}: {ex.Message}";
                        HasError = true;
                    }
                }
                _entries.Add(entry);
                added++;
            }
        }
        // PendingItems is cleared even when some items were not selected, so those staged items
        // are dropped.
        if (added > 0) Save();
        PendingItems.Clear();
        Refresh();
    }

    /// <summary>
    /// Uses the same parsing as PrepareImportAsync but adds entries directly, with no vault step.
    /// If a file throws, entries added from earlier certificate files stay in memory unsaved,
    /// unless a CSV import's Save has already written the whole list.
    /// </summary>
    public async Task ImportFilesAsync(IEnumerable<string> paths)
    {
        IsImporting = true;
        HasError    = false;

        try
        {
            int added = 0;
            foreach (var path in paths)
            {
                var ext = Path.GetExtension(path).ToLowerInvariant();
                if (ext == ".csv") { ImportCsv(path); continue; }

                var allDetails = await Task.Run(() =>
                    CertificateService.ParseCertDetailsFromFile(path));

                var fileName = Path.GetFileName(path);
                foreach (var details in allDetails)
                {
                    var entry = InventoryEntry.FromCertDetails(details, fileName);
                    if (_entries.All(e => e.DeduplicationKey != entry.DeduplicationKey))
                    {
                        _entries.Add(entry);
                        added++;
                    }
                }
            }
            if (added > 0) Save();
            Refresh();
        }
        catch (Exception ex) { ErrorMessage = ex.Message; HasError = true; }
        finally             { IsImporting   = false; }
    }

    public void Delete(InventoryEntry entry)
    {
        // Removes the entry from the store by Id and then from memory. Every in-memory entry that
        // shares that Id is removed.
        PRISM.Services.InventoryStore.DeleteEntry(entry.Id);
        _entries.RemoveAll(e => e.Id == entry.Id);
        Refresh();
    }

    /// <summary>Replaces an existing certificate entry with renewed identity data from an imported .pem/.der file.</summary>
    public void ApplyRenewal(PendingImportItem incoming, InventoryEntry existing)
    {
        // Identity, the date added, notes, tags and all file and vault links come from the
        // existing entry, while every certificate field comes from the incoming details.
        var d = incoming.Details;
        var updated = new InventoryEntry
        {
            Id                 = existing.Id,           // preserve identity for vault/CSR/key links
            DateAdded          = existing.DateAdded,    // creation date stays the same
            CommonName         = d.CommonName,
            IssuerCN           = d.IssuerCN,
            Subject            = d.Subject,
            Issuer             = d.Issuer,
            ValidFrom          = d.ValidFrom,
            ValidUntil         = d.ValidUntil,
            SANs               = d.SANs.ToList(),
            KeyAlgorithm       = d.KeyAlgorithm,
            KeySize            = d.KeySize,
            SignatureAlgorithm = d.SignatureAlgorithm,
            SerialNumber       = d.SerialNumber,
            IsSelfSigned       = d.IsSelfSigned,
            IsCA               = d.IsCA,
            SourceFileName     = incoming.FileName,      // updated to new cert filename
            Notes              = existing.Notes,         // preserve user annotations
            Tags               = existing.Tags,          // preserve tags
            VaultEntryId       = existing.VaultEntryId,  // preserve vault link to private key
            CsrFilePath        = existing.CsrFilePath,   // preserve CSR file reference
            PrivateKeyFilePath = existing.PrivateKeyFilePath,
            PfxFilePath        = existing.PfxFilePath,
            IsPending          = false,
        };

        // If the existing entry is no longer in memory, the renewed entry is appended instead of
        // replacing it.
        int idx = _entries.FindIndex(e => e.Id == existing.Id);
        if (idx >= 0) _entries[idx] = updated;
        else          _entries.Add(updated);

        // Persists only this one entry through UpdateEntry instead of saving the whole list.
        PRISM.Services.InventoryStore.UpdateEntry(updated);
        Refresh();
    }

    public void Reload()
    {
        // Discards all unsaved in-memory changes. The list is refilled in place because the field
        // is readonly.
        var fresh = InventoryStore.Load();
        _entries.Clear();
        _entries.AddRange(fresh);
        Refresh();
    }
    /// <summary>
    /// Exports all entries, not just the filtered view. Its 17 columns are in the order that
    /// ImportCsv reads by index. Null dates become empty text, which ImportCsv parses back as null.
    /// </summary>
    public string ExportCsv()
    {
        // Prefix dangerous CSV leading characters to prevent formula injection in Excel/Sheets.
        // Strings beginning with =, +, -, @, tab, CR are interpreted as formulas by spreadsheet apps.
        string Sanitize(string s) => s.Length > 0 && s[0] is '=' or '+' or '-' or '@' or '\t' or '\r'
            ? "'" + s
            : s;
        // Every field is quoted, and inner quotes are doubled, so =x "y" becomes "'=x ""y""".
        string Q(string value) => "\"" + Sanitize(value).Replace("\"", "\"\"") + "\"";
        string[] headers = { "Common Name","Issuer CN","Subject","Issuer","Valid From","Valid Until","Key Algorithm","Key Size","Signature Algorithm","Serial Number","Is Self-Signed","Is CA","SANs","Tags","Notes","Source File","Date Added" };
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", headers.Select(Q)));
        foreach (var e in _entries)
        {
            // Dates use the round-trip "o" format, and booleans are written as lowercase true or
            // false because ImportCsv compares them with "true" exactly.
            string[] row = { e.CommonName, e.IssuerCN, e.Subject, e.Issuer, e.ValidFrom?.ToString("o") ?? "", e.ValidUntil?.ToString("o") ?? "", e.KeyAlgorithm, e.KeySize.ToString(), e.SignatureAlgorithm, e.SerialNumber, e.IsSelfSigned ? "true" : "false", e.IsCA ? "true" : "false", string.Join(";", e.SANs), string.Join(";", e.Tags), e.Notes, e.SourceFileName, e.DateAdded.ToString("o") };
            sb.AppendLine(string.Join(",", row.Select(Q)));
        }
        return sb.ToString();
    }

    /// <summary>
    /// The first row is treated as a header and skipped. Rows with fewer than 17 fields are
    /// ignored, and extra fields are not read. Save runs even when no row was added. This method
    /// does not call Refresh, so each caller does that afterwards.
    /// </summary>
    private void ImportCsv(string path)
    {
        var rows = ParseCsv(File.ReadAllText(path));
        if (rows.Count <= 1) return;
        foreach (var row in rows.Skip(1))
        {
            if (row.Count < 17) continue;
            var entry = new InventoryEntry
            {
                CommonName = row[0], IssuerCN = row[1], Subject = row[2], Issuer = row[3],
                ValidFrom  = DateTime.TryParse(row[4], out var vf) ? vf.ToUniversalTime() : null,
                ValidUntil = DateTime.TryParse(row[5], out var vu) ? vu.ToUniversalTime() : null,
                KeyAlgorithm = row[6], KeySize = int.TryParse(row[7], out var ks) ? ks : 0,
                SignatureAlgorithm = row[8], SerialNumber = row[9],
                IsSelfSigned = row[10] == "true", IsCA = row[11] == "true",
                SANs = row[12].Length > 0 ? row[12].Split(';').ToList() : new(),
                Tags = row[13].Length > 0 ? row[13].Split(';').ToList() : new(),
                Notes = row[14], SourceFileName = row[15],
                DateAdded = DateTime.TryParse(row[16], out var da) ? da.ToUniversalTime() : DateTime.UtcNow,
            };
            if (_entries.All(e => e.DeduplicationKey != entry.DeduplicationKey)) _entries.Add(entry);
        }
        Save();
    }

    /// <summary>
    /// Applies the filter, then the search, then the sort, and rebuilds FilteredEntries from the
    /// result. With the default sort, entries with no expiry date go last because they sort as
    /// MaxValue. With "Expiry (Latest)" they also go last, because they sort as MinValue.
    /// </summary>
    private void Refresh()
    {
        var filtered = _entries.AsEnumerable();
        filtered = SelectedFilter switch
        {
            "Valid"              => filtered.Where(e => e.ExpiryStatus == ExpiryStatus.Valid),
            "Expiring Soon"      => filtered.Where(e => e.ExpiryStatus == ExpiryStatus.ExpiringSoon),
            "Expired"            => filtered.Where(e => e.ExpiryStatus == ExpiryStatus.Expired),
            "Root CA"            => filtered.Where(e => e.IsSelfSigned && e.IsCA),
            "Intermediate CA"    => filtered.Where(e => e.IsCA && !e.IsSelfSigned),
            "Server Certificate" => filtered.Where(e => !e.IsCA),
            _                    => filtered,
        };
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            var q = SearchText.ToLowerInvariant();
            filtered = filtered.Where(e =>
                e.CommonName.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                e.IssuerCN.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                e.SANs.Any(s => s.Contains(q, StringComparison.OrdinalIgnoreCase)) ||
                e.Tags.Any(t => t.Contains(q, StringComparison.OrdinalIgnoreCase)) ||
                e.Notes.Contains(q, StringComparison.OrdinalIgnoreCase));
        }
        filtered = SelectedSort switch
        {
            "Expiry (Latest)" => filtered.OrderByDescending(e => e.ValidUntil ?? DateTime.MinValue),
            "Name (A-Z)"      => filtered.OrderBy(e => e.CommonName),
            "Name (Z-A)"      => filtered.OrderByDescending(e => e.CommonName),
            "Recently Added"  => filtered.OrderByDescending(e => e.DateAdded),
            _                 => filtered.OrderBy(e => e.ValidUntil ?? DateTime.MaxValue),
        };
        FilteredEntries.Clear();
        foreach (var item in filtered)
        {
            // Sets the current editing mode on each displayed item, so items that appear now match
            // entries that were already shown.
            item.IsEditingMode = IsEditing;
            FilteredEntries.Add(item);
        }
        
        TotalCount = _entries.Count;
        // Editing is switched off when the inventory is empty, which also runs OnIsEditingChanged.
        if (TotalCount == 0) IsEditing = false;
        
        // Counts alerts over every entry, regardless of the current filter or search.
        AlertCount = _entries.Count(e => e.ExpiryStatus is ExpiryStatus.ExpiringSoon or ExpiryStatus.Expired);
    }

    partial void OnSearchTextChanged(string value) => Refresh();
    partial void OnSelectedFilterChanged(string value) => Refresh();
    partial void OnSelectedSortChanged(string value) => Refresh();

    /// <summary>
    /// Updates only the items currently shown; hidden entries get the current mode when Refresh
    /// next displays them.
    /// </summary>
    partial void OnIsEditingChanged(bool value)
    {
        foreach (var item in FilteredEntries) 
        {
            item.IsEditingMode = value;
        }
    }

    public bool HasEntries        => TotalCount > 0;
    public bool ShowEmptyState    => TotalCount == 0;
    public bool HasAlerts         => AlertCount > 0;
    public bool CanEdit           => HasEntries && !IsReadOnly;

    private void Save()  { InventoryStore.Save(_entries); }

    /// <summary>
    /// A character-by-character state machine. Inside quotes, a doubled quote adds one literal
    /// quote and a single quote ends quoting. Outside quotes, a comma ends a field and CR, LF or
    /// CRLF ends a row. For example, "a,""b""",c followed by CRLF gives the fields a,"b" and c. A
    /// blank line becomes a row with one empty field, which ImportCsv then skips.
    /// </summary>
    private static List<List<string>> ParseCsv(string text)
    {
        var rows = new List<List<string>>(); var cur = new List<string>(); var field = new StringBuilder(); bool inQ = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (inQ) { if (c=='"' && i+1<text.Length && text[i+1]=='"'){field.Append('"');i++;} else if(c=='"') inQ=false; else field.Append(c); continue; }
            switch (c) { case '"': inQ=true; break; case ',': cur.Add(field.ToString()); field.Clear(); break; case '\r': cur.Add(field.ToString()); field.Clear(); if(cur.Count>0)rows.Add(cur); cur=new(); if(i+1<text.Length&&text[i+1]=='\n')i++; break; case '\n': cur.Add(field.ToString()); field.Clear(); if(cur.Count>0)rows.Add(cur); cur=new(); break; default: field.Append(c); break; }
        }
        // Adds a final row that has no trailing newline, but only if it has some text, so a
        // trailing newline does not create an extra row.
        cur.Add(field.ToString()); if(cur.Any(f=>f.Length>0))rows.Add(cur);
        return rows;
    }
}
