namespace BrimeMex;

// Prism.cs, which holds AppStorage, RollingLog and StartupRegistration, is a WPF file the tests
// cannot compile; these test doubles stand for the members the files compiled here call.
internal static class AppStorage
{
    internal static string Root => Environment.GetEnvironmentVariable("PRISM_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "brimemex-tests-data");
}

internal static class RollingLog
{
    internal static void Write(string name, string text) { }
}

internal static class StartupRegistration
{
    internal static Task SetAsync(bool enabled, string? executable = null) => Task.CompletedTask;
}
