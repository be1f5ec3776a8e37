/*
 * Runs the monitor and cooling pages of the main window. A DispatcherTimer calls Tick, which pulls
 * the newest HardwareSnapshot from MonitorConnection. Tick then renders sensor lines and one
 * FanRow card per fan channel, checks the CPU and GPU alerts and refreshes the owner's experience
 * state. Fan commands from the preset buttons, the restore button and each row's apply button go
 * through Run, which turns a thrown exception into status text. In preview mode the pages show a
 * fixed demo snapshot and no command reaches the worker. StartAsync sets the started flag that
 * ResumeMonitoring, EndPreview and Tick's automatic restart all depend on, so it must run before
 * any of them can start the worker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Button = System.Windows.Controls.Button;
using TextBlock = System.Windows.Controls.TextBlock;

namespace BrimeMex;

public partial class MainWindow
{
    /// <summary>
    /// The monitor and cooling pages over the elevated worker (MonitorConnection): sensor readings,
    /// fan channels with their confirmed use, per-channel modes and group presets, the home page's
    /// numbers and the temperature alerts.
    /// </summary>
    private sealed class MonitorView
    {
        private readonly MainWindow owner;
        /// <summary>
        /// preview means demo data and no worker traffic; suspended lasts from SuspendAsync until
        /// ResumeMonitoring; started lasts from StartAsync until StopAsync and gates every later
        /// restart.
        /// </summary>
        private bool preview, suspended, started;
        private readonly MonitorConnection connection = new();
        private readonly DispatcherTimer timer = new() { Interval = TimeSpan.FromSeconds(1) };
        private readonly StackPanel sensors = new(), fans = new();
        private readonly TextBlock status, coolingStatus;
        /// <summary>
        /// Keyed by sensor and fan id, so each tick rewrites existing controls instead of appending
        /// new ones; entries are cleared only by EndPreview.
        /// </summary>
        private readonly Dictionary<string, TextBlock> sensorLines = [];
        private readonly Dictionary<string, FanRow> fanRows = [];
        /// <summary>
        /// Per alert label, whether that label has already warned and has not yet been re-armed by
        /// cooling down.
        /// </summary>
        private readonly Dictionary<string, bool> alerted = [];
        /// <summary>
        /// lastAlert is shared by CPU and GPU, so the two-minute spacing applies across both;
        /// nextRestart starts at MinValue so the first automatic restart is not delayed.
        /// </summary>
        private DateTimeOffset lastAlert = DateTimeOffset.MinValue, nextRestart = DateTimeOffset.MinValue;

        internal FrameworkElement Monitor { get; }
        internal FrameworkElement Cooling { get; }
        internal HardwareSnapshot? Latest { get; private set; }
        /// <summary>
        /// Preview counts as running even though no worker process exists.
        /// </summary>
        internal bool Running => preview || connection.Running;

        internal MonitorView(MainWindow owner, bool preview)
        {
            this.owner = owner; this.preview = preview;
            status = owner.Label("监控尚未启动", 12, "Muted");
            coolingStatus = owner.Label("风扇保持主板原控制。调速需要逐路确认用途，每次运行都需主动接管。", 12, "Muted");
            Monitor = Page("本机监控", "温度、负载与转速来自提升权限的后台读取进程，每秒更新。", status, sensors);
            var presets = new WrapPanel { Margin = new Thickness(0, 0, 0, 12) };
            // Each preset button awaits the group command through Run and shows the returned text
            // with SetStatus.
            foreach (var (label, mode) in new[] { ("安静", "quiet"), ("均衡", "balanced"), ("强劲", "cool"), ("全速", "full") })
                presets.Children.Add(owner.Button("整机" + label, async () => owner.SetStatus(await Run(() => ApplyGroupPresetAsync(mode))), false));
            presets.Children.Add(owner.Button("全部恢复原控制", async () => owner.SetStatus(await Run(RestoreAsync)), true));
            Cooling = Page("散热", "仅在本主板与控制器上提供调速；温度不可读或达到 80°C 时输出 100%。", coolingStatus, presets, fans);
            timer.Tick += (_, _) => Tick();
            // Seeds Latest so the preview pages have readings before the first timer tick.
            if (preview) Latest = DemoSnapshot();
        }

        /// <summary>
        /// Wraps a heading, a muted note and the given parts in a vertically scrolling panel.
        /// </summary>
        private FrameworkElement Page(string title, string note, params UIElement[] parts)
        {
            var panel = new StackPanel { Margin = new Thickness(26, 22, 26, 22) };
            var heading = owner.Label(title, 23, "Ink"); heading.FontWeight = FontWeights.SemiBold; panel.Children.Add(heading);
            var subtitle = owner.Label(note, 12, "Muted"); subtitle.Margin = new Thickness(0, 4, 0, 16); panel.Children.Add(subtitle);
            foreach (var part in parts) panel.Children.Add(part);
            return new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        internal async Task StartAsync()
        {
            // Set before the timer starts and before connecting, so a failed start still lets Tick
            // retry later.
            started = true;
            timer.Start();
            // When already running, previewing or suspended, this only refreshes the pages from
            // the current snapshot; the timer is started in every case.
            if (preview || suspended || connection.Running) { Tick(); return; }
            try
            {
                status.Text = "正在启动监控后台（需要管理员授权）…";
                await connection.StartAsync();
                status.Text = "监控已连接";
            }
            catch (Exception exception)
            {
                // Pushes the next automatic restart 30 seconds out, so Tick does not retry on the
                // very next second.
                nextRestart = DateTimeOffset.Now.AddSeconds(30);
                status.Text = "监控后台未启动：" + exception.Message;
                Backend.Log("监控启动失败：" + exception.Message);
            }
        }

        internal async Task StopAsync()
        {
            // Clearing started also stops Tick's automatic restarts.
            timer.Stop(); started = false;
            if (!preview) await connection.StopAsync();
        }

        /// <summary>Before sleep the worker hands the fans back and exits; wake starts it again.</summary>
        internal async Task SuspendAsync()
        {
            suspended = true;
            timer.Stop();
            if (!preview) await connection.StopAsync();
        }

        internal void ResumeMonitoring()
        {
            suspended = false;
            // The task is discarded; StartAsync catches a failed connection start itself and
            // reports it in the status line.
            if (started) _ = StartAsync();
        }

        internal void EndPreview()
        {
            // The demo rows and lines are removed because their ids would otherwise stay on the
            // pages next to the real channels.
            preview = false; Latest = null;
            sensors.Children.Clear(); sensorLines.Clear(); fans.Children.Clear(); fanRows.Clear();
            if (started) _ = StartAsync();
        }

        internal void SetEconomy(bool economy)
        {
            // Economy mode slows both the UI tick and the worker's sampling to 5 s; normal mode
            // uses 1 s.
            timer.Interval = TimeSpan.FromSeconds(economy ? 5 : 1);
            if (!preview) _ = connection.SendAsync(new HardwareCommand { Action = "sampling", SampleMilliseconds = economy ? 5000 : 1000 });
        }

        /// <summary>Takes the newest snapshot, updates both pages and the home page, checks alerts.</summary>
        internal void Tick()
        {
            if (!preview)
            {
                // In live mode Latest is simply whatever the connection last received, possibly
                // null.
                Latest = connection.Latest;
                // A worker that went away is started again, at most every 30 seconds.
                if (started && !suspended && !connection.Running && DateTimeOffset.Now >= nextRestart) { nextRestart = DateTimeOffset.Now.AddSeconds(30); _ = StartAsync(); }
            }
            // Until a first snapshot arrives, nothing on the pages or the home page changes.
            if (Latest is not { } snapshot) return;
            // Staleness is judged only for live data; it is shown in the status, passed to every
            // fan row and suppresses alerts.
            bool stale = !preview && !RuntimePolicy.IsFresh(snapshot, DateTimeOffset.Now);
            status.Text = stale ? "读数已过期 · " + snapshot.Status : snapshot.Status;
            // Only temperature, load and fan readings that have a value are shown; a reading whose
            // value turns null keeps its last text.
            foreach (var reading in snapshot.Sensors.Where(s => s.Kind is "Temperature" or "Load" or "Fan" && s.Value is not null))
            {
                if (!sensorLines.TryGetValue(reading.Id, out var line)) { line = owner.Label("", 12, "Ink"); sensorLines[reading.Id] = line; sensors.Children.Add(line); }
                // The unit follows the kind: °C for temperature, % for load and RPM for everything
                // else left by the filter, that is fans.
                line.Text = $"{reading.Hardware} · {reading.Name} · {HomeView.F(reading.Value, reading.Kind == "Temperature" ? "°C" : reading.Kind == "Load" ? "%" : "RPM")}";
            }
            foreach (var fan in snapshot.Fans)
            {
                // A channel first seen in this snapshot gets a new card, appended after the
                // existing ones.
                if (!fanRows.TryGetValue(fan.Id, out var row)) { row = new FanRow(this, fan); fanRows[fan.Id] = row; fans.Children.Add(row.Card); }
                row.Update(snapshot, fan, stale);
            }
            CheckAlerts(snapshot, stale);
            owner.UpdateExperienceState();
        }

        /// <summary>
        /// Warns once when the CPU or GPU reaches the threshold, again only after it fell 5 °C
        /// below it, and never more often than every two minutes.
        /// </summary>
        private void CheckAlerts(HardwareSnapshot snapshot, bool stale)
        {
            // When the alert is skipped here, the alerted flags are left as they were.
            if (!owner.prefs.AlertsEnabled || stale || preview) return;
            foreach (var (type, label, name) in new[] { ("Cpu", "CPU", "CPU Package"), ("GpuNvidia", "GPU", "GPU Core") })
            {
                // A missing or non-finite reading leaves that label's state unchanged.
                if (MonitorReadings.Find(snapshot, type, "Temperature", name)?.Value is not { } value || !float.IsFinite(value)) continue;
                // With a threshold of 85, a reading of 80 or lower re-arms the label, while 81–84
                // keeps its current state, so hovering near the threshold does not repeat the
                // warning.
                if (value <= owner.prefs.AlertTemperature - 5) { alerted[label] = false; continue; }
                // A reading at the threshold blocked only by the two-minute window leaves alerted
                // false, so it warns on a later tick once the window has passed.
                if (value < owner.prefs.AlertTemperature || alerted.GetValueOrDefault(label) || DateTimeOffset.Now - lastAlert < TimeSpan.FromMinutes(2)) continue;
                alerted[label] = true; lastAlert = DateTimeOffset.Now;
                var message = $"{label} 温度 {value:0}°C，已达到提醒阈值 {owner.prefs.AlertTemperature}°C";
                owner.SetStatus(message, true);
                owner.TrayFeedback(message, true);
            }
        }

        /// <summary>
        /// Any exception from the command becomes its message, so the button handlers always get
        /// text to show.
        /// </summary>
        private async Task<string> Run(Func<Task<string>> action)
        {
            try { return await action(); }
            catch (Exception exception) { return exception.Message; }
        }

        /// <summary>
        /// Applies one preset to every channel confirmed as a fan (pumps and unconfirmed channels
        /// are left out) as one all-or-nothing group.
        /// </summary>
        internal async Task<string> ApplyGroupPresetAsync(string mode)
        {
            if (preview) return "界面预览 · 未发送调速指令";
            // Each request takes the group mode but keeps that row's own temperature source, duty
            // and curve.
            var group = fanRows.Values.Where(r => r.Role == "fan").Select(r => r.Request(mode)).ToList();
            if (group.Count == 0) return "请先在散热页确认哪些通道连接风扇。";
            // Whether the whole group is applied is decided by the worker's reply, not by this
            // method.
            var reply = await connection.RequestAsync(new HardwareCommand { Action = "fan-group", Fans = group });
            coolingStatus.Text = reply.Message;
            // The reply message is shown on the cooling page in either case; only the status text
            // is prefixed on rejection.
            return reply.Accepted ? reply.Message : "散热预设未应用：" + reply.Message;
        }

        private async Task<string> RestoreAsync()
        {
            if (preview) return "界面预览 · 未发送调速指令";
            var reply = await connection.RequestAsync(new HardwareCommand { Action = "restore" });
            return reply.Message;
        }

        private async Task<string> ApplyFanAsync(FanRequest request)
        {
            if (preview) return "界面预览 · 未发送调速指令";
            var reply = await connection.RequestAsync(new HardwareCommand { Action = "fan", Fan = request });
            coolingStatus.Text = reply.Message;
            return reply.Message;
        }

        /// <summary>
        /// Fixed readings for the preview pages; the status text marks them as sample data that
        /// controls no real hardware.
        /// </summary>
        private static HardwareSnapshot DemoSnapshot() => new()
        {
            Status = "示例数据 · 不控制真实硬件", CanSetFans = true,
            Sensors =
            [
                new("/intelcpu/0/temperature/0", "示例 CPU", "Cpu", "CPU Package", "Temperature", 46, false),
                new("/intelcpu/0/load/0", "示例 CPU", "Cpu", "CPU Total", "Load", 12, false),
                new("/gpu/0/temperature/0", "示例 GPU", "GpuNvidia", "GPU Core", "Temperature", 41, false),
                new("/ram/load/0", "Total Memory", "Memory", "Memory", "Load", 38, false),
            ],
            Fans = [new("/lpc/nct6798d/0/control/1", "CPU Fan", 980, 45, "default", null, false), new("/lpc/nct6798d/0/control/2", "System Fan #1", 760, 40, "default", null, false)]
        };

        /// <summary>One fan channel: its confirmed use, mode, fixed duty or curve, and apply.</summary>
        private sealed class FanRow
        {
            private readonly MonitorView view;
            private readonly string id;
            private readonly TextBlock title, summary, block;
            private readonly ComboBox role, mode, source;
            private readonly Slider duty;
            private readonly FanCurve curve = new() { Height = 170, Editable = true, Visibility = Visibility.Collapsed };
            private readonly Button apply;
            /// <summary>
            /// Same order as the mode combo items, so SelectedIndex indexes this array; callers
            /// clamp -1 to 0, meaning "default".
            /// </summary>
            private readonly string[] modes = ["default", "quiet", "balanced", "cool", "full", "manual", "curve"];
            /// <summary>
            /// Starting curve points, used until the curve editor reports an edit.
            /// </summary>
            private List<FanPoint> points = [new(35, 45), new(55, 60), new(70, 85), new(80, 100)];
            internal Border Card { get; }
            /// <summary>
            /// Index 0 (unconfirmed) maps to an empty string, which group presets leave out.
            /// </summary>
            internal string Role => role.SelectedIndex switch { 1 => "fan", 2 => "pump", _ => "" };

            internal FanRow(MonitorView view, FanState fan)
            {
                this.view = view; id = fan.Id;
                var owner = view.owner;
                var panel = new StackPanel();
                title = owner.Label(fan.Name + " · " + FanReadings.Channel(fan.Id), 14, "Ink"); title.FontWeight = FontWeights.SemiBold;
                summary = owner.Label("", 12, "Muted");
                panel.Children.Add(title); panel.Children.Add(summary);
                panel.Children.Add(owner.Label(FanReadings.Hint(fan), 12, "Subtle"));
                role = new ComboBox { ItemsSource = new[] { "用途未确认", "风扇", "水泵" }, SelectedIndex = 0, Margin = new Thickness(0, 8, 0, 4) };
                mode = new ComboBox { ItemsSource = modes.Select(FanPolicy.ModeName).ToArray(), SelectedIndex = 0, Margin = new Thickness(0, 0, 0, 4) };
                source = new ComboBox { ItemsSource = new[] { "按 CPU 温度", "按 GPU 温度", "按两者较高" }, SelectedIndex = 0, Margin = new Thickness(0, 0, 0, 4) };
                duty = new Slider { Minimum = 40, Maximum = 100, Value = 80, TickFrequency = 1, IsSnapToTickEnabled = true, Visibility = Visibility.Collapsed };
                block = owner.Label("", 12, "Warn");
                // The mode sent is the one selected at click time, not the one selected when the
                // card was built.
                apply = owner.Button("应用到此通道", async () => owner.SetStatus(await view.Run(() => view.ApplyFanAsync(Request(modes[Math.Max(0, mode.SelectedIndex)]))), false), false);
                foreach (UIElement part in new UIElement[] { role, mode, source, duty, curve, block, apply }) panel.Children.Add(part);
                mode.SelectionChanged += (_, _) => Refresh();
                role.SelectionChanged += (_, _) => Refresh();
                duty.ValueChanged += (_, _) => Refresh();
                // Stores a copy of the edited points, so later changes to the list passed in do
                // not reach this row.
                curve.PointsChanged += changed => { points = [.. changed]; Refresh(); };
                Card = new PixelBorder { Child = panel, Padding = new Thickness(16), Margin = new Thickness(0, 0, 0, 12), CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(1) };
                Card.SetResourceReference(Border.BackgroundProperty, "Surface");
                Card.SetResourceReference(Border.BorderBrushProperty, "Line");
                // Sets the first visibility and validation text before the card is shown.
                Refresh();
            }

            /// <summary>
            /// An unconfirmed row is still sent with role "fan" but with RoleConfirmed false; the
            /// source index 0, 1 or 2 maps to cpu, gpu or max in the combo's order.
            /// </summary>
            internal FanRequest Request(string chosen) => new()
            {
                Id = id, Name = title.Text, Role = Role.Length == 0 ? "fan" : Role, RoleConfirmed = Role.Length > 0, Mode = chosen,
                TemperatureSource = new[] { "cpu", "gpu", "max" }[Math.Max(0, source.SelectedIndex)], Hysteresis = 2, FallSeconds = 30,
                Duty = (int)duty.Value, Curve = [.. points]
            };

            private void Refresh()
            {
                // Shows the duty slider only for manual and the curve editor only for curve.
                var chosen = modes[Math.Max(0, mode.SelectedIndex)];
                duty.Visibility = chosen == "manual" ? Visibility.Visible : Visibility.Collapsed;
                curve.Visibility = chosen == "curve" ? Visibility.Visible : Visibility.Collapsed;
                // Validate returns the error text for the request, or null when it is acceptable.
                var error = FanPolicy.Validate(Request(chosen));
                if (chosen == "curve") curve.Update(Request(chosen));
                block.Text = error ?? "";
                // Re-evaluates the apply button right away from the last snapshot, treating it as
                // fresh until the next tick passes the real stale flag.
                if (view.Latest is { } snapshot && snapshot.Fans.FirstOrDefault(f => f.Id == id) is { } fan) Update(snapshot, fan, false);
            }

            internal void Update(HardwareSnapshot snapshot, FanState fan, bool stale)
            {
                summary.Text = FanReadings.Summary(fan, stale) + (fan.ControlNote is { Length: > 0 } note ? " · " + note : "");
                var chosen = modes[Math.Max(0, mode.SelectedIndex)];
                var reason = FanAvailability.BlockReason(snapshot, fan, stale, FanPolicy.Validate(Request(chosen)) == null);
                // A blocked channel can still send "default", the mode that hands the fan back to
                // the board.
                apply.IsEnabled = reason.Length == 0 || chosen == "default";
                apply.ToolTip = reason.Length == 0 ? "发送后核对 PWM 回读与转速" : reason;
                // Gives the curve editor the current temperature of the row's chosen source,
                // falling back to the CPU when none is set.
                curve.Temperature = FanReadings.Temperature(snapshot.Sensors, Request(chosen).TemperatureSource ?? "cpu");
            }
        }
    }
}
