/*
 * Builds and shows a modal settings dialog entirely in code, with a sidebar of five section
 * buttons and a compact drop-down that both call show(index). show clears the content panel and
 * rebuilds that section from the local helpers: group adds a headed panel, and row lays out text
 * beside a control. toggle, select and action create checkboxes, drop-downs and buttons on top of
 * row. Every toggle or drop-down change writes to prefs, runs its own refresh and then calls
 * changed, which saves preferences. A SizeChanged handler on the root grid swaps the sidebar for
 * the drop-down when the window is narrow, and show(0) fills the first section before ShowDialog
 * blocks.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using Orientation = System.Windows.Controls.Orientation;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using FontFamily = System.Windows.Media.FontFamily;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace BrimeMex;

public partial class MainWindow : Window
{
    /// <summary>分区式设置窗口；窄窗口时收起侧栏，改用下拉框切换分区。</summary>
    private void ShowSettings()
    {
        // The two-column root holds the 192-pixel sidebar on the left and the main area on the
        // right; resize collapses the left column to width 0 when the window is narrow.
        Grid root = new();
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(192) });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        StackPanel content = new();
        AutomationProperties.SetName(content, "设置内容");
        ScrollViewer scroll = new() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = content };
        StackPanel navPanel = new();
        Border sidebar = new() { Width = 192, Background = BrushKey("Panel"), BorderBrush = BrushKey("Line"), BorderThickness = new Thickness(0, 0, 1, 0), Padding = new Thickness(18, 26, 18, 24), Child = navPanel };
        // The compact section picker starts collapsed and only becomes visible through resize.
        ComboBox compact = new() { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new Thickness(0, 0, 0, 8), Visibility = Visibility.Collapsed };
        UIElement prefix(string text) { return new TextBlock { Text = text, FontFamily = new FontFamily("Segoe UI Emoji"), FontSize = 16, VerticalAlignment = VerticalAlignment.Center }; }
        (string title, string icon, string note)[] sections =
        [
            ("连接与启动", "🔌", "自动连接、开机启动与灯效恢复"),
            ("界面", "🎨", "外观、简约与炫酷皮肤"),
            ("场景与联动", "🔗", "迁移、规则、提醒与硬件兼容"),
            ("PRISM 在线服务", "🆙", "账号与软件更新"),
            ("使用帮助", "💡", "使用说明与诊断入口")
        ];
        // Starting at -1 lets the first show(0) pass the "already selected" guard.
        int selected = -1;
        List<Button> navigation = new();
        TextBlock title = Label(sections[0].title, 24, "Ink"); title.FontWeight = FontWeights.Bold; title.Margin = new Thickness(0, 14, 0, 6);
        TextBlock subtitle = Label(sections[0].note, 12, "Muted"); subtitle.Margin = new Thickness(0, 0, 0, 12);
        TextBlock saved = Label("设置自动保存", 12, "Subtle");
        Grid main = new() { Margin = new Thickness(28, 24, 28, 16) };
        Window dialog = new() { Title = "PRISM 设置", Owner = this, Width = 960, Height = 680, MinWidth = 420, MinHeight = 420, WindowStartupLocation = WindowStartupLocation.CenterOwner, Background = BrushKey("Panel"), Content = root };

        // Called after each toggle or drop-down update has been applied, so the saved preferences
        // already include the new value.
        void changed() { SavePreferences(); saved.Text = "设置已保存"; }

        // Closes the settings dialog first, then runs the follow-up screen or page action.
        void open(Action next) { dialog.Close(); next(); }

        // The panel is appended straight to content, so groups appear in call order and vanish
        // when show clears content for another section.
        StackPanel group(string header)
        {
            StackPanel panel = new() { Margin = new Thickness(0, 0, 0, 18) };
            TextBlock label = Label(header, 14, "Ink"); label.FontWeight = FontWeights.SemiBold; label.Margin = new Thickness(0, 0, 0, 8);
            panel.Children.Add(label);
            content.Children.Add(panel);
            return panel;
        }

        // Text sits in a star column and the control in an auto column. interactive copies the
        // note into the control's help text; the plain status label in the device section passes
        // false.
        void row(StackPanel rows, string name, string note, FrameworkElement control, bool interactive)
        {
            Grid line = new() { Margin = new Thickness(0, 10, 0, 10) };
            line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            line.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            line.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            StackPanel words = new() { VerticalAlignment = VerticalAlignment.Center };
            words.Children.Add(Label(name, 14, "Ink"));
            TextBlock detail = Label(note, 12, "Muted"); detail.Margin = new Thickness(0, 4, 0, 0); detail.TextWrapping = TextWrapping.Wrap;
            words.Children.Add(detail);
            line.Children.Add(words); line.Children.Add(control);
            // Sets the wide-layout column up front; the SizeChanged handler below re-places the
            // control on every resize.
            Grid.SetColumn(control, 1);
            if (interactive) AutomationProperties.SetHelpText(control, note);
            line.SizeChanged += (_, _) =>
            {
                // Below 420 pixels the control drops under the text: with a 380-pixel line it
                // moves to row 1, column 0, spans both columns and stretches, with a 12-pixel top
                // margin.
                bool narrow = line.ActualWidth < 420;
                Grid.SetColumnSpan(words, narrow ? 2 : 1);
                Grid.SetColumn(control, narrow ? 0 : 1);
                Grid.SetRow(control, narrow ? 1 : 0);
                Grid.SetColumnSpan(control, narrow ? 2 : 1);
                control.HorizontalAlignment = narrow ? HorizontalAlignment.Stretch : HorizontalAlignment.Right;
                control.Margin = narrow ? new Thickness(0, 12, 0, 0) : new Thickness(0);
            };
            rows.Children.Add(line);
        }

        void toggle(StackPanel rows, string name, string note, bool value, Action<bool> update)
        {
            CheckBox box = new() { IsChecked = value, VerticalAlignment = VerticalAlignment.Center };
            AutomationProperties.SetName(box, name);
            // A null check state counts as unchecked; the update runs before changed so the save
            // sees the new value.
            box.Click += (_, _) => { update(box.IsChecked.GetValueOrDefault()); changed(); };
            row(rows, name, note, box, true);
        }

        void action(StackPanel rows, string name, string note, Action run)
        {
            Button button = Button("打开", run, false);
            AutomationProperties.SetName(button, name);
            row(rows, name, note, button, true);
        }

        ComboBox select(StackPanel rows, string name, string note, string[] items, int index, Action<int> change)
        {
            // SelectedIndex is set in the initializer before the handler is attached, so the
            // initial value does not trigger change or a save.
            ComboBox combo = new() { ItemsSource = items, SelectedIndex = index, MinWidth = 160, MinHeight = 38 };
            AutomationProperties.SetName(combo, name);
            combo.SelectionChanged += (_, _) =>
            {
                // An index of -1 (no selection) is ignored.
                if (combo.SelectedIndex >= 0) { change(combo.SelectedIndex); changed(); }
            };
            row(rows, name, note, combo, true);
            // Returned so the caller can enable or disable the drop-down later, as the skin
            // buttons do.
            return combo;
        }

        void show(int index)
        {
            // Out-of-range indices and re-selecting the current section do nothing.
            if (index < 0 || index >= sections.Length || selected == index) return;
            // selected is set before compact.SelectedIndex on purpose: that assignment raises the
            // drop-down's SelectionChanged, which calls show again and returns at the guard
            // instead of rebuilding twice.
            selected = index; compact.SelectedIndex = index; title.Text = sections[index].title; subtitle.Text = sections[index].note;
            for (int i = 0; i < navigation.Count; i++) ControlChrome.SetSelected(navigation[i], i == index);
            // Each section is rebuilt from scratch, so values such as prefs fields and driver
            // state are read anew whenever a section is shown.
            content.Children.Clear(); scroll.ScrollToTop();
            if (index == 0)
            {
                StackPanel startup = group("连接与启动");
                toggle(startup, "自动连接灯光与监控", "打开 PRISM 后连接设备，临时断开时自动重试。", prefs.AutoConnect, ChangeAutoConnect);
                action(startup, "启动与恢复", "开机启动、收起到托盘与灯效恢复", () => open(ShowStartupSettings));
                StackPanel background = group("后台运行");
                // Both background toggles store the flag and then call RefreshRuntimeMode.
                toggle(background, "关闭窗口时收起到托盘", "点击 × 后继续运行；彻底关闭请用托盘“完全退出”。", prefs.MinimizeToTray, value => { prefs.MinimizeToTray = value; RefreshRuntimeMode(); });
                toggle(background, "智能低功耗运行", "后台减少刷新，温控保护继续运行。", prefs.LowPowerMode, value => { prefs.LowPowerMode = value; RefreshRuntimeMode(); });
                return;
            }
            if (index == 1)
            {
                StackPanel style = group("界面风格");
                UniformGrid skinGrid = new() { Columns = 2, Margin = new Thickness(14) };
                style.Children.Add(skinGrid);
                List<Button> skins = new();
                // Declared before the loop so the skin buttons' click handlers can reach the
                // appearance drop-down created after it.
                ComboBox? appearance = null;
                foreach ((string skin, string name, string note) in new[] { ("minimal", "简约", "明亮或深色，清晰紧凑"), ("neon", "炫酷", "深蓝光感，玻璃质感与场景色彩") })
                {
                    StackPanel label = new();
                    TextBlock heading = Label(name, 16, "Ink"); heading.FontWeight = FontWeights.SemiBold; label.Children.Add(heading);
                    TextBlock detail = Label(note, 12, "Muted"); detail.Margin = new Thickness(0, 8, 0, 0); label.Children.Add(detail);
                    Button button = Button("", () =>
                    {
                        SwitchSkin(skin);
                        // Each button's Tag holds its skin key, so only the button matching the
                        // chosen skin is marked selected.
                        foreach (Button other in skins) ControlChrome.SetSelected(other, Equals(other.Tag, skin));
                        // Light/dark choice applies only to the minimal skin; the drop-down is
                        // disabled for any other skin.
                        if (appearance is not null) appearance.IsEnabled = skin == "minimal";
                        changed();
                    }, false);
                    button.Content = label; button.Tag = skin; button.Style = (Style)FindResource("ChoiceButton"); button.HorizontalContentAlignment = HorizontalAlignment.Stretch; button.MinHeight = 96; button.Margin = new Thickness(0, 0, 8, 0); button.Padding = new Thickness(16); AutomationProperties.SetName(button, name + "皮肤"); ControlChrome.SetSelected(button, prefs.Skin == skin); skins.Add(button); skinGrid.Children.Add(button);
                }
                // "light" maps to 1, "dark" to 2 and any other value to 0 ("follow system"); the
                // choice maps back through the same order, e.g. picking index 2 stores "dark".
                appearance = select(style, "简约皮肤外观", "简约可切换明暗；炫酷保持深色。", ["跟随系统", "浅色", "深色"], prefs.Appearance == "light" ? 1 : prefs.Appearance == "dark" ? 2 : 0, choice => { prefs.Appearance = new[] { "system", "light", "dark" }[choice]; ApplyTheme(); RefreshArt(); });
                appearance.IsEnabled = prefs.Skin == "minimal";
                StackPanel reading = group("阅读与动效");
                // Scales 1, 1.25, 1.5 and 2 map to indices 1–4 and anything else to 0; choosing
                // "跟随 Windows" stores 0. For example 1.25 shows index 2, and picking index 3
                // stores 1.5.
                select(reading, "文字大小", "调整主界面的文字显示比例。", ["跟随 Windows", "100%", "125%", "150%", "200%"], prefs.TextScale == 1 ? 1 : prefs.TextScale == 1.25 ? 2 : prefs.TextScale == 1.5 ? 3 : prefs.TextScale == 2 ? 4 : 0, choice => { prefs.TextScale = new[] { 0d, 1d, 1.25, 1.5, 2d }[choice]; ApplyTextSize(); });
                toggle(reading, "减少动态效果", "减少界面装饰动画，不影响设备灯效。", prefs.ReduceMotion, value => { prefs.ReduceMotion = value; RefreshArt(); });
                return;
            }
            if (index == 2)
            {
                StackPanel scenes = group("场景与联动");
                action(scenes, "场景与迁移", "分享配色、导入场景与备份本机配置", () => open(ShowDataSettings));
                action(scenes, "自动规则", "按时间、锁屏或唤醒状态切换灯效", () => open(ShowRuleEditor));
                action(scenes, "监控提醒", "设置 CPU / GPU 温度提醒", () => open(ShowAlertSettings));
                StackPanel devices = group("设备支持");
                action(devices, "硬件兼容", "查看设备支持范围与能力说明", () => open(ShowCompatibility));
                // Read once when the section is built; the status label and install row change
                // only when the section is rebuilt.
                bool installed = backend.PawnInstalled;
                TextBlock state = Label(installed ? "已安装" : "未安装", 12, installed ? "Accent" : "Muted");
                row(devices, "内存访问驱动", installed ? "已具备内存灯光访问组件。" : "控制内存灯光需要安装访问驱动。", state, false);
                // The install entry exists only while the driver is reported as not installed.
                if (!installed) action(devices, "安装内存访问驱动", "打开随程序提供的安装向导", () =>
                {
                    // In preview mode only the status text changes and no process is started.
                    if (preview) { saved.Text = "界面预览 · 不启动安装程序"; return; }
                    string path = Path.Combine(AppContext.BaseDirectory, "setup", "PawnIO_setup.exe");
                    // The installer is opened through the shell. A start failure is reported in
                    // the status line, and the method returns whether or not the start succeeded.
                    if (File.Exists(path)) { try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); } catch (Exception) { saved.Text = "未能启动安装程序。"; } return; }
                    saved.Text = "缺少安装组件，请使用完整运行包。";
                });
                TextBlock footer = Label("动态灯效需要后台运行；退出或断电后的静态灯效保持由设备决定。", 12, "Muted"); footer.LineHeight = 21; content.Children.Add(footer);
                return;
            }
            if (index == 3)
            {
                StackPanel online = group("PRISM 在线服务");
                // The note reflects the signed-in user at the moment the section was built.
                action(online, "PRISM 账号", accountUser == null ? "登录、注册与管理个人资料" : "当前登录：" + accountUser.DisplayName, () => open(() => SelectPage("account")));
                action(online, "软件更新", "当前版本 " + Program.Version + " · 检查与安装新版本", () => open(() => SelectPage("updates")));
                TextBlock footer = Label("本机灯光、监控与散热无需登录。社区共用 PRISM 账号，更新由你主动检查和确认。", 13, "Muted"); footer.LineHeight = 23; content.Children.Add(footer);
                return;
            }
            // Reached only for index 4, since the guard rejects anything outside 0–4 and indices
            // 0–3 return earlier.
            StackPanel help = group("使用帮助");
            action(help, "使用说明", "在应用内阅读操作指南与常见问题", () => open(ShowUserGuide));
            action(help, "诊断中心", "查看连接状态与导出脱敏诊断包", () => open(ShowDiagnostics));
            StackPanel trouble = group("问题排查");
            action(trouble, "诊断记录", "打开本机记录所在文件夹", () =>
            {
                if (preview) return;
                // The folder is created first so the shell has an existing path to open.
                Directory.CreateDirectory(Program.DataDir);
                Process.Start(new ProcessStartInfo(Program.DataDir) { UseShellExecute = true });
            });
            TextBlock privacy = Label("配色与外观保存在本机。设备信息和诊断记录不会自动上传。", 13, "Muted"); privacy.LineHeight = 23; content.Children.Add(privacy);
        }

        // Items are added in section order, so a drop-down index equals a section index.
        for (int i = 0; i < sections.Length; i++) compact.Items.Add(sections[i].title);
        // Attached after filling the items; the drop-down's index stays -1 until show(0) sets it.
        compact.SelectionChanged += (_, _) => show(compact.SelectedIndex);
        title.Tag = "Title"; subtitle.Tag = "Subtle";
        for (int i = 0; i < sections.Length; i++)
        {
            // A per-iteration copy is needed because the for-loop variable is shared, and
            // capturing i directly would make every button call show(sections.Length), which the
            // guard ignores.
            int index = i;
            Button nav = new() { Content = new StackPanel { Orientation = Orientation.Horizontal, Background = Brushes.Transparent, Children = { prefix(sections[i].icon), new TextBlock { Text = sections[i].title, Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, FontSize = 14 } } }, Padding = new Thickness(14, 10, 14, 10), Margin = new Thickness(0, i == 0 ? 0 : 4, 0, 0) };
            nav.Click += (_, _) => show(index); StyleButton(nav, true); AutomationProperties.SetName(nav, sections[i].title); navigation.Add(nav); navPanel.Children.Add(nav);
        }
        // The six rows are: drop-down, title, subtitle, an 18-pixel spacer, the scrolling content
        // taking the remaining height, and the save-status line.
        main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18) }); main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        main.Children.Add(compact); Grid.SetRow(compact, 0);
        main.Children.Add(title); Grid.SetRow(title, 1);
        main.Children.Add(subtitle); Grid.SetRow(subtitle, 2);
        main.Children.Add(scroll); Grid.SetRow(scroll, 4);
        main.Children.Add(saved); Grid.SetRow(saved, 5);
        void resize(object? sender, SizeChangedEventArgs e)
        {
            // Under 740 pixels of width, e.g. 700, the sidebar and its column collapse, the
            // drop-down appears and the side margins shrink from 28 to 18.
            bool small = root.ActualWidth < 740;
            sidebar.Visibility = small ? Visibility.Collapsed : Visibility.Visible;
            compact.Visibility = small ? Visibility.Visible : Visibility.Collapsed;
            root.ColumnDefinitions[0].Width = new GridLength(small ? 0 : 192);
            main.Margin = new Thickness(small ? 18 : 28, 24, small ? 18 : 28, 16);
        }
        root.SizeChanged += resize;
        root.Children.Add(sidebar); Grid.SetColumn(sidebar, 0);
        root.Children.Add(main); Grid.SetColumn(main, 1);
        dialog.KeyDown += (_, e) =>
        {
            // Escape closes the dialog and marks the key handled.
            if (e.Key == Key.Escape) { dialog.Close(); e.Handled = true; }
        };
        // The first section is filled before the modal call, which blocks until the dialog closes.
        show(0);
        dialog.ShowDialog();
    }
}
