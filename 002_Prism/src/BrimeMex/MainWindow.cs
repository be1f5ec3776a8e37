/*
 * Builds the account footer and the account dialogs (sign-out, password change, help), the
 * settings dialogs for startup, alerts, data migration, per-scene cooling and automation rules,
 * and the path that applies a saved scene. The account dialogs share the accountBusy flag:
 * AccountDialog refuses to close while it is set, and the password flow sets and clears it around
 * its request. Settings controls write straight into prefs and schedule a save with SaveSoon,
 * while export and import go through AppStorage and System.Text.Json. Applying a saved scene first
 * copies it into the draft and target selection (LoadSavedScene), then starts sync or lighting,
 * then optionally a cooling preset.
 */
using System.Globalization;
using System.IO;
using System.Media;
using System.Runtime;
using System.Text.Json;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using CoreWebView2Environment = Microsoft.Web.WebView2.Core.CoreWebView2Environment;
using DataTable = System.Data.DataTable;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using WebView2 = Microsoft.Web.WebView2.Wpf.WebView2;

namespace BrimeMex;

public partial class MainWindow : Window
{
    /// <summary>
    /// Returns a panel holding a divider, a muted note and a wrap row of quiet buttons; neither
    /// button checks accountUser, so both work when signed out.
    /// </summary>
    private UIElement BuildAccountFooter()
    {
        var footer = new StackPanel { Margin = new Thickness(0, 24, 0, 0) };
        footer.Children.Add(CommunityDivider());
        var note = AccountText("本机灯光、监控和散热可独立使用。", 12, "Muted");
        note.Margin = new Thickness(0, 16, 0, 4);
        footer.Children.Add(note);
        var actions = new WrapPanel();
        // The update entry is offered with or without sign-in, as the help text and the settings
        // page say.
        actions.Children.Add(AccountAction("软件更新", () => SelectPage("updates"), "QuietButton"));
        actions.Children.Add(AccountAction("账号帮助", ShowAccountHelp, "QuietButton"));
        footer.Children.Add(actions);
        return footer;
    }
    /// <summary>
    /// Wraps CommunityDialog with the account sizing and text rules; the Closing handler cancels
    /// any close attempt while accountBusy is set, so a dialog cannot vanish mid-request.
    /// </summary>
    private Window AccountDialog(string title, StackPanel panel, double width, double height)
    {
        var dialog = CommunityDialog(title, panel, width);
        // Height is clamped to the work area less 40: asking for 620 on a 600-high work area gives
        // 560, and MinHeight then becomes Min(260, 560) = 260.
        dialog.Height = Math.Min(height, SystemParameters.WorkArea.Height - 40);
        dialog.MinHeight = Math.Min(260, dialog.Height);
        dialog.MinWidth = Math.Min(360, dialog.Width);
        TextOptions.SetTextFormattingMode(dialog, TextFormattingMode.Display);
        TextOptions.SetTextRenderingMode(dialog, TextRenderingMode.Grayscale);
        dialog.Closing += (_, e) => { if (accountBusy) e.Cancel = true; };
        return dialog;
    }
    /// <summary>
    /// The status line starts collapsed and is only filled by SetAccountState; the dialog is
    /// created before the button row so both buttons can call dialog.Close.
    /// </summary>
    private Window CreateAccountLogoutDialog()
    {
        var panel = new StackPanel();
        panel.Children.Add(AccountText("退出当前账号？", 21));
        panel.Children.Add(AccountText("退出后仍可使用灯光、监控和散热，社区私人草稿将清除。", 13, "Muted"));
        var status = AccountText("", 12);
        status.Visibility = Visibility.Collapsed;
        status.Margin = new Thickness(0, 14, 0, 0);
        panel.Children.Add(status);
        var dialog = AccountDialog("退出账号", panel, 460, 300);
        var row = new WrapPanel { Margin = new Thickness(0, 22, 0, 0) };
        panel.Children.Add(row);
        row.Children.Add(AccountAction("取消", dialog.Close, "QuietButton"));
        Button? logout = null;
        logout = AccountAction("确认退出", async () =>
        {
            SetAccountState(status, true, "退出中…");
            try
            {
                // The logout goes through the service's account/logout route; only after it
                // succeeds does ResetAccountIdentity drop the user and the community drafts
                // (communityDraftTitle/Body, communityReplyDrafts). On failure the message is
                // shown and the session stays.
                await new LogoutDialog { owner = this }.SendLogout();
                // On success, preferences are saved and the account page is rebuilt before the
                // success text; the dialog then stays open 450 ms showing it before closing.
                SavePreferences();
                RenderAccountPage();
                SetAccountState(status, false, "已退出。");
                await Task.Delay(450);
                dialog.Close();
                return;
            }
            catch (Exception exception)
            {
                // On any exception the dialog stays open with the message in the status line, and
                // the confirm button can be pressed again.
                SetAccountState(status, false, exception.Message);
                return;
            }
        });
        row.Children.Add(logout);
        return dialog;
    }
    /// <summary>
    /// Three secret fields feed one save action; the dialog variable is assigned before the lambda
    /// runs, so the lambda always sees the real window.
    /// </summary>
    private Window CreateAccountPasswordDialog()
    {
        var dialog = default(Window)!;
        var panel = new StackPanel();
        panel.Children.Add(AccountText("修改密码", 22));
        var old = new AccountSecret(this, "当前密码");
        var password = new AccountSecret(this, "新密码");
        panel.Children.Add(old);
        panel.Children.Add(password);
        var hint = AccountText("12–256 位，包含大小写字母、数字和符号。", 12, "Muted");
        hint.Margin = new Thickness(0, 8, 0, 0);
        panel.Children.Add(hint);
        var confirm = new AccountSecret(this, "确认新密码");
        panel.Children.Add(confirm);
        var status = AccountText("修改后，其他登录会话将失效。", 12, "Muted");
        status.Margin = new Thickness(0, 16, 0, 16);
        panel.Children.Add(status);
        dialog = AccountDialog("PRISM · 账号安全", panel, 480, 600);
        Button save = null!;
        save = AccountAction("更新密码", async () =>
        {
            // A second click while a request is in flight returns at once, since accountBusy is
            // still set.
            if (accountBusy) return;
            // Only the running request shows the busy state; messages before and after it do not.
            bool busy = false;
            // Only the new password and its confirmation are compared here; nothing else in the
            // hint's length or character rule is checked before sending.
            if (password.Value != confirm.Value) { SetAccountState(status, busy, "两次输入的新密码不一致。"); return; }
            // Setting accountBusy both blocks re-entry and makes AccountDialog's Closing handler
            // cancel closes; resizing is locked for the same span.
            accountBusy = true; dialog.ResizeMode = ResizeMode.NoResize;
            SetAccountState(status, true, "正在更新密码…");
            try
            {
                await new PasswordDialog { owner = this, old = old, password = password }.SendPassword();
                // A successful change ends the local session too: the user and the community
                // drafts are dropped and preferences saved before the dialog closes.
                ResetAccountIdentity(); SavePreferences();
                accountBusy = false; dialog.ResizeMode = ResizeMode.CanResize;
                SetAccountState(status, busy, "密码已更新，请重新登录。");
                await Task.Delay(650);
                dialog.Close();
                RenderAccountPage();
                return;
            }
            catch (Exception exception) { SetAccountState(status, busy, exception.Message); return; }
            finally { if (dialog.IsVisible) { accountBusy = false; dialog.ResizeMode = ResizeMode.CanResize; } }
        });
        // IsDefault lets Enter in any field trigger the update.
        save.IsDefault = true;
        panel.Children.Add(save);
        // The three secret fields are cleared whenever the dialog closes, whether the change
        // succeeded, failed or was cancelled.
        dialog.Closed += (_, _) => { old.Clear(); password.Clear(); confirm.Clear(); };
        return dialog;
    }
    private void ShowAccountPassword()
    {
        // No dialog opens without a signed-in user or while another account request runs.
        if (accountUser is null || accountBusy) return;
        CreateAccountPasswordDialog().ShowDialog();
    }
    private void ShowAccountHelp()
    {
        var panel = new StackPanel();
        panel.Children.Add(AccountText("账号帮助", 22));
        // Each tuple becomes a 15-size heading with a 20-unit top gap, followed by its muted body
        // text.
        foreach (var item in new[] { (Title: "登录与注册", Text: "账号由 3–32 位英文、数字或下划线组成。昵称可以修改，会出现在帖子和评论中。"),
            (Title: "密码与登录状态", Text: "密码需为 12–256 位，包含大小写、数字和符号。登录状态仅在本次应用运行期间保留，暂不支持邮件找回。"),
            (Title: "账号使用约定", Text: "请妥善保管凭据、尊重他人隐私；参与社区时不发布违法、侵权或骚扰内容。"),
            (Title: "本机功能", Text: "登录是参与社区交流与反馈的入口。本机灯光、监控、散热和软件更新无需登录。") })
        {
            var heading = AccountText(item.Title, 15); heading.Margin = new Thickness(0, 20, 0, 6); panel.Children.Add(heading);
            panel.Children.Add(AccountText(item.Text, 13, "Muted"));
        }
        var dialog = AccountDialog("PRISM · 账号帮助", panel, 540, 620);
        var close = AccountAction("知道了", dialog.Close);
        close.Margin = new Thickness(0, 24, 0, 0); panel.Children.Add(close);
        dialog.ShowDialog();
    }

