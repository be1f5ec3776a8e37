/*
 * Runs the window's saved-metadata search panel, the background folder-size refresh, a startup
 * measurement mode and the tray behaviour. Search clicks validate the filter boxes, build a
 * SearchQuery and run the catalog search and breakdown off the UI thread. Each search has a
 * cancellation source that a newer search or closing the panel cancels. Folder-index change
 * notifications are merged by an interlocked flag and a timer whose tick flushes changes on a
 * below-normal-priority task serialized by sizeGate. After the flush, sizes, details and bindings
 * are reapplied on the UI thread.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Win32;

using Prism.Core;

namespace Prism.App;

public partial class MainWindow : INotifyPropertyChanged
{
    /// <summary>
    /// Any exception is stored in catalogError and all four folderIndex callbacks are cleared, so
    /// no further index events are routed to them.
    /// </summary>
    private void TryCatalog(Action action)
    {
        try { action(); }
        catch (Exception error)
        {
            catalogError = error.Message;
            folderIndex.EntryObserved = null;
            folderIndex.DirectoryCompleted = null;
            folderIndex.PathRemoved = null;
            folderIndex.EntryChanged = null;
        }
    }

    private async void OpenSearchToolsClick(object sender, RoutedEventArgs e)
    {
        SearchToolsPanel.Visibility = Visibility.Visible;
        // The root is pre-filled only with a real directory outside an archive; otherwise it is
        // left empty.
        SearchRootBox.Text = !InArchive && Directory.Exists(active.Location.Path) ? active.Location.Path : "";
        await OpenCatalog();
        // A null catalog after OpenCatalog means opening failed, so the recorded catalogError is
        // shown instead of the usage hint.
        CatalogStatus.Text = catalog is null ? "Index unavailable: " + catalogError : "Search saved metadata. Scan a location to add or refresh it. Results may include items changed since their last observation.";
    }

    private void CloseSearchToolsClick(object sender, RoutedEventArgs e)
    {
        // Cancelling makes a running search stop before its results are assigned, because
        // RunCatalogSearch checks the token after its awaits.
        searchCancellation?.Cancel();
        SearchToolsPanel.Visibility = Visibility.Collapsed;
    }

    private async void RefreshSearchIndexClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // A typed folder overrides the roots chosen in Settings and is normalized into a
            // one-element array.
            var roots = SearchRootBox.Text.Trim().Length > 0 ? new[] { ScanLocations.Normalize(SearchRootBox.Text) } : ScanSetup.SelectedRoots();
            if (roots.Length == 0) { CatalogStatus.Text = "Enter a folder or choose scan locations in Settings."; return; }
            // Cleared first so the final status reflects only failures recorded while these scans
            // run.
            catalogError = "";
            CatalogStatus.Text = "Indexing in the background. Search will include committed batches as scanning progresses.";
            // Every root is queued at once, and the status waits for all of them.
            await Task.WhenAll(roots.Select(path => QueueScan(path, null, true)));
            CatalogStatus.Text = catalogError.Length == 0 ? "Index update finished. Partial scans are listed in Folder scans." : "Index update: " + catalogError;
        }
        catch (Exception error) { CatalogStatus.Text = FriendlyError(error); }
    }

    private async void SearchCatalogClick(object sender, RoutedEventArgs e) { await RunCatalogSearch(false); }
    private async void StorageCatalogClick(object sender, RoutedEventArgs e) { await RunCatalogSearch(true); }

    private async Task RunCatalogSearch(bool storage)
    {
        if (catalog is null) { CatalogStatus.Text = "The search index is unavailable. " + catalogError; return; }
        // Any earlier search is cancelled. The finally block clears searchCancellation only if it
        // still holds this source, so a newer search's source is left in place.
        searchCancellation?.Cancel();
        using var cancellation = new CancellationTokenSource();
        searchCancellation = cancellation;
        try
        {
            var root = SearchRootBox.Text.Trim();
            if (root.Length > 0) root = ScanLocations.Normalize(root);
            // The upper bound of 8,000,000,000 MB keeps the byte cast below long.MaxValue, since
            // 8e9 × 1,048,576 ≈ 8.4e15.
            if (!double.TryParse(SearchMinBox.Text, out var minimumMegabytes) || !double.IsFinite(minimumMegabytes) || minimumMegabytes < 0 || minimumMegabytes > 8_000_000_000) throw new ArgumentException("Enter a valid minimum size in MB.");
            double maximumMegabytes = double.MaxValue;
            // A blank box leaves double.MaxValue as the sentinel for no maximum. A filled box must
            // be finite, at most the same bound and not below the minimum.
            if (SearchMaxBox.Text.Trim().Length > 0 && (!double.TryParse(SearchMaxBox.Text, out maximumMegabytes) || !double.IsFinite(maximumMegabytes) || maximumMegabytes < minimumMegabytes || maximumMegabytes > 8_000_000_000)) throw new ArgumentException("Enter a maximum size in MB greater than or equal to the minimum.");
            DateTime? modifiedAfter = null;
            if (SearchDateBox.Text.Trim().Length > 0) { if (!DateTime.TryParse(SearchDateBox.Text, out var value)) throw new ArgumentException("Enter a valid modified-after date."); modifiedAfter = value; }
            var name = SearchNameBox.Text.Trim(); var extension = SearchExtensionBox.Text.Trim();
            // Megabytes become bytes, truncated toward zero; for example, 1.5 gives 1,572,864.
            var minimum = (long)(minimumMegabytes * 1024 * 1024);
            // The sentinel maps straight to long.MaxValue instead of being multiplied, which would
            // overflow the cast.
            var maximum = maximumMegabytes == double.MaxValue ? long.MaxValue : (long)(maximumMegabytes * 1024 * 1024);
            var query = new SearchQuery(name, extension, minimum, maximum, modifiedAfter, root, SearchArchivesChoice.IsChecked == true);
            CatalogStatus.Text = storage ? "Reading storage summary…" : "Searching…";
            // Storage mode ignores the name, extension, size and date filters and queries
            // everything under the root, archives included. The token is passed to both Task.Run
            // and Search.
            var results = await Task.Run(() => catalog.Search(storage ? new SearchQuery("", "", 0, long.MaxValue, null, root, true) : query, cancellation.Token, storage), cancellation.Token);
            var groups = storage ? await Task.Run(() => catalog.Breakdown(root, cancellation.Token), cancellation.Token) : Array.Empty<StorageGroup>();
            // Checked after both awaits so a superseded or closed search never overwrites the
            // panel.
            cancellation.Token.ThrowIfCancellationRequested();
            CatalogResults.ItemsSource = results;
            // Only the first 12 groups are shown, both as text and as bars.
            StorageSummary.Text = string.Join("\n", groups.Take(12).Select(x => x.Summary));
            StorageBars.ItemsSource = groups.Take(12);
            StorageColumn.Width = storage ? new GridLength(280) : new GridLength(0);
            // Up to 100 of the largest folders come from the live folder index, and only when a
            // root is given. Each is wrapped as a directory CatalogEntry carrying the snapshot's
            // byte total and update time.
            FolderStorageResults.ItemsSource = storage && root.Length > 0 ? folderIndex.LargestFolders(root, 100).Select(x => new CatalogEntry(x.Key, Path.GetFileName(x.Key), true, x.Value.Result.Bytes, x.Value.Updated, "")).ToArray() : Array.Empty<CatalogEntry>();
            FolderStorageCaption.Visibility = FolderStorageResults.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Exactly 500 results is read as the result cap being reached, so the status asks for
            // narrower filters.
            CatalogStatus.Text = $"{results.Count:N0} results{(results.Count == 500 ? " · showing the first 500; narrow the filters" : "")}{(storage ? " · largest physical files; archive contents excluded from storage totals" : " · saved metadata; refresh the index to verify changes")}";
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { if (!cancellation.IsCancellationRequested) CatalogStatus.Text = FriendlyError(error); }
        finally { if (Equals(searchCancellation, cancellation)) searchCancellation = null; }
    }

    private async void CatalogResultOpen(object sender, MouseButtonEventArgs e)
    {
        // The file results selection wins; otherwise the folder-storage list's selection is used.
        if ((CatalogResults.SelectedItem ?? FolderStorageResults.SelectedItem) is not CatalogEntry entry) return;
        // Navigates to a directory itself, or to a file's parent. If GetDirectoryName returns
        // null, as for a drive root, the path itself is used. Stops if navigation fails.
        if (!await NavigateTarget(entry.IsDirectory ? entry.Path : Path.GetDirectoryName(entry.Path) ?? entry.Path)) return;
        if (!entry.IsDirectory)
        {
            // The file is selected only if it appears in the freshly loaded listing.
            var item = allItems.FirstOrDefault(item => item.Path == entry.Path);
            if (item is not null) SelectPathSingle(item);
        }
    }

    private void StartFolderSizes()
    {
        CreateScanView();
        folderIndex.ChangesPending += FolderChangesPending;
        sizeUpdateTimer.Tick += (_, _) =>
        {
            // While busy or measuring, the tick returns without stopping the timer, so the flush
            // is retried on the next tick.
            if (isBusy || measuring) return;
            sizeUpdateTimer.Stop();
            // The flag is reset before flushing so that notifications arriving during the flush
            // schedule another round.
            Interlocked.Exchange(ref sizeDispatchPending, 0);
            folderUpdateTask = FlushFolderChanges();
        };
    }

    private void FolderChangesPending()
    {
        // Only the notification that moves the flag from 0 to 1 schedules dispatcher work. Later
        // ones are dropped until a timer tick resets it.
        if (sizesClosed || Interlocked.Exchange(ref sizeDispatchPending, 1) is not 0) return;
        Dispatcher.BeginInvoke(() =>
        {
            if (sizesClosed) return;
            // Sizes already in the index are shown at once, and the timer then triggers the full
            // flush.
            ApplyFolderSizes();
            UpdateSizeDetails();
            RefreshBindings();
            sizeUpdateTimer.Start();
        });
    }

    private async Task FlushFolderChanges()
    {
        if (sizesClosed) return;
        var token = sizeLifetime.Token;
        var entered = false;
        try
        {
            // sizeGate allows one flush at a time. entered records acquisition so that a cancelled
            // wait never releases a gate it did not take.
            await sizeGate.WaitAsync(token);
            entered = true;
            await Task.Factory.StartNew(() =>
            {
                // The thread's priority is restored in the finally block, whatever the work does.
                var originalPriority = Thread.CurrentThread.Priority;
                try
                {
                    Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                    // The order matters: observe the catalog, process index changes, flush the
                    // catalog, then save the index. The catalog flush goes through TryCatalog, so
                    // its failure does not stop the save.
                    ObserveCatalog(false);
                    folderIndex.ProcessChanges(token);
                    TryCatalog(() => catalog?.Flush());
                    SaveIndex(false);
                }
                finally { Thread.CurrentThread.Priority = originalPriority; }
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            // If the size lifetime was cancelled during the work, the UI is not touched.
            token.ThrowIfCancellationRequested();
            ApplyFolderSizes();
            UpdateSizeDetails();
            RefreshBindings();
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            // After sizes are closed, errors are swallowed rather than written into the caption.
            if (!sizesClosed)
            {
                folderSizeCaption = "Size update unavailable: " + FriendlyError(error);
                RefreshBindings();
            }
        }
        finally { if (entered) sizeGate.Release(); }
    }

    private FolderSizeSnapshot? FindFolderSize(string path)
    {
        // Outside archives the live folder index answers. Inside an archive, keys end in a slash:
        // "a/b" and "a/b/" both look up "a/b/", while the root stays "".
        if (!InArchive) return folderIndex.TryGet(path, out var live) ? live : null;
        var innerPath = path.TrimEnd('/');
        if (innerPath.Length > 0) innerPath += "/";
        return active.Archive is not null && archiveSizes.TryGetValue(active.Archive, out var sizes) && sizes.TryGetValue(innerPath, out var snapshot) ? snapshot : null;
    }

    private FolderSizeSnapshot? CurrentFolderSize()
    {
        // SizeTarget is assumed non-null whenever CanMeasureSize is true.
        return CanMeasureSize ? FindFolderSize(SizeTarget()!) : null;
    }

    private void ApplyFolderSizes()
    {
        var changedSort = false;
        foreach (var item in allItems.Where(item => item.IsDirectory))
        {
            var value = FindFolderSize(item.Path);
            // Rows are touched only on a real change. The list is re-filtered only if something
            // changed and the sort is by size.
            if (item.FolderSize == value) continue;
            item.SetFolderSize(value);
            changedSort = true;
        }
        if (changedSort && SortColumn == "SortSize") ApplyFilter();
    }

    private void UpdateSizeDetails()
    {
        var pendingTarget = PendingSizeTarget();
        if (pendingTarget is not null)
        {
            // A pending target shows its progress summary if there is one, otherwise Queued or
            // Calculating.
            folderSizeText = pendingTarget.Progress?.Summary ?? (pendingTarget.State is "Queued" ? "Queued" : "Calculating…");
            folderSizeCaption = pendingTarget.State is "Queued" ? "Will scan after the current location" : "Scanning in the background";
            return;
        }
        var snapshot = CurrentFolderSize();
        if (snapshot is null)
        {
            // With no snapshot, a running scan of a parent folder means the size is still coming.
            var parentScan = ParentScanForTarget();
            if (parentScan is not null) { folderSizeText = "Waiting for folder size"; folderSizeCaption = "Included in scan of " + parentScan.Title; return; }
            folderSizeText = ""; folderSizeCaption = "";
            return;
        }
        folderSizeText = snapshot.Result.Summary;
        // The caption is chosen in order: archive metadata, then stale and live, then stale from a
        // saved session, then fresh with its update time and watch state.
        folderSizeCaption = InArchive ? "Unpacked size from archive metadata" : snapshot.IsStale ? snapshot.IsLive ? "Updating changed items…" : "Saved size · calculate to verify changes since the last session" : $"Updated {snapshot.Updated:HH:mm:ss}{(snapshot.IsLive ? " · Watching for changes" : " · Refresh to check for changes")}";
    }

    internal async Task RunStartupCheck(string output)
    {
        try
        {
            await OpenInitial(null);
            // Waiting for ApplicationIdle means queued UI work has run before the ready time is
            // read.
            await Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            var readyMs = App.StartupClock.Elapsed.TotalMilliseconds;
            // After 3 s of settling, CPU time is sampled over one further second, so
            // idleCpuMilliseconds is the CPU used in that second.
            await Task.Delay(3000);
            using var process = Process.GetCurrentProcess();
            var before = process.TotalProcessorTime;
            await Task.Delay(1000);
            process.Refresh();
            var result = new { readyMilliseconds = readyMs, idleCpuMilliseconds = (process.TotalProcessorTime - before).TotalMilliseconds, workingSetBytes = process.WorkingSet64, privateBytes = process.PrivateMemorySize64, managedBytes = GC.GetTotalMemory(false), measurement = "Default isolated settings; idle sampled after three seconds settling; excludes portable native-library extraction before managed startup and user index loading." };
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output))!);
            await File.WriteAllTextAsync(output, JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }));
            exiting = true;
            System.Windows.Application.Current.Shutdown();
        }
        catch (Exception error)
        {
            // On failure the exception text replaces the JSON and the app exits with code 1.
            await File.WriteAllTextAsync(output, error.ToString());
            exiting = true;
            System.Windows.Application.Current.Shutdown(1);
        }
    }

    public string TrayExitLabel => HasScanWork || HasFileWork ? "Exit Prism and stop work" : "Exit Prism";

    private void StartTray()
    {
        try { tray = new TrayService(this); }
        catch (Exception error) { notice = "Tray unavailable: " + FriendlyError(error); }
        // The SessionEnding handler is removed and the tray disposed when the window closes.
        System.Windows.Application.Current.SessionEnding += SessionEnding; Closed += (_, _) => { System.Windows.Application.Current.SessionEnding -= SessionEnding; tray?.Dispose(); };
    }
    private void SessionEnding(object sender, System.Windows.SessionEndingCancelEventArgs e) => exiting = true;

    internal bool TryHideToTray()
    {
        // Without a tray, false lets callers fall back to a notice instead of hiding the window.
        if (tray is null) return false;
        Hide();
        // The background explanation is shown once per window and never during smoke tests.
        if (!explainedTray && !App.IsSmokeTest) { explainedTray = true; tray.ExplainBackground(); }
        return true;
    }
    internal void RestoreFromTray()
    {
        // Once sizesClosed is set, restore requests are ignored.
        if (sizesClosed) return;
        Show();
        if (WindowState is System.Windows.WindowState.Minimized) WindowState = System.Windows.WindowState.Normal;
        Activate();
    }
    internal async void ActivateFromLaunch(string? path)
    {
        RestoreFromTray();
        // A launch path is opened only when the window is enabled and ready. Failures become a
        // notice.
        if (path is not null && IsEnabled && IsReady)
            try { await OpenPath(path); }
            catch (Exception error) { notice = FriendlyError(error); RefreshBindings(); }
    }
    /// <summary>
    /// exiting is set before Close so the close path knows this is a real exit.
    /// </summary>
    internal void ExitFromTray() { exiting = true; Close(); }
    private void BackgroundClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // Without a tray the window stays visible and explains that minimizing keeps scans
        // running.
        if (!TryHideToTray()) { notice = "The tray is unavailable. Minimize Prism to keep scans running."; RefreshBindings(); }
    }
}
