namespace Prism.Core;

/// <summary>
/// A folder inside an archive, as the explorer keys archive sizes: '/' separators and one trailing
/// slash ("a/b/"); Empty is the archive root, and also stands for folders on disk.
/// </summary>
public sealed record ArchivePath(string Value)
{
    public static ArchivePath Empty { get; } = new("");

    public override string ToString() => Value;
}
