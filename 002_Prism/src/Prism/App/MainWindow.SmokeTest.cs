/*
 * Holds the main window's bindable state and several of its behaviours. A scripted self-check
 * builds sample folders and archives, drives the real UI through browsing, previews, dialogs,
 * tabs, themes and settings, and writes results.json before shutting the application down.
 * Computed properties feed the XAML bindings and are re-read through Changed or RefreshBindings.
 * Startup, navigation and every long task go through Run, which allows one operation at a time and
 * owns the progress and cancellation state. Navigate lists a location on a worker thread and then
 * publishes the whole result on the dispatcher in one step.
 */
using RenteVan.Desktop;
using Microsoft.Win32;
using Prism.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Prism.App;

public partial class MainWindow : Window, INotifyPropertyChanged
{
	public ObservableCollection<ExplorerTab> Tabs { get; } = [];
	public ObservableCollection<Place> Places { get; } = [];
	public ObservableCollection<Place> Favorites { get; } = [];
	public ObservableCollection<Crumb> Breadcrumbs { get; } = [];
	/// <summary>
	/// Navigate replaces this with the default view of the new allItems array on every visit, so
	/// ApplyFilter must run afterwards to restore the filter and sort.
	/// </summary>
	public ICollectionView Items { get; private set; }

	/// <summary>
	/// Every Check throws on its first failure, so the run stops at that point. Both the success
	/// path and the failure path write results.json into the output folder and shut down with exit
	/// code 0 or 1, so callers can read either the file or the code.
	/// </summary>
	public async Task RunSmokeTest(string output)
	{
		output = Path.GetFullPath(output);
		Directory.CreateDirectory(output);
		verificationRoot = output;
		// The listener collects WPF binding trace messages for the whole run. The finally block
		// removes it, and its errors are both checked and written to results.json.
		using var listener = new BindingListener();
		PresentationTraceSources.DataBindingSource.Listeners.Add(listener);
		var checks = new List<string>();
		// Only checks that passed are added to the list, so a failure payload shows exactly how
		// far the run got.
		void Check(bool condition, string name)
		{
			if (!condition) throw new InvalidOperationException("Verification failed: " + name);
			checks.Add(name);
		}
		try
		{
			await WindowBounds.VerifyAsync(this);
			await AppUpdates.VerifyPanel(this, output);
			var fixture = Path.Combine(output, "sample-files");
			Directory.CreateDirectory(fixture);
			Directory.CreateDirectory(Path.Combine(fixture, "Project notes"));
			Directory.CreateDirectory(Path.Combine(fixture, "Textures"));
			Directory.CreateDirectory(Path.Combine(fixture, "Backups"));
			File.WriteAllText(Path.Combine(fixture, "README.md"),
				"# Prism\n\nA modern file and archive explorer.\n\nOpen archives, preview files, and extract what you need.\n");
			File.WriteAllText(Path.Combine(fixture, "settings.json"),
				"{\n  \"theme\": \"system\",\n  \"showDetails\": true\n}\n");
			File.WriteAllText(Path.Combine(fixture, "Project notes", "release.md"),
				"Release notes\nZIP, RAR, 7z, JAR and more.\n");

			var zip = Path.Combine(fixture, "Project bundle.zip");
			// Archives are created only when missing, so reruns into the same output folder reuse
			// them, while the text files are rewritten every time.
			if (!File.Exists(zip))
				archives.Create(zip, [Path.Combine(fixture, "Project notes"), Path.Combine(fixture, "README.md"),
					Path.Combine(fixture, "settings.json")], CreateFormat.Zip, null, default);
			var seven = Path.Combine(fixture, "Resources.7z");
			if (!File.Exists(seven))
				archives.Create(seven, [Path.Combine(fixture, "README.md")], CreateFormat.SevenZip, null, default);

			preferences.Theme = "Dark";
			ThemeManager.Apply();
			await OpenPath(fixture);
			// Seven entries are expected: three folders, README.md, settings.json and the two
			// archives.
			Check(allItems.Count == 7, "Local folder listing");
			Check(!Items.IsEmpty, "File list populated");
			FileList.SelectedItem = allItems.First(x => x.Name == "Project bundle.zip");
			await SaveScreenshotAsync(this, output, "01-files-dark.png");

			await OpenSelected();
			Check(InArchive && allItems.Any(x => x.Name == "Project notes"), "Open ZIP as a folder");
			await SaveScreenshotAsync(this, output, "02-archive-dark.png");
			FileList.SelectedItem = allItems.First(x => x.Name == "README.md");
			await PreviewSelected();
			Check(PreviewText.Contains("modern file"), "Archive text preview");
			await SaveScreenshotAsync(this, output, "03-preview-dark.png");

			Search = "settings";
			// The Search setter calls ApplyFilter directly. Inside the zip root, "settings" is
			// expected to leave only settings.json.
			Check(Items.Cast<FileItem>().Count() == 1, "Filter archive entries");
			Search = "";
			var extracted = Path.Combine(output, "extracted");
			var result = await Task.Run(() => ExtractCheckArchive(zip, extracted));
			// The zip holds three files (release.md, README.md and settings.json), and release.md
			// must land in its subfolder.
			Check(result.Written == 3 && File.Exists(Path.Combine(extracted, "Project notes", "release.md")),
				"Extract archive with directory structure");
			var dialogArchive = Path.Combine(output, "Dialog-created.zip");
			// A file left over from an earlier run is deleted first, so the existence check below
			// reflects this run only.
			if (File.Exists(dialogArchive)) File.Delete(dialogArchive);
			await OpenPath(fixture);
			FileList.SelectedItem = allItems.First(x => x.Name == "README.md");
			await RunDialogOperationAsync(() => CompressClick(this, new RoutedEventArgs()),
				window =>
				{
					((TextBox)window.FindName("Name")!).Text = "Dialog-created";
					((ComboBox)window.FindName("Format")!).SelectedIndex = 0;
					// The Store box is matched by type instead of being cast, so the callback
					// still works if the dialog has no such control.
					if (window.FindName("Store") is CheckBox store) store.IsChecked = true;
					((TextBox)window.FindName("Destination")!).Text = output;
				});
			// Only README.md was selected, so the new archive must hold exactly one entry.
			Check(File.Exists(dialogArchive) && archives.List(dialogArchive, null, default).Entries.Count == 1,
				"Create ZIP through compression dialog");
			await OpenPath(dialogArchive);
			// A fresh GUID-named folder means the later File.Exists check cannot pass because of
			// an earlier run.
			var dialogOutput = Path.Combine(output, "dialog-extracted-" + Guid.NewGuid().ToString("N"));
			await RunDialogOperationAsync(() => ExtractClick(this, new RoutedEventArgs()),
				window =>
				{
					var folder = window.FindName("Folder") as TextBox;
					var details = window.FindName("Details");
					if (details is Expander expander) expander.IsExpanded = true;
					Check(folder != null && !folder.IsReadOnly && (window.FindName("Browse") as Button)?.IsEnabled == true,
						"Destination path is editable and browsable");
					if (folder is { IsReadOnly: false }) folder.Text = dialogOutput;
				});
			Check(File.Exists(Path.Combine(dialogOutput, "README.md")), "Extract through destination dialog");
			Check(active.Location.Path == dialogOutput, "Open destination after extraction");
			await OpenPath(seven);
			Check(InArchive && allItems.Count == 1, "Open 7z as a folder");
			await OpenPath(fixture);
			var firstTab = active;
			NewTabClick(this, new RoutedEventArgs());
			// Tab creation navigates asynchronously through Run. This polls isBusy at most 100
			// times at 20 ms intervals, about two seconds.
			for (var i = 0; isBusy && i < 100; i++) await Task.Delay(20);
			Check(Tabs.Count == 2 && !ReferenceEquals(active, firstTab), "Create independent browser tab");
			TabStrip.SelectedItem = firstTab;
			for (var i = 0; isBusy && i < 100; i++) await Task.Delay(20);
			Check(ReferenceEquals(active, firstTab) && active.Location.Path == fixture,
				"Restore tab location");
			var homeLocation = Tabs.Single(t => t != firstTab).Location;
			// The new tab opened at Home, which shows that switching back did not overwrite its
			// location.
			Check(homeLocation.Path == "Home", "Per-tab locations remain independent");

			await Navigate(new Location(fixture, zip, "Project notes/"));
			Check(allItems.Single().Name == "release.md", "Navigate archive subfolder");
			// The previous history entry is captured before going back, so the comparison targets
			// the folder that held the archive subfolder.
			var parentLocation = active.History[active.HistoryIndex - 1];
			BackClick(this, new RoutedEventArgs());
			await WaitForUiIdleAsync();
			Check(active.Location == parentLocation && CanForward, "History back and forward state");
			await OpenPath(fixture);
			var previous = active.Location;
			await OpenPath(Path.Combine(output, "does-not-exist.zip"));
			// Opening a missing path must leave the location unchanged and raise a notice. The
			// notice is cleared right after so it does not appear in later screenshots.
			Check(active.Location == previous && HasNotice, "Missing path keeps current folder");
			notice = "";
			RefreshBindings();

			// A zero handle in the reply fails the icon check.
			Check(NativeIcon.SendMessage(new WindowInteropHelper(this).Handle, 127u,
				new IntPtr(1), IntPtr.Zero) != IntPtr.Zero, "Window and taskbar icon assigned");
			// The check reads IsDark immediately after the selection, so the theme change is
			// expected to apply synchronously.
			ThemeChoice.SelectedIndex = 1;
			Check(!ThemeManager.IsDark, "Light theme setting applies");
			await SaveScreenshotAsync(this, output, "04-files-light.png");
			SettingsClick(this, new RoutedEventArgs());
			Check(SettingsPanel.Visibility == Visibility.Visible, "Integrated settings");
			// UpdateLayout forces a measure pass so ActualHeight is current. Each tab header must
			// be at least 40 pixels tall and must produce content.
			for (var i = 0; i < SettingsTabs.Items.Count; i++)
			{
				SettingsTabs.SelectedIndex = i;
				UpdateLayout();
				var item = (TabItem)SettingsTabs.Items[i];
				Check(item.ActualHeight >= 40 && SettingsTabs.SelectedContent != null,
					$"Settings tab fits and opens: {item.Header}");
			}
			SettingsTabs.SelectedIndex = 0;
			await SaveScreenshotAsync(this, output, "05-settings-light.png");

			SettingsPanel.Visibility = Visibility.Collapsed;
			ThemeChoice.SelectedIndex = 2;
			Check(ThemeManager.IsDark, "Dark theme setting applies");
			// Hiding the details column and shrinking the window tests whether the file list keeps
			// more than 100 pixels of height at a small size.
			DetailsColumn.Width = new GridLength(0);
			Width = 1080; Height = 650;
			await SaveScreenshotAsync(this, output, "06-small-dark.png");
			Check(FileList.ActualHeight > 100, "Usable minimum window size");
			// These check groups receive the same Check delegate, so their failures also land in
			// the catch block.
			await RunEnhancedUiChecks(output, Check, name => SaveScreenshotAsync(this, output, name));
			await RunScanUiChecks(output, Check, name => SaveScreenshotAsync(this, output, name));
			await RunExpansionUiChecks(output, Check, name => SaveScreenshotAsync(this, output, name));
			await RunIntegrationChecks(output, Check);
			Check(listener.Errors.Count == 0, "No WPF binding errors");

			var finalResults = Path.Combine(output, "results.json");
			var finalPayload = JsonSerializer.Serialize(new { ok = true, checks, errors = listener.Errors },
				new JsonSerializerOptions { WriteIndented = true });
			await File.WriteAllTextAsync(finalResults, finalPayload);
			exiting = true;
			Application.Current.Shutdown(0);
		}
		catch (Exception ex)
		{
			var failedResults = Path.Combine(output, "results.json");
			// The failure payload adds the exception text and the current preview text to help
			// diagnosis.
			var failedPayload = JsonSerializer.Serialize(new { ok = false, checks, error = ex.ToString(), preview = previewText, errors = listener.Errors },
				new JsonSerializerOptions { WriteIndented = true });
			await File.WriteAllTextAsync(failedResults, failedPayload);
			exiting = true;
			Application.Current.Shutdown(1);
		}
		finally { PresentationTraceSources.DataBindingSource.Listeners.Remove(listener); }
	}

