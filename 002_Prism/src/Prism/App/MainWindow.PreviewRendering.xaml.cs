/*
 * Handles clipboard, new-folder, rename and Recycle Bin commands, and the size index and session
 * persistence. It also wires scan pacing, lists directories progressively and renders the text and
 * image previews. File commands do their work inside Run with a progress label and set a local
 * success flag only as the delegate's last step, so a throw leaves the view unrefreshed.
 * ConfigureScanPacing installs callbacks on folderIndex and must run again whenever preferences
 * change. Preview rendering reads the shared previewText, previewImage and Selection fields.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Prism.Core;
using WinForms = System.Windows.Forms;

namespace Prism.App;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// With nothing selected the current location's address is copied. Otherwise each selected path
    /// goes on its own line, written as "archive &gt; entry" while browsing inside an archive. A
    /// clipboard failure surfaces as an error notice.
    /// </summary>
    private void CopyPathClick(object sender, RoutedEventArgs e)
    {
        try
        {
            Clipboard.SetText(Selection.Length == 0
                ? active.Location.Address
                : string.Join(Environment.NewLine, Selection.Select(x => InArchive
                    ? $"{active.Location.ArchivePath} > {x.Path}" : x.Path)));
        }
        catch (ExternalException ex) { ShowNotice(ex.Message, true); }
    }
    private async void PasteClick(object sender, RoutedEventArgs e)
    {
        // The hint is shown only once the window is ready, so earlier clicks are silently ignored.
        if (!CanManageFolder) { if (IsReady) ShowNotice("Open a local folder to paste files.", false); return; }
        string[] paths; bool move;
        // The path list and IsMove each touch the clipboard and can throw, so each read is guarded
        // and reports its own failure.
        try { paths = clipboard.Get(); }
        catch (ExternalException ex) { ShowNotice(ex.Message, true); return; }
        if (paths.Length == 0) { ShowNotice("There are no files on the clipboard.", false); return; }
        try { move = clipboard.IsMove; }
        catch (ExternalException ex) { ShowNotice(ex.Message, true); return; }
        // The clipboard's move flag chooses between moving and copying into the current folder.
        await TransferLocal(paths, active.Location.Path, move);
    }
    private async void NewFolderClick(object sender, RoutedEventArgs e)
    {
        if (!CanManageFolder) return;
        var dialog = new DialogWindow(this, "New folder", "Create");
        // The suggested name is preselected and focus is deferred to Loaded, because the box
        // cannot take focus before the dialog is shown.
        var name = dialog.Input("Folder name", "New folder");
        name.SelectAll();
        dialog.Loaded += (_, _) => name.Focus();
        if (dialog.ShowDialog() != true) return;
        bool success = false;
        await Run("Creating folder…", _ =>
        {
            // The typed name is resolved against the current folder through PathSafety.ChildName
            // before any existence check.
            string path = PathSafety.ChildName(active.Location.Path, name.Text);
            // Directory.CreateDirectory succeeds quietly on an existing folder, so a clash with
            // any file or folder is reported explicitly instead.
            if (File.Exists(path) || Directory.Exists(path)) throw new IOException("An item with that name already exists.");
            Directory.CreateDirectory(path); success = true; return Task.CompletedTask;
        });
        if (success) await Navigate(active.Location, false);
    }
    private async void RenameClick(object sender, RoutedEventArgs e)
    {
        if (!CanRename) return;
        var item = Selection[0];
        var dialog = new DialogWindow(this, "Rename", "Rename");
        var name = dialog.Input("Name", item.Name); name.SelectAll();
        dialog.Loaded += (_, _) => name.Focus();
        // Cancelling or keeping the same name ends the command without touching the disk.
        if (dialog.ShowDialog() != true || name.Text == item.Name) return;
        bool success = false;
        await Run("Renaming…", _ =>
        {
            string path = PathSafety.ChildName(active.Location.Path, name.Text);
            // The reparse-point check on the source runs before the move, so a rejected item is
            // never changed.
            PathSafety.RejectReparsePoints(item.Path);
            // The case-insensitive comparison lets a case-only rename through, such as
            // "readme.txt" to "README.txt", where Exists would otherwise find the item itself.
            if (!string.Equals(path, item.Path, StringComparison.OrdinalIgnoreCase) && (File.Exists(path) || Directory.Exists(path))) throw new IOException("An item with that name already exists.");
            if (item.IsDirectory) Directory.Move(item.Path, path); else File.Move(item.Path, path);
            success = true; return Task.CompletedTask;
        });
        if (success) await Navigate(active.Location, false);
    }
    private async void DeleteClick(object sender, RoutedEventArgs e)
    {
        if (!CanDelete) return;
        var selected = Selection;
        // If any selected item is on a UNC path or on a drive that is not fixed, the whole action
        // is refused before the dialog.
        if (selected.Any(item => item.Path.StartsWith(@"\\", StringComparison.Ordinal) || new DriveInfo(Path.GetPathRoot(item.Path)!).DriveType != DriveType.Fixed))
        { ShowNotice("Recycle Bin actions are available on local fixed drives. Use Windows Explorer for this location.", false); return; }
        var dialog = new DialogWindow(this, "Move to Recycle Bin?", "Recycle");
        dialog.Note(selected.Length == 1 ? selected[0].Name : $"{selected.Length} selected items");
        if (dialog.ShowDialog() != true) return;
        bool success = false;
        await Run("Moving items to Recycle Bin…", async cancellation =>
        {
            await Task.Run(() =>
            {
                foreach (var item in selected)
                {
                    // Cancellation is checked only between items; a deletion already in progress
                    // runs to completion.
                    cancellation.ThrowIfCancellationRequested();
                    // AllDialogs shows the shell's own dialogs, and ThrowException turns a cancel
                    // in those dialogs into an exception, so success stays false.
                    if (item.IsDirectory) Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory( item.Path, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin, Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
                    else Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(item.Path, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin, Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
                }
            }, cancellation);
            success = true;
        });
        if (success && !closeAfterWork)
        {
            // The count is the size of the whole selection, captured before the work started.
            await Navigate(active.Location, false); ShowNotice($"Moved {selected.Length} items to Recycle Bin.", false);
        }
    }
    public bool ThumbnailsEnabled => preferences.Thumbnails;
    /// <summary>
    /// The index lives in a Prism folder under local application data; ConfigureScanPacing also
    /// uses this folder.
    /// </summary>
    private static string IndexPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prism", "sizes-v1.json");
    private async Task LoadIndex()
    {
        if (App.IsSmokeTest) return;
        // Only IO, access, JSON and argument failures become a notice; any other exception
        // propagates.
        try
        {
            await Task.Run(() =>
            {
                folderIndex.Load(IndexPath);
                // Journal recovery runs right after the load on the same worker, and it stops when
                // sizeLifetime is cancelled.
                folderIndex.RecoverJournalChanges(sizeLifetime.Token);
            });
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException or ArgumentException)
        { ShowNotice("The saved size index could not be loaded. Sizes will be recalculated.", false); }
    }
    private void SaveIndex(bool force = true)
    {
        // A forced save always writes. An unforced save writes only after 30 seconds since the
        // last one: at 10 seconds it returns without writing. The clock restarts after every
        // write.
        if (App.IsSmokeTest || !force && checkpointClock.Elapsed < TimeSpan.FromSeconds(30)) return;
        folderIndex.Save(IndexPath); checkpointClock.Restart();
    }
    private void SaveSession()
    {
        // In smoke tests, or while the startup session is being preserved, the stored session is
        // left untouched.
        if (App.IsSmokeTest || preserveStartupSession) return;
        // Tabs inside nested archives, whose archive path is a key of nestedParents, are not
        // saved, and at most 30 tabs are kept.
        preferences.SessionTabs = Tabs.Select(x => x.Location).Where(x => x.ArchivePath is null || !nestedParents.ContainsKey(x.ArchivePath)).Take(30).ToList();
        // Only pending scans of plain folders are resumable, capped at 32 paths.
        preferences.PendingScans = ScanJobs.Where(x => x.IsPending && x.ArchivePath is null).Select(x => x.Path).Take(32).ToList();
        SavePreferences();
    }
    private void ConfigureScanPacing()
    {
        scanMode = preferences.ScanMode;
        // Index checkpoints go through the throttled save, and any exception is swallowed so a
        // failed write cannot break the scan that triggered it.
        folderIndex.Checkpoint = () => { try { SaveIndex(false); } catch (Exception) { } };
        string stateFolder = Path.GetDirectoryName(IndexPath)!;
        // Any file in the state folder whose name begins with the catalog or size-index file name
        // is excluded, which also catches side files that share the prefix.
        folderIndex.ExcludePath = path => string.Equals(Path.GetDirectoryName(path), stateFolder, StringComparison.OrdinalIgnoreCase)
            && (Path.GetFileName(path).StartsWith("catalog-v2.db", StringComparison.OrdinalIgnoreCase) || Path.GetFileName(path).StartsWith("sizes-v1.json", StringComparison.OrdinalIgnoreCase));
        // Only Eco mode yields. After 12 ms of scanning it waits up to 8 ms on the token's handle,
        // throws if cancellation arrived during the wait, and then starts a new slice.
        folderIndex.YieldScan = scanMode != "Eco" ? null : token =>
        {
            if (scanSlice.ElapsedMilliseconds < 12) return;
            if (token.WaitHandle.WaitOne(8)) token.ThrowIfCancellationRequested();
            scanSlice.Restart();
        };
    }
    private void PerformancePreferenceChanged(object sender, RoutedEventArgs e)
    {
        // The settingUp flag stops these handlers from writing preferences while the controls are
        // being initialised.
        if (settingUp) return;
        preferences.RestoreSession = RestoreSessionChoice.IsChecked == true;
        preferences.ResumeScans = ResumeScansChoice.IsChecked == true;
        // The change notification lets bindings on ThumbnailsEnabled pick up the new value.
        preferences.Thumbnails = ThumbnailChoice.IsChecked == true; Changed(nameof(ThumbnailsEnabled));
        preferences.IndexDuringScans = IndexDuringScansChoice.IsChecked == true;
        // If no string item is selected, the mode falls back to "Balanced".
        preferences.ScanMode = ScanModeChoice.SelectedItem as string ?? "Balanced";
        // The pacing is rebuilt so a new scan mode applies to the next yield without a restart.
        ConfigureScanPacing(); SavePreferences();
    }
    private void ScanDiagnosticsClick(object sender, RoutedEventArgs e)
    {
        // The job comes from the clicked element's Tag, or else from the latest job whose path
        // equals the current size target.
        var job = (sender as FrameworkElement)?.Tag as FolderScanJob ?? ScanJobs.LastOrDefault(x => x.Path == SizeTarget());
        var dialog = new DialogWindow(this, "Skipped items", "Close");
        var diagnostics = job?.Diagnostics.ToArray() ?? [];
        dialog.Note(diagnostics.Length == 0
            ? "No item diagnostics are available for this result. Run the scan again to collect them."
            : "Up to 200 skipped items are retained per scan. A skipped folder can include an entire subtree.");
        foreach (var item in diagnostics)
        {
            dialog.Note($"{item.Path}{Environment.NewLine}{item.Reason}");
            dialog.BrowseButton("Retry this folder", () => {
                // For a skipped file the retry targets its parent folder; a root has no parent, so
                // the null check skips the queue but the dialog still closes.
                string folder = Directory.Exists(item.Path) ? item.Path : Path.GetDirectoryName(item.Path)!;
                if (folder is not null) QueueScan(folder, null, true); dialog.Close();
            });
        }
        if (job is not null) dialog.BrowseButton("Retry this location", () => { QueueScan(job.Path, null, false); dialog.Close(); });
        dialog.ShowDialog();
    }
    /// <summary>
    /// Items are added on a worker thread, and the UI refreshes at the first item and at every
    /// 512th: 1,300 items refresh at 1, 512 and 1,024. Invoke blocks the worker, so first is
    /// updated before the next item. Any failure, including cancellation, restores the previous
    /// view and rethrows.
    /// </summary>
    private async Task<IReadOnlyList<FileItem>> BrowseProgressively(string path, CancellationToken token)
    {
        var oldView = Items; var stream = new BrowseItems(); bool first = true;
        try
        {
            await Task.Run(() => Enumerate.Run(path, item =>
            {
                token.ThrowIfCancellationRequested(); stream.Add(item);
                if (first || stream.Count % 512 == 0) Dispatcher.Invoke(() =>
                {
                    // The first batch swaps the list to a live view over the growing collection
                    // and hides the busy indicator.
                    if (first) { Items = System.Windows.Data.CollectionViewSource.GetDefaultView(stream); BusyVisual.Visibility = Visibility.Collapsed; }
                    Changed(nameof(Items)); BrowseProgressText.Text = $"Loading… {stream.Count:N0} items found";
                    first = false;
                }, System.Windows.Threading.DispatcherPriority.Background);
            }, false, token), token);
            return stream;
        }
        catch { Items = oldView; Changed(nameof(Items)); throw; }
    }
    private void RenderRichPreview()
    {
        RichPreview.Document?.Blocks.Clear();
        // A rich preview needs loaded text and exactly one selected item; otherwise it is hidden.
        if (previewText.Length == 0 || Selection.Length != 1) { RichPreview.Visibility = Visibility.Collapsed; return; }
        string extension = Selection[0].Extension;
        switch (extension) {
            case ".md": case ".cs": case ".js": case ".ts": case ".py": case ".markdown":
            case ".json": case ".java": case ".yaml": case ".xml": case ".yml": case ".mcmeta": break;
            default: RichPreview.Visibility = Visibility.Collapsed; return;
        }
        // Formatting covers at most the first 16,000 characters of the preview text.
        string text = previewText[..Math.Min(previewText.Length, 16000)];
        var doc = new System.Windows.Documents.FlowDocument { PagePadding = new Thickness(8), FontSize = 12, FontFamily = new System.Windows.Media.FontFamily("Cascadia Code, Consolas") };
        // A resource reference, not a fixed brush, lets the text colour follow theme changes.
        doc.SetResourceReference(System.Windows.Documents.TextElement.ForegroundProperty, "TextBrush");
        if (extension is ".md" or ".markdown") {
            doc.FontFamily = new("Segoe UI"); bool code = false;
            // At most 300 lines are rendered. A line starting with ``` only toggles code mode and
            // is not displayed.
            foreach (var raw in text.Split('\n').Take(300)) {
                string line = raw.TrimEnd('\r'); int heading = line.TakeWhile(x => x == '#').Count(); if (line.StartsWith("```")) code = !code;
                else {
                    // One to six leading # characters make a heading with the hashes stripped;
                    // seven or more stay literal text. Lines starting "- " or "* " become bullets.
                    string rendered = heading is > 0 and <= 6 ? line[heading..].TrimStart() : line.StartsWith("- ") || line.StartsWith("* ") ? "• " + line[2..] : line;
                    var paragraph = new System.Windows.Documents.Paragraph { Margin = new Thickness(0, 0, 0, 8) };
                    // Code lines use the raw line, so heading and bullet rewriting do not apply
                    // inside fences.
                    if (code) { paragraph.FontFamily = new("Consolas"); paragraph.Inlines.Add(new System.Windows.Documents.Run(line)); }
                    else {
                        int cursor = 0;
                        // This finds bold, inline code and italic spans, with a 100 ms regex
                        // timeout. "a **b** `c`" yields "a ", a bold "b", " ", and a monospaced
                        // "c".
                        foreach (Match match in System.Text.RegularExpressions.Regex.Matches(rendered, @"\*\*[^*]+\*\*|`[^`]+`|\*[^*]+\*", System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromMilliseconds(100)))
                        {
                            if (match.Index > cursor) paragraph.Inlines.Add(new System.Windows.Documents.Run(rendered[cursor..match.Index]));
                            // Bold has two delimiter characters on each side, while code and
                            // italic have one; slicing by this width strips them.
                            int markup = match.Value.StartsWith("**") ? 2 : 1;
                            var run = new System.Windows.Documents.Run(match.Value[markup..^markup]);
                            if (markup == 2) run.FontWeight = FontWeights.Bold;
                            else if (match.Value.StartsWith('`')) run.FontFamily = new("Consolas");
                            else run.FontStyle = FontStyles.Italic;
                            paragraph.Inlines.Add(run); cursor = match.Index + match.Length;
                        }
                        if (cursor < rendered.Length) paragraph.Inlines.Add(new System.Windows.Documents.Run(rendered[cursor..]));
                    }
                    // Heading size is 24 minus twice the level: # gives 22 and ###### gives 12.
                    if (heading is > 0 and <= 6) { paragraph.FontSize = 24 - heading * 2; paragraph.FontWeight = FontWeights.SemiBold; }
                    doc.Blocks.Add(paragraph);
                }
            }
        } else {
            var paragraph = new System.Windows.Documents.Paragraph { Margin = new Thickness(0) };
            int cursor = 0, count = 0;
            // This matches double-quoted strings with escapes, a fixed keyword list and decimal
            // numbers. Strings get the accent brush and everything else matched gets the muted
            // brush.
            foreach (Match match in System.Text.RegularExpressions.Regex.Matches(text, @"""(?:[^""\\]|\\.)*""|\b(?:true|false|null|public|private|class|return|if|else|using|var|def|import)\b|\b[0-9]+(?:\.[0-9]+)?\b", System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromMilliseconds(100)))
            {
                // After 1,200 tokens highlighting stops, and the rest from cursor is appended as
                // plain text below.
                if (++count > 1200) break; if (match.Index > cursor) paragraph.Inlines.Add(new System.Windows.Documents.Run(text[cursor..match.Index]));
                var run = new System.Windows.Documents.Run(match.Value);
                run.SetResourceReference(System.Windows.Documents.TextElement.ForegroundProperty, match.Value.StartsWith('"') ? "AccentBrush" : "MutedBrush");
                paragraph.Inlines.Add(run); cursor = match.Index + match.Length;
            }
            if (cursor < text.Length) paragraph.Inlines.Add(new System.Windows.Documents.Run(text[cursor..]));
            doc.Blocks.Add(paragraph);
        }
        if (previewText.Length > text.Length) doc.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("Formatted preview truncated; full bounded text is below.")));
        // Showing the formatted preview hides the details panel.
        RichPreview.Document = doc; RichPreview.Visibility = Visibility.Visible; DetailsVisual.Visibility = Visibility.Collapsed;
    }
    private void ZoomPreviewClick(object sender, RoutedEventArgs e)
    {
        if (previewImage is null) return;
        CreateImagePreviewDialog().ShowDialog();
    }
    private DialogWindow CreateImagePreviewDialog()
    {
        // The dialog width is capped at 960 and kept 48 less than the main window.
        var dialog = new DialogWindow(this, "Image preview", "Close")
        {
            Width = Math.Min(960, ActualWidth - 48),
        };
        var scale = new System.Windows.Media.ScaleTransform(1, 1);
        // Because the scale is a LayoutTransform, the scaled size takes part in layout and the
        // scroll viewer scrolls the zoomed image.
        var image = new Image
        {
            Source = previewImage,
            Stretch = System.Windows.Media.Stretch.None,
            LayoutTransform = scale,
        };
        // Height follows the window, clamped from 180 to 480: an 800-high window gives 480 and a
        // 500-high one gives 260.
        var viewport = new ScrollViewer
        {
            Content = image,
            Height = Math.Clamp(ActualHeight - 240, 180, 480),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        viewport.Resources[SystemColors.ControlBrushKey] = FindResource("FieldBrush");
        var controls = new DockPanel { Margin = new Thickness(0, 0, 0, 12), LastChildFill = true };
        var percent = new TextBlock
        {
            Width = 62,
            TextAlignment = TextAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var fit = new Button { Content = "Fit", Margin = new Thickness(0, 0, 8, 0) };
        var actual = new Button { Content = "100%", Margin = new Thickness(0, 0, 8, 0) };
        // Right-docked children stack from the edge inward, so Fit sits rightmost, then 100%, then
        // the label; the slider, added last, fills the remaining space.
        foreach (var button in new FrameworkElement[] { fit, actual, percent })
        {
            DockPanel.SetDock(button, Dock.Right);
            controls.Children.Add(button);
        }
        var zoom = new Slider
        {
            Minimum = .05,
            Maximum = 4,
            Value = 1,
            SmallChange = .05,
            LargeChange = .25,
            Style = (Style)FindResource("ZoomSlider"),
        };
        System.Windows.Automation.AutomationProperties.SetName(zoom, "Image zoom");
        zoom.ValueChanged += (_, _) =>
        {
            scale.ScaleX = scale.ScaleY = zoom.Value;
            percent.Text = $"{zoom.Value:0%}";
        };
        // Setting the initial Value does not raise ValueChanged after the handler is attached, so
        // the label starts at 100% explicitly.
        percent.Text = "100%";
        fit.Click += (_, _) => SetZoom();
        actual.Click += (_, _) => SetZoom(1);
        // NaN means fit, using the smaller of the width and height ratios. A 2000×1000 image in an
        // 800×400 viewport gives 0.4, or 40%. Math.Max avoids division by zero, and the result is
        // clamped to the slider's 0.05–4 range.
        void SetZoom(double value = double.NaN)
        {
            if (double.IsNaN(value))
                value = Math.Min(viewport.ViewportWidth / Math.Max(1, previewImage!.PixelWidth),
                    viewport.ViewportHeight / Math.Max(1, previewImage.PixelHeight));
            zoom.Value = Math.Clamp(value, zoom.Minimum, zoom.Maximum);
        }
        controls.Children.Add(zoom);
        dialog.Fields.Children.Add(controls);
        dialog.Fields.Children.Add(viewport);
        // The viewport size is known only after layout, so the initial fit waits for Loaded.
        dialog.Loaded += (_, _) => SetZoom();
        return dialog;
    }
}
