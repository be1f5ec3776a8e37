using System.Buffers.Binary;
using System.Text.Json.Serialization;

namespace BrimeMex;

/// <summary>
/// One controller mode as RgbClient.ParseDevice reads it: the raw descriptor from the mode name on,
/// and where its 40 fixed parameter bytes start (speed minimum, maximum, ..., speed at +24).
/// </summary>
public sealed record RgbMode(string Name, uint Flags)
{
    public byte[] Descriptor { get; init; } = [];
    public int ParametersOffset { get; init; }
    public uint SpeedMin => Parameter(0);
    public uint SpeedMax => Parameter(4);
    public uint PrimarySpeed => Parameter(24);
    private uint Parameter(int at) => ParametersOffset + at + 4 <= Descriptor.Length ? BinaryPrimitives.ReadUInt32LittleEndian(Descriptor.AsSpan(ParametersOffset + at)) : 0;
}

/// <summary>OpenRGB device types the program tells apart.</summary>
public static class DeviceType
{
    public const uint Motherboard = 0;
    public const uint Memory = 1;
}

/// <summary>The lighting draft: scene, palette variation, brightness and per-target colours (#RRGGBB).</summary>
public sealed partial class SceneState
{
    public string Scene { get; set; } = "focus";
    public int Variation { get; set; }
    public int Brightness { get; set; } = 60;
    public string Primary { get; set; } = "#F4F1EA";
    public string Secondary { get; set; } = "#DCE8F2";
    public Dictionary<string, string> Colors { get; set; } = [];
    public bool Customized { get; set; }
    public string Recommendation { get; set; } = "";

    public SceneState Copy() => new()
    {
        Scene = Scene, Variation = Variation, Brightness = Brightness, Primary = Primary, Secondary = Secondary,
        Colors = new(Colors), Customized = Customized, Recommendation = Recommendation
    };
}

/// <summary>A favourite: a static draft or a sync effect, with the options it was saved with.</summary>
public sealed class SavedScene
{
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "static";
    public SceneState State { get; set; } = new();
    public SyncSettings? Sync { get; set; }
    public bool? KeepBrightness { get; set; }
    public bool? KeepPrimary { get; set; }
    public bool? SymmetricMemory { get; set; }
    public Dictionary<string, bool>? Selection { get; set; }
    public string? CoolingMode { get; set; }
}

/// <summary>A native controller mode chosen for one device; Speed only for modes with a speed range.</summary>
public sealed class NativeModeChoice
{
    public string Mode { get; set; } = "";
    public uint? Speed { get; set; }
}

/// <summary>
/// The last lighting actually applied, replayed after a reconnect or resume. Kind is none, off,
/// static, sync, paused or native.
/// </summary>
public sealed class LightingSession
{
    public string Kind { get; set; } = "none";
    public SceneState Scene { get; set; } = new();
    public SyncSettings Sync { get; set; } = new();
    public Dictionary<string, bool> Selection { get; set; } = [];
    public Dictionary<string, uint> Colors { get; set; } = [];
    public Dictionary<string, NativeModeChoice> Native { get; set; } = [];

    public LightingSession Copy() => new()
    {
        Kind = Kind, Scene = Scene.Copy(), Sync = Sync.Copy(), Selection = new(Selection), Colors = new(Colors),
        Native = Native.ToDictionary(p => p.Key, p => new NativeModeChoice { Mode = p.Value.Mode, Speed = p.Value.Speed })
    };
}

/// <summary>
/// Per-device colour correction: channel gains, gamma and a channel ceiling for Apply; Offset and
/// Reverse describe the LED order of the strip.
/// </summary>
public sealed class DeviceCalibration
{
    public double Red { get; set; } = 1;
    public double Green { get; set; } = 1;
    public double Blue { get; set; } = 1;
    public double Gamma { get; set; } = 1;
    public int Limit { get; set; } = 255;
    public int Offset { get; set; }
    public bool Reverse { get; set; }

    /// <summary>Corrects a colour packed red in the low byte, then green, then blue (the wire order), and keeps that packing.</summary>
    public uint Apply(uint color)
    {
        uint Channel(int shift, double gain)
        {
            double value = ((color >> shift) & 255) / 255d;
            double corrected = Math.Pow(value, Gamma > 0 && double.IsFinite(Gamma) ? Gamma : 1) * Math.Max(0, gain) * 255;
            return (uint)Math.Round(Math.Clamp(corrected, 0, Math.Clamp(Limit, 0, 255)));
        }
        return Channel(0, Red) | Channel(8, Green) << 8 | Channel(16, Blue) << 16;
    }

    /// <summary>The place along the effect of the LED at index of count: the effect starts at LED Offset and runs backwards when Reverse.</summary>
    public int Position(int index, int count)
    {
        int step = Reverse ? Offset - index : index - Offset;
        return (step % count + count) % count;
    }
}

