/*
 * Declares a P/Invoke binding to the WindowsAppRuntime_EnsureIsLoaded export of
 * Microsoft.WindowsAppRuntime.dll, returning its integer result.
 */
using System.Runtime.InteropServices;
using WinRT;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;

internal static class NativeMethods
{
    [DllImport("Microsoft.WindowsAppRuntime.dll", EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true)]
    internal static extern int WindowsAppRuntime_EnsureIsLoaded();
}
