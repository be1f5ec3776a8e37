/*
 * Keeps binary slots for each entry in an on-disk vault, sealing each with AES-GCM under a random
 * per-entry key, which is itself sealed under a master key derived from a password with PBKDF2.
 * InitializeVault or TryUnlock must run first: they derive the master key, check it against the
 * sealed verifier and fill the in-memory key cache that StoreFile and GetFile read. The master key
 * and the cached entry keys live only in fields guarded by _lock, and Lock, the auto-lock timer
 * and DeleteAllVaultData zero them in place. ChangePassword re-seals the cached entry keys and the
 * verifier under a new salt, while the backup helpers move sealed entry keys from one master key
 * to another. Files written here go through WriteAtomic and a best-effort ACL for the current
 * user.
 */
using System.Security.Cryptography;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PRISM.Services;

/// <summary>
/// Encrypted local-file vault backed by AES-256-GCM.
///
/// Vault directory: %LOCALAPPDATA%\PRISM\vault\
///   app.salt                          32-byte PBKDF2 salt  (not encrypted)
///   app.verifier.enc                  encrypt("PRISM_VAULT_V1") with master key
///   {entryId}/vault_key.enc           per-entry AES key, encrypted with master key
///   {entryId}/{slot}.enc              slot data, encrypted with per-entry key
///
/// Encryption format (all encrypted files):
///   [12 bytes nonce] [N bytes ciphertext] [16 bytes AES-GCM tag]
/// </summary>
public sealed class VaultService
{
    /// <summary>
    /// Single shared instance; the private constructor keeps it the only one, so all callers share
    /// one key cache and one timer.
    /// </summary>
    public static VaultService Instance { get; } = new();