    /// <summary>
    /// Shared header for the settings dialogs: 24-unit margin, a size-21 title and a muted note;
    /// callers append their own controls below.
    /// </summary>
    private StackPanel SettingsPanel(string title, string note)
    {
        var panel = new StackPanel { Margin = new Thickness(24) };
        panel.Children.Add(Label(title, 21));
        var subtitle = Label(note, 12, "Muted");
        subtitle.Margin = new Thickness(0, 10, 0, 20);
        panel.Children.Add(subtitle);
        return panel;
    }
    /// <summary>
    /// Each click passes the new checked state to apply and schedules a save; an indeterminate
    /// (null) state counts as false.
    /// </summary>
    private void AddCheck(StackPanel panel, string text, bool value, Action<bool> apply)
    {
        var box = new CheckBox { Content = text, IsChecked = value, Margin = new Thickness(0, 0, 0, 14) };
        box.Click += (_, _) => { apply(box.IsChecked == true); SaveSoon(); };
        panel.Children.Add(box);
    }
    private void ShowStartupSettings()
    {
        var panel = SettingsPanel("启动与恢复", "静态颜色按需写入；动态灯效需要后台运行。配置保存与控制器断电保存是不同能力。");
        // In preview the box is shown unchecked and disabled, and StartupRegistration.Enabled is
        // not read.
        var enabled = !preview && StartupRegistration.Enabled;
        var startup = new CheckBox { Content = "登录 Windows 后自动启动", IsChecked = enabled, IsEnabled = !preview, Margin = new Thickness(0, 0, 0, 12) };
        panel.Children.Add(startup);
        var status = Label("延迟 30 秒启动到托盘，仅在当前账户登录后运行。", 12, "Muted");
        panel.Children.Add(status);
        // The box is disabled while SetAsync runs, so it cannot be toggled twice at once;
        // `enabled` holds the last confirmed state, and on failure the box reverts to it and shows
        // the error.
        startup.Click += async (_, _) =>
        {
            startup.IsEnabled = false;
            try
            {
                await StartupRegistration.SetAsync(startup.IsChecked == true);
                status.Text = "开机启动设置已更新。"; enabled = startup.IsChecked == true;
            }
            catch (Exception exception)
            {
                startup.IsChecked = enabled;
                status.Text = exception.Message;
            }
            finally { startup.IsEnabled = true; }
        };
        AddCheck(panel, "打开应用时直接收起到托盘", prefs.StartInTray, value => prefs.StartInTray = value);
        AddCheck(panel, "连接 / 唤醒后恢复最近已应用灯效", prefs.RestoreLighting, value => prefs.RestoreLighting = value);
        panel.Children.Add(Label("暂停状态不会自动播放；草稿不会自动发送；风扇调速每次都需要主动接管。退出后的灯效保持由控制器决定，断电保持尚未认证。", 12, "Muted"));
        Dialog("启动与恢复", panel, 510).ShowDialog();
    }
    private void ShowAlertSettings()
    {
        var panel = SettingsPanel("监控提醒", "温度达到阈值时提醒一次，降低 5°C 后重新允许提醒；最短间隔两分钟。");
        AddCheck(panel, "启用 CPU / GPU 温度提醒", prefs.AlertsEnabled, value => prefs.AlertsEnabled = value);
        var slider = new Slider { Minimum = 60, Maximum = 100, Value = prefs.AlertTemperature, TickFrequency = 1, IsSnapToTickEnabled = true };
        var label = Label($"提醒阈值 {prefs.AlertTemperature}°C", 14, "Ink");
        panel.Children.Add(label); panel.Children.Add(slider);
        slider.ValueChanged += (_, _) => { prefs.AlertTemperature = (int)slider.Value; label.Text = $"提醒阈值 {prefs.AlertTemperature}°C"; SaveSoon(); };
        Dialog("监控提醒", panel, 460).ShowDialog();
    }
    private void ShowDataSettings()
    {
        var panel = SettingsPanel("场景与配置迁移", "分享场景只包含灯效与配色，不含设备身份。完整备份保留本机设置，导入后先编辑核对，不自动发送控制指令。");
        panel.Children.Add(Button("导出可分享场景", () => ExportConfiguration(false)));
        panel.Children.Add(Button("导出本机配置备份", () => ExportConfiguration(true)));
        panel.Children.Add(Button("导入场景 / 配置", ImportConfiguration));
        panel.Children.Add(Label("数据目录：" + Program.DataDir, 12, "Muted"));
        // The recovery notice is shown only when AppStorage has one, in the warning style.
        if (AppStorage.RecoveryNotice is string recovery) panel.Children.Add(Label(recovery, 12, "Warn"));
        Dialog("场景与迁移", panel, 530).ShowDialog();
    }
    private void ExportConfiguration(bool full)
    {
        var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "PRISM 配置|*.json", FileName = full ? "PRISM-本机备份.json" : "PRISM-场景.json" };
        if (dialog.ShowDialog() != true) return;
        try
        {
            // A full backup writes prefs as it is; a shareable package keeps only name, kind, a
            // sync copy and five state fields, leaving out per-device colors, target selection,
            // cooling mode and the keep flags.
            object content = full ? prefs : new ScenePackage
            {
                Scenes = prefs.Favorites.Select(f => new SavedScene
                {
                    Name = f.Name,
                    State = new SceneState { Scene = f.State.Scene, Variation = f.State.Variation, Brightness = f.State.Brightness, Primary = f.State.Primary, Secondary = f.State.Secondary },
                    Kind = f.Kind, Sync = f.Sync?.Copy()
                }).ToList()
            };
            AppStorage.Save(dialog.FileName, content);
            SetStatus("配置已导出。", false);
        }
        catch (Exception exception) { SetStatus("导出失败：" + exception.Message, true); }
    }
    private void ImportConfiguration()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "PRISM 配置|*.json" };
        if (dialog.ShowDialog() != true) return;
        try
        {
            var info = new FileInfo(dialog.FileName);
            // The 2,000,000-byte limit is checked from file metadata before any text is read.
            if (info.Length > 2_000_000) throw new IOException("配置超过 2 MB 限制。");
            var text = File.ReadAllText(dialog.FileName);
            using var document = JsonDocument.Parse(text);
            List<SavedScene> imported;
            // A SchemaVersion property marks a full Preferences backup; without it the file is
            // read as a scene package, which must declare Version 1.
            if (document.RootElement.TryGetProperty("SchemaVersion", out var version))
            {
                // A SchemaVersion that is not an integer makes GetInt32 throw, which the catch
                // below reports like any other import error.
                if (version.GetInt32() > 2) throw new IOException("此配置来自更新版本，请先升级应用。");
                var full = JsonSerializer.Deserialize<Preferences>(text, AppStorage.Json) ?? throw new IOException("配置为空。");
                imported = full.Favorites ?? [];
                // From a backup only the draft, sync, skin, appearance, low-power and
                // reduce-motion settings replace current values; a sync that is not Valid becomes
                // a new SyncSettings, and any skin other than "minimal" becomes "neon".
                prefs.Draft = full.Draft ?? new SceneState();
                SceneCatalog.Normalize(prefs.Draft);
                prefs.Sync = full.Sync is { Valid: true } ? full.Sync : new SyncSettings();
                prefs.Skin = full.Skin == "minimal" ? "minimal" : "neon";
                prefs.Appearance = full.Appearance;
                prefs.LowPowerMode = full.LowPowerMode;
                prefs.ReduceMotion = full.ReduceMotion;
            }
            else
            {
                var package = JsonSerializer.Deserialize<ScenePackage>(text) ?? throw new IOException("场景为空。");
                if (package.Version != 1) throw new IOException("不支持此场景格式版本。");
                imported = package.Scenes ?? [];
            }
            // Entries that are null or lack State are skipped, and additions are capped so
            // favorites total at most 24: with 20 existing only 4 are added, with 30 existing
            // Max(0, -6) gives 0.
            foreach (var scene in imported.Where(f => f?.State is not null).Take(Math.Max(0, 24 - prefs.Favorites.Count)))
            {
                SceneCatalog.Normalize(scene.State);
                // Selection, per-device colors and cooling mode are stripped, and kind stays
                // "sync" only with a valid sync, so an imported scene never names devices or fan
                // presets.
                scene.Selection = null;
                scene.State.Colors.Clear();
                scene.CoolingMode = null;
                scene.Kind = scene.Kind == "sync" && scene.Sync is { Valid: true } ? "sync" : "static";
                prefs.Favorites.Add(scene);
            }
            // The rebuilt theme, tray, favorites and editors show the imported draft; no lighting
            // is sent to devices, as the status text says.
            ApplyPaletteToTargets(); ApplyTheme(); BuildTrayMenu(); BuildFavorites(); Populate(); LoadSyncEditor(); Edit(true);
            SavePreferences();
            SetStatus("已导入编辑草稿；请在设备页选择本机目标，再主动应用。原有运行状态保持到下一次应用。", false);
        }
        catch (Exception exception) { SetStatus("导入未完成：" + exception.Message, true); }
    }

    /// <summary>
    /// Any IOException from LoadSavedScene (a missing device) propagates to the caller before
    /// anything is applied.
    /// </summary>
    private async Task ApplySavedScene(SavedScene favorite)
    {
        LoadSavedScene(favorite);
        if (favorite.Kind is "sync" && favorite.Sync is { Valid: true }) await StartSync();
        else await ApplyLighting(false);
        // A cooling preset runs only outside preview, when the scene has a mode and a monitor view
        // exists; its result string becomes the status text.
        if (!preview && favorite.CoolingMode is { } mode && monitorView is not null) SetStatus(await monitorView.ApplyGroupPresetAsync(mode), false);
    }
    private void ConfigureSceneCooling(SavedScene scene)
    {
        var panel = SettingsPanel("场景散热策略", "默认只应用灯光。选择散热预设后，仅应用到当前已确认用途的风扇组；水泵和未确认通道排除。");
        // Indexes line up with the combo labels; index 0 ("") means no change and is saved as
        // null, and a stored mode not in the list gives IndexOf -1, which Max turns into 0.
        string[] modes = ["", "quiet", "balanced", "cool", "full"];
        var choice = new ComboBox { ItemsSource = new[] { "不改变散热", "安静", "均衡", "强劲", "全速" }, SelectedIndex = Math.Max(0, Array.IndexOf(modes, scene.CoolingMode ?? "")) };
        panel.Children.Add(choice);
        var dialog = Dialog("场景散热策略", panel, 490);
        panel.Children.Add(Button("保存策略", () => { scene.CoolingMode = choice.SelectedIndex == 0 ? null : modes[choice.SelectedIndex]; SaveSoon(); dialog.Close(); }, false));
        dialog.ShowDialog();
    }
    private void LoadSavedScene(SavedScene favorite)
    {
        // The draft is a copy, so editing it afterwards leaves the favorite unchanged; sync is
        // replaced only when the scene carries a valid one.
        prefs.Draft = favorite.State.Copy();
        if (favorite.Sync is { Valid: true }) prefs.Sync = favorite.Sync.Copy();
        // Each keep flag stored as null in the scene keeps the current preference; the checkboxes
        // are then synced to the result.
        prefs.KeepBrightness = favorite.KeepBrightness ?? prefs.KeepBrightness; prefs.KeepPrimary = favorite.KeepPrimary ?? prefs.KeepPrimary; prefs.SymmetricMemory = favorite.SymmetricMemory ?? prefs.SymmetricMemory;
        KeepBrightness.IsChecked = prefs.KeepBrightness; KeepPrimary.IsChecked = prefs.KeepPrimary; SymmetricMemory.IsChecked = prefs.SymmetricMemory;
        if (favorite.Selection is not null)
        {
            var keys = targets.Select(t => t.Key).ToHashSet();
            // If any key marked selected in the scene is no longer among current targets, loading
            // stops here, after the draft has already been replaced but before the selection
            // changes.
            if (favorite.Selection.Where(x => x.Value).Any(x => !keys.Contains(x.Key))) throw new IOException("此场景包含缺失设备，请在设备页重新选择目标后收藏。");
            // Every current target is set from the scene's selection, and targets the scene does
            // not mention become false.
            foreach (var target in targets) prefs.Selected[target.Key] = favorite.Selection.GetValueOrDefault(target.Key);
        }
        // Devices without their own color are filled in as everywhere else: Type 0 takes
        // Secondary, memory takes Primary under SymmetricMemory, otherwise the colour of its slot.
        // Existing per-device colors are left as they are.
        foreach (var item in targets.Where(t => t.Device is not null)) if (!Draft.Colors.ContainsKey(item.Key)) Draft.Colors[item.Key] = item.Device!.Type == 0 ? Draft.Secondary : prefs.SymmetricMemory ? Draft.Primary : prefs.ColorSlots.GetValueOrDefault(item.Device.Identity) == 1 ? Draft.Secondary : Draft.Primary;
        Populate(); LoadSyncEditor(); Edit(true); SelectLightSection(favorite.Kind == "sync" ? "sync" : "scenes");
    }
    /// <summary>
    /// Draw rebuilds the rule list from prefs.Rules on each call; delete buttons capture their
    /// rule, remove it, save and redraw.
    /// </summary>
    private void ShowRules()
    {
        var panel = SettingsPanel("自动规则", "仅在应用运行并已连接时执行；手动控制会覆盖规则 60 分钟。错过的定时不补发；同时命中时关灯优先。");
        AddCheck(panel, "启用自动规则", prefs.RulesEnabled, value => prefs.RulesEnabled = value);
        var rows = new StackPanel(); panel.Children.Add(rows);
        void Draw()
        {
            rows.Children.Clear();
            foreach (var rule in prefs.Rules)
            {
                // Time rules show their stored time or "--:--"; other triggers map lock and
                // unlock, and anything else is shown as resume.
                var text = rule.Trigger == "time" ? $"{rule.Time ?? "--:--"} · {rule.Action}" : rule.Trigger switch { "lock" => "锁屏", "unlock" => "解锁", _ => "唤醒" } + $" · {rule.Action}";
                var row = new Grid { Margin = new Thickness(0, 0, 0, 8) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var label = Label((rule.Enabled ? "● " : "○ ") + text, 12, "Ink");
                var remove = Button("删除", () => { prefs.Rules.Remove(rule); SaveSoon(); Draw(); });
                Grid.SetColumn(remove, 1); row.Children.Add(label); row.Children.Add(remove);
                rows.Children.Add(row);
            }
        }
        Draw();
        var trigger = new ComboBox { ItemsSource = new[] { "定时", "锁屏", "解锁", "唤醒" }, SelectedIndex = 0, Margin = new Thickness(0, 5, 0, 8) };
        var time = new TextBox { Text = "23:00", ToolTip = "24 小时制 HH:mm", Margin = new Thickness(0, 0, 0, 8) };
        panel.Children.Add(trigger); panel.Children.Add(time);
        // Actions are two fixed ones plus favorite names as they are when the dialog opens; the
        // rule stores the chosen text, not a reference to the favorite.
        var choices = new[] { "全部关灯", "暂停动态" }.Concat(prefs.Favorites.Select(f => f.Name)).ToArray();
        var action = new ComboBox { ItemsSource = choices, SelectedIndex = 0 };
        panel.Children.Add(action);
        var error = Label("", 12, "Warn");
        panel.Children.Add(error);
        panel.Children.Add(Button("添加规则", () =>
        {
            // The trigger index maps onto the stored identifiers; the time text is stored for
            // every trigger but only validated for "time".
            var rule = new AutomationRule { Trigger = new[] { "time", "lock", "unlock", "resume" }[trigger.SelectedIndex], Time = time.Text.Trim(), Action = (string?)action.SelectedItem ?? "" };
            // The exact "hh\:mm" pattern accepts "23:00" and rejects "24:00", since hours must
            // fall in 0–23.
            if (rule.Trigger == "time" && !TimeSpan.TryParseExact(rule.Time, "hh\\:mm", CultureInfo.InvariantCulture, out _)) { error.Text = "请使用 24 小时制 HH:mm。"; return; }
            // The 60-rule cap is checked only after the time format, so a bad time is reported
            // first even when the list is full.
            if (prefs.Rules.Count >= 60) { error.Text = "最多 60 条规则。"; return; }
            prefs.Rules.Add(rule); SaveSoon(); Draw(); error.Text = "";
        }, false));
        Dialog("自动规则", panel, 520).ShowDialog();
    }
}
