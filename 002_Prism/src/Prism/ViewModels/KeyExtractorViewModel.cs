/*
 * Extracts the private key from a PFX file into a PEM file in a chosen directory and reports
 * progress through bound properties. ExtractKeyAsync validates the path, reads the bytes, parses
 * them off the UI thread, writes the key, records its path on App.ViewModel and archives it if
 * archiving is enabled. IsExtracting gates the command through CanExtract, and its change hook
 * re-queries that gate.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PRISM.Services;

namespace PRISM.ViewModels;

public sealed partial class KeyExtractorViewModel : ObservableObject
{
    [ObservableProperty] private string _pfxFilePath;
    [ObservableProperty] private string _pfxPassword = string.Empty;
    [ObservableProperty] private bool _isExtracting;
    [ObservableProperty] private string _statusMessage = string.Empty;
    [ObservableProperty] private bool _isSuccess;
    [ObservableProperty] private string _outputPath;

    [RelayCommand(CanExecute = nameof(CanExtract))]
    private async Task ExtractKeyAsync(string saveDir)
    {
        // The check runs before IsExtracting is set, so a bad path leaves the command enabled.
        if (string.IsNullOrWhiteSpace(PfxFilePath) || !File.Exists(PfxFilePath))
        {
            StatusMessage = "Please select a valid PFX file.";
            IsSuccess = false;
            return;
        }

        IsExtracting = true;
        IsSuccess = false;
        StatusMessage = "Extracting private key...";

        try
        {
            var pfxBytes = await File.ReadAllBytesAsync(PfxFilePath);
            // Task.Run keeps PFX parsing and key export off the UI thread.
            var keyPem = await Task.Run(() => CertificateService.ExtractKeyFromPfx(pfxBytes, PfxPassword));

            Directory.CreateDirectory(saveDir);
            // The file name is fixed, so a second extraction into the same directory overwrites
            // the first.
            var outPath = Path.Combine(saveDir, "extracted_private_key.pem");
            await File.WriteAllTextAsync(outPath, keyPem);

            App.ViewModel.LastGeneratedKeyPath = outPath;
            if (App.ViewModel.ArchiveEnabled)
            {
                // The archive profile is the PFX name without its extension, e.g. "site.pfx" gives
                // "site".
                var profile = Path.GetFileNameWithoutExtension(PfxFilePath ?? "extract");
                ArchiveService.Archive(saveDir, profile, new[] { outPath }, App.ViewModel.ArchiveDirectory);
            }

            OutputPath = outPath;
            StatusMessage = $"Private key extracted and saved to:\n{outPath}";
            IsSuccess = true;
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error extracting key: {ex.Message}";
            IsSuccess = false;
        }
        finally
        {
            // Runs on success and failure alike, so the command is re-enabled even after an error.
            IsExtracting = false;
        }
    }

    private bool CanExtract() => !IsExtracting;

    partial void OnIsExtractingChanged(bool value)
    {
        ExtractKeyCommand.NotifyCanExecuteChanged();
    }
}
