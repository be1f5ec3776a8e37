using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;

namespace RenteVan.Desktop;

/// <summary>
/// Keeps a window's placement between sessions in %LOCALAPPDATA%\Prism\window.json. A saved
/// placement that no longer meets any screen (a monitor was removed) is ignored.
/// </summary>
public static class WindowBounds
{
    private sealed record Placement(double Left, double Top, double Width, double Height, bool Maximized);
    private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prism", "window.json");

    public static void Track(Window window)
    {
        try
        {
            if (File.Exists(FilePath) && JsonSerializer.Deserialize<Placement>(File.ReadAllText(FilePath)) is { } saved
                && OnScreen(new Rect(saved.Left, saved.Top, saved.Width, saved.Height)))
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                (window.Left, window.Top, window.Width, window.Height) = (saved.Left, saved.Top, saved.Width, saved.Height);
                if (saved.Maximized) window.WindowState = WindowState.Maximized;
            }
        }
        catch (Exception error) when (error is IOException or JsonException or UnauthorizedAccessException) { }
        // Only a real close saves: hiding to the tray cancels Closing. (After Closed the window
        // no longer knows its bounds.)
        window.Closing += (_, e) =>
        {
            var bounds = window.RestoreBounds;
            if (e.Cancel) return;
            if (bounds.IsEmpty || !OnScreen(bounds)) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(new Placement(bounds.Left, bounds.Top, bounds.Width, bounds.Height, window.WindowState == WindowState.Maximized)));
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
        };
    }

    /// <summary>Self-test: once laid out, the window has a usable size on a screen.</summary>
    public static async Task VerifyAsync(Window window)
    {
        await window.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle);
        var bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;
        if (!OnScreen(bounds)) throw new InvalidOperationException("Verification failed: window placement is off screen");
    }

    private static bool OnScreen(Rect bounds) => bounds.Width >= 200 && bounds.Height >= 150 && bounds.IntersectsWith(
        new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight));
}
