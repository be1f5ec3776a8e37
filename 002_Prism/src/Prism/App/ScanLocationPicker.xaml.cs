/*
 * Code-behind for a control bound to a ScanSetupModel, plus that model and its item type. The add
 * button and Enter in the folder box both go through model.AddFolder, and remove buttons find
 * their option through Tag. Load fills Folders from preferences, probes drives A–Z on a pool
 * thread, then adds them after the await. Save writes selections back. IsLoading and IsReady
 * always notify together.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Core;
using Windows.Storage.Pickers;

namespace Prism.App;

public partial class ScanLocationPicker : UserControl
{
    public ScanLocationPicker()
    {
        InitializeComponent();
    }

    private void AddFolder(object sender, System.Windows.RoutedEventArgs e)
    {
        if (DataContext is ScanSetupModel model)
            model.AddFolder(model.FolderPath);
    }

    private void FolderKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
            return;
        // Marking Enter handled keeps it from routing further once it has added the folder.
        e.Handled = true;
        AddFolder(sender, e);
    }

    private void RemoveFolder(object sender, System.Windows.RoutedEventArgs e)
    {
        if (DataContext is ScanSetupModel model && sender is Button { Tag: ScanLocationOption option })
            model.Folders.Remove(option);
    }

    private void BrowseFolder(object sender, System.Windows.RoutedEventArgs e)
    {
        if (DataContext is not ScanSetupModel model)
            return;
        // Each chosen folder passes through AddFolder, so the 32-folder cap, normalizing and
        // duplicate handling all apply.
        var dialog = new Microsoft.Win32.OpenFolderDialog { Title = "Choose folders to scan", Multiselect = true };
        if (dialog.ShowDialog(System.Windows.Window.GetWindow(this)) == true)
            foreach (var folder in dialog.FolderNames)
                model.AddFolder(folder);
    }
}

/// <summary>
/// One drive or folder row; Path identifies it and only IsSelected changes, notifying on every set,
/// even an unchanged one.
/// </summary>
public sealed class ScanLocationOption : INotifyPropertyChanged
{
    private bool isSelected;

    public ScanLocationOption(string path, string title, string description, bool selected)
    {
        isSelected = selected;
        Path = path;
        Title = title;
        Description = description;
    }

    public string Path { get; }
    public string Title { get; }
    public string Description { get; }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}

public sealed class ScanSetupModel : INotifyPropertyChanged
{
    public System.Collections.ObjectModel.ObservableCollection<ScanLocationOption> Drives { get; } = [];
    public System.Collections.ObjectModel.ObservableCollection<ScanLocationOption> Folders { get; } = [];
    private string folderPath = "";
    public string FolderPath { get => folderPath; set { folderPath = value; Changed(); } }
    private string message = "Detecting drives…";
    public string Message { get => message; set { message = value; Changed(); } }
    private bool loading = true;
    public bool IsLoading
    {
        get => loading;
        // IsReady is derived from loading, so both names are raised.
        private set { loading = value; Changed(); Changed(nameof(IsReady)); }
    }
    public bool IsReady => !loading;
    private bool onLaunch;
    public bool ScanOnLaunch { get => onLaunch; set { onLaunch = value; Changed(); } }
    private bool keepRunning;
    public bool KeepRunningInTray { get => keepRunning; set { keepRunning = value; Changed(); } }
    public event PropertyChangedEventHandler? PropertyChanged;
    private void Changed([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    internal void LoadFailed(string message)
    {
        IsLoading = false;
        Message = message;
    }

    public async Task Load(AppPreferences preferences)
    {
        ScanOnLaunch = preferences.ScanOnLaunch;
        // Before setup has ever been completed, KeepRunningInTray starts true whatever the stored
        // value.
        KeepRunningInTray = !preferences.ScanSetupCompleted || preferences.KeepRunningInTray;
        foreach (var folder in preferences.ScanFolders)
            Folders.Add(new ScanLocationOption(folder, folder, "Folder", !preferences.DisabledScanFolders.Contains(folder, StringComparer.OrdinalIgnoreCase)));
        // DriveInfo calls can block on slow drives, so probing runs on the thread pool and the
        // collection is only touched after the await.
        var detected = await Task.Run(() =>
        {
            var detected = new List<ScanLocationOption>();
            var selected = new HashSet<string>(preferences.ScanDrives, StringComparer.OrdinalIgnoreCase);
            // Every letter is tried; a drive that throws IOException is skipped.
            for (var drive = 'A'; drive <= 'Z'; drive++)
            {
                var path = drive + @":\";
                try
                {
                    var info = new DriveInfo(path);
                    if (info.IsReady)
                        detected.Add(new(path, $"{path}  {info.VolumeLabel}", $"{FileItem.FormatSize(info.TotalSize)} total · {info.DriveType}", selected.Contains(path)));
                }
                catch (IOException)
                {
                }
            }

            return detected;
        });
        foreach (var drive in detected)
            Drives.Add(drive);
        // Saved drives not found now, such as an unplugged E:\, stay listed and selected as
        // disconnected so that Save keeps them.
        foreach (var drive in preferences.ScanDrives.Where(path => !Drives.Any(d => d.Path.Equals(path, StringComparison.OrdinalIgnoreCase))))
            Drives.Add(new(drive, drive, "Disconnected drive", true));
        IsLoading = false;
        Message = "";
    }

    /// <summary>
    /// Normalizes the path and either reselects an existing match or appends a new selected row;
    /// errors become Message instead of propagating. The 32 limit is checked before the duplicate
    /// lookup, so with 32 folders even re-adding an existing one fails.
    /// </summary>
    public void AddFolder(string path)
    {
        try
        {
            path = ScanLocations.Normalize(path);
            if (Folders.Count >= 32) throw new ArgumentException("You can add up to 32 folders.");
            var existing = Folders.FirstOrDefault(item => item.Path.Equals(path, StringComparison.OrdinalIgnoreCase));
            if (existing is not null) existing.IsSelected = true;
            else Folders.Add(new ScanLocationOption(path, path, "Folder", true));
            FolderPath = "";
            Message = "";
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or IOException)
        {
            Message = exception.Message;
        }
    }

    public string[] SelectedRoots() =>
        ScanLocations.Combine(Drives.Concat(Folders).Where(x => x.IsSelected).Select(x => x.Path));

    public void Save(AppPreferences preferences)
    {
        // The result is discarded; running it first means an exception from Combine leaves
        // preferences untouched.
        SelectedRoots();
        preferences.ScanDrives = Drives.Where(x => x.IsSelected).Select(x => x.Path).ToList();
        // All folders are stored, and unselected ones are also listed as disabled so Load can
        // restore them unselected; only selected drives are stored.
        preferences.ScanFolders = Folders.Select(x => x.Path).ToList();
        preferences.DisabledScanFolders = Folders.Where(x => !x.IsSelected).Select(x => x.Path).ToList();
        preferences.ScanOnLaunch = ScanOnLaunch;
        preferences.KeepRunningInTray = KeepRunningInTray;
        preferences.ScanSetupCompleted = true;
    }
}
