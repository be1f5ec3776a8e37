/*
 * Collects the subject fields, SANs and key options for a certificate signing request, then
 * generates the CSR and private key off the UI thread and writes them as PEM files into the Home
 * page's working directory. Each successful run records its paths on the shared App.ViewModel and
 * in the Last* properties. TrackInInventory reads those properties, so it has no effect until a
 * generation has succeeded.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PRISM.Models;
using PRISM.Services;

namespace PRISM.ViewModels
{
    public sealed partial class CSRGeneratorViewModel : ObservableObject
    {
        [ObservableProperty] private string _commonName     = string.Empty;
        [ObservableProperty] private string _organization   = string.Empty;
        [ObservableProperty] private string _orgUnit        = string.Empty;
        [ObservableProperty] private string _country        = string.Empty;
        [ObservableProperty] private string _state          = string.Empty;
        [ObservableProperty] private string _locality       = string.Empty;
        [ObservableProperty] private string _email          = string.Empty;
        /// <summary>
        /// Holds one SAN per line; the split trims each entry and drops blank lines, so
        /// "a.com\r\n\r\nb.com" yields ["a.com", "b.com"], because trimming also removes the '\r'
        /// left by CRLF input.
        /// </summary>
        [ObservableProperty] private string _sANsText       = string.Empty;
        [ObservableProperty] private string _keyType        = "RSA";
        [ObservableProperty] private int    _keySize        = 2048;
        [ObservableProperty] private string _eccCurve       = "P-256";
        [ObservableProperty] private string _passphrase     = string.Empty;
        [ObservableProperty] private bool   _vaultAvailable;
        /// <summary>
        /// Each change re-evaluates CanGenerate, so the generate command is disabled while a run is
        /// in progress and re-enabled when it ends.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(GenerateCommand))]
        private bool   _isGenerating;
        [ObservableProperty] private string? _statusMessage;
        [ObservableProperty] private bool   _isSuccess;

        public string LastCsrText   { get; private set; } = string.Empty;
        public string LastCn        { get; private set; }
        public string LastCsrPath   { get; private set; }
        public string LastKeyPath   { get; private set; }
        public Guid?  LastPendingEntryId { get; private set; }

        public CSRGeneratorViewModel()
        {
            // This is read once, at construction, and is true only when the vault is both
            // initialized and unlocked.
            _vaultAvailable = VaultService.Instance.IsVaultInitialized && VaultService.Instance.IsUnlocked;
        }

        [RelayCommand(CanExecute = nameof(CanGenerate))]
        private async Task GenerateAsync()
        {
            if (string.IsNullOrWhiteSpace(CommonName))
            {
                StatusMessage = "Common Name is required.";
                IsSuccess = false;
                return;
            }

            var saveDir = App.ViewModel.SaveDirectory;
            if (string.IsNullOrEmpty(saveDir))
            {
                StatusMessage = "Please set a working directory on the Home page first.";
                IsSuccess = false;
                return;
            }

            // This is set only after both validation checks pass, so the early returns leave the
            // command enabled; the finally block clears it on every path after this point.
            IsGenerating  = true;
            StatusMessage = null;
            IsSuccess     = false;

            try
            {
                var sans = SANsText
                    .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .ToList();

                // Country is upper-cased (" us " becomes "US"), and an empty passphrase becomes
                // null rather than an empty string.
                var parameters = new CSRParameters
                {
                    CommonName  = CommonName.Trim(),
                    Organization = Organization.Trim(),
                    OrgUnit     = OrgUnit.Trim(),
                    Country     = Country.Trim().ToUpperInvariant(),
                    State       = State.Trim(),
                    Locality    = Locality.Trim(),
                    Email       = Email.Trim(),
                    SANs        = sans,
                    KeyType     = KeyType,
                    KeySize     = KeySize,
                    EccCurve    = EccCurve,
                    Passphrase  = string.IsNullOrEmpty(Passphrase) ? null : Passphrase
                };

                // Key generation runs on the thread pool; any exception it throws surfaces here
                // and lands in the catch below.
                var (csrPem, keyPem) = await Task.Run(() => CertificateService.GenerateCSR(parameters));

                Directory.CreateDirectory(saveDir);

                // The file names are fixed, so each run overwrites the previous key and CSR in the
                // same directory.
                var keyPath = Path.Combine(saveDir, "private_key.pem");
                var csrPath = Path.Combine(saveDir, "csr.pem");

                await File.WriteAllTextAsync(keyPath, keyPem);
                await File.WriteAllTextAsync(csrPath, csrPem);

                File.SetAttributes(keyPath, FileAttributes.Normal);

                App.ViewModel.LastGeneratedKeyPath = keyPath;
                App.ViewModel.LastGeneratedCsrPath = csrPath;

                // Archiving happens only after both files are written, so it receives their final
                // paths.
                if (App.ViewModel.ArchiveEnabled)
                    ArchiveService.Archive(saveDir, string.IsNullOrWhiteSpace(CommonName) ? "csr" : CommonName, [keyPath, csrPath], App.ViewModel.ArchiveDirectory);

                LastCn      = CommonName.Trim();
                LastCsrPath = csrPath;
                LastKeyPath = keyPath;
                LastCsrText = csrPem;
                // On success StatusMessage stays null, since it was cleared before the try; only
                // IsSuccess signals the result.
                IsSuccess   = true;
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error generating CSR: {ex.Message}";
                IsSuccess     = false;
            }
            finally
            {
                IsGenerating = false;
            }
        }

        public void TrackInInventory()
        {
            // LastCn and LastCsrPath are set only by a successful GenerateAsync, so calling this
            // earlier returns without creating an entry.
            if (string.IsNullOrEmpty(LastCn) || string.IsNullOrEmpty(LastCsrPath)) return;
            var entry = InventoryEntry.CreatePending(LastCn, LastCsrPath, LastKeyPath);
            // The new entry's Id is stored before it is added to the store, so the caller can
            // refer to this pending entry later.
            LastPendingEntryId = entry.Id;
            App.ViewModel.LastGeneratedCsrCommonName = LastCn;
            InventoryStore.AddEntry(entry);
        }

        private bool CanGenerate() => !IsGenerating;
    }
}
