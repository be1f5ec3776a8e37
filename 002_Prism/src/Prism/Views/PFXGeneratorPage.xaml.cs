/*
 * Lets the user pick a signed certificate chain file and a private key file, then runs this page's
 * PFXGeneratorViewModel command to build a PFX and reports the outcome in the StatusBar InfoBar.
 * It also follows the app-wide App.ViewModel. The main content stays hidden behind an overlay
 * until a save directory exists. A CSR common name and key path recorded there show a guidance
 * banner and prefill the key field on load. The page subscribes to App.ViewModel on navigation to
 * it and unsubscribes on navigation away.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using PRISM.ViewModels;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace PRISM.Views;

public sealed partial class PFXGeneratorPage : Page
{
    /// <summary>
    /// Created with the page, so picked paths and option values last only as long as this page
    /// instance.
    /// </summary>
    private PFXGeneratorViewModel ViewModel { get; } = new();

    public PFXGeneratorPage()
    {
        InitializeComponent();
        // Either property changing re-shows the bar with both current values; an empty message
        // leaves the bar untouched.
        ViewModel.PropertyChanged += (_, args) =>
        {
            if ((args.PropertyName == nameof(ViewModel.IsSuccess) ||
                 args.PropertyName == nameof(ViewModel.StatusMessage)) &&
                !string.IsNullOrEmpty(ViewModel.StatusMessage))
                ShowStatus(ViewModel.IsSuccess, ViewModel.StatusMessage);
        };

        // Deferred to Loaded so the banner and key box are ready when filled.
        Loaded += (_, _) => ApplyCsrGuidance();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Syncs visibility on arrival, since changes made while the page was away raised no
        // handler here.
        UpdateWorkingDirState();
        // Paired with the removal in OnNavigatedFrom so the long-lived App.ViewModel stops calling
        // into a page that is no longer shown.
        App.ViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        App.ViewModel.PropertyChanged -= OnMainViewModelPropertyChanged;
    }

    private void OnMainViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(MainViewModel.HasSaveDirectory))
            DispatcherQueue.TryEnqueue(UpdateWorkingDirState);
    }

    private void UpdateWorkingDirState()
    {
        bool has = App.ViewModel.HasSaveDirectory;
        MainContent.Visibility         = has ? Visibility.Visible   : Visibility.Collapsed;
        NoWorkingDirOverlay.Visibility = has ? Visibility.Collapsed : Visibility.Visible;
    }

    private async void SetWorkingDir_Click(object sender, RoutedEventArgs e)
    {
        // The "*" entry is included because a FolderPicker needs at least one file type filter.
        var picker = new FolderPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { "*" }
        };
        // A desktop WinUI app must give each picker its owner window handle before showing it.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
        var folder = await picker.PickSingleFolderAsync();
        // A cancelled picker returns null and leaves the current directory unchanged.
        if (folder is not null) App.ViewModel.SaveDirectory = folder.Path;
    }

    private void BackToHome_Click(object sender, RoutedEventArgs e) => App.MainWindow.NavigateTo("home");

    private void ApplyCsrGuidance()
    {
        string? subject = App.ViewModel.LastGeneratedCsrCommonName;
        if (string.IsNullOrEmpty(subject)) return;
        CsrGuidanceBanner.Message = $"CSR generated for \"{subject}\" — sign it, then import the signed certificate + chain here to build your PFX.";
        CsrGuidanceBanner.IsOpen  = true;
        string? keyPath = App.ViewModel.LastGeneratedKeyPath;
        // Prefills only when the generated key file still exists and no key has been chosen yet,
        // so a manual choice is never replaced.
        if (!string.IsNullOrEmpty(keyPath) && System.IO.File.Exists(keyPath) && string.IsNullOrEmpty(ViewModel.KeyFilePath))
        {
            ViewModel.KeyFilePath = keyPath;
            // The text box is written next to the view model property, as the browse handlers also
            // do.
            KeyFileBox.Text       = keyPath;
        }
    }

    private async void BrowseChain_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.DocumentsLibrary };
        picker.FileTypeFilter.Add(".cer"); picker.FileTypeFilter.Add(".crt"); picker.FileTypeFilter.Add(".pem");
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSingleFileAsync();
        if (file is not null) { ViewModel.ChainFilePath = file.Path; ChainFileBox.Text = file.Path; }
    }

    private async void BrowseKey_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.DocumentsLibrary };
        picker.FileTypeFilter.Add(".pem"); picker.FileTypeFilter.Add(".key");
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSingleFileAsync();
        if (file is not null) { ViewModel.KeyFilePath = file.Path; KeyFileBox.Text = file.Path; }
    }

    private async void AdvancedExpander_Expanding(Expander sender, ExpanderExpandingEventArgs args)
    {
        // Users who turned the warning off in Settings expand with no dialog.
        if (App.ViewModel.NeverShowAdvancedWarning) return;
        var dialog = new ContentDialog
        {
            Title = "Advanced Options - Caution",
            Content = "These advanced options allow customization of cryptographic algorithms used in PFX file generation.\n\nModifying these settings requires knowledge of cryptographic standards and compatibility requirements.\n\nPlease ensure you understand the implications before changing from the recommended defaults.\n\n(Tired of this warning? You can disable it in Settings → Advanced Options)",
            PrimaryButtonText = "I Understand", SecondaryButtonText = "Go Back",
            DefaultButton = ContentDialogButton.Secondary, XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark
        };
        // Because the handler awaits inside an async void method, the expander opens while the
        // dialog is up.
        var result = await dialog.ShowAsync();
        // Any answer other than "I Understand", including dismissing the dialog, collapses the
        // expander and turns legacy encryption back off.
        if (result != ContentDialogResult.Primary)
        {
            sender.IsExpanded = false;
            ViewModel.UseLegacyEncryption = false;
        }
    }

    private async void CreatePfx_Click(object sender, RoutedEventArgs e)
    {
        // Closes the previous result first so a new result opens the bar again, even when it
        // repeats the same message.
        StatusBar.IsOpen = false;
        await ViewModel.CreatePfxCommand.ExecuteAsync(null);
    }

    private void ShowStatus(bool success, string message)
    {
        // The success flag picks both the severity and the title: Success with "PFX Created",
        // otherwise Error.
        StatusBar.Severity = success ? InfoBarSeverity.Success : InfoBarSeverity.Error;
        StatusBar.Title    = success ? "PFX Created" : "Error";
        StatusBar.Message  = message;
        StatusBar.IsOpen   = true;
    }
}
