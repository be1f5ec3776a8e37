/*
 * Exercises the password-sealed vault: setup, lock and unlock, password changes while unlocked or
 * locked, and the backup service that exports the vault together with the inventory and imports it
 * by replace or merge. VaultService is a single shared instance and both stores live on disk, so
 * the constructor wipes them before each test. Files are stored by entry id and name, and each
 * test proves a stored file can still be read after the operation it checks. The backup tests also
 * confirm a failed import leaves existing data in place.
 */
using System.Security.Cryptography;
using PRISM.Models;
using PRISM.Services;

namespace PRISM.Tests;

public class VaultTests
{
    private static readonly VaultService Vault = VaultService.Instance;

    /// <summary>
    /// xUnit creates an instance per test, so this clears the vault and inventory each time.
    /// Without it, InitializeVault would meet a vault left by an earlier test.
    /// </summary>
    public VaultTests()
    {
        Vault.DeleteAllVaultData();
        InventoryStore.DeleteAll();
    }

    [Fact]
    public void Vault_SetUpUnlockChangePassword_KeepsStoredFiles()
    {
        // StoreFile succeeds straight after InitializeVault, so setup leaves the vault unlocked.
        Vault.InitializeVault("first");
        var id = Guid.NewGuid();
        Vault.StoreFile([1, 2, 3], id, "privateKey");
        Vault.Lock();

        // Reading while locked throws instead of returning data.
        Assert.Throws<InvalidOperationException>(() => Vault.GetFile(id, "privateKey"));
        // A wrong password returns false and leaves the vault locked, so the correct password
        // still works on the next line.
        Assert.False(Vault.TryUnlock("wrong"));
        Assert.True(Vault.TryUnlock("first"));

        // A wrong current password throws a cryptographic exception. ThrowsAny also accepts
        // subclasses of it.
        Assert.ThrowsAny<CryptographicException>(() => Vault.ChangePassword("wrong", "second"));
        Vault.ChangePassword("first", "second");
        Vault.Lock();
        Assert.False(Vault.TryUnlock("first"));
        Assert.True(Vault.TryUnlock("second"));
        Assert.Equal([1, 2, 3], Vault.GetFile(id, "privateKey"));
        // The stored file at VaultDir/{id}/privateKey.enc does not begin with the plain bytes, so
        // content is sealed on disk, not copied.
        Assert.NotEqual([1, 2, 3], File.ReadAllBytes(Path.Combine(Vault.VaultDir, id.ToString(), "privateKey.enc"))[..3]);

        Vault.DeleteAllVaultData();
        // Deleting all vault data both removes the setup and leaves the vault locked.
        Assert.False(Vault.IsVaultInitialized);
        Assert.False(Vault.IsUnlocked);
    }

    [Fact]
    public void ChangePassword_WhileLocked_KeepsStoredKey()
    {
        Vault.InitializeVault("first");
        var id = Guid.NewGuid();
        Vault.StoreFile([4, 5, 6], id, "privateKey");
        Vault.Lock();

        // ChangePassword takes the current password itself, so it works while locked. The key
        // stored before the change still decrypts afterwards.
        Vault.ChangePassword("first", "second");
        Vault.Lock();

        Assert.True(Vault.TryUnlock("second"));
        Assert.Equal([4, 5, 6], Vault.GetFile(id, "privateKey"));
    }

    [Fact]
    public void Backup_ExportThenImportReplaceAndMerge_KeepsKeys()
    {
        var dir = TestSetup.NewDir();
        Vault.InitializeVault("backup-pw");
        // A pending CSR's key is filed under its own VaultEntryId, as PendingCertDialog does.
        var pending = InventoryEntry.CreatePending("k.example", "k.csr", "k.key", Guid.NewGuid());
        // The pending entry's key is filed under its VaultEntryId, while the signed entry's files
        // are filed under its own Id.
        Vault.StoreFile("KEY"u8.ToArray(), pending.VaultEntryId!.Value, "privateKey");
        var signed = new InventoryEntry { CommonName = "s.example", SerialNumber = "0A", Issuer = "CN=I" };
        signed.VaultEntryId = signed.Id;
        Vault.StoreFile("CERT"u8.ToArray(), signed.Id, "signedCert");
        InventoryStore.AddEntry(pending);
        InventoryStore.AddEntry(signed);
        var zip = Path.Combine(dir, "backup.zip");
        VaultBackupService.ExportBackup(zip);

        // Replace: the backup's vault and inventory come back, unlocked with the backup's password.
        Vault.DeleteAllVaultData();
        InventoryStore.DeleteAll();
        // Both entries land in the first slot of the result. The vault ends unlocked with the
        // backup's password and every entry comes back.
        Assert.Equal((2, 0), VaultBackupService.ImportBackup(zip, "backup-pw", mergeMode: false));
        Assert.True(Vault.IsUnlocked);
        Assert.Equal(2, InventoryStore.Load().Count);
        Assert.Equal("KEY"u8.ToArray(), Vault.GetFile(pending.VaultEntryId.Value, "privateKey"));

        // Merge into another vault: keys are re-sealed under its own password.
        Vault.DeleteAllVaultData();
        InventoryStore.DeleteAll();
        Vault.InitializeVault("other-pw");
        // A wrong backup password throws. The next merge still reports (2, 0), so the failed call
        // added nothing.
        Assert.ThrowsAny<CryptographicException>(() => VaultBackupService.ImportBackup(zip, "nope", mergeMode: true));
        Assert.Equal((2, 0), VaultBackupService.ImportBackup(zip, "backup-pw", mergeMode: true));
        // Merging the same backup again moves both entries into the second slot because they
        // already exist.
        Assert.Equal((0, 2), VaultBackupService.ImportBackup(zip, "backup-pw", mergeMode: true));
        Vault.Lock();
        // The merged files open under this vault's own password, "other-pw", which shows they were
        // sealed again and not copied as they were.
        Assert.True(Vault.TryUnlock("other-pw"));
        Assert.Equal("KEY"u8.ToArray(), Vault.GetFile(pending.VaultEntryId.Value, "privateKey"));
        Assert.Equal("CERT"u8.ToArray(), Vault.GetFile(signed.Id, "signedCert"));
    }

    [Fact]
    public void Backup_ReplaceWithUnreadableInventory_FailsAndKeepsTheVault()
    {
        var zip = Path.Combine(TestSetup.NewDir(), "backup.zip");
        Vault.InitializeVault("backup-pw");
        var entry = new InventoryEntry { CommonName = "s.example", SerialNumber = "0A", Issuer = "CN=I" };
        Vault.StoreFile("CERT"u8.ToArray(), entry.Id, "signedCert");
        InventoryStore.AddEntry(entry);
        VaultBackupService.ExportBackup(zip);
        // The inventory entry is deleted and recreated so that the zip holds only the invalid text
        // in its place.
        using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Update))
        {
            archive.GetEntry("inventory.json")!.Delete();
            using var writer = new StreamWriter(archive.CreateEntry("inventory.json").Open());
            writer.Write("not json");
        }

        // A replace import whose inventory cannot be parsed throws and keeps the existing
        // inventory entry and vault file.
        Assert.Throws<InvalidDataException>(() => VaultBackupService.ImportBackup(zip, "backup-pw", mergeMode: false));
        Assert.Single(InventoryStore.Load());
        Assert.Equal("CERT"u8.ToArray(), Vault.GetFile(entry.Id, "signedCert"));
    }
}
