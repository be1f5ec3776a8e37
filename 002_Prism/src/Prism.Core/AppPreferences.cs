using System.Text.Json;

namespace Prism.Core;

/// <summary>
/// The explorer's settings, kept as JSON in %LOCALAPPDATA%\Prism\preferences.json (the local
/// application-data folder of the platform). A missing or unreadable file gives the defaults.
/// </summary>
public sealed class AppPreferences
{
    static string DefaultPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prism", "preferences.json");

    static readonly JsonSerializerOptions Format = new() { WriteIndented = true };
    string file = DefaultPath;

    public string Theme { get; set; } = "System";
    /// <summary>The accent's tag; empty keeps the theme's own accent.</summary>
    public string Accent { get; set; } = "";
    public string ViewStyle { get; set; } = "Details";
    public bool ShowHidden { get; set; }
    public bool ShowDetails { get; set; } = true;
    public bool AutoPreview { get; set; } = true;
    public bool Thumbnails { get; set; }
    public bool OriginalOrder { get; set; }
    public bool OpenDestination { get; set; } = true;
    public int ExtractionLimitGb { get; set; } = 20;
    public List<string> Favorites { get; set; } = [];
    public bool RestoreSession { get; set; } = true;
    public List<Location> SessionTabs { get; set; } = [];
    public bool FirstRunCompleted { get; set; }
    public bool ScanSetupCompleted { get; set; }
    public bool ScanOnLaunch { get; set; }
    public List<string> ScanDrives { get; set; } = [];
    public List<string> ScanFolders { get; set; } = [];
    public List<string> DisabledScanFolders { get; set; } = [];
    public bool ResumeScans { get; set; } = true;
    public List<string> PendingScans { get; set; } = [];
    public bool KeepRunningInTray { get; set; }
    public bool IndexDuringScans { get; set; } = true;
    public string ScanMode { get; set; } = "Balanced";
    /// <summary>The release feed the update check asks (JSON with "version" and "url"); none by default.</summary>
    public string UpdateFeed { get; set; } = "";

    public static AppPreferences Load(string? path = null)
    {
        path ??= DefaultPath;
        AppPreferences? preferences = null;
        try { preferences = JsonSerializer.Deserialize<AppPreferences>(File.ReadAllText(path)); }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException) { }
        preferences ??= new AppPreferences();
        preferences.file = path;
        return preferences;
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, JsonSerializer.Serialize(this, Format));
    }
}
