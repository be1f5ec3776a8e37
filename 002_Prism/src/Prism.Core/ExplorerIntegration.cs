using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Prism.Core;

/// <summary>
/// Explorer's context-menu commands for the current user (HKCU\Software\Classes): "Compress with
/// Prism" on files and folders, "Open with Prism" on folders and archives and "Extract with Prism"
/// on archives. Each command starts the executable with --shell-compress, --shell-open or
/// --shell-extract and the quoted item path. The registry exists only on Windows; elsewhere
/// <see cref="SetEnabled"/> reports that the integration is unsupported.
/// </summary>
public static class ExplorerIntegration
{
    const string Classes = @"Software\Classes";

    public static void SetEnabled(bool enabled)
    {
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("Explorer integration is available on Windows only.");
        using var root = Registry.CurrentUser.CreateSubKey(Classes, true);
        if (enabled) Install(Environment.ProcessPath ?? throw new InvalidOperationException("The Prism executable path is unknown."), root);
        else Remove(root);
    }

    [SupportedOSPlatform("windows")]
    public static void Install(string executable, RegistryKey root)
    {
        foreach (var (key, verb, title, action) in Commands())
        {
            using var command = root.CreateSubKey($@"{key}\shell\{verb}", true);
            command.SetValue("", title);
            command.SetValue("Icon", $"\"{executable}\",0");
            using var line = command.CreateSubKey("command", true);
            line.SetValue("", $"\"{executable}\" {action} \"%1\"");
        }
    }

    /// <summary>Deletes only Prism's own verbs; the keys that held them and anything else stay.</summary>
    [SupportedOSPlatform("windows")]
    public static void Remove(RegistryKey root)
    {
        foreach (var (key, verb, _, _) in Commands())
            root.DeleteSubKeyTree($@"{key}\shell\{verb}", false);
    }

    static IEnumerable<(string Key, string Verb, string Title, string Action)> Commands()
    {
        yield return ("*", "Prism.Compress", "Compress with Prism", "--shell-compress");
        yield return ("Directory", "Prism.Compress", "Compress with Prism", "--shell-compress");
        yield return ("Directory", "Prism.Open", "Open with Prism", "--shell-open");
        // Explorer matches only the last extension, so ".tar.gz" is covered by ".gz".
        foreach (var extension in ArchiveService.Extensions.Where(x => x.LastIndexOf('.') == 0))
        {
            yield return ($@"SystemFileAssociations\{extension}", "Prism.Open", "Open with Prism", "--shell-open");
            yield return ($@"SystemFileAssociations\{extension}", "Prism.Extract", "Extract with Prism", "--shell-extract");
        }
    }
}
