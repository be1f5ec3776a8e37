using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;
using OrientationType = System.Windows.Controls.Orientation;
using Prism.Core;

namespace Prism.App;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    private async Task RunEnhancedUiChecks(
        string output,
        Action<bool, string> check,
        Func<string, Task> capture)
    {
        Width = 1360;Height = 900;DetailsColumn.Width = new GridLength(320);
        var fixture = Path.Combine(output,"preview-files");Directory.CreateDirectory(fixture);
        Directory.CreateDirectory(Path.Combine(fixture,"Documents"));
        Directory.CreateDirectory(Path.Combine(fixture,"Photos"));
        var png = Path.Combine(fixture,"Landscape.png");
        var drawing = new DrawingVisual();
        using (var drawingContext = drawing.RenderOpen())
        {
            drawingContext.DrawRectangle(
                new SolidColorBrush(Color.FromRgb(20, 39, 58)),
                null,
                new Rect(0, 0, 960, 540));
            drawingContext.DrawEllipse(
                new SolidColorBrush(Color.FromRgb(244, 199, 122)),
                null,
                new System.Windows.Point(740, 155),
                65,
                65);
            var mountainBack = Geometry.Parse("M0,540 L0,340 L240,125 L440,340 L600,180 L960,500 L960,540 Z");
            drawingContext.DrawGeometry(
                new SolidColorBrush(Color.FromRgb(112, 234, 200)),
                null,
                mountainBack);
            var mountainFront = Geometry.Parse("M0,540 L280,325 L510,440 L740,295 L960,440 L960,540 Z");
            drawingContext.DrawGeometry(
                new SolidColorBrush(Color.FromRgb(112, 93, 180)),
                null,
                mountainFront);
        }
        var bitmap = new RenderTargetBitmap(960,540,96,96,PixelFormats.Pbgra32);
        bitmap.Render(drawing);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using (var file = File.Create(png)) encoder.Save(file);
        var text=Path.Combine(fixture,"README.md");File.WriteAllText(text,"# Preview collection\n\nImages, PDFs, documents, code and media.\n");
        File.WriteAllText(Path.Combine(fixture,"settings.json"),"{\n  \"theme\": \"system\",\n  \"view\": \"icons\"\n}\n");
        var pdf=Path.Combine(fixture,"Guide.pdf");File.WriteAllBytes(pdf,PdfFixture());
        var docx=Path.Combine(fixture,"Project.docx");using(var z=new System.IO.Compression.ZipArchive(File.Create(docx),System.IO.Compression.ZipArchiveMode.Create))using(var w=new StreamWriter(z.CreateEntry("word/document.xml").Open()))w.Write("<document><p><t>Prism document preview</t></p><p><t>Text without launching Office.</t></p></document>");
        var audio=Path.Combine(fixture,"Audio.wav");using(var wav=new BinaryWriter(File.Create(audio))){wav.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));wav.Write(36+8000*2);wav.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));wav.Write(16);wav.Write((short)1);wav.Write((short)1);wav.Write(8000);wav.Write(16000);wav.Write((short)2);wav.Write((short)16);wav.Write(System.Text.Encoding.ASCII.GetBytes("data"));wav.Write(16000);wav.Write(new byte[16000]);}
        var bundle=Path.Combine(fixture,"Preview pack.jar");if(!File.Exists(bundle))archives.Create(bundle,[png,pdf,docx,text,Path.Combine(fixture,"Documents")],CreateFormat.Jar);
        await OpenPath(fixture);
        FileList.SelectedItem=allItems.First(x=>x.Name==Path.GetFileName(png));await previewTask;
        check(HasImagePreview && PreviewImage!.PixelWidth <= 768,
            "Automatic image preview has bounded decoded dimensions");
        await capture("07-image-preview-dark.png");

        var imageDialog = CreateImagePreviewDialog();
        try
        {
            imageDialog.Show();
            await Task.Delay(100);
            imageDialog.UpdateLayout();
            imageDialog.Fields.Children.OfType<DockPanel>().Single().Children
                .OfType<Slider>().Single().Value = 4;
            imageDialog.UpdateLayout();
            await Task.Delay(80);
            var imageScrollViewer = imageDialog.Fields.Children.OfType<ScrollViewer>().Single();
            imageScrollViewer.ScrollToHorizontalOffset(120);
            imageScrollViewer.UpdateLayout();
            check(imageScrollViewer.HorizontalOffset > 0, "Zoomed image scrolls horizontally");

            var imageHorizontalScrollBar = (System.Windows.Controls.Primitives.ScrollBar)
                imageScrollViewer.Template.FindName("PART_HorizontalScrollBar", imageScrollViewer);
            var imageTrack = (System.Windows.Controls.Primitives.Track)
                imageHorizontalScrollBar.Template.FindName("PART_Track", imageHorizontalScrollBar);
            check(
                imageHorizontalScrollBar.ActualWidth > 100
                && imageHorizontalScrollBar.ActualHeight <= 20
                && imageTrack.Orientation == OrientationType.Horizontal,
                "Horizontal scrollbar has a full-width horizontal track");

            var dialogBitmap = new RenderTargetBitmap(
                (int)Math.Ceiling(imageDialog.ActualWidth),
                (int)Math.Ceiling(imageDialog.ActualHeight),
                96,
                96,
                PixelFormats.Pbgra32);
            dialogBitmap.Render(imageDialog);
            using var dialogFile = File.Create(Path.Combine(output, "image-zoom-dialog.png"));
            var dialogEncoder = new PngBitmapEncoder();
            dialogEncoder.Frames.Add(BitmapFrame.Create(dialogBitmap));
            dialogEncoder.Save(dialogFile);
        }
        finally
        {
            imageDialog.Close();
        }

        FileList.SelectedItem=allItems.First(x=>x.Name=="Guide.pdf");await PreviewSelected();
        check(HasImagePreview && pdfPages==2 && CanNextPage,"PDF first page renders in details pane");
        pdfPage=1;await PreviewSelected();
        check(PreviewCaption.Contains("2 of 2") && !CanNextPage && CanPreviousPage,"PDF page navigation");
        await capture("08-pdf-preview-dark.png");

        FileList.SelectedItem=allItems.First(x=>x.Name=="Project.docx");await PreviewSelected();
        check(PreviewText.Contains("Prism document preview"),"Office document preview in details pane");
        FileList.SelectedItem=allItems.First(x=>x.Path==png);var obsoletePreview=PreviewSelected();
        FileList.SelectedItem=allItems.First(x=>x.Path==text);
        await Task.WhenAll(obsoletePreview,previewTask);
        check(PreviewText.Contains("Preview collection")&&!HasImagePreview,"Rapid selection cancels obsolete preview");

        FileList.SelectedItem=allItems.First(x=>x.Name=="Audio.wav");await PreviewSelected();
        check(CanPlayMedia && MediaPreview.Source is null,"Media preview waits for Play");
        MediaPreview.IsMuted=true;PlayMediaClick(this,new RoutedEventArgs());
        for(var attempt=0;attempt<200 && !MediaPreview.NaturalDuration.HasTimeSpan;attempt++)await Task.Delay(20);
        check(MediaPreview.NaturalDuration.HasTimeSpan,"Windows decodes a muted WAV preview");
        FileList.SelectedItem=allItems.First(x=>x.Name=="README.md");
        check(MediaPreview.Source is null,"Changing selection releases media playback");

        await OpenPath(bundle);
        FileList.SelectedItem=allItems.First(x=>x.Name=="Landscape.png");await PreviewSelected();
        check(HasImagePreview,"Image preview inside JAR");
        FileList.SelectedItem=allItems.First(x=>x.Name=="Guide.pdf");await PreviewSelected();
        check(pdfPages==2&&HasImagePreview,"PDF preview inside JAR");

        FileList.SelectedItems.Clear();
        FileList.SelectedItems.Add(allItems.First(x=>x.Name=="Landscape.png"));
        FileList.SelectedItems.Add(allItems.First(x=>x.Name=="Documents"));
        await CopySelectionToClipboard();
        var copied=clipboard.Get();
        check(copied.Length==2 && copied.Any(Directory.Exists) && copied.Any(File.Exists),"Archive Ctrl+C produces selected file and folder paths");
        check(!copied.Any(p=>Directory.Exists(p) && Directory.GetFiles(p,"Guide.pdf",SearchOption.AllDirectories).Length>0),"Archive copy excludes unselected files");
        var paste=Path.Combine(output,"clipboard-paste");Directory.CreateDirectory(paste);
        await OpenPath(paste);PasteClick(this,new RoutedEventArgs());
        for(var attempt=0;(isBusy||HasFileWork) && attempt<500;attempt++)await Task.Delay(20);
        check(File.Exists(Path.Combine(paste,"Landscape.png"))
            && Directory.Exists(Path.Combine(paste,"Documents"))
            && !File.Exists(Path.Combine(paste,"Guide.pdf")),
            "Archive clipboard pastes into another explorer tab/location");

        await OpenPath(fixture);
        FileList.SelectedItems.Clear();
        MeasureSizeClick(this,new RoutedEventArgs());
        await folderSizeTask;
        check(HasFolderSize && !measuring && FolderSizeText.Contains("files"),"On-demand current folder size");
        var measuredSize=FolderSizeText;
        FileList.SelectedItem=allItems.First(x=>x.Name=="README.md");
        FileList.SelectedItems.Clear();
        check(FolderSizeText==measuredSize && FolderSizeCaption.Contains("Watching for changes") && !ShowMeasureSize,
            "Calculated size survives selection and hides calculate button");
        await capture("09-folder-size-dark.png");
        await OpenPath(bundle);
        FileList.SelectedItems.Clear();
        MeasureSizeClick(this,new RoutedEventArgs());
        await folderSizeTask;
        check(FolderSizeCaption=="Unpacked size from archive metadata","Archive folder size needs no extraction");
        await OpenPath(fixture);
        FileList.SelectedItem=allItems.First(x=>x.Name=="Landscape.png");

        string[] styles={"List","Tiles","Icons","Details"};
        foreach(var style in styles)
        {
            ViewChoice.SelectedItem=style;
            await SettleLayoutAsync();
            check(FileList.SelectedItem is FileItem selected && selected.Path==png,$"{style} view preserves selection");
            if(style!="Details")await capture($"10-view-{style.ToLowerInvariant()}.png");
        }
        ViewChoice.Focus();
        var viewKey=new System.Windows.Input.KeyEventArgs(
            System.Windows.Input.Keyboard.PrimaryDevice,
            PresentationSource.FromVisual(this)!,
            Environment.TickCount,
            System.Windows.Input.Key.Space)
        {
            RoutedEvent=System.Windows.Input.Keyboard.PreviewKeyDownEvent,
            Source=ViewChoice
        };
        await HandleWindowKey(viewKey,System.Windows.Input.ModifierKeys.None);
        check(System.Windows.Input.Keyboard.FocusedElement==ViewChoice && !viewKey.Handled,
            "View selector retains native keyboard interaction");
        FileList.Focus();
        ViewChoice.SelectedItem="Icons";ThemeChoice.SelectedIndex=1;
        await capture("11-icons-light.png");

        preferences.AutoPreview=false;ResetDetailsWork();FileList.SelectedItems.Clear();
        allItems=Enumerable.Range(0,10000).Select(index=>new FileItem($"file-{index:D5}.txt",$"fixture-{index}",false,index,null,false,false)).ToArray();
        Items=CollectionViewSource.GetDefaultView(allItems);Search="";ApplyFilter();RefreshBindings();await SettleLayoutAsync();
        foreach(var style in new[]{"Icons","Tiles"})
        {
            ViewChoice.SelectedItem=style;
            await SettleLayoutAsync();
            var panel=FindVisual<VirtualizingWrapPanel>(FileList);
            check(panel is not null && panel.Children.Count<150,$"{style} view virtualizes 10,000 items");
            foreach(var offset in new[]{0d,1600d,3200d,1600d,0d,8000d,3200d,0d})
            {
                panel.SetVerticalOffset(offset);
                await SettleLayoutAsync();
                var columns=Math.Max(1,(int)(panel.ViewportWidth/panel.ItemWidth));
                var firstVisible=(int)(panel.VerticalOffset/panel.ItemHeight)*columns;
                var lastVisible=Math.Min(
                    allItems.Count-1,
                    (int)Math.Ceiling((panel.VerticalOffset+panel.ViewportHeight)/panel.ItemHeight)*columns-1);
                for(var index=firstVisible;index<=lastVisible;index++)
                {
                    var itemContainer=FileList.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
                    check(
                        itemContainer is not null
                        && ReferenceEquals(VisualTreeHelper.GetParent(itemContainer),panel)
                        && itemContainer.ActualWidth>0
                        && itemContainer.ActualHeight>0,
                        $"{style} returning to offset {offset} retains visible item {index}");
                }
                check(panel.Children.Count<150,$"{style} backtracking keeps realization bounded");
            }

            FileList.SelectedItem=allItems[^1];
            FileList.ScrollIntoView(allItems[^1]);
            await SettleLayoutAsync();
            check(FileList.ItemContainerGenerator.ContainerFromItem(allItems[^1])!=null,
                $"{style} view scrolls to final item");
            Search="file-00042";await SettleLayoutAsync();
            check(Items.Cast<FileItem>().Count()==1,$"{style} view supports filtering after scrolling");
            Search="";await SettleLayoutAsync();
        }
        preferences.AutoPreview=true;
        ViewChoice.SelectedItem="Details";ThemeChoice.SelectedIndex=2;await OpenPath(fixture);
        await RunFolderUiChecks(output,check,capture);
    }

    private static T? FindVisual<T>(DependencyObject root) where T : DependencyObject
    {
        if (root is T match) return match;
        for (var i=0;i<VisualTreeHelper.GetChildrenCount(root);i++)
            if(FindVisual<T>(VisualTreeHelper.GetChild(root,i))is T child)return child;
        return null;
    }

    private static byte[] PdfFixture()
    {
        static string Content(string text) =>
            $"BT /F1 24 Tf 35 470 Td ({text}) Tj ET";

        string[] objects={
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R 5 0 R] /Count 2 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 420 540] /Resources << /Font << /F1 7 0 R >> >> /Contents 4 0 R >>",
            $"<< /Length {Content("Prism PDF preview").Length} >>\nstream\n{Content("Prism PDF preview")}\nendstream",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 420 540] /Resources << /Font << /F1 7 0 R >> >> /Contents 6 0 R >>",
            $"<< /Length {Content("Page two works too").Length} >>\nstream\n{Content("Page two works too")}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"};
        var text=new System.Text.StringBuilder("%PDF-1.4\n");
        var offsets=new List<int>();
        for(var i=0;i<objects.Length;i++){offsets.Add(text.Length);text.Append($"{i+1} 0 obj\n{objects[i]}\nendobj\n");}
        var xref=text.Length;text.Append($"xref\n0 {objects.Length+1}\n0000000000 65535 f \n");
        foreach(var offset in offsets)text.Append($"{offset:D10} 00000 n \n");
        text.Append($"trailer\n<< /Size {objects.Length+1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return System.Text.Encoding.ASCII.GetBytes(text.ToString());
    }
}
