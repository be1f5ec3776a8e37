/*
 * Measures folder sizes for the main window and provides smoke-test helpers that drive the UI:
 * waiting for idle, answering dialogs, taking screenshots and recording checks. Folder sizing
 * reports through a Progress callback that ignores reports from superseded, cancelled or finished
 * scans. The measuring step lowers the thread's priority and restores it afterwards. Dialog
 * helpers queue a Background dispatcher callback before launching the operation, so the callback
 * runs once the dialog's modal loop is pumping messages. Rename helpers build a preview plan and
 * wrap applying it as a cancellable job.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Prism.Core;

namespace Prism.App;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    Progress<FolderSizeResult> CreateFolderSizeProgress(FolderScanJob job,CancellationTokenSource cancellation)=>new(value=>
    {
        // Progress posts callbacks asynchronously, so late reports from a replaced, cancelled or
        // finished scan, or from a closed panel, are dropped here.
        if(sizesClosed||currentScan!=job||cancellation.IsCancellationRequested||!job.IsScanning)return;
        job.Progress=value;job.Update("Scanning",value.Summary);
        UpdateSizeDetails();Changed(nameof(FolderSizeText));Changed(nameof(FolderSizeCaption));Changed(nameof(HasFolderSize));
    });

    (FolderSizeSnapshot? Folder,Dictionary<string,FolderSizeSnapshot>? Archive) MeasureFolderSizes(FolderScanJob job,ArchiveListing? archive,IProgress<FolderSizeResult> progress,CancellationToken cancellation)
    {
        // Saved so the outer finally restores the thread's priority even when measuring throws.
        var priority=Thread.CurrentThread.Priority;
        try
        {
            Thread.CurrentThread.Priority=scanMode=="Fast"?ThreadPriority.Normal:ThreadPriority.BelowNormal;
            if(archive is null)
            {
                if(!Directory.Exists(job.Path))throw new DirectoryNotFoundException($"Location is unavailable: {job.Path}");
                // Keeps at most 200 skipped-item entries; the handler is detached in the finally
                // below.
                folderIndex.SkippedItem=(itemPath,skippedReason)=>{if(job.Diagnostics.Count<200)job.Diagnostics.Enqueue((itemPath,skippedReason));};
                ObserveCatalog(job.Force||preferences.IndexDuringScans);
                // Fast mode uses 4 parallel readers only when the volume reports parallel-read
                // support, otherwise 1.
                var parallel=scanMode=="Fast"&&NtfsJournal.SupportsParallelReads(job.Path)?4:1;
                try{return(folderIndex.Measure(job.Path,progress,cancellation,job.Force,parallel),null);}
                finally{folderIndex.SkippedItem=null;TryCatalog(()=>catalog?.Flush());SaveIndex(true);}
            }
            // Archives are sized from their listing; this path reports no progress.
            return(null,ArchiveFolderSizes.Calculate(archive,cancellation));
        }
        finally{Thread.CurrentThread.Priority=priority;}
    }

    async Task SaveScreenshotAsync(FrameworkElement visual,string output,string name)
    {
        // Yielding at ApplicationIdle, then briefly delaying, lets pending layout and rendering
        // finish before the capture.
        await Dispatcher.InvokeAsync(()=>{},DispatcherPriority.ApplicationIdle);
        await Task.Delay(100);
        visual.UpdateLayout();
        // Sizes are truncated at 96 DPI, so an element 300.6 wide gives a 300-pixel-wide image.
        var bitmap=new RenderTargetBitmap((int)visual.ActualWidth,(int)visual.ActualHeight,96d,96d,PixelFormats.Pbgra32);
        bitmap.Render(visual);
        var encoder=new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream=File.Create(Path.Combine(output,name));
        encoder.Save(stream);
    }

    async Task SettleLayoutAsync()
    {
        await Dispatcher.InvokeAsync(()=>{},DispatcherPriority.ApplicationIdle);
        await Task.Delay(30);
        UpdateLayout();
    }

    async Task WaitForUiIdleAsync()
    {
        // Polls every 20 ms up to 500 times (about 10 seconds) before giving up.
        for(var i=0;(isBusy||HasFileWork)&&i<500;i++)await Task.Delay(20);
        if(isBusy||HasFileWork)throw new TimeoutException("UI operation did not finish.");
        await Dispatcher.InvokeAsync(()=>{},DispatcherPriority.ApplicationIdle);
    }

    async Task RunDialogOperationAsync(Action launch,Action<DialogWindow> configure)
    {
        Exception? failure=null;var found=false;
        // Queued before launch so it runs inside the dialog's nested loop; SingleOrDefault throws
        // if two DialogWindows are open.
        Dispatcher.BeginInvoke(new Action(()=>
        {
            var dialog=Application.Current.Windows.OfType<DialogWindow>().SingleOrDefault();
            if(dialog is null){failure=new InvalidOperationException("Expected an operation dialog.");return;}
            found=true;
            // Setting DialogResult closes the modal dialog; on a configure error it closes with
            // false and the error is rethrown after the UI settles.
            try{configure(dialog);dialog.DialogResult=true;}
            catch(Exception ex){failure=ex;dialog.DialogResult=false;}
        }),DispatcherPriority.Background);
        launch();
        await WaitForUiIdleAsync();
        if(failure is not null)throw failure;
        if(!found)throw new InvalidOperationException("Operation did not open its dialog.");
    }

    static void FillCompressDialog(DialogWindow dialog,string output)
    {
        // Expects the archive name in the first text box and the destination folder in the second.
        var boxes=dialog.Fields.Children.OfType<TextBox>().ToArray();
        boxes[0].Text="Dialog-created.zip";
        boxes[1].Text=output;
    }

    static void FillFirstDialogField(DialogWindow dialog,string output)=>dialog.Fields.Children.OfType<TextBox>().First().Text=output;

    /// <summary>
    /// Extracts into the given folder, renaming entries whose names conflict, with fixed limits.
    /// </summary>
    ExtractionResult ExtractCheckArchive(string zip,string extracted)=>archives.Extract(zip,new ExtractionOptions(extracted,ConflictPolicy.Rename,21474836480L,200000),null,null,null,default,"");

    static void Check(List<string> checks,bool value,string name)
    {
        // The first failing check throws with its name as the message; passed names accumulate in
        // order.
        if(!value)throw new InvalidOperationException(name);
        checks.Add(name);
    }

    static RenameChange[]? UpdateRenamePreview(string[] sources,TextBox find,TextBox replace,TextBox prefix,TextBox suffix,CheckBox numbering,TextBlock preview)
    {
        try
        {
            // Numbering starts at 1; any planning error is shown in the preview and yields null.
            var plan=BatchRename.Plan(sources,find.Text,replace.Text,prefix.Text,suffix.Text,numbering.IsChecked.GetValueOrDefault(),1);
            // Lists at most 100 lines, so 250 changes show 100 lines plus "… 150 more".
            preview.Text=string.Join(Environment.NewLine,plan.Take(100).Select(x=>x.Preview))+(plan.Length>100?$"\n… {plan.Length-100} more":"");
            return plan;
        }
        catch(Exception ex){preview.Text=ex.Message;return null;}
    }

    /// <summary>
    /// The progress argument is ignored; the token both cancels the queued task and is passed to
    /// Apply.
    /// </summary>
    static Func<CancellationToken,IProgress<WorkProgress>,Task> RenameJob(RenameChange[] changes)=>(token,_)=>Task.Run(()=>BatchRename.Apply(changes,token),token);
}
