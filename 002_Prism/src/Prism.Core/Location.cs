using System.Text.Json.Serialization;

namespace Prism.Core;

/// <summary>
/// A place the explorer shows: a folder, the "Home" or "This PC" views, or a folder inside an
/// archive. For an archive location Path is the folder that holds the archive, ArchivePath the
/// archive file and Prefix the inner folder ("" for the root, otherwise "a/b/").
/// </summary>
public sealed record Location(string Path, string? ArchivePath = null, string Prefix = "")
{
    [JsonIgnore] public bool InArchive => ArchivePath is not null;

    [JsonIgnore]
    public string Title => InArchive
        ? Prefix.Length > 0 ? Prefix.TrimEnd('/').Split('/')[^1] : System.IO.Path.GetFileName(ArchivePath)!
        : System.IO.Path.GetFileName(System.IO.Path.TrimEndingDirectorySeparator(Path)) is { Length: > 0 } name ? name : Path;

    /// <summary>The text of the address bar; "archive > inner/folder/" inside an archive.</summary>
    [JsonIgnore]
    public string Address => !InArchive ? Path : Prefix.Length == 0 ? ArchivePath! : ArchivePath + " > " + Prefix;
}
