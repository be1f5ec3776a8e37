// Stand-in for the two pieces of the WinUI 3 host that the certificate tool's view models reach and that can't
// run off Windows: the App object's shared MainViewModel (App.ViewModel, in the real App.cs an Application
// subclass started by the XAML compiler's Main) and WinUI's DispatcherQueue. Compiled by path into
// tests/PRISM.Tests only, so the view models run there as the app joins them.
namespace PRISM
{
    public static class App
    {
        /// <summary>Shared by every view model, as in the real App.</summary>
        public static PRISM.ViewModels.MainViewModel ViewModel { get; } = new();
    }
}

namespace Microsoft.UI.Dispatching
{
    public delegate void DispatcherQueueHandler();

    /// <summary>Runs each queued callback at once, on the calling thread.</summary>
    public sealed class DispatcherQueue
    {
        public bool TryEnqueue(DispatcherQueueHandler callback)
        {
            callback();
            return true;
        }
    }
}
