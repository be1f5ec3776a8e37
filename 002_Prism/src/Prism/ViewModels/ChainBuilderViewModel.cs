/*
 * Lists certificate-related files in the shared working directory and builds a full certificate
 * chain into FullChain.cer there. The mode is detected from the selected file: for a private CA,
 * the chain is built locally from the chosen intermediates and root; for a P7B bundle, it is
 * sorted; otherwise it is resolved through the Windows certificate store. The result is written as
 * PEM blocks and, when archiving is enabled, archived and added to the inventory. If the last
 * certificate is not self-issued, RootMissing is set and CompleteChainAsync can append a root
 * afterwards. IsBuilding gates the build command, and Initialize supplies the dispatcher that
 * routes store-lookup progress messages.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PRISM.Services;

namespace PRISM.ViewModels;

/// <summary>
/// Wraps one file path for the working-directory list; FileName is derived from FullPath each time
/// it is read.
/// </summary>
public sealed class FileItem
{
    public FileItem(string fullPath) => FullPath = fullPath;
    public string FullPath { get; }
    public string FileName => System.IO.Path.GetFileName(FullPath);
}

public sealed partial class ChainBuilderViewModel : ObservableObject
{
    /// <summary>
    /// Stays null until Initialize runs, in which case progress messages are assigned to
    /// StatusMessage directly.
    /// </summary>
    private Microsoft.UI.Dispatching.DispatcherQueue? _dispatcher;

    public void Initialize(Microsoft.UI.Dispatching.DispatcherQueue dispatcher)
        => _dispatcher = dispatcher;

    /// <summary>
    /// Starts as three null slots for intermediate CA paths; blank or missing entries are skipped
    /// when a private chain is built.
    /// </summary>
    public ObservableCollection<string?> SubCAPaths { get; } = new(new string?[3]);

    [ObservableProperty] private string? _certFilePath;

    /// <summary>
    /// Detection reruns on every path change; an empty or non-existent path falls back to PublicCA.
    /// </summary>
    partial void OnCertFilePathChanged(string? value)
    {
        DetectedMode = !string.IsNullOrEmpty(value) && System.IO.File.Exists(value)
            ? CertificateService.DetectMode(value)
            : ChainInputMode.PublicCA;
    }

    [ObservableProperty] private bool _isBuilding;

    /// <summary>
    /// Re-queries CanBuild so the build command is disabled while a build or completion is running.
    /// </summary>
    partial void OnIsBuildingChanged(bool value) => BuildChainCommand.NotifyCanExecuteChanged();
    [ObservableProperty] private string _statusMessage = string.Empty;
    [ObservableProperty] private bool _isSuccess;
    [ObservableProperty] private bool _rootMissing;
    [ObservableProperty] private string? _outputPath;
    [ObservableProperty] private List<FileItem> _workingDirectoryFiles = [];
    [ObservableProperty] private ChainInputMode _detectedMode = ChainInputMode.PublicCA;
    [ObservableProperty] private string? _rootCAPath;

    /// <summary>
    /// Matches extensions case-insensitively, so "Leaf.CRT" is included, and sorts by file name;
    /// any enumeration error leaves an empty list.
    /// </summary>
    public void LoadWorkingDirectoryFiles()
    {
        var dir = App.ViewModel.SaveDirectory;
        if (string.IsNullOrEmpty(dir) || !System.IO.Directory.Exists(dir))
        {
            WorkingDirectoryFiles = [];
            return;
        }
        var certExts = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            ".cer", ".crt", ".pem", ".der", ".cert", ".key", ".pfx", ".p12", ".p7b"
        };
        try
        {
            WorkingDirectoryFiles = System.IO.Directory.GetFiles(dir)
                .Where(f => certExts.Contains(System.IO.Path.GetExtension(f)))
                .OrderBy(System.IO.Path.GetFileName)
                .Select(f => new FileItem(f))
                .ToList();
        }
        catch { WorkingDirectoryFiles = []; }
    }

    [RelayCommand]
    private void BrowseCert()
    {
        // Handled in code-behind
    }

    /// <summary>
    /// The checks before IsBuilding is set return without touching the flag; the Root CA check
    /// returns inside the try, so finally still clears IsBuilding.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanBuild))]
    private async Task BuildChainAsync()
    {
        if (string.IsNullOrWhiteSpace(CertFilePath) || !System.IO.File.Exists(CertFilePath))
        {
            StatusMessage = "Please select a valid certificate file.";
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

        IsBuilding = true;
        IsSuccess = false;
        RootMissing = false;
        StatusMessage = "Loading certificate...";

        try
        {
            // The working directory may not exist yet, and the output file is always overwritten
            // at the same fixed name.
            System.IO.Directory.CreateDirectory(saveDir);
            var outPath = System.IO.Path.Combine(saveDir, "FullChain.cer");
            List<System.Security.Cryptography.X509Certificates.X509Certificate2> chain;

            // Private CA path: build locally from the selected intermediates + root.
            if (DetectedMode == ChainInputMode.PrivateCA)
            {
                if (string.IsNullOrWhiteSpace(RootCAPath) || !System.IO.File.Exists(RootCAPath))
                {
                    StatusMessage = "Please select a Root CA certificate.";
                    IsSuccess = false;
                    return;
                }
                StatusMessage = "Building private CA chain...";
                // Keeps slot order, dropping null, blank or missing paths, so filling only slots 1
                // and 3 yields two intermediates.
                var subcaPaths = SubCAPaths
                    .Where(p => !string.IsNullOrWhiteSpace(p) && System.IO.File.Exists(p))
                    .Select(p => p!)
                    .ToList();
                // Runs the build off the UI thread, then reloads the written file so the count and
                // root check below use what was actually saved.
                await System.Threading.Tasks.Task.Run(() =>
                    CertificateService.BuildCustomChain(outPath, CertFilePath, subcaPaths, RootCAPath));
                chain = CertificateService.LoadCertificatesFromFile(outPath).ToList();
            }
            else
            {
                var inputCerts = CertificateService.LoadCertificatesFromFile(CertFilePath);
                if (inputCerts.Count == 0)
                    throw new System.InvalidOperationException("No certificates found in the selected file.");

                // P7B: certificates already in the file, just sort and write.
                if (DetectedMode == ChainInputMode.P7BBundle)
                {
                    StatusMessage = "Sorting P7B certificate bundle...";
                    chain = CertificateService.SortChain(inputCerts).ToList();
                    await WriteChainPemAsync(outPath, chain);
                }
                else
                {
                    // Only the first certificate in the file is used as the leaf; any others are
                    // ignored in this mode.
                    var leaf = inputCerts[0];
                    // Messages from the store lookup are queued onto the UI dispatcher when one is
                    // set.
                    var progress = new System.Progress<string>(msg =>
                    {
                        if (_dispatcher != null)
                            _dispatcher.TryEnqueue(() => StatusMessage = msg);
                        else
                            StatusMessage = msg;
                    });

                    var storeChain = await CertificateService.BuildChainFromWindowsStoreAsync(
                        leaf, progress);
                    chain = storeChain.ToList();

                    await WriteChainPemAsync(outPath, chain);
                }
            }

            // The chain counts as rooted only if its last certificate's Subject equals its Issuer,
            // ignoring case; for [leaf, intermediate], hasRoot is false and RootMissing becomes
            // true.
            var root = chain.Count > 0 ? chain[^1] : null;
            var hasRoot = root != null && string.Equals(root.Subject, root.Issuer, System.StringComparison.OrdinalIgnoreCase);
            App.ViewModel.LastGeneratedChainPath = outPath;

            if (App.ViewModel.ArchiveEnabled)
            {
                // The archive name is the first certificate's simple name, falling back to "chain"
                // when the chain is empty or the name is empty.
                var commonName = chain.Count > 0
                    ? chain[0].GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false)
                    : "chain";
                ArchiveService.Archive(saveDir, string.IsNullOrEmpty(commonName) ? "chain" : commonName, [outPath], App.ViewModel.ArchiveDirectory);
                InventoryStore.AddFromFile(outPath);
            }

            OutputPath = outPath;
            RootMissing = !hasRoot;
            StatusMessage = hasRoot
                ? $"Chain built ({chain.Count} cert{(chain.Count == 1 ? "" : "s")}). Saved to:\n{outPath}"
                : $"Chain built ({chain.Count} cert{(chain.Count == 1 ? "" : "s")}) — root CA not found in chain.";
            IsSuccess = true;
        }
        catch (System.Exception ex)
        {
            StatusMessage = $"Error building chain: {ex.Message}";
            IsSuccess = false;
        }
        finally
        {
            IsBuilding = false;
        }
    }

    /// <summary>
    /// Returns silently, leaving status unchanged, when there is no prior output file or the root
    /// file does not exist.
    /// </summary>
    public async System.Threading.Tasks.Task CompleteChainAsync(string rootPath)
    {
        if (string.IsNullOrEmpty(OutputPath) || !System.IO.File.Exists(OutputPath))
            return;
        if (!System.IO.File.Exists(rootPath))
            return;

        IsBuilding = true;
        StatusMessage = string.Empty;
        IsSuccess = false;
        StatusMessage = "Appending root CA...";

        try
        {
            var existing = CertificateService.LoadCertificatesFromFile(OutputPath).ToList();
            var rootCerts = CertificateService.LoadCertificatesFromFile(rootPath);
            if (rootCerts.Count == 0)
                throw new System.InvalidOperationException("No certificates found in the selected file.");
            // Only the first certificate in the root file is appended, and the whole output file
            // is rewritten with it at the end.
            existing.Add(rootCerts[0]);
            await WriteChainPemAsync(OutputPath, existing);
            RootMissing = false;
            StatusMessage = $"Chain completed ({existing.Count} cert{(existing.Count == 1 ? "" : "s")}). Root CA appended and saved.";
            IsSuccess = true;
        }
        catch (System.Exception ex)
        {
            StatusMessage = $"Error completing chain: {ex.Message}";
            IsSuccess = false;
        }
        finally
        {
            IsBuilding = false;
        }
    }

    private bool CanBuild() => !IsBuilding;

    /// <summary>
    /// Writes certificates in list order, each as a BEGIN/END block of base64 wrapped every 76
    /// characters.
    /// </summary>
    private static async System.Threading.Tasks.Task WriteChainPemAsync(string path,
        IReadOnlyList<System.Security.Cryptography.X509Certificates.X509Certificate2> chain)
    {
        // Non-merging write: chain-builder output replaces any prior file at this path
        // and holds PEM blocks only.
        using var sw = new System.IO.StreamWriter(path, append: false);
        foreach (var cert in chain)
        {
            await sw.WriteLineAsync("-----BEGIN CERTIFICATE-----");
            await sw.WriteLineAsync(System.Convert.ToBase64String(cert.RawData,
                System.Base64FormattingOptions.InsertLineBreaks));
            await sw.WriteLineAsync("-----END CERTIFICATE-----");
        }
    }
}

/// <summary>Per-cert row describing an extracted certificate.</summary>
public sealed class ExtractedCertItem
{
    /// <summary>
    /// Init-only display fields that default to empty strings rather than null.
    /// </summary>
    public string Role { get; init; } = string.Empty;
    public string Badge { get; init; } = string.Empty;
    public string Subject { get; init; } = string.Empty;
    public string PemData { get; init; } = string.Empty;
    public string SuggestedFilename { get; init; } = string.Empty;
}