    private readonly string _vaultDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "PRISM", "vault");

    /// <summary>
    /// Guards _masterKey and _entryKeys, which the timer thread can also change through Lock.
    /// </summary>
    private readonly object _lock = new();

    // Master key — set on unlock, zeroed on re-lock
    private byte[]? _masterKey;

    // Per-entry AES keys cached after first load
    private readonly Dictionary<Guid, byte[]> _entryKeys = new();

    // Auto-lock
    private int                  _lockTimeoutMinutes = 15;
    /// <summary>
    /// One-shot timer created on the first reschedule; its callback runs Lock on a thread-pool
    /// thread, so keys can be wiped while another method is running.
    /// </summary>
    private System.Threading.Timer? _lockTimer;

    // PBKDF2 with SHA-256, 600,000 iterations
    private const string VerifierConstant = "PRISM_VAULT_V1";
    private const int   Iterations        = 600_000;
    private const int   KeyLength         = 32;
    private const int   SaltLength        = 32;
    /// <summary>
    /// Each sealed file is 28 bytes longer than its plaintext: a 32-byte entry key seals to 60
    /// bytes and the 14-byte verifier text to 42.
    /// </summary>
    private const int   NonceLength       = 12;
    private const int   TagLength         = 16;

    private VaultService() { }

    /// <summary>
    /// Checks only that both files exist, not that they decrypt; true after InitializeVault and
    /// false after DeleteAllVaultData.
    /// </summary>
    public bool IsVaultInitialized =>
        File.Exists(Path.Combine(_vaultDir, "app.salt"))
        && File.Exists(Path.Combine(_vaultDir, "app.verifier.enc"));

    public bool IsUnlocked
    {
        get { lock (_lock) { return _masterKey is not null; } }
    }

    // ── Initialise ─────────────────────────────────────────────────────────

    public void InitializeVault(string password)
    {
        // An existing salt and verifier are overwritten below, so a previous password stops
        // working; entry folders already on disk are left as they are.
        Directory.CreateDirectory(_vaultDir);
        TrySetDirectoryPermissions(_vaultDir);

        var salt      = RandomNumberGenerator.GetBytes(SaltLength);
        var masterKey = DeriveKey(password, salt);
        try
        {
            // The verifier lets TryUnlock tell a wrong password from a right one: only the correct
            // key passes the GCM tag check and yields the constant text.
            var verifier  = Encrypt(Encoding.UTF8.GetBytes(VerifierConstant), masterKey);

            var saltPath = Path.Combine(_vaultDir, "app.salt");
            var verifierPath = Path.Combine(_vaultDir, "app.verifier.enc");

            WriteAtomic(saltPath, salt);
            WriteAtomic(verifierPath, verifier);
            TrySetFilePermissions(saltPath);
            TrySetFilePermissions(verifierPath);

            // The new key replaces any previous one and the cache is emptied, so the vault is
            // unlocked straight after initialisation with no entry keys loaded.
            lock (_lock)
            {
                if (_masterKey is not null)
                    CryptographicOperations.ZeroMemory(_masterKey);
                _masterKey = masterKey;
                foreach (var k in _entryKeys.Values) CryptographicOperations.ZeroMemory(k);
                _entryKeys.Clear();
            }
            ResetAutoLockTimer();
        }
        catch
        {
            // On any failure, including a write error, the derived key is wiped before the
            // exception is rethrown.
            CryptographicOperations.ZeroMemory(masterKey);
            throw;
        }
    }

    // ── Unlock ─────────────────────────────────────────────────────────────

    public bool TryUnlock(string password)
    {
        // Any unexpected exception, such as an I/O error, ends in the outer catch and returns
        // false instead of throwing.
        try
        {
            var saltPath     = Path.Combine(_vaultDir, "app.salt");
            var verifierPath = Path.Combine(_vaultDir, "app.verifier.enc");
            if (!File.Exists(saltPath) || !File.Exists(verifierPath)) return false;

            var salt      = File.ReadAllBytes(saltPath);
            var masterKey = DeriveKey(password, salt);

            // Verify password — wrong password throws AuthenticationTagMismatchException
            try
            {
                var verifierData = File.ReadAllBytes(verifierPath);
                if (Encoding.UTF8.GetString(Decrypt(verifierData, masterKey)) != VerifierConstant)
                {
                    CryptographicOperations.ZeroMemory(masterKey);
                    return false;
                }
            }
            catch (CryptographicException)
            {
                CryptographicOperations.ZeroMemory(masterKey);
                return false;
            }

            // Decrypt and cache per-entry keys
            var entryKeys = new Dictionary<Guid, byte[]>();
            // Entry keys are gathered in a local dictionary first, so a failure here leaves the
            // current state untouched; only folders named as a GUID and holding vault_key.enc are
            // loaded.
            foreach (var entryDir in Directory.GetDirectories(_vaultDir))
            {
                if (!Guid.TryParse(Path.GetFileName(entryDir), out var id)) continue;
                var keyPath = Path.Combine(entryDir, "vault_key.enc");
                if (!File.Exists(keyPath)) continue;
                try
                {
                    var encKey = File.ReadAllBytes(keyPath);
                    entryKeys[id] = Decrypt(encKey, masterKey);
                }
                catch { /* skip corrupt entries */ }
            }

            // Old keys are zeroed and replaced inside one lock, so no reader sees a mix of old and
            // new keys.
            lock (_lock)
            {
                if (_masterKey is not null) CryptographicOperations.ZeroMemory(_masterKey);
                foreach (var k in _entryKeys.Values) CryptographicOperations.ZeroMemory(k);
                _entryKeys.Clear();
                _masterKey = masterKey;
                foreach (var kv in entryKeys) _entryKeys[kv.Key] = kv.Value;
            }

            ResetAutoLockTimer();
            return true;
        }
        catch { return false; }
    }

    // ── Change password ────────────────────────────────────────────────────

    public void ChangePassword(string oldPassword, string newPassword)
    {
        // A locked vault holds no entry keys to re-seal, so it is unlocked with the old password
        // first; a wrong one fails the verifier check below.
        if (!IsUnlocked) TryUnlock(oldPassword);
        var saltPath = Path.Combine(_vaultDir, "app.salt");
        var salt     = File.ReadAllBytes(saltPath);
        var oldKey   = DeriveKey(oldPassword, salt);

        try
        {
            // Verify current password
            var verifierData = File.ReadAllBytes(Path.Combine(_vaultDir, "app.verifier.enc"));
            if (Encoding.UTF8.GetString(Decrypt(verifierData, oldKey)) != VerifierConstant)
                throw new CryptographicException("Incorrect current password.");

            // Generate new salt + key
            var newSalt = RandomNumberGenerator.GetBytes(SaltLength);
            var newKey  = DeriveKey(newPassword, newSalt);

            try
            {
                // Build all re-encrypted data before writing anything
                var writes = new List<(string path, byte[] data)>();

                // Only keys present in the cache are re-sealed; each goes back to its own entry
                // folder.
                lock (_lock)
                {
                    foreach (var (id, decKey) in _entryKeys)
                    {
                        var reEncrypted = Encrypt(decKey, newKey);
                        writes.Add((Path.Combine(_vaultDir, id.ToString(), "vault_key.enc"), reEncrypted));
                    }
                }

                var newVerifier = Encrypt(Encoding.UTF8.GetBytes(VerifierConstant), newKey);
                writes.Add((Path.Combine(_vaultDir, "app.verifier.enc"), newVerifier));

                // Write atomically — salt last
                foreach (var (path, data) in writes)
                {
                    WriteAtomic(path, data);
                    TrySetFilePermissions(path);
                }
                WriteAtomic(saltPath, newSalt);
                TrySetFilePermissions(saltPath);

                // The new master key takes over only after every file is written; the old master
                // key array is zeroed in place.
                lock (_lock)
                {
                    CryptographicOperations.ZeroMemory(_masterKey!);
                    _masterKey = newKey;
                }
            }
            catch
            {
                // If any write fails, the new key is wiped and the old master key stays in memory.
                CryptographicOperations.ZeroMemory(newKey);
                throw;
            }
        }
        finally
        {
            // oldKey is derived separately from the cached master key and is wiped on success and
            // failure alike.
            CryptographicOperations.ZeroMemory(oldKey);
        }
    }

    // ── Lock ───────────────────────────────────────────────────────────────

    public void Lock()
    {
        // Arrays are zeroed in place before being dropped, so any other holder of the same array,
        // such as a caller of CacheEntryKey, also sees zeros.
        lock (_lock)
        {
            if (_masterKey is not null)
            {
                CryptographicOperations.ZeroMemory(_masterKey);
                _masterKey = null;
            }
            foreach (var k in _entryKeys.Values) CryptographicOperations.ZeroMemory(k);
            _entryKeys.Clear();
        }
    }

    // ── Auto-lock timer ────────────────────────────────────────────────────

    public void SetAutoLockTimeout(int minutes)
    {
        // Zero or a negative value disables auto-lock: RescheduleLockTimer then stops the timer
        // and returns.
        _lockTimeoutMinutes = minutes;
        RescheduleLockTimer();
    }

    private void RescheduleLockTimer()
    {
        // Stopping first means that a disabled timeout or a locked vault leaves no pending
        // callback.
        _lockTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        if (_lockTimeoutMinutes <= 0 || !IsUnlocked) return;

        // Minutes to milliseconds: the default 15 gives 900,000 ms, and the timer fires once
        // without repeating.
        var dueMs = _lockTimeoutMinutes * 60_000;
        if (_lockTimer is null)
            _lockTimer = new System.Threading.Timer(_ => Lock(), null, dueMs, Timeout.Infinite);
        else
            _lockTimer.Change(dueMs, Timeout.Infinite);
    }

    /// <summary>
    /// Used after initialise, after unlock and after each successful GetFile, so the countdown
    /// restarts from each use.
    /// </summary>
    public void ResetAutoLockTimer()
    {
        if (_lockTimeoutMinutes > 0 && IsUnlocked)
            RescheduleLockTimer();
    }

    // ── Delete all (Emergency Nuke) ────────────────────────────────────────

    public void DeleteAllVaultData()
    {
        // Lock runs first so keys are wiped before their files are removed; afterwards
        // IsVaultInitialized is false and InitializeVault must run again.
        Lock();
        if (Directory.Exists(_vaultDir))
            Directory.Delete(_vaultDir, recursive: true);
    }

    // ── Store / Load ───────────────────────────────────────────────────────

    public void StoreFile(byte[] data, Guid entryId, string slot)
    {
        byte[] entryKey;
        lock (_lock)
        {
            if (_masterKey is null)
                throw new InvalidOperationException("Vault is locked. Unlock the vault before storing files.");

            // The first store for an entry creates a random 32-byte key, seals it under the master
            // key and writes vault_key.enc before caching it, so the sealed key is on disk before
            // any slot that needs it.
            if (!_entryKeys.TryGetValue(entryId, out entryKey!))
            {
                entryKey = RandomNumberGenerator.GetBytes(KeyLength);
                // Store the encrypted entry key on disk
                var encKey = Encrypt(entryKey, _masterKey);
                var keyDir = Path.Combine(_vaultDir, entryId.ToString());
                Directory.CreateDirectory(keyDir);
                TrySetDirectoryPermissions(keyDir);
                var keyPath = Path.Combine(keyDir, "vault_key.enc");
                WriteAtomic(keyPath, encKey);
                TrySetFilePermissions(keyPath);
                _entryKeys[entryId] = entryKey;
            }
            // A copy, so that a Lock (such as the auto-lock timer) cannot zero the key while the
            // slot is encrypted below.
            entryKey = (byte[])entryKey.Clone();
        }

        // The slot is written outside the lock with a copy of the key taken while the lock was
        // held; the copy is wiped once the slot is encrypted.
        var encrypted = Encrypt(data, entryKey);
        CryptographicOperations.ZeroMemory(entryKey);
        // Each slot is its own file inside the entry folder, named after the slot; storing the
        // same slot again replaces it.
        var filePath  = Path.Combine(_vaultDir, entryId.ToString(), $"{slot}.enc");
        WriteAtomic(filePath, encrypted);
        TrySetFilePermissions(filePath);
    }

    /// <summary>
    /// Throws if locked, if the entry has no cached key or if the slot file is missing; a changed
    /// or wrongly keyed file throws from Decrypt, and the timer is then not reset.
    /// </summary>
    public byte[] GetFile(Guid entryId, string slot)
    {
        byte[] entryKey;
        lock (_lock)
        {
            if (_masterKey is null)
                throw new InvalidOperationException("Vault is locked. Unlock the vault to access files.");
            if (!_entryKeys.TryGetValue(entryId, out entryKey!))
                throw new InvalidOperationException($"No vault key found for entry {entryId}. Re-unlock the vault.");
        }

        var filePath = Path.Combine(_vaultDir, entryId.ToString(), $"{slot}.enc");
        if (!File.Exists(filePath))
            throw new FileNotFoundException($"Vault slot '{slot}' not found for this entry.", filePath);

        var data = File.ReadAllBytes(filePath);
        var result = Decrypt(data, entryKey);
        ResetAutoLockTimer(); // active use extends the timer
        return result;
    }

    /// <summary>
    /// True once StoreFile has created the entry folder, even before any slot is written and even
    /// while the vault is locked.
    /// </summary>
    public bool HasVaultData(Guid entryId)
        => Directory.Exists(Path.Combine(_vaultDir, entryId.ToString()));

    public void DeleteVault(Guid entryId)
    {
        // Files are removed first, then the cached key is zeroed and dropped; an entry that was
        // never cached is only deleted from disk.
        var dir = Path.Combine(_vaultDir, entryId.ToString());
        if (Directory.Exists(dir))
            Directory.Delete(dir, recursive: true);

        lock (_lock)
        {
            if (_entryKeys.TryGetValue(entryId, out var entryKey))
            {
                CryptographicOperations.ZeroMemory(entryKey);
                _entryKeys.Remove(entryId);
            }
        }
    }

    public string VaultDir => _vaultDir;

    /// <summary>
    /// Derives the master key from a saved salt + password without writing anything.
    /// Used to decrypt backup data for migration/restore.
    /// </summary>
    public byte[] MasterKeyFromBackup(string password, byte[] salt, byte[] verifierEncData)
    {
        // Takes no lock and touches no field; the caller owns the returned key array and this
        // class never wipes it.
        var masterKey = DeriveKey(password, salt);
        try
        {
            // A wrong password usually fails inside Decrypt with a tag mismatch rather than at the
            // comparison; either way the key is zeroed and a CryptographicException reaches the
            // caller.
            if (Encoding.UTF8.GetString(Decrypt(verifierEncData, masterKey)) != VerifierConstant)
            {
                CryptographicOperations.ZeroMemory(masterKey);
                throw new CryptographicException("Incorrect backup password.");
            }
        }
        catch { CryptographicOperations.ZeroMemory(masterKey); throw; }
        return masterKey;
    }

    /// <summary>
    /// Re-encrypts a backed-up vault_key.enc blob from sourceMasterKey to
    /// targetMasterKey.
    /// Used during backup restore to migrate between devices.
    /// </summary>
    public byte[] RekeyVaultEntry(byte[] vaultKeyEncData, byte[] sourceMasterKey, byte[] targetMasterKey)
    {
        // Decrypt the per-entry AES key using the source device's master key
        var entryKey = Decrypt(vaultKeyEncData, sourceMasterKey);
        // Reads no fields, and the plaintext entry key is wiped whether or not Encrypt succeeds.
        try
        {
            // Re-encrypt using the destination device's master key
            return Encrypt(entryKey, targetMasterKey);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(entryKey);
        }
    }

    /// <summary>Caches a pre-decrypted entry key into the vault's in-memory cache.</summary>
    public void CacheEntryKey(Guid entryId, byte[] decryptedKey)
    {
        // The array is stored by reference, not copied, so Lock or DeleteVault later zeroes the
        // caller's array too; a key being replaced is zeroed first.
        lock (_lock)
        {
            if (_entryKeys.TryGetValue(entryId, out var prev))
                CryptographicOperations.ZeroMemory(prev);
            _entryKeys[entryId] = decryptedKey;
        }
    }

    /// <summary>
    /// Re-keys vaultKeyEncData from source master key to current vault master key,
    /// then caches the raw key for immediate use. One lock acquisition instead of two.
    /// </summary>
    public byte[] RekeyAndCacheEntry(Guid entryId, byte[] vaultKeyEncData, byte[] sourceMasterKey)
    {
        // Decrypting and re-sealing under the lock keeps the master key from being wiped mid-call;
        // if Decrypt throws, the cache is unchanged, and the sealed result is returned for the
        // caller to write.
        lock (_lock)
        {
            if (_masterKey is null)
                throw new InvalidOperationException("Vault is locked.");
            var rawKey  = Decrypt(vaultKeyEncData, sourceMasterKey);
            var rekeyed = Encrypt(rawKey, _masterKey);
            if (_entryKeys.TryGetValue(entryId, out var prev))
                CryptographicOperations.ZeroMemory(prev);
            _entryKeys[entryId] = rawKey;
            return rekeyed;
        }
    }

    // ── Private helpers ────────────────────────────────────────────────────

    private static byte[] DeriveKey(string password, byte[] salt)
    {
        // The password is UTF-8 encoded; the same password and salt always give the same 32-byte
        // key, which is what lets TryUnlock reproduce it.
        using var pbkdf2 = new Rfc2898DeriveBytes(
            Encoding.UTF8.GetBytes(password), salt,
            Iterations, HashAlgorithmName.SHA256);
        return pbkdf2.GetBytes(KeyLength);
    }

    // Layout: [nonce 12][ciphertext N][tag 16]
    private static byte[] Encrypt(byte[] plaintext, byte[] key)
    {
        // A fresh random nonce on each call makes two seals of the same data differ; the nonce is
        // stored at the front of the output so Decrypt can read it back.
        var nonce      = RandomNumberGenerator.GetBytes(NonceLength);
        var ciphertext = new byte[plaintext.Length];
        var tag        = new byte[TagLength];

        using var aesGcm = new AesGcm(key, TagLength);
        aesGcm.Encrypt(nonce, plaintext, ciphertext, tag);

        var result = new byte[NonceLength + ciphertext.Length + TagLength];
        nonce.CopyTo(result, 0);
        ciphertext.CopyTo(result, NonceLength);
        tag.CopyTo(result, NonceLength + ciphertext.Length);
        return result;
    }

    private static byte[] Decrypt(byte[] sealedBox, byte[] key)
    {
        // Anything under 28 bytes cannot hold a nonce and a tag; exactly 28 bytes decrypts to an
        // empty array.
        if (sealedBox.Length < NonceLength + TagLength)
            throw new CryptographicException("Sealed box is too short to contain nonce + tag.");

        var nonce      = sealedBox[..NonceLength];
        var tag        = sealedBox[^TagLength..];
        var ciphertext = sealedBox[NonceLength..^TagLength];
        var plaintext  = new byte[ciphertext.Length];

        using var aesGcm = new AesGcm(key, TagLength);
        // Throws AuthenticationTagMismatchException if the key is wrong or any byte was changed,
        // and no plaintext is returned.
        aesGcm.Decrypt(nonce, ciphertext, tag, plaintext);
        return plaintext;
    }

    private static void WriteAtomic(string targetPath, byte[] data)
    {
        // The data goes to a sibling .tmp file that is then moved over the target, so the target
        // holds the whole old or the whole new content; a leftover .tmp is overwritten on the next
        // write.
        var tempPath = targetPath + ".tmp";
        File.WriteAllBytes(tempPath, data);
        File.Move(tempPath, targetPath, overwrite: true);
    }

    /// <summary>
    /// Removes inherited rules and grants full control to the current Windows account; any failure,
    /// such as on a platform without Windows ACLs, is ignored and the file keeps its default
    /// permissions.
    /// </summary>
    private static void TrySetFilePermissions(string path)
    {
        try
        {
            var info = new FileInfo(path);
            var acl = info.GetAccessControl();
            acl.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);
            var user = WindowsIdentity.GetCurrent().Name;
            acl.AddAccessRule(new FileSystemAccessRule(
                user,
                FileSystemRights.FullControl,
                AccessControlType.Allow));
            info.SetAccessControl(acl);
        }
        catch { }
    }

    /// <summary>
    /// Same as the file variant, but the rule also passes to subfolders and files created inside
    /// later.
    /// </summary>
    private static void TrySetDirectoryPermissions(string dirPath)
    {
        try
        {
            var info = new DirectoryInfo(dirPath);
            var acl = info.GetAccessControl();
            acl.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);
            var user = WindowsIdentity.GetCurrent().Name;
            acl.AddAccessRule(new FileSystemAccessRule(
                user,
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            info.SetAccessControl(acl);
        }
        catch { }
    }
}
