/*
 * Handles navigation and window-level interaction for the explorer window: filtering and sorting
 * the file view, building breadcrumbs for folder and archive locations, opening paths, tabs,
 * back/forward/up moves, the address bar, settings toggles, drag and drop, the close sequence and
 * keyboard shortcuts. Nearly every move ends in Navigate on the active tab's Location. The second
 * argument is true for fresh navigations and false for history moves, tab switches and refresh.
 * Many handlers return early while isBusy is set. suppressTabs is raised around programmatic tab
 * selection. Preference edits are followed by SavePreferences.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Prism.Core;
using Forms = System.Windows.Forms;
using Windows.Storage.Streams;
using Windows.Storage;
using Windows.Foundation;
using SDStorageFile = Windows.Storage.StorageFile;
using SWClipboard = System.Windows.Clipboard;

namespace Prism.App;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    void ApplyFilter()
    {
        // DeferRefresh batches the filter and both sort changes so the view recomputes once, when
        // the using block ends.
        using (Items.DeferRefresh())
        {
            // An empty search matches every FileItem. Any other object in the source is always
            // filtered out. Matching is a case-insensitive substring test on Name.
            Items.Filter = value => value is FileItem item
                && (search.Length == 0 || item.Name.Contains(search, StringComparison.OrdinalIgnoreCase));
            Items.SortDescriptions.Clear();
            // Sorting IsDirectory descending puts folders (true) before files in every sort. The
            // user's column only orders items within those two groups.
            Items.SortDescriptions.Add(new SortDescription(nameof(FileItem.IsDirectory), ListSortDirection.Descending));
            if (SortColumn.Length > 0) Items.SortDescriptions.Add(new SortDescription(SortColumn, sortDirection));
        }
        // Counted after the deferral block closes, so the count reflects the refreshed filter.
        visibleCount = Items.Cast<object>().Count();
        Changed(nameof(Items));
        Changed(nameof(IsEmpty));
        Changed(nameof(EmptyMessage));
        Changed(nameof(Status));
    }

    void BuildBreadcrumbs()
    {
        Breadcrumbs.Clear();
        var location = active.Location;
        // Home and This PC have no drive root to walk, so they get a single crumb.
        if ((location.Path == "Home" || location.Path == "This PC") && !location.InArchive)
        {
            Breadcrumbs.Add(new Crumb(location.Path, location));
            return;
        }
        // For an archive location the folder chain is built from the archive file's own folder,
        // and the archive name is appended below. For example, ArchivePath C:\data\x.zip with
        // Prefix docs/sub/ yields the crumbs C:, data, x.zip, docs (prefix docs/) and sub (prefix
        // docs/sub/).
        var containing = location.ArchivePath ?? location.Path;
        if (location.InArchive) containing = Path.GetDirectoryName(containing)!;
        var root = Path.GetPathRoot(containing)!;
        // The root keeps its trailing backslash in the Location but not in the label, so C:\ shows
        // as C:.
        Breadcrumbs.Add(new Crumb(root.TrimEnd('\\'), new Location(root)));
        var value = root;
        foreach (var part in containing[root.Length..].Split('\\', StringSplitOptions.RemoveEmptyEntries))
        {
            value = Path.Combine(value, part);
            Breadcrumbs.Add(new Crumb(part, new Location(value)));
        }
        if (location.InArchive)
        {
            Breadcrumbs.Add(new Crumb(Path.GetFileName(location.ArchivePath), new Location(location.Path, location.ArchivePath, "")));
            var accumulated = "";
            foreach (var part in location.Prefix.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                accumulated += part + "/";
                Breadcrumbs.Add(new Crumb(part, new Location(location.Path, location.ArchivePath, accumulated)));
            }
        }
    }

    async Task OpenPath(string path)
    {
        // Strips whitespace and surrounding quotes, so a pasted "C:\My Folder" works, then expands
        // %VARIABLE% references before testing existence.
        path = Environment.ExpandEnvironmentVariables(path.Trim().Trim('"'));
        if (Directory.Exists(path)) await Navigate(new Location(Path.GetFullPath(path)), true, false);
        else if (File.Exists(path)) await Navigate(new Location(Path.GetDirectoryName(Path.GetFullPath(path))!, Path.GetFullPath(path)), true, false);
        else ShowNotice("That file or folder could not be found.", true);
    }

    async Task OpenSelected()
    {
        // Opening needs exactly one selected item and no running operation.
        if (isBusy || Selection.Length != 1) return;
        var item = Selection[0];
        if (InArchive)
        {
            // Inside an archive an entry's Path is used directly as the new Prefix, so folder
            // entries are navigated by prefix rather than on disk.
            if (item.IsDirectory) await Navigate(active.Location with { Prefix = item.Path }, true, false);
            else if (item.IsArchive) await OpenNestedArchive(item);
            else await PreviewSelected();
        }
        else if (item.IsDirectory || item.IsArchive) await OpenPath(item.Path);
        else
        {
            // Plain files outside archives are launched through the shell's file association.
            // Launch failures become an error notice instead of propagating.
            try { Process.Start(new ProcessStartInfo(item.Path) { UseShellExecute = true }); }
            catch (Exception ex) { ShowNotice(FriendlyError(ex), true); }
        }
    }

    void ShowNotice(string value, bool error = false)
    {
        // Passing an empty string with error false clears the notice, which is how
        // NoticeActionClick dismisses it.
        notice = value;
        errorNotice = error;
        RefreshBindings();
    }

    void UpdateDetails()
    {
        // Pending details work is reset before the panel switches, so output for the old selection
        // cannot land after the new one is shown.
        ResetDetailsWork();
        DetailsLogo.Visibility = Selection.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        DetailsGlyph.Visibility = Selection.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        RefreshBindings();
        QueuePreview();
    }

    void RebuildFavorites()
    {
        Favorites.Clear();
        foreach (var path in preferences.Favorites)
            Favorites.Add(new Place(new DirectoryInfo(path).Name, path, "\uE8B7"));
    }

    void SavePreferences()
    {
        try { preferences.Save(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { ShowNotice("Settings could not be saved: " + ex.Message, true); }
    }

    async void NewTabClick(object sender, RoutedEventArgs e)
    {
        if (isBusy) return;
        // suppressTabs makes TabChanged ignore the SelectionChanged raised by assigning
        // SelectedItem, so the navigation below is the only one.
        suppressTabs = true;
        active = new ExplorerTab();
        Tabs.Add(active);
        TabStrip.SelectedItem = active;
        suppressTabs = false;
        await Navigate(new Location("Home"), true, false);
    }

    async void CloseTabClick(object sender, RoutedEventArgs e)
    {
        // Marked handled before any early return, so the click does not continue routing even when
        // ignored.
        e.Handled = true;
        if (isBusy) return;
        // Falls back to the active tab when the sender's DataContext is not an ExplorerTab, as
        // happens when the keyboard handler calls this with the window as sender.
        var tab = (sender as FrameworkElement)?.DataContext as ExplorerTab ?? active;
        // Closing the last remaining tab closes the window.
        if (Tabs.Count == 1) { Close(); return; }
        if (tab != active)
        {
            Tabs.Remove(tab);
            return;
        }
        var index = Tabs.IndexOf(tab);
        suppressTabs = true;
        Tabs.Remove(tab);
        // The tab now at the removed index takes over, or the new last tab if the last one was
        // closed. For example, closing index 2 of 3 leaves 2 tabs and picks Min(2, 1) = 1.
        active = Tabs[Math.Min(index, Tabs.Count - 1)];
        TabStrip.SelectedItem = active;
        suppressTabs = false;
        await Navigate(active.Location, false, false);
    }

    async void TabChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged is a routed event, so selectors nested in the tab content also reach
        // this handler. The Source check keeps only the tab strip's own changes.
        if (suppressTabs || !ReferenceEquals(e.Source, TabStrip) || TabStrip.SelectedItem is not ExplorerTab selected || ReferenceEquals(selected, active)) return;
        if (isBusy)
        {
            // While busy, the strip is snapped back to the active tab instead of switching, with
            // suppressTabs blocking the echo event.
            suppressTabs = true;
            TabStrip.SelectedItem = active;
            suppressTabs = false;
            return;
        }
        active = selected;
        await Navigate(selected.Location, false, false);
    }

    async void PlaceChanged(object sender, SelectionChangedEventArgs e)
    {
        if (PlacesList.SelectedItem is Place place)
        {
            await OpenPathOrSpecial(place.Path);
            // Clearing the selection lets the same place be clicked again to reopen it.
            PlacesList.SelectedItem = null;
        }
    }

    async Task OpenPathOrSpecial(string path)
    {
        if (path is "Home" or "This PC") await Navigate(new Location(path), true, false);
        else await OpenPath(path);
    }

    async void BackClick(object sender, RoutedEventArgs e)
    {
        if (!CanBack) return;
        var next = active.HistoryIndex - 1;
        await Navigate(active.History[next], false, false);
        // HistoryIndex moves only if Navigate actually landed on the history entry. A failed or
        // redirected navigation leaves the index where it was.
        if (active.Location == active.History[next]) active.HistoryIndex = next;
        RefreshBindings();
    }

    async void ForwardClick(object sender, RoutedEventArgs e)
    {
        if (!CanForward) return;
        var next = active.HistoryIndex + 1;
        await Navigate(active.History[next], false, false);
        if (active.Location == active.History[next]) active.HistoryIndex = next;
        RefreshBindings();
    }

    async void UpClick(object sender, RoutedEventArgs e)
    {
        var current = active.Location;
        // At the root of an archive that has a recorded parent in nestedParents, Up returns to
        // that parent location rather than to a disk folder.
        if (current.InArchive && current.Prefix.Length == 0 && nestedParents.TryGetValue(current.ArchivePath!, out var parent))
        {
            await Navigate(parent, true, false);
            return;
        }
        if (current.InArchive && current.Prefix.Length > 0)
        {
            // Drops the last prefix segment. For a/b/, trimming gives a/b and the last slash at 1
            // gives a/. For a/, no slash remains, so the prefix becomes empty (archive root).
            var value = current.Prefix.TrimEnd('/');
            var index = value.LastIndexOf('/');
            await Navigate(current with { Prefix = index < 0 ? "" : value[..(index + 1)] }, true, false);
        }
        else if (current.InArchive)
            await Navigate(new Location(current.Path), true, false);
        else if (Directory.Exists(current.Path))
            await Navigate(new Location(Directory.GetParent(current.Path)?.FullName ?? "This PC"), true, false);
    }

    /// <summary>
    /// This and CloseSettingsClick are the only callers here that pass true as the third argument.
    /// </summary>
    async void RefreshClick(object sender, RoutedEventArgs e) => await Navigate(active.Location, false, true);

    async void FileDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Only double clicks that land on a row open it. Empty space in the list is ignored.
        if (FindParent<ListViewItem>(e.OriginalSource as DependencyObject) != null) await OpenSelected();
    }

    async void OpenSelectedClick(object sender, RoutedEventArgs e) => await OpenSelected();
    async void PreviewClick(object sender, RoutedEventArgs e) => await PreviewSelected();
    void FileSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        selection = FileList.SelectedItems.Cast<FileItem>().ToArray();
        UpdateDetails();
    }

    void FileRightClick(object sender, MouseButtonEventArgs e)
    {
        var item = FindParent<ListViewItem>(e.OriginalSource as DependencyObject);
        // Right-clicking an unselected row replaces the selection with it. Right-clicking an
        // already selected row keeps a multi-selection intact.
        if (item != null && !item.IsSelected)
        {
            FileList.SelectedItems.Clear();
            item.IsSelected = true;
        }
    }

    static T? FindParent<T>(DependencyObject? value) where T : DependencyObject
    {
        while (value != null)
        {
            if (value is T wanted) return wanted;
            // VisualTreeHelper.GetParent accepts only visuals, so content elements such as text
            // runs climb through the logical tree instead. The starting element itself is also
            // tested.
            value = value is Visual
                ? VisualTreeHelper.GetParent(value)
                : LogicalTreeHelper.GetParent(value);
        }
        return null;
    }

    void SortClick(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not string column) return;
        // Clicking the current ascending column flips it to descending. Any other click sorts
        // ascending. For example, Name asc becomes Name desc, then Name asc again, then a click on
        // Size gives Size asc.
        sortDirection = sortColumn == column && sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
        // Tag carries the FileItem property name that ApplyFilter hands to SortDescription.
        SortColumn = sortColumn = column;
        ApplyFilter();
    }
    void EditAddressClick(object sender, RoutedEventArgs e)
    {
        CrumbPanel.Visibility = Visibility.Collapsed;
        AddressBox.Visibility = Visibility.Visible;
        AddressBox.Focus();
        AddressBox.SelectAll();
    }
    void AddressSurfaceClick(object sender, MouseButtonEventArgs e)
    {
        if (isBusy) return;
        // Preserve command buttons and breadcrumb-internal navigation while making empty bar pixels useful.
        var source = e.OriginalSource as DependencyObject;
        // The walk stops at CrumbPanel. A click outside it climbs to null and still opens the
        // editor.
        while (source != null && !ReferenceEquals(source, CrumbPanel))
        {
            if (source is ButtonBase or ScrollBar or Thumb) return;
            source = source is Visual
                ? VisualTreeHelper.GetParent(source)
                : LogicalTreeHelper.GetParent(source);
        }
        EditAddressClick(sender, e);
        e.Handled = true;
    }
    async void AddressKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) { HideAddress(); e.Handled = true; }
        if (e.Key == Key.Enter)
        {
            // Address is read before HideAddress, which resets it to the current location.
            var value = Address;
            HideAddress();
            e.Handled = true;
            // Text of the form file > inner/path opens a folder inside an archive when the left
            // side is an existing file. The inner part is normalised to one trailing slash: /docs/
            // and docs both become docs/, and an empty inner part means the archive root.
            var parts = value.Split(" > ", 2, StringSplitOptions.None);
            if (parts.Length == 2 && File.Exists(parts[0]))
                await Navigate(new Location(Path.GetDirectoryName(parts[0])!, parts[0], parts[1].Trim('/') + (parts[1].Length > 0 ? "/" : "")), true, false);
            else await OpenPathOrSpecial(value);
        }
    }
    void HideAddress()
    {
        AddressBox.Visibility = Visibility.Collapsed;
        CrumbPanel.Visibility = Visibility.Visible;
        // Hiding always discards unsubmitted edits by restoring the current address.
        Address = active.Location.Address;
    }
    void AddressLostFocus(object sender, KeyboardFocusChangedEventArgs e) => HideAddress();
    void DetailsClick(object sender, RoutedEventArgs e)
    {
        preferences.ShowDetails = !preferences.ShowDetails;
        DetailChoice.IsChecked = preferences.ShowDetails;
        // The details column is either 320 wide or collapsed to 0. Turning it off also cancels
        // queued details work.
        DetailsColumn.Width = preferences.ShowDetails ? new GridLength(320) : new GridLength(0);
        if (!preferences.ShowDetails) ResetDetailsWork(); else QueuePreview();
        SavePreferences();
    }
    void PinClick(object sender, RoutedEventArgs e)
    {
        if (!CanManageFolder) return;
        var path = active.Location.Path;
        // Remove doubles as the toggle test: a pinned folder is unpinned, otherwise it is added.
        if (!preferences.Favorites.Remove(path))
        {
            // The 30-folder cap applies only to adding. An informational notice is shown instead.
            if (preferences.Favorites.Count >= 30) { ShowNotice("You can pin up to 30 folders.", false); return; }
            preferences.Favorites.Add(path);
        }
        RebuildFavorites();
        SavePreferences();
    }
    void NoticeActionClick(object sender, RoutedEventArgs e)
    {
        // When an operation is still running, the same visible control becomes its cancellation path.
        if (isBusy) workCancellation?.Cancel();
        else ShowNotice("", false);
    }
    void MinimizeClick(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
    void MaximizeClick(object sender, RoutedEventArgs e) => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    void CloseClick(object sender, RoutedEventArgs e) => Close();
    async void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // During startup the close is deferred: the session is marked to be kept, and work is
        // cancelled so the window can close once it stops.
        if (initializing)
        {
            e.Cancel = true;
            preserveStartupSession = true;
            closeAfterWork = true;
            sizeLifetime.Cancel();
            workCancellation?.Cancel();
            return;
        }
        // Repeated close requests are ignored while the save-on-close sequence below is still
        // running.
        if (savingOnClose && !persistenceClosed)
        {
            e.Cancel = true;
            return;
        }
        // Keep running in the tray when asked to or while jobs are still pending.
        if (!exiting && (preferences.KeepRunningInTray || HasScanWork || HasFileWork) && TryHideToTray())
        { e.Cancel = true; return; }
        if (isBusy)
        {
            e.Cancel = true;
            closeAfterWork = true;
            workCancellation?.Cancel();
            return;
        }
        // The first real close is cancelled so the session, jobs and index can be finished
        // asynchronously. Smoke tests skip this and fall through to the plain shutdown.
        if (!persistenceClosed && !App.IsSmokeTest)
        {
            e.Cancel = true;
            savingOnClose = true;
            SaveSession();
            sizeLifetime.Cancel();
            sizeCancellation?.Cancel();
            searchCancellation?.Cancel();
            foreach (var job in FileJobs.Where(x => x.IsPending)) job.Cancellation.Cancel();
            try
            {
                // Waits for every pending scan and file job plus any folder update before saving
                // the index, so the index is saved only after the awaited work finishes.
                await Task.WhenAll(ScanJobs.Where(x => x.IsPending).Select(x => x.Completion.Task)
                    .Concat(FileJobs.Where(x => x.IsPending).Select(x => x.Completion.Task))
                    .Append(folderUpdateTask ?? Task.CompletedTask));
                // Saving the index and disposing the catalog run on a worker thread to keep the
                // window responsive.
                await Task.Run(() => { SaveIndex(true); catalog?.Dispose(); });
            }
            catch (Exception) { }
            persistenceClosed = true;
            exiting = true;
            // This second Close passes every branch above, since persistenceClosed and exiting are
            // now set, and reaches the final cleanup.
            Close();
            return;
        }
        ResetDetailsWork();
        StopFolderSizes();
        tray?.Dispose();
        SavePreferences();
    }
    async void SettingsClick(object sender, RoutedEventArgs e)
    {
        if (isBusy) return;
        SettingsPanel.Visibility = Visibility.Visible;
        await LoadScanSetup();
    }
    async void CloseSettingsClick(object sender, RoutedEventArgs e)
    {
        // Commits whatever is in the limit box, as if it had lost focus, before the panel closes
        // and the location reloads.
        LimitChanged(LimitBox, new RoutedEventArgs());
        SettingsPanel.Visibility = Visibility.Collapsed;
        await Navigate(active.Location, false, true);
    }
    void AccentChanged(object sender, RoutedEventArgs e)
    {
        // settingUp suppresses these handlers while the settings controls are being filled in
        // code.
        if (settingUp) return;
        preferences.Accent = (string)((RadioButton)sender).Tag;
        ThemeManager.Apply();
        SavePreferences();
    }
    void ThemeButtonClick(object sender, RoutedEventArgs e)
    {
        // Tag holds the index as text. Setting SelectedIndex raises ThemeChanged, which stores and
        // applies the theme.
        ThemeChoice.SelectedIndex = int.Parse((string)((RadioButton)sender).Tag);
    }
    void ThemeChanged(object sender, SelectionChangedEventArgs e)
    {
        if (settingUp) return;
        preferences.Theme = (ThemeChoice.SelectedItem as ComboBoxItem)?.Content as string ?? "System";
        ((RadioButton)FindName("Theme" + preferences.Theme)).IsChecked = true;
        ThemeManager.Apply();
        SavePreferences();
        RefreshBindings();
    }
    void PreferenceChanged(object sender, RoutedEventArgs e)
    {
        if (settingUp) return;
        // All four checkboxes are read together, whichever one changed.
        preferences.ShowHidden = HiddenChoice.IsChecked == true;
        preferences.ShowDetails = DetailChoice.IsChecked == true;
        preferences.OpenDestination = DestinationChoice.IsChecked == true;
        preferences.AutoPreview = AutoPreviewChoice.IsChecked == true;
        DetailsColumn.Width = preferences.ShowDetails ? new GridLength(320) : new GridLength(0);
        if (!preferences.AutoPreview || !preferences.ShowDetails) ResetDetailsWork(); else QueuePreview();
        SavePreferences();
    }
    void LimitChanged(object sender, RoutedEventArgs e)
    {
        if (settingUp) return;
        // Accepts whole values from 1 to 2048. Anything else restores the stored value in the box,
        // and preferences are saved either way.
        if (int.TryParse(LimitBox.Text, out var value) && value is >= 1 and <= 2048) preferences.ExtractionLimitGb = value;
        else LimitBox.Text = preferences.ExtractionLimitGb.ToString();
        SavePreferences();
    }
    async void WindowDrop(object sender, DragEventArgs e)
    {
        e.Handled = true;
        if (isBusy || e.Data.GetData(DataFormats.FileDrop) is not string[] paths || paths.Length == 0) return;
        // Drops onto the file list of a manageable folder copy the files into the folder row under
        // the pointer, or else into the current folder. Drops anywhere else open only the first
        // path.
        if (CanManageFolder && FindParent<ListView>(e.OriginalSource as DependencyObject) == FileList)
        {
            var target = FindParent<ListViewItem>(e.OriginalSource as DependencyObject)?.DataContext as FileItem;
            await TransferLocal(paths, target?.IsDirectory == true ? target.Path : active.Location.Path, false);
        }
        else await OpenPath(paths[0]);
    }
    void WindowDragOver(object sender, DragEventArgs e)
    {
        // Dragging shows Copy only for file drops while no operation is running.
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) && !isBusy ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    async void WindowKeyDown(object sender, KeyEventArgs e) => await HandleWindowKey(e, Keyboard.Modifiers);

    async Task HandleWindowKey(KeyEventArgs e, ModifierKeys modifiers)
    {
        var control = modifiers.HasFlag(ModifierKeys.Control);
        var shift = modifiers.HasFlag(ModifierKeys.Shift);
        var alt = modifiers.HasFlag(ModifierKeys.Alt);
        // Alt combinations arrive as Key.System with the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        // An open search tools panel takes all keys. Only Escape and Ctrl+F act, and everything
        // else is ignored.
        if (SearchToolsPanel.Visibility == Visibility.Visible)
        {
            if (key == Key.Escape) { CloseSearchToolsClick(this, e); e.Handled = true; }
            else if (control && key == Key.F) { SearchNameBox.Focus(); e.Handled = true; }
            return;
        }
        if (FileJobsPanel.Visibility == Visibility.Visible)
        {
            if (key == Key.Escape) { FileJobsPanel.Visibility = Visibility.Collapsed; e.Handled = true; }
            return;
        }
        // Escape resolves in priority order: cancel running work, close the scan panel, close
        // settings, then leave address editing.
        if (key == Key.Escape)
        {
            if (isBusy) workCancellation?.Cancel();
            else if (ScanPanel.Visibility == Visibility.Visible) ScanPanel.Visibility = Visibility.Collapsed;
            else if (SettingsPanel.Visibility == Visibility.Visible) CloseSettingsClick(this, e);
            else HideAddress();
            return;
        }
        if (isBusy || SettingsPanel.Visibility == Visibility.Visible) return;
        if (control && key == Key.L) { EditAddressClick(this, e); e.Handled = true; return; }
        if (control && key == Key.F) { SearchBox.Focus(); SearchBox.SelectAll(); e.Handled = true; return; }
        var source = Keyboard.FocusedElement;
        // Text inputs keep all their keys, including Ctrl combinations not handled above.
        if (source is TextBox or PasswordBox) return;
        if (!control && !alt)
        {
            source = Keyboard.FocusedElement;
            // Unmodified keys on combo boxes and buttons are left to them, so Space and Enter
            // still activate those controls.
            if (source is ComboBox or ComboBoxItem or ButtonBase) return;
        }
        // Marked handled up front and reset at the end when no shortcut matched.
        e.Handled = true;
        if (control && key == Key.T) NewTabClick(this, e);
        else if (control && key == Key.W) CloseTabClick(this, e);
        else if (control && key == Key.O) OpenArchiveClick(this, e);
        else if (control && key == Key.Tab) { TabStrip.SelectedIndex = (TabStrip.SelectedIndex + (shift ? Tabs.Count - 1 : 1)) % Tabs.Count; }
        else if (control && shift && key == Key.N) NewFolderClick(this, e);
        else if (control && shift && key == Key.C) CopyToClick(this, e);
        else if (control && key == Key.C) CopyClick(this, e);
        else if (control && key == Key.X) CutClick(this, e);
        else if (control && key == Key.V) PasteClick(this, e);
        else if (control && key == Key.A) FileList.SelectAll();
        else if (alt && key == Key.Left) BackClick(this, e);
        else if (alt && key == Key.Right) ForwardClick(this, e);
        else if (alt && key == Key.Up) UpClick(this, e);
        else if (key == Key.F5) RefreshClick(this, e);
        else if (key == Key.F2) RenameClick(this, e);
        else if (key == Key.Delete) DeleteClick(this, e);
        else if (key == Key.Space) await PreviewSelected();
        else if (key == Key.Enter) await OpenSelected();
        else e.Handled = false;
    }
}
