/*
 * Runs background folder scans through one queue and drives the first-run scan setup, the scan
 * panel, the scan settings and the catalog hooks. QueueScan adds FolderScanJob entries to ScanJobs
 * and starts ProcessScanQueue when no pump is running. The pump works through queued jobs one at a
 * time, holding sizeGate while it measures and linking each job's cancellation to sizeLifetime.
 * StopScan cancels the active job through sizeCancellation or finishes a queued one at once.
 * RunScanUiChecks exercises this whole flow against real temporary folders and the live window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Path = System.IO.Path;
using Prism.Core;
using Prism.Formats;

namespace Prism.App
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds two real folders, root with a 1234-byte file in a child folder and other with a
        /// 17-byte file, then checks setup, queueing, tray and single-instance behaviour against
        /// them. Holding sizeGate at several points keeps the pump blocked, so a job stays active
        /// or queued while the check looks at it.
        /// </summary>
        private async Task RunScanUiChecks(string output, Action<bool, string> check, Func<string, Task> capture)
        {
            var root = Path.Combine(output, "background-scan");
            var other = Path.Combine(output, "background-other");
            Directory.CreateDirectory(Path.Combine(root, "Child"));
            Directory.CreateDirectory(other);
            File.WriteAllBytes(Path.Combine(root, "Child", "test.bin"), new byte[1234]);
            File.WriteAllBytes(Path.Combine(other, "file.bin"), new byte[17]);
            await LoadScanSetup();
            foreach (var drive in ScanSetup.Drives) drive.IsSelected = false;
            ScanSetup.Folders.Clear();
            preferences.ScanSetupCompleted = false;
            Exception dialogError = null;
            // Queued at Background priority so it runs inside the modal loop that ShowDialog
            // starts in OfferScanSetup below. Any failure is stored and rethrown after the dialog
            // closes, because an exception here would not reach this method.
            Dispatcher.BeginInvoke(async () =>
            {
                try
                {
                    var dialog = Application.Current.Windows.OfType<ScanSetupWindow>().FirstOrDefault() ?? throw new Exception("Scan setup dialog did not open");
                    await Task.Delay(300);
                    dialog.ScanOption.IsChecked = true;
                    // root is added twice and then a third entry, so the count of 3 checked on the
                    // next line also shows duplicates are kept in this list.
                    dialog.ScanFolders.Add(root);
                    dialog.ScanFolders.Add(root);
                    dialog.ScanFolders.Add(Path.Combine(output, "cancel-dialog"));
                    if (dialog.AddFolderClick(new Button { Tag = dialog.ScanFolders[2] }, new()) || dialog.ScanFolders.Count != 3) throw new Exception("A cancelled folder chooser must not add a location");
                    // Removes the third entry again, so only the two root entries stay in the
                    // dialog's list.
                    dialog.ScanFolders.RemoveAt(dialog.ScanFolders.Count - 1);
                    if (dialog.ScanOption.DesiredSize.Width > 220) throw new Exception("RadioButton content must not use the shared textbox style");
                    if (dialog.ScanOption.Foreground != FindResource("TextBrush")) throw new Exception("RadioButton text is not readable");
                    if (!dialog.OKButton.IsDefault || dialog.CancelButton.IsDefault) throw new Exception("Setup buttons do not use Enter and Escape defaults");
                    ApplyInputLanguageForSmokeTest(dialog);
                    await capture("17-scan-setup-dark.png");
                    // Closing without OK counts as declining setup.
                    dialog.Close();
                }
                catch (Exception ex) { dialogError = ex; }
            }, System.Windows.Threading.DispatcherPriority.Background);
            await OfferScanSetup();
            if (dialogError is not null) throw dialogError;
            check(preferences.ScanSetupCompleted && !preferences.ScanOnLaunch && !HasScanWork, "Declining first-run setup records the choice without starting scans");
            var before = ScanJobs.Count;
            // ScanSetupCompleted is now true and ScanOnLaunch is false, so no dialog shows and
            // nothing is queued.
            await OfferScanSetup();
            check(ScanJobs.Count == before, "First-run prompt is not repeated after declining");
            preferences.ScanSetupCompleted = false;
            ScanSetup.KeepRunningInTray = true;
            // The pump waits on this gate, so the first scan stays active until the gate is
            // released below.
            await sizeGate.WaitAsync();
            try
            {
                Dispatcher.BeginInvoke(() =>
                {
                    var dialog = Application.Current.Windows.OfType<ScanSetupWindow>().FirstOrDefault();
                    if (dialog is null) throw new Exception("Scan setup dialog did not open");
                    dialog.ScanBackgroundOption.IsChecked = true;
                    dialog.ScanFolders.Add(root);
                    dialog.OKButton.Command.Execute(null);
                }, System.Windows.Threading.DispatcherPriority.Background);
                await OfferScanSetup();
                check(HasScanWork && currentScan?.Path == root && preferences.ScanFolders.SequenceEqual([root]) && preferences.KeepRunningInTray, "Accepting setup saves selected folders and starts the independent queue");
                var first = currentScan.Completion.Task;
                // Child lies under root, which is being scanned, so QueueScan returns the active
                // job's task instead of adding a job.
                var duplicate = QueueScan(Path.Combine(root, "Child"));
                check(first == duplicate, "A folder covered by an active scan is not queued twice");
                var second = QueueScan(other);
                var token = sizeCancellation.Token;
                await OpenPath(other);
                check(!token.IsCancellationRequested && HasScanWork && ScanJobs.Count(x => x.State == "Queued") == 1, "Navigation preserves active and queued scans");
                check(!HasFolderSize || FolderSizeText == "Queued", "Background progress is not shown as another folder's size");
                OpenScanPanel();
                await capture("18-background-queue-dark.png");
                check(ScanView.Cast<FolderScanJob>().First().IsPending, "Active scans appear before completed history");
                ScanPanel.Visibility = Visibility.Collapsed;
                var closing = new CancelEventArgs();
                WindowClosing(this, closing);
                check(closing.Cancel && !IsVisible && !token.IsCancellationRequested, "Closing the window keeps pending scans alive in the tray");
                // Lets the pump enter the gate so both scans can finish.
                sizeGate.Release();
                await Task.WhenAll(first, second).WaitAsync(TimeSpan.FromSeconds(15));
                check(!IsVisible && ScanJobs.Where(x => x.State != "Stopped").All(x => x.State == "Completed"), "Queued scans complete while Prism is hidden");
                check(folderIndex.TryGet(root, out var rootSnapshot) && rootSnapshot.Result.Bytes == 1234, "Background scan stores an accurate reusable total");
                tray.Menu.Execute("open");
                check(IsVisible && !sizesClosed, "Tray Open restores the same explorer window");
                // Taken again only so the finally block has a count to release.
                await sizeGate.WaitAsync();
            }
            finally { sizeGate.Release(); }
            var persisted = System.Text.Json.JsonSerializer.Deserialize<AppPreferences>(System.Text.Json.JsonSerializer.Serialize(preferences));
            check(persisted.ScanSetupCompleted && persisted.KeepRunningInTray && persisted.ScanFolders.SequenceEqual([root]), "Scan setup preferences survive serialization");
            ScanSetup.AddFolder(other);
            ScanSetup.Folders.Single(x => x.Path == other).IsSelected = false;
            ScanSetup.Save(preferences);
            var restored = new ScanSetupModel();
            await restored.Load(System.Text.Json.JsonSerializer.Deserialize<AppPreferences>(System.Text.Json.JsonSerializer.Serialize(preferences)));
            check(!restored.Folders.Single(x => x.Path == other).IsSelected && restored.SelectedRoots().ToArray().SequenceEqual([root]), "Disabled custom folders remain listed without being scheduled");
            await OpenPath(root);
            // 1234 bytes is 1234 / 1024 ≈ 1.205 KB, which shows as 1.21 KB.
            check(FolderSizeText.Contains("1.21 KB") && !ShowMeasureSize, "Background totals appear after returning to the scanned folder");
            await sizeGate.WaitAsync();
            try
            {
                // root is no longer pending, so a new job is queued. With the gate held it becomes
                // the active job and waits at the gate.
                var queuedToRemove = QueueScan(root);
                var missingQueued = QueueScan(Path.Combine(output, "missing-queued"));
                // The last job is the queued missing-queued job, not the active one, so StopScan
                // completes it at once.
                var job = ScanJobs.Last();
                StopScan(job);
                check(missingQueued.IsCompleted && job.State == "Stopped", "A queued scan can be removed independently");
                tray.Menu.Execute("stop");
                // The active job was cancelled while waiting on the gate, so it ends Stopped
                // without having entered the gate.
                await queuedToRemove.WaitAsync(TimeSpan.FromSeconds(5));
                check(!HasScanWork && folderIndex.TryGet(root, out _), "Tray Stop cancels work and preserves completed totals");
            }
            finally { sizeGate.Release(); }
            var missing = QueueScan(Path.Combine(root, "missing"));
            var afterMissing = QueueScan(other);
            await Task.WhenAll(missing, afterMissing).WaitAsync(TimeSpan.FromSeconds(15));
            // The job for the missing folder ends Unavailable, and the next job still runs to
            // Completed.
            check(ScanJobs[^2].State == "Unavailable" && ScanJobs[^1].State == "Completed", "An unavailable location does not block the rest of the queue");
            ScanSetup.ScanOnLaunch = true;
            ScanSetup.Save(preferences);
            var countBeforeLaunchScan = ScanJobs.Count;
            // With setup completed and ScanOnLaunch set, OfferScanSetup queues the saved roots
            // without showing a dialog.
            await OfferScanSetup();
            await ScanJobs.Last().Completion.Task;
            check(ScanJobs.Count == countBeforeLaunchScan + 1, "Opt-in launch scanning requeues saved locations without a prompt");
            ScanSetup.ScanOnLaunch = false;
            ScanSetup.Save(preferences);
            OpenScanPanel();
            await capture("19-background-results-dark.png");
            ScanPanel.Visibility = Visibility.Collapsed;
            SettingsPanel.Visibility = Visibility.Visible;
            SettingsTabs.SelectedIndex = 3;
            ScanSettingsCard.BringIntoView();
            await capture("20-scan-settings-dark.png");
            SettingsPanel.Visibility = Visibility.Collapsed;
            tray.Menu.PlacementTarget = this;
            tray.Menu.Placement = PlacementMode.Relative;
            tray.Menu.HorizontalOffset = 700;
            tray.Menu.VerticalOffset = 350;
            tray.Menu.IsOpen = true;
            await new ElementCapture { output = output }.SavePng(tray.Menu, "21-tray-dark.png");
            check(tray.Menu.ActualWidth > 150, "The themed tray menu opens with scan controls");
            tray.Menu.IsOpen = false;
            // The GUID suffix keeps this pair separate from any other running instance.
            var instanceName = "Prism-ui-check-" + Guid.NewGuid().ToString("N");
            using (var first = new SingleInstance(instanceName))
            using (var second = new SingleInstance(instanceName))
            {
                var forwarded = new TaskCompletionSource<string>();
                first.Listen(path => forwarded.TrySetResult(path));
                second.Forward(root);
                check(first.IsFirst && !second.IsFirst && await forwarded.Task.WaitAsync(TimeSpan.FromSeconds(5)) == root, "A second launch forwards its location to the running instance");
            }
            // Preferences are preset so this window never offers setup. Its gate is held below so
            // the queued scan is still pending when Exit runs.
            var closingWindow = new MainWindow(new AppPreferences { ScanSetupCompleted = true, KeepRunningInTray = true }) { Owner = this };
            closingWindow.Show();
            await closingWindow.sizeGate.WaitAsync();
            try
            {
                var queued = closingWindow.QueueScan(other);
                closingWindow.tray.Menu.Execute("exit");
                await queued.WaitAsync(TimeSpan.FromSeconds(5));
                check(closingWindow.sizesClosed && !closingWindow.IsVisible && closingWindow.ScanJobs.Single().State == "Stopped", "Explicit tray Exit stops scans and disposes the window instead of hiding");
            }
            finally
            {
                closingWindow.sizeGate.Release();
                // Makes sure the extra window is shut down even if a check above threw.
                if (!closingWindow.sizesClosed) closingWindow.ExitFromTray();
            }
            preferences.KeepRunningInTray = false;
        }
        public ScanSetupModel ScanSetup { get; } = new();
        public ObservableCollection<FolderScanJob> ScanJobs { get; } = [];
        public ICollectionView ScanView { get; private set; }
        /// <summary>
        /// Sorts pending jobs first (true sorts before false when descending), then by SortOrder.
        /// Live sorting, where supported, moves a job as soon as its IsPending changes.
        /// </summary>
        private void CreateScanView()
        {
            ScanView = CollectionViewSource.GetDefaultView(ScanJobs);
            ScanView.SortDescriptions.Add(new SortDescription(nameof(FolderScanJob.IsPending), ListSortDirection.Descending));
            ScanView.SortDescriptions.Add(new SortDescription(nameof(FolderScanJob.SortOrder), ListSortDirection.Ascending));
            if (ScanView is ICollectionViewLiveShaping live && live.CanChangeLiveSorting) live.IsLiveSorting = true;
            Changed(nameof(ScanView));
        }
        private bool measuring => scanPumpRunning;
        public bool HasScanWork => ScanJobs.Any(x => x.IsPending);
        public bool HasScanHistory => ScanJobs.Count > 0;
        /// <summary>
        /// Shows the active job with the number of queued jobs, for example "Scanning: Data · 2
        /// queued". Otherwise it shows the last job's state, or "Folder scans" when there is no
        /// history.
        /// </summary>
        public string ScanStatus => currentScan is { } active ? $"{active.State}: {active.DisplayName}" + (ScanJobs.Count(x => x.State == "Queued") is >0 and var count ? $" · {count} queued" : "") : ScanJobs.LastOrDefault() is { } last ? $"{last.State}: {last.DisplayName}" : "Folder scans";
        public string ScanTooltip => currentScan?.Title ?? ScanJobs.LastOrDefault()?.Title ?? "View folder scans";
        /// <summary>
        /// The load task is cached, so drives are listed only once. Load catches its own errors, so
        /// the cached task does not fault.
        /// </summary>
        private Task LoadScanSetup() => scanSetupLoad ??= Load();
        private async Task Load()
        {
            try { await ScanSetup.Load(preferences); }
            catch (Exception error) { ScanSetup.LoadFailed("Could not list drives: " + FriendlyError(error)); }
        }
        /// <summary>
        /// The load starts before the dialog opens but is not awaited there, so the dialog can show
        /// while drives are still being listed.
        /// </summary>
        private async Task OfferScanSetup()
        {
            var load = LoadScanSetup();
            if (!preferences.ScanSetupCompleted)
            {
                var accepted = new ScanSetupWindow(this, ScanSetup).ShowDialog() == true;
                preferences.ScanSetupCompleted = true;
                if (accepted)
                {
                    ScanSetup.Save(preferences);
                    QueueLocations(ScanSetup.SelectedRoots());
                }
                else
                {
                    // Clearing every selection needs the drive list loaded first. Saving
                    // afterwards records the decline and turns off launch scanning, while keeping
                    // the tray preference already stored.
                    await load;
                    foreach (var drive in ScanSetup.Drives.Concat(ScanSetup.Folders)) drive.IsSelected = false;
                    ScanSetup.ScanOnLaunch = false;
                    ScanSetup.KeepRunningInTray = preferences.KeepRunningInTray;
                    ScanSetup.Save(preferences);
                }
                SavePreferences();
            }
            else if (preferences.ScanOnLaunch)
            {
                await load;
                // Uses the saved drives and folders, minus disabled folders (compared ignoring
                // case). An ArgumentException from building the list is shown as the setup message
                // instead.
                try { QueueLocations(ScanLocations.Combine(preferences.ScanDrives.Concat(preferences.ScanFolders.Except(preferences.DisabledScanFolders, StringComparer.OrdinalIgnoreCase)))); }
                catch (ArgumentException error) { ScanSetup.Message = error.Message; }
            }
        }
        private void QueueLocations(IEnumerable<string> paths)
        {
            // Paths go through ScanLocations.Combine first, then each result is queued separately.
            foreach (var path in ScanLocations.Combine(paths)) QueueScan(path);
        }
        /// <summary>
        /// Returns the task that completes when the job for this path finishes, is stopped or
        /// fails. It returns an already-completed task when the window is closing, when the queue
        /// is full, and when nothing is queued.
        /// </summary>
        private Task QueueScan(string path, ArchiveListing archive = null, bool force = false)
        {
            if (sizesClosed || sizeLifetime.IsCancellationRequested) return Task.CompletedTask;
            // Archive paths are kept exactly as given. Only folder paths are normalized.
            if (archive is null) path = ScanLocations.Normalize(path);
            // A pending folder job whose path contains the request covers it. For archives, only a
            // pending job for the same listing matches. With force set, only a forced pending job
            // counts, so a plain scan cannot absorb a forced request.
            var existing = ScanJobs.FirstOrDefault(x => x.IsPending && (!force || x.Force) && (archive is null ? x.ArchivePath is null && ScanLocations.Contains(x.Path, path) : x.Archive == archive));
            if (existing is not null) return existing.Completion.Task;
            // Caps pending jobs at 64. A 65th request is refused with a message rather than
            // queued.
            if (ScanJobs.Count(x => x.IsPending) >= 64)
            {
                ScanSetup.Message = "The scan queue is full. Wait for a scan to finish before adding more.";
                return Task.CompletedTask;
            }
            while (ScanJobs.Count >= 64 && ScanJobs.FirstOrDefault(x => !x.IsPending) is { } finished) ScanJobs.Remove(finished);
            var job = new FolderScanJob(path, archive) { Force = force };
            ScanJobs.Add(job);
            SaveSession();
            // Started without awaiting. The running pump picks up later jobs itself, so only one
            // pump runs at a time.
            if (!scanPumpRunning) _ = ProcessScanQueue();
            ScanStateChanged();
            return job.Completion.Task;
        }
        /// <summary>
        /// Takes the first Queued job in insertion order each time round the loop. It stops when
        /// none is left or the window closes.
        /// </summary>
        private async Task ProcessScanQueue()
        {
            scanPumpRunning = true;
            try
            {
                while (!sizesClosed)
                {
                    var job = ScanJobs.FirstOrDefault(x => x.State == "Queued");
                    if (job is null) break;
                    currentScan = job;
                    // The linked source stops the job when sizeLifetime ends. Storing it in
                    // sizeCancellation lets StopScan cancel only this job.
                    var cancellation = CancellationTokenSource.CreateLinkedTokenSource(sizeLifetime.Token);
                    try
                    {
                        sizeCancellation = cancellation;
                        // The job shows Scanning even while it is still waiting for sizeGate.
                        job.Update("Scanning", "Reading file metadata…");
                        ScanStateChanged();
                        bool entered = false;
                        try
                        {
                            await sizeGate.WaitAsync(cancellation.Token);
                            // Records that the gate was actually taken. If the wait is cancelled,
                            // the finally block must not release it.
                            entered = true;
                            var progress = CreateFolderSizeProgress(job, cancellation);
                            var archive = job.Archive;
                            var result = await Task.Factory.StartNew(() =>
                            {
                                cancellation.Token.ThrowIfCancellationRequested();
                                if (archive is not null)
                                {
                                    // Reuses sizes cached for this archive listing. It measures
                                    // and caches only when that dictionary is empty.
                                    var sizes = archiveSizes.TryGetValue(archive, out var cached) ? cached : new(StringComparer.OrdinalIgnoreCase);
                                    if (sizes.Count == 0) { foreach (var entry in new FolderSizer(cancellation.Token, progress).MeasureArchive(archive)) sizes[entry.Path] = entry; archiveSizes.AddOrUpdate(archive, sizes); }
                                    // The archive total is the root folder's total (it already holds every
                                    // nested folder), with the folder count as the last field.
                                    var total = sizes[""].Result;
                                    var archiveResult = new FolderSizeResult(ArchivePath.Empty, new(archive.Format, archive.Path, archive.Root, [.. sizes.Values], true), true, null, total.Bytes, total.Allocated, total.Items, total.Folders, total.Files, sizes.Count);
                                    // Archive scans return only a dictionary keyed by the empty
                                    // root path, while folder scans return only a snapshot. The
                                    // code after the task reads whichever one is set.
                                    return ((FolderSizeSnapshot)null, new System.Collections.Generic.Dictionary<string, FolderSizeSnapshot> { [""] = new(DateTime.UtcNow, null, archiveResult) });
                                }
                                var scanResult = MeasureFolderSizes(job, null, progress, cancellation.Token).Folder!;
                                return (scanResult, (System.Collections.Generic.Dictionary<string, FolderSizeSnapshot>)null);
                            }, cancellation.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                            // A cancel that arrives just as measuring finishes still records the
                            // job as Stopped.
                            cancellation.Token.ThrowIfCancellationRequested();
                            // GetValue stores this dictionary only if no entry exists yet for the
                            // listing.
                            if (archive is not null && result.Item2 is not null) archiveSizes.GetValue(archive, _ => result.Item2);
                            var final = result.Item1?.Result ?? result.Item2![string.Empty].Result;
                            job.Progress = final;
                            // A partial result is labelled Partial rather than Completed.
                            job.Update(final.IsPartial ? "Partial" : "Completed", final.Summary);
                        }
                        catch (OperationCanceledException) { job.Update("Stopped", "Completed folder totals are kept; this scan is incomplete."); }
                        catch (Exception error) { job.Update("Unavailable", FriendlyError(error)); }
                        finally
                        {
                            // Released first so another size measurement can take the gate while
                            // this job's state is cleaned up.
                            if (entered) sizeGate.Release();
                            currentScan = null;
                            sizeCancellation = null;
                            // Drops the job's reference to the archive listing once the job is no
                            // longer running.
                            job.Archive = null;
                            if (!sizesClosed)
                            {
                                ApplyFolderSizes();
                                ScanStateChanged();
                            }
                            // Awaiters are released only after the totals and the UI have been
                            // updated, so they see the final state.
                            job.Completion.TrySetResult();
                            if (!sizeLifetime.IsCancellationRequested) SaveSession();
                        }
                    }
                    finally { cancellation?.Dispose(); }
                }
            }
            finally
            {
                // Cleared so the next QueueScan starts a new pump.
                scanPumpRunning = false;
                if (!sizesClosed) ScanStateChanged();
            }
        }
        /// <summary>
        /// Finds a pending job for exactly the current size target, compared ignoring case. In an
        /// archive, it finds a job for the active archive listing instead.
        /// </summary>
        private FolderScanJob PendingSizeTarget()
        {
            if (!CanMeasureSize) return null;
            var target = SizeTarget();
            return ScanJobs.FirstOrDefault(x => x.IsPending && (InArchive ? x.Archive == active.Archive : x.ArchivePath is null && x.Path.Equals(target, StringComparison.OrdinalIgnoreCase)));
        }
        /// <summary>
        /// Finds a pending folder job whose path contains the current target, so an ancestor's scan
        /// also counts. Inside an archive it returns null.
        /// </summary>
        private FolderScanJob ParentScanForTarget()
        {
            if (InArchive || !CanMeasureSize) return null;
            return ScanJobs.FirstOrDefault(x => x.IsPending && x.ArchivePath is null && ScanLocations.Contains(x.Path, SizeTarget()));
        }
        private void ScanStateChanged()
        {
            if (sizesClosed) return;
            UpdateSizeDetails();
            RefreshBindings();
            tray?.SetStatus(ScanStatus);
        }
        private void StopScan(FolderScanJob job)
        {
            // The active job is only marked Stopping here. The pump's cancel handler sets Stopped
            // and completes its task.
            if (currentScan == job)
            {
                job.Update("Stopping", "Finishing the current filesystem request…");
                sizeCancellation?.Cancel();
            }
            else if (job.State == "Queued")
            {
                job.Update("Stopped", "Removed from the queue");
                job.Archive = null;
                job.Completion.TrySetResult();
            }
            ScanStateChanged();
            if (!sizeLifetime.IsCancellationRequested) SaveSession();
        }

        internal void StopAllScans()
        {
            // Takes a snapshot first, because StopScan changes job states and so changes which
            // jobs the query would match.
            foreach (var job in ScanJobs.Where(x => x.IsPending).ToArray()) StopScan(job);
        }
        private void StopScanClick(object sender, RoutedEventArgs e) { if (sender is Button { Tag: FolderScanJob job }) StopScan(job); }

        private void StopAllScansClick(object sender, RoutedEventArgs e) => StopAllScans();

        internal void OpenScanPanel() { RestoreFromTray(); ScanPanel.Visibility = Visibility.Visible; }

        private void OpenScansClick(object sender, RoutedEventArgs e) => OpenScanPanel();
        private void CloseScansClick(object sender, RoutedEventArgs e) => ScanPanel.Visibility = Visibility.Collapsed;
        private async void ScanSettingsClick(object sender, RoutedEventArgs e)
        {
            ScanPanel.Visibility = Visibility.Collapsed;
            SettingsPanel.Visibility = Visibility.Visible;
            // Tab 3 holds the scan settings card. The card is scrolled into view only after drives
            // have loaded.
            SettingsTabs.SelectedIndex = 3;
            await LoadScanSetup();
            ScanSettingsCard.BringIntoView();
        }
        private void SaveScanSettingsClick(object sender, RoutedEventArgs e) => SaveScanSettings(false);
        private void StartConfiguredScansClick(object sender, RoutedEventArgs e) => SaveScanSettings(true);
        /// <summary>
        /// When start is true and nothing is selected, it shows a message and returns without
        /// saving. An ArgumentException from listing roots, saving or queueing is shown as the
        /// message instead.
        /// </summary>
        private void SaveScanSettings(bool start)
        {
            try
            {
                var roots = ScanSetup.SelectedRoots();
                if (start && roots.Length == 0) { ScanSetup.Message = "Select a drive or add a folder to scan."; return; }
                ScanSetup.Save(preferences);
                SavePreferences();
                if (start)
                {
                    QueueLocations(roots);
                    ScanSetup.Message = "Added to the scan queue. You can continue browsing.";
                }
                else ScanSetup.Message = "Scan preferences saved.";
            }
            catch (ArgumentException error) { ScanSetup.Message = error.Message; }
        }
        private async Task OpenCatalog()
        {
            // Does nothing when a catalog is already open or during the smoke test.
            if (catalog is not null || App.IsSmokeTest) return;
            try
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prism", "catalog-v2.db");
                // The catalog opens on a thread-pool thread. Any failure is kept in catalogError,
                // and catalog stays null.
                catalog = await Task.Run(() => new SearchCatalog(path));
            }
            catch (Exception error) { catalogError = FriendlyError(error); }
        }
        /// <summary>
        /// All callbacks share one generation taken from the current UTC ticks. Observe and
        /// CompleteDirectory hooks are attached only for scans, while change and removal hooks are
        /// attached whenever a catalog exists. With no catalog, every hook is set to null.
        /// </summary>
        private void ObserveCatalog(bool scan = false)
        {
            long generation = DateTime.UtcNow.Ticks;
            folderIndex.EntryObserved = catalog is null || !scan ? null : entry => TryCatalog(() => catalog.Observe(entry, generation));
            folderIndex.DirectoryCompleted = catalog is null || !scan ? null : path => TryCatalog(() => catalog.CompleteDirectory(path, generation));
            folderIndex.EntryChanged = catalog is null ? null : entry => TryCatalog(() => catalog.Observe(entry, generation));
            folderIndex.PathRemoved = catalog is null ? null : path => TryCatalog(() => catalog.Remove(path));
        }
    }
}