	private void ViewChanged(object sender, SelectionChangedEventArgs e)
	{
		// settingUp blocks writes while the controls are being initialised. Otherwise the initial
		// selection would overwrite and save the stored preference.
		if (settingUp || ViewChoice.SelectedItem is not string view) return;
		preferences.ViewStyle = view;
		ApplyView();
		SavePreferences();
	}

	private void ApplyView()
	{
		// The GridView is cached the first time, while FileList.View still holds it. Non-details
		// views set View to null, and without this cache switching back to Details would have no
		// view.
		detailsView ??= FileList.View as System.Windows.Controls.GridView;
		var view = preferences.ViewStyle;
		var details = view == "Details";
		FileList.View = details ? detailsView : null;
		// An unknown view name falls back to the list template and the vertical panel.
		FileList.ItemTemplate = details ? null : (DataTemplate)FindResource(view switch
		{
			"Icons" => "IconFileTemplate",
			"Tiles" => "TileFileTemplate",
			_ => "ListFileTemplate"
		});
		FileList.ItemContainerStyle = (Style)FindResource(details ? typeof(ListViewItem) : "CardFileItem");
		FileList.ItemsPanel = (ItemsPanelTemplate)FindResource(view switch
		{
			"Icons" => "IconFilePanel",
			"Tiles" => "TileFilePanel",
			_ => "VerticalFilePanel"
		});
		// Outside Details view, horizontal scrolling is disabled so item panels are measured
		// against the viewport width.
		ScrollViewer.SetHorizontalScrollBarVisibility(FileList,
			details ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled);
		// Layout is updated first so containers for the new template exist before ScrollIntoView
		// looks for the first selected item.
		FileList.UpdateLayout();
		if (Selection.Length != 0) FileList.ScrollIntoView(Selection[0]);
	}

