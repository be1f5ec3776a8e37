/*
 * Stores the app's base directory in an environment variable, then ensures the Windows App SDK
 * runtime library is loaded.
 */
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    internal class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            global::System.Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", global::System.AppContext.BaseDirectory);
            // Load the library
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}
