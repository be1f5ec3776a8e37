using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prism.Core;

/// <summary>
/// One entry of the explorer's folder-scan queue: a folder on disk, or a folder inside an archive
/// (Path is then the inner folder and ArchivePath the archive file). State runs Queued, Scanning
/// (or Stopping), then Completed, Partial, Stopped or Unavailable; Completion is set when the job
/// leaves the queue. Diagnostics keeps the items the scan skipped.
/// </summary>
public sealed class FolderScanJob : INotifyPropertyChanged
{
    private static long order;
    private string state = "Queued", message = "Waiting for the current scan";
    private FolderSizeResult? progress;

    public FolderScanJob(string path, ArchiveListing? archive)
    {
        Path = path;
        Archive = archive;
        ArchivePath = archive?.Path;
    }

    public string Path { get; }
    public string? ArchivePath { get; }
    /// <summary>The listing measured for an archive job; dropped once the job is done.</summary>
    public ArchiveListing? Archive { get; set; }
    /// <summary>Read every folder again instead of reusing up-to-date sizes.</summary>
    public bool Force { get; init; }
    /// <summary>Queue order: earlier jobs first.</summary>
    public long SortOrder { get; } = Interlocked.Increment(ref order);
    public ConcurrentQueue<(string Path, string Reason)> Diagnostics { get; } = new();
    public TaskCompletionSource Completion { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public string State => state;
    public string Message => message;
    public bool IsPending => state is "Queued" or "Scanning" or "Stopping";
    public bool IsScanning => state == "Scanning";

    /// <summary>The folder's name ("C:\" for a drive; the archive's name for its root).</summary>
    public string DisplayName => (ArchivePath is null ? System.IO.Path.GetFileName(System.IO.Path.TrimEndingDirectorySeparator(Path)) : Path.TrimEnd('/').Split('/')[^1]) is { Length: > 0 } name
        ? name : ArchivePath is null ? Path : System.IO.Path.GetFileName(ArchivePath);
    public string Title => ArchivePath is null ? Path : Path.Length == 0 ? ArchivePath : ArchivePath + " > " + Path;

    /// <summary>The running totals, then the final result.</summary>
    public FolderSizeResult? Progress
    {
        get => progress;
        set { progress = value; Changed(); }
    }

    public void Update(string state, string message)
    {
        this.state = state;
        this.message = message;
        Changed(nameof(State));
        Changed(nameof(Message));
        Changed(nameof(IsPending));
        Changed(nameof(IsScanning));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void Changed([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new(name));
}