	private void SortChoiceChanged(object sender, SelectionChangedEventArgs e)
	{
		if (settingUp || SortChoice.SelectedIndex < 0) return;
		// The array sets the index mapping; for example, index 3 sorts by SortSize. The field is
		// also set because Navigate restores the column from it.
		SortColumn = sortColumn = new[] { "Name", "Modified", "Kind", "SortSize" }[SortChoice.SelectedIndex];
		ApplyFilter();
	}

	private void ReverseSortClick(object sender, RoutedEventArgs e)
	{
		// Each click toggles the direction, and ApplyFilter re-sorts the view with it.
		sortDirection = sortDirection == ListSortDirection.Ascending
			? ListSortDirection.Descending
			: ListSortDirection.Ascending;
		ApplyFilter();
	}

	public static string VersionLabel =>
		"Prism " + typeof(MainWindow).Assembly.GetName().Version.ToString(3);

	private void UpdateClick(object sender, RoutedEventArgs e) =>
		UpdateFlyout.Open(this, (FrameworkElement)sender);

	public bool IsBusy => isBusy;
	public bool IsReady => !isBusy;
	public bool InArchive => active.Location.InArchive;
	/// <summary>
	/// This stays false while busy, so the empty message does not flash during loading.
	/// </summary>
	public bool IsEmpty => Items.IsEmpty && !isBusy;
	public string EmptyMessage => search.Length > 0 ? "No matching items" : "This folder is empty";
	public string FolderTitle => active.Location.Title;
	public string ArchiveSummary
	{
		get
		{
			var listing = active.Archive;
			// The text is built once per listing object and cached in archiveDescriptions.
			// Directories are not counted. One entry with a negative size turns the size part into
			// "unpacked size unknown", for example "1,234 files · unpacked size unknown".
			return listing == null ? "" : archiveDescriptions.GetValue(listing, listing => new ArchiveDescription(
				$"{listing.Entries.Count(x => !x.IsDirectory):N0} files · {(listing.Entries.Any(x => x.Size < 0) ? "unpacked size unknown" : FileItem.FormatSize(listing.TotalSize) + " unpacked")}")).Text;
		}
	}
	public string Address { get => address; set { address = value; Changed(); } }

