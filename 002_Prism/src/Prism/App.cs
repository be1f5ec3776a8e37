/*
 * Starts the app: on launch it applies the saved accent theme, passes the saved vault lock timeout
 * to the vault service, then creates and shows the main window. The App type also gives app-wide
 * static access to one shared view model, the main window once created, and the license service
 * instance. Theme changes work by writing colors and brushes into Application.Resources under the
 * accent keys.
 */
using Microsoft.UI.Xaml;
using PRISM.ViewModels;

namespace PRISM;

/// <summary>
/// Application entry point. Contains app-wide singletons.
/// </summary>
public partial class App : Application
{
    public static MainViewModel ViewModel { get; } = new();
    /// <summary>
    /// Null until OnLaunched runs.
    /// </summary>
    public static MainWindow? MainWindow { get; private set; }
    public static PRISM.Services.LicenseService License => PRISM.Services.LicenseService.Instance;

    public App()
    {
        InitializeComponent();
    }

    protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
    {
        ApplyAccentTheme();
        // A missing setting falls back to "15", giving 15; a value that isn't an integer, such as
        // "abc", fails TryParse and the timeout is left unset.
        if (int.TryParse(PRISM.Services.AppSettings.Get("vaultLockTimeout") ?? "15", out int lockMinutes))
            PRISM.Services.VaultService.Instance.SetAutoLockTimeout(lockMinutes);
        MainWindow = new MainWindow();
        MainWindow.Activate();
    }

    /// <summary>Read accentTheme from settings and apply to the current Application.Resources.</summary>
    public static void ApplyAccentTheme()
    {
        var theme = PRISM.Services.AppSettings.Get("accentTheme") ?? "SystemDefault";
        var res = Microsoft.UI.Xaml.Application.Current.Resources;

        // Only the exact, case-sensitive value "Amber" changes anything; every other value keeps
        // the defaults.
        if (theme == "Amber")
        {
            // Amber / Orange palette
            var amber     = Windows.UI.Color.FromArgb(255, 255, 171,  64);
            var amberLight = Windows.UI.Color.FromArgb(255, 255, 201, 116);
            var amberPale  = Windows.UI.Color.FromArgb(255, 255, 224, 178);
            var orange     = Windows.UI.Color.FromArgb(255, 255, 143,   0);
            var orangeDark = Windows.UI.Color.FromArgb(255, 230, 119,   0);

            res["SystemAccentColor"]       = amber;
            res["SystemAccentColorLight1"] = amberLight;
            res["SystemAccentColorLight2"] = amberPale;
            res["SystemAccentColorDark1"]  = orange;
            res["SystemAccentColorDark2"]  = orangeDark;

            // Also override the accent brushes
            var amberBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(amber);
            res["AccentTextFillColorPrimaryBrush"]   = amberBrush;
            res["AccentTextFillColorSecondaryBrush"]  = amberBrush;
            res["SystemControlHighlightAccentBrush"]  = amberBrush;
        }
        // SystemDefault — do nothing, keep WinUI defaults
    }
}
