using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Forms = System.Windows.Forms;

namespace Prism.App.Infrastructure;

/// <summary>
/// The notification-area icon that keeps Prism reachable while its window is hidden: a double
/// click restores the window, a right click opens the themed menu (open, scans, stop, exit).
/// </summary>
public sealed class TrayService : IDisposable
{
    private readonly Forms.NotifyIcon icon;
    public TrayMenu Menu { get; }

    public TrayService(MainWindow window)
    {
        Menu = new TrayMenu(window);
        icon = new Forms.NotifyIcon
        {
            Text = "Prism",
            Icon = Environment.ProcessPath is { } exe ? System.Drawing.Icon.ExtractAssociatedIcon(exe) : null,
            Visible = true
        };
        icon.DoubleClick += (_, _) => window.RestoreFromTray();
        icon.MouseUp += (_, e) =>
        {
            if (e.Button != Forms.MouseButtons.Right) return;
            Menu.Placement = PlacementMode.MousePoint;
            Menu.IsOpen = true;
        };
    }

    public void SetStatus(string status)
    {
        Menu.Status.Header = status;
        // The notification area cuts tips longer than 63 characters.
        var text = "Prism · " + status;
        icon.Text = text.Length > 63 ? text[..63] : text;
    }

    public void ExplainBackground() =>
        icon.ShowBalloonTip(5000, "Prism is still running", "Scans and file operations continue here. Use the tray icon to open Prism or exit.", Forms.ToolTipIcon.Info);

    public void Dispose()
    {
        Menu.IsOpen = false;
        icon.Visible = false;
        icon.Dispose();
    }
}

/// <summary>The tray's menu; Execute runs an entry by its command name.</summary>
public sealed class TrayMenu : ContextMenu
{
    private readonly MainWindow window;
    public MenuItem Status { get; }

    public TrayMenu(MainWindow window)
    {
        this.window = window;
        SetResourceReference(BackgroundProperty, "PanelBrush");
        SetResourceReference(ForegroundProperty, "TextBrush");
        Status = Item("Folder scans", "scans");
        Items.Add(Item("Open Prism", "open"));
        Items.Add(Status);
        Items.Add(Item("Stop scans", "stop"));
        Items.Add(new Separator());
        var exit = Item(window.TrayExitLabel, "exit");
        Items.Add(exit);
        Opened += (_, _) => exit.Header = window.TrayExitLabel;
    }

    private MenuItem Item(string header, string command)
    {
        var item = new MenuItem { Header = header };
        item.Click += (_, _) => Execute(command);
        return item;
    }

    public void Execute(string command)
    {
        IsOpen = false;
        switch (command)
        {
            case "open": window.RestoreFromTray(); break;
            case "scans": window.OpenScanPanel(); break;
            case "stop": window.StopAllScans(); break;
            case "exit": window.ExitFromTray(); break;
        }
    }
}
