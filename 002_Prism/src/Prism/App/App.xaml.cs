using System.Diagnostics;
using System.IO;
using System.Windows;
using Prism.Core;

namespace Prism.App;

/// <summary>
/// Start-up: "--smoke-test &lt;folder&gt;" and "--startup-check &lt;file&gt;" run the two self-tests with
/// their own settings; anything else is a launch request (paths, or --shell-open|--shell-compress|
/// --shell-extract &lt;path&gt;) that a running Prism takes over, or that opens the first window.
/// </summary>
public partial class App : Application
{
    private static readonly CancellationTokenSource session = new();
    private SingleInstance? instance;

    public static bool IsSmokeTest { get; private set; }
    public static Stopwatch StartupClock { get; } = Stopwatch.StartNew();
    public static CancellationToken SessionToken => session.Token;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        if (e.Args.Length == 2 && e.Args[0] is "--smoke-test" or "--startup-check")
        {
            IsSmokeTest = true;
            var folder = e.Args[1];
            var smoke = e.Args[0] == "--smoke-test";
            var settings = smoke ? Path.GetFullPath(folder) : Path.Combine(Path.GetTempPath(), "Prism-startup-" + Guid.NewGuid().ToString("N"));
            var preferences = AppPreferences.Load(Path.Combine(settings, "preferences.json"));
            // The start-up check measures a plain start, without the first-run scan prompt.
            if (!smoke) preferences.ScanSetupCompleted = true;
            var test = Open(preferences);
            _ = smoke ? test.RunSmokeTest(folder) : test.RunStartupCheck(folder);
            return;
        }

        LaunchRequest request;
        try { request = LaunchRequest.Parse(e.Args); }
        catch (ArgumentException error)
        {
            MessageBox.Show(error.Message, "Prism", MessageBoxButton.OK, MessageBoxImage.Warning);
            Shutdown(2);
            return;
        }
        instance = new SingleInstance();
        if (!instance.IsFirst)
        {
            // A second launch hands its request to the running Prism and ends.
            try { instance.Forward(request); }
            catch (Exception error) when (error is IOException or TimeoutException or UnauthorizedAccessException)
            { MessageBox.Show("Prism is running but did not answer: " + error.Message, "Prism", MessageBoxButton.OK, MessageBoxImage.Warning); }
            Shutdown();
            return;
        }
        var window = Open(AppPreferences.Load());
        instance.ListenRequests(forwarded => Dispatcher.BeginInvoke(() =>
        {
            if (forwarded.Paths.Length == 0) window.ActivateFromLaunch(null);
            else window.EnqueueLaunch(forwarded);
        }));
        // A folder opens at once; files (an archive by its content, or a file to preview) and the
        // shell commands go through the window's launch queue.
        if (request.Paths.Length == 0 || request.Action == "open" && request.Paths is [var only] && Directory.Exists(only))
            _ = window.OpenInitial(request.Paths.FirstOrDefault()!);
        else
        {
            _ = window.OpenInitial(null!);
            window.EnqueueLaunch(request);
        }
    }

    private MainWindow Open(AppPreferences preferences)
    {
        ThemeManager.Preferences = preferences;
        var window = new MainWindow(preferences);
        MainWindow = window;
        window.Show();
        return window;
    }

    protected override void OnExit(ExitEventArgs e)
    {
        session.Cancel();
        instance?.Dispose();
        base.OnExit(e);
    }
}
