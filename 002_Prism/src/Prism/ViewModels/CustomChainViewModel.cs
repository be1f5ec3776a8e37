/*
 * Builds a full certificate chain file from a server certificate, up to three sub CA paths and a
 * root CA path, and writes it as FullChain.cer in the app-wide working directory. The build
 * command checks its inputs and then runs CertificateService.BuildCustomChain on a background
 * thread. On success it records the output path on the app view model and, when archiving is
 * enabled, archives the file and adds it to the inventory. IsBuilding disables the command while a
 * build runs, and StatusMessage and IsSuccess report the outcome to the view.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PRISM.Services;

namespace PRISM.ViewModels
{
    public sealed partial class CustomChainViewModel : ObservableObject
    {
        [ObservableProperty]
        private string? _serverCertPath;

        /// <summary>Sub CA paths; user supplies 0–3.</summary>
        public ObservableCollection<string?> SubCAPaths { get; } = new() { null, null, null };

        [ObservableProperty]
        private string? _rootCAPath;

        /// <summary>
        /// Changing this flag re-evaluates CanExecute on BuildChainCommand, so the command stays
        /// disabled for the whole build.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(BuildChainCommand))]
        private bool _isBuilding;

        [ObservableProperty]
        private string _statusMessage = string.Empty;

        [ObservableProperty]
        private bool _isSuccess;

        [ObservableProperty]
        private string? _outputPath;

        [RelayCommand(CanExecute = nameof(CanBuild))]
        private async Task BuildChainAsync()
        {
            // Validate server cert.
            if (string.IsNullOrWhiteSpace(ServerCertPath) || !File.Exists(ServerCertPath))
            {
                StatusMessage = "Please select a valid server certificate file.";
                IsSuccess = false;
                return;
            }

            // Use the app-wide working directory.
            string saveDir = App.ViewModel.SaveDirectory;
            // Both checks run before IsBuilding is set, so these early returns never disable the
            // command.
            if (string.IsNullOrEmpty(saveDir))
            {
                StatusMessage = "Please set a working directory on the Home page first.";
                IsSuccess = false;
                return;
            }

            IsBuilding = true;
            IsSuccess = false;
            StatusMessage = "Building custom chain...";

            try
            {
                // Collect non-empty sub CA paths in display order.
                var subCAs = SubCAPaths
                    .Where(p => !string.IsNullOrWhiteSpace(p) && File.Exists(p))
                    .Select(p => p!)
                    .ToList();

                Directory.CreateDirectory(saveDir);
                // The file name is fixed, so each build overwrites the FullChain.cer left in that
                // directory by the previous one.
                string outPath = Path.Combine(saveDir, "FullChain.cer");

                await Task.Run(() =>
                    CertificateService.BuildCustomChain(outPath, ServerCertPath, subCAs, RootCAPath));

                App.ViewModel.LastGeneratedChainPath = outPath;
                if (App.ViewModel.ArchiveEnabled)
                {
                    // The archive base name comes from the server certificate's file name, so
                    // "web.cer" gives "web".
                    var baseName = Path.GetFileNameWithoutExtension(ServerCertPath ?? "chain");
                    ArchiveService.Archive(saveDir, baseName, new[] { outPath },
                                           App.ViewModel.ArchiveDirectory);
                    InventoryStore.AddFromFile(outPath);
                }
                OutputPath = outPath;
                StatusMessage = $"Full chain saved to:\n{outPath}";
                IsSuccess = true;
            }
            catch (Exception ex)
            {
                // An exception from directory creation, the build, archiving or the inventory ends
                // up here, and only its message is shown.
                StatusMessage = $"Error building chain: {ex.Message}";
                IsSuccess = false;
            }
            finally
            {
                // This runs after both success and failure, so the command is always enabled
                // again.
                IsBuilding = false;
            }
        }

        private bool CanBuild() => !IsBuilding;
    }
}