	public string Search
	{
		get => search;
		// Assigning the same value returns early, so ApplyFilter and the change notification are
		// skipped.
		set { if (search == value) return; search = value; Changed(); ApplyFilter(); }
	}

	public string Notice { get => notice; }
	public bool HasNotice => notice.Length > 0;
	public string NoticeAction => isBusy ? "Cancel" : "Dismiss";
	public Brush NoticeBrush => (Brush)FindResource(errorNotice ? "DangerBrush" : "TextBrush");
	public double ProgressValue { get; private set; }
	public bool ProgressIndeterminate { get; private set; }
	private FileItem[] Selection => selection;
	public bool CanBack => IsReady && active.HistoryIndex > 0;
	public bool CanForward => IsReady && active.HistoryIndex < active.History.Count - 1;
	/// <summary>
	/// Every Can property requires IsReady, so commands are disabled while Run is busy. Folder
	/// management is also blocked inside archives and on the virtual Home and This PC roots.
	/// </summary>
	public bool CanManageFolder => IsReady && !InArchive && active.Location.Path is not ("Home" or "This PC");
	/// <summary>
	/// Extraction is allowed inside an archive, or when exactly one selected item is an archive.
	/// </summary>
	public bool CanExtract => IsReady && (InArchive || Selection is [{ IsArchive: true }]);
	public bool CanCompress => IsReady && !InArchive && Selection.Length > 0 && active.Location.Path != "This PC";
	public bool CanCopy => IsReady && Selection.Length > 0;
	public bool CanRename => CanManageFolder && Selection.Length == 1;
	public bool CanDelete => CanManageFolder && Selection.Length > 0;
	public bool CanPreview => IsReady && Selection is [{ IsDirectory: false }];

