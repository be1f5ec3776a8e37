/*
 * Code-behind for a page that collects certificate file paths through a file picker and then
 * builds a chain with them in the view model. The slots are a server certificate, three
 * intermediates and a root. Each browse handler copies the chosen path into both the view model
 * and the matching text box. Building first closes the info bar, and the view model's
 * PropertyChanged handler reopens it with the outcome.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Pickers;
using WinRT.Interop;
using System.Threading.Tasks;

namespace PRISM.Views;

public sealed partial class CustomChainPage : Page
{
    private ViewModels.CustomChainViewModel ViewModel { get; } = new();

    public CustomChainPage()
    {
        InitializeComponent();

        // Refreshes the info bar when either result property changes; an empty or null message
        // leaves the bar as it is.
        ViewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName is nameof(ViewModels.CustomChainViewModel.IsSuccess) or nameof(ViewModels.CustomChainViewModel.StatusMessage))
            {
                if (!string.IsNullOrEmpty(ViewModel.StatusMessage))
                    ShowStatus(ViewModel.IsSuccess, ViewModel.StatusMessage);
            }
        };
    }

    private async Task<string?> PickCertFile()
    {
        var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.DocumentsLibrary };
        foreach (var ext in new[] { ".cer", ".crt", ".pem" }) picker.FileTypeFilter.Add(ext);
        // A desktop app must give the picker its window handle, or the picker cannot be shown.
        var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
        InitializeWithWindow.Initialize(picker, hwnd);
        var file = await picker.PickSingleFileAsync();
        // Cancelling gives a null file, so the caller gets null and leaves its fields unchanged.
        return file?.Path;
    }

    private async void BrowseServerCert_Click(object sender, RoutedEventArgs e)
    {
        var p = await PickCertFile();
        if (p is not null) { ViewModel.ServerCertPath = p; ServerCertBox.Text = p; }
    }

    private async void BrowseSubCA1_Click(object sender, RoutedEventArgs e)
    {
        var p = await PickCertFile();
        // Indexes 0, 1 and 2 of SubCAPaths go with the first, second and third intermediate boxes.
        if (p is not null) { ViewModel.SubCAPaths[0] = p; SubCA1Box.Text = p; }
    }

    private async void BrowseSubCA2_Click(object sender, RoutedEventArgs e)
    {
        var p = await PickCertFile();
        if (p is not null) { ViewModel.SubCAPaths[1] = p; SubCA2Box.Text = p; }
    }

    private async void BrowseSubCA3_Click(object sender, RoutedEventArgs e)
    {
        var p = await PickCertFile();
        if (p is not null) { ViewModel.SubCAPaths[2] = p; SubCA3Box.Text = p; }
    }

    private async void BrowseRootCA_Click(object sender, RoutedEventArgs e)
    {
        var p = await PickCertFile();
        if (p is not null) { ViewModel.RootCAPath = p; RootCABox.Text = p; }
    }

    private async void BuildChain_Click(object sender, RoutedEventArgs e)
    {
        // Hides any earlier result while the new build runs.
        StatusBar.IsOpen = false;
        await ViewModel.BuildChainCommand.ExecuteAsync(null);
    }

    private void ShowStatus(bool success, string message)
    {
        StatusBar.Severity = success ? InfoBarSeverity.Success : InfoBarSeverity.Error;
        StatusBar.Title    = success ? "Chain Built" : "Error";
        StatusBar.Message  = message;
        StatusBar.IsOpen   = true;
    }
}
