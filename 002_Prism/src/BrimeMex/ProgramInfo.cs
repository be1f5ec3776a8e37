using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;

namespace BrimeMex;

/// <summary>What every mode of the program shares: version, data folder, settings file and elevation.</summary>
public static partial class Program
{
    /// <summary>Three-part version of this build, e.g. "1.0.0"; update folders are named PRISM-&lt;Version&gt;.</summary>
    public static string Version { get; } = typeof(Program).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";

    /// <summary>
    /// %LOCALAPPDATA%\PRISM, or PRISM_DATA_DIR when it is set, or data\ beside the program when
    /// portable.flag is there (AppStorage.Root).
    /// </summary>
    public static string DataDir => AppStorage.Root;

    public static string SettingsPath => Path.Combine(DataDir, "preferences.json");

    public static bool IsAdmin
    {
        get
        {
            if (!OperatingSystem.IsWindows()) return Environment.IsPrivilegedProcess;
            using var identity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }

    /// <summary>
    /// Starts this program again elevated with the same arguments. A refused prompt throws
    /// Win32Exception 1223, which the caller handles.
    /// </summary>
    public static void RelaunchAdmin()
    {
        var start = new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = true, Verb = "runas", WorkingDirectory = AppContext.BaseDirectory };
        foreach (string argument in Environment.GetCommandLineArgs().Skip(1)) start.ArgumentList.Add(argument);
        using var process = Process.Start(start);
    }

    /// <summary>Hands a saved UpdateRequest to a new process of this program (--apply-update), which waits for this one to exit.</summary>
    public static void StartUpdate(string requestPath)
    {
        var start = new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = false, WorkingDirectory = AppContext.BaseDirectory };
        start.ArgumentList.Add("--apply-update");
        start.ArgumentList.Add(requestPath);
        using var process = Process.Start(start) ?? throw new IOException("更新程序启动失败。");
    }
}