	/// <summary>
	/// The size part appears only when no directory is selected. For example, 120 visible items
	/// with two selected files gives "120 items · 2 selected · " followed by their total size.
	/// </summary>
	public string Status =>
		$"{visibleCount:N0} items" +
		(Selection.Length > 0 ? $"   ·   {Selection.Length:N0} selected" +
		 (Selection.All(x => !x.IsDirectory) ? "   ·   " + FileItem.FormatSize(Selection.Sum(x => x.Size)) : "") : "");
	public string StatusRight => InArchive ? "Archive browsing" : "Local files";
	public string DetailName => Selection.Length <= 1 ? Selection.FirstOrDefault()?.Name ?? FolderTitle : $"{Selection.Length} items";
	public string DetailKind => Selection.Length <= 1 ? Selection.FirstOrDefault()?.Kind ?? (InArchive ? "Archive" : "Folder") : "Selection";
	/// <summary>
	/// Inside an archive, the entry path is prefixed with the archive path and " &gt; ". With no
	/// selection or several items, the folder address is shown.
	/// </summary>
	public string DetailPath => Selection.Length == 1
		? InArchive ? active.Location.ArchivePath + " > " + Selection[0].Path : Selection[0].Path
		: active.Location.Address;
	/// <summary>
	/// Any selected directory reduces the size text to a count, because directory sizes are not
	/// summed here.
	/// </summary>
	public string DetailSize => Selection.Any(x => x.IsDirectory)
		? $"{Selection.Length} selected item{(Selection.Length == 1 ? "" : "s")}"
		: Selection.Length == 0 ? $"{allItems.Count:N0} items" : FileItem.FormatSize(Selection.Sum(x => x.Size)) + " selected";
	public string DetailModified => Selection.Length == 1 ? Selection[0].ModifiedText : "";
	public string DetailGlyph => Selection.FirstOrDefault()?.Glyph ?? "\uE8B7";

