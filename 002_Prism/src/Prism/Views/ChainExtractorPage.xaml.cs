/*
 * Code-behind for a WinUI page that lets the user pick a certificate file, hands it to the view
 * model for extraction, and saves the extracted certificates as PEM text. A picked .pfx or .p12
 * file is not loaded right away: its path is staged, leftover password and error state are
 * cleared, and IsPfxPending is set, so extraction waits for the Extract button or Enter in the
 * password box. Any other file type is loaded at once. Results arrive in the view model's Certs
 * collection, and a PropertyChanged handler updates the count text and single-certificate hint
 * when HasResults becomes true.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using PRISM.ViewModels;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;

namespace PRISM.Views;

public sealed partial class ChainExtractorPage : Page
{
    /// <summary>
    /// The page creates and owns its view model, and every handler reads and writes state through
    /// this one instance.
    /// </summary>
    private ViewModels.ChainExtractorViewModel ViewModel { get; } = new();

    public ChainExtractorPage()
    {
        InitializeComponent();

        // Reacts only when HasResults turns true, so a change back to false leaves the text and
        // hint as they were. For example, 3 certs shows "3 certificates" with the hint closed,
        // while 1 cert shows "1 certificate" with the hint open.
        ViewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(ViewModel.HasResults) && ViewModel.HasResults)
            {
                var certCount = ViewModel.Certs.Count;
                CertCountText.Text = certCount == 1 ? "1 certificate" : $"{certCount} certificates";
                SingleCertHint.IsOpen = certCount == 1;
            }
        };
    }

    private async void BrowseChain_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary
        };
        picker.FileTypeFilter.Add(".pem");
        picker.FileTypeFilter.Add(".crt");
        picker.FileTypeFilter.Add(".cer");
        picker.FileTypeFilter.Add(".p7b");
        picker.FileTypeFilter.Add(".der");
        picker.FileTypeFilter.Add(".cert");
        picker.FileTypeFilter.Add(".chain");
        picker.FileTypeFilter.Add(".pfx");
        picker.FileTypeFilter.Add(".p12");

        // In a desktop WinUI app a picker must be tied to an owner window handle before it is
        // shown, or showing it fails.
        var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
        InitializeWithWindow.Initialize(picker, hwnd);

        var file = await picker.PickSingleFileAsync();
        // Null means the user cancelled, so the previous path and results stay untouched.
        if (file is null) return;

        ChainFileBox.Text = file.Path;

        // The extension is lowercased so that ".PFX" or ".P12" also takes the password route.
        var ext = System.IO.Path.GetExtension(file.Path).ToLowerInvariant();
        if (ext is ".pfx" or ".p12")
        {
            ViewModel.PfxFilePath = file.Path;
            // Clearing the password and error here keeps a previous attempt's input from carrying
            // over to the newly picked file.
            ViewModel.PfxPassword = string.Empty;
            ViewModel.PfxErrorMessage = string.Empty;
            ViewModel.IsPfxPending = true;
        }
        else
        {
            await ViewModel.LoadFileAsync(file.Path);
        }
    }

    private async void ExtractPfx_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing unless BrowseChain_Click has staged a PFX path.
        if (ViewModel.PfxFilePath is null) return;
        await ViewModel.LoadPfxFileAsync(ViewModel.PfxFilePath, ViewModel.PfxPassword);
    }

    private void CancelPfx_Click(object sender, RoutedEventArgs e)
    {
        // Undoes everything BrowseChain_Click staged for the password route and empties the path
        // box.
        ViewModel.IsPfxPending = false;
        ViewModel.PfxPassword = string.Empty;
        ViewModel.PfxFilePath = null;
        ViewModel.PfxErrorMessage = string.Empty;
        ChainFileBox.Text = string.Empty;
    }

    private async void PfxPasswordBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Enter && ViewModel.PfxFilePath is not null)
        {
            // Marking the key handled stops Enter from being processed further, and the load runs
            // only once a file is staged.
            e.Handled = true;
            await ViewModel.LoadPfxFileAsync(ViewModel.PfxFilePath, ViewModel.PfxPassword);
        }
    }

    private async void SaveCert_Click(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the certificate item it belongs to, and any other sender or tag
        // is ignored.
        if (sender is not Button { Tag: ExtractedCertItem cert }) return;

        var savePicker = new FileSavePicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary
        };
        savePicker.FileTypeChoices.Add("PEM Certificate", [".pem"]);
        savePicker.SuggestedFileName = cert.SuggestedFilename;
        if (App.ViewModel.HasSaveDirectory)
            savePicker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;

        var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
        InitializeWithWindow.Initialize(savePicker, hwnd);

        var file = await savePicker.PickSaveFileAsync();
        if (file is null) return;

        try
        {
            // A write error is shown in a dialog instead of escaping this async void handler,
            // where it would be unhandled.
            await FileIO.WriteTextAsync(file, cert.PemData);
        }
        catch (Exception ex)
        {
            var dialog = new ContentDialog
            {
                Title             = "Save Failed",
                Content           = ex.Message,
                CloseButtonText   = "OK",
                XamlRoot          = XamlRoot,
                RequestedTheme    = ElementTheme.Dark,
            };
            await dialog.ShowAsync();
        }
    }

    private async void SaveAll_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FolderPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary
        };
        picker.FileTypeFilter.Add("*");

        var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
        InitializeWithWindow.Initialize(picker, hwnd);

        var folder = await picker.PickSingleFolderAsync();
        if (folder is null) return;

        // Each certificate is written on its own, and a failure records its Role and lets the loop
        // continue. For example, 4 certs with one failure give "Saved 3 certificate(s). Failed:
        // <role>."
        var failed = new List<string>();
        foreach (var cert in ViewModel.Certs)
        {
            try
            {
                // ReplaceExisting overwrites files with the same name, so two certs sharing a
                // SuggestedFilename leave only the last one's content.
                var file = await folder.CreateFileAsync(cert.SuggestedFilename, CreationCollisionOption.ReplaceExisting);
                await FileIO.WriteTextAsync(file, cert.PemData);
            }
            catch
            {
                failed.Add(cert.Role);
            }
        }

        var msg = failed.Count == 0
            ? $"Saved {ViewModel.Certs.Count} certificate(s) to {folder.Name}."
            : $"Saved {ViewModel.Certs.Count - failed.Count} certificate(s). Failed: {string.Join(", ", failed)}.";

        var dialog = new ContentDialog
        {
            Title           = failed.Count == 0 ? "Saved" : "Partial Save",
            Content         = msg,
            CloseButtonText = "OK",
            XamlRoot        = XamlRoot,
            RequestedTheme  = ElementTheme.Dark,
        };
        await dialog.ShowAsync();
    }

    /// <summary>
    /// The hint is closed here because the PropertyChanged handler never closes it when results go
    /// away.
    /// </summary>
    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        ChainFileBox.Text = string.Empty;
        SingleCertHint.IsOpen = false;
        ViewModel.Reset();
    }

    /// <summary>
    /// Dismissing the error bar clears the path and view model so the page returns to its empty
    /// state, but unlike Reset_Click it does not close SingleCertHint.
    /// </summary>
    private void ErrorBar_CloseButtonClick(InfoBar sender, object args)
    {
        ChainFileBox.Text = string.Empty;
        ViewModel.Reset();
    }
}
