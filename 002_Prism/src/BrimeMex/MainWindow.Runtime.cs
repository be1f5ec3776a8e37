/*
 * Connects to, disconnects from and displays the lighting hardware in the main window, and builds
 * the scene buttons. RunBusy wraps long actions: it sets a shared busy flag, turns cancellation
 * and errors into status messages, and afterwards runs a deferred close or a queued off request.
 * Connect starts the backend and re-applies saved zone sizes. It then calls RefreshDevices, which
 * calls Populate, and after that commits the connection and restores the lighting session; on
 * failure it tears the session down and updates the retry policy. Populate rebuilds the targets,
 * the device cards and the ColorTarget selection from `devices` and `prefs`, filling in default
 * colour slots and draft colours. BuildScenes creates one button per catalogue scene.
 */
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Panel = System.Windows.Controls.Panel;

namespace BrimeMex;

public partial class MainWindow
{
    /// <summary>
    /// Works as a re-entrancy guard: while another action runs, a new call returns at once and is
    /// not queued. UpdateActions is called on both edges so controls reflect `busy`. Cancellation
    /// gives a neutral status and any other exception an error status, so callers never see the
    /// exception.
    /// </summary>
    private async Task RunBusy(Func<Task> action)
    {
        if (busy) return;
        busy = true; UpdateActions();
        try { await action(); }
        catch (OperationCanceledException) { SetStatus("当前颜色发送已停止", false); }
        catch (Exception ex) { SetStatus(ex.Message, true); }
        finally
        {
            busy = false; UpdateActions();
            // A pending exit takes priority over a queued off request. Close is posted through the
            // dispatcher, not called inline. The off request re-enters RunBusy only after `busy`
            // is cleared, so it passes the guard.
            if (pendingExit) { pendingExit = false; Dispatcher.BeginInvoke(Close); }
            else if (offQueued) { offQueued = false; await RunBusy(() => ApplyLighting(true)); }
        }
    }

