/*
 * Drives the home dashboard. The constructor builds one clickable card per scene from SceneCatalog
 * and turns the view's buttons into events for the hosting code to handle. Update takes the latest
 * light delivery, hardware snapshot and connection flags and refreshes the status text, meters,
 * cooling summary and palette swatches, and ignores sensor readings when the snapshot is not
 * fresh. SetAppearance swaps theme brushes and scene art sizes. LayoutHome recomputes columns and
 * margins from the view's size and title font scale, and runs on SizeChanged and after each real
 * appearance change.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrimeMex;

public partial class HomeView
{
    internal event Action<string>? Navigate;
    internal event Action? OffRequested;
    internal event Action? BackgroundRequested;
    internal event Action<string>? SceneRequested;
    internal event Action? ResumeRequested;
    /// <summary>
    /// Maps a "hardware/kind/name" key to a chosen sensor; Update's Reading helper looks it up and
    /// passes the result to MonitorReadings.Find.
    /// </summary>
    internal Dictionary<string, string> SensorChoices { get; set; } = new();
    /// <summary>
    /// Starts null, so the first SetAppearance call always applies the theme.
    /// </summary>
    private (bool Neon, bool Dark)? appearance;
    /// <summary>
    /// Comma-joined colours of the swatches now shown; starts empty, matching the empty key used
    /// when there is nothing to show.
    /// </summary>
    private string paletteKey = "";
    /// <summary>
    /// Kept so SetAppearance can change opacity and height of every scene image after construction.
    /// </summary>
    private readonly List<System.Windows.Controls.Image> sceneImages = new();

    public HomeView()
    {
        InitializeComponent();
        OpenLights.Click += (_, _) => Navigate?.Invoke("lights");
        OpenMonitor.Click += (_, _) => Navigate?.Invoke("monitor");
        OpenCooling.Click += (_, _) => Navigate?.Invoke("cooling");
        HomeOff.Click += (_, _) => OffRequested?.Invoke();
        BackgroundButton.Click += (_, _) => BackgroundRequested?.Invoke();
        HomeResume.Click += (_, _) => ResumeRequested?.Invoke();
        foreach (var scene in SceneCatalog.All)
        {
            var content = new StackPanel();
            var artwork = new System.Windows.Controls.Image { Source = StudioArt.Asset(scene.Id + ".png"), Height = 46, Stretch = Stretch.Uniform, Margin = new Thickness(0, 0, 0, 8) };
            RenderOptions.SetBitmapScalingMode(artwork, BitmapScalingMode.HighQuality);
            // The image is also stored in sceneImages for later theme changes.
            content.Children.Add(artwork); sceneImages.Add(artwork);
            content.Children.Add(new TextBlock { Text = scene.Name, FontSize = 13, FontWeight = FontWeights.SemiBold });
            var mood = new TextBlock { Text = scene.Id == "focus" ? "柔白" : scene.Id == "night" ? "低亮暖光" : scene.Id == "fresh" ? "冰蓝银白" : "蓝紫渐变", FontSize = 10, Margin = new Thickness(0, 4, 0, 0) };
            mood.SetResourceReference(TextBlock.ForegroundProperty, "Muted");
            content.Children.Add(mood);
            // Angle 0 makes a left-to-right strip from the scene's first palette; freezing makes
            // the brush read-only.
            var gradient = new LinearGradientBrush(SceneCatalog.Color(scene.Palettes[0].Primary), SceneCatalog.Color(scene.Palettes[0].Secondary), 0); gradient.Freeze();
            content.Children.Add(new System.Windows.Controls.Border { Background = gradient, Height = 2, CornerRadius = new CornerRadius(1), Margin = new Thickness(0, 10, 0, 0) });
            var scenePanel = new System.Windows.Controls.Button { Content = content, Tag = scene.Id, ToolTip = scene.Intent + " · 应用到已选设备" };
            scenePanel.SetResourceReference(System.Windows.Controls.Button.StyleProperty, "HomeScene");
            AutomationProperties.SetName(scenePanel, "应用" + scene.Name + "场景");
            // The lambda captures this iteration's scene, so each card raises its own Id.
            scenePanel.Click += (_, _) => SceneRequested?.Invoke(scene.Id);
            QuickScenes.Children.Add(scenePanel);
        }
        // appearance is still null here, so this call always sets the resources and then runs
        // LayoutHome; LayoutHome returns early while ActualWidth is 0.
        SetAppearance(false, false);
        SizeChanged += (_, _) => LayoutHome();
    }

    private static void Text(System.Windows.Controls.TextBlock block, string value)
    {
        // Skips the assignment when the text is unchanged, so repeated Update calls with the same
        // values don't touch the TextBlock.
        if (block.Text != value) block.Text = value;
    }

    internal void SetAppearance(bool neon, bool dark)
    {
        // Nullable tuple comparison: returns early only when both flags equal the last applied
        // pair.
        if (appearance == (neon, dark)) return;
        appearance = (neon, dark);
        Resources["HomeHeroFill"] = neon ? Gradient("#10223C", "#0B111E") : Solid(dark ? "#24272E" : "#FFFFFF");
        Resources["HomeHeroEdge"] = Solid(neon ? "#35537B" : dark ? "#454D5A" : "#D9DEE7");
        Resources["HomePanelFill"] = neon ? Gradient("#131D2D", "#101620") : Solid(dark ? "#24272E" : "#FFFFFF");
        Resources["HomeSceneFill"] = neon ? Gradient("#17243A", "#101824") : Solid(dark ? "#24272E" : "#FFFFFF");
        NeonArtwork.Visibility = NeonEdge.Visibility = neon ? Visibility.Visible : Visibility.Collapsed;
        SkinCaption.Text = neon ? "PRISM / SPECTRUM" : "LIGHTING";
        // Non-neon themes get smaller, dimmer scene art.
        foreach (var artwork in sceneImages) { artwork.Opacity = neon ? 1 : 0.78; artwork.Height = neon ? 54 : 38; }
        // Image heights changed, so the layout is recomputed.
        LayoutHome();
    }

    internal void Update(DeliveryRecord? delivery, HardwareSnapshot? snapshot, int devices, bool connected, bool busy, bool preview, bool economy, bool resident, bool neon, bool dark)
    {
        SetAppearance(neon, dark);
        Text(OnlineText, preview ? "界面预览" : busy && !connected ? "正在连接" : (connected ? devices + " 个设备在线" : "等待连接"));
        OnlineDot.SetResourceReference(Ellipse.FillProperty, connected || preview ? "Good" : "Muted");
        // Uses the summary text before the first '·', trimmed, as the headline.
        Text(LightTitle, delivery == null ? "选择灯光场景" : delivery.Off ? "关灯指令已发送" : delivery.Summary.Split('·')[0].Trim());
        Text(LightNote, delivery == null ? "选择下方场景，或进入灯光页调整。" : (preview ? "最近预览" : "最近发送") + " · " + delivery.Time.ToString("HH:mm") + " · " + delivery.Summary);
        // Scene cards and resume are disabled while busy; the off button stays enabled whenever
        // preview or connected, even while busy.
        foreach (System.Windows.UIElement child in QuickScenes.Children) child.IsEnabled = !busy && (preview || connected);
        HomeResume.IsEnabled = !busy && (preview || connected); HomeOff.IsEnabled = preview || connected;
        HomeOff.Content = preview ? "预览关灯" : "全部关灯";
        // Preview counts as fresh. The Reading helper captures this value, so stale snapshots
        // yield null readings and placeholder text.
        var fresh = preview || RuntimePolicy.IsFresh(snapshot, DateTimeOffset.Now);
        float? load = Reading(snapshot, "Cpu", "Load", "CPU Total");
        float? gpu = Reading(snapshot, "GpuNvidia", "Load", "GPU Core");
        // Memory skips Reading and takes the first load sensor on "Total Memory", ignoring
        // SensorChoices.
        float? memory = fresh ? snapshot?.Sensors.FirstOrDefault(s => s.Hardware == "Total Memory" && s.Kind == "Load")?.Value : null;
        float? temp = Reading(snapshot, "Cpu", "Temperature", "CPU Package");
        float? gpuTemp = Reading(snapshot, "GpuNvidia", "Temperature", "GPU Core");
        Text(CpuValue, F(temp, "°C")); Text(GpuValue, F(gpuTemp, "°C"));
        Text(CpuNote, load is not null && float.IsFinite(load.Value) ? "使用率 " + load.Value.ToString("0") + "%" : "等待本机读数");
        Text(GpuNote, gpu is not null && float.IsFinite(gpu.Value) ? "使用率 " + gpu.Value.ToString("0") + "%" : "等待本机读数");
        Text(MemoryValue, F(memory, "%")); Text(MemoryNote, memory is not null && float.IsFinite(memory.Value) ? "物理内存占用" : "等待本机读数");
        SetMeter(CpuLoad, load); SetMeter(GpuLoad, gpu); SetMeter(MemoryLoad, memory);
        // Only fans reporting a positive rpm count; null rpm or 0 is dropped.
        var fans = fresh && snapshot is not null ? snapshot.Fans.Where(f => f.Rpm is > 0).ToArray() : null;
        // Checks run in order: no snapshot, stale data, other fan service, no valid fans, then
        // whether any fan left "default" mode.
        Text(CoolingSummary, snapshot == null ? "等待监控连接" : !fresh ? "等待新的监控数据" : snapshot.OtherFanService ? "转速可读 · 调速被其他服务占用" : fans == null || fans.Length == 0 ? "尚未读取到有效转速" : (!fans.Any(f => f.Mode != "default") ? fans.Length + " 路转速可读 · 保持原控制" : "软件温控运行中 · 温度保护已启用"));
        Text(EnergyBadge, economy ? "智能省电" : "标准采样");
        Text(BackgroundNote, resident ? "关闭窗口后继续在托盘运行" : "可手动收起到托盘继续运行");
        BackgroundButton.IsEnabled = !preview;
        BackgroundButton.ToolTip = preview ? "演示模式不创建后台连接" : "收起窗口，保持连接与温度保护";
        Text(SampleNote, preview ? "示例数据 · 不控制真实硬件" : fresh && snapshot != null ? "本机数据 · " + snapshot.Time.ToString("HH:mm:ss") + " 更新" : "监控尚未就绪");

        // At most five distinct colours; an off or missing delivery gives an empty set and hides
        // the preview.
        var colors = delivery != null && !delivery.Off ? delivery.Colors.Values.Distinct().Take(5).ToArray() : Array.Empty<uint>();
        var key = string.Join(",", colors);
        // Swatches are rebuilt only when the colour set changes, not on every Update.
        if (paletteKey != key) {
            paletteKey = key; PaletteSwatches.Children.Clear();
            foreach (var value in colors) {
                // Each value packs red in the low byte, then green, then blue; 0x0000FF gives pure
                // red.
                System.Windows.Media.SolidColorBrush brush = new(System.Windows.Media.Color.FromRgb((byte)value, (byte)(value >> 8), (byte)(value >> 16))); brush.Freeze();
                PaletteSwatches.Children.Add(new Border { Width = 22, Height = 6, CornerRadius = new CornerRadius(2), Background = brush, Margin = new Thickness(0, 0, 3, 0) });
            }
        }
        PalettePreview.Visibility = colors.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        PaletteNote.Text = preview ? "示例配色" : "最近发送";

        // Looks up a sensor through SensorChoices with key "hardware/kind/name", e.g.
        // "Cpu/Load/CPU Total".
        float? Reading(HardwareSnapshot? source, string hardware, string kind, string name) =>
            fresh && source != null ? MonitorReadings.Find(source, hardware, kind, name, SensorChoices.GetValueOrDefault(hardware + "/" + kind + "/" + name))?.Value : null;
    }

    /// <summary>
    /// Overwrites the light title and note; the next Update writes them again.
    /// </summary>
    internal void RuntimeState(string title, string note)
    {
        Text(LightTitle, title);
        Text(LightNote, note);
    }

    internal void LayoutHome()
    {
        if (ActualWidth <= 0) return;
        // Scale follows the title font size relative to 23, never below 1; a 34.5 size gives 1.5,
        // moving the 860 breakpoint to 1290.
        var scale = Math.Max(1, LightTitle.FontSize / 23);
        // When narrow, the monitor card drops below the controls in column 0 and the gap and
        // monitor columns collapse to zero.
        var narrow = ActualWidth < 860 * scale;
        HomeContent.Margin = new Thickness(ActualWidth < 760 ? 18 : 26, ActualHeight < 500 ? 16 : 22, ActualWidth < 760 ? 18 : 26, 22);
        ControlColumn.Width = new GridLength(narrow ? 1 : 1.65, GridUnitType.Star);
        DashboardGap.Width = new GridLength(narrow ? 0 : 18);
        MonitorColumn.Width = new GridLength(narrow ? 0 : 1, GridUnitType.Star);
        Grid.SetColumn(MonitorCard, narrow ? 0 : 2); Grid.SetRow(MonitorCard, narrow ? 1 : 0);
        MonitorCard.Margin = new Thickness(0, narrow ? 20 : 0, 0, 0);
        // Three metric columns only in the narrow band from 780*scale up to 860*scale; otherwise
        // the metrics stack.
        var metricColumns = narrow && ActualWidth >= 780 * scale;
        Metrics.Columns = metricColumns ? 3 : 1;
        CpuMetric.Margin = GpuMetric.Margin = metricColumns ? new Thickness(0, 14, 18, 8) : new Thickness(0, 16, 0, 16);
        MemoryMetric.Margin = new Thickness(0, 16, 0, 8);
        // Estimates the control column width: when wide, content is capped at 1220, the 18 gap
        // removed and the 1.65 of 2.65 star share taken. At width 1400 and scale 1:
        // (1220-18)*1.65/2.65 ≈ 748, giving 4 scene columns.
        var dashboardWidth = narrow ? ActualWidth - 52 : (Math.Min(ActualWidth - 52, 1220) - 18) * 1.65 / 2.65;
        QuickScenes.Columns = dashboardWidth / scale < 460 ? 2 : 4;
        // Below 760*scale the background card moves under the cooling card and both span two
        // columns.
        var cardsStacked = ActualWidth < 760 * scale;
        Grid.SetColumn(BackgroundCard, cardsStacked ? 0 : 1); Grid.SetRow(BackgroundCard, cardsStacked ? 1 : 0);
        Grid.SetColumnSpan(BackgroundCard, cardsStacked ? 2 : 1);
        Grid.SetColumnSpan(CoolingCard, cardsStacked ? 2 : 1);
        CoolingCard.Margin = new Thickness(0, 0, cardsStacked ? 0 : 14, cardsStacked ? 12 : 0);
    }

    internal static System.Windows.Media.SolidColorBrush Solid(string hex)
    {
        var brush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }

    internal static System.Windows.Media.LinearGradientBrush Gradient(string from, string to)
    {
        // Same-angle diagonal gradient used for the neon theme fills; frozen like Solid.
        var brush = new System.Windows.Media.LinearGradientBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(from), (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(to), 35);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Null, NaN or infinite values show a dash; otherwise the value is rounded, e.g. 47.6 with
    /// "°C" gives "48 °C".
    /// </summary>
    internal static string F(float? value, string unit) =>
        value is { } number && float.IsFinite(number) ? number.ToString("0") + " " + unit : "—";

    internal static void SetMeter(System.Windows.Controls.ProgressBar meter, float? value)
    {
        // Only values from 0 to 100 count; anything else zeroes the bar and hides it with Hidden,
        // which keeps its layout space.
        var valid = value is { } number && float.IsFinite(number) && number >= 0 && number <= 100;
        meter.Value = valid ? value!.Value : 0;
        meter.Visibility = valid ? Visibility.Visible : Visibility.Hidden;
    }
}
