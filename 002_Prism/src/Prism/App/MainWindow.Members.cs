using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Prism.Core;
using RenteVan.Desktop;

namespace Prism.App;

/// <summary>The window's state, its constructor, and the members its other parts call.</summary>
public partial class MainWindow
{
    private ExplorerTab active;
    private readonly AppPreferences preferences;
    internal AppPreferences Preferences => preferences;
    private IReadOnlyList<FileItem> allItems = [];
    private FileItem[] selection = [];
    private bool isBusy, errorNotice, settingUp, initializing, closeAfterWork, exiting, suppressTabs, preserveStartupSession;
    private bool savingOnClose, persistenceClosed, sizesClosed, explainedTray, scanPumpRunning, launching, filePumpRunning, dragging;
    private bool previewLoading, mediaReady;
    private int operationId, visibleCount, sizeDispatchPending, clipboardRevision, pdfPage, pdfPages;
    private string search = "", notice = "", address = "", catalogError = "", previewText = "", previewCaption = "";
    private string folderSizeText = "", folderSizeCaption = "", scanMode = "Balanced";
    private string sortColumn = "Name";
    private ListSortDirection sortDirection = ListSortDirection.Ascending;
    /// <summary>The column the shown listing is sorted by: "" keeps a folder's original order.</summary>
    private string SortColumn { get; set; } = "Name";
    private IReadOnlyList<string> ForbiddenSizeRoots { get; set; } = [];

    private readonly ArchiveService archives = new();
    private readonly ArchiveTransfer archiveTransfer = new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prism", "Transfer"));
    private readonly FileClipboard clipboard = new();
    private readonly FolderSizeIndex folderIndex = new();
    private readonly PreviewCache previewCache = new();
    private readonly ConditionalWeakTable<ArchiveListing, Dictionary<string, FolderSizeSnapshot>> archiveSizes = new();
    private readonly ConditionalWeakTable<ArchiveListing, ArchiveDescription> archiveDescriptions = new();
    private readonly Queue<LaunchRequest> launchRequests = new();
    private readonly CancellationTokenSource sizeLifetime = new();
    private readonly SemaphoreSlim sizeGate = new(1, 1), previewGate = new(1, 1);
    private readonly DispatcherTimer sizeUpdateTimer = new() { Interval = TimeSpan.FromMilliseconds(750) };
    private readonly Stopwatch checkpointClock = Stopwatch.StartNew(), scanSlice = Stopwatch.StartNew();
    private TrayService? tray;
    private CancellationTokenSource? workCancellation, previewCancellation, searchCancellation, sizeCancellation;
    private Task? previewTask, folderSizeTask, folderUpdateTask, scanSetupLoad;
    private FolderScanJob? currentScan;
    private BitmapSource? previewImage;
    private string? mediaFolder;
    private Point dragStart;
    private GridView? detailsView;

