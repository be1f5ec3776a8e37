using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Prism.App;

namespace RenteVan.Desktop;

/// <summary>
/// The update check: the running version against the release feed named in the preferences
/// (UpdateFeed, JSON such as {"version": "1.4.0", "url": "…"}). It only reports; nothing is
/// downloaded.
/// </summary>
public static class AppUpdates
{
    public static Version Current => typeof(AppUpdates).Assembly.GetName().Version ?? new Version(0, 0, 0);

    public static async Task<string> CheckAsync(string feed, CancellationToken cancellation)
    {
        if (string.IsNullOrWhiteSpace(feed)) return "No release feed is set in the preferences.";
        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        using var document = JsonDocument.Parse(await client.GetStringAsync(feed, cancellation));
        var latest = Version.Parse(document.RootElement.GetProperty("version").GetString()!.TrimStart('v', 'V'));
        var url = document.RootElement.TryGetProperty("url", out var link) ? link.GetString() : null;
        return latest > Current ? $"Prism {latest.ToString(3)} is available." + (url is null ? "" : "\n" + url) : "Prism is up to date.";
    }

    /// <summary>Self-test: the flyout opens and names the running version.</summary>
    public static async Task VerifyPanel(MainWindow window, string output)
    {
        var popup = UpdateFlyout.Open(window, window);
        await window.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle);
        var shown = ((TextBlock)((StackPanel)((Border)popup.Child).Child).Children[0]).Text;
        popup.IsOpen = false;
        if (!shown.Contains(MainWindow.VersionLabel)) throw new InvalidOperationException("Verification failed: update panel shows the running version");
    }
}

public static class UpdateFlyout
{
    public static Popup Open(MainWindow window, FrameworkElement anchor)
    {
        var version = new TextBlock { Text = MainWindow.VersionLabel, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) };
        var status = new TextBlock { Text = "Checking for updates…", TextWrapping = TextWrapping.Wrap, MaxWidth = 300 };
        status.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        var panel = new StackPanel();
        panel.Children.Add(version);
        panel.Children.Add(status);
        var border = new Border { Child = panel, Padding = new Thickness(14), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8) };
        border.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        border.SetResourceReference(Border.BorderBrushProperty, "BorderBrush");
        version.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        var popup = new Popup { Child = border, PlacementTarget = anchor, Placement = PlacementMode.Top, StaysOpen = false, AllowsTransparency = true, IsOpen = true };
        var cancellation = new CancellationTokenSource();
        popup.Closed += (_, _) => cancellation.Cancel();
        _ = Check();
        async Task Check()
        {
            try { status.Text = await AppUpdates.CheckAsync(window.Preferences.UpdateFeed, cancellation.Token); }
            catch (OperationCanceledException) { }
            catch (Exception error) when (error is HttpRequestException or JsonException or FormatException or ArgumentException or KeyNotFoundException or InvalidOperationException)
            { status.Text = "The update check failed: " + error.Message; }
        }
        return popup;
    }
}
