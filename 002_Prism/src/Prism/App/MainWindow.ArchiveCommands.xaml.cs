/*
 * Holds the main window's archive commands and the self-check routines that drive the window
 * through folder-size, theme, address-bar, compression, Explorer-integration and pipe scenarios.
 * The check routines build fixture folders under the output directory and report each outcome
 * through the supplied check callback. Some of them also save screenshots. The command handlers
 * collect input through dialogs and copy those values into locals. They then hand the work to
 * QueueFileWork. Afterwards they navigate to the result only if the same tab still shows the same
 * location and nothing else is busy. Archive passwords are requested lazily through
 * RequestArchivePassword, just before work that may need them.
 */
using Microsoft.Win32;
using Prism.App.Dialogs;
using Prism.App.Infrastructure;
using Prism.App.Views;
using Prism.Core;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Prism.App;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Builds a tree under size-browser. Resource pack holds a 4096-byte file in textures plus 100
    /// json files of two bytes each, so its expected total is 4096 + 200 = 4296. check takes a
    /// condition and a label, and capture takes a screenshot file name.
    /// </summary>
    private async Task RunFolderUiChecks(string output, Action<bool, string> check,
        Func<string, Task> capture)
    {
        var root = Path.Combine(output, "size-browser");
        var child = Path.Combine(root, "Resource pack");
        var deep = Path.Combine(child, "textures");
        Directory.CreateDirectory(deep);
        Directory.CreateDirectory(Path.Combine(root, "Empty folder"));
        var changed = Path.Combine(deep, "button.png");
        File.WriteAllBytes(changed, new byte[4096]);
        // A bounded manifest variety proves real rows and dynamic settings text virtualize together.
        for (var id = 0; id < 100; id++)
            File.WriteAllText(Path.Combine(child, $"setting-{id:D3}.json"), "{}");
        // Opens root with no row selected, so the size measurement that follows starts from the
        // folder view itself.
        await OpenPath(root);
        FileList.SelectedItems.Clear();
        MeasureSizeClick(this, new());
        // MeasureSizeClick is expected to have started folderSizeTask; it is awaited so the row
        // sizes are final before the layout settles.
        await folderSizeTask!;
        await SettleLayoutAsync();

        // The measured folder appears in the exact explorer row while it remains in one tab.
        var row = allItems.Single(x => x.Path == child);
        // The em dash is the placeholder size text, so a different value shows the calculated size
        // has reached the row.
        check(row.SortSize == 4096 + 200 && row.SizeText != "—", "Calculated size appears on the folder row");
        check(CalculateSizeButton.Visibility == Visibility.Collapsed, "Completed calculation button is hidden");
        FileList.SelectedItem = row;
        await SettleLayoutAsync();
        check(HasFolderSize && !ShowMeasureSize, "Child folder inherits calculated size");
        // Entering Resource pack must show textures at 4096 at once, using the totals already
        // measured rather than a new scan.
        await OpenSelected();
        var deepRow = allItems.Single(x => x.Path == deep);
        check(deepRow.SortSize == 4096, "Nested folder size is ready without another scan");
        FileList.SelectedItem = deepRow;
        await OpenSelected();
        await OpenPath(root);
        // The row is looked up again after navigating away and back rather than reusing the
        // earlier reference.
        row = allItems.Single(x => x.Path == child);
        check(row.SortSize == 4096 + 200, "Folder size survives navigation away and back");
        // A direct file edit is observed read-only, updates altered covering folders, and does not
        // trigger another size scan.
        var reads = folderIndex.MetadataReads;
        File.WriteAllBytes(changed, new byte[8192]);
        // Polls up to 250 times at 20 ms, about five seconds, for the change watcher to raise the
        // total to 8192 + 200 = 8392.
        for (var i = 0; i < 250 && row.SortSize != 8192 + 200; i++) await Task.Delay(20);
        check(row.SortSize == 8192 + 200 && folderIndex.MetadataReads - reads < 10,
            "Live file edit updates the row without rescanning unchanged files");
        FileList.SelectedItem = row;
        await SettleLayoutAsync();
        check(FolderSizeText.Contains(FileItem.FormatSize(8192 + 200)) && !ShowMeasureSize,
            "Live details total stays synchronized with the row");
        // Each view mode must keep showing the same formatted folder size, because all views draw
        // from the same items.
        foreach (var view in new[] { "Details", "List", "Tiles", "Icons" })
        {
            ViewChoice.SelectedItem = view;
            await SettleLayoutAsync();
            check(allItems.Single(x => x.Path == child).SizeText == FileItem.FormatSize(8192 + 200),
                view + " view keeps calculated folder sizes");
        }
        await capture("12-folder-sizes-icons-dark.png");
        ViewChoice.SelectedItem = "Details";
        // Index 3 is expected to sort by size ascending, so the zero-byte Empty folder comes
        // first.
        SortChoice.SelectedIndex = 3;
        await SettleLayoutAsync();
        check(Items.Cast<FileItem>().First().Name == "Empty folder", "Size sorting uses calculated folder totals");
        SortChoice.SelectedIndex = 0;
        check(VisualTreeHelper.GetParent(ViewChoice) == ViewSortControls
            && VisualTreeHelper.GetParent(SortChoice) == ViewSortControls,
            "View and sorting selectors share one control group");

        // The explorer content, including empty whitespace, doubles as an editable address field.
        var address = new MouseButtonEventArgs(Mouse.PrimaryDevice,
            Environment.TickCount, MouseButton.Left)
        {
            RoutedEvent = UIElement.PreviewMouseLeftButtonDownEvent,
            Source = CrumbPanel
        };
        // The synthetic press uses CrumbPanel itself as its source, not a crumb button, to stand
        // in for a click on empty address space.
        CrumbPanel.RaiseEvent(address);
        await SettleLayoutAsync();
        check(AddressBox.Visibility == Visibility.Visible && AddressBox.SelectedText == active.Location.Address,
            "Clicking address whitespace edits and selects the full address");
        await capture("13-address-edit-dark.png");
        HideAddress();
        // Takes the first breadcrumb button so the next press can come from a real crumb instead
        // of whitespace.
        var breadcrumb = FindVisual<Button>(CrumbPanel);
        var breadcrumbEdit = new MouseButtonEventArgs(Mouse.PrimaryDevice,
            Environment.TickCount, MouseButton.Left)
        {
            RoutedEvent = UIElement.PreviewMouseLeftButtonDownEvent,
            Source = breadcrumb
        };
        breadcrumb.RaiseEvent(breadcrumbEdit);
        // Handled must stay false so the button's own click handling still runs after the preview
        // press.
        check(!breadcrumbEdit.Handled && AddressBox.Visibility == Visibility.Collapsed,
            "Breadcrumb clicks do not enter address editing");
        // The crumb's Tag carries the target Location, which is compared after the click finishes
        // navigating.
        var expectedLocation = ((Crumb)breadcrumb.Tag).Location;
        breadcrumb.RaiseEvent(new(Button.ClickEvent));
        // Waits up to five seconds, in 20 ms steps, for the navigation to clear isBusy.
        for (var i = 0; i < 250 && isBusy; i++) await Task.Delay(20);
        check(active.Location == expectedLocation, "Breadcrumb buttons still navigate");
        await OpenPath(root);

        // Archives share the same background cache and row reuse path.
        var archive = Path.Combine(output, "sized-folders.jar");
        // The archive is built only when absent and holds the Resource pack folder at its root.
        if (!File.Exists(archive)) archives.Create(archive, [child]);
        await OpenPath(archive);
        MeasureSizeClick(this, new());
        await folderSizeTask!;
        await SettleLayoutAsync();
        // Inside the archive the single root entry is that folder, and it should show its unpacked
        // total of 8392.
        check(allItems.Single().SortSize == 8192 + 200 && !ShowMeasureSize,
            "Archive folders show cached unpacked size in explorer");
        FileList.SelectedItem = allItems.Single();
        await OpenSelected();
        // Opening the archived folder shows textures, whose stored size should already equal the
        // 8192-byte file.
        check(allItems.Single(x => x.IsDirectory).SortSize == 8192,
            "Archive child folder reuses calculated metadata");

        await OpenPath(root);
        // Switches ThemeChoice between indexes 2 and 1 and compares the resource brushes with
        // fixed colour values. It ends on index 2 again.
        ThemeChoice.SelectedIndex = 2;
        await SettleLayoutAsync();
        check(((SolidColorBrush)FindResource("PanelBrush")).Color.ToString() == "#FF1D2838" &&
              ((SolidColorBrush)FindResource("BorderBrush")).Color.ToString() == "#FF344458",
              "Dark surfaces use Pulse colours");
        await capture("14-pulse-style-dark.png");
        ThemeChoice.SelectedIndex = 1;
        await SettleLayoutAsync();
        check(((SolidColorBrush)FindResource("BackgroundBrush")).Color.ToString() == "#FFF1F5FA" &&
              ((SolidColorBrush)FindResource("AccentBrush")).Color.ToString() == "#FF067B63",
              "Light surfaces use Pulse colours");
        await capture("15-pulse-style-light.png");
        ThemeChoice.SelectedIndex = 2;
    }

    /// <summary>
    /// Exercises the compression dialog, registry integration in a throwaway key, the
    /// single-instance pipe and open-by-path detection. It then saves a screenshot of the Explorer
    /// settings.
    /// </summary>
    private async Task RunIntegrationChecks(string output, Action<bool, string> check)
    {
        var root = Path.Combine(output, "explorer integration");
        Directory.CreateDirectory(root);
        var file = Path.Combine(root, "some text.txt");
        // A text file of 4096 repeated lines gives the estimator compressible content of a known
        // shape.
        File.WriteAllText(file, string.Concat(Enumerable.Repeat("Prism estimate sample\n", 4096)));

        // Compression estimates every real container path and keeps the Add button gated until
        // the selected method/format combination is known.
        var dialog = new CompressionDialog(this, [file], root);
        dialog.Show();
        try
        {
            // Polls up to 300 times at 30 ms, about nine seconds, until the estimate text has been
            // filled in.
            for (var i = 0; i < 300 && !dialog.EstimateText.Text.StartsWith("Estimated archive:"); i++)
                await Task.Delay(30);
            check(dialog.FormatChoice.Items.Count == ArchiveFormats.Choices.Length
                  && dialog.EstimateText.Text.StartsWith("Estimated archive:"),
                "Compression dialog estimates size with all supported methods available");
            await SaveScreenshotAsync(dialog, output, "28-compression-estimate-dark.png");
            // Switches the theme through preferences and ThemeManager.Apply so the same open
            // dialog is captured in both themes, then returns to Dark.
            preferences.Theme = "Light";
            ThemeManager.Apply();
            await SaveScreenshotAsync(dialog, output, "28-compression-estimate-light.png");
            preferences.Theme = "Dark";
            ThemeManager.Apply();
            // Picks the Tar entry from ArchiveFormats.Choices, and the name must then end in the
            // full .tar.gz extension.
            dialog.FormatChoice.SelectedIndex = Array.FindIndex(ArchiveFormats.Choices,
                x => x.Format == CreateFormat.Tar);
            check(dialog.ArchiveName.Text.EndsWith(".tar.gz"),
                "Changing container updates the complete output extension");
        }
        finally { dialog.Close(); }

        // A single-file method is only ever selectable for one file; folders need zip or tar.
        var folderDialog = new CompressionDialog(this, [root], root);
        folderDialog.Show();
        try
        {
            // Selects the first single-file method for a folder selection, then waits for the
            // dialog to report that the method accepts one file.
            folderDialog.FormatChoice.SelectedIndex = Array.FindIndex(ArchiveFormats.Choices,
                x => x.SingleFile);
            for (var i = 0; i < 300 && !folderDialog.EstimateText.Text.Contains("accepts one file"); i++)
                await Task.Delay(30);
            check(!folderDialog.AcceptButton.IsEnabled,
                "Single-file compression cannot be started for a folder selection");
        }
        finally { folderDialog.Close(); }

        // The registration has an isolated HKCU keyspace. Only the created shell commands are
        // removed; an unrelated value in the test root survives removal.
        var scope = "Software\\Prism-Integration-Test-" + Guid.NewGuid().ToString("N");
        try
        {
            using var registration = Registry.CurrentUser.CreateSubKey(scope)!;
            registration.SetValue("Unrelated", "keep");
            var executable = Path.Combine(root, "Prism.exe");
            File.WriteAllText(executable, "registration fixture only");
            // Install writes under the given key instead of the real user root, so the checks can
            // read back exactly what it created.
            ExplorerIntegration.Install(executable, registration);
            using var command = registration.OpenSubKey(
                @"*\shell\Prism.Compress\command");
            // Both the executable and %1 must be quoted so paths containing spaces survive the
            // command line.
            check(command?.GetValue("") as string == "\"" + executable + "\" --shell-compress \"%1\"",
                "Explorer command quotes paths and sends the compress action directly");
            using var archiveAction = registration.OpenSubKey(
                @"SystemFileAssociations\.mcpack\shell\Prism.Extract\command");
            check(archiveAction is not null, "Explorer extraction includes the expanded archive extensions");
            ExplorerIntegration.Remove(registration);
            check(registration.OpenSubKey(@"*\shell\Prism.Compress") is null
                  && registration.GetValue("Unrelated") is "keep",
                "Removing integration preserves unrelated registry data");
        }
        finally { Registry.CurrentUser.DeleteSubKeyTree(scope, false); }

        // Two clients exercise exactly the versioned named-pipe record the shortcut command uses.
        var pipe = "Prism-integration-check-" + Guid.NewGuid().ToString("N");
        // Both instances share one pipe name. The receiver listens and the sender forwards a
        // parsed launch request to it.
        using (var receiver = new SingleInstance(pipe))
        using (var sender = new SingleInstance(pipe))
        {
            var received = new TaskCompletionSource<LaunchRequest>();
            // TrySetResult keeps a repeated delivery from throwing after the first request
            // completes the task.
            receiver.ListenRequests(request => received.TrySetResult(request));
            sender.Forward(LaunchRequest.Parse(["--shell-compress", file]));
            // WaitAsync throws a TimeoutException if no request arrives within five seconds.
            var launch = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
            check(launch.Action == "compress" && launch.Paths.Single() == file,
                "Second-instance IPC preserves the Explorer action and spaced path");
        }

        // Opening by path detects an archive behind an unfamiliar extension.
        var pack = Path.Combine(root, "package.custom");
        // The archive is created with a nonstandard extension, so opening it must rely on content
        // detection rather than on the name.
        archives.Create(pack, [file]);
        EnqueueLaunch(new("open", [pack]));
        // Waits up to about nine seconds for the queued launch to finish before checking that an
        // archive location is active.
        for (var i = 0; i < 300 && launching; i++) await Task.Delay(30);
        check(InArchive && active.Location.ArchivePath == pack,
            "Open with Prism detects archives with unfamiliar extensions");

        // Shows the settings panel on tab 2 and scrolls the integration heading's container into
        // view for the screenshot, then hides the panel again.
        SettingsPanel.Visibility = Visibility.Visible;
        SettingsTabs.SelectedIndex = 2;
        ((FrameworkElement)ExplorerIntegrationHeading.Parent).BringIntoView();
        await SaveScreenshotAsync(this, output, "29-explorer-settings-dark.png");
        SettingsPanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Builds the filter from ArchiveService.Extensions, so ".zip" becomes "*.zip" and the patterns
    /// are joined with semicolons. All files is offered as a fallback.
    /// </summary>
    private async void OpenArchiveClick(object sender, RoutedEventArgs e)
    {
        if (!IsReady) return;
        var dialog = new OpenFileDialog
        {
            Title = "Open archive",
            Filter = "Archives|" + string.Join(';', ArchiveService.Extensions.Select(x => "*" + x)) + "|All files|*.*",
            CheckFileExists = true
        };
        if (dialog.ShowDialog(this) == true)
            await OpenPath(dialog.FileName);
    }

    /// <summary>
    /// Inside an archive this returns the open archive and the tab's password. Outside one, the
    /// list pattern matches only when exactly one item is selected and it is an archive, and that
    /// case has no password. Anything else yields null.
    /// </summary>
    private (string Path, string? Password)? SelectedArchive() => InArchive
        ? (active.Location.ArchivePath!, active.Password)
        : Selection is [{ IsArchive: true } file] ? (file.Path, null) : null;

    /// <summary>
    /// Only inside an archive can a subset be extracted. Outside one, selectedPaths stays empty and
    /// the whole chosen archive is extracted.
    /// </summary>
    private async void ExtractClick(object sender, RoutedEventArgs e)
    {
        if (!IsReady) return;
        if (SelectedArchive() is not (var archivePath, var archivePassword))
        {
            ShowNotice("Open an archive or select one to extract.", false);
            return;
        }
        var selectedPaths = InArchive
            ? Selection.Select(x => x.Path).ToArray()
            : Array.Empty<string>();

        var dialog = new DialogWindow(this, "Extract archive", "Extract");
        dialog.Note(Path.GetFileName(archivePath));
        // The default destination is a sibling folder named after the archive stem, so
        // C:\x\pack.tar.gz suggests C:\x\pack.
        var destination = dialog.Input("Destination folder",
            Path.Combine(Path.GetDirectoryName(archivePath)!, ArchiveStem(archivePath)), "Folder");
        dialog.BrowseButton("Choose folder…", () =>
        {
            var folder = new OpenFolderDialog { Title = "Extract into", Multiselect = false };
            if (folder.ShowDialog(dialog) == true) destination.Text = folder.FolderName;
        }, "Browse");
        // When items are selected, index 0 means "Selected items" and index 1 means everything.
        // Without a selection the only option is everything.
        var scope = dialog.Choice("Files",
            selectedPaths.Length == 0
                ? new[] { "Everything in the archive" }
                : new[] { $"Selected items ({selectedPaths.Length})", "Everything in the archive" });
        var conflicts = dialog.Choice("If a file already exists", new[]
        {
            "Keep both — give the new file a different name",
            "Skip existing files",
            "Replace existing files"
        });
        var password = dialog.Password("Password (if required)", archivePassword);
        if (dialog.ShowDialog() != true) return;

        // A null list asks the extractor for the whole archive.
        var chosen = selectedPaths.Length != 0 && scope.SelectedIndex == 0 ? selectedPaths : null;
        var folder = destination.Text.Trim();
        // The path must be fully qualified, so "C:\out" passes while "out" or "\out" is rejected.
        if (folder.Length == 0 || !Path.IsPathFullyQualified(folder))
        {
            ShowNotice("Choose a full destination folder path.", true);
            return;
        }
        // The choice index is cast straight to ConflictPolicy, so the order of the three options
        // above has to match the enum's order.
        var policy = (ConflictPolicy)conflicts.SelectedIndex;
        // Destructive extraction needs its own confirmation after the normal operation dialog, before
        // it ever reaches the overwrite=true path of the extractor.
        if (policy == ConflictPolicy.Overwrite)
        {
            var replace = new DialogWindow(this, "Replace existing files?", "Replace and extract");
            replace.Note("Matching files inside " + folder + " will be replaced. This cannot be undone.");
            if (replace.ShowDialog() != true) return;
        }
        // An empty password field is passed as null rather than as an empty string.
        var value = password.Password.Length == 0 ? null : password.Password;
        ExtractionResult? result = null;
        var originalTab = active;
        var originalLocation = active.Location;
        // Converts the gigabyte preference to bytes in long arithmetic; a setting of 4 gives 4 ×
        // 1024³ = 4294967296.
        var limit = preferences.ExtractionLimitGb * 1024L * 1024L * 1024L;
        await QueueFileWork("Extract " + Path.GetFileName(archivePath), async (cancellation, progress) =>
        {
            result = await Task.Run(() => archives.Extract(archivePath, new(folder, policy, limit, 200000),
                chosen, value, progress, cancellation), cancellation);
            // The password is remembered only if the original tab still shows this archive, so
            // later operations do not prompt again.
            if (originalTab.Location.ArchivePath == archivePath) originalTab.Password = value;
        });
        // The window jumps to the destination only if extraction produced a result and the
        // preference asks for it. The window must not be shutting down or busy, and the user must
        // not have moved to another tab or location meanwhile.
        if (result is not null && preferences.OpenDestination && !sizeLifetime.IsCancellationRequested && !isBusy
            && active == originalTab && active.Location == originalLocation)
        {
            await Navigate(new(result.Destination), true);
            ShowNotice($"Extracted {result.Written:N0} files"
                       + (result.Skipped > 0 ? $" · skipped {result.Skipped:N0}" : ""), false);
        }
    }

    // The common "name.tar.gz" extraction starts inside a folder named "name".
    private static string ArchiveStem(string path)
    {
        // For "backup.tar.gz" the first call gives "backup.tar" and the second gives "backup";
        // "pack.zip" simply gives "pack".
        var stem = Path.GetFileNameWithoutExtension(path);
        return stem.EndsWith(".tar", StringComparison.OrdinalIgnoreCase)
            ? Path.GetFileNameWithoutExtension(stem)
            : stem;
    }

    private async void CompressClick(object sender, RoutedEventArgs e)
    {
        if (!CanCompress)
        {
            // The notice appears only when the window is otherwise ready, so clicks during busy
            // states are ignored silently.
            if (IsReady) ShowNotice("Select local files or folders to compress.", false);
            return;
        }
        var paths = Selection.Select(x => x.Path).ToArray();
        // Prefer the current folder so empty-folder work uses one stable context; otherwise use
        // the selected item's parent, as a file-manager compression command would.
        await CompressPaths(paths, CanManageFolder
            ? active.Location.Path
            : Path.GetDirectoryName(paths[0])!);
    }

    /// <summary>
    /// Shows the compression dialog, queues creation of the archive, and selects the new file if
    /// the user is still at the same place.
    /// </summary>
    private async Task CompressPaths(string[] selected, string parent)
    {
        var dialog = new CompressionDialog(this, selected, parent);
        if (dialog.ShowDialog() != true) return;
        string? created = null;
        var originalTab = active;
        var originalLocation = active.Location;
        // Capture all submitted inputs before entering the queue. Queued work is not a live read of
        // controls; a later escalation must use exactly the scope that was seen and accepted.
        var destinationPath = dialog.Destination.Text;
        var enteredName = dialog.ArchiveName.Text.Trim();
        var type = dialog.Choice.Format;
        var extension = dialog.Choice.Extension;
        await QueueFileWork("Create " + enteredName, async (cancellation, progress) =>
        {
            // Checking the folder inside the queued work reports a missing destination as a
            // failure of the operation itself.
            if (!Directory.Exists(destinationPath))
                throw new DirectoryNotFoundException("Choose an existing destination folder.");
            var name = enteredName;
            // The extension is appended case-insensitively, so "Backup" becomes "Backup.zip" while
            // "Backup.ZIP" is left unchanged.
            if (!name.EndsWith(extension, StringComparison.OrdinalIgnoreCase)) name += extension;
            var path = PathSafety.ChildName(destinationPath, name);
            await Task.Run(() => archives.Create(path, selected, type, progress, cancellation), cancellation);
            created = path;
        });
        // Same stay-put guard as extraction. After navigating to the archive's folder, the
        // matching row is selected if it is present.
        if (created is not null && !sizeLifetime.IsCancellationRequested && !isBusy && active == originalTab
            && active.Location == originalLocation)
        {
            await Navigate(new(Path.GetDirectoryName(created)!), true);
            FileList.SelectedItem = allItems.FirstOrDefault(x => x.Path == created);
            ShowNotice("Created " + Path.GetFileName(created), false);
        }
    }

    private async void CopyClick(object sender, RoutedEventArgs e) => await CopySelectionToClipboard();

    /// <summary>
    /// Each call raises clipboardRevision. Staging that finishes after a newer copy has started
    /// does not overwrite the clipboard.
    /// </summary>
    private async Task CopySelectionToClipboard()
    {
        if (!CanCopy) return;
        var revision = ++clipboardRevision;
        var selected = Selection.Select(x => x.Path).ToArray();
        // Local selections go to the clipboard as plain paths. A clipboard failure surfaces as an
        // ExternalException and is shown as an error notice.
        if (!InArchive)
        {
            try
            {
                clipboard.Set(selected);
                ShowNotice($"Copied {selected.Length} items to the clipboard.", false);
            }
            catch (ExternalException ex)
            {
                ShowNotice(ex.Message, true);
            }
            return;
        }
        var archive = active.Location.ArchivePath!;
        var prefix = active.Location.Prefix;
        // This is the same deferred-password rule as every other archive operation: a clean archive
        // never asks just because the user asked for a clipboard move/copy.
        if (!RequestArchivePassword()) return;
        var password = active.Password;
        string[] protectedPaths;
        // Reads the current clipboard paths before staging so Prune can leave them in place.
        try { protectedPaths = clipboard.Get(); }
        catch (ExternalException ex) { ShowNotice(ex.Message, true); return; }
        var limit = preferences.ExtractionLimitGb * 1024L * 1024L * 1024L;
        await QueueFileWork("Prepare archive clipboard", async (cancellation, progress) =>
        {
            var staged = await Task.Run(() =>
            {
                // Only clear data Prism itself staged. User-owned clipboard files are retained.
                archiveTransfer.Prune(protectedPaths, DateTime.UtcNow);
                return archiveTransfer.Stage(archives, archive, prefix, selected, password,
                    limit, progress, cancellation);
            }, cancellation);
            // A newer copy started while staging, so these staged files are not published.
            if (revision != clipboardRevision) return;
            clipboard.Set(staged);
            ShowNotice($"Copied {staged.Length} selected items. Paste into Prism or Windows Explorer.", false);
        });
    }

    /// <summary>
    /// Prompts only inside an archive whose tab has no password yet, when the loaded entries
    /// include an encrypted one or no archive listing is loaded. The pattern "is not false" covers
    /// both the true and the null case. The method returns false only when the prompt is cancelled.
    /// </summary>
    private bool RequestArchivePassword()
    {
        if (InArchive && active.Password is null
            && active.Archive?.Entries.Any(x => x.Encrypted) is not false)
        {
            var dialog = new DialogWindow(this, "Unlock archive", "Continue");
            var password = dialog.Password("Password", null);
            if (dialog.ShowDialog() != true) return false;
            active.Password = password.Password;
        }
        return true;
    }

    private async void CopyToClick(object sender, RoutedEventArgs e)
    {
        // Outside an archive the selection is transferred with TransferLocal. Inside one, the
        // selected entries are extracted under the current prefix into the chosen folder.
        if (!CanCopy) return;
        var selected = Selection.Select(x => x.Path).ToArray();
        var folder = new OpenFolderDialog
        {
            Title = "Copy selected items to",
            Multiselect = false
        };
        if (folder.ShowDialog(this) != true) return;
        var archive = active.Location.ArchivePath;
        var prefix = active.Location.Prefix;
        if (archive is null)
        {
            await TransferLocal(selected, folder.FolderName, false);
            return;
        }
        // The dialog occurs after all rejected no-op selections and the destination is known. A clean
        // export thereby succeeds without a stale unused modal password prompt.
        if (!RequestArchivePassword()) return;
        var password = active.Password;
        var limit = preferences.ExtractionLimitGb * 1024L * 1024L * 1024L;
        var destination = folder.FolderName;
        // The copy always uses the Rename policy, so existing files at the destination are kept
        // and the new copies get different names.
        await QueueFileWork("Copy selected archive items", async (cancellation, progress) =>
            await Task.Run(() => archives.Extract(
                archive, new(destination, ConflictPolicy.Rename, limit, 200000), selected,
                password, progress, cancellation, prefix), cancellation));
    }
}
