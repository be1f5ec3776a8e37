namespace Prism.Core;

/// <summary>
/// Keeps names typed by the user or read from an archive inside the folder they are meant for,
/// and refuses to work through links.
/// </summary>
public static class PathSafety
{
    /// <summary>
    /// The path of <paramref name="name"/> directly inside <paramref name="folder"/>; a name with a
    /// separator, a drive, "." or ".." is refused.
    /// </summary>
    public static string ChildName(string folder, string name)
    {
        var parent = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        var path = Path.GetFullPath(Path.Combine(parent, name));
        if (string.IsNullOrWhiteSpace(name) || !string.Equals(Path.GetDirectoryName(path), parent, StringComparison.Ordinal))
            throw new ArgumentException($"\"{name}\" is not a valid name inside {parent}.");
        return path;
    }

    /// <summary>Throws when the file or folder at the path is a link (reparse point).</summary>
    public static void RejectReparsePoints(string path)
    {
        if ((File.Exists(path) || Directory.Exists(path)) && File.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint))
            throw new IOException($"{path} is a link. Prism does not write or delete through links.");
    }

    /// <summary>
    /// An archive entry's path ("a/b/c.txt") under the destination, one checked name at a time, so
    /// no entry lands outside it, not even through a link already inside the destination.
    /// </summary>
    internal static string Inside(string destination, string relative)
    {
        var path = destination;
        try
        {
            foreach (var part in relative.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                path = ChildName(path, part);
                RejectReparsePoints(path);
            }
        }
        catch (ArgumentException)
        {
            throw new IOException($"The entry \"{relative}\" would be written outside the destination and was refused.");
        }
        return path;
    }
}