    /// <summary>
    /// Checks run in order: preview needs no hardware, an existing client is a no-op, and a missing
    /// driver pauses auto-retry. A non-elevated process saves preferences, stops the monitor view,
    /// relaunches elevated and closes this window.
    /// </summary>
    private async Task Connect()
    {
        if (preview) { SetStatus("界面演示 · 无需连接硬件"); return; }
        if (client is not null) return;
        if (!backend.PawnInstalled) { lightRetry.Pause(); SetStatus("缺少 PawnIO 驱动 · 请在设置中完成首次安装。", true); return; }
        if (!Program.IsAdmin)
        {
            SavePreferences(); // launch preferences must survive the elevated process boundary
            // Native error 1223 is the Win32 "operation cancelled" code raised when elevation is
            // declined. In that case this instance keeps running with auto-connect paused.
            try { if (monitorView is not null) await monitorView.StopAsync(); Program.RelaunchAdmin(); closing = true; Close(); }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
            { lightRetry.Pause(); SetStatus("已取消管理员授权 · 本次运行暂停自动连接，编辑内容已保留", false); }
            return;
        }
        SetStatus("正在检测设备，请稍候…"); ConnectionTitle.Text = "正在检测设备…";
        try
        {
            // Each attempt gets a fresh token source, and the previous one is disposed first.
            // UpdateActions then runs with the new source in place.
            connectionCancellation?.Dispose(); connectionCancellation = new CancellationTokenSource();
            UpdateActions();
            client = await backend.StartAsync(connectionCancellation.Token);
            devices = await client.ReadDevicesAsync();
            // Saved resize decisions are validated against fresh limits after each restart.
            foreach (RgbDevice original in devices.ToArray())
            {
                // The outer loop walks an array copy, because `devices` is replaced after every
                // resize. The device and zone are therefore looked up again by Identity and Index
                // in the fresh list. Only zones with Minimum != Maximum are resizable. A saved
                // size under "identity|index" is applied only if it differs from Count and lies in
                // [Minimum, Maximum]. Example: Count 0, range 0..120, saved 30 gives a resize to
                // 30, while a saved 200 is ignored. If the device vanishes after a re-read, Single
                // throws and the outer catch treats it as a failed connection.
                foreach (RgbZone originalZone in original.Zones.Where(z => z.Minimum != z.Maximum))
                {
                    RgbDevice device = devices.Single(d => d.Identity == original.Identity);
                    RgbZone zone = device.Zones.Single(z => z.Index == originalZone.Index);
                    if (prefs.ZoneSizes.TryGetValue($"{device.Identity}|{zone.Index}", out int saved)
                        && saved != zone.Count && saved >= zone.Minimum && saved <= zone.Maximum)
                    { await client.ResizeAsync(device, zone, saved); devices = await client.ReadDevicesAsync(); }
                }
            }
            await RefreshDevices();
            // RefreshDevices has already shown the empty state by now. The throw routes to the
            // catch below, so an empty scan counts as a failed attempt.
            if (devices.Count == 0) throw new IOException("未发现灯光设备，请查看硬件兼容目录和连接日志。");
            backend.CommitConnection();
            // The connection is committed, the first health check is scheduled 15 seconds later,
            // and the retry policy is told the connection succeeded, all before scene restore.
            nextHealthCheck = DateTimeOffset.Now.AddSeconds(15);
            lightRetry.Connected();
            // A failed scene restore does not undo the connection; it only reports an error
            // status.
            try { await RestoreLightingSession(true); }
            catch (Exception restore) { SetStatus("设备已连接，场景恢复未完成：" + restore.Message, true); }
        }
        catch (Exception ex)
        {
            Backend.Log("连接失败：" + ex);
            // Lighting conflicts and cancellations pause auto-retry instead of counting as
            // failures. Only other errors advance the policy toward Exhausted.
            if (ex is LightingConflictException or OperationCanceledException) lightRetry.Pause(); else lightRetry.Failed(DateTimeOffset.Now);
            // Runs the same teardown as Disconnect, so a failed attempt leaves no client, no
            // devices and no delivered snapshot.
            client?.Dispose(); client = null; sessionConfirmed = false; devices.Clear(); dirty = true; deliveredSnapshot = null; Populate(); await backend.StopAsync();
            // Once retries are exhausted, the error is rewrapped with an extra explanation and the
            // original kept as inner exception. Otherwise it is rethrown unchanged for RunBusy to
            // display.
            if (lightRetry.Exhausted) throw new IOException("连接连续失败，已暂停自动重试；请查看诊断记录。" + ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Acts only in preview. It removes every per-device preference, draft colour and selection
    /// tied to the demo devices, then resets session state and restores the last delivery setting.
    /// Scenes and brightness are left as they are.
    /// </summary>
    private void EnterControlMode()
    {
        if (!preview) return;
        // Demo affordances and colours cannot become persisted hardware control policy.
        foreach (RgbDevice d in devices)
        {
            prefs.ColorSlots.Remove(d.Identity); prefs.Names.Remove(d.Identity); prefs.SeparatePorts.Remove(d.Identity);
            // Keys are copied with ToArray before removal, so the dictionary is not modified while
            // it is being enumerated. The trailing "|" in the ordinal prefix stops identity "A"
            // from matching keys of "AB".
            foreach (string k in Draft.Colors.Keys.Where(k => k.StartsWith(d.Identity + "|", StringComparison.Ordinal)).ToArray()) Draft.Colors.Remove(k);
            foreach (string k in prefs.Selected.Keys.Where(k => k.StartsWith(d.Identity + "|", StringComparison.Ordinal)).ToArray()) prefs.Selected.Remove(k);
        }
        monitorView?.EndPreview();
        preview = false; Title = "棱镜 PRISM " + Program.Version;
        devices.Clear(); restoreColors.Clear(); restoreDraft = null; lastSent.Clear(); lastAppliedDraft = null; failedDevices.Clear(); offPreview = false; dirty = true;
        delivery = prefs.LastDelivery; deliveredSnapshot = null; Populate();
        SetStatus("已进入正式控制 · 场景与亮度已保留，连接后点击应用点亮设备");
    }

    /// <summary>
    /// Teardown sits in finally, so the client is disposed and the backend stopped even if StopSync
    /// throws. The status message is set only when StopSync succeeds.
    /// </summary>
    private async Task Disconnect()
    {
        try { await StopSync(); }
        finally { client?.Dispose(); client = null; sessionConfirmed = false; devices.Clear(); dirty = true; deliveredSnapshot = null; Populate(); await backend.StopAsync(); }
        SetStatus("已断开灯控连接 · 动态同步已停止");
    }

    private async Task RefreshDevices()
    {
        // In preview there is no client, so the demo devices stay as they are and only the UI is
        // rebuilt.
        if (client is not null) devices = await client.ReadDevicesAsync();
        Populate();
        SetStatus(preview ? "演示设备 · 非硬件扫描结果" : devices.Count == 0 ? "未发现可控设备，请检查驱动和连接" : "已识别 " + devices.Count + " 个设备 · " + devices.Count(d => d.Type == DeviceType.Memory) + " 根内存；颜色示意仅代表编辑内容");
    }

    /// <summary>
    /// Name precedence is a non-blank custom name, then the visual profile title, then for memory
    /// the name plus a two-digit ordinal, then the raw name.
    /// </summary>
    private string DeviceName(RgbDevice d)
    {
        if (prefs.Names.TryGetValue(d.Identity, out string? custom) && !string.IsNullOrWhiteSpace(custom)) return custom!;
        DeviceVisual? visual = VisualFor(d);
        if (visual is not null) return visual.Title;
        if (d.Type == DeviceType.Memory)
        {
            // The ordinal is the 1-based position among memory devices sorted by ordinal Identity.
            // Example: identities "b" and "a" give "a" 01 and "b" 02.
            int ordinal = devices.Where(x => x.Type == DeviceType.Memory).OrderBy(x => x.Identity, StringComparer.Ordinal).ToList().FindIndex(x => x.Identity == d.Identity) + 1;
            return d.Name + " · " + ordinal.ToString("00");
        }
        return d.Name;
    }

    /// <summary>
    /// Demo devices whose Location has the demo prefix get built-in visuals, and memory titles are
    /// numbered Id+1 with two digits. Any other device is looked up in HardwareProfile.Items by
    /// Identity, which yields null if absent.
    /// </summary>
    private DeviceVisual? VisualFor(RgbDevice d)
        => preview && d.Location.StartsWith("演示", StringComparison.Ordinal)
            ? d.Type != DeviceType.Memory ? new("主板与风扇灯", "M25 G2 · 黑色 · 无限镜", "fan") : new("OC LAB " + (d.Id + 1).ToString("00"), "VORTEX · 48GB · DDR5-6000", "ram")
            : HardwareProfile.Items.GetValueOrDefault(d.Identity);

    private void Populate()
    {
        // The selected target key is remembered so the same target can be reselected after every
        // collection is rebuilt.
        string? previous = (ColorTarget.SelectedItem as LightTarget)?.Key;
        targets.Clear(); DeviceCards.Children.Clear(); deviceResults.Clear(); deviceArts.Clear();
        foreach (RgbDevice d in devices.OrderBy(d => d.Type == DeviceType.Memory ? 0 : 1).ThenBy(d => d.Identity, StringComparer.Ordinal))
        {
            // Memory devices without a slot alternate between slots 0 and 1, based on how many
            // existing slots are 0 or 1. Example: the first stick sees 0 and gets slot 0, the
            // second sees 1 and gets 1, the third gets 0. Other devices get slot 2, which does not
            // affect the alternation.
            if (!prefs.ColorSlots.ContainsKey(d.Identity)) prefs.ColorSlots[d.Identity] = d.Type == DeviceType.Memory ? prefs.ColorSlots.Values.Count(v => v is 0 or 1) % 2 : 2;
            string name = DeviceName(d);
            StackPanel panel = new();
            System.Windows.Controls.Border card = new() { CornerRadius = new CornerRadius(14), Padding = new Thickness(12, 10, 12, 8), Margin = new Thickness(0, 0, 14, 10), BorderThickness = new Thickness(1), Child = panel };
            card.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "Surface"); card.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "Line");

            Grid header = new(); header.ColumnDefinitions.Add(new()); header.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            header.Children.Add(Label(name, 13, "Ink"));
            System.Windows.Controls.TextBlock results = Label(preview ? "演示" : LightingCompatibility.Badge(d), 12, "Good");
            results.MaxWidth = 75; results.Margin = new Thickness(10, 3, 10, 3);
            System.Windows.Controls.Border pill = new() { Child = results, CornerRadius = new CornerRadius(10) };
            pill.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "Bg"); Grid.SetColumn(pill, 1); header.Children.Add(pill);
            // deviceResults and deviceArts are keyed by Identity and were cleared above, so each
            // holds only this rebuild's controls.
            deviceResults[d.Identity] = results;
            panel.Children.Add(header);
            DeviceVisual? visual = VisualFor(d);
            System.Windows.Controls.TextBlock subtitle = Label(visual?.Subtitle ?? (d.Type == DeviceType.Memory ? "内存灯光" : d.Name), 12, "Muted"); subtitle.Margin = new Thickness(0, 5, 0, 0); panel.Children.Add(subtitle);
            StudioArt art = new() { Kind = visual?.Art ?? "ram", Height = 114, Margin = new Thickness(-10, 4, -10, 2), Visibility = Visibility.Collapsed, ToolTip = "棱镜品牌视觉 · 不代表设备实物或实时灯色" };
            deviceArts[d.Identity] = art;
            panel.Children.Add(art);
            card.MouseEnter += (_, _) => card.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "Accent");
            card.MouseLeave += (_, _) => card.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "Line");

