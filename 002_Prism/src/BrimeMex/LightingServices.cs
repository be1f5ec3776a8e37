using System.Text.Json;

namespace BrimeMex;

/// <summary>The board vendor's lighting service, as LightingOwnership takes it over and gives it back.</summary>
internal interface ILightingService
{
    /// <summary>Start type (2 automatic, 3 manual, 4 disabled), delayed start and whether it runs; null when not installed.</summary>
    LightingServiceState? Inspect();
    Task SetStartupAsync(int startType, bool delayedAutoStart);
    Task StopAsync();
    Task StartAsync();
}

/// <summary>Where the service's original state is kept while it is taken over, so a crash can still restore it.</summary>
internal interface ILightingBackupStore
{
    LightingServiceBackup? Read();
    void Write(LightingServiceBackup backup);
    void Delete();
}

/// <summary>The backup as one JSON file (by default lighting-service-backup.json under Program.DataDir), replaced in one move.</summary>
internal sealed class FileLightingBackupStore(string path) : ILightingBackupStore
{
    internal FileLightingBackupStore() : this(Path.Combine(Program.DataDir, "lighting-service-backup.json")) { }

    /// <summary>An unreadable file throws rather than reading as "no backup", so a takeover is never repeated over a lost original.</summary>
    public LightingServiceBackup? Read() =>
        File.Exists(path) ? JsonSerializer.Deserialize<LightingServiceBackup>(File.ReadAllText(path)) ?? throw new InvalidDataException("灯效服务备份无效。") : null;

    public void Write(LightingServiceBackup backup)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        string temp = path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(backup));
        File.Move(temp, path, true);
    }

    public void Delete() => File.Delete(path);
}
