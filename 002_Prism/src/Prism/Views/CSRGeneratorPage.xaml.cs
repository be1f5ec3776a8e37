/*
 * Code-behind for a WinUI page that collects key settings, generates a certificate signing
 * request, and then offers to track the result. Radio and combo handlers write the chosen key
 * type, size and curve into the page's own view model, and Generate runs its command. Results come
 * back only through that view model's PropertyChanged: success opens an inventory prompt, while
 * other status changes refresh the InfoBar. The form stays hidden behind an overlay until the
 * app-wide view model has a save directory, which the page watches only while it is navigated to.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using PRISM.ViewModels;
using System;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace PRISM.Views;

public sealed partial class CSRGeneratorPage : Page
{
    /// <summary>
    /// Created once per page instance, so choices and results last across navigations as long as
    /// the page object is kept.
    /// </summary>
    private CSRGeneratorViewModel ViewModel { get; } = new();

    public CSRGeneratorPage()
    {
        InitializeComponent();
        // A status change that arrives while IsSuccess is true is not shown in the InfoBar,
        // because on success the dialog takes its place. The dialog task is discarded, so the
        // handler returns at once.
        ViewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(CSRGeneratorViewModel.IsSuccess) && ViewModel.IsSuccess)
                _ = ShowInventoryPromptAsync();
            else if (args.PropertyName == nameof(CSRGeneratorViewModel.StatusMessage) && !ViewModel.IsSuccess)
                UpdateStatusBar();
        };
    }

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Re-read on every arrival because the directory may have been set or cleared while the
        // page was not listening.
        UpdateWorkingDirState();
        // Paired with the removal in OnNavigatedFrom, so repeated visits do not stack handlers on
        // the long-lived app view model.
        App.ViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
    }

    protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        App.ViewModel.PropertyChanged -= OnMainViewModelPropertyChanged;
    }

    private void OnMainViewModelPropertyChanged(object? sender,
        System.ComponentModel.PropertyChangedEventArgs args)
    {
        // TryEnqueue moves the visibility update onto this page's UI queue, whichever thread
        // raised the event.
        if (args.PropertyName == nameof(MainViewModel.HasSaveDirectory))
            DispatcherQueue.TryEnqueue(UpdateWorkingDirState);
    }

    private void UpdateWorkingDirState()
    {
        var hasDir = App.ViewModel.HasSaveDirectory;
        // The form and the overlay always get opposite visibility, so exactly one of them is
        // shown.
        MainContent.Visibility         = hasDir ? Visibility.Visible : Visibility.Collapsed;
        NoWorkingDirOverlay.Visibility = hasDir ? Visibility.Collapsed : Visibility.Visible;
    }

    private async void SetWorkingDir_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FolderPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { "*" },
        };
        // In a desktop WinUI app the picker has to be tied to a window handle before it can be
        // shown.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
        var folder = await picker.PickSingleFolderAsync();
        // A cancelled picker returns null and leaves the current directory as it was.
        if (folder is not null) App.ViewModel.SaveDirectory = folder.Path;
    }

    private void BackToHome_Click(object sender, RoutedEventArgs e) =>
        App.MainWindow.NavigateTo("home");

    private void RSA_Checked(object sender, RoutedEventArgs e)
    {
    ViewModel.KeyType = "RSA";
        // Checked can fire while the XAML is still loading, before the named panels are assigned,
        // so the panels are null-checked.
        if (RsaPanel != null) RsaPanel.Visibility = Visibility.Visible;
        if (EccPanel != null) EccPanel.Visibility = Visibility.Collapsed;
    }

    private void ECC_Checked(object sender, RoutedEventArgs e)
    {
    ViewModel.KeyType = "ECC";
        if (RsaPanel != null) RsaPanel.Visibility = Visibility.Collapsed;
        if (EccPanel != null) EccPanel.Visibility = Visibility.Visible;
    }

    private void RsaSize_Changed(object sender, SelectionChangedEventArgs e)
    {
        // The size comes from the item's Tag. For example, Tag "4096" sets KeySize to 4096, while
        // a missing or non-numeric Tag leaves the previous size.
        if (RsaSizeCombo.SelectedItem is ComboBoxItem item && item.Tag is string s && int.TryParse(s, out var n))
            ViewModel.KeySize = n;
    }

    private void EccCurve_Changed(object sender, SelectionChangedEventArgs e)
    {
        // The curve name is passed through exactly as it appears in the selected item's Tag.
        if (EccCurveCombo.SelectedItem is ComboBoxItem item && item.Tag is string s)
            ViewModel.EccCurve = s;
    }

    private async void Generate_Click(object sender, RoutedEventArgs e)
    {
        // The outcome is not returned here; it arrives through the IsSuccess and StatusMessage
        // change notifications wired up in the constructor.
        await ViewModel.GenerateCommand.ExecuteAsync(null);
    }

    private void UpdateStatusBar()
    {
        // An empty or null message closes the bar instead of showing an empty one.
        if (string.IsNullOrEmpty(ViewModel.StatusMessage))
        {
            StatusBar.IsOpen = false;
            return;
        }
        // With IsSuccess false, the bar shows as an Error InfoBar titled "Error" with the message
        // as its body.
        StatusBar.Severity = ViewModel.IsSuccess
            ? InfoBarSeverity.Success
            : InfoBarSeverity.Error;
        StatusBar.Title   = ViewModel.IsSuccess ? "Done" : "Error";
        StatusBar.Message = ViewModel.StatusMessage;
        StatusBar.IsOpen  = true;
    }

    private async Task ShowInventoryPromptAsync()
    {
        // Closes any earlier status so it does not sit behind the dialog.
        StatusBar.IsOpen = false;
        // The text is copied into a local variable once, so the copy button and the displayed text
        // use the same CSR even if the view model changes later.
        string csrText = ViewModel.LastCsrText!;

        var copyBtn = new Button { Content = "Copy CSR", HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new Thickness(0, 0, 0, 4) };
        copyBtn.Click += (_, _) =>
        {
            var dp = new Windows.ApplicationModel.DataTransfer.DataPackage();
            dp.SetText(csrText);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dp);
            copyBtn.Content = "Copied!";
            // After two seconds the label goes back to "Copy CSR". The continuation runs off the
            // UI thread, so the change is queued back to the dispatcher.
            _ = Task.Delay(2000).ContinueWith(_ =>
                DispatcherQueue.TryEnqueue(() => copyBtn.Content = "Copy CSR"));
        };

        // Starts collapsed; the dialog's Loaded handler expands it, so the CSR is visible when the
        // dialog opens.
        var csrSection = new StackPanel { Spacing = 0, Visibility = Microsoft.UI.Xaml.Visibility.Collapsed, Margin = new Thickness(0, 8, 0, 0) };
        csrSection.Children.Add(new TextBlock { Text = "CSR — submit this to your Certificate Authority:", FontSize = 12, Opacity = 0.7, Margin = new Thickness(0, 0, 0, 6) });
        csrSection.Children.Add(new Border
        {
            CornerRadius    = new CornerRadius(6),
            BorderThickness = new Thickness(1),
            BorderBrush     = new SolidColorBrush(Windows.UI.Color.FromArgb(48, 255, 255, 255)),
            Background      = new SolidColorBrush(Windows.UI.Color.FromArgb(32, 0, 0, 0)),
            Padding         = new Thickness(0),
            Margin          = new Thickness(0, 0, 0, 6),
            Child = new StackPanel
            {
                Children =
                {
                    copyBtn,
                    new ScrollViewer
                    {
                        Content = new TextBlock
                        {
                            Text                 = csrText,
                            FontFamily           = new FontFamily("Consolas"),
                            FontSize             = 10,
                            IsTextSelectionEnabled = true,
                            TextWrapping         = TextWrapping.Wrap,
                            Opacity              = 0.9,
                        },
                        MaxHeight = 180,
                        Padding   = new Thickness(10),
                    },
                }
            }
        });

        var toggleBtn = new Button
        {
            Content             = ">>",
            FontFamily          = new FontFamily("Consolas"),
            HorizontalAlignment = HorizontalAlignment.Right,
            Padding             = new Thickness(10, 4, 10, 4),
        };
        // Each click flips the section. "<<" means the section is shown and ">>" means it is
        // hidden.
        toggleBtn.Click += (_, _) =>
        {
            bool collapsed = csrSection.Visibility == Microsoft.UI.Xaml.Visibility.Collapsed;
            csrSection.Visibility = collapsed ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            toggleBtn.Content     = collapsed ? "<<" : ">>";
        };

        var titleRow = new Grid();
        // The star column takes the remaining width, so a long common name is trimmed with an
        // ellipsis and the toggle stays in view.
        titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star) });
        titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = Microsoft.UI.Xaml.GridLength.Auto });
        var titleText = new TextBlock
        {
            Text = $"CSR Generated — {ViewModel.LastCn}",
            Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["SubtitleTextBlockStyle"],
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetColumn(titleText, 0);
        Grid.SetColumn(toggleBtn, 1);
        titleRow.Children.Add(titleText);
        titleRow.Children.Add(toggleBtn);

        var dialogContent = new StackPanel { Spacing = 10, MinWidth = 420 };
        dialogContent.Children.Add(new TextBlock
        {
            Text = "CSR and private key saved to your working directory.",
            TextWrapping = TextWrapping.Wrap,
        });
        dialogContent.Children.Add(new TextBlock
        {
            Text = "Would you like to track this certificate's lifecycle in your inventory?",
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.7,
        });
        dialogContent.Children.Add(csrSection);

        ContentDialog dialog = new()
        {
            Title               = titleRow,
            Content             = dialogContent,
            PrimaryButtonText   = "Track in Inventory",
            CloseButtonText     = "Skip",
            DefaultButton       = ContentDialogButton.Primary,
            XamlRoot            = XamlRoot,
            RequestedTheme      = ElementTheme.Dark
        };
        // Sets both the visibility and the toggle label, so the first click hides the section as
        // the label suggests.
        dialog.Loaded += (_, _) => { csrSection.Visibility = Microsoft.UI.Xaml.Visibility.Visible; toggleBtn.Content = "<<"; };
        var result = await dialog.ShowAsync();

        // Skip or any other dismissal returns a non-Primary result, and nothing is tracked.
        if (result == ContentDialogResult.Primary)
        {
            ViewModel.TrackInInventory();

            // Show the pending-cert setup dialog only if we actually saved an entry
            if (ViewModel.LastPendingEntryId.HasValue)
            {
                // A null common name is passed on as an empty string.
                PendingCertDialog pendingDialog = new(
                    ViewModel.LastPendingEntryId.Value,
                    ViewModel.LastCsrText,
                    ViewModel.LastCn ?? string.Empty,
                    ViewModel.LastKeyPath,
                    ViewModel.VaultAvailable)
                {
                    XamlRoot = XamlRoot,
                    RequestedTheme = ElementTheme.Dark,
                };
                await pendingDialog.ShowAsync();
            }
        }
    }
}
