using System.Windows;

namespace BrimeMex;

/// <summary>
/// Entry point. Without arguments: the WPF App and the main window. "--background" (the logon task)
/// starts connected, in the tray. "--preview" shows the demo devices. "--monitor-worker &lt;pipe&gt;"
/// is the elevated sensor and fan worker MonitorConnection starts; "--apply-update &lt;request&gt;"
/// is the updater process Program.StartUpdate starts.
/// </summary>
public static partial class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        if (args.Length == 2 && args[0] == "--monitor-worker")
        {
            HardwareWorker.RunAsync(args[1]).GetAwaiter().GetResult();
            return Environment.ExitCode;
        }
        if (args.Length == 2 && args[0] == "--apply-update")
        {
            OnlineUpdate.ApplyRequest(args[1]);
            return 0;
        }
        bool background = args.Contains("--background");
        bool preview = args.Contains("--preview");
        var app = new App();
        app.InitializeComponent();
        var window = new MainWindow(preview, suspendAutomaticConnection: false, connect: background);
        app.MainWindow = window;
        window.Show();
        if (background && !preview) window.Dispatcher.BeginInvoke(window.EnterBackground, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        return app.Run();
    }
}
