/*
 * Drives the settings page: it shows licence state, checks for updates, stores the accent theme
 * and vault auto-lock choices, and runs vault setup, password change, unlock, backup, deletion and
 * full database reset. The page subscribes to the licence service's change notifications while it
 * is loaded. It redraws the licence panels on the UI thread whenever state, activation progress or
 * the activation error changes. Results of background work, such as key activation, update checks
 * and backup import and export, are brought back to the UI through DispatcherQueue or an await
 * before controls are touched. Every vault action ends in RefreshVaultUI, apart from changing the
 * password, so the visible panels match VaultService after each change.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Windows.System;
using Microsoft.UI.Dispatching;
using Windows.UI;
using PRISM.Services;
using Windows.Storage.Pickers;
using WinRT.Interop;
using PRISM.Models;

namespace PRISM.Views;

public sealed partial class SettingsPage : Page
{
    /// <summary>
    /// Checkout address for the two-developer purchase, opened in the default browser by
    /// BuyNow2Dev_Click.
    /// </summary>
    private const string Checkout2DevUrl = "https://buy.polar.sh/CHECKOUT_LINK_2DEV_PLACEHOLDER";
    private const string Checkout5DevUrl = "https://buy.polar.sh/CHECKOUT_LINK_5DEV_PLACEHOLDER";

    /// <summary>
    /// Expression-bodied, so each access reads App.ViewModel again instead of caching one instance.
    /// </summary>
    private PRISM.ViewModels.MainViewModel ViewModel => App.ViewModel;
    /// <summary>
    /// Also re-read from App on every access; the Loaded and Unloaded handlers rely on this
    /// returning the same service so that -= removes what += added.
    /// </summary>
    private PRISM.Services.LicenseService License => App.License;

    public SettingsPage()
    {
        InitializeComponent();

        // Everything that reads stored settings or services waits for Loaded, when the named XAML
        // controls exist. The licence subscription is added here and removed in Unloaded, so each
        // load adds one handler and each unload takes it away.
        Loaded += (_, _) =>
        {
            // The version label is set from this literal, not read from the package or assembly.
            AppVersionText.Text = "Version 7.3.3";
            UpdateLicenseUI();
            RefreshVaultUI();
            LoadAccentThemeSetting();
            LoadVaultTimeoutSetting();
            // A null or empty archive directory leaves the text box as defined in XAML.
            if (!string.IsNullOrEmpty(App.ViewModel.ArchiveDirectory))
                ArchiveDirBox.Text = App.ViewModel.ArchiveDirectory;
            License.PropertyChanged += License_PropertyChanged;
        };
        Unloaded += (_, _) =>
        {
            License.PropertyChanged -= License_PropertyChanged;
        };
    }

    private void License_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only the three properties that UpdateLicenseUI reads cause a redraw. The event can come
        // from a background thread, so the redraw is queued onto the page's dispatcher instead of
        // running inline.
        if (e.PropertyName is nameof(LicenseService.State) or nameof(LicenseService.IsActivating) or nameof(LicenseService.ActivationError))
            DispatcherQueue.TryEnqueue(UpdateLicenseUI);
    }

    // ── License UI ────────────────────────────────────────────────────────────

    private void UpdateLicenseUI()
    {
        // All four panels are collapsed first so that at most one is visible afterwards; a state
        // not listed in the switch leaves them all hidden.
        LicenseLoadingPanel.Visibility = Visibility.Collapsed;
        LicensedPanel.Visibility       = Visibility.Collapsed;
        TrialPanel.Visibility          = Visibility.Collapsed;
        ExpiredPanel.Visibility        = Visibility.Collapsed;

        switch (License.State)
        {
            case LicenseStateKind.Loading:
                LicenseLoadingPanel.Visibility = Visibility.Visible;
                break;

            case LicenseStateKind.Licensed:
                LicensedPanel.Visibility = Visibility.Visible;
                break;

            case LicenseStateKind.Trial:
                TrialPanel.Visibility = Visibility.Visible;
                // Worked example: 1 gives "1 day remaining in trial", while 0 and 5 take the
                // plural form ("0 days…", "5 days…").
                int days = License.TrialDaysRemaining;
                TrialDaysText.Text      = days == 1 ? "1 day remaining in trial" : $"{days} days remaining in trial";
                // At one day or less, the icon switches glyph and colour: a pale yellow (255, 224,
                // 123) in place of orange (255, 140, 0).
                TrialIcon.Glyph      = days <= 1 ? "\uE7BA" : "\uE916";
                TrialIcon.Foreground = days <= 1
                    ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 224, 123))
                    : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 140, 0));
                // While activation is in progress the ring spins and both the button and key box
                // are disabled, so a second key cannot be submitted until the service clears
                // IsActivating.
                SettingsActivatingRing.IsActive              = License.IsActivating;
                SettingsActivateButton.IsEnabled             = !License.IsActivating;
                SettingsKeyBox.IsEnabled                     = !License.IsActivating;
                if (!string.IsNullOrEmpty(License.ActivationError))
                {
                    SettingsActivationError.Text       = License.ActivationError;
                    SettingsActivationError.Visibility = Visibility.Visible;
                }
                else
                {
                    SettingsActivationError.Visibility = Visibility.Collapsed;
                }
                break;

            // The expired panel mirrors the trial panel's activation controls, but with its own
            // set of control names.
            case LicenseStateKind.TrialExpired:
                ExpiredPanel.Visibility = Visibility.Visible;
                ExpiredActivatingRing.IsActive   = License.IsActivating;
                ExpiredActivateButton.IsEnabled  = !License.IsActivating;
                ExpiredKeyBox.IsEnabled          = !License.IsActivating;
                if (!string.IsNullOrEmpty(License.ActivationError))
                {
                    ExpiredActivationError.Text       = License.ActivationError;
                    ExpiredActivationError.Visibility = Visibility.Visible;
                }
                else
                {
                    ExpiredActivationError.Visibility = Visibility.Collapsed;
                }
                break;
        }
    }

    private async void BuyNow2Dev_Click(object sender, RoutedEventArgs e)
    {
        // LaunchUriAsync hands the address to the system's default handler; the returned success
        // flag is not checked.
        await Windows.System.Launcher.LaunchUriAsync(new Uri(Checkout2DevUrl));
    }

    private async void BuyNow5Dev_Click(object sender, RoutedEventArgs e)
    {
        await Windows.System.Launcher.LaunchUriAsync(new Uri(Checkout5DevUrl));
    }

    private void DeactivateButton_Click(object sender, RoutedEventArgs e)
    {
        // Only the service is called; the panels change through the PropertyChanged handler once
        // the service raises State.
        License.DeactivateLicense();
    }

    private void SettingsKeyToggle_Click(object sender, RoutedEventArgs e)
    {
        // Toggles the key entry area. Hiding it clears the key so a half-typed value does not
        // reappear next time, and showing it moves keyboard focus into the box.
        TrialKeyEntry.Visibility = TrialKeyEntry.Visibility == Visibility.Visible
            ? Visibility.Collapsed : Visibility.Visible;
        if (TrialKeyEntry.Visibility == Visibility.Visible)
            SettingsKeyBox.Focus(FocusState.Keyboard);
        else
            SettingsKeyBox.Text = string.Empty;
    }

    private void SettingsCancelKey_Click(object sender, RoutedEventArgs e)
    {
        TrialKeyEntry.Visibility = Visibility.Collapsed;
        SettingsKeyBox.Text = string.Empty;
    }

    private void SettingsKeyBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Enter in the key box submits, just like the Activate button.
        if (e.Key == VirtualKey.Enter) SubmitTrialKey();
    }

    private void SettingsActivate_Click(object sender, RoutedEventArgs e) => SubmitTrialKey();

    /// <summary>
    /// Fire-and-forget: the task is discarded so sync event handlers can start it, and
    /// ActivateAsync does its own UI follow-up.
    /// </summary>
    private void SubmitTrialKey() => _ = ActivateAsync(SettingsKeyBox.Text, isExpiredPanel: false);

    // ── Expired panel key activation ──────────────────────────────────────────

    private void ExpiredKeyToggle_Click(object sender, RoutedEventArgs e)
    {
        // Same show/focus or hide/clear toggle as the trial panel, acting on the expired panel's
        // controls.
        ExpiredKeyEntry.Visibility = ExpiredKeyEntry.Visibility == Visibility.Visible
            ? Visibility.Collapsed : Visibility.Visible;
        if (ExpiredKeyEntry.Visibility == Visibility.Visible)
            ExpiredKeyBox.Focus(FocusState.Keyboard);
        else
            ExpiredKeyBox.Text = string.Empty;
    }

    private void ExpiredKeyBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Enter) SubmitExpiredKey();
    }

    private void ExpiredActivate_Click(object sender, RoutedEventArgs e) => SubmitExpiredKey();

    private void ExpiredCancelKey_Click(object sender, RoutedEventArgs e)
    {
        ExpiredKeyEntry.Visibility = Visibility.Collapsed;
        ExpiredKeyBox.Text = string.Empty;
    }

    private void SubmitExpiredKey() => _ = ActivateAsync(ExpiredKeyBox.Text, isExpiredPanel: true);

    /// <summary>
    /// Only success is handled here, by clearing the key and hiding the entry area of whichever
    /// panel submitted it. The busy ring, button state and error text come from UpdateLicenseUI
    /// when the service reports IsActivating or ActivationError.
    /// </summary>
    private async Task ActivateAsync(string key, bool isExpiredPanel)
    {
        // ConfigureAwait(false) lets the continuation run off the UI thread, which is why the
        // control updates below are queued through DispatcherQueue.
        bool success = await License.ActivateLicenseAsync(key).ConfigureAwait(false);

        DispatcherQueue.TryEnqueue(() =>
        {
            if (success)
            {
                if (isExpiredPanel)
                {
                    ExpiredKeyBox.Text         = string.Empty;
                    ExpiredKeyEntry.Visibility = Visibility.Collapsed;
                }
                else
                {
                    SettingsKeyBox.Text       = string.Empty;
                    TrialKeyEntry.Visibility  = Visibility.Collapsed;
                }
            }
        });
    }

    // ── Update check ──────────────────────────────────────────────────────────

    private async void CheckUpdates_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled until the result comes back, which blocks overlapping checks.
        CheckUpdatesButton.IsEnabled = false;
        UpdateStatusText.Text        = "Checking…";
        UpdateStatusText.Visibility  = Visibility.Visible;

        // A null result means no update is available; the continuation may resume on a thread-pool
        // thread, hence the enqueue below.
        var info = await UpdateService.CheckAsync().ConfigureAwait(false);

        // The lambda is async so it can await the install dialog on the UI thread after the status
        // text has been set.
        DispatcherQueue.TryEnqueue(async () =>
        {
            CheckUpdatesButton.IsEnabled = true;

            if (info == null)
            {
                UpdateStatusText.Text       = "You're up to date.";
                UpdateStatusText.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 100, 200, 120));
                return;
            }

            // Example: a Version of "8.0.0" shows "V8.0.0 available!" in the indigo brush, and the
            // install dialog opens straight away.
            UpdateStatusText.Text       = $"V{info.Version} available!";
            UpdateStatusText.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 129, 140, 248));

            var dialog = new ContentDialog
            {
                Title              = $"Install Update",
                Content            = $"PRISM will close so the installer can run. " +
                                     $"Your download will start in the browser — run the installer once it finishes.",
                PrimaryButtonText  = "Download & Close",
                CloseButtonText    = "Cancel",
                DefaultButton      = ContentDialogButton.Primary,
                XamlRoot           = this.XamlRoot,
                RequestedTheme     = ElementTheme.Dark
            };

            var dResult = await dialog.ShowAsync();
            if (dResult == ContentDialogResult.Primary)
            {
                // UseShellExecute passes the download address to the shell, which opens it in the
                // default browser rather than treating it as an executable.
                _ = Process.Start(new ProcessStartInfo(info.DownloadUrl) { UseShellExecute = true });

                // Close the app so the installer isn't blocked by PRISM.exe in use
                Microsoft.UI.Xaml.Application.Current.Exit();
            }
        });
    }

    /// <summary>
    /// Set while LoadAccentThemeSetting changes the combo programmatically, so the SelectionChanged
    /// it raises does not write the setting back or reapply the theme.
    /// </summary>
    private bool _suppressThemeChange;

    private void LoadAccentThemeSetting()
    {
        _suppressThemeChange = true;
        // A missing setting falls back to "SystemDefault". The match is on each item's Tag string,
        // so the XAML tags must equal the stored values.
        string stored = AppSettings.Get("accentTheme") ?? "SystemDefault";
        foreach (var item in AccentThemeCombo.Items.OfType<ComboBoxItem>())
        {
            if (item.Tag?.ToString() == stored) { AccentThemeCombo.SelectedItem = item; break; }
        }
        // If no tag matches, for example an unknown stored value, the first item is shown; the
        // stored value itself is left unchanged.
        if (AccentThemeCombo.SelectedItem == null) AccentThemeCombo.SelectedIndex = 0;
        _suppressThemeChange = false;
    }

    private void AccentThemeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_suppressThemeChange) return;
        // A null Tag stores "SystemDefault". The theme is applied right after saving, so the
        // setting is written before ApplyAccentTheme runs.
        if (AccentThemeCombo.SelectedItem is not ComboBoxItem item) return;
        string key = item.Tag?.ToString() ?? "SystemDefault";
        AppSettings.Set("accentTheme", key);
        App.ApplyAccentTheme();
    }

    /// <summary>
    /// Plays the same role as _suppressThemeChange, for the vault timeout combo.
    /// </summary>
    private bool _suppressTimeoutChange;

    private void LoadVaultTimeoutSetting()
    {
        _suppressTimeoutChange = true;
        // Default is "15". If no item's Tag matches, the third item (index 2) is selected, but
        // that fallback is not saved.
        string stored = AppSettings.Get("vaultLockTimeout") ?? "15";
        foreach (var item in VaultTimeoutCombo.Items.OfType<ComboBoxItem>())
        {
            if (item.Tag?.ToString() == stored) { VaultTimeoutCombo.SelectedItem = item; break; }
        }
        if (VaultTimeoutCombo.SelectedItem == null) VaultTimeoutCombo.SelectedIndex = 2;
        _suppressTimeoutChange = false;

        // Apply to service
        if (int.TryParse(stored, out int mins))
            VaultService.Instance.SetAutoLockTimeout(mins);
    }

    private void VaultTimeoutCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_suppressTimeoutChange) return;
        if (VaultTimeoutCombo.SelectedItem is not ComboBoxItem item) return;
        // Saves the chosen tag and, when it parses as an integer, applies it as minutes at once; a
        // non-numeric tag is saved but not applied.
        string key = item.Tag?.ToString() ?? "15";
        AppSettings.Set("vaultLockTimeout", key);
        if (int.TryParse(key, out int mins))
            VaultService.Instance.SetAutoLockTimeout(mins);
    }

    private async void BrowseArchiveDir_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FolderPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { "*" }
        };
        // In a desktop WinUI app the picker has to be tied to the main window's handle before it
        // is shown.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
        var folder = await picker.PickSingleFolderAsync();
        // Cancelling the picker returns null, which leaves the current directory and text box as
        // they were.
        if (folder != null)
        {
            App.ViewModel.ArchiveDirectory = folder.Path;
            ArchiveDirBox.Text = folder.Path;
        }
    }

    private void ClearArchiveDir_Click(object sender, RoutedEventArgs e)
    {
        // Null clears the archive directory on the view model, and the box is emptied to match.
        App.ViewModel.ArchiveDirectory = null;
        ArchiveDirBox.Text = string.Empty;
    }

    // ── Advanced Mode warning toggle ──────────────────────────────────────────

    private async void AdvancedWarningToggle_Toggled(object sender, RoutedEventArgs e)
    {
        // Turning the switch off does nothing here; only turning it on asks for confirmation.
        if (!AdvancedWarningToggle.IsOn) return;

        // Secondary is the default button, so pressing Enter chooses the cautious answer.
        var dialog = new ContentDialog
        {
            Title             = "⚠️ SAFETY OFF ⚠️",
            Content           = "Somewhere, a help desk ticket was just pre-generated in your name. Subject: 'I don't know what happened.' Spoiler: this. This is what happened.",
            PrimaryButtonText   = "I Like to Live Dangerously",
            SecondaryButtonText = "Actually, I Value My Security",
            DefaultButton       = ContentDialogButton.Secondary,
            XamlRoot            = XamlRoot,
            RequestedTheme      = ElementTheme.Dark
        };

        var result = await dialog.ShowAsync();
        // Any answer other than the primary button, including closing the dialog, sets
        // NeverShowAdvancedWarning to false.
        if (result != ContentDialogResult.Primary)
            ViewModel.NeverShowAdvancedWarning = false;
    }

    // ── Vault backup ──────────────────────────────────────────────────────────

    private async void ExportBackup_Click(object sender, RoutedEventArgs e)
    {
        // The suggested name uses the local date, for example "PRISM-Backup-2024-03-09", with the
        // .prismbackup extension added through the file type choice.
        var picker = new Windows.Storage.Pickers.FileSavePicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
            SuggestedFileName      = $"PRISM-Backup-{DateTime.Now:yyyy-MM-dd}"
        };
        picker.FileTypeChoices.Add("PRISM Backup", new System.Collections.Generic.List<string> { ".prismbackup" });
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));

        // Cancelling returns null and the export is skipped.
        var file = await picker.PickSaveFileAsync();
        if (file == null) return;

        try
        {
            // The export runs on a thread-pool thread to keep the UI responsive; an exception is
            // rethrown at this await and shown with its message.
            await Task.Run(() => VaultBackupService.ExportBackup(file.Path));
        }
        catch (Exception ex)
        {
            var errDialog = new ContentDialog
            {
                Title          = "Export Failed",
                Content        = ex.Message,
                CloseButtonText = "OK",
                XamlRoot       = XamlRoot,
                RequestedTheme = ElementTheme.Dark
            };
            await errDialog.ShowAsync();
        }
    }

    private async void ImportBackup_Click(object sender, RoutedEventArgs e)
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
            FileTypeFilter         = { ".prismbackup" }
        };
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));

        var file = await picker.PickSingleFileAsync();
        if (file == null) return;

        // ── Ask for backup password + merge mode ──────────────────────────────
        var pwBox = new PasswordBox { PlaceholderText = "Vault password from the backup", Margin = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 12) };

        // The merge switch starts on and can only be changed when a vault already exists. With no
        // local vault it is forced off, and the text says that everything will be restored.
        bool alreadyInitialized = VaultService.Instance.IsVaultInitialized;
        var mergeToggle = new ToggleSwitch { Header = "Merge with existing entries", IsOn = alreadyInitialized, IsEnabled = alreadyInitialized, Margin = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 4) };
        var mergeDesc   = new TextBlock { Text = alreadyInitialized ? "New entries from the backup will be added. Duplicates are skipped." : "No local vault detected — all backup data will be restored.", FontSize = 12, Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 160, 160, 160)), TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap };

        var panel = new StackPanel { MinWidth = 360, Spacing = 4 };
        panel.Children.Add(new TextBlock { Text = file.Name, FontSize = 12, Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 160, 160, 160)), TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, Margin = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 12) });
        panel.Children.Add(pwBox);
        panel.Children.Add(mergeToggle);
        panel.Children.Add(mergeDesc);

        var passwordDialog = new ContentDialog
        {
            Title               = "Import Backup",
            Content             = panel,
            PrimaryButtonText   = "Import",
            CloseButtonText     = "Cancel",
            DefaultButton       = ContentDialogButton.Primary,
            XamlRoot            = XamlRoot,
            RequestedTheme      = ElementTheme.Dark
        };

        // Any result other than Import, including Escape, ends the import before the password is
        // read.
        if (await passwordDialog.ShowAsync() != ContentDialogResult.Primary) return;

        string backupPassword = pwBox.Password;
        bool   mergeMode      = mergeToggle.IsOn;

        // An empty password is rejected after the dialog closes, with a notice, instead of keeping
        // the dialog open.
        if (string.IsNullOrEmpty(backupPassword))
        {
            var warnDialog = new ContentDialog
            {
                Title          = "Import Cancelled",
                Content        = "A password is required.",
                CloseButtonText = "OK",
                XamlRoot       = XamlRoot,
                RequestedTheme = ElementTheme.Dark
            };
            await warnDialog.ShowAsync();
            return;
        }

        try
        {
            // The import runs off the UI thread and returns counts of added and skipped entries;
            // any exception, such as one from a wrong password, ends up in the catch below.
            var (added, skipped) = await Task.Run(() =>
                VaultBackupService.ImportBackup(file.Path, backupPassword, mergeMode));

            // Refreshes the vault panels, since an import into a machine with no vault may
            // initialise one.
            RefreshVaultUI();

            var doneDialog = new ContentDialog
            {
                Title          = "Import Complete",
                Content        = $"Added {added} entr{(added == 1 ? "y" : "ies")}, skipped {skipped} duplicate{(skipped == 1 ? "" : "s")}.",
                CloseButtonText = "OK",
                XamlRoot       = XamlRoot,
                RequestedTheme = ElementTheme.Dark
            };
            await doneDialog.ShowAsync();
        }
        catch (Exception ex)
        {
            var errDialog = new ContentDialog
            {
                Title          = "Import Failed",
                Content        = ex.Message,
                CloseButtonText = "OK",
                XamlRoot       = XamlRoot,
                RequestedTheme = ElementTheme.Dark
            };
            await errDialog.ShowAsync();
        }
    }

    // ── Vault ─────────────────────────────────────────────────────────────────

    private void RefreshVaultUI()
    {
        // Derives the visible panels from two service flags: not set up, unlocked or locked.
        // Exactly one of the three panels is visible for any pair of values.
        bool initialized = VaultService.Instance.IsVaultInitialized;
        bool unlocked    = VaultService.Instance.IsUnlocked;

        VaultNotSetupPanel.Visibility = !initialized         ? Visibility.Visible : Visibility.Collapsed;
        VaultUnlockedPanel.Visibility = initialized && unlocked ? Visibility.Visible : Visibility.Collapsed;
        VaultLockedPanel.Visibility   = initialized && !unlocked ? Visibility.Visible : Visibility.Collapsed;

        // Backup export is offered only when the vault is set up and unlocked.
        ExportBackupPanel.Visibility = initialized && unlocked ? Visibility.Visible : Visibility.Collapsed;

        // Loads the whole inventory just to count it. The reset button is shown when a vault
        // exists or at least one inventory entry does; otherwise it is hidden together with its
        // hint.
        bool hasAnyData = initialized || InventoryStore.Load().Count > 0;
        ResetDatabaseButton.Visibility = hasAnyData ? Visibility.Visible : Visibility.Collapsed;
        ResetDatabaseHint.Visibility   = hasAnyData ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void SetupVault_Click(object sender, RoutedEventArgs e)
    {
        var pwBox  = new PasswordBox { PlaceholderText = "New password (min 8 characters)" };
        var confirmBox = new PasswordBox { PlaceholderText = "Confirm password" };
        var errorText = new TextBlock { Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 207, 102, 121)), FontSize = 12, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, Visibility = Visibility.Collapsed };

        var content = new StackPanel { Spacing = 0 };
        content.Children.Add(pwBox);
        content.Children.Add(confirmBox);
        content.Children.Add(errorText);

        var dialog = new ContentDialog
        {
            Title             = "Set Up Vault",
            Content           = content,
            PrimaryButtonText = "Create Vault",
            CloseButtonText   = "Cancel",
            DefaultButton     = ContentDialogButton.Primary,
            XamlRoot          = XamlRoot,
            RequestedTheme    = ElementTheme.Dark
        };
        pwBox.Margin  = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 8);
        errorText.Margin = new Microsoft.UI.Xaml.Thickness(0, 8, 0, 0);

        // Setting args.Cancel keeps the dialog open with the error showing. The length check comes
        // first, so a short password reports length even if the two fields also differ; for
        // example "abc" and "abd" give the length message.
        dialog.PrimaryButtonClick += (c, args) =>
        {
            if (pwBox.Password.Length < 8)
            {
                errorText.Text       = "Password must be at least 8 characters.";
                errorText.Visibility = Visibility.Visible;
                args.Cancel          = true;
                return;
            }
            if (pwBox.Password != confirmBox.Password)
            {
                errorText.Text       = "Passwords do not match.";
                errorText.Visibility = Visibility.Visible;
                args.Cancel          = true;
            }
        };

        // The dialog only closes with Primary once both checks have passed, so the password here
        // is at least 8 characters and confirmed.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

        try
        {
            VaultService.Instance.InitializeVault(pwBox.Password);
        }
        catch (Exception ex)
        {
            await ShowVaultErrorAsync($"Failed to create vault: {ex.Message}");
        }
        // Runs whether or not creation succeeded, so the panels reflect the service's actual
        // state.
        RefreshVaultUI();
    }

    private async void ChangeVaultPassword_Click(object sender, RoutedEventArgs e)
    {
        var currentBox = new PasswordBox { PlaceholderText = "Current password" };
        var newBox     = new PasswordBox { PlaceholderText = "New password (min 8 characters)" };
        var confirmBox = new PasswordBox { PlaceholderText = "Confirm new password" };
        var errorText  = new TextBlock
        {
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 207, 102, 121)),
            FontSize   = 12,
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
            Visibility = Visibility.Collapsed
        };

        currentBox.Margin = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 8);
        newBox.Margin     = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 8);
        errorText.Margin  = new Microsoft.UI.Xaml.Thickness(0, 8, 0, 0);

        var content = new StackPanel { Spacing = 0 };
        content.Children.Add(currentBox);
        content.Children.Add(newBox);
        content.Children.Add(confirmBox);
        content.Children.Add(errorText);

        var dialog = new ContentDialog
        {
            Title             = "Change Vault Password",
            Content           = content,
            PrimaryButtonText = "Change Password",
            CloseButtonText   = "Cancel",
            DefaultButton     = ContentDialogButton.Primary,
            XamlRoot          = XamlRoot,
            RequestedTheme    = ElementTheme.Dark
        };

        // Only the new password is checked in the dialog; the current one is checked by the
        // service when ChangePassword runs.
        dialog.PrimaryButtonClick += (c, args) =>
        {
            if (newBox.Password.Length < 8)
            {
                errorText.Text = "New password must be at least 8 characters.";
                errorText.Visibility = Visibility.Visible;
                args.Cancel = true;
                return;
            }
            if (newBox.Password != confirmBox.Password)
            {
                errorText.Text = "New passwords do not match.";
                errorText.Visibility = Visibility.Visible;
                args.Cancel = true;
            }
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

        try
        {
            // There is no RefreshVaultUI afterwards, since a password change does not alter the
            // initialised or unlocked flags read by RefreshVaultUI.
            VaultService.Instance.ChangePassword(currentBox.Password, newBox.Password);
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            await ShowVaultErrorAsync("Incorrect current password.");
        }
        catch (Exception ex)
        {
            await ShowVaultErrorAsync($"Failed to change password: {ex.Message}");
        }
    }

    private async void DeleteVault_Click(object sender, RoutedEventArgs e)
    {
        // Close is the default button, so Enter cancels this destructive action.
        var dialog = new ContentDialog
        {
            Title            = "Delete Vault?",
            Content          = "This permanently destroys all encrypted files — private keys, certificates, and any other files stored in the vault. This cannot be undone.\n\nInventory entries will remain but their vault links will be cleared.",
            PrimaryButtonText   = "Delete Vault",
            CloseButtonText     = "Cancel",
            DefaultButton       = ContentDialogButton.Close,
            XamlRoot            = XamlRoot,
            RequestedTheme      = ElementTheme.Dark
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

        try
        {
            // If this throws, the inventory links below are not cleared and the error dialog is
            // shown instead.
            VaultService.Instance.DeleteAllVaultData();

            // Clear VaultEntryId from all inventory entries
            var all = InventoryStore.Load();
            bool changed = false;
            foreach (var entry in all.Where(e => e.VaultEntryId.HasValue))
            {
                entry.VaultEntryId = null;
                changed = true;
            }
            if (changed) InventoryStore.Save(all);
        }
        catch (Exception ex)
        {
            await ShowVaultErrorAsync($"Failed to delete vault: {ex.Message}");
        }

        RefreshVaultUI();
    }

    private async void ResetDatabase_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ContentDialog
        {
            Title               = "Reset Database?",
            Content             = "This will permanently delete all inventory entries and vault data. This cannot be undone.",
            PrimaryButtonText   = "Reset Everything",
            CloseButtonText     = "Cancel",
            DefaultButton       = ContentDialogButton.Close,
            XamlRoot            = XamlRoot,
            RequestedTheme      = ElementTheme.Dark
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

        try
        {
            // Both deletions run on a thread-pool thread, vault first. If the vault deletion
            // throws, the inventory deletion is skipped.
            await Task.Run(() =>
            {
                VaultService.Instance.DeleteAllVaultData();
                InventoryStore.DeleteAll();
            });
        }
        catch (Exception ex)
        {
            await ShowVaultErrorAsync($"Reset failed: {ex.Message}");
        }

        // Refreshes even after a failure, which hides the reset button once no vault or inventory
        // data remains.
        RefreshVaultUI();
    }

    private async void UnlockVaultNow_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new VaultUnlockDialog
        {
            XamlRoot       = XamlRoot,
            RequestedTheme = ElementTheme.Dark
        };
        // The dialog's result is ignored; the panels are refreshed from VaultService whether the
        // unlock succeeded or was cancelled.
        await dialog.ShowAsync();
        RefreshVaultUI();
    }

    /// <summary>
    /// Shared error dialog for the vault actions; callers pass the full message, usually with the
    /// exception text appended.
    /// </summary>
    private async Task ShowVaultErrorAsync(string message)
    {
        var dialog = new ContentDialog
        {
            Title          = "Vault Error",
            Content        = message,
            CloseButtonText = "OK",
            XamlRoot       = XamlRoot,
            RequestedTheme = ElementTheme.Dark
        };
        await dialog.ShowAsync();
    }
}
