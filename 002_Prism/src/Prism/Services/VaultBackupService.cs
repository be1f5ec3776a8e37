/*
 * Packs the vault directory, the inventory file and a JSON manifest into a zip archive, and
 * restores such an archive by either replacing the current vault or merging into it. Both
 * directions stage files in a fresh temp directory that a finally block removes. Import checks the
 * manifest and the two vault root files first. ImportReplace then verifies the backup password and
 * swaps the whole vault and inventory. ImportMerge instead re-encrypts each new entry's key under
 * the current master key and appends it to the inventory, skipping entries whose deduplication key
 * is already present.
 */
using System.IO.Compression;
using System.Text.Json;
using PRISM.Models;

namespace PRISM.Services;

/// <summary>
/// Full-vault zip backup.
/// Archive layout:
///   manifest.json
///   vault/app.salt
///   vault/app.verifier.enc
///   vault/{UUID}/vault_key.enc
///   vault/{UUID}/*.enc
///   inventory.json
/// </summary>
public static class VaultBackupService
{
    /// <summary>
    /// Shared by the manifest writer and the inventory reader.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOpts = new() { WriteIndented = true };

    /// <summary>
    /// Creates a zip backup of the vault and inventory at <paramref name="destinationPath"/>.
    /// </summary>
    public static void ExportBackup(string destinationPath)
    {
        // Export requires an unlocked vault that already holds data; otherwise it throws before
        // anything is written.
        if (!VaultService.Instance.IsUnlocked)
            throw new InvalidOperationException("Vault is locked. Unlock the vault before exporting.");

        if (!VaultService.Instance.IsVaultInitialized)
            throw new InvalidOperationException("No vault data found to export.");

        // Build the zip in a temp directory we fully control
        var tempDir = Path.Combine(Path.GetTempPath(), $"prismbackup-{Guid.NewGuid()}");
        try
        {
            Directory.CreateDirectory(tempDir);

            // vault/ subtree
            CopyDirectory(VaultService.Instance.VaultDir, Path.Combine(tempDir, "vault"));

            // A missing inventory is written as an empty JSON array, so import always finds a
            // readable inventory.json.
            var invFile = InventoryStore.InventoryFilePath;
            if (File.Exists(invFile))
                File.Copy(invFile, Path.Combine(tempDir, "inventory.json"), overwrite: true);
            else
                File.WriteAllText(Path.Combine(tempDir, "inventory.json"), "[]");

            // Manifest
            var entries = InventoryStore.Load();
            // "version" = 1 is what ImportBackup checks for, since it rejects values below 1, and
            // "entryCount" comes from the live inventory rather than the copied file.
            var manifest = new Dictionary<string, object?>
            {
                ["version"]      = 1,
                ["prismVersion"] = System.Reflection.Assembly.GetExecutingAssembly()
                                       .GetName().Version?.ToString() ?? "unknown",
                ["exportDate"]   = DateTime.UtcNow.ToString("O"),
                ["platform"]     = "Windows",
                ["entryCount"]   = entries.Count,
            };
            File.WriteAllText(Path.Combine(tempDir, "manifest.json"),
                              JsonSerializer.Serialize(manifest, _jsonOpts));

            // Zip
            if (File.Exists(destinationPath))
                File.Delete(destinationPath);

            // The destination is deleted first because creating the archive over an existing file
            // throws. includeBaseDirectory: false puts manifest.json, vault/ and inventory.json at
            // the archive root.
            ZipFile.CreateFromDirectory(tempDir, destinationPath, CompressionLevel.Optimal, includeBaseDirectory: false);
        }
        finally
        {
            // Cleanup errors are swallowed so they cannot hide the export's own result or
            // exception.
            try { Directory.Delete(tempDir, recursive: true); } catch { }
        }
    }

