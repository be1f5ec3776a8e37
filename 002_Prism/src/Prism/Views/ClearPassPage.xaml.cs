/*
 * Lets the user connect and upload a certificate through a view model's commands, pick a .pfx or
 * .p12 file, and see each result in an info bar. The constructor subscribes to the view model's
 * property changes, so any non-empty status message opens the bar. Each command handler closes the
 * bar before running, so a fresh result reopens it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using PRISM.ViewModels;
using Windows.Storage.Pickers;

namespace PRISM.Views;

public sealed partial class ClearPassPage : Page
{
    private ClearPassViewModel ViewModel { get; } = new();

    public ClearPassPage()
    {
        InitializeComponent();

        ViewModel.PropertyChanged += (_, args) =>
        {
            // Runs when either property changes, so updating both can call ShowStatus twice with
            // the current values; an empty message leaves the bar untouched.
            if (args.PropertyName is nameof(ClearPassViewModel.IsSuccess) or nameof(ClearPassViewModel.StatusMessage)
                && !string.IsNullOrEmpty(ViewModel.StatusMessage))
            {
                ShowStatus(ViewModel.IsSuccess, ViewModel.StatusMessage);
            }
        };
    }

    private async void Connect_Click(object sender, RoutedEventArgs e)
    {
        StatusBar.IsOpen = false;
        await ViewModel.ConnectCommand.ExecuteAsync(null);
    }

    private async void BrowsePfx_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.Desktop
        };
        picker.FileTypeFilter.Add(".pfx");
        picker.FileTypeFilter.Add(".p12");

        // The picker needs its owner window handle before PickSingleFileAsync; the null-forgiving
        // operator expects App.MainWindow to be set by now.
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow!);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

        var file = await picker.PickSingleFileAsync();
        // Cancelling the picker yields null, keeping the previous path; otherwise the path is
        // written to both the view model and the text box directly.
        if (file != null)
        {
            ViewModel.PfxFilePath = file.Path;
            PfxFileBox.Text = file.Path;
        }
    }

    private async void Upload_Click(object sender, RoutedEventArgs e)
    {
        StatusBar.IsOpen = false;
        await ViewModel.UploadCertCommand.ExecuteAsync(null);
    }

    private void ShowStatus(bool success, string message)
    {
        StatusBar.Severity = success ? InfoBarSeverity.Success : InfoBarSeverity.Error;
        StatusBar.Title = success ? "Success" : "Error";
        StatusBar.Message = message;
        StatusBar.IsOpen = true;
    }
}
