/*
 * Holds window-side navigation handlers and a bounded most-recent-first preview cache. The click
 * handlers take a Crumb or Place from the clicked element's Tag, or a CatalogEntry from the
 * selected search result, and pass a Location to Navigate or a path to OpenPath. A search hit
 * inside an archive is split into the archive file and its inner folder. PreviewCache.Load reuses
 * a stored preview when the file and request still match, and otherwise loads one through
 * PreviewService. It then evicts from the back until the new entry fits both a 48-entry limit and
 * MaximumBytes. ElementCapture renders a laid-out element to a PNG in its output folder.
 */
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
public partial class MainWindow : Window, INotifyPropertyChanged {
    private sealed class ElementCapture {
        public string output = "";
        internal async Task SavePng(FrameworkElement element, string name) {
            // Yields at idle priority so pending layout and render work finishes before the
            // snapshot is taken.
            await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
            element.UpdateLayout();
            // Sizes are rounded up, so an element 100.2 by 50 wide and high renders into a 101 by
            // 50 pixel bitmap.
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(element.ActualWidth), (int)Math.Ceiling(element.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            using var stream = File.Create(Path.Combine(output, name));
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }
    }
    private static class NativeIcon {
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        internal static extern nint SendMessage(nint hwnd, uint message, nint wParam, nint lParam);
    }
    private async void NavigateTabCrumb(object sender, MouseButtonEventArgs e) {
        if (sender is FrameworkElement { Tag: Crumb crumb })
            await Navigate(crumb.Location, true, false);
    }
    private async void NavigatePlaceItem(object sender, RoutedEventArgs e) {
        if (sender is FrameworkElement { Tag: Place item })
            await OpenPath(item.Path);
    }
    private async void OpenSearchResult(object sender, MouseButtonEventArgs e) {
        if ((sender as ListView)?.SelectedItem is not CatalogEntry item)
            return;
        SearchToolsPanel.Visibility = Visibility.Collapsed;
        if (item.Archive.Length > 0) {
            var path = item.Path.TrimEnd('/');
            var slash = path.LastIndexOf('/');
            // The inner folder is taken from the entry path. For file "docs/a/b.txt", slash is 6
            // and the folder is "docs/a/". For directory "docs/a/", the trailing slash is trimmed
            // and added back. A root-level file "b.txt" gives "".
            await Navigate(new Location(Path.GetDirectoryName(item.Archive), item.Archive, item.IsDirectory ? path + "/" : slash < 0 ? "" : path[..(slash + 1)]), true, false);
        } else
            await Navigate(new Location(item.IsDirectory ? item.Path : Path.GetDirectoryName(item.Path), null, ""), true, false);
        // Runs only after Navigate has been awaited. If no listed item has that path,
        // FirstOrDefault yields null and the selection is cleared.
        if (!item.IsDirectory)
            FileList.SelectedItem = allItems.FirstOrDefault(x => x.Path == item.Path);
    }
}
public sealed class PreviewCache {
    internal const long MaximumBytes = 16 * 1024 * 1024;
    private sealed record Cached(string Key, PreviewResult Result, long Bytes);
    private readonly LinkedList<Cached> recent = new();
    private long bytes;
    public int Count => recent.Count;
    public long RetainedBytes => bytes;
    public async Task<PreviewResult> Load(FileItem item, string? archive, string? password, int page, CancellationToken token, bool refresh = false, int imageDimension = 768) {
        var info = new FileInfo(archive ?? item.Path);
        info.Refresh();
        // NUL separators stop fields from running together. A changed length or write time
        // produces a new key, so outdated entries are never matched and simply age out.
        var key = $"{info.FullName}\0{info.Length}\0{info.LastWriteTimeUtc.Ticks}\0{item.Path}\0{page}\0{imageDimension}";
        // Password-protected loads skip the cache: they are neither looked up nor stored.
        if (password != null)
            return await PreviewService.Load(item, archive, password, page, token, imageDimension);
        var node = recent.First;
        while (node != null && node.Value.Key != key) node = node.Next;
        if (node!=null) {
            if (!refresh) {
                recent.Remove(node);
                recent.AddFirst(node);
                // Cancellation is checked even on a hit, so a cancelled caller gets an exception
                // instead of a result.
                token.ThrowIfCancellationRequested();
                return node.Value.Result;
            }
            // On refresh, the old entry's size is subtracted before removal so that bytes keeps
            // matching the list's contents.
            bytes -= node.Value.Bytes;
            recent.Remove(node);
        }
        var result = await PreviewService.Load(item, archive, password, page, token,imageDimension);
        token.ThrowIfCancellationRequested();
        // The estimate counts two bytes per UTF-16 character of text and key plus four per pixel.
        // For example, a 768 by 512 image adds 1,572,864 bytes.
        var size = result.Text.Length*2L+(result.Image is { } image ? (long)image.PixelWidth*image.PixelHeight*4 : 0)+key.Length*2L;
        while (recent.Count>=48 || bytes+size>MaximumBytes) {
            if (recent.Last==null) break;
            bytes-=recent.Last.Value.Bytes; recent.RemoveLast();
        }
        // A single result larger than MaximumBytes is returned but not stored, even though the
        // loop above may already have emptied the cache.
        if (size<=MaximumBytes) {
            recent.AddFirst(new Cached(key,result,size)); bytes+=size;
        }
        return result;
    }
}
public sealed record PreviewResult(string Text = "", BitmapSource? Image = null, string Caption = "", int Pages = 0, bool Media = false);