    /// <summary>
    /// Imports a zip backup.
    /// Returns (entriesAdded, entriesSkipped).
    /// </summary>
    public static (int entriesAdded, int entriesSkipped) ImportBackup(
        string backupPath, string backupPassword, bool mergeMode)
    {
        var tempDir = Path.Combine(Path.GetTempPath(), $"prismrestore-{Guid.NewGuid()}");
        try
        {
            Directory.CreateDirectory(tempDir);

            // overwriteFiles lets a later archive entry with the same path replace an earlier one
            // inside the fresh temp folder.
            ZipFile.ExtractToDirectory(backupPath, tempDir, overwriteFiles: true);

            // Validate manifest
            var manifestPath = Path.Combine(tempDir, "manifest.json");
            if (!File.Exists(manifestPath)) throw new InvalidDataException("Invalid or corrupted backup: manifest.json missing.");
            var manifestText = File.ReadAllText(manifestPath);
            using var doc    = JsonDocument.Parse(manifestText);
            // A missing "version" property throws here, before any vault data is touched.
            if (!doc.RootElement.TryGetProperty("version", out var ver) || ver.GetInt32() < 1)
                throw new InvalidDataException("Invalid or corrupted backup: unrecognised manifest version.");

            var backupVaultDir  = Path.Combine(tempDir, "vault");
            var backupInvPath   = Path.Combine(tempDir, "inventory.json");

            // Both root files are needed to verify the backup password in either import path.
            if (!File.Exists(Path.Combine(backupVaultDir, "app.salt")) ||
                !File.Exists(Path.Combine(backupVaultDir, "app.verifier.enc")))
                throw new InvalidDataException("Invalid or corrupted backup: vault/app.salt or vault/app.verifier.enc missing.");

            // Merging happens only when a vault already exists and mergeMode is set; otherwise the
            // backup replaces everything, even if merge was requested.
            return VaultService.Instance.IsVaultInitialized && mergeMode
                ? ImportMerge(backupVaultDir, backupInvPath, backupPassword)
                : ImportReplace(backupVaultDir, backupInvPath, backupPassword);
        }
        finally
        {
            try { Directory.Delete(tempDir, recursive: true); } catch { }
        }
    }

    private static (int, int) ImportReplace(string backupVaultDir, string backupInventoryPath, string password)
    {
        var vault = VaultService.Instance;
        var backupSalt = File.ReadAllBytes(Path.Combine(backupVaultDir, "app.salt"));
        var backupVerifier = File.ReadAllBytes(Path.Combine(backupVaultDir, "app.verifier.enc"));
        // Verify password — throws on wrong password
        var backupMasterKey = vault.MasterKeyFromBackup(password, backupSalt, backupVerifier);
        // The key is used only to prove the password, so it is wiped at once.
        System.Security.Cryptography.CryptographicOperations.ZeroMemory(backupMasterKey);

        // The password check and inventory parsing both run before the current vault is deleted,
        // so a wrong password or bad inventory leaves existing data intact.
        var entries = LoadInventoryEntries(backupInventoryPath);

        var vaultRoot = vault.VaultDir;
        if (Directory.Exists(vaultRoot)) Directory.Delete(vaultRoot, recursive: true);
        CopyDirectory(backupVaultDir, vaultRoot);

        // The inventory is cleared and rewritten wholesale, so the count returned is the backup's
        // full entry count with zero skipped.
        InventoryStore.DeleteAll();
        InventoryStore.Save(entries);

        // Unlocks with the backup password, since the copied salt and verifier now belong to the
        // backup.
        vault.TryUnlock(password);
        return (entries.Count, 0);
    }