            Grid body = new(); body.ColumnDefinitions.Add(new()); body.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            StackPanel primary = new(); body.Children.Add(primary); panel.Children.Add(body);
            // A broadcast-capable device not set to separate ports gets one always-enabled group
            // target with zone -1. Otherwise each zone becomes a target, enabled only when the
            // device supports static colour and the zone has LEDs.
            if (d.SupportsBoardBroadcast && !prefs.SeparatePorts.GetValueOrDefault(d.Identity)) AddTarget(primary, d, -1, name + " · 整组", true);
            else foreach (RgbZone zone in d.Zones) AddTarget(primary, d, zone.Index, d.Type == DeviceType.Memory ? name : ZoneLabel(zone), d.SupportsStatic && zone.Count > 0);

            StackPanel details = new();
            details.Children.Add(Label(d.Name, 12, "Muted"));
            details.Children.Add(Label(LightingCompatibility.Features(d), 12, "Muted"));
            Button rename = Button("更改设备名称", () => RenameDevice(d), true); rename.HorizontalAlignment = HorizontalAlignment.Left; details.Children.Add(rename);
            details.Children.Add(Button("色彩与方向校准", () => ShowCalibration(d), true));
            details.Children.Add(Button("控制器原生灯效", () => ShowNativeModes(d), true));
            Button identify = Button("低亮度定位设备", () => RunBusy(() => IdentifyDevice(d, -1)), true);
            // This is evaluated once when the card is built, including the current `busy` value.
            identify.IsEnabled = LightingCompatibility.CanSync(d)
                                 && d.Colors.Length > 0
                                 && d.Zones.All(z => z.Count > 0)
                                 && !busy;
            identify.ToolTip = "需先配置实际接口灯珠数量，定位时保留原颜色";
            ToolTipService.SetShowOnDisabled(identify, true);
            details.Children.Add(identify);
            if (visual is not null) details.Children.Add(Label(d.Type == DeviceType.Memory ? "本机命名档案：OC LAB / Origin Code Vortex。配图为通用品牌视觉，不代表实物型号。" : "本机接线档案：PHANTEKS M25 G2 经主板 ARGB 整组控制，不代表风扇可被单独识别。配图为通用品牌视觉。", 12, "Muted"));
            if (d.Type == DeviceType.Motherboard)
            {
                if (d.SupportsBoardBroadcast)
                {
                    CheckBox separate = new() { Content = "接口分别控制（需配置灯珠）", IsChecked = prefs.SeparatePorts.GetValueOrDefault(d.Identity), FontSize = 12, Margin = new Thickness(0, 8, 0, 5) };
                    // Toggling changes which targets exist, so it marks the state dirty, rebuilds
                    // every card and schedules a save.
                    separate.Click += (_, _) => { prefs.SeparatePorts[d.Identity] = separate.IsChecked == true; dirty = true; Populate(); SaveSoon(); };
                    details.Children.Add(separate);
                }
                // Only resizable zones get an LED-count button, and it runs ConfigureZone under
                // the RunBusy guard.
                foreach (RgbZone zone in d.Zones.Where(z => z.Minimum != z.Maximum))
                {
                    Grid row = new() { Margin = new Thickness(0, 3, 0, 0) }; row.ColumnDefinitions.Add(new()); row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
                    row.Children.Add(Label(ZoneLabel(zone), 12, "Muted"));
                    Button count = Button(zone.Count == 0 ? "设置灯珠" : zone.Count + " 灯珠", () => RunBusy(() => ConfigureZone(d, zone)), true);
                    Grid.SetColumn(count, 1); row.Children.Add(count); details.Children.Add(row);
                }
                details.Children.Add(Label(d.SupportsBoardBroadcast ? "此主板已适配整组控制；分别调色需填写实际灯珠数。" : "配置实际串联灯珠数后控制对应接口。仅识别主板不代表所有接口都已配置。", 12, "Muted"));
            }
            details.Margin = new Thickness(24);
            Button more = Button("详情  ↗", () => Dialog("设备详情", details, 480).ShowDialog(), true);
            more.MinHeight = 30; more.Padding = new Thickness(6, 4, 0, 4); Grid.SetColumn(more, 1); body.Children.Add(more);
            DeviceCards.Children.Add(card);
        }
        // When no device produced a target, two palette targets stand in so the colour editor
        // still has something to edit.
        if (targets.Count == 0)
        {
            targets.Add(new() { Key = "palette-primary", Label = "场景主色" });
            targets.Add(new() { Key = "palette-secondary", Label = "场景辅色" });
        }
        // The `rendering` flag is held while the items source and selection change. Clearing
        // ItemsSource first forces the list to reload. The previous key is reselected if it is
        // still enabled, otherwise the first enabled target is chosen.
        rendering = true;
        ColorTarget.ItemsSource = null;
        ColorTarget.ItemsSource = targets.Where(t => t.Enabled).ToList();
        ColorTarget.SelectedItem = targets.FirstOrDefault(t => t.Key == previous && t.Enabled) ?? targets.FirstOrDefault(t => t.Enabled);
        rendering = false;
        EmptyState.Visibility = devices.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        LayoutCards(); RenderEditor(true); UpdateActions();
    }

    /// <summary>
    /// Replaces the generic header name case-insensitively and leaves the rest of the zone name as
    /// it is.
    /// </summary>
    private static string ZoneLabel(RgbZone z) => z.Name.Replace("Addressable RGB Header", "ARGB 接口", StringComparison.OrdinalIgnoreCase);

    private void AddTarget(Panel panel, RgbDevice d, int zone, string label, bool enabled)
    {
        // The key is "identity|group" for the whole-device target, or "identity|zoneIndex". The
        // same key indexes ZoneNames, Selected and Draft.Colors.
        string key = d.Identity + "|" + (zone < 0 ? "group" : zone.ToString());
        label = prefs.ZoneNames.GetValueOrDefault(key, label);
        // Selection defaults to true when no preference exists but is always false for a disabled
        // target.
        LightTarget target = new() { Key = key, Device = d, Zone = zone, Label = label, Enabled = enabled, Selected = enabled && prefs.Selected.GetValueOrDefault(key, true) };
        targets.Add(target);
        // A default colour is set only once per key. Motherboards take the secondary colour.
        // Memory takes the primary colour when symmetric, otherwise slot 1 maps to secondary and
        // any other slot to primary.
        if (!Draft.Colors.ContainsKey(key))
            Draft.Colors[key] = d.Type == DeviceType.Motherboard ? Draft.Secondary : prefs.SymmetricMemory ? Draft.Primary : prefs.ColorSlots[d.Identity] == 1 ? Draft.Secondary : Draft.Primary;
        // Memory and group targets show generic checkbox text, so the label is exposed through the
        // automation name instead.
        CheckBox check = new() { Content = d.Type == DeviceType.Memory || zone < 0 ? "参与配色" : label, IsChecked = target.Selected, IsEnabled = enabled, FontSize = 12, Margin = new Thickness(-5, 3, 0, 0) };
        AutomationProperties.SetName(check, label);
        check.Click += (_, _) => { target.Selected = check.IsChecked == true; prefs.Selected[key] = target.Selected; dirty = true; RecordDraft(); UpdateActions(); SaveSoon(); };
        panel.Children.Add(check);
    }

    private void LayoutCards() => LayoutExperience();

    /// <summary>
    /// Each swatch uses the first palette's primary and secondary colours. Clicking a button
    /// chooses that scene with palette index 0.
    /// </summary>
    private void BuildScenes()
    {
        SceneButtons.Children.Clear(); sceneControls.Clear(); sceneArts.Clear();
        foreach (LightingScene scene in SceneCatalog.All)
        {
            StackPanel content = new();
            StackPanel swatch = new() { Orientation = System.Windows.Controls.Orientation.Horizontal };
            foreach (string n in new[] { scene.Palettes[0].Primary, scene.Palettes[0].Secondary })
                swatch.Children.Add(new System.Windows.Controls.Border { Width = 23, Height = 5, CornerRadius = new CornerRadius(2), Background = new SolidColorBrush(SceneCatalog.Color(n)), Margin = new Thickness(0, 0, 5, 8) });
            content.Children.Add(swatch); content.Children.Add(Label(scene.Name, 14, "Ink"));
            int p = scene.Brightness;
            System.Windows.Controls.TextBlock detail = Label(p + "% · " + scene.Intent, 12, "Muted"); detail.Margin = new Thickness(0, 4, 0, 0); content.Children.Add(detail);
            Button b = new() { Style = (Style)FindResource("SceneButton"), Content = content, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch, Padding = new Thickness(12, 10, 12, 10), Margin = new Thickness(0, 0, 10, 4) };
            AutomationProperties.SetName(b, scene.Name + "场景");
            b.Click += (_, _) => ChooseScene(scene.Id, 0, true);
            sceneControls[scene.Id] = b;
            SceneButtons.Children.Add(b);
        }
    }
}
