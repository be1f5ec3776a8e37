/*
 * Code-behind for a page where the user picks a certificate, sees how the view model classified
 * it, supplies extra CA files when needed and starts a chain build. The page's own view model
 * holds the certificate, sub-CA and root paths and the detected mode. The page listens to that
 * view model's PropertyChanged and redraws its panels through UpdateCertUI and UpdateModeUI. The
 * app-wide view model's save directory decides whether the main content is shown at all, and
 * changing it drops the selected certificate. After a build, the page shows either follow-up
 * actions or a panel for appending a user-chosen root through CompleteChainAsync.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Win32;
using PRISM.ViewModels;
using PRISM.Services;
using Windows.Storage.Pickers;
using WinRT;
using WinRT.Interop;
using Windows.UI;

namespace PRISM.Views;

public sealed partial class ChainBuilderPage : Page
{
    /// <summary>
    /// Created once per page instance; every handler below reads and writes certificate state
    /// through it rather than keeping its own copy.
    /// </summary>
    private ChainBuilderViewModel ViewModel { get; } = new();

    /// <summary>
    /// Root file picked to complete a chain whose root was missing. Its presence is what enables
    /// AppendRootBtn, and it is cleared whenever a new build starts or the certificate is cleared.
    /// </summary>
    private string? _customRootPath;

    public ChainBuilderPage()
    {
        InitializeComponent();
        ViewModel.Initialize(DispatcherQueue);

        // Property names not listed in the switch are ignored. Both the page and this view model
        // belong to the page, so the subscription is never removed.
        ViewModel.PropertyChanged += (_, args) =>
        {
            switch (args.PropertyName)
            {
                case nameof(ViewModel.IsBuilding):
                    BuildRing.IsActive = ViewModel.IsBuilding;
                    // A new build hides panels left over from the previous result and forgets any
                    // custom root, so a root chosen for an earlier incomplete chain cannot be
                    // appended to the new one.
                    if (ViewModel.IsBuilding)
                    {
                        MissingRootPanel.Visibility = Visibility.Collapsed;
                        PostBuildActions.Visibility = Visibility.Collapsed;
                        _customRootPath = null;
                        CustomRootBox.Text = string.Empty;
                        AppendRootBtn.IsEnabled = false;
                    }
                    break;

                case nameof(ViewModel.StatusMessage):
                    StatusLabel.Text = ViewModel.StatusMessage;
                    break;

                case nameof(ViewModel.IsSuccess):
                    if (ViewModel.IsSuccess)
                    {
                        ShowStatus(true, ViewModel.StatusMessage);
                        // RootMissing picks exactly one of the two panels: true shows
                        // MissingRootPanel and hides PostBuildActions, false does the reverse.
                        MissingRootPanel.Visibility = ViewModel.RootMissing
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                        PostBuildActions.Visibility = ViewModel.RootMissing
                            ? Visibility.Collapsed
                            : Visibility.Visible;
                    }
                    else if (!ViewModel.IsSuccess &&
                             !string.IsNullOrEmpty(ViewModel.StatusMessage))
                    {
                        // A failure with an empty message opens nothing, leaving the status bar as
                        // the click handlers left it, which is closed.
                        ShowStatus(false, ViewModel.StatusMessage);
                    }
                    break;

                case nameof(ViewModel.WorkingDirectoryFiles):
                    UpdateCertUI();
                    break;

                case nameof(ViewModel.DetectedMode):
                    UpdateModeUI();
                    break;
            }
        };
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The overlay state is set first, then the file list is loaded, because UpdateCertUI reads
        // that list to choose its panels.
        UpdateWorkingDirState();
        ViewModel.LoadWorkingDirectoryFiles();
        UpdateCertUI();

        // Removed again in OnNavigatedFrom, so the app-wide view model holds this handler only
        // while the page is shown.
        App.ViewModel.PropertyChanged += OnMainViewModelPropertyChanged;

        // A certificate handed over from another page is used once and cleared first, so a later
        // visit does not reapply it. A path to a file that no longer exists is left in place and
        // ignored.
        var pending = App.ViewModel.PendingCertForChainBuilder;
        if (!string.IsNullOrEmpty(pending) && System.IO.File.Exists(pending))
        {
            App.ViewModel.PendingCertForChainBuilder = null;
            ViewModel.CertFilePath = pending;
            UpdateCertUI();
        }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        App.ViewModel.PropertyChanged -= OnMainViewModelPropertyChanged;
    }

    private void OnMainViewModelPropertyChanged(
        object? sender,
        System.ComponentModel.PropertyChangedEventArgs args)
    {
        // Queued on the page's dispatcher so the control updates run on the UI thread whichever
        // thread raised the change.
        if (args.PropertyName == nameof(App.ViewModel.HasSaveDirectory))
            DispatcherQueue.TryEnqueue(UpdateWorkingDirState);

        if (args.PropertyName == nameof(App.ViewModel.SaveDirectory))
            DispatcherQueue.TryEnqueue(() =>
            {
                // The old certificate belongs to the previous directory. Clearing it before
                // reloading makes UpdateCertUI show the new file list and UpdateModeUI hide the
                // banner.
                ViewModel.CertFilePath = null;
                ViewModel.LoadWorkingDirectoryFiles();
                UpdateCertUI();
                UpdateModeUI();
            });
    }

    private void UpdateWorkingDirState()
    {
        var hasDir = App.ViewModel.HasSaveDirectory;
        MainContent.Visibility = hasDir ? Visibility.Visible : Visibility.Collapsed;
        NoWorkingDirOverlay.Visibility = hasDir ? Visibility.Collapsed : Visibility.Visible;
    }

    private async void SetWorkingDir_Click(object sender, RoutedEventArgs e)
    {
        // A FolderPicker needs at least one file type filter; "*" accepts everything.
        var picker = new FolderPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { "*" }
        };
        // In a desktop WinUI app a picker must be bound to a window handle before it can be shown.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
        var folder = await picker.PickSingleFolderAsync();
        // Cancelling returns null and keeps the current directory. Setting a new one raises the
        // change handled in OnMainViewModelPropertyChanged.
        if (folder != null)
            App.ViewModel.SaveDirectory = folder.Path;
    }

    private void BackToHome_Click(object sender, RoutedEventArgs e)
        => App.MainWindow.NavigateTo("home");

    private void UpdateCertUI()
    {
        // There are three mutually exclusive states: a chosen certificate shows its summary, no
        // certificate with files shows the directory list, and neither shows the empty state. For
        // example, no certificate and three files show DirFilesPanel and label the button "Browse
        // Other Files".
        bool hasCert = !string.IsNullOrEmpty(ViewModel.CertFilePath);
        bool hasList = ViewModel.WorkingDirectoryFiles.Count > 0;

        CertSelectedBorder.Visibility = hasCert ? Visibility.Visible : Visibility.Collapsed;
        DirFilesPanel.Visibility = !hasCert && hasList ? Visibility.Visible : Visibility.Collapsed;
        EmptyStateBorder.Visibility = !hasCert && !hasList ? Visibility.Visible : Visibility.Collapsed;
        BrowseButton.Content = !hasCert && hasList ? "Browse Other Files" : "Browse...";

        if (hasCert)
            CertPathText.Text = Path.GetFileName(ViewModel.CertFilePath!);

        if (!hasCert)
        {
            DirFilesList.ItemsSource = ViewModel.WorkingDirectoryFiles;
            DetectionBanner.Visibility = Visibility.Collapsed;
            PrivateCASection.Visibility = Visibility.Collapsed;
        }
        else
        {
            // With a certificate chosen, the banner and the private CA section depend on the
            // detected mode.
            UpdateModeUI();
        }
    }

    private void UpdateModeUI()
    {
        if (string.IsNullOrEmpty(ViewModel.CertFilePath))
        {
            DetectionBanner.Visibility = Visibility.Collapsed;
            PrivateCASection.Visibility = Visibility.Collapsed;
            return;
        }

        DetectionBanner.Visibility = Visibility.Visible;

        // Each mode pairs a faint background (alpha 24) with a fully opaque icon of the same
        // colour. Only PrivateCA opens the section for extra CA files. A mode not listed leaves
        // the banner visible with whatever it showed before.
        switch (ViewModel.DetectedMode)
        {
            case ChainInputMode.P7BBundle:
                DetectionBanner.Background =
                    new SolidColorBrush(Windows.UI.Color.FromArgb(24, 79, 195, 247));
                DetectionIcon.Glyph      = "\uE7C3";
                DetectionIcon.Foreground =
                    new SolidColorBrush(Windows.UI.Color.FromArgb(255, 79, 195, 247));
                DetectionText.Text       =
                    "P7B bundle detected — certificates will be sorted into chain order automatically.";
                PrivateCASection.Visibility = Visibility.Collapsed;
                break;

            case ChainInputMode.PublicCA:
                DetectionBanner.Background =
                    new SolidColorBrush(Windows.UI.Color.FromArgb(24, 102, 187, 106));
                DetectionIcon.Glyph      = "\uE930";
                DetectionIcon.Foreground =
                    new SolidColorBrush(Windows.UI.Color.FromArgb(255, 102, 187, 106));
                DetectionText.Text       =
                    "Public CA — AIA extensions detected. Chain will be built from the Windows certificate store automatically.";
                PrivateCASection.Visibility = Visibility.Collapsed;
                break;

            case ChainInputMode.PrivateCA:
                DetectionBanner.Background =
                    new SolidColorBrush(Windows.UI.Color.FromArgb(24, 255, 167, 38));
                DetectionIcon.Glyph      = "\uE7BA";
                DetectionIcon.Foreground =
                    new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 167, 38));
                DetectionText.Text       =
                    "Private CA — no AIA extensions found. Provide intermediate and root CA certificates below.";
                PrivateCASection.Visibility = Visibility.Visible;
                break;
        }
    }

    private void RefreshDir_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.LoadWorkingDirectoryFiles();
        UpdateCertUI();
    }

    private async void BrowseCert_Click(object sender, RoutedEventArgs e)
    {
        var path = await PickCertFile();
        if (path != null)
        {
            ViewModel.CertFilePath        = path;
            // The list selection is dropped so it no longer points at a different file. The
            // resulting SelectionChanged sees no FileItem and does nothing.
            DirFilesList.SelectedItem     = null;
            UpdateCertUI();
        }
    }

    private void DirFilesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A cleared selection falls through, so deselecting never clears CertFilePath.
        if (DirFilesList.SelectedItem is FileItem item)
        {
            ViewModel.CertFilePath = item.FullPath;
            UpdateCertUI();
        }
    }

    private void ClearCert_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.CertFilePath = null;
        ViewModel.RootCAPath   = null;
        // The three sub-CA slots (indices 0 to 2), the root and their text boxes are cleared
        // together so that what is displayed matches the view model.
        ViewModel.SubCAPaths[0] = ViewModel.SubCAPaths[1] = ViewModel.SubCAPaths[2] = null;
        SubCA1Box.Text = SubCA2Box.Text = SubCA3Box.Text = RootCABox.Text = string.Empty;
        DirFilesList.SelectedItem = null;
        _customRootPath   = null;
        CustomRootBox.Text = string.Empty;
        AppendRootBtn.IsEnabled = false;
        MissingRootPanel.Visibility  = Visibility.Collapsed;
        PostBuildActions.Visibility  = Visibility.Collapsed;
        UpdateCertUI();
    }

    private async void BrowseSubCA1_Click(object sender, RoutedEventArgs e)
    {
        var p = await PickCertFile();
        // Each sub-CA button fills one fixed slot, and cancelling leaves that slot unchanged. The
        // box shows only the file name, while the view model keeps the full path.
        if (p != null) { ViewModel.SubCAPaths[0] = p; SubCA1Box.Text = Path.GetFileName(p); }
    }

    private async void BrowseSubCA2_Click(object sender, RoutedEventArgs e)
    {
        var p = await PickCertFile();
        if (p != null) { ViewModel.SubCAPaths[1] = p; SubCA2Box.Text = Path.GetFileName(p); }
    }

    private async void BrowseSubCA3_Click(object sender, RoutedEventArgs e)
    {
        var p = await PickCertFile();
        if (p != null) { ViewModel.SubCAPaths[2] = p; SubCA3Box.Text = Path.GetFileName(p); }
    }

    private async void BrowseRootCA_Click(object sender, RoutedEventArgs e)
    {
        var p = await PickCertFile();
        if (p != null) { ViewModel.RootCAPath = p; RootCABox.Text = Path.GetFileName(p); }
    }

    private async void BrowseCustomRoot_Click(object sender, RoutedEventArgs e)
    {
        var p = await PickCertFile();
        // Only a picked file enables the append button, so AppendRoot_Click always has a path
        // unless the state was reset in between.
        if (p == null) return;
        _customRootPath         = p;
        CustomRootBox.Text      = Path.GetFileName(p);
        AppendRootBtn.IsEnabled = true;
    }

    private async void AppendRoot_Click(object sender, RoutedEventArgs e)
    {
        // The button is disabled before awaiting so a second click cannot submit the root twice.
        // It is re-enabled only by picking another root.
        if (string.IsNullOrEmpty(_customRootPath)) return;
        StatusBar.IsOpen = false;
        AppendRootBtn.IsEnabled = false;
        await ViewModel.CompleteChainAsync(_customRootPath);
    }

    private async void BuildChain_Click(object sender, RoutedEventArgs e)
    {
        // Checked before running the command: Private CA mode needs a root, and a whitespace-only
        // path counts as missing. Sub-CA files are not required here.
        if (ViewModel.DetectedMode == ChainInputMode.PrivateCA &&
            string.IsNullOrWhiteSpace(ViewModel.RootCAPath))
        {
            ShowStatus(false, "Private CA mode: please select a Root CA certificate first.");
            return;
        }
        // Closing the bar first keeps a previous result from showing while the new build runs.
        StatusBar.IsOpen = false;
        await ViewModel.BuildChainCommand.ExecuteAsync(null);
    }

    private void CreatePfx_Click(object sender, RoutedEventArgs e)
        => App.MainWindow.NavigateTo("pfx");

    private void OpenFolder_Click(object sender, RoutedEventArgs e)
    {
        var dir = App.ViewModel.SaveDirectory;
        // The path is quoted so that spaces in it still reach explorer.exe as a single argument.
        if (!string.IsNullOrEmpty(dir) && System.IO.Directory.Exists(dir))
            System.Diagnostics.Process.Start("explorer.exe", $"\"{dir}\"");
    }

    private void ShowStatus(bool success, string message)
    {
        // A build that reports success but lacks its root is shown as a warning titled "Incomplete
        // Chain" rather than as a success.
        if (success && ViewModel.RootMissing)
        {
            StatusBar.Severity = InfoBarSeverity.Warning;
            StatusBar.Title    = "Incomplete Chain";
        }
        else
        {
            StatusBar.Severity = success ? InfoBarSeverity.Success : InfoBarSeverity.Error;
            StatusBar.Title    = success ? "Chain Built" : "Error";
        }
        StatusBar.Message = message;
        StatusBar.IsOpen  = true;
    }

    private async Task<string?> PickCertFile()
    {
        // Limited to the four certificate extensions. A cancelled pick yields null, which every
        // caller treats as leaving its value unchanged.
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { ".cer", ".crt", ".pem", ".p7b" }
        };
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSingleFileAsync();
        return file?.Path;
    }
}
