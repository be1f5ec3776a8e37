/*
 * Lets the user pick a .pfx or .p12 file and a save folder, then runs the view model's extract
 * command with that folder. The folder comes from the app-wide save directory, or from a folder
 * picker when that setting is empty. Results come back through the view model's property changes
 * and are shown in an InfoBar.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage;
using Windows.Storage.Pickers;
using PRISM.ViewModels;

namespace PRISM.Views;

public sealed partial class KeyExtractorPage : Page
{
    private KeyExtractorViewModel ViewModel { get; } = new();

    public KeyExtractorPage()
    {
        InitializeComponent();

        // A change to either property triggers this handler, so one result can call ShowStatus
        // twice. A null or empty message leaves the bar as it is.
        ViewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName is nameof(KeyExtractorViewModel.IsSuccess) or nameof(KeyExtractorViewModel.StatusMessage))
            {
                if (!string.IsNullOrEmpty(ViewModel.StatusMessage))
                    ShowStatus(ViewModel.IsSuccess, ViewModel.StatusMessage);
            }
        };
    }

    private async void BrowsePfx_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary
        };
        picker.FileTypeFilter.Add(".pfx");
        picker.FileTypeFilter.Add(".p12");
        // In a desktop WinUI app, a picker needs the main window's handle before it can be shown.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSingleFileAsync();
        if (file != null)
        {
            ViewModel.PfxFilePath = file.Path;
            PfxFileBox.Text = file.Path;
        }
    }

    private async void Extract_Click(object sender, RoutedEventArgs e)
    {
        // Hides the previous result so it isn't visible while a new extraction runs.
        StatusBar.IsOpen = false;

        // Use configured save directory, fall back to folder picker
        var saveDir = App.ViewModel.SaveDirectory;
        if (string.IsNullOrEmpty(saveDir))
        {
            var picker = new FolderPicker
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary
            };
            // Folder pickers need at least one filter, and "*" accepts any file type.
            picker.FileTypeFilter.Add("*");
            WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
            var folder = await picker.PickSingleFolderAsync();
            // Cancelling the picker ends the click without running the extraction.
            if (folder == null) return;
            saveDir = folder.Path;
        }

        await ViewModel.ExtractKeyCommand.ExecuteAsync(saveDir);
    }

    private void ShowStatus(bool success, string message)
    {
        StatusBar.Severity = success ? InfoBarSeverity.Success : InfoBarSeverity.Error;
        StatusBar.Title = success ? "Key Extracted" : "Error";
        StatusBar.Message = message;
        StatusBar.IsOpen = true;
    }
}
