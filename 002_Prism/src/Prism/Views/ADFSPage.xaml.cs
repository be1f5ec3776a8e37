/*
 * Code-behind for a page that deploys a PFX certificate to ADFS through an ADFSViewModel. On load,
 * it shows a beta disclaimer dialog unless a stored setting marks it dismissed, then asks the view
 * model to detect a local ADFS install. The button handlers close the status bar and run
 * view-model commands. The file pickers write the chosen path into both the view model and the
 * matching text box. A PropertyChanged subscription turns the view model's IsSuccess and
 * StatusMessage into the InfoBar.
 */
using System;
using System.IO;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;
using PRISM.ViewModels;

namespace PRISM.Views;

public sealed partial class ADFSPage : Page
{
    private ADFSViewModel ViewModel { get; } = new();

    public ADFSPage()
    {
        InitializeComponent();
        Loaded += Page_Loaded;
        // Either property change triggers the handler, so a single result can call ShowStatus
        // twice, and the later call overwrites the earlier one. An empty or null message never
        // opens the bar.
        ViewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName is "IsSuccess" or "StatusMessage"
                && !string.IsNullOrEmpty(ViewModel.StatusMessage))
            {
                ShowStatus(ViewModel.IsSuccess, ViewModel.StatusMessage);
            }
        };
    }

    private async void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // Only a stored "true" counts as dismissed; a missing key or any other value shows the
        // dialog again.
        bool dismissed = PRISM.Services.AppSettings.Get("AdfsBetaDisclaimerDismissed") == "true";

        if (!dismissed)
        {
            var checkBox = new CheckBox { Content = "Don't show this again" };
            var content = new StackPanel { Spacing = 16 };
            content.Children.Add(new TextBlock
            {
                Text = "⚠️ Beta — not fully tested\n\nThis tool has not been validated across all ADFS configurations. Test in a non-production environment first and verify results manually.",
                TextWrapping = TextWrapping.Wrap
            });
            content.Children.Add(new TextBlock
            {
                Text = "🔑 Admin credentials required\n\nThe account must be a domain administrator or have ADFS administration rights. Standard user accounts cannot import certificates, bind ADFS roles, or restart the ADFS service.",
                TextWrapping = TextWrapping.Wrap
            });
            content.Children.Add(new TextBlock
            {
                Text = "🔄 How it works\n\n" +
                    "1. Connects to your ADFS server (locally or via SSH).\n" +
                    "2. Transfers the PFX file if deploying remotely.\n" +
                    "3. Runs a PowerShell script to import the certificate and bind it to selected ADFS roles.\n" +
                    "4. Optionally restarts the ADFS service.\n" +
                    "5. Cleans up temporary files.",
                TextWrapping = TextWrapping.Wrap
            });
            content.Children.Add(checkBox);

            var dialog = new ContentDialog
            {
                Title = "ADFS Deployment — Beta",
                Content = content,
                CloseButtonText = "Got It",
                XamlRoot = this.XamlRoot,
                RequestedTheme = ElementTheme.Dark
            };

            // Because the dialog is awaited, the checkbox is read and local ADFS detection starts
            // only after the user closes it.
            await dialog.ShowAsync();

            // IsChecked is a nullable bool, so only an explicit true saves the dismissal.
            if (checkBox.IsChecked == true)
            {
                PRISM.Services.AppSettings.Set("AdfsBetaDisclaimerDismissed", "true");
            }
        }

        await ViewModel.DetectLocalAdfsAsync();
    }

    private async void TestConnection_Click(object sender, RoutedEventArgs e)
    {
        // Hiding the bar first keeps a stale result from showing while the command runs; a new
        // StatusMessage reopens it through ShowStatus.
        StatusBar.IsOpen = false;
        await ViewModel.TestConnectionCommand.ExecuteAsync(null);
    }

    private async void Deploy_Click(object sender, RoutedEventArgs e)
    {
        StatusBar.IsOpen = false;
        await ViewModel.DeployCertCommand.ExecuteAsync(null);
    }

    private async void BrowsePfx_Click(object sender, RoutedEventArgs e)
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary
        };
        picker.FileTypeFilter.Add(".pfx");
        picker.FileTypeFilter.Add(".p12");

        // In a desktop WinUI app, the picker must be tied to the main window's handle before it
        // can be shown.
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

        var file = await picker.PickSingleFileAsync();
        // A cancelled picker returns null, which leaves the previous path unchanged.
        if (file != null)
        {
            ViewModel.PfxFilePath = file.Path;
            // The text box is set directly in addition to the view model property.
            PfxFileBox.Text = file.Path;
        }
    }

    private async void BrowseSshKey_Click(object sender, RoutedEventArgs e)
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder
        };
        // A filter of "*" allows any file, since key files have no fixed extension.
        picker.FileTypeFilter.Add("*");

        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

        var file = await picker.PickSingleFileAsync();
        if (file != null)
        {
            ViewModel.SshKeyPath = file.Path;
            SshKeyFileBox.Text = file.Path;
        }
    }

    private void ShowStatus(bool success, string message)
    {
        // Maps the flag onto severity and title: true gives Success/"Success", and false gives
        // Error/"Error".
        StatusBar.Severity = success ? InfoBarSeverity.Success : InfoBarSeverity.Error;
        StatusBar.Title = success ? "Success" : "Error";
        StatusBar.Message = message;
        StatusBar.IsOpen = true;
    }
}