	public string PreviewText => previewText;
	public bool HasPreview => previewText.Length > 0;

	public event PropertyChangedEventHandler PropertyChanged;
	private void Changed([CallerMemberName] string name = null) =>
		PropertyChanged?.Invoke(this, new(name));
	/// <summary>
	/// An empty property name makes WPF re-read every binding on this window.
	/// </summary>
	private void RefreshBindings() => Changed("");

	/// <summary>
	/// A cancellation caused by sizeLifetime ends startup without a message, and any other failure
	/// becomes an error notice. A close requested during startup is carried out once initializing
	/// is cleared.
	/// </summary>
	public async Task OpenInitial(string path)
	{
		initializing = true;
		try { await OpenInitialCore(path); }
		catch (OperationCanceledException) when (sizeLifetime.IsCancellationRequested) { }
		catch (Exception exception)
		{ ShowNotice("Startup could not finish: " + FriendlyError(exception), true); }
		finally
		{
			initializing = false;
			if (closeAfterWork) { exiting = true; Close(); }
		}
	}

	private async Task OpenInitialCore(string path)
	{
		await LoadIndex();
		// Each await is followed by a token check, so a cancelled sizeLifetime stops startup
		// before its next step.
		sizeLifetime.Token.ThrowIfCancellationRequested();
		await OpenCatalog();
		ObserveCatalog(false);
		sizeLifetime.Token.ThrowIfCancellationRequested();
		// Precedence: explicit command-line path, then reopen tabs, then Home.
		if (path == null && preferences.RestoreSession && !App.IsSmokeTest && preferences.SessionTabs is { Count: > 0 })
		{
			// suppressTabs is held true while Tabs is rebuilt and is reset before navigating. At
			// most 30 saved tabs are restored.
			suppressTabs = true;
			Tabs.Clear();
			foreach (var location in preferences.SessionTabs.Take(30))
			{
				var tab = new ExplorerTab();
				tab.SetLocation(location, true);
				Tabs.Add(tab);
			}
			active = Tabs[0];
			TabStrip.SelectedItem = active;
			suppressTabs = false;
			// history is false so restoring the session does not add a new history entry to the
			// first tab.
			await Navigate(active.Location, history: false);
		}
		else if (path != null && (Directory.Exists(path) || File.Exists(path))) await OpenPath(path);
		else await Navigate(new Location("Home", null, ""));
		sizeLifetime.Token.ThrowIfCancellationRequested();
		// Continue remembered sizing after the first screen is interactive.
		if (!App.IsSmokeTest && preferences.ResumeScans)
			QueueLocations(preferences.PendingScans.ToArray());
		await OfferScanSetup();
	}

