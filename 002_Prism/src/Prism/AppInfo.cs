/*
 * Holds the application version string as a compile-time constant.
 */
namespace PRISM;

internal static class AppInfo
{
    public const string Version = "7.3.3";
}