    private static (int, int) ImportMerge(string backupVaultDir, string backupInventoryPath, string password)
    {
        var vault = VaultService.Instance;
        if (!vault.IsUnlocked)
            throw new InvalidOperationException("Vault is locked. Unlock the vault before merging a backup.");

        var backupSalt = File.ReadAllBytes(Path.Combine(backupVaultDir, "app.salt"));
        var backupVerifier = File.ReadAllBytes(Path.Combine(backupVaultDir, "app.verifier.enc"));
        // This key decrypts each backup entry key in the loop, and the finally block wipes it on
        // every exit.
        var backupMasterKey = vault.MasterKeyFromBackup(password, backupSalt, backupVerifier);
        try
        {
            // Build dedup set from existing entries
            var existing = new HashSet<string>(
                InventoryStore.Load()
                    .Where(e => !string.IsNullOrEmpty(e.DeduplicationKey))
                    .Select(e => e.DeduplicationKey!));

            // A bad inventory.json throws here as InvalidDataException, before any entry is
            // written.
            var incoming = LoadInventoryEntries(backupInventoryPath);
            int added = 0, skipped = 0;

            foreach (var entry in incoming)
            {
                // Entries with an empty or null deduplication key are never treated as duplicates.
                if (!string.IsNullOrEmpty(entry.DeduplicationKey) && existing.Contains(entry.DeduplicationKey!))
                {
                    skipped++;
                    continue;
                }

                // Re-encrypt the file vault key with the current master key. The entry's files sit
                // under its VaultEntryId, which a pending CSR's key gets apart from the entry's Id.
                var vaultId = entry.VaultEntryId ?? entry.Id;
                var backupEntryDir = Path.Combine(backupVaultDir, vaultId.ToString());
                var backupKeyEncPath = Path.Combine(backupEntryDir, "vault_key.enc");

                // An entry without its folder or key file is still added to the inventory, with no
                // files copied.
                if (Directory.Exists(backupEntryDir) && File.Exists(backupKeyEncPath))
                {
                    try
                    {
                        var backupKeyEnc   = File.ReadAllBytes(backupKeyEncPath);
                        // Decrypts the backup key with the backup master key and returns it
                        // encrypted under the current one.
                        var currentKeyEnc  = vault.RekeyAndCacheEntry(vaultId, backupKeyEnc, backupMasterKey);

                        // Write re-encrypted key + data files into current vault
                        var dstDir = Path.Combine(vault.VaultDir, vaultId.ToString());
                        Directory.CreateDirectory(dstDir);
                        File.WriteAllBytes(Path.Combine(dstDir, "vault_key.enc"), currentKeyEnc);

                        foreach (var file in Directory.GetFiles(backupEntryDir))
                        {
                            // The key file was already written in its re-encrypted form above, so
                            // the backup copy must not overwrite it.
                            if (Path.GetFileName(file) == "vault_key.enc") continue;
                            var dstFile = Path.Combine(dstDir, Path.GetFileName(file));
                            File.Copy(file, dstFile, overwrite: true);
                        }
                    }
                    catch
                    {
                        // A failed rekey or copy counts the entry as skipped and keeps it out of
                        // the inventory.
                        skipped++;
                        continue;
                    }
                }

                InventoryStore.AddEntry(entry);
                // Recording the key makes a second copy of the same entry later in this backup
                // count as skipped.
                existing.Add(entry.DeduplicationKey ?? "");
                added++;
            }

            return (added, skipped);
        }
        finally
        {
            System.Security.Cryptography.CryptographicOperations.ZeroMemory(backupMasterKey);
        }
    }

    // ── Helpers ────────────────────────────────────────────────────────────

    private static List<InventoryEntry> LoadInventoryEntries(string path)
    {
        // No inventory file means no entries, rather than an error.
        if (!File.Exists(path)) return new();
        try
        {
            var json = File.ReadAllText(path);
            return JsonSerializer.Deserialize<List<InventoryEntry>>(json, _jsonOpts) ?? new();
        }
        catch (Exception ex)
        {
            // Parse and read errors are wrapped so every corrupt-backup case surfaces as
            // InvalidDataException.
            throw new InvalidDataException("Invalid or corrupted backup: inventory.json could not be read.", ex);
        }
    }

    /// <summary>
    /// Recursively mirrors the tree into the destination, creating folders as needed and
    /// overwriting files with the same name.
    /// </summary>
    private static void CopyDirectory(string source, string destination)
    {
        Directory.CreateDirectory(destination);
        foreach (var file in Directory.GetFiles(source))
            File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), overwrite: true);
        foreach (var dir in Directory.GetDirectories(source))
            CopyDirectory(dir, Path.Combine(destination, Path.GetFileName(dir)));
    }
}