    public MainWindow(AppPreferences preferences)
    {
        this.preferences = preferences;
        active = new ExplorerTab();
        Tabs.Add(active);
        Items = CollectionViewSource.GetDefaultView(allItems);
        ThemeManager.Apply();
        settingUp = true;
        InitializeComponent();
        DataContext = this;
        TabStrip.SelectedItem = active;
        Places.Add(new("Home", "Home", "\uE80F"));
        Places.Add(new("This PC", "This PC", "\uE7F8"));
        AddPlace("Desktop", Environment.SpecialFolder.DesktopDirectory, "\uE8FC");
        AddPlace("Documents", Environment.SpecialFolder.MyDocuments, "\uE8A5");
        AddPlace("Pictures", Environment.SpecialFolder.MyPictures, "\uEB9F");
        AddPlace("Music", Environment.SpecialFolder.MyMusic, "\uEC4F");
        AddPlace("Videos", Environment.SpecialFolder.MyVideos, "\uE714");
        RebuildFavorites();
        ViewChoice.SelectedItem = preferences.ViewStyle;
        SortChoice.SelectedIndex = 0;
        ThemeChoice.SelectedIndex = preferences.Theme switch { "Light" => 1, "Dark" => 2, _ => 0 };
        if (FindName("Theme" + preferences.Theme) is RadioButton theme) theme.IsChecked = true;
        foreach (var accent in AccentChoices.Children.OfType<RadioButton>()) accent.IsChecked = Equals(accent.Tag, preferences.Accent);
        HiddenChoice.IsChecked = preferences.ShowHidden;
        DetailChoice.IsChecked = preferences.ShowDetails;
        DestinationChoice.IsChecked = preferences.OpenDestination;
        AutoPreviewChoice.IsChecked = preferences.AutoPreview;
        LimitBox.Text = preferences.ExtractionLimitGb.ToString(CultureInfo.CurrentCulture);
        RestoreSessionChoice.IsChecked = preferences.RestoreSession;
        ResumeScansChoice.IsChecked = preferences.ResumeScans;
        ThumbnailChoice.IsChecked = preferences.Thumbnails;
        IndexDuringScansChoice.IsChecked = preferences.IndexDuringScans;
        ScanModeChoice.SelectedItem = preferences.ScanMode;
        DetailsColumn.Width = preferences.ShowDetails ? new GridLength(320) : new GridLength(0);
        ApplyView();
        settingUp = false;
        StartFolderSizes();
        ConfigureScanPacing();
        StartTray();
        if (!App.IsSmokeTest) WindowBounds.Track(this);
    }

    /// <summary>Ends size tracking for good: scans stop, the timer and the index's watchers go.</summary>
    private void StopFolderSizes()
    {
        if (sizesClosed) return;
        StopAllScans();
        sizesClosed = true;
        sizeLifetime.Cancel();
        sizeCancellation?.Cancel();
        sizeUpdateTimer.Stop();
        folderIndex.ChangesPending -= FolderChangesPending;
        folderIndex.Dispose();
    }

    private void SelectPathSingle(FileItem item)
    {
        FileList.SelectedItems.Clear();
        FileList.SelectedItem = item;
        FileList.ScrollIntoView(item);
    }

    /// <summary>Opens a folder on disk; false when it is gone or the navigation didn't land there.</summary>
    private async Task<bool> NavigateTarget(string path)
    {
        if (!Directory.Exists(path)) { ShowNotice("That folder is no longer available: " + path, true); return false; }
        await Navigate(new Location(path));
        return string.Equals(active.Location.Path, path, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Moves each item back from Target (where it is now) to Source (its original path) when it is
    /// still at Target and nothing has taken Source; returns the paths restored.
    /// </summary>
    private static string[] RestoreSources(IEnumerable<(string Source, string Target)> pairs)
    {
        var restored = new List<string>();
        foreach (var (source, target) in pairs)
        {
            if (string.Equals(source, target, StringComparison.Ordinal) || !(File.Exists(target) || Directory.Exists(target))
                || File.Exists(source) || Directory.Exists(source)) continue;
            try
            {
                if (Directory.Exists(target)) Directory.Move(target, source); else File.Move(target, source);
                restored.Add(source);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
        }
        return restored.ToArray();
    }

    /// <summary>A breadcrumb's button, by mouse or keyboard, opens the crumb's location.</summary>
    private void CrumbClick(object sender, RoutedEventArgs e) => NavigateTabCrumb(sender, null!);

    private static bool IsHidden(string path)
    {
        try { return (File.GetAttributes(path) & FileAttributes.Hidden) != 0; }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException) { return false; }
    }

    /// <summary>Screenshots of the self-test show English input whatever the machine's keyboard.</summary>
    private static void ApplyInputLanguageForSmokeTest(Window window) =>
        InputLanguageManager.SetInputLanguage(window, CultureInfo.GetCultureInfo("en-US"));
}
