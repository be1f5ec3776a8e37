/*
 * Holds application-wide state shared by the view models: the save directory, archive settings
 * persisted through AppSettings, and the paths of the most recently generated files. The Has*
 * properties are computed on read, and the generated change hooks raise their notifications
 * whenever the underlying path changes.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using PRISM.Services;

namespace PRISM.ViewModels;

public sealed partial class MainViewModel : ObservableObject
{
    [ObservableProperty] private string _saveDirectory;
    [ObservableProperty] private bool _archiveEnabled;
    [ObservableProperty] private string _archiveDirectory;
    [ObservableProperty] private bool _neverShowAdvancedWarning;
    [ObservableProperty] private string _lastGeneratedKeyPath;
    [ObservableProperty] private string _lastGeneratedCsrPath;
    [ObservableProperty] private string _lastGeneratedChainPath;
    [ObservableProperty] private string _lastGeneratedPfxPath;
    [ObservableProperty] private string _lastGeneratedCsrCommonName;
    [ObservableProperty] private string _pendingCertForChainBuilder;

    public MainViewModel()
    {
        var archiveEnabledStr = AppSettings.Get("archiveEnabled");
        // A missing setting (null) means archiving is on; any stored value other than "true" turns
        // it off.
        ArchiveEnabled = archiveEnabledStr == null || archiveEnabledStr == "true";
        ArchiveDirectory = AppSettings.Get("archiveDirectory");
    }

    public bool HasSaveDirectory => !string.IsNullOrEmpty(SaveDirectory);
    /// <summary>
    /// True only if a path is set and the file still exists on disk when the property is read.
    /// </summary>
    public bool HasKey => !string.IsNullOrEmpty(LastGeneratedKeyPath) && File.Exists(LastGeneratedKeyPath);
    public bool HasChain => !string.IsNullOrEmpty(LastGeneratedChainPath) && File.Exists(LastGeneratedChainPath);
    public bool HasPfx => !string.IsNullOrEmpty(LastGeneratedPfxPath) && File.Exists(LastGeneratedPfxPath);

    partial void OnSaveDirectoryChanged(string value)
    {
        OnPropertyChanged(nameof(HasSaveDirectory));
    }

    partial void OnArchiveEnabledChanged(bool value)
    {
        // Written as "true"/"false" to match the parsing in the constructor, whose assignment can
        // write the loaded value straight back.
        AppSettings.Set("archiveEnabled", value ? "true" : "false");
    }

    partial void OnArchiveDirectoryChanged(string value)
    {
        AppSettings.Set("archiveDirectory", value);
    }

    partial void OnLastGeneratedKeyPathChanged(string value)
    {
        OnPropertyChanged(nameof(HasKey));
    }

    partial void OnLastGeneratedChainPathChanged(string value)
    {
        OnPropertyChanged(nameof(HasChain));
    }

    partial void OnLastGeneratedPfxPathChanged(string value)
    {
        OnPropertyChanged(nameof(HasPfx));
    }
}
