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
public sealed class SceneState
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
internal sealed record q<T>(T DisplayName);

/// <summary>Body of POST account/password.</summary>
internal sealed record u<T1, T2>(T1 CurrentPassword, T2 NewPassword);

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
