/*
 * Runs when the module loads, before any other code in it, to start the Windows App SDK runtime.
 */
namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
class AutoInitialize
{
    [global::System.Runtime.CompilerServices.ModuleInitializer]
    internal static void InitializeWindowsAppSDK()
    {
        Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
    }
}
}
