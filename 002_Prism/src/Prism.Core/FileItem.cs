using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prism.Core;

/// <summary>
/// One row of the explorer's file list: a file or folder on disk, a drive or known folder in the
/// Home and This PC views, or an entry of an archive (Path is then the inner path, folders with a
/// trailing slash).
/// </summary>
public sealed class FileItem : INotifyPropertyChanged
{
    public FileItem(string name, string path, bool isDirectory, long size, DateTime? modified, bool isArchive, bool encrypted)
    {
        Name = name; Path = path; IsDirectory = isDirectory; Size = size; Modified = modified;
        IsArchive = isArchive; Encrypted = encrypted;
    }

    public FileItem(Location location, ArchiveEntry entry)
        : this(NameOf(location, entry.Path), entry.Path, entry.IsDirectory, entry.Size, entry.Modified,
            !entry.IsDirectory && ArchiveService.IsSupported(entry.Path), entry.Encrypted) { }

    public string Name { get; }
    public string Path { get; }
    public bool IsDirectory { get; }
    public bool IsArchive { get; }
    public bool Encrypted { get; }
    public long Size { get; }
    public DateTime? Modified { get; }

    /// <summary>Lower-case extension with its dot, "" for folders.</summary>
    public string Extension => IsDirectory ? "" : System.IO.Path.GetExtension(Name).ToLowerInvariant();

    /// <summary>The size column's sort key: a folder's measured total, or -1 while it is unknown.</summary>
    public long SortSize => IsDirectory ? FolderBytes ?? -1 : Size;
    public string SizeText => IsDirectory ? FolderBytes is { } bytes ? FormatSize(bytes) : "—" : Size < 0 ? "" : FormatSize(Size);
    public string Kind => IsDirectory ? "Folder"
        : Extension.Length == 0 ? "File"
        : Extension.TrimStart('.').ToUpperInvariant() + (IsArchive ? " archive" : " file");
    /// <summary>Times of unspecified kind (ZIP stores local times) are shown as they are.</summary>
    public string ModifiedText => Modified is { } value ? (value.Kind == DateTimeKind.Unspecified ? value : value.ToLocalTime()).ToString("g") : "";
    public string Glyph => IsDirectory ? "\uE8B7" : Encrypted ? "\uE72E" : IsArchive ? "\uF012" : "\uE8A5";

    /// <summary>The measured size of a folder row, or null while unknown.</summary>
    public FolderSizeSnapshot? FolderSize { get; private set; }
    private long? FolderBytes => FolderSize?.Result.Bytes;

    public void SetFolderSize(FolderSizeSnapshot? value)
    {
        FolderSize = value;
        Changed(nameof(FolderSize)); Changed(nameof(SortSize)); Changed(nameof(SizeText));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void Changed([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new(name));

    /// <summary>1,536 bytes give "1.5 KB"; units step by 1024.</summary>
    public static string FormatSize(long bytes)
    {
        if (bytes < 1024) return bytes == 1 ? "1 byte" : $"{bytes:N0} bytes";
        string[] units = ["KB", "MB", "GB", "TB", "PB", "EB"];
        double value = bytes;
        var unit = -1;
        while (value >= 1024 && unit < units.Length - 1) { value /= 1024; unit++; }
        return $"{value:0.##} {units[unit]}";
    }

    private static string NameOf(Location location, string path)
    {
        if (location.InArchive) return path.TrimEnd('/').Split('/')[^1];
        var name = System.IO.Path.GetFileName(System.IO.Path.TrimEndingDirectorySeparator(path));
        return name.Length > 0 ? name : path;
    }
}