	/// Runs one mutually exclusive file operation with cancellation and status UI.
	private async Task Run(string message, Func<CancellationToken, Task> action)
	{
		// A request made while busy is dropped, not queued, and any running preview is cancelled
		// first.
		if (isBusy) return;
		previewCancellation?.Cancel();
		// operationId is incremented so progress reports queued by an earlier operation are
		// ignored.
		isBusy = true; operationId++; errorNotice = false; notice = message;
		ProgressValue = 0; ProgressIndeterminate = true;
		using var cancellation = new CancellationTokenSource();
		workCancellation = cancellation;
		RefreshBindings();
		// The notice becomes "Done" only if the action left the starting message unchanged, so a
		// message set by the action itself is kept.
		try { await action(cancellation.Token); if (notice == message) notice = "Done"; }
		catch (OperationCanceledException) { notice = "Cancelled. Completed files are kept; unfinished files are removed."; }
		catch (Exception ex) { notice = FriendlyError(ex); errorNotice = true; }
		finally
		{ isBusy = false; workCancellation = null; ProgressIndeterminate = false; RefreshBindings(); if (closeAfterWork) Close(); }
	}

	private static string FriendlyError(Exception ex) => ex is UnauthorizedAccessException
		? "Access denied. Choose a folder you have permission to use."
		: ex.Message;

	/// Coalesce worker-thread progress into throttled dispatcher updates.
	private IProgress<WorkProgress> ProgressReporter()
	{
		// The reporter is bound to the operation that was current when it was created. Late
		// reports arriving after that operation ends, or after another starts, are discarded.
		var current = operationId;
		return new ThrottledProgress(p => Dispatcher.BeginInvoke(() =>
		{
			if (!isBusy || operationId != current) return;
			// A report with a Total of zero or less switches the bar to indeterminate.
			notice = p.Message; ProgressValue = p.Percent; ProgressIndeterminate = p.Total <= 0;
			Changed(nameof(Notice)); Changed(nameof(ProgressValue)); Changed(nameof(ProgressIndeterminate));
		}));
	}

	/// Resolves a location away from the UI thread, then publishes it as one
	/// indivisible history change. Slow disks cannot mix old and new contents.
	private async Task Navigate(Location location, bool history = true, bool refresh = false)
	{
		// Navigation requested while another operation runs is dropped, because Run would refuse
		// it anyway.
		if (isBusy) return;
		ResetDetailsWork();
		// Refresh clears the cached folder index only for real directories, not for archive
		// locations or virtual roots.
		if (refresh && !location.InArchive && Directory.Exists(location.Path))
			folderIndex.Invalidate(location.Path);
		await Run("Opening folder…", async token =>
		{
			var warnings = new List<string>();
			// One reporter for the whole listing, so its throttle lets reports through.
			var progress = ProgressReporter();
			// Hidden items are filtered only for real folders; archive entries and the Home and
			// This PC roots are always shown in full.
			var items = await Task.Run(() => archives.List(location, progress.Report)
				.Entries.Where(e => preferences.ShowHidden || location.InArchive || location.Path is "Home" or "This PC" || !IsHidden(e.Path))
				.Select(e => new FileItem(location, e)).ToArray(), token);
			// The tab keeps the whole archive's listing (for its summary, passwords and sizes);
			// it is read once per archive.
			string? password = active.Password;
			// The tab's listing is reused when it belongs to the same archive. Otherwise the
			// archive is listed again with the tab's stored password.
			var archive = !location.InArchive ? null : active.Archive is { } open && open.Path == location.ArchivePath ? open
				: await Task.Run(() => archives.List(location.ArchivePath!, password, token), token);
			// All state changes happen in one dispatcher call, so bindings never see the new items
			// mixed with the old location.
			Dispatcher.Invoke(() =>
			{
				if (history) active.Navigate(location);
				else active.SetLocation(location, false);
				active.Archive = archive;
				allItems = items;
				Items = System.Windows.Data.CollectionViewSource.GetDefaultView(allItems);
				BuildBreadcrumbs();
				Address = active.Location.Address;
				// With OriginalOrder set, the sort column is cleared; otherwise the remembered
				// column is restored.
				SortColumn = preferences.OriginalOrder ? "" : sortColumn;
				ApplyFolderSizes();
				ApplyFilter();
				ForbiddenSizeRoots = warnings;
			});
		});
	}
}
