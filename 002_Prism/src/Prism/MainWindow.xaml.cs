/*
 * Hosts the application shell: it sizes and restores the window, sends NavigationView selections
 * to pages in ContentFrame, and keeps a purchase overlay, trial banner, update banner and
 * working-directory label in step with the license service and the main view model. Results that
 * may arrive off the UI thread are queued onto the window's DispatcherQueue before they touch
 * controls. When the navigation view loads, the window shows the home page, starts a license check
 * and an update check, and then shows startup dialogs one after another. The update banner button
 * launches an installer that was downloaded in the background, or else asks for a save location,
 * downloads with progress and launches that file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using PRISM.Models;
using PRISM.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;

namespace PRISM
{
    public sealed partial class MainWindow : Window
    {
        public static ViewModels.MainViewModel ViewModel => App.ViewModel;
        private LicenseService License => App.License;
        /// <summary>
        /// Tag of the page last navigated to through the selection handler. UpdateLicenseUI reads
        /// it to hide the shell paywall while the inventory page is shown.
        /// </summary>
        private string? _currentNavigationTag;
        /// <summary>
        /// Set on the UI thread once an update check returns a result. The banner buttons do
        /// nothing while it is null.
        /// </summary>
        private UpdateInfo? _updateInfo;
        /// <summary>
        /// Path of an installer that finished downloading in the background. When it is set and the
        /// file exists, the banner button runs it directly instead of opening a save picker.
        /// </summary>
        private string? _pendingUpdatePath;
        /// <summary>
        /// Exists only while an interactive download is running. It is created before the download
        /// and disposed and nulled in the finally block, so a cancel after that point is a no-op.
        /// </summary>
        private CancellationTokenSource? _downloadCts;

        /// <summary>
        /// Resolves to a windowstate.json file in a PRISM folder under the user's local application
        /// data. The Closed handler writes it and SetInitialWindowSize reads it.
        /// </summary>
        private static readonly string _windowStatePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PRISM", "windowstate.json");
        /// <summary>
        /// Size floors applied to both the saved size and the computed default size before the
        /// window is placed.
        /// </summary>
        private const int MinWidth = 900;
        private const int MinHeight = 600;

        public MainWindow()
        {
            InitializeComponent();
            // Content extends into the title bar, so the caption buttons are drawn over the Mica
            // backdrop. SetCaptionButtonColors gives them transparent backgrounds to match.
            SystemBackdrop = new MicaBackdrop();
            ExtendsContentIntoTitleBar = true;
            SetCaptionButtonColors();
            SetInitialWindowSize();
            SetWindowIcon();
            LoadPurchaseModalIcon();

            // Handle updates from background thread
            ViewModel.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName is nameof(ViewModel.HasSaveDirectory) or nameof(ViewModel.SaveDirectory))
                {
                    // TryEnqueue runs the refresh later on the UI thread. If the queue is shutting
                    // down it returns false and the refresh is dropped.
                    this.DispatcherQueue.TryEnqueue(UpdateWorkingDirUI);
                }
            };

            License.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName is nameof(License.State) or nameof(License.IsActivating) or nameof(License.ActivationError))
                {
                    // Only these three properties affect the overlay, the banner, the activation
                    // controls and the error text, so other license changes cause no refresh.
                    this.DispatcherQueue.TryEnqueue(UpdateLicenseUI);
                }
            };

            Activated += (_, args) =>
            {
                // Every activation except deactivation starts a fire-and-forget license re-check.
                // Its result reaches the UI through the License.PropertyChanged subscription
                // above.
                if (args.WindowActivationState != WindowActivationState.Deactivated)
                    _ = License.CheckLicenseAsync();
            };
        }

        /// <summary>
        /// The method is async void and is called without an await from NavView_Loaded.
        /// ConfigureAwait(false) lets the continuation resume off the UI thread, which is why the
        /// refresh is queued rather than called directly.
        /// </summary>
        private async void InitializeLicense()
        {
            await License.CheckLicenseAsync().ConfigureAwait(false);
            DispatcherQueue.TryEnqueue(UpdateLicenseUI);
        }

        private void UpdateLicenseUI()
        {
            // Inventory page provides its own open trial / locked state for the license + vault panels,
            // so it suppresses the shell-level paywall (otherwise both would stack).
            bool inventoryPage = _currentNavigationTag == "inventory";
            // The overlay shows only when the license is gated and the current page is not
            // inventory. On any other page, a gated license covers the content.
            PurchaseOverlay.Visibility = License.IsGated && !inventoryPage ? Visibility.Visible : Visibility.Collapsed;

            // Show trial banner on the last 2 trial days
            if (License.State == LicenseStateKind.Trial && License.TrialDaysRemaining <= 1)
            {
                // With TrialDaysRemaining at 1 the banner shows the one-day text. At 0 or below it
                // shows the last-day text. Any value of 2 or more hides the banner.
                TrialBannerText.Text = License.TrialDaysRemaining == 1
                    ? "1 day remaining in your PRISM trial."
                    : "Today is the last day of your PRISM trial.";
                TrialBanner.Visibility = Visibility.Visible;
            }
            else
            {
                TrialBanner.Visibility = Visibility.Collapsed;
            }

            // All three controls follow IsActivating: the ring spins while an activation is in
            // progress, and the key box and button are disabled so the key cannot be changed or
            // submitted again.
            ActivatingRing.IsActive = License.IsActivating;
            ActivateButton.IsEnabled = !License.IsActivating;
            LicenseKeyBox.IsEnabled = !License.IsActivating;

            // Both null and an empty string hide the error text. Only a non-empty message is
            // shown.
            if (License.ActivationError is { Length: > 0 } error)
            {
                ActivationErrorText.Text = error;
                ActivationErrorText.Visibility = Visibility.Visible;
            }
            else
            {
                ActivationErrorText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The modal icon is optional. If the file is missing or loading throws, Source is left as
        /// it was and no error is shown.
        /// </summary>
        private void LoadPurchaseModalIcon()
        {
            try
            {
                var path = Path.Combine(AppContext.BaseDirectory, "Assets", "HomeIcon.png");
                if (!File.Exists(path)) return;
                PurchaseModalIcon.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(path));
            }
            catch { }
        }

        private async void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the checkout page in the default browser. The trial banner's buy button below
            // opens the same address.
            await Windows.System.Launcher.LaunchUriAsync(new Uri("https://buy.polar.sh/YOUR_CHECKOUT_LINK_ID"));
        }

        private async void TrialBannerBuyButton_Click(object sender, RoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri("https://buy.polar.sh/YOUR_CHECKOUT_LINK_ID"));
        }

        private void EnterKeyToggle_Click(object sender, RoutedEventArgs e)
        {
            KeyEntryArea.Visibility = Visibility.Visible;
            EnterKeyToggle.Visibility = Visibility.Collapsed;
            // The box is focused right away so the user can paste a key and press Enter, which
            // KeyDown routes to SubmitLicenseKey.
            LicenseKeyBox.Focus(FocusState.Programmatic);
        }

        private void CancelKeyEntry_Click(object sender, RoutedEventArgs e)
        {
            KeyEntryArea.Visibility = Visibility.Collapsed;
            EnterKeyToggle.Visibility = Visibility.Visible;
            // Cancelling discards any partly typed key, so reopening the entry area starts with an
            // empty box.
            LicenseKeyBox.Text = string.Empty;
        }

        private void LicenseKeyBox_KeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
            if (e.Key == Windows.System.VirtualKey.Enter)
                SubmitLicenseKey();
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            SubmitLicenseKey();
        }

        private void SubmitLicenseKey()
        {
            // Pressing Enter and clicking the button both end up here. Surrounding whitespace from
            // a pasted key is trimmed, and a blank key is ignored without any message.
            var key = LicenseKeyBox.Text.Trim();
            if (string.IsNullOrEmpty(key)) return;
            // Fire-and-forget. Progress and errors are shown through License.PropertyChanged, not
            // through this call.
            _ = ActivateLicenseAsync(key);
        }

        private async Task ActivateLicenseAsync(string key)
        {
            // The continuation may run on a pool thread, so the UI change is queued. Only a
            // successful activation clears the box, which leaves a rejected key in place to
            // correct.
            var success = await License.ActivateLicenseAsync(key).ConfigureAwait(false);
            DispatcherQueue.TryEnqueue(() =>
            {
                if (success)
                    LicenseKeyBox.Text = string.Empty;
            });
        }

        public async Task CheckForUpdatesAsync()
        {
            // A null result means no update is offered, and nothing in the UI changes.
            var info = await UpdateService.CheckAsync().ConfigureAwait(false);
            if (info is null) return;

            DispatcherQueue.TryEnqueue(() =>
            {
                // _updateInfo is written inside the queued callback so that it is only touched on
                // the UI thread, the same thread the click handlers use.
                _updateInfo = info;
                UpdateBannerText.Text = $"PRISM V{info.Version} is available.";
                UpdateBanner.Visibility = Visibility.Visible;
            });

            // The automatic download runs on the thread pool at the same time as the banner
            // update, with its progress ignored. Any failure is swallowed, so the banner keeps its
            // "is available" text and the click handler falls back to the picker path.
            _ = Task.Run(async () =>
            {
                try
                {
                    var dest = UpdateService.GetDefaultUpdatePath(info.Version);
                    var progress = new Progress<double>(_ => { });
                    await UpdateService.DownloadUpdateAsync(info.DownloadUrl, dest, progress).ConfigureAwait(false);

                    // _pendingUpdatePath is recorded only if the file exists after the download
                    // returns. UpdateDownload_Click checks the file again before launching it.
                    if (File.Exists(dest))
                    {
                        DispatcherQueue.TryEnqueue(() =>
                        {
                            _pendingUpdatePath = dest;
                            UpdateBannerText.Text = $"PRISM V{info.Version} is ready.";
                            if (UpdateDownloadButton is not null)
                                UpdateDownloadButton.Content = "Install & Restart";
                        });
                    }
                }
                catch
                {
                }
            });
        }

        private async void UpdateDownload_Click(object sender, RoutedEventArgs e)
        {
            // The banner button only has something to act on once CheckForUpdatesAsync has stored
            // update info.
            if (_updateInfo is null) return;

            // Interactive path: instant install
            if (!string.IsNullOrEmpty(_pendingUpdatePath) && File.Exists(_pendingUpdatePath))
            {
                try
                {
                    // UseShellExecute hands the executable to the shell. The argument string asks
                    // the installer to run without prompts and to close and restart the running
                    // application.
                    var psi = new ProcessStartInfo(_pendingUpdatePath)
                    {
                        UseShellExecute = true,
                        Arguments = "/SILENT /CLOSEAPPLICATIONS /RESTARTAPPLICATIONS /SUPPRESSMSGBOXES"
                    };
                    Process.Start(psi);
                    // The app exits right after starting the installer. If Process.Start throws,
                    // the exit is skipped and the banner shows the error instead.
                    Application.Current.Exit();
                }
                catch (Exception ex)
                {
                    UpdateBannerText.Text = $"Launch failed: {ex.Message}";
                    ResetUpdateBannerToButton();
                }
                return;
            }

            // First time: ask where to save the installer
            var picker = new Windows.Storage.Pickers.FileSavePicker();
            // A desktop WinUI app must tie the picker to the window handle before showing it.
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.Downloads;
            picker.FileTypeChoices.Add("Installer", new List<string> { ".exe" });
            picker.SuggestedFileName = $"PRISM-Windows-V{_updateInfo.Version}.exe";

            var file = await picker.PickSaveFileAsync();
            // Dismissing the picker returns null, and the banner is left unchanged.
            if (file is null) return;

            var dest = file.Path;

            // Swap visibility to progress
            UpdateDownloadButton.Visibility = Visibility.Collapsed;
            UpdateProgressPanel.Visibility = Visibility.Visible;
            // Dismiss is disabled for the length of the download and is turned back on by
            // ResetUpdateBannerToButton.
            UpdateDismissButton.IsEnabled = false;

            _downloadCts = new CancellationTokenSource();
            // The callback expects a fraction from 0 to 1. For example, 0.375 sets the bar to
            // 0.375 and the text to "37%", because the cast truncates 37.5.
            var progress = new Progress<double>(pct =>
            {
                DispatcherQueue.TryEnqueue(() =>
                {
                    UpdateProgressBar.Value = pct;
                    UpdateProgressText.Text = $"{(int)(pct * 100)}%";
                });
            });

            try
            {
                // No ConfigureAwait here, so the code after the await resumes on the UI thread and
                // can change the banner controls directly.
                await UpdateService.DownloadUpdateAsync(_updateInfo.DownloadUrl, dest, progress, _downloadCts.Token);
            }
            catch (OperationCanceledException)
            {
                // A cancelled download resets the banner without any message. Other failures put
                // the exception message in the banner text first.
                ResetUpdateBannerToButton();
                return;
            }
            catch (Exception ex)
            {
                UpdateBannerText.Text = $"Download failed: {ex.Message}";
                ResetUpdateBannerToButton();
                return;
            }
            finally
            {
                _downloadCts?.Dispose();
                _downloadCts = null;
            }

            // Download succeeded — launch installer
            if (string.IsNullOrEmpty(dest) || !File.Exists(dest)) return;

            try
            {
                var psi = new ProcessStartInfo(dest)
                {
                    UseShellExecute = true,
                    Arguments = "/SILENT /CLOSEAPPLICATIONS /RESTARTAPPLICATIONS /SUPPRESSMSGBOXES"
                };
                Process.Start(psi);
                Application.Current.Exit();
            }
            catch (Exception ex)
            {
                UpdateBannerText.Text = $"Launch failed: {ex.Message}";
                ResetUpdateBannerToButton();
            }
        }

        /// <summary>
        /// Puts the banner back in button mode after a failure or cancel: the progress controls are
        /// hidden and zeroed, and Dismiss is enabled again. The error text that callers set
        /// beforehand is left in place.
        /// </summary>
        private void ResetUpdateBannerToButton()
        {
            UpdateDownloadButton.Visibility = Visibility.Visible;
            UpdateProgressPanel.Visibility = Visibility.Collapsed;
            UpdateDismissButton.IsEnabled = true;
            UpdateProgressBar.Value = 0;
            UpdateProgressText.Text = "0%";
            // The button label becomes "Install & Restart" whenever update info exists, even if no
            // installer has been downloaded yet.
            if (_updateInfo is not null && UpdateDownloadButton is not null)
                UpdateDownloadButton.Content = "Install & Restart";
        }

        private void UpdateDismiss_Click(object sender, RoutedEventArgs e)
        {
            // Cancels an interactive download if one is running, then hides the banner. The
            // background download started by CheckForUpdatesAsync has no token and is not
            // affected.
            _downloadCts?.Cancel();
            UpdateBanner.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only saves the installer to a chosen location. It does not set _pendingUpdatePath or
        /// launch anything.
        /// </summary>
        private async void SaveInstaller_Click(object sender, RoutedEventArgs e)
        {
            if (_updateInfo is null) return;

            var picker = new Windows.Storage.Pickers.FileSavePicker();
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.Downloads;
            picker.FileTypeChoices.Add("Installer", new List<string> { ".exe" });
            picker.SuggestedFileName = $"PRISM-Windows-V{_updateInfo.Version}.exe";

            var file = await picker.PickSaveFileAsync();
            if (file is null) return;

            try
            {
                // A null progress argument means no progress is reported during this download.
                await UpdateService.DownloadUpdateAsync(_updateInfo.DownloadUrl, file.Path, null);
            }
            catch
            {
                // Non-critical — user can retry via the inline button
            }
        }

        private void SetWindowIcon()
        {
            var iconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico");
            // If the icon file is missing, the window keeps its default icon.
            if (File.Exists(iconPath))
                AppWindow.SetIcon(iconPath);
        }

        private void SetCaptionButtonColors()
        {
            var titleBar = AppWindow.TitleBar;
            titleBar.ButtonBackgroundColor = Microsoft.UI.Colors.Transparent;
            titleBar.ButtonInactiveBackgroundColor = Microsoft.UI.Colors.Transparent;
            titleBar.ButtonForegroundColor = Microsoft.UI.Colors.White;
            // Inactive foreground is opaque mid-grey. The hover and pressed backgrounds are white
            // at alpha 26 and 51, roughly 10% and 20% opacity.
            titleBar.ButtonInactiveForegroundColor = Windows.UI.Color.FromArgb(255, 0x9E, 0x9E, 0x9E);
            titleBar.ButtonHoverBackgroundColor = Windows.UI.Color.FromArgb(26, 255, 255, 255);
            titleBar.ButtonHoverForegroundColor = Microsoft.UI.Colors.White;
            titleBar.ButtonPressedBackgroundColor = Windows.UI.Color.FromArgb(51, 255, 255, 255);
            titleBar.ButtonPressedForegroundColor = Microsoft.UI.Colors.White;
        }

        private void SetInitialWindowSize()
        {
            // Nearest fallback means a window outside every display still gets the closest
            // display's work area.
            var displayArea = Microsoft.UI.Windowing.DisplayArea.GetFromWindowId(
                AppWindow.Id, Microsoft.UI.Windowing.DisplayAreaFallback.Nearest);
            var workingArea = displayArea.WorkArea;

            int width, height, x, y;

            WindowState? saved = null;
            try
            {
                if (File.Exists(_windowStatePath))
                    saved = JsonSerializer.Deserialize<WindowState>(File.ReadAllText(_windowStatePath));
            }
            catch { }

            if (saved is not null)
            {
                width = saved.Width;
                height = saved.Height;
                x = saved.X;
                y = saved.Y;
            }
            else
            {
                // Default is 80% of the work area, centered. For example, with a 1920×1040 work
                // area the window is 1536×832 placed at 192,104.
                width = (int)(workingArea.Width * 0.8);
                height = (int)(workingArea.Height * 0.8);
                x = (workingArea.Width - width) / 2;
                y = (workingArea.Height - height) / 2;
            }

            width = Math.Max(width, MinWidth);
            height = Math.Max(height, MinHeight);
            // The position is clamped so the window's far edge stays inside the work area width
            // and height. For example, a saved x of 3000 with width 1200 on a 1920-wide area
            // becomes 720. When the window is wider than the area, the upper bound becomes 0 and x
            // is forced to 0.
            x = Math.Clamp(x, 0, Math.Max(0, workingArea.Width - width));
            y = Math.Clamp(y, 0, Math.Max(0, workingArea.Height - height));

            AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(x, y, width, height));

            // Saves the window's position and size as the window closes, creating the folder first
            // if needed. Any write error is ignored, so the next start uses the last good file or
            // the default.
            Closed += (_, _) =>
            {
                try
                {
                    var pos = AppWindow.Position;
                    var size = AppWindow.Size;
                    var dir = Path.GetDirectoryName(_windowStatePath);
                    if (dir is not null) Directory.CreateDirectory(dir);
                    File.WriteAllText(_windowStatePath, JsonSerializer.Serialize(
                        new WindowState(pos.X, pos.Y, size.Width, size.Height)));
                }
                catch { }
            };
        }

        /// <summary>
        /// Searches the main items before the footer items and selects the first one whose tag
        /// matches. Setting SelectedItem raises SelectionChanged, which does the navigation. An
        /// unknown tag changes nothing.
        /// </summary>
        public void NavigateTo(string tag)
        {
            foreach (var item in NavView.MenuItems)
            {
                if (item is NavigationViewItem nvi && nvi.Tag?.ToString() == tag)
                {
                    NavView.SelectedItem = nvi;
                    return;
                }
            }
            foreach (var item in NavView.FooterMenuItems)
            {
                if (item is NavigationViewItem nvi && nvi.Tag?.ToString() == tag)
                {
                    NavView.SelectedItem = nvi;
                    return;
                }
            }
        }

        private void NavView_Loaded(object sender, RoutedEventArgs e)
        {
            // Select Home by default and navigate to it
            foreach (var item in NavView.MenuItems)
            {
                if (item is NavigationViewItem nvi && nvi.Tag?.ToString() == "home")
                {
                    NavView.SelectedItem = nvi;
                    break;
                }
            }
            // The frame is navigated to the home page here directly, in addition to selecting the
            // home item.
            ContentFrame.Navigate(typeof(Views.HomePage));

            // Restore working directory UI
            UpdateWorkingDirUI();

            // Initialize license and check for updates
            InitializeLicense();
            // Both calls are fire-and-forget. The license check and update check run while the
            // startup dialogs are being shown.
            _ = CheckForUpdatesAsync();

            // Startup dialogs — delay then vault unlock, change log, tutorial
            _ = RunStartupDialogsAsync();
        }

        private async Task RunStartupDialogsAsync()
        {
            // Waits 600 ms before the first dialog. Each later dialog is awaited in turn, because
            // WinUI allows only one ContentDialog to be open at a time.
            await Task.Delay(600);

            // 1. Vault unlock
            await ShowVaultUnlockDialogAsync();

            // 2. Change log (once per new version)
            await ShowWhatsNewDialogAsync();

            // 3. First-launch tutorial
            if (!AppSettings.ContainsKey("hasSeenTutorial"))
            {
                var tutorial = new Views.TutorialDialog
                {
                    XamlRoot = this.Content.XamlRoot,
                    RequestedTheme = ElementTheme.Dark
                };
                await tutorial.ShowAsync();
            }
        }

        private async Task ShowVaultUnlockDialogAsync()
        {
            var vs = VaultService.Instance;
            // The dialog is skipped when no vault is set up, when the vault is already unlocked,
            // or when no inventory entry uses the vault.
            if (!vs.IsVaultInitialized) return;
            if (vs.IsUnlocked) return;

            var inventory = InventoryStore.Load();
            if (!inventory.Any(e => e.HasVault)) return;

            var dialog = new Views.VaultUnlockDialog
            {
                XamlRoot = this.Content.XamlRoot,
                RequestedTheme = ElementTheme.Dark
            };
            await dialog.ShowAsync();
        }

        private async Task ShowWhatsNewDialogAsync()
        {
            string lastSeen = AppSettings.Get("lastSeenVersion");

            // The dialog is shown whenever the stored value differs from the current version, so
            // moving to an older version shows it as well.
            if (lastSeen == AppInfo.Version) return;

            // The new version is stored before the dialog opens, so closing the app during the
            // dialog does not bring it back on the next start.
            AppSettings.Set("lastSeenVersion", AppInfo.Version);

            var dialog = new Views.WhatsNewDialog
            {
                XamlRoot = this.Content.XamlRoot,
                RequestedTheme = ElementTheme.Dark
            };
            await dialog.ShowAsync();
        }

        private void UpdateWorkingDirUI()
        {
            var dir = ViewModel.SaveDirectory;
            bool hasDir = !string.IsNullOrEmpty(dir);
            // With a directory set, the icon is blue, the path is white and upright, and the hint
            // is shown. Without one, both are grey, the text reads "Not set" in italics, and the
            // hint is hidden.
            WorkingDirIcon.Foreground = hasDir
                ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0x60, 0xA5, 0xFA))
                : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0x9E, 0x9E, 0x9E));
            WorkingDirPathText.Text = hasDir ? ShortenPath(dir) : "Not set";
            WorkingDirPathText.FontStyle = hasDir ? Windows.UI.Text.FontStyle.Normal : Windows.UI.Text.FontStyle.Italic;
            WorkingDirPathText.Foreground = hasDir
                ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0xFF, 0xFF, 0xFF))
                : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0x9E, 0x9E, 0x9E));
            WorkingDirHintText.Visibility = hasDir ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void WorkingDir_Click(object sender, RoutedEventArgs e)
        {
            var picker = new Windows.Storage.Pickers.FolderPicker()
            {
                SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
                FileTypeFilter = { "*" }
            };
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));
            var folder = await picker.PickSingleFolderAsync();
            if (folder is not null)
                App.ViewModel.SaveDirectory = folder.Path;
        }

        /// <summary>
        /// With a home folder of C:\Users\me, the path C:\Users\me\Docs\Certs\Out becomes
        /// ~\Docs\Certs\Out, which has four parts and is cut down to …\Certs\Out. A path of three
        /// or fewer parts is returned after only the home replacement.
        /// </summary>
        private static string ShortenPath(string path)
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (path.StartsWith(home, StringComparison.OrdinalIgnoreCase))
                path = "~" + path[home.Length..];

            var sep = Path.DirectorySeparatorChar;
            var parts = path.Split(sep);
            if (parts.Length > 3)
                path = $"{"…"}{sep}{string.Join(sep, parts[^2..])}";
            return path;
        }

        private void NavView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
        {
            if (args.SelectedItem is not NavigationViewItem item) return;
            var tag = item.Tag?.ToString();
            // Maps the item tag to a page type. Any tag not listed here, including a missing one,
            // yields null, and then no navigation happens and _currentNavigationTag keeps its old
            // value.
            Type? pageType = tag switch
            {
                "home" => typeof(Views.HomePage),
                "csr" => typeof(Views.CSRGeneratorPage),
                "pfx" => typeof(Views.PFXGeneratorPage),
                "chainbuilder" => typeof(Views.ChainBuilderPage),
                "cryptwalk" => typeof(Views.CryptWalkPage),
                "chainextractor" => typeof(Views.ChainExtractorPage),
                "inventory" => typeof(Views.CertInventoryPage),
                "keyextractor" => typeof(Views.KeyExtractorPage),
                "clearpass" => typeof(Views.ClearPassPage),
                "ise" => typeof(Views.ISEPage),
                "adfs" => typeof(Views.ADFSPage),
                "help" => typeof(Views.HelpPage),
                "settings" => typeof(Views.SettingsPage),
                _ => null
            };
            if (pageType is not null)
            {
                _currentNavigationTag = tag;
                // Inventory page handles license gating itself (open trial + locked states),
                // so don't double up with the shell-level purchase overlay.
                var param = (tag == "inventory" && License.IsGated) ? (object?)true : null;
                ContentFrame.Navigate(pageType, param);
                // Refresh shell paywall so it doesn't cover the newly-navigated inventory page.
                if (License.IsGated) UpdateLicenseUI();
            }
        }

        /// <summary>
        /// Positional record used as the JSON shape for the saved window position and size.
        /// </summary>
        private record WindowState(int X, int Y, int Width, int Height);

    }
}