/// <summary>
/// An automation rule: at a time (HH:mm) or on lock, unlock or resume, switch off, pause the
/// effect or load the favourite named SceneName.
/// </summary>
public sealed class AutomationRule
{
    public bool Enabled { get; set; } = true;
    public string Trigger { get; set; } = "time";
    public string Time { get; set; } = "";
    public string Action { get; set; } = "off";
    public string SceneName { get; set; } = "";

    [JsonIgnore]
    public bool Valid =>
        Trigger is "time" or "lock" or "unlock" or "resume"
        && (Trigger != "time" || TimeOnly.TryParseExact(Time.Trim(), "HH:mm", out _))
        && (Action is "off" or "pause" || Action == "scene" && SceneName.Length > 0);
}

public sealed record DeviceVisual(string Title, string Subtitle, string Art);

/// <summary>Named looks for this machine's devices, by device identity (name|location). None are preset.</summary>
public static class HardwareProfile
{
    public static readonly IReadOnlyDictionary<string, DeviceVisual> Items = new Dictionary<string, DeviceVisual>();
}

/// <summary>One chapter of the offline guide; Lines starting with "### " are subheadings.</summary>
public sealed record GuideTopic(string Title, string[] Lines)
{
    public bool Matches(string query) =>
        query.Length == 0 || Title.Contains(query, StringComparison.OrdinalIgnoreCase)
        || Lines.Any(line => line.Contains(query, StringComparison.OrdinalIgnoreCase));
    public override string ToString() => Title;

    /// <summary>The offline guide, in reading order.</summary>
    public static readonly IReadOnlyList<GuideTopic> All =
    [
        new("快速开始", ["### 第一次使用", "首次运行需要安装 PawnIO 驱动，并以管理员身份连接设备。", "连接后，设备页列出主板与内存灯光；选择场景或颜色，点击“应用”才会发送到灯上。", "### 预览", "界面演示模式只显示示例设备，不发送任何指令。"]),
        new("灯光场景与配色", ["选择专注、夜间、清爽或极光场景，再用色轮、十六进制颜色或“换一组”微调。", "“保持亮度”“保持主色”“内存对称”决定切换场景时保留哪些设置。", "撤销 / 重做记录每一次编辑；收藏可保存当前配色、设备选择与亮度。"]),
        new("动态同步灯效", ["同步呼吸、双色渐变、色彩循环与波浪、追逐、环形灯效由本程序逐帧发送，运行期间请勿用其他软件控制灯光。", "暂停后保持最后的颜色；退出或断开时恢复设备原来的模式。"]),
        new("原生灯效与校准", ["原生灯效由控制器自己运行，程序只写入模式与速度并读回确认；会自动保存到设备的模式不写入。", "色彩与方向校准按设备保存，重新应用灯效后生效。"]),
        new("设备与接口", ["主板 ARGB 接口需先配置灯珠数量，才能按区域配色或运行逐灯珠灯效。", "“全部关灯”会关闭所有已配置区域；“恢复”回到关灯前最近一次应用的灯效。"]),
        new("监控与风扇", ["监控由单独的管理员后台读取传感器；只有经过验证的主板与 Super I/O 才允许软件调速。", "调速前请确认每一路是风扇而不是水泵；转速回读中断或 PWM 回读异常时，程序自动恢复主板原控制。", "CPU 温度达到 80°C 或不可读时，风扇以 100% 输出。"]),
        new("自动规则", ["按时间、锁屏、解锁或唤醒执行关灯、暂停动态或载入收藏场景。", "仅在程序运行并已连接时执行；手动操作后 60 分钟内规则不覆盖。"]),
        new("托盘与开机启动", ["关闭窗口时可收起到托盘，托盘菜单提供打开、暂停 / 继续、关灯、场景与设置。", "开机启动通过 Windows 任务计划在登录后以托盘方式运行。"]),
        new("账号、社区与更新", ["登录仅在本次运行期间有效；社区发帖与回复需要通过安全验证和审核。", "在线更新只接受发布方签名、版本更高的安装包，校验大小与摘要后安装到新的版本目录，旧版本保留。"]),
        new("数据与诊断", ["设置、日志与备份保存在 %LOCALAPPDATA%\\PRISM（便携版为程序旁的 data 文件夹）。", "诊断中心可导出兼容报告，并恢复华硕灯效服务原来的启动方式。"]),
    ];
}

