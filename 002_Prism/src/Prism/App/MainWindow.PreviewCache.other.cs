// Kept out of the build (see the README): EntryMatch of another version reads child, deep and host,
// which exist nowhere; RunFolderUiChecks does its matching inline.
using Prism.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Prism.App;
public partial class MainWindow {
    private sealed partial class EntryMatch {
        internal bool IsChild(FileItem x) => x.Path == child;
        internal bool IsDeep(FileItem x) => x.Path == deep;
        internal bool IsChildEntry(FileItem x) => x.Path == child;
        internal bool IsChildRow(FileItem x) => x.Path == child;
        internal async Task SettleLayout() {
            // Waits for the dispatcher queue to drain at idle priority before forcing layout.
            await host.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle);
            await Task.Delay(30);
            host.UpdateLayout();
        }
    }
}
