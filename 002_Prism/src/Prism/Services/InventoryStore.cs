using System.IO;
using System.Text.Json;
using PRISM.Models;

namespace PRISM.Services;

/// <summary>
/// The certificate inventory: a JSON list of InventoryEntry at %LOCALAPPDATA%\PRISM\inventory.json,
/// beside settings.json. Every call reads or writes the file, so each caller works on its own copy.
/// </summary>
public static class InventoryStore
{
    private static readonly object _lock = new();

    public static string InventoryFilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "PRISM", "inventory.json");

    public static List<InventoryEntry> Load()
    {
        lock (_lock)
        {
            try
            {
                return File.Exists(InventoryFilePath)
                    ? JsonSerializer.Deserialize<List<InventoryEntry>>(File.ReadAllText(InventoryFilePath)) ?? new()
                    : new List<InventoryEntry>();
            }
            catch (JsonException) { return new List<InventoryEntry>(); }
        }
    }

    public static void Save(List<InventoryEntry> entries)
    {
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(InventoryFilePath)!);
            // Written beside the file and moved over it, so a failed write leaves the old list.
            var tmp = InventoryFilePath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(entries));
            File.Move(tmp, InventoryFilePath, overwrite: true);
        }
    }

    public static void AddEntry(InventoryEntry entry)
    {
        lock (_lock)
        {
            var all = Load();
            all.Add(entry);
            Save(all);
        }
    }

    /// <summary>Replaces the entry with the same Id; one no longer stored is added again.</summary>
    public static void UpdateEntry(InventoryEntry entry)
    {
        lock (_lock)
        {
            var all = Load();
            int idx = all.FindIndex(e => e.Id == entry.Id);
            if (idx >= 0) all[idx] = entry;
            else all.Add(entry);
            Save(all);
        }
    }

    /// <summary>Removes the entry and the vault files linked to it.</summary>
    public static void DeleteEntry(Guid id)
    {
        lock (_lock)
        {
            var all = Load();
            var removed = all.Where(e => e.Id == id).ToList();
            all.RemoveAll(e => e.Id == id);
            Save(all);
            foreach (var e in removed)
                if (e.VaultEntryId is Guid vaultId) VaultService.Instance.DeleteVault(vaultId);
        }
    }

    public static void DeleteAll()
    {
        lock (_lock)
        {
            if (File.Exists(InventoryFilePath)) File.Delete(InventoryFilePath);
        }
    }

    /// <summary>
    /// Adds the certificates of a file (PEM, DER, P7B or a PFX without password) that the inventory
    /// does not hold yet, by DeduplicationKey. A PFX that needs a password adds nothing. Returns
    /// the number added.
    /// </summary>
    public static int AddFromFile(string path)
    {
        var ext = Path.GetExtension(path).ToLowerInvariant();
        var isPfx = ext is ".pfx" or ".p12";
        IReadOnlyList<CertDetails> details;
        if (isPfx)
        {
            try
            {
                details = CertificateService.LoadCertificatesFromPfx(path, string.Empty)
                    .Select(c => { using (c) return CertificateService.ParseCertDetails(c); })
                    .ToList();
            }
            catch (System.Security.Cryptography.CryptographicException) { return 0; }
        }
        else
        {
            details = CertificateService.ParseCertDetailsFromFile(path);
        }

        lock (_lock)
        {
            var all = Load();
            int added = 0;
            foreach (var d in details)
            {
                var entry = InventoryEntry.FromCertDetails(d, Path.GetFileName(path));
                if (isPfx) entry.PfxFilePath = path;
                if (all.Any(e => e.DeduplicationKey == entry.DeduplicationKey)) continue;
                all.Add(entry);
                added++;
            }
            if (added > 0) Save(all);
            return added;
        }
    }

    /// <summary>
    /// An existing certificate with the same subject and another serial number, which the given one
    /// renews; null when there is none or the same certificate is already stored.
    /// </summary>
    public static InventoryEntry? FindRenewalCandidate(InventoryEntry entry)
    {
        var all = Load();
        if (all.Any(e => e.DeduplicationKey == entry.DeduplicationKey)) return null;
        return all
            .Where(e => !e.IsPending && e.Id != entry.Id
                        && string.Equals(e.Subject, entry.Subject, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(e.SerialNumber, entry.SerialNumber, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(e => e.ValidUntil ?? DateTime.MinValue)
            .FirstOrDefault();
    }
}
