/*
 * Backs a form that builds a PFX from a certificate chain file and a private key file.
 * CreatePfxAsync first checks the inputs and the working directory, then runs
 * CertificateService.CreatePfx on a background thread and writes the bytes to a fixed file in the
 * save directory. It records the result in the inventory, either by completing the newest matching
 * CSR entry or by adding a new one, and archives the file when archiving is enabled. StatusMessage
 * and IsSuccess report each outcome, and IsCreating disables the command while a run is in
 * progress.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PRISM.Services;

namespace PRISM.ViewModels;

public sealed partial class PFXGeneratorViewModel : ObservableObject
{
    [ObservableProperty] private string? _chainFilePath;
    [ObservableProperty] private string? _keyFilePath;
    [ObservableProperty] private string _keyPassword = string.Empty;
    [ObservableProperty] private string _pfxPassword = string.Empty;
    [ObservableProperty] private bool    _isCreating;
    [ObservableProperty] private string  _statusMessage = string.Empty;
    [ObservableProperty] private bool    _isSuccess;
    [ObservableProperty] private string? _outputPath;
    [ObservableProperty] private bool    _useLegacyEncryption = true;
    [RelayCommand(CanExecute = nameof(CanCreate))]
    private async Task CreatePfxAsync()
    {
        if (string.IsNullOrWhiteSpace(ChainFilePath) || !File.Exists(ChainFilePath))
        {
            StatusMessage = "Please select a valid certificate chain file.";
            IsSuccess = false;
            return;
        }
        if (string.IsNullOrWhiteSpace(KeyFilePath) || !File.Exists(KeyFilePath))
        {
            StatusMessage = "Please select a valid private key file.";
            IsSuccess = false;
            return;
        }
        // The key password may be empty, but the PFX itself must get a password.
        if (string.IsNullOrWhiteSpace(PfxPassword))
        {
            StatusMessage = "A PFX password is required.";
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
        IsCreating = true;
        IsSuccess  = false;
        StatusMessage = "Creating PFX...";
        try
        {
            var bytes = await Task.Run(() => CertificateService.CreatePfx(
                ChainFilePath!,
                KeyFilePath!,
                string.IsNullOrEmpty(KeyPassword) ? null : KeyPassword,
                PfxPassword,
                UseLegacyEncryption));
            Directory.CreateDirectory(saveDir);
            // The file name is fixed, so each run overwrites the previous PFX in the same
            // directory.
            var outFile = Path.Combine(saveDir, "FullChain-PFX.pfx");
            await File.WriteAllBytesAsync(outFile, bytes);
            App.ViewModel.LastGeneratedPfxPath = outFile;
            // Find the most recent inventory entry that has a CSR but no PFX path yet
            var csrCn = App.ViewModel.LastGeneratedCsrCommonName;
            var entries = InventoryStore.Load();
            // Only entries with the last CSR's common name and no PFX yet qualify. MaxBy picks the
            // newest by DateAdded and gives null when none match, which sends control to the else
            // branch.
            var existing = csrCn != null
                ? entries.Where(e => e.CommonName == csrCn && e.PfxFilePath == null).MaxBy(e => e.DateAdded)
                : null;
            if (existing != null)
            {
                // The ??= operator keeps a signed certificate path that is already recorded and
                // fills in the chain file only when it is missing.
                existing.SignedCertFilePath ??= ChainFilePath;
                existing.PfxFilePath = outFile;
                if (App.ViewModel.ArchiveEnabled)
                {
                    // The archive folder is named after the CSR common name, or after the chain
                    // file's name without its extension when there is none.
                    var arcDomain = string.IsNullOrWhiteSpace(csrCn)
                        ? Path.GetFileNameWithoutExtension(ChainFilePath ?? "pfx")
                        : csrCn;
                    ArchiveService.Archive(saveDir, arcDomain, new[] { outFile }, App.ViewModel.ArchiveDirectory);
                }
                InventoryStore.UpdateEntry(existing);
            }
            else
            {
                if (App.ViewModel.ArchiveEnabled)
                {
                    var arcDomain = string.IsNullOrWhiteSpace(csrCn)
                        ? Path.GetFileNameWithoutExtension(ChainFilePath ?? "pfx")
                        : csrCn;
                    ArchiveService.Archive(saveDir, arcDomain, new[] { outFile }, App.ViewModel.ArchiveDirectory);
                }
                // Without a matching CSR entry, the new PFX becomes a fresh inventory entry.
                InventoryStore.AddFromFile(outFile);
            }
            OutputPath  = outFile;
            StatusMessage = $"PFX saved to:\n{outFile}";
            IsSuccess   = true;
        }
        catch (Exception ex)
        {
            // Failures while creating, writing, archiving or updating the inventory all end here,
            // so the PFX file may already exist on disk even though the error state is shown.
            StatusMessage = $"Error creating PFX: {ex.Message}";
            IsSuccess = false;
        }
        finally
        {
            // Resetting this in finally makes the command usable again after an error as well.
            IsCreating = false;
        }
    }
    private bool CanCreate() => !IsCreating;
    /// <summary>
    /// CanCreate is re-evaluated each time IsCreating changes, so the command is disabled during a
    /// run and enabled again afterwards.
    /// </summary>
    partial void OnIsCreatingChanged(bool value) => CreatePfxCommand.NotifyCanExecuteChanged();
}
