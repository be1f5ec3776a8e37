/*
 * Runs the ISE connection test and the certificate import through a view model and shows their
 * results in an InfoBar. The button handlers close the InfoBar and then await the view model's
 * async commands. Changes to the view model's result properties reopen the InfoBar with matching
 * severity and text.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using PRISM.ViewModels;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace PRISM.Views;

public sealed partial class ISEPage : Page
{
    private ISEViewModel ViewModel { get; } = new ISEViewModel();

    public ISEPage()
    {
        InitializeComponent();
        ViewModel.InitDefaults();

        // Either property changing triggers this, so one result can show twice; an empty message
        // leaves the bar closed.
        ViewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName is nameof(ISEViewModel.IsSuccess) or nameof(ISEViewModel.StatusMessage))
            {
                if (!string.IsNullOrEmpty(ViewModel.StatusMessage))
                    ShowStatus(ViewModel.IsSuccess, ViewModel.StatusMessage);
            }
        };
    }

    private async void TestConnection_Click(object sender, RoutedEventArgs e)
    {
        // Hides the previous result while the command runs.
        StatusBar.IsOpen = false;
        await ViewModel.TestConnectionCommand.ExecuteAsync(null);
    }

    private async void BrowsePfx_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { ".pfx", ".p12" }
        };
        var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
        // A desktop WinUI picker must be tied to a window handle before it opens.
        InitializeWithWindow.Initialize(picker, hwnd);
        var file = await picker.PickSingleFileAsync();
        // Cancelling returns null and keeps the earlier path.
        if (file is not null)
        {
            ViewModel.PfxFilePath = file.Path;
            PfxFileBox.Text = file.Path;
        }
    }

    private async void Import_Click(object sender, RoutedEventArgs e)
    {
        StatusBar.IsOpen = false;
        await ViewModel.ImportCertCommand.ExecuteAsync(null);
    }

    private void ShowStatus(bool success, string message)
    {
        StatusBar.Severity = success ? InfoBarSeverity.Success : InfoBarSeverity.Error;
        StatusBar.Title    = success ? "Success" : "Error";
        StatusBar.Message  = message;
        StatusBar.IsOpen   = true;
    }
}
