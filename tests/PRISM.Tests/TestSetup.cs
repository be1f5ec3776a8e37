using System.Runtime.CompilerServices;

// The tests share the inventory file, the vault and the settings, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRISM.Tests;

internal static class TestSetup
{
    /// <summary>A temp folder that stands for this run's %LOCALAPPDATA% (and HOME).</summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), $"prism-tests-{Guid.NewGuid():N}");

    // Runs before any test touches AppSettings, InventoryStore or VaultService, whose paths are
    // taken once from LocalApplicationData (XDG_DATA_HOME on Linux).
    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(Root, true); } catch { } };
    }

    public static string NewDir()
    {
        var d = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }
}
