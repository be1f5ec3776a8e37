namespace BrimeMex;

/// <summary>Images shipped inside the program (Assets\*.png as WPF resources).</summary>
internal static class BrandAssets
{
    internal static Uri ResourceUri(string path) => new("pack://application:,,,/" + path.TrimStart('/'), UriKind.Absolute);
}

/// <summary>Loading and saving preferences.json through AppStorage.</summary>
internal static class Config
{
    internal static Preferences LoadPreferences() => AppStorage.Load<Preferences>(Program.SettingsPath, Preferences.Supported) ?? new Preferences();

    /// <summary>Refuses (IOException) to overwrite a file written by a newer schema.</summary>
    internal static void SavePreferences(Preferences preferences) => AppStorage.Save(Program.SettingsPath, preferences);
}
