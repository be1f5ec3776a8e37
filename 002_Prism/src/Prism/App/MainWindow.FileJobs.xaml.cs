/*
 * Runs file work through one sequential job queue, forwards Explorer launch requests into
 * navigation, and implements cut, move, copy, batch rename, drag-out and a scripted UI self-check.
 * QueueFileWork adds a FileJob to FileJobs and starts ProcessFileJobs when no pump is running. The
 * pump runs each "Queued" job in order and completes the job's Completion with true on success and
 * false on stop or failure. Launch requests wait in launchRequests, and one DrainLaunchRequests
 * loop, guarded by the launching flag, handles them whenever the window is idle. Both queues
 * accept at most 32 pending entries and refuse new work once sizesClosed is set or sizeLifetime is
 * cancelled.
 */
using Microsoft.Win32;
using Prism.Core;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Prism.App;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Holds queued, running and finished jobs. QueueFileWork caps pending jobs at 32 and removes
    /// finished jobs while the list has 64 or more entries.
    /// </summary>
    public ObservableCollection<FileJob> FileJobs { get; } = new();

    /// <summary>
    /// Builds a fixture folder under output and drives the window through a fixed script, reporting
    /// each result through check and each screenshot through capture. The steps depend on their
    /// order: later checks rely on files, copies and catalog state left by earlier steps.
    /// </summary>
    private async Task RunExpansionUiChecks(string output, Action<bool, string> check, Func<string, Task> capture)
    {
        string root = Path.Combine(output, "expansion-files");
        Directory.CreateDirectory(root);
        // The preview checks below expect these JSON and Markdown contents.
        File.WriteAllText(Path.Combine(root, "config.json"), "{\"enabled\": true, \"size\": 42}");
        File.WriteAllText(Path.Combine(root, "notes.md"), "# Preview\n\nA formatted Markdown heading.");
        using (var stream = File.Create(Path.Combine(root, "image.png")))
        {
            var image = new System.Windows.Media.Imaging.PngBitmapEncoder();
            // A 2×2 Bgra32 image has 4 bytes per pixel, so the stride is 2 × 4 = 8 and the buffer
            // is 2 rows × 8 = 16 bytes.
            image.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(System.Windows.Media.Imaging.BitmapSource.Create(2, 2, 96, 96,
                System.Windows.Media.PixelFormats.Bgra32, null,
                new byte[] { 100, 200, 50, 255, 80, 220, 80, 255, 100, 200, 50, 255, 80, 220, 80, 255 }, 8)));
            image.Save(stream);
        }
        await OpenPath(root);
        FileList.SelectedItem = allItems.First(x => x.Name == "config.json");
        await PreviewSelected();
        check(RichPreview.Visibility == Visibility.Visible && RichPreview.Document.Blocks.Count > 0, "JSON preview has bounded syntax highlighting");
        FileList.SelectedItem = allItems.First(x => x.Name == "notes.md");
        await PreviewSelected();
        check(RichPreview.Visibility == Visibility.Visible, "Markdown preview renders a formatted document");
        await capture("22-rich-preview-dark.png");
        var imageItem = allItems.First(x => x.Name == "image.png");
        // Both calls load the same item with the same arguments, so ReferenceEquals can only pass
        // if the cache returned its stored object.
        var first = await Task.Run(() => previewCache.Load(imageItem, null, null, 0, default));
        var second = await Task.Run(() => previewCache.Load(imageItem, null, null, 0, default));
        check(ReferenceEquals(first, second) && previewCache.RetainedBytes <= PreviewCache.MaximumBytes,
            "Repeated image previews reuse a bounded cache");
        preferences.Thumbnails = true;
        Changed(nameof(ThumbnailsEnabled));
        preferences.ViewStyle = "Icons";
        ApplyView();
        await Task.Delay(350);
        await capture("23-thumbnails-dark.png");
        check(FileList.View == null, "Optional thumbnails retain the virtualized Icons view");
        // The first job signals started and then blocks on held. The copy queued next must wait
        // behind it, and navigation then happens while both jobs are still pending.
        var held = new TaskCompletionSource();
        var started = new TaskCompletionSource();
        var job = QueueFileWork("UI queue test", async (token, _) =>
        {
            started.SetResult();
            await held.Task.WaitAsync(token);
        });
        await started.Task;
        // The check after release expects this copy into the same folder to appear as "config
        // (2).json".
        var queued = QueueFileWork("Queued copy test", (token, progress) => Task.Run(() =>
            FileOperations.Copy([Path.Combine(root, "config.json")], root, progress, token)));
        await OpenPath(output);
        check(HasFileWork && !isBusy && !job.IsCompleted, "File jobs continue while navigating to another folder");
        FileJobsPanel.Visibility = Visibility.Visible;
        await capture("24-file-queue-dark.png");
        FileJobsPanel.Visibility = Visibility.Collapsed;
        // Releasing held lets the first job finish, and only then does the pump start the queued
        // copy. Awaiting both results confirms they completed in turn.
        held.SetResult();
        check(await job && await queued && File.Exists(Path.Combine(root, "config (2).json")),
            "Queued file operations execute sequentially");
        // The faulted task makes the pump mark the job Failed and return false. The following
        // no-op job still runs and returns true.
        check(!await QueueFileWork("Expected failure", (_, _) => Task.FromException(new IOException("test failure"))) &&
            await QueueFileWork("After failure", (_, _) => Task.CompletedTask),
            "A failed file operation does not block later jobs");
        clipboard.Set([Path.Combine(root, "config.json")], true);
        check(clipboard.IsMove, "Cut clipboard carries the move effect");
        clipboard.Set([], false);
        check(!clipboard.IsMove, "Copy resets a previous cut effect");
        catalog = new SearchCatalog(Path.Combine(output, "catalog-check.db"));
        ObserveCatalog(false);
        await QueueScan(root, null, true);
        SearchRootBox.Text = root;
        SearchNameBox.Text = "config";
        SearchMinBox.Text = "0";
        SearchToolsPanel.Visibility = Visibility.Visible;
        await RunCatalogSearch(false);
        // At this point root holds two files with "config" in their names: config.json and the
        // copy config (2).json.
        check(CatalogResults.Items.Count == 2, "Search panel finds scanned local files from the disk catalog");
        await capture("25-search-dark.png");
        // A "NaN" minimum must be refused, and the check reads the status text.
        SearchMinBox.Text = "NaN";
        await RunCatalogSearch(false);
        check(CatalogStatus.Text.Contains("valid minimum"), "Search rejects non-finite size filters");
        SearchMinBox.Text = "0";
        await RunCatalogSearch(true);
        check(StorageSummary.Text.Contains(".JSON"), "Storage panel groups physical file sizes by extension");
        preferences.Theme = "Light";
        ThemeManager.Apply();
        await capture("26-storage-light.png");
        SearchToolsPanel.Visibility = Visibility.Collapsed;
        // inner.zip holds notes.md and outer.zip holds inner.zip. Opening outer.zip therefore
        // lists a single item, and opening that item enters the nested archive.
        string innerArchive = Path.Combine(root, "inner.zip"), outerArchive = Path.Combine(root, "outer.zip");
        archives.Create(innerArchive, [Path.Combine(root, "notes.md")]);
        archives.Create(outerArchive, [innerArchive]);
        await OpenPath(outerArchive);
        FileList.SelectedItem = allItems.Single();
        await OpenSelected();
        check(InArchive && allItems.Any(x => x.Name == "notes.md") && active.Location.ArchivePath != outerArchive,
            "Nested ZIP opens through ordinary explorer navigation");
        UpClick(this, new RoutedEventArgs());
        // Polls isBusy every 20 ms for at most 100 attempts, about two seconds, before checking
        // where Up landed.
        for (int attempt = 0; isBusy && attempt < 100; attempt++) await Task.Delay(20);
        check(active.Location.ArchivePath == outerArchive, "Up from a nested archive returns to its parent archive");
        preferences.Theme = "Dark";
        ThemeManager.Apply();
        preferences.ViewStyle = "Details";
        ApplyView();
        await OpenPath(root);
        SettingsPanel.Visibility = Visibility.Visible;
        SettingsTabs.SelectedIndex = 3;
        RestoreSessionChoice.BringIntoView();
        await capture("27-performance-settings-dark.png");
        SettingsPanel.Visibility = Visibility.Collapsed;
        // Disposes the search catalog and clears the reference before the metadata preview check.
        catalog.Dispose();
        catalog = null;
        ObserveCatalog(false);
        // The .mcmeta file holds JSON text. The check expects a highlighted text preview, not the
        // binary fallback.
        string metadata = Path.Combine(root, "button.png.mcmeta");
        File.WriteAllText(metadata, "{\"animation\":{\"frametime\":2}}");
        await OpenPath(root);
        FileList.SelectedItem = allItems.First(x => x.Path == metadata);
        await PreviewSelected();
        check(PreviewText.Contains("frametime") && !PreviewText.StartsWith("Binary preview")
            && RichPreview.Visibility == Visibility.Visible, "Minecraft metadata previews as highlighted JSON text");
        // With initializing set, Close must not tear the window down. The check expects the window
        // to stay visible, closeAfterWork to be set and sizeLifetime to be cancelled. Clearing
        // initializing and setting exiting then lets the second Close finish.
        var early = new MainWindow(new AppPreferences { ScanSetupCompleted = true });
        early.initializing = true;
        early.Show();
        early.Close();
        check(early.IsVisible && early.closeAfterWork && early.sizeLifetime.IsCancellationRequested,
            "Closing during initialization cancels and defers teardown");
        early.initializing = false;
        early.exiting = true;
        early.Close();
    }

    /// <summary>
    /// Drops requests once the window's lifetime has ended and brings the window back from the
    /// tray. It keeps at most 32 pending requests and starts a drain loop only when none is
    /// running.
    /// </summary>
    internal void EnqueueLaunch(LaunchRequest request)
    {
        if (sizesClosed || sizeLifetime.IsCancellationRequested) return;
        RestoreFromTray();
        if (launchRequests.Count >= 32)
        {
            ShowNotice("Too many pending Explorer requests.", true);
            return;
        }
        launchRequests.Enqueue(request);
        if (!launching) _ = DrainLaunchRequests();
    }

    /// <summary>
    /// Leaves requests queued and waits 100 ms at a time while the window is not loaded, is
    /// initializing, is busy or is disabled, so requests keep their order. Cancelling sizeLifetime
    /// during a delay throws into the outer catch and ends the loop. The finally clears launching
    /// so the next EnqueueLaunch starts a new loop.
    /// </summary>
    private async Task DrainLaunchRequests()
    {
        launching = true;
        try
        {
            while (launchRequests.Count > 0 && !sizeLifetime.IsCancellationRequested)
            {
                if (!IsLoaded || initializing || isBusy || !IsEnabled) { await Task.Delay(100, sizeLifetime.Token); continue; }
                var request = launchRequests.Dequeue();
                // Each request has its own try, so a failing request shows a notice and the loop
                // moves on to the next one.
                try
                {
                    if (request.Paths.Length == 0) continue;
                    // Compresses into the parent folder of the first path. For a root path such as
                    // "C:\", GetDirectoryName returns null and the path itself is used.
                    if (request.Action == "compress") { await CompressPaths(request.Paths, Path.GetDirectoryName(request.Paths[0]) ?? request.Paths[0]); continue; }
                    foreach (var path in request.Paths)
                    {
                        if (Directory.Exists(path)) await OpenPath(path);
                        else if (!File.Exists(path)) ShowNotice("That item is no longer available: " + path, true);
                        else
                        {
                            // Checks the cheap IsSupported test first. Only when it fails does the
                            // content probe CanOpen run on the thread pool, with the lifetime
                            // token.
                            bool archive = ArchiveService.IsSupported(path) || await Task.Run(() => ArchiveService.CanOpen(path, sizeLifetime.Token), sizeLifetime.Token);
                            // For "extract", extraction starts only if navigation actually landed
                            // inside this archive. A plain file instead opens its parent folder,
                            // where the file is selected and previewed.
                            if (request.Action == "extract" || archive)
                            {
                                await OpenPath(path);
                                if (request.Action == "extract" && active.Location.ArchivePath == path) ExtractClick(this, new RoutedEventArgs());
                            }
                            else
                            {
                                await Navigate(new Location(Path.GetDirectoryName(path), null, ""), true, false);
                                FileList.SelectedItem = allItems.FirstOrDefault(x => x.Path == path);
                                await PreviewSelected();
                            }
                        }
                    }
                }
                catch (Exception exception) { ShowNotice(FriendlyError(exception), true); }
            }
        }
        catch (OperationCanceledException) { }
        finally { launching = false; }
    }
    private void InstallExplorerClick(object sender, RoutedEventArgs e) => ChangeExplorerIntegration(true);
    private void RemoveExplorerClick(object sender, RoutedEventArgs e) => ChangeExplorerIntegration(false);
    /// <summary>
    /// Failures are shown in the integration status text, not as a notice.
    /// </summary>
    private void ChangeExplorerIntegration(bool enabled)
    {
        try
        {
            ExplorerIntegration.SetEnabled(enabled);
            ExplorerIntegrationStatus.Text = enabled
                ? "Explorer commands enabled for this executable. Keep Prism in this location."
                : "Prism's Explorer commands have been removed.";
        }
        catch (Exception exception) { ExplorerIntegrationStatus.Text = FriendlyError(exception); }
    }

    public bool HasFileWork => FileJobs.Any(x => x.IsPending);
    /// <summary>
    /// Shows the first pending job, for example "Queued: Rename 2 items"; with nothing pending it
    /// shows "File operations".
    /// </summary>
    public string FileJobStatus => FileJobs.FirstOrDefault(x => x.IsPending) is { } job ? job.State + ": " + job.Title : "File operations";
    /// <summary>
    /// Returns false at once when the window is closing or 32 jobs are already pending. The trim
    /// loop removes finished jobs one at a time and stops when none is left. For example, with 64
    /// entries of which 10 are finished, one removal brings the count to 63 and the loop ends. The
    /// awaited result is the job's Completion: true after success, false after a stop or failure,
    /// because the pump catches the work's exceptions.
    /// </summary>
    private async Task<bool> QueueFileWork(string title, Func<CancellationToken, IProgress<WorkProgress>, Task> work)
    {
        if (sizesClosed || sizeLifetime.IsCancellationRequested) return false;
        if (FileJobs.Count(x => x.IsPending) >= 32)
        {
            ShowNotice("The file operation queue is full.", false);
            return false;
        }
        while (FileJobs.Count >= 64 && FileJobs.FirstOrDefault(x => !x.IsPending) is { } removable) FileJobs.Remove(removable);
        var job = new FileJob(title) { Work = work };
        FileJobs.Add(job);
        // ProcessFileJobs sets filePumpRunning before its first await, so a second call in the
        // same turn sees the flag and does not start a second pump. A running pump picks up this
        // job because it searches FileJobs again on every pass.
        if (!filePumpRunning) _ = ProcessFileJobs();
        RefreshBindings();
        return await job.Completion.Task;
    }

    private async Task ProcessFileJobs()
    {
        filePumpRunning = true;
        try
        {
            // Takes the earliest job still marked "Queued", so jobs run one at a time in the order
            // they were added.
            while (FileJobs.FirstOrDefault(x => x.State == "Queued") is { } job)
            {
                job.Update("Running", job.Title, 0);
                RefreshBindings();
                try
                {
                    // A job cancelled while it was still queued throws here and is marked Stopped
                    // without running its work.
                    job.Cancellation.Token.ThrowIfCancellationRequested();
                    // Progress updates are posted to the dispatcher. The State check drops updates
                    // that arrive after the job has finished, so they cannot overwrite "Done" or
                    // an error message.
                    var progress = new ThrottledProgress(value => Dispatcher.BeginInvoke(() =>
                    {
                        if (job.State == "Running") job.Update("Running", value.Message, value.Percent);
                    }));
                    await job.Work(job.Cancellation.Token, progress);
                    job.Update("Completed", "Done", 100);
                    job.Completion.TrySetResult(true);
                }
                catch (OperationCanceledException) { job.Update("Stopped", "Completed files are kept. Check both locations after a stopped move.", 0); job.Completion.TrySetResult(false); }
                catch (Exception exception) { job.Update("Failed", FriendlyError(exception), 0); job.Completion.TrySetResult(false); }
                finally { job.Work = (_, _) => Task.CompletedTask; job.Cancellation.Dispose(); RefreshBindings(); }
            }
        }
        finally { filePumpRunning = false; RefreshBindings(); }
    }
    private void OpenFileJobsClick(object sender, RoutedEventArgs e) => FileJobsPanel.Visibility = Visibility.Visible;
    private void CloseFileJobsClick(object sender, RoutedEventArgs e) => FileJobsPanel.Visibility = Visibility.Collapsed;
    private void CancelFileJobClick(object sender, RoutedEventArgs e)
    {
        // Only pending jobs are cancelled. A finished job's token source is already disposed, and
        // Cancel on a disposed source throws ObjectDisposedException.
        if (sender is FrameworkElement { Tag: FileJob job } && job.IsPending) job.Cancellation.Cancel();
    }
    private void CutClick(object sender, RoutedEventArgs e)
    {
        if (!CanCopy || InArchive) return;
        clipboardRevision++;
        try { clipboard.Set(Selection.Select(x => x.Path).ToArray(), true); ShowNotice("Cut selection. Paste into a destination folder to move it.", false); }
        catch (Exception exception) { ShowNotice(FriendlyError(exception), true); }
    }
    private async void MoveToClick(object sender, RoutedEventArgs e)
    {
        if (!CanCopy || InArchive) return;
        string[] paths = Selection.Select(x => x.Path).ToArray();
        var dialog = new OpenFolderDialog { Title = "Move selected items to" };
        if (dialog.ShowDialog(this) == true) await TransferLocal(paths, dialog.FolderName, true);
    }
    /// <summary>
    /// Keeps both names by default. The options dialog always appears for a move, and for a copy
    /// only when a selected name already exists in the destination.
    /// </summary>
    private async Task TransferLocal(string[] paths, string destination, bool move)
    {
        ConflictPolicy policy = ConflictPolicy.KeepBoth;
        if (move || paths.Any(path => File.Exists(Path.Combine(destination, Path.GetFileName(path))) || Directory.Exists(Path.Combine(destination, Path.GetFileName(path))))) {
            string label = move ? "Move" : "Copy";
            var options = new DialogWindow(this, label + " items", "Queue " + label.ToLowerInvariant());
            options.Note($"{label} {paths.Length} items to {destination}");
            var conflicts = options.Choice("Existing names", ["Keep both", "Skip", "Replace files"], 0);
            if (options.ShowDialog() != true) return;
            // The cast relies on the three choices being listed in the same order as
            // ConflictPolicy's values.
            policy = (ConflictPolicy)conflicts.SelectedIndex;
        }
        bool done = await QueueFileWork($"{(move ? "Move" : "Copy")} {paths.Length} items → {destination}", (token, progress) => Task.Run(() =>
        {
            if (move) FileMove.Move(paths, destination, policy, progress, token);
            else FileOperations.Copy(paths, destination, progress, token, policy);
        }, token));
        // After success, reloads the current view only if the window is idle, still open and
        // outside an archive, and the view is the destination or a source's parent. The folder
        // comparisons are exact string equality.
        if (done && !sizesClosed && !sizeLifetime.IsCancellationRequested && !isBusy && !InArchive && (active.Location.Path == destination || paths.Any(x => Path.GetDirectoryName(x) == active.Location.Path))) await Navigate(active.Location, false, false);
    }
    /// <summary>
    /// The plan is rebuilt on every edit. An invalid plan leaves plan null, and the check after the
    /// dialog then refuses to apply it.
    /// </summary>
    private async void BatchRenameClick(object sender, RoutedEventArgs e)
    {
        if (!CanManageFolder || Selection.Length == 0) return;
        string[] sources = Selection.Select(x => x.Path).ToArray();
        var options = new DialogWindow(this, "Batch rename", "Apply names");
        var find = options.Input("Find", ""); var replace = options.Input("Replace with", "");
        var prefix = options.Input("Prefix", ""); var suffix = options.Input("Suffix", "");
        var numbering = new CheckBox { Content = "Append numbering (001, 002, …)", Margin = new Thickness(0, 0, 0, 16) };
        options.Fields.Children.Add(numbering);
        var preview = options.Note("");
        (string Original, string? Updated)[]? plan = null;
        void UpdatePlan()
        {
            try
            {
                // Plan entries line up with sources by position, and the rename work below relies
                // on plan[i] belonging to sources[i].
                plan = BatchRename.Plan(sources.Select(Path.GetFileName)!, new BatchRenameOptions(find.Text, replace.Text,
                    prefix.Text, suffix.Text, numbering.IsChecked == true));
                var first = plan.First();
                preview.Text = plan.Length + " items. First: " + first.Original + " → " + first.Updated;
            } catch (Exception exception) { plan = null; preview.Text = FriendlyError(exception); }
        }
        foreach (var box in new[] { find, replace, prefix, suffix }) box.TextChanged += (_, _) => UpdatePlan();
        numbering.Checked += (_, _) => UpdatePlan(); numbering.Unchecked += (_, _) => UpdatePlan();
        UpdatePlan();
        if (options.ShowDialog() != true || plan == null || plan.Length == 0) return;
        var changes = plan;
        if (await QueueFileWork($"Rename {plan.Length} items", async (token, progress) =>
        {
            var completed = new List<(string Source, string Target)>();
            var temporaries = new List<(string Source, string Target)>();
            try
            {
                // Groups renames by parent folder, ignoring case. A null Updated keeps the
                // original name.
                foreach (var group in changes.Select((item, i) => new { Source = sources[i], Target = item.Updated ?? item.Original })
                    .GroupBy(item => Path.GetDirectoryName(item.Source)!, StringComparer.OrdinalIgnoreCase))
                {
                    var items = group.ToArray();
                    // First pass: each item whose name changes, compared by ordinal so case-only
                    // renames count, moves to a unique temporary name in the same folder. This
                    // frees every original name, so swaps work. For example, with a.txt→b.txt and
                    // b.txt→a.txt, both move to temporaries and then to their targets without a
                    // collision.
                    foreach (var item in items.Where(item => !StringComparer.Ordinal.Equals(
                                 Path.GetFileName(item.Source), item.Target)).ToArray())
                    {
                        string temporary = Path.Combine(group.Key, Guid.NewGuid().ToString("N") + ".prism-rename");
                        token.ThrowIfCancellationRequested();
                        if (Directory.Exists(item.Source)) Directory.Move(item.Source, temporary);
                        else File.Move(item.Source, temporary);
                        temporaries.Add((item.Source, temporary));
                        int index = Array.IndexOf(items, item);
                        // The updated entry makes the second pass move the item from its temporary
                        // name.
                        items[index] = item with { Source = temporary };
                    }
                    foreach (var item in items)
                    {
                        string target = Path.Combine(group.Key, item.Target);
                        // Items with an unchanged name still have Source equal to target and are
                        // skipped.
                        if (string.Equals(item.Source, target, StringComparison.Ordinal)) continue;
                        token.ThrowIfCancellationRequested();
                        // An existing name that is not part of the selection stops the rename and
                        // triggers the rollback.
                        if (Directory.Exists(target) || File.Exists(target)) throw new IOException("A selected destination name already exists.");
                        if (Directory.Exists(item.Source)) Directory.Move(item.Source, target);
                        else File.Move(item.Source, target);
                        // Looks up the original source for this target, so the rollback can move
                        // the target back to the original path.
                        completed.Add((changes.Select((_, i) => new { Source = sources[i], Target = changes[i].Updated ?? changes[i].Original })
                            .First(pair => StringComparer.OrdinalIgnoreCase.Equals(Path.Combine(Path.GetDirectoryName(pair.Source)!, pair.Target), target)).Source, target));
                    }
                }
            }
            catch (Exception exception)
            {
                // Rollback runs in two steps: items that reached their new name go back first,
                // then every temporary and planned name is tried against its source. The notice
                // reports how many were restored or cleaned, and the original exception stays as
                // the inner exception.
                var rollback = new List<string>();
                var restoreCompleted = RestoreSources(completed);
                if (restoreCompleted.Length > 0) rollback.Add("restored " + restoreCompleted.Length);
                // Entries without a new name pair the source with itself.
                var restorePending = RestoreSources(temporaries.Concat(changes.Select((_, i) =>
                    (Source: sources[i],
                     Target: changes[i].Updated is { } name ? Path.Combine(Path.GetDirectoryName(sources[i])!, name) : sources[i]))));
                if (restorePending.Length > 0) rollback.Add("cleaned " + restorePending.Length);
                string detail = rollback.Count > 0 ? " Rollback: " + string.Join(", ", rollback) + "." : "";
                // Rethrowing makes the pump mark the job Failed and show this message.
                throw new IOException(FriendlyError(exception) + detail, exception);
            }
        }) && !isBusy && !sizesClosed) await Navigate(active.Location, false, false);
    }

    private void FileDragStart(object sender, MouseButtonEventArgs e) => dragStart = e.GetPosition(FileList);
    private async void FileDragMove(object sender, MouseEventArgs e)
    {
        // The dragging flag blocks re-entry while the archive staging awaits and while DoDragDrop
        // runs its blocking loop.
        if (dragging || e.LeftButton != MouseButtonState.Pressed || !CanCopy) return;
        var offset = e.GetPosition(FileList) - dragStart;
        // No drag starts until the pointer passes the system drag distance on at least one axis.
        if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance) return;
        dragging = true;
        try
        {
            dragStart = new Point(double.MaxValue, double.MaxValue); // prevent a stationary drag from restarting
            string[] paths = Selection.Select(x => x.Path).ToArray();
            if (InArchive)
            {
                // Copies the archive location and password into locals before the await, so later
                // navigation cannot change what is staged. The limit converts gigabytes to bytes:
                // 4 becomes 4 × 1024³ = 4,294,967,296. Staging runs as an ordinary queued job, and
                // the drag is dropped if the button was released meanwhile.
                if (!RequestArchivePassword()) return;
                string archive = active.Location.ArchivePath!;
                string prefix = active.Location.Prefix;
                string? password = active.Password;
                string[] selected = paths;
                string[] staged = Array.Empty<string>();
                if (!await QueueFileWork("Prepare archive drag", (token, progress) => Task.Run(() =>
                {
                    staged = archiveTransfer.Stage(archives, archive, prefix, selected, password,
                        preferences.ExtractionLimitGb * 1024L * 1024L * 1024L, progress, token);
                }, token)) || Mouse.LeftButton != MouseButtonState.Pressed) return;
                paths = staged;
            }
            // The drag offers only the copy effect, for local paths and staged archive files
            // alike.
            if (paths.Length > 0) DragDrop.DoDragDrop(FileList, new DataObject(DataFormats.FileDrop, paths), DragDropEffects.Copy);
        }
        catch (Exception exception) { ShowNotice(FriendlyError(exception), true); }
        finally { dragging = false; }
    }
}
