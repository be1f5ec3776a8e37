using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using PRISM.Models;
using PRISM.Services;

namespace PRISM.ViewModels
{
    /// <summary>
    /// ViewModel for the CryptWalk page. Handles file loading, certificate parsing,
    /// and state for the drag-and-drop UI.
    /// </summary>
    public sealed partial class CryptWalkViewModel : ObservableObject
    {
        /// <summary>
        /// Raises ShowPicker and ShowResults too, so the view switches between picker, spinner and
        /// results from this one flag.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowPicker))]
        [NotifyPropertyChangedFor(nameof(ShowResults))]
        private bool _isLoading;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowPicker))]
        private bool _hasError;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowPicker))]
        [NotifyPropertyChangedFor(nameof(ShowResults))]
        private bool _hasResults;

        /// <summary>Certificates included in the current file (chain). Cleared before each load.</summary>
        public ObservableCollection<CertDetails> Certificates { get; } = [];

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowPicker))]
        private string _errorMessage = string.Empty;

        /// <summary>
        /// The picker shows only when nothing is loading, loaded or failed, so it returns after
        /// Reset.
        /// </summary>
        public bool ShowPicker => !HasResults && !IsLoading && !HasError;

        /// <summary>
        /// Results stay hidden while a new load runs, even if HasResults is still set.
        /// </summary>
        public bool ShowResults => HasResults && !IsLoading;

        /// <summary>
        /// Loads and parses all certificates from the file at the given path, updating state.
        /// </summary>
        /// <param name="path">Absolute path to the certificate file.</param>
        public async Task LoadFileAsync(string path)
        {
            // State is cleared before IsLoading is set, so an earlier error or chain never shows
            // next to the spinner.
            Certificates.Clear();
            HasError = false;
            HasResults = false;
            ErrorMessage = string.Empty;
            IsLoading = true;

            try
            {
                // Parsing runs off the UI thread; the awaited list is added back on the calling
                // context, which is where the bound collection must change.
                var list = await Task.Run(() => CertificateService.ParseCertDetailsFromFile(path));

                foreach (var cert in list)
                {
                    Certificates.Add(cert);
                }

                // A file that parses to zero certificates ends with neither results nor an error,
                // which brings the picker back.
                HasResults = Certificates.Count > 0;
            }
            catch (Exception ex)
            {
                // Any parse failure becomes a message; certificates added before the throw stay in
                // the collection.
                HasError = true;
                ErrorMessage = ex.Message;
            }
            finally
            {
                // Runs on success and failure alike, so the spinner always clears.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Clears all results and error state so the user can select or drop another file.
        /// </summary>
        public void Reset()
        {
            Certificates.Clear();
            HasError = false;
            HasResults = false;
            ErrorMessage = string.Empty;
        }
    }
}
