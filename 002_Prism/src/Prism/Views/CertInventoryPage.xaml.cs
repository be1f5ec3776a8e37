/*
 * Code-behind for the certificate inventory page, driving a list held by an InventoryViewModel and
 * building its dialogs in code rather than markup. Imports flow from a file picker into the view
 * model's pending items, then through a checkbox selection dialog and a per-certificate renewal
 * check before the view model confirms them. CSR imports skip that path: they add a pending entry
 * to InventoryStore directly and open PendingCertDialog. The detail dialog lists an entry's
 * fields, tracked files, archived files and vault actions. Because only one ContentDialog can be
 * open, errors from buttons inside it are staged in a shared field and shown after it closes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;
using PRISM.Models;
using PRISM.Services;
using PRISM.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRISM.Views;

public sealed partial class CertInventoryPage : Page
{
    /// <summary>
    /// Each page instance creates its own view model, and every handler below reads and writes this
    /// one object.
    /// </summary>
    private InventoryViewModel ViewModel { get; } = new();

    public CertInventoryPage()
    {
        InitializeComponent();
        // Keeps the count label, alert bar and Edit button text in step with the view model,
        // whatever changes those properties.
        ViewModel.PropertyChanged += (_, args) =>
        {
            // A change to either count recomputes both the label and the alert message, since
            // UpdateCountLabel sets both.
            if (args.PropertyName is nameof(InventoryViewModel.TotalCount)
                or nameof(InventoryViewModel.AlertCount))
                UpdateCountLabel();
            if (args.PropertyName == nameof(InventoryViewModel.IsEditing))
                EditButton.Content = ViewModel.IsEditing ? "Done" : "Edit";
        };
        // Sets the label once from the view model's starting values, before any PropertyChanged
        // event has fired.
        UpdateCountLabel();
        // The list is reloaded on each Loaded event, not in the constructor, so the data is read
        // when the page is actually shown.
        Loaded += (_, _) => ViewModel.Reload();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Only a boxed true turns on read-only mode; a null parameter, false or any non-bool value
        // leaves the page editable.
        bool readOnly = e.Parameter is bool b && b;
        ViewModel.IsReadOnly = readOnly;
        // In read-only mode all three import entry points are hidden and the banner is opened;
        // nothing here shows them again when readOnly is false.
        if (readOnly)
        {
            ImportButton.Visibility     = Visibility.Collapsed;
            ImportCSRButton.Visibility  = Visibility.Collapsed;
            EmptyImportButton.Visibility = Visibility.Collapsed;
            ReadOnlyBanner.IsOpen       = true;
        }
    }

    /// <summary>
    /// Builds the header text from TotalCount, for example 0 gives "No certificates tracked", 1
    /// gives "1 certificate" and 7 gives "7 certificates".
    /// </summary>
    private void UpdateCountLabel()
    {
        CountLabel.Text = ViewModel.TotalCount switch
        {
            0 => "No certificates tracked",
            1 => "1 certificate",
            var n => $"{n} certificates"
        };
        // With an AlertCount of 3 the bar reads "3 certificate(s) expiring soon or already
        // expired."; at zero the message is emptied.
        AlertBar.Message = ViewModel.AlertCount > 0
            ? $"{ViewModel.AlertCount} certificate(s) expiring soon or already expired."
            : string.Empty;
    }

    // ── Toolbar ───────────────────────────────────────────────────────

    private void EditButton_Click(object sender, RoutedEventArgs e)
    {
        // Flips edit mode; the PropertyChanged handler also updates the button text, so both paths
        // end with the same label.
        ViewModel.IsEditing = !ViewModel.IsEditing;
        EditButton.Content  = ViewModel.IsEditing ? "Done" : "Edit";
    }

    /// <summary>
    /// Async void because it is an event handler; exceptions not caught here are not returned to
    /// any caller.
    /// </summary>
    private async void Import_Click(object sender, RoutedEventArgs e)
    {
        // Allows several certificate formats plus .csv in one pick, and each chosen path is passed
        // to the view model to parse.
        var picker = new Windows.Storage.Pickers.FileOpenPicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { ".cer", ".crt", ".pem", ".der", ".cert", ".csv" }
        };
        // A desktop WinUI app has to give the picker the main window's handle before showing it,
        // otherwise the picker call fails.
        WinRT.Interop.InitializeWithWindow.Initialize(
            picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));

        var files = await picker.PickMultipleFilesAsync();
        // Cancelling the picker returns no files, and the method stops before touching the view
        // model.
        if (files is null || files.Count == 0) return;

        // PrepareImportAsync fills PendingItems or sets HasError and ErrorMessage, which the next
        // steps check in that order.
        await ViewModel.PrepareImportAsync(files.Select(f => f.Path));

        // An error ends the import after the dialog, so the selection dialog is never shown for a
        // failed parse.
        if (ViewModel.HasError)
        {
            ContentDialog errDialog = new()
            {
                Title          = "Import Error",
                Content        = ViewModel.ErrorMessage,
                CloseButtonText = "OK",
                XamlRoot       = this.XamlRoot
            };
            await errDialog.ShowAsync();
            return;
        }

        // If parsing found no certificates, no dialog opens and nothing is added.
        if (ViewModel.PendingItems.Count > 0)
            await ShowImportSelectionAsync();
    }

    /// <summary>
    /// Imports a certificate signing request as a pending inventory entry, optionally paired with a
    /// private key file.
    /// </summary>
    private async void ImportCSR_Click(object sender, RoutedEventArgs e)
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { ".csr", ".pem", ".req" }
        };
        WinRT.Interop.InitializeWithWindow.Initialize(
            picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));

        var csrFile = await picker.PickSingleFileAsync();
        if (csrFile is null) return;

        string commonName;
        try
        {
            // Parsing runs on a background thread so the UI stays responsive; only the first
            // element of the returned tuple is used here.
            var (cn, _, _, _) = await Task.Run(() =>
                CertificateService.ParseCSRInfo(csrFile.Path));
            // When the CSR has no common name, the file name is used, so "server.csr" becomes
            // "server".
            commonName = string.IsNullOrEmpty(cn)
                ? System.IO.Path.GetFileNameWithoutExtension(csrFile.Path)
                : cn;
        }
        catch (Exception ex)
        {
            // A parse failure is shown and the method returns before any entry is created or
            // stored.
            ContentDialog errDialog = new()
            {
                Title           = "Import Error",
                Content         = $"Could not parse CSR: {ex.Message}",
                CloseButtonText = "OK",
                XamlRoot        = this.XamlRoot,
                RequestedTheme  = ElementTheme.Dark
            };
            await errDialog.ShowAsync();
            return;
        }

        ContentDialog optionDialog = new()
        {
            Title              = "Private Key (Optional)",
            Content            = "Do you have the matching private key file?",
            PrimaryButtonText  = "Select Key File…",
            CloseButtonText    = "Skip",
            XamlRoot           = this.XamlRoot,
            RequestedTheme     = ElementTheme.Dark
        };
        string? privateKeyPath = null;
        // Only the primary button opens the key picker; Skip or closing the dialog leaves
        // privateKeyPath null.
        if (await optionDialog.ShowAsync() == ContentDialogResult.Primary)
        {
            var keyPicker = new Windows.Storage.Pickers.FileOpenPicker
            {
                SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
                FileTypeFilter = { ".pem", ".key" }
            };
            WinRT.Interop.InitializeWithWindow.Initialize(
                keyPicker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
            var keyFile = await keyPicker.PickSingleFileAsync();
            // Cancelling the key picker also leaves privateKeyPath null, the same as skipping.
            privateKeyPath = keyFile?.Path;
        }

        // A missing key is stored as an empty string, while the dialog below is still given the
        // null value.
        InventoryEntry entry = InventoryEntry.CreatePending(
            commonName, csrFile.Path,
            privateKeyPath ?? string.Empty);
        // The entry is saved and the list reloaded before the dialog opens, so the pending entry
        // exists even if that dialog is dismissed.
        InventoryStore.AddEntry(entry);
        ViewModel.Reload();

        // The CSR text is read on a background thread; any read error gives an empty string
        // instead of stopping the flow.
        string csrPem = await Task.Run(() =>
        {
            try { return System.IO.File.ReadAllText(csrFile.Path); }
            catch { return string.Empty; }
        });
        // The vault counts as usable only when it is both set up and unlocked, and the dialog
        // receives that single flag.
        bool vaultActive = VaultService.Instance.IsVaultInitialized &&
                           VaultService.Instance.IsUnlocked;
        // The dialog receives the stored entry's Id, which ties what it does back to the entry
        // just added.
        await new PendingCertDialog(entry.Id, csrPem,
                commonName, privateKeyPath, vaultActive)
            { XamlRoot = this.XamlRoot, RequestedTheme = ElementTheme.Dark }.ShowAsync();
    }

    /// <summary>
    /// Lets the user choose which parsed certificates to add and whether to keep only metadata or
    /// encrypt them in the vault.
    /// </summary>
    private async Task ShowImportSelectionAsync()
    {
        // Works on a copy of PendingItems, so clearing or changing the view model's list later
        // does not affect the rows built here.
        var items = ViewModel.PendingItems.ToList();

        // Pairs each row's checkbox with its item, and the final selection is read from these
        // pairs.
        var checkBoxes = new List<(CheckBox cb, PendingImportItem item)>();
        var rows = new StackPanel { Spacing = 2 };

        var distinctFiles = items.Select(i => i.FileName).Distinct().ToList();
        // One distinct source file shows its name; three files holding seven certificates show "3
        // files · 7 certificates found".
        string fileNameLabel = distinctFiles.Count == 1
            ? distinctFiles[0]
            : $"{distinctFiles.Count} files · {items.Count} certificate{(items.Count == 1 ? "" : "s")} found";

        foreach (var item in items)
        {
            // Each row has four columns: checkbox and expiry sized to content, a fixed 90-pixel
            // role column, and the name column taking the rest.
            var rowGrid = new Grid
            {
                ColumnSpacing = 10,
                Padding       = new Thickness(4, 5, 4, 5)
            };
            rowGrid.ColumnDefinitions.Add(
                new ColumnDefinition { Width = GridLength.Auto });
            rowGrid.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(90) });
            rowGrid.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(
                new ColumnDefinition { Width = GridLength.Auto });

            // Every row starts checked, so the primary button and the select link start in their
            // "all selected" state.
            var cb = new CheckBox { IsChecked = true, MinWidth = 0, VerticalAlignment = VerticalAlignment.Center };
            var roleText = new TextBlock
            {
                Text       = item.RoleLabel,
                FontSize   = 11,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                Foreground = RoleBrush(item.RoleLabel),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming      = TextTrimming.CharacterEllipsis
            };
            string cn = string.IsNullOrEmpty(item.Details.CommonName)
                ? "(no common name)" : item.Details.CommonName;
            // Shows the issuer's common name when there is one, otherwise the full issuer string.
            string issuer = item.Details.IssuerCN.Length > 0
                ? item.Details.IssuerCN : item.Details.Issuer;
            var cnStack = new StackPanel { Spacing = 2 };
            cnStack.Children.Add(new TextBlock
            {
                Text         = cn,
                FontWeight   = Microsoft.UI.Text.FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            cnStack.Children.Add(new TextBlock
            {
                Text       = issuer,
                FontSize   = 11,
                Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray),
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            // A missing ValidUntil reads "Unknown", and the colour follows the item's expiry
            // status through ExpiryBrush.
            var expiryText = new TextBlock
            {
                Text       = item.Details.ValidUntil?.ToString("MMM dd, yyyy") ?? "Unknown",
                FontSize   = 11,
                Foreground = ExpiryBrush(item.ExpiryStatus),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(cb,      0);
            Grid.SetColumn(roleText, 1);
            Grid.SetColumn(cnStack,  2);
            Grid.SetColumn(expiryText, 3);
            rowGrid.Children.Add(cb);
            rowGrid.Children.Add(roleText);
            rowGrid.Children.Add(cnStack);
            rowGrid.Children.Add(expiryText);

            rows.Children.Add(rowGrid);
            checkBoxes.Add((cb, item));
        }

        // The label starts as "Deselect All" because every checkbox starts checked; UpdateCount
        // switches it later.
        var selectAllBtn = new HyperlinkButton
        {
            Content = "Deselect All",
            Padding = new Thickness(0),
            FontSize = 12
        };

        var filesHeader = new StackPanel { Spacing = 4 };
        filesHeader.Children.Add(new TextBlock
        {
            Text       = fileNameLabel,
            FontSize   = 12,
            Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray)
        });
        filesHeader.Children.Add(selectAllBtn);

        // Encryption needs the vault both set up and unlocked; the hint names whichever of these
        // is missing.
        bool vaultOperational = VaultService.Instance.IsVaultInitialized &&
                                VaultService.Instance.IsUnlocked;
        // The hint is only shown when the vault is not operational, so a set-up vault here means
        // it is locked.
        string vaultSetupHint = !VaultService.Instance.IsVaultInitialized
            ? "Set up vault in Settings first"
            : "Vault is locked — unlock in Settings";
        // Captured by the radio handlers and read after the dialog closes; false matches the
        // metadata option being checked first.
        bool useVault = false;

        var metaOnlyRadio = new RadioButton
        {
            Content   = "Metadata Only",
            IsChecked = true,
            Margin    = new Thickness(0, 0, 0, 0)
        };
        var metaOnlyHint = new TextBlock
        {
            Text       = "Track certificate details only. No files are stored or copied into the app. The source file remains in its original location.",
            FontSize   = 11,
            Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray),
            TextWrapping = TextWrapping.Wrap,
            Margin     = new Thickness(20, 0, 0, 0)
        };
        // The vault option is disabled rather than hidden when the vault is unusable, and its
        // tooltip explains why.
        var vaultRadio = new RadioButton
        {
            Content  = "Encrypt in Vault",
            IsEnabled = vaultOperational,
            Margin   = new Thickness(0, 6, 0, 0)
        };
        if (!vaultOperational)
            ToolTipService.SetToolTip(vaultRadio, vaultSetupHint);

        var vaultHint = new TextBlock
        {
            Text       = "Encrypt and store the certificate file inside the PRISM vault.",
            FontSize   = 11,
            Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray),
            TextWrapping = TextWrapping.Wrap,
            Margin     = new Thickness(20, 0, 0, 0)
        };

        metaOnlyRadio.Checked += (_, _) => useVault = false;
        vaultRadio.Checked    += (_, _) => useVault = true;

        var storagePanel = new StackPanel { Spacing = 2, Margin = new Thickness(0, 4, 0, 0) };
        storagePanel.Children.Add(new TextBlock
        {
            Text       = "STORAGE MODE",
            FontSize   = 10,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray),
            Margin     = new Thickness(0, 0, 0, 4)
        });
        storagePanel.Children.Add(metaOnlyRadio);
        storagePanel.Children.Add(metaOnlyHint);
        storagePanel.Children.Add(vaultRadio);
        // An operational vault gets its description; otherwise the setup or unlock hint is shown
        // in its place, in a warning colour.
        if (vaultOperational)
        {
            storagePanel.Children.Add(vaultHint);
        }
        else
        {
            var vaultUnavailable = new TextBlock
            {
                Text       = vaultSetupHint,
                FontSize   = 11,
                Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 197, 61)),
                Margin     = new Thickness(20, 0, 0, 0)
            };
            storagePanel.Children.Add(vaultUnavailable);
        }

        var dialogContent = new StackPanel { Spacing = 8, MinWidth = 540 };
        dialogContent.Children.Add(filesHeader);
        dialogContent.Children.Add(new Border
        {
            Height     = 1,
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(48, 255, 255, 255))
        });
        // The certificate list scrolls once it is taller than 280 pixels, which keeps the storage
        // options visible for large imports.
        dialogContent.Children.Add(
            new ScrollViewer { Content = rows, MaxHeight = 280 });
        dialogContent.Children.Add(new Border
        {
            Height     = 1,
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(48, 255, 255, 255))
        });
        dialogContent.Children.Add(storagePanel);

        ContentDialog dialog = new()
        {
            Title              = "Select Certificates to Track",
            Content            = dialogContent,
            PrimaryButtonText  = $"Add {items.Count} to Inventory",
            CloseButtonText    = "Cancel",
            DefaultButton      = ContentDialogButton.Primary,
            XamlRoot           = this.XamlRoot,
            RequestedTheme     = ElementTheme.Dark
        };

        // Recounts the checked boxes after every change: with 5 rows and 2 checked, the button
        // reads "Add 2 to Inventory" and the link reads "Select All".
        void UpdateCount()
        {
            int selected = checkBoxes.Count(x => x.cb.IsChecked == true);
            dialog.PrimaryButtonText  = $"Add {selected} to Inventory";
            // With nothing checked, the primary button is disabled, so the import cannot be
            // confirmed empty.
            dialog.IsPrimaryButtonEnabled = selected > 0;
            selectAllBtn.Content = selected == items.Count ? "Deselect All" : "Select All";
        }

        // Both events are needed because checking and unchecking raise separate events, and each
        // must refresh the count.
        foreach (var (cb, _) in checkBoxes)
        {
            cb.Checked   += (_, _) => UpdateCount();
            cb.Unchecked += (_, _) => UpdateCount();
        }
        // If any box is unchecked, all are checked; when all are already checked, all are cleared.
        // Each change raises its checkbox event, so UpdateCount runs.
        selectAllBtn.Click += (_, _) =>
        {
            bool selectAll = checkBoxes.Count(x => x.cb.IsChecked == true) < items.Count;
            foreach (var (cb, _) in checkBoxes)
                cb.IsChecked = selectAll;
        };

        // Only the primary button imports; Cancel or closing the dialog discards every pending
        // item.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            var toImport = checkBoxes
                .Where(x => x.cb.IsChecked == true)
                .Select(x => x.item)
                .ToList();
            // The selection dialog has closed by now, so the renewal dialogs opened next are not
            // nested inside it.
            await ProcessImportWithRenewalCheckAsync(toImport, useVault);
        }
        else
        {
            ViewModel.PendingItems.Clear();
        }
    }

    /// <summary>
    /// Splits the chosen items into renewals of existing entries and new entries, asking the user
    /// about each possible renewal one at a time.
    /// </summary>
    private async Task ProcessImportWithRenewalCheckAsync(
        IEnumerable<PendingImportItem> items, bool useVault = false)
    {
        var newItems = new List<PendingImportItem>();

        foreach (var item in items)
        {
            // An inventory entry is built from each item first so the store can search for a match
            // against it.
            var entry     = InventoryEntry.FromCertDetails(item.Details, item.FileName);
            var candidate = InventoryStore.FindRenewalCandidate(entry);

            // A match gets its own dialog, awaited before the next item, because only one
            // ContentDialog can be open at a time.
            if (candidate != null)
            {
                ContentDialog renewalDialog = new()
                {
                    Title              = "Certificate Renewal Detected",
                    Content            = $"\"{entry.CommonName}\" already exists in inventory " +
                                         $"with a different serial number.\n\n" +
                                         $"Update the existing entry (preserves your tags and notes) " +
                                         $"or add as a separate entry?",
                    PrimaryButtonText  = "Update Existing",
                    SecondaryButtonText = "Add Separately",
                    CloseButtonText    = "Skip",
                    DefaultButton      = ContentDialogButton.Primary,
                    XamlRoot           = this.XamlRoot,
                    RequestedTheme     = ElementTheme.Dark
                };

                var result = await renewalDialog.ShowAsync();
                // Update Existing applies the renewal at once; Add Separately queues the item as
                // new; Skip or closing drops the item.
                if (result == ContentDialogResult.Primary)
                    ViewModel.ApplyRenewal(item, candidate);
                else if (result == ContentDialogResult.Secondary)
                    newItems.Add(item);
            }
            else
            {
                newItems.Add(item);
            }
        }

        // All new items go to ConfirmImport in one call with the chosen storage mode, and the call
        // is skipped when none remain.
        if (newItems.Count > 0)
            ViewModel.ConfirmImport(newItems, useVault);
        // Pending items are cleared whatever the outcome, so the next import starts empty.
        ViewModel.PendingItems.Clear();
    }

    /// <summary>
    /// Colours the role label by exact text: "Root" and "Intermediate" get their own colours, and
    /// any other role gets one fixed colour.
    /// </summary>
    private static SolidColorBrush RoleBrush(string role) => role switch
    {
        "Root"         => new SolidColorBrush(Microsoft.UI.Colors.Orange),
        "Intermediate" => new SolidColorBrush(Microsoft.UI.Colors.Gold),
        _              => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 77, 143, 255))
    };

    /// <summary>
    /// Only ExpiringSoon and Expired are highlighted; every other status is gray.
    /// </summary>
    private static SolidColorBrush ExpiryBrush(ExpiryStatus status) => status switch
    {
        ExpiryStatus.ExpiringSoon => new SolidColorBrush(Microsoft.UI.Colors.Gold),
        ExpiryStatus.Expired      => new SolidColorBrush(Microsoft.UI.Colors.Tomato),
        _                         => new SolidColorBrush(Microsoft.UI.Colors.Gray)
    };

    /// <summary>
    /// Writes the view model's CSV text to the chosen file, replacing any existing content.
    /// </summary>
    private async void ExportCsv_Click(object sender, RoutedEventArgs e)
    {
        var picker = new Windows.Storage.Pickers.FileSavePicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
            SuggestedFileName      = "PRISM-Inventory"
        };
        picker.FileTypeChoices.Add("CSV File", new List<string> { ".csv" });
        WinRT.Interop.InitializeWithWindow.Initialize(
            picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        var file = await picker.PickSaveFileAsync();
        // Cancelling the save picker writes nothing.
        if (file is null) return;
        try
        {
            await System.IO.File.WriteAllTextAsync(file.Path, ViewModel.ExportCsv());
        }
        catch (Exception ex)
        {
            // A locked or read-only target is reported instead of ending the app.
            ContentDialog errDialog = new()
            {
                Title           = "Export Failed",
                Content         = ex.Message,
                CloseButtonText = "OK",
                XamlRoot        = this.XamlRoot,
                RequestedTheme  = ElementTheme.Dark
            };
            await errDialog.ShowAsync();
        }
    }

    /// <summary>
    /// The delete button carries its row's entry in Tag; any other sender or tag is ignored.
    /// </summary>
    private void DeleteRow_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: InventoryEntry entry })
            ViewModel.Delete(entry);
    }

    /// <summary>
    /// Opening details is blocked in edit mode, so row clicks there do not open a dialog.
    /// </summary>
    private async void InventoryList_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (ViewModel.IsEditing) return;
        if (e.ClickedItem is not InventoryEntry entry) return;
        await ShowDetailAsync(entry);
    }

    /// <summary>
    /// Builds a read-only detail view of one entry in code and shows it in a scrolling dialog
    /// capped at 560 pixels.
    /// </summary>
    private async Task ShowDetailAsync(InventoryEntry entry)
    {
        var panel = new StackPanel { Spacing = 16 };

        // User metadata — shown first
        if (entry.Tags.Count > 0 || entry.Notes.Length > 0)
        {
            // Appends a labelled value to the panel; an empty value shows a dash so the row keeps
            // its place.
            void AddMetaRow(string label, string value)
            {
                var row = new StackPanel { Spacing = 3 };
                row.Children.Add(new TextBlock
                {
                    Text = label, FontSize = 11,
                    Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray)
                });
                row.Children.Add(new TextBlock
                {
                    Text = value.Length > 0 ? value : "—",
                    TextWrapping = TextWrapping.Wrap, FontSize = 13
                });
                panel.Children.Add(row);
            }
            // Tags and notes are added separately, so an entry with notes and no tags shows only
            // the Notes row.
            if (entry.Tags.Count > 0)
                AddMetaRow("Tags", entry.TagsFormatted);
            if (entry.Notes.Length > 0)
                AddMetaRow("Notes", entry.Notes);

            panel.Children.Add(new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Windows.UI.Color.FromArgb(64, 255, 255, 255))
            });
        }

        // Same layout as the metadata rows, used for the fixed certificate fields that are always
        // listed.
        void AddRow(string label, string value)
        {
            var row = new StackPanel { Spacing = 3 };
            row.Children.Add(new TextBlock
            {
                Text = label, FontSize = 11,
                Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray)
            });
            row.Children.Add(new TextBlock
            {
                Text = value.Length > 0 ? value : "—",
                TextWrapping = TextWrapping.Wrap, FontSize = 13
            });
            panel.Children.Add(row);
        }

        // Pending CSR entries get a status row first, because their certificate fields are not yet
        // known.
        if (entry.IsPending)
        {
            AddRow("Status", "Pending CSR — awaiting signed certificate");
            panel.Children.Add(new Border { Height = 1,
                Background = new SolidColorBrush(Windows.UI.Color.FromArgb(64,255,255,255)) });
        }

        AddRow("Type",                  entry.CertType);
        AddRow("Common Name",           entry.CommonName);
        panel.Children.Add(new Border { Height = 1,
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(64,255,255,255)) });
        AddRow("Subject",               entry.Subject);
        AddRow("Issuer",                entry.Issuer);
        panel.Children.Add(new Border { Height = 1,
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(64,255,255,255)) });
        // Validity dates are formatted as stored, with no time zone conversion, while Date Added
        // below is converted to local time.
        AddRow("Valid From",            entry.ValidFrom?.ToString("MMM dd, yyyy HH:mm UTC") ?? "—");
        AddRow("Valid Until",           entry.ValidUntil?.ToString("MMM dd, yyyy HH:mm UTC") ?? "—");
        AddRow("Status",                entry.ExpiryBadge);
        panel.Children.Add(new Border { Height = 1,
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(64,255,255,255)) });
        AddRow("Key",                   entry.KeyDescription);
        AddRow("Signature Algorithm",   entry.SignatureAlgorithm);
        AddRow("Serial Number",         entry.SerialNumber);
        panel.Children.Add(new Border { Height = 1,
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(64,255,255,255)) });
        AddRow("SANs",                  entry.SANsFormatted);
        AddRow("Source File",           entry.SourceFileName);
        AddRow("Date Added",            entry.DateAdded.ToLocalTime().ToString("MMM dd, yyyy"));

        // Tracked Files section
        if (entry.HasTrackedFiles || entry.HasVault)
        {
            panel.Children.Add(new Border { Height = 1,
                Background = new SolidColorBrush(Windows.UI.Color.FromArgb(64,255,255,255)) });
            panel.Children.Add(new TextBlock
            {
                Text       = "Tracked Files",
                FontSize   = 11,
                Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray)
            });

            var filesPanel = new StackPanel { Spacing = 8 };

            // Adds one tracked file row; with neither a path nor a vault slot the row is skipped.
            void AddFileRow(string label, string? path, string vaultSlot = "")
            {
                if (path is null && string.IsNullOrEmpty(vaultSlot)) return;

                var fileRow = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing     = 8
                };
                fileRow.Children.Add(new TextBlock
                {
                    Text              = label,
                    FontSize          = 12,
                    VerticalAlignment = VerticalAlignment.Center,
                    MinWidth          = 100
                });

                // Open and Copy Path only appear if the file exists when the dialog is built; a
                // path that is set but missing shows a warning instead.
                if (path is not null && System.IO.File.Exists(path))
                {
                    var openBtn = new Button { Content = "Open", Padding = new Thickness(8,4,8,4), FontSize = 11 };
                    openBtn.Click += (_, _) => TryOpenFile(path);
                    fileRow.Children.Add(openBtn);
                    var copyBtn = new Button { Content = "Copy Path", Padding = new Thickness(8,4,8,4), FontSize=11 };
                    copyBtn.Click += (_,_) =>
                    {
                        var pkg = new Windows.ApplicationModel.DataTransfer.DataPackage();
                        pkg.SetText(path);
                        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(pkg);
                    };
                    fileRow.Children.Add(copyBtn);
                }
                else if (path is not null)
                {
                    // The icon and its text share one colour, the same one used for the
                    // unavailable-vault hint in the import dialog.
                    fileRow.Children.Add(new FontIcon
                    {
                        Glyph      = "\uE7BA",
                        FontSize   = 12,
                        Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 197, 61)),
                        VerticalAlignment = VerticalAlignment.Center
                    });
                    fileRow.Children.Add(new TextBlock
                    {
                        Text      = "(file not found)",
                        FontSize  = 11,
                        Foreground = new SolidColorBrush(
                                         Windows.UI.Color.FromArgb(255, 255, 197, 61)),
                        VerticalAlignment = VerticalAlignment.Center
                    });
                }

                // The decrypt button needs a slot, a vault entry id on the entry and an unlocked
                // vault at the moment the dialog is built.
                if (!string.IsNullOrEmpty(vaultSlot) &&
                    entry.VaultEntryId.HasValue &&
                    Services.VaultService.Instance.IsUnlocked)
                {
                    var decryptBtn = new Button
                    {
                        Content = "Export (decrypt)",
                        Padding = new Thickness(8,4,8,4),
                        FontSize = 11
                    };
                    decryptBtn.Click += async (_, _) =>
                        await ExportVaultFileAsync(entry, vaultSlot, label);
                    fileRow.Children.Add(decryptBtn);
                }
                filesPanel.Children.Add(fileRow);
            }

            // Each file kind uses its own vault slot name; these names have to match the slots the
            // vault stores files under.
            AddFileRow("CSR",         entry.CsrFilePath, vaultSlot: "csr");
            AddFileRow("Private Key", entry.PrivateKeyFilePath, vaultSlot: "privateKey");
            AddFileRow("Certificate", entry.SignedCertFilePath, vaultSlot: "signedCert");
            AddFileRow("PFX",         entry.PfxFilePath, vaultSlot: "pfx");

            // The section heading is already added, and the files panel is only attached when at
            // least one row was built.
            if (filesPanel.Children.Count > 0)
                panel.Children.Add(filesPanel);
        }

        // Archived Files — listed individually with per-file open
        string saveDir    = App.ViewModel.SaveDirectory;
        // Archive lookup needs a common name and at least one of the two directories; a null save
        // directory is passed as an empty string.
        string archiveDir = App.ViewModel.ArchiveDirectory;
        if (!string.IsNullOrEmpty(entry.CommonName) &&
            (!string.IsNullOrEmpty(saveDir) || !string.IsNullOrEmpty(archiveDir)))
        {
            string archivePath = Services.ArchiveService
                .GetArchiveFolder(saveDir ?? "", entry.CommonName, archiveDir);
            // Archived files are listed only if the folder exists and holds files, sorted by file
            // name.
            if (System.IO.Directory.Exists(archivePath))
            {
                var files = System.IO.Directory.GetFiles(archivePath)
                    .OrderBy(p => System.IO.Path.GetFileName(p))
                    .ToArray();
                if (files.Length > 0)
                {
                    panel.Children.Add(new Border { Height = 1,
                        Background = new SolidColorBrush(Windows.UI.Color.FromArgb(64,255,255,255)) });
                    panel.Children.Add(new TextBlock
                    {
                        Text       = "Archived Files",
                        FontSize   = 11,
                        Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray)
                    });
                    var filesPanel = new StackPanel { Spacing = 6 };
                    foreach (string filePath in files)
                    {
                        var fileRow = new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing     = 8
                        };
                        fileRow.Children.Add(new TextBlock
                        {
                            Text              = System.IO.Path.GetFileName(filePath),
                            FontSize          = 12,
                            VerticalAlignment = VerticalAlignment.Center,
                            MinWidth          = 180,
                            TextTrimming      = TextTrimming.CharacterEllipsis
                        });
                        var openBtn = new Button
                        {
                            Content  = "Open",
                            Padding  = new Thickness(8, 4, 8, 4),
                            FontSize = 11
                        };
                        // Each button captures its own filePath from the loop, so it opens the
                        // file in its row.
                        openBtn.Click += (_, _) => TryOpenFile(filePath);
                        fileRow.Children.Add(openBtn);
                        filesPanel.Children.Add(fileRow);
                    }
                    panel.Children.Add(filesPanel);

                    var archiveBtn = new Button
                    {
                        Content  = "Open Archive Folder",
                        Padding  = new Thickness(8, 4, 8, 4),
                        FontSize = 11,
                        Margin   = new Thickness(0, 4, 0, 0)
                    };
                    // Opens the archive folder in Windows Explorer.
                    archiveBtn.Click += (_, _) =>
                        System.Diagnostics.Process.Start("explorer.exe", archivePath);
                    panel.Children.Add(archiveBtn);
                }
            }
        }

        // Enable Vault Storage — available when the entry has no tracked files and no vault encryption yet
        if (!entry.HasTrackedFiles && !entry.HasVault && !entry.IsPending &&
            VaultService.Instance.IsVaultInitialized)
        {
            // This section is shown only for non-pending entries that have neither tracked files
            // nor vault data, once the vault is set up.
            panel.Children.Add(new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Windows.UI.Color.FromArgb(64, 255, 255, 255))
            });
            panel.Children.Add(new TextBlock
            {
                Text       = "Vault Storage",
                FontSize   = 11,
                Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray)
            });
            // A locked vault shows the button disabled with a hint instead of hiding it.
            var enableBtn = new Button
            {
                Content   = VaultService.Instance.IsUnlocked
                    ? "Enable Vault Storage…"
                    : "Enable Vault Storage (unlock vault first)",
                IsEnabled = VaultService.Instance.IsUnlocked,
                Padding   = new Thickness(8, 4, 8, 4),
                FontSize  = 12
            };
            // The button stays in the open dialog, and an error from it is reported through the
            // staged error dialog.
            enableBtn.Click += async (_, _) => await EnableVaultStorageAsync(entry);
            panel.Children.Add(enableBtn);
        }

        ContentDialog dialog = new()
        {
            Title          = entry.CommonName.Length > 0 ? entry.CommonName : "Certificate Detail",
            Content        = new ScrollViewer { Content = panel, MaxHeight = 560 },
            CloseButtonText = "Close",
            XamlRoot        = this.XamlRoot,
            RequestedTheme  = ElementTheme.Dark
        };
        // Stored so a helper called from a button inside this dialog can close it and hand over an
        // error.
        _detailDialog = dialog;
        await dialog.ShowAsync();
        _detailDialog = null;
        // WinUI opens one ContentDialog at a time: an error from a button inside the detail
        // dialog closes it and is shown here, after it has closed.
        if (_detailError is { } error) { _detailError = null; await error.ShowAsync(); }
    }

    /// <summary>
    /// _detailDialog is set only while a detail dialog is open; _detailError holds at most one
    /// error, shown by ShowDetailAsync once the dialog closes.
    /// </summary>
    private ContentDialog? _detailDialog, _detailError;

    /// <summary>
    /// Encrypts a chosen certificate file into the vault under this entry and marks the entry as
    /// vault-backed.
    /// </summary>
    private async Task EnableVaultStorageAsync(InventoryEntry entry)
    {
        Windows.Storage.StorageFile? file = null;
        var picker = new Windows.Storage.Pickers.FileOpenPicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
            FileTypeFilter         = { ".cer", ".crt", ".pem", ".der" }
        };
        WinRT.Interop.InitializeWithWindow.Initialize(
            picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        // Cancelling the picker leaves the entry unchanged.
        file = await picker.PickSingleFileAsync();
        if (file is null) return;

        try
        {
            // The file is read on a background thread so large files don't block the UI.
            byte[] data = await Task.Run(() => System.IO.File.ReadAllBytes(file.Path));

            // The file goes into the "signedCert" slot keyed by the entry's own Id, which then
            // becomes its VaultEntryId.
            VaultService.Instance.StoreFile(data, entry.Id, "signedCert");
            entry.VaultEntryId = entry.Id;
            // The store is updated and the list reloaded only after StoreFile returns, so a failed
            // encryption leaves the entry unchanged.
            InventoryStore.UpdateEntry(entry);
            ViewModel.Reload();
        }
        catch (Exception ex)
        {
            ContentDialog errDialog = new()
            {
                Title           = "Vault Error",
                Content         = $"Failed to encrypt file: {ex.Message}",
                CloseButtonText = "OK",
                XamlRoot        = this.XamlRoot,
                RequestedTheme  = ElementTheme.Dark
            };
            // The error is staged and the detail dialog hidden, because the error cannot open
            // while the detail dialog is still open.
            _detailError = errDialog;
            _detailDialog?.Hide();
        }
    }

    /// <summary>
    /// Opens a file with its default associated app by using the shell; any failure, such as no
    /// associated app, is ignored.
    /// </summary>
    private static void TryOpenFile(string path)
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path)
            { UseShellExecute = true });
        }
        catch { }
    }

    /// <summary>
    /// Decrypts one vault slot for an entry and saves it where the user chooses.
    /// </summary>
    private async Task ExportVaultFileAsync(InventoryEntry entry, string slot, string label)
    {
        // Entries without a vault id have nothing to export, and the method returns without a
        // dialog.
        if (!entry.VaultEntryId.HasValue) return;
        try
        {
            // Decryption runs before the picker, so any failure from GetFile is reported without
            // asking for a file name.
            byte[] decrypted = Services.VaultService.Instance.GetFile(
                entry.VaultEntryId.Value, slot);

            // The suggested name joins the common name and slot, so "example.com" and "csr" give
            // "example.com_csr".
            var picker = new Windows.Storage.Pickers.FileSavePicker
            {
                SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
                SuggestedFileName      = $"{entry.CommonName}_{slot}"
            };
            picker.FileTypeChoices.Add("PEM File",  new List<string> { ".pem" });
            picker.FileTypeChoices.Add("All Files", new List<string> { "." });

            WinRT.Interop.InitializeWithWindow.Initialize(
                picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));

            var file = await picker.PickSaveFileAsync();
            // Cancelling the picker discards the decrypted bytes without writing anything.
            if (file is null) return;

            await System.IO.File.WriteAllBytesAsync(file.Path, decrypted);
        }
        catch (Exception ex)
        {
            ContentDialog errDialog = new()
            {
                Title           = "Export Failed",
                Content         = ex.Message,
                CloseButtonText = "OK",
                XamlRoot        = this.XamlRoot,
                RequestedTheme  = ElementTheme.Dark
            };
            // Same staging as EnableVaultStorageAsync: hiding the detail dialog lets
            // ShowDetailAsync show this error next.
            _detailError = errDialog;
            _detailDialog?.Hide();
        }
    }
}
