/*
 * Opens archives nested inside other archives, queues ZIP edits, drives the details pane's preview
 * of text, images, PDF pages and media, and starts folder-size scans. Nested archives and archive
 * media are first extracted to a staging folder, and each staged nested archive remembers the
 * location it came from. LoadPreview cancels any earlier load, can wait briefly, runs one load at
 * a time through previewGate, and publishes its result only if it was not cancelled.
 * ResetDetailsWork clears all of this state, and the read-only properties expose it to bindings
 * that RefreshBindings updates.
 */
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Prism.Core;

namespace Prism.App;

public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged {
    /// <summary>
    /// Maps a staged nested-archive file path to the location of the archive it was extracted from.
    /// An entry is added only after staging has returned exactly one path.
    /// </summary>
    private readonly Dictionary<string, Location> nestedParents = [];
    private string? verificationRoot;
    /// <summary>
    /// Stages one entry of the open archive to a cache folder and then opens that copy like any
    /// other path. It stops early when no archive is loaded or the password prompt is declined.
    /// </summary>
    private async Task OpenNestedArchive(FileItem item) {
        if (active.Archive is null || !RequestArchivePassword()) return;
        // 512*1024*1024 is 536,870,912 bytes, the same cap passed to Stage as 512L<<20. The check
        // lets the app refuse with a notice before any work is queued.
        if (item.Size > 512*1024*1024) {
            ShowNotice("Nested archive browsing is limited to 512 MB. Copy larger archives to a folder first.", false);
            return;
        }
        // Location and password are captured before Run, so the background work uses the values
        // from when the command started.
        var parent = active.Location;
        var password = active.Password;
        string? staged = null;
        await Run("Opening nested archive…", async token => {
            var progress = ProgressReporter();
            // When verificationRoot is set, the cache goes under its nested-cache folder instead
            // of LocalApplicationData\Prism\Nested.
            var transfer = new ArchiveTransfer(verificationRoot is null ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Prism","Nested") : Path.Combine(verificationRoot,"nested-cache"));
            // The archive paths of every open tab are handed to Prune as protected paths, with the
            // current UTC time.
            var protectedPaths = Tabs.Select(x=>x.Location.ArchivePath).Where(x=>x is not null).Cast<string>().ToArray();
            var stagedPaths = await Task.Run(() => {
                transfer.Prune(protectedPaths,DateTime.UtcNow);
                return transfer.Stage(archives,parent.ArchivePath!,parent.Prefix,[item.Path],password,512L<<20,progress,token);
            },token);
            // Single throws unless exactly one path came back. In that case staged stays null and
            // nothing is opened afterwards.
            staged = stagedPaths.Single();
            nestedParents[staged]=parent;
        });
        if (staged is not null) await OpenPath(staged);
    }
    private async void EditArchiveClick(object sender,RoutedEventArgs e) {
        var selected=SelectedArchive();
        if(selected is null || !ZipEditor.Supports(selected.Value.Path)){ShowNotice("Editing is available for ZIP, JAR and other ZIP-based archives.",false);return;}
        // Outside an archive the selection is the archive itself, so there is no prefix and
        // nothing to remove.
        string prefix=InArchive?active.Location.Prefix:"";
        string[] removable=InArchive?Selection.Select(x=>x.Path).ToArray():[];
        var dialog=new DialogWindow(this,"Edit archive","Queue edit");
        dialog.Note("The archive will be rewritten and its original kept beside it as a .prism-backup file. Matching added names replace existing entries. Signed archives may need signing again after editing.");
        // The removal choice is offered only when items are selected inside the archive. Index 1
        // means removal.
        var action=dialog.Choice("Action",removable.Length>0?["Add or replace files",$"Remove {removable.Length} selected items"]:["Add or replace files"],0);
        string[] additions=[]; var added=dialog.Note("No files chosen");
        dialog.BrowseButton("Choose files…",()=>{
            var d=new OpenFileDialog{Multiselect=true,Title="Add files to archive"};
            // Each browse replaces the earlier choice, so files and folders can't be mixed and the
            // last pick wins.
            if(d.ShowDialog(dialog)==true){additions=d.FileNames;added.Text=$"{additions.Length} files chosen";}
        });
        dialog.BrowseButton("Choose folders…",()=>{
            var d=new OpenFolderDialog{Multiselect=true};
            if(d.ShowDialog(dialog)==true){additions=d.FolderNames;added.Text=$"{additions.Length} folders chosen";}
        });
        if(dialog.ShowDialog()!=true)return;
        var removals=action.SelectedIndex==1?removable:[];
        // Removal and addition are exclusive, and a removal discards any chosen files.
        if(removals.Length>0)additions=[];
        if(removals.Length==0&&additions.Length==0)return;
        // Converts the preference from GB to bytes using long arithmetic, e.g. 4 GB gives
        // 4,294,967,296.
        long limit=preferences.ExtractionLimitGb*1024L*1024L*1024L;
        string? backup=null;
        if(await QueueFileWork("Edit "+Path.GetFileName(selected.Value.Path),(token,progress)=>Task.Run(()=>{
            backup=ZipEditor.Edit(selected.Value.Path,additions,removals,prefix,limit,progress,token);
        },token))){
            // Tabs showing the edited archive drop their loaded Archive so they read the rewritten
            // file next time.
            foreach(var tab in Tabs.Where(x=>x.Location.ArchivePath==selected.Value.Path))tab.Archive=null;
            // Reloading is skipped while busy, so it doesn't navigate under other work, or once
            // folder-size tracking has ended because the window is closing.
            if(!isBusy&&!sizesClosed&&active.Location.ArchivePath==selected.Value.Path)await Navigate(active.Location,false,true);
            ShowNotice($"Archive updated. Original saved as {Path.GetFileName(backup)}",false);
        }
    }
    public BitmapSource? PreviewImage => previewImage;
    public bool HasImagePreview => previewImage is not null;
    /// <summary>
    /// Plain text is shown when a preview exists but the rich view is not visible.
    /// </summary>
    public bool HasPlainPreview => HasPreview && RichPreview?.Visibility != Visibility.Visible;
    public string PreviewCaption => previewLoading ? "Loading preview…" : previewCaption;
    public bool HasPreviewCaption => previewLoading || previewCaption.Length > 0;
    public bool CanPlayMedia => mediaReady;
    public bool HasPdfPages => pdfPages > 0;
    public bool CanPreviousPage => !previewLoading && pdfPage > 0;
    /// <summary>
    /// Pages are zero-based, e.g. with pdfPages 3 and pdfPage 2, 3 &lt; 3 is false and Next is
    /// disabled.
    /// </summary>
    public bool CanNextPage => !previewLoading && pdfPage + 1 < pdfPages;
    public string FolderSizeText => folderSizeText;
    public string FolderSizeCaption => folderSizeCaption;
    public bool HasFolderSize => folderSizeText.Length > 0;
    /// <summary>
    /// A pending scan for the target can be dequeued if it is Queued and stopped otherwise. With no
    /// pending scan, an enclosing parent scan is viewed, or else a new scan is offered.
    /// </summary>
    public string MeasureButtonText => PendingSizeTarget() switch {
        null when ParentScanForTarget() is null => "Calculate folder size",
        null => "View scan progress",
        { State: "Queued" } => "Remove from scan queue",
        _ => "Stop this scan" };
    /// <summary>
    /// True for exactly one selected folder, or for no selection inside an archive or in any folder
    /// other than Home and This PC.
    /// </summary>
    public bool CanMeasureSize => Selection is [{ IsDirectory: true }] || Selection.Length == 0 && (InArchive || active.Location.Path is not ("Home" or "This PC"));
    /// <summary>
    /// The button shows while a scan is pending, when there is no complete result (none, or a
    /// partial one), or when the result is stale and not live.
    /// </summary>
    public bool ShowMeasureSize => CanMeasureSize && (PendingSizeTarget() is not null || CurrentFolderSize() is not { Result.IsPartial:false } || CurrentFolderSize() is { IsStale:true, IsLive:false });
    /// <summary>
    /// Cancels any in-flight preview, clears preview and size state, and restores the default
    /// layout. Controls are null-checked before use.
    /// </summary>
    private void ResetDetailsWork() {
        previewCancellation?.Cancel();
        previewText = ""; previewImage = null; previewCaption=""; previewLoading=false; pdfPage=0; pdfPages=0;
        mediaReady=false;
        if (RichPreview is not null) {
            RichPreview.Document?.Blocks.Clear();
            RichPreview.Visibility = Visibility.Collapsed;
        }
        if (DetailsVisual is not null) {
            DetailsVisual.Height = 130;
            DetailsVisual.Visibility = Visibility.Visible;
        }
        MediaPreview?.Close();
        if (MediaPreview is not null) {
            MediaPreview.Source = null;
            MediaPreview.Visibility = Visibility.Collapsed;
        }
        // mediaFolder is cleared first, so a later reset can't delete the same folder again. The
        // deletion runs off the UI thread.
        if (mediaFolder is string staged) { mediaFolder = null; Task.Run(() => DeleteMediaFolder(staged)); }
        folderSizeText = "";
        folderSizeCaption = "";
        UpdateSizeDetails();
    }
    /// <summary>
    /// Uses the first selected item, or else the archive prefix inside an archive, or else the
    /// current folder path.
    /// </summary>
    private string SizeTarget() => Selection.FirstOrDefault()?.Path ?? (InArchive ? active.Location.Prefix : active.Location.Path);
    private void QueuePreview() {
        // An automatic preview runs only after setup, with auto-preview on, the details column
        // visible and exactly one file selected.
        if (settingUp || !preferences.AutoPreview || DetailsColumn.Width.Value == 0 || Selection is not [{ IsDirectory:false }]) return;
        previewTask = LoadPreview(true);
    }
    private async Task PreviewSelected() {
        // An explicit preview asks for the password of an encrypted archive, as other archive work does.
        if (!CanPreview || !RequestArchivePassword()) return;
        // Opening the column matters because QueuePreview skips work while its width is zero.
        DetailsColumn.Width = new GridLength(320);
        previewTask = LoadPreview(false);
        await previewTask;
    }
    private async Task LoadPreview(bool debounce) {
        previewCancellation?.Cancel();
        using var cancellation = new CancellationTokenSource();
        previewCancellation = cancellation;
        // With nothing to preview, the token is dropped from previewCancellation before the using
        // block disposes it.
        if (Selection is not [{ IsDirectory:false } item]) { previewCancellation = null; return; }
        string archive = active.Location.ArchivePath!, password = active.Password;
        // The page is captured before any await, so a page click during loading does not change
        // this request.
        int page = pdfPage;
        bool entered = false;
        try {
            // The 180 ms wait lets quick selection changes cancel earlier loads before any work
            // starts.
            if (debounce) await Task.Delay(180, cancellation.Token);
            // entered records whether the gate was taken, so finally releases it only in that
            // case.
            await previewGate.WaitAsync(cancellation.Token);
            entered = true;
            previewLoading = true; RefreshBindings();
            var result = await Task.Run(() => previewCache.Load(item, archive, password, page, cancellation.Token, !debounce && page == 0, 768), cancellation.Token);
            // The result can arrive after a cancel, so the token is checked again before any state
            // is overwritten.
            cancellation.Token.ThrowIfCancellationRequested();
            previewText = result.Text;
            previewImage = result.Image;
            previewCaption = result.Caption;
            pdfPages = result.Pages;
            mediaReady = result.Media;
            RenderRichPreview();
            if (previewImage is not null) {
                DetailsGlyph.Visibility = Visibility.Collapsed;
                DetailsLogo.Visibility = Visibility.Collapsed;
                DetailsVisual.Height = pdfPages>0?290:185;
            }
        } catch (OperationCanceledException) { } catch (Exception error) {
            // Failures of a load that was cancelled are not shown.
            if (!cancellation.IsCancellationRequested) { previewText = "Preview unavailable: " + FriendlyError(error); previewImage = null; previewCaption=""; pdfPages=0; mediaReady=false; DetailsVisual.Height=130; DetailsGlyph.Visibility = Visibility.Visible; }
        } finally {
            if (entered) previewGate.Release();
            // Only the newest load clears the loading flag. A newer one will already have replaced
            // previewCancellation.
            if (previewCancellation == cancellation) { previewCancellation = null; previewLoading=false; RefreshBindings(); }
        }
    }
    private async void PreviousPageClick(object sender, RoutedEventArgs e) {
        if (!CanPreviousPage) return;
        pdfPage--;
        // Reloads through PreviewSelected, which also asks for an archive password when needed.
        await PreviewSelected();
    }
    private async void NextPageClick(object sender, RoutedEventArgs e) {
        if (!CanNextPage) return;
        pdfPage++;
        await PreviewSelected();
    }
    private async void PlayMediaClick(object sender,RoutedEventArgs e) {
        if (!CanPlayMedia || Selection is not [{ IsDirectory:false } item]) return;
        // A loaded source is resumed rather than extracted again.
        if (MediaPreview.Source is not null) { MediaPreview.Play(); return; }
        string path=item.Path;
        if (InArchive) {
            // 64*1024*1024 is 67,108,864 bytes, the same cap passed to Extract.
            if (item.Size > 64*1024*1024) { previewCaption="Copy this file out to play it; archive media preview is limited to 64 MB."; RefreshBindings(); return; }
            string folder=Path.Combine(Path.GetTempPath(), "Prism-media-"+Guid.NewGuid().ToString("N")), archive=active.Location.ArchivePath!, prefix=active.Location.Prefix, password=active.Password;
            bool success=false;
            await Run("Preparing media preview…",async cancellation=> {
                var progress=ProgressReporter();
                await Task.Run(()=>archives.Extract(archive,new(folder,ConflictPolicy.Overwrite,64*1024*1024,200000),[item.Path],password,progress,cancellation,prefix),cancellation);
                path=Path.Combine(folder,item.Name); success=true;
            });
            // The copy is thrown away if extraction failed or the selection moved to another item
            // while it ran.
            if (!success || Selection is not [{ IsDirectory:false } selected] || !ReferenceEquals(selected, item)) { DeleteMediaFolder(folder); return; }
            // Recording the folder lets ResetDetailsWork delete it later.
            mediaFolder=folder;
        }
        MediaPreview.Source=new Uri(path); MediaPreview.Visibility=Visibility.Visible; MediaPreview.Play();
    }
    private void PauseMediaClick(object sender,RoutedEventArgs e) => MediaPreview.Pause();
    private void StopMediaClick(object sender,RoutedEventArgs e) => MediaPreview.Stop();
    /// <summary>
    /// Formats the duration, e.g. 75 seconds becomes 00:01:15.
    /// </summary>
    private void MediaOpened(object sender,RoutedEventArgs e) { if (MediaPreview.NaturalDuration.HasTimeSpan) { previewCaption=MediaPreview.NaturalDuration.TimeSpan.ToString(@"hh\:mm\:ss"); RefreshBindings(); } }
    private void MediaFailed(object sender,System.Windows.ExceptionRoutedEventArgs e) { previewCaption="Windows could not play this media format: "+e.ErrorException.Message; RefreshBindings(); }
    private static void DeleteMediaFolder(string folder) {
        // Deletes only a direct child of the temp folder named Prism-media-, rejecting reparse
        // points. It removes top-level files and then the folder, and any IO or access error
        // leaves it in place.
        try { string full=Path.GetFullPath(folder),temp=Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar); if (Path.GetDirectoryName(full)!=temp || !Path.GetFileName(full).StartsWith("Prism-media-",StringComparison.Ordinal) || !Directory.Exists(full)) return; PathSafety.RejectReparsePoints(full); foreach (string path in Directory.EnumerateFiles(full)) { PathSafety.RejectReparsePoints(path); File.Delete(path); } Directory.Delete(full); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
    private void MeasureSizeClick(object sender, RoutedEventArgs e) {
        // Clicks are handled in order: stop a pending scan, then show an enclosing scan, then
        // start a new one.
        if (PendingSizeTarget() is { } pending) { StopScan(pending); return; }
        if (ParentScanForTarget() is not null) { OpenScanPanel(); return; }
        if (!CanMeasureSize) return;
        folderSizeTask = QueueScan(SizeTarget(), InArchive ? active.Archive : null, false);
    }
}
