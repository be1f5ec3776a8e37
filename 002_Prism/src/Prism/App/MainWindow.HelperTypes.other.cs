// Kept out of the build (see the README): members of another version of the window.
// Places repeats MainWindow.SmokeTest.cs; the three methods call members that exist nowhere.
using Microsoft.Win32;
using Prism.Core;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using WinRT.Interop;

namespace Prism.App;

public partial class MainWindow {
    public ObservableCollection<Place> Places { get; } = [];

    async Task StartTestAsync()
    {
        // Only one job runs at a time. Without a loaded archive there is nothing to test.
        if (activeJob is not null || archive is not { Item1: var path } item) return;
        var password = CurrentPassword();
        // The test byte limit comes from preferences, using DefaultArchiveTestBytes when unset and
        // 0 as the lower bound.
        var limit = PreferenceInt(Limit, DefaultArchiveTestBytes, 0);
        // The job's token is linked to the session token, so closing the app cancels the test as
        // well as the job's own cancel.
        var job = BeginFileJob("Testing archive", System.IO.Path.GetFileName(path), CancellationTokenSource.CreateLinkedTokenSource(App.SessionToken), true, item);
        // EndFileJob runs even on failure or cancellation, so activeJob is cleared and later tests
        // are not blocked.
        try { var count = await Task.Run(() => archives.Test(path, password, job.Progress, job.Cancellation.Token, limit), job.Cancellation.Token); ShowNotice($"Test passed · {count:N0} files read successfully.", false); }
        finally { EndFileJob(job); UpdateCommands(); }
    }

    void ScanCurrent()
    {
        var target = SizeTarget();
        // Only folders that already have a scan entry offer the prompt. Any other target returns
        // silently.
        if (scans.FirstOrDefault(t => t.Path == target) is not { } job) return;
        var dialog = new DialogWindow("Scanning this folder?", $"{job.Title} · {job.Description}", "Start scanning", "Not now");
        // Clicking the button queues the scan and closes the dialog.
        dialog.Primary.Click += (_, _) => { QueueScan(job.Path, null, false); dialog.Close(); };
        ExplorerView.Children.Insert(0, new Border { Margin = new(14, 0, 14, 10), Child = Card(dialog) });
    }

    async Task<bool> ShowFirstRunScanSetupAsync()
    {
        if (preferences.FirstRunCompleted) return false;
        // Assets under the app directory are loaded only while none have been seen yet.
        if (assetsSeen == 0)
            LoadRecursive(AppContext.BaseDirectory + @"Assets\App");
        var dialog = new ScanSetupWindow
        {
            ScanSetup = ScanSetup
        };
        var root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile))!;
        string? other = null;
        Exception? dialogError = null;
        void check(bool condition, string name)
        {
            if (!condition) throw new InvalidOperationException(name);
        }
        async Task Capture(FrameworkElement visual, string name)
        {
            // The delay gives the dialog time to finish rendering before it is captured.
            await Task.Delay(900);
            visual.Measure(new(1280, 900));
            // The height is the larger of the actual and desired heights, so the bitmap is not
            // clipped when layout has not yet grown the visual.
            visual.Arrange(new(0, 0, 1280, Math.Max(visual.ActualHeight, visual.DesiredSize.Height)));
            visual.UpdateLayout();
            var size = new Size(1280, visual.ActualHeight);
            var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            using var output = File.Create(Path.Combine(@"D:\Screenshots", name));
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(output);
        }
        // The handler runs once the dialog is laid out. Any exception is stored and the dialog is
        // closed with a false result, so the failure is rethrown after ShowDialog returns rather
        // than lost inside the event.
        dialog.Loaded += async (_, _) =>
        {
            try
            {
                var button = Buttons(dialog).Single(x => Equals(x.Content, "Start scanning"));
                button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                // Clicking start with nothing selected must keep the dialog open and show the
                // drive selection message.
                check(dialog.IsVisible && ScanSetup.Message.Contains("Select a drive"), "First-run setup rejects an empty scan selection");
                dialog.Locations.AdvancedFolders.IsExpanded = true;
                ScanSetup.AddFolder(root);
                ScanSetup.Folders.Single().IsSelected = false;
                await Capture(dialog, "16-scan-setup-dark.png");
                ThemeChoice.SelectedIndex = 1;
                await Capture(dialog, "17-scan-setup-light.png");
                ThemeChoice.SelectedIndex = 2;
                Buttons(dialog).Single(x => Equals(x.Content, "Not now")).RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            catch (Exception ex)
            {
                dialogError = ex;
                dialog.DialogResult = false;
            }
        };
        try
        {
            // Queued at Loaded priority so the modal dialog opens after the window's own layout
            // pass.
            await Dispatcher.InvokeAsync(() => dialog.ShowDialog(), System.Windows.Threading.DispatcherPriority.Loaded);
            if (dialogError is not null) throw new InvalidOperationException("First-run setup failed", dialogError);
            // Finishing setup must not start scanning the chosen locations right away.
            check(!jobs.Any(x => x.Path == root || x.Path == other), "First-run setup rejects immediate scanning");
            check(!ScanSetup.Folders.Any(x => x.Path == other), "Completed setup removes the advanced folder row");
        }
        finally { if (other is not null && Directory.Exists(other)) Directory.Delete(other, true); }
        return true;
    }
}
