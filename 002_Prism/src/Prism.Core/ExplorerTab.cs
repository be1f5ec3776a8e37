using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prism.Core;

/// <summary>
/// One browser tab: its location, its back/forward history, and the listing and password of the
/// archive it shows. Moving to another archive forgets the previous archive's listing and password.
/// </summary>
public sealed class ExplorerTab : INotifyPropertyChanged
{
    private readonly List<Location> history = [];
    private Location location = new("Home");
    private int historyIndex = -1;

    public Location Location
    {
        get => location;
        private set
        {
            if (value.ArchivePath != location.ArchivePath) { Archive = null; Password = null; }
            location = value;
            Changed(); Changed(nameof(Title));
        }
    }

    public IReadOnlyList<Location> History => history;
    public int HistoryIndex { get => historyIndex; set { historyIndex = value; Changed(); } }
    public string Title => Location.Title;
    public ArchiveListing? Archive { get; set; }
    public string? Password { get; set; }

    /// <summary>Opens a new location: forward entries are dropped and the location is appended.</summary>
    public void Navigate(Location value)
    {
        if (historyIndex >= 0 && historyIndex < history.Count && history[historyIndex] == value) { Location = value; return; }
        history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
        history.Add(value);
        HistoryIndex = history.Count - 1;
        Location = value;
    }

    /// <summary>
    /// Sets the location without recording a step; with resetHistory the history restarts at it
    /// (a restored tab).
    /// </summary>
    public void SetLocation(Location value, bool resetHistory)
    {
        if (resetHistory) { history.Clear(); history.Add(value); HistoryIndex = 0; }
        Location = value;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void Changed([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new(name));
}
