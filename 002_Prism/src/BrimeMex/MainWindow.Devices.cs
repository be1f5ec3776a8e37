/*
 * Handles the main window's light controls: hue, colour overview, preference saving, connecting
 * and disconnecting, and building the per-device target lists used when sending colours. User
 * actions such as toggling a connection, refreshing, off and restore go through RunBusy. A manual
 * disconnect pauses lightRetry. Connect, Reconnect and the automatic start resume it. The helpers
 * at the end filter targets by device, selection or an explicit colour map, and work out the
 * colour each target should get.
 */
using System.Windows;
using System.Windows.Threading;

namespace BrimeMex;

public partial class MainWindow
{
    private void HueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // While rendering is true the slider's new value is not forwarded, so the wheel only
        // follows slider changes made outside a render pass.
        if (!rendering)
            Wheel.SetHue(Hue.Value);
    }

    private void EditColor(object sender, RoutedEventArgs e)
    {
        ColorOverview.Visibility = Visibility.Collapsed;
        LayoutColorEditor();
    }

    private void HideColorOverview(object sender, RoutedEventArgs e)
    {
        ColorOverview.Visibility = Visibility.Collapsed;
    }

    private void PersistElapsed(object? sender, EventArgs e)
    {
        // The timer is stopped before saving so each start of persist leads to a single save
        // rather than repeated ones.
        persist.Stop();
        SavePreferences();
    }

    private async void ConnectionsChanged(object? sender, EventArgs e)
    {
        await WatchConnections();
    }

    private void OpenCompatibility(object sender, RoutedEventArgs e)
    {
        ShowCompatibility();
    }

    /// <summary>Starts the automatic connection once, after the shell has loaded.</summary>
    private void StartWhenLoaded(bool preview, bool suspendAutomaticConnection,
        bool connect)
    {
        // The started flag makes every call after the first do nothing, even when the first call
        // chose not to connect.
        if (started) return;
        started = true;
        if (!preview && !suspendAutomaticConnection
            && (connect || prefs.AutoConnect))
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                // The window may begin closing between scheduling and the idle callback running,
                // so the state is checked again here.
                if (closing || stopping) return;
                await StartConnections();
            }), DispatcherPriority.ContextIdle);
    }

    private async void ToggleConnection(bool preview)
    {
        // A second toggle while a connect is in progress and no client exists yet cancels the scan
        // instead of starting another attempt.
        if (busy && client is null)
        {
            connectionCancellation?.Cancel();
            SetStatus("正在取消设备扫描…", false);
            return;
        }
        if (preview) EnterControlMode();
        if (client is null)
        {
            lightRetry.Resume();
            await RunBusy(Connect);
        }
        else
        {
            // Pausing retries keeps automatic reconnection from undoing a disconnect the user
            // asked for.
            lightRetry.Pause();
            await RunBusy(Disconnect);
            SetStatus("已手动断开灯光 · 本次运行暂停自动重连", false);
        }
    }

    private async void RefreshDevicesRequested()
    {
        await RunBusy(RefreshDevices);
    }

    private async void OffRequested()
    {
        await RequestOff();
    }

    private async void RestoreRequested()
    {
        await RunBusy(RestoreLast);
    }

    private async Task Reconnect()
    {
        lightRetry.Resume();
        await Disconnect();
        await Connect();
    }

    /// <summary>
    /// A null set means every device is in scope.
    /// </summary>
    private static bool InScope(HashSet<string>? onlyDevices, RgbDevice d)
        => onlyDevices is null || onlyDevices.Contains(d.Identity);

    /// <summary>
    /// Yields the device's enabled targets. With an exact map, only keys in the map are taken.
    /// Without one, selected targets are taken, or every enabled target when allOff is set.
    /// </summary>
    private (RgbDevice Device, LightTarget[] Targets) TargetsFor(RgbDevice d,
        Dictionary<string, uint>? exact, bool allOff)
        => (d, targets.Where(t => t.Device?.Identity == d.Identity && t.Enabled
                && (exact is null ? allOff || t.Selected : exact.ContainsKey(t.Key)))
            .ToArray());

    /// <summary>
    /// When allOff is set, a device counts as having work even with zero matching targets.
    /// </summary>
    private static bool HasWork((RgbDevice Device, LightTarget[] Targets) p,
        bool allOff)
        => p.Targets.Length != 0 | allOff;

    private uint ProjectedColor(LightTarget t, Dictionary<string, uint>? exact,
        bool allOff, SceneState captured)
    {
        // Turning everything off sends 0. Otherwise the colour comes from the captured scene, or
        // from the exact map, where a missing key also gives 0.
        if (allOff) return 0u;
        return exact is null
            ? captured[t.Key]
            : exact.GetValueOrDefault(t.Key);
    }

    private uint CalibratedColor(RgbDevice d, Dictionary<string, uint> colors,
        LightTarget t)
        => Calibrate(d, colors[t.Key]);

    /// <summary>
    /// Keeps only keys whose state is true and that already have a last sent colour, and maps each
    /// one to that colour. Keys that were never sent are dropped.
    /// </summary>
    private Dictionary<string, uint> ResentColors(
        IEnumerable<KeyValuePair<string, bool>> states)
        => states.Where(p => p.Value && lastSent.ContainsKey(p.Key))
            .ToDictionary(p => p.Key, p => lastSent[p.Key]);
}