/// <summary>The user's settings, saved as preferences.json under Program.DataDir; a file with SchemaVersion above 2 is not read or overwritten.</summary>
public sealed class Preferences
{
    public const int CurrentSchema = 2;
    public int SchemaVersion { get; set; } = CurrentSchema;
    public SceneState Draft { get; set; } = new();
    public SyncSettings Sync { get; set; } = new();
    public LightingSession Session { get; set; } = new();
    public LightingSession? BeforeOff { get; set; }
    public DeliveryRecord LastDelivery { get; set; } = new();
    public Dictionary<string, bool> Selected { get; set; } = [];
    public Dictionary<string, int> ColorSlots { get; set; } = [];
    public Dictionary<string, string> Names { get; set; } = [];
    public Dictionary<string, bool> SeparatePorts { get; set; } = [];
    public Dictionary<string, string> ZoneNames { get; set; } = [];
    public Dictionary<string, int> ZoneSizes { get; set; } = [];
    public Dictionary<string, DeviceCalibration> Calibration { get; set; } = [];
    public List<SavedScene> Favorites { get; set; } = [];
    public List<AutomationRule> Rules { get; set; } = [];
    public bool RulesEnabled { get; set; } = true;
    public bool KeepBrightness { get; set; }
    public bool KeepPrimary { get; set; }
    public bool SymmetricMemory { get; set; } = true;
    public bool AutoConnect { get; set; } = true;
    public bool RestoreLighting { get; set; } = true;
    public bool StartInTray { get; set; }
    public bool MinimizeToTray { get; set; } = true;
    public bool LowPowerMode { get; set; }
    public bool ReduceMotion { get; set; }
    public bool AlertsEnabled { get; set; } = true;
    public int AlertTemperature { get; set; } = 85;
    public string Skin { get; set; } = "neon";
    public string Appearance { get; set; } = "system";
    public int Glow { get; set; } = 20;
    /// <summary>0 follows Windows.</summary>
    public double TextScale { get; set; }
    public double WindowLeft { get; set; } = double.NaN;
    public double WindowTop { get; set; } = double.NaN;
    public double WindowWidth { get; set; } = double.NaN;
    public double WindowHeight { get; set; } = double.NaN;
    public bool Maximized { get; set; }

    /// <summary>The check AppStorage.Load is given for preferences.json.</summary>
    public static bool Supported(Preferences value) => value.SchemaVersion is >= 1 and <= CurrentSchema;
}

public static class SmartFanCurve
{
    public const string Balanced = "balanced";
}

public static class RuntimePolicy
{
    /// <summary>
    /// How long the monitor worker sleeps between loops: the sampling interval, but at most one
    /// second while it drives fans, so the curve and the ramp keep up.
    /// </summary>
    public static int WorkerMilliseconds(int sampleMilliseconds, bool controllingFans) =>
        controllingFans ? Math.Min(sampleMilliseconds, 1000) : sampleMilliseconds;

    /// <summary>A snapshot is fresh for three sampling intervals, and at least 3 seconds.</summary>
    public static bool IsFresh(HardwareSnapshot? snapshot, DateTimeOffset now) =>
        snapshot is not null && now - snapshot.Time <= TimeSpan.FromMilliseconds(Math.Max(3000, snapshot.SampleMilliseconds * 3d))
        && snapshot.Time - now < TimeSpan.FromSeconds(5);
}

/// <summary>How this build is distributed: updates are installed online unless it is a manual-update build.</summary>
public static class AppDistribution
{
    public static bool ManualUpdate { get; } = false;
    public const string UpdateInstructions = "此版本需手动升级：下载新版压缩包，解压为新的 PRISM-版本号 文件夹后运行。";
}

public sealed class CommunityComment
{
    public Guid Id { get; set; }
    public string DisplayName { get; set; } = "";
    public bool Official { get; set; }
    public string State { get; set; } = "";
    public string Body { get; set; } = "";
    public DateTime CreatedUtc { get; set; }
}

/// <summary>A forum post as the service returns it: list items carry Excerpt and Replies, a full post its Body and Comments.</summary>
public sealed class CommunityPost
{
    public Guid Id { get; set; }
    public string Category { get; set; } = "";
    public string Title { get; set; } = "";
    public string Excerpt { get; set; } = "";
    public string Body { get; set; } = "";
    public string Author { get; set; } = "";
    public DateTime CreatedUtc { get; set; }
    public string AppVersion { get; set; } = "";
    public string State { get; set; } = "";
    public string Status { get; set; } = "";
    public string ModeratorNote { get; set; } = "";
    public bool Pinned { get; set; }
    public bool Locked { get; set; }
    public bool Own { get; set; }
    public bool OfficialReplied { get; set; }
    public int Replies { get; set; }
    public int Revision { get; set; }
    public int CommentTotal { get; set; }
    public List<CommunityComment> Comments { get; set; } = [];
}

public sealed class CommunityPosts
{
    public int Total { get; set; }
    public List<CommunityPost> Items { get; set; } = [];
}

/// <summary>Body of PUT account/profile.</summary>
internal sealed record ProfileUpdate<T>(T DisplayName);

/// <summary>Body of POST account/password.</summary>
internal sealed record PasswordChange<T1, T2>(T1 CurrentPassword, T2 NewPassword);

public sealed partial class SyncSettings
{
    /// <summary>A known effect, a period of 1–60 seconds, brightness 1–100 and two #RRGGBB colours.</summary>
    [JsonIgnore]
    public bool Valid =>
        Effect is "breath" or "blend" or "spectrum" or "wave" or "chase" or "ring" or "audio" or "screen"
        && double.IsFinite(PeriodSeconds) && PeriodSeconds is >= 1 and <= 60
        && Brightness is >= 1 and <= 100
        && Parse(Primary) is not null && Parse(Secondary) is not null;
}
