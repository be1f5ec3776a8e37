namespace Prism.Core;

/// <summary>
/// The folders and drives the explorer scans: full paths without a trailing separator (a drive
/// root keeps its own), compared without regard to case.
/// </summary>
public static class ScanLocations
{
    /// <summary>The full form of a typed path; ArgumentException when it is empty or relative.</summary>
    public static string Normalize(string path)
    {
        path = path.Trim().Trim('"');
        if (path.Length == 0) throw new ArgumentException("Enter a folder path.");
        if (!Path.IsPathFullyQualified(path)) throw new ArgumentException($"Enter a full folder path, such as a drive or a folder on it: {path}");
        return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
    }

    /// <summary>The locations in their order, each normalized once, without those another one holds.</summary>
    public static string[] Combine(IEnumerable<string> paths)
    {
        var result = new List<string>();
        foreach (var path in paths.Select(Normalize))
        {
            if (result.Any(x => Contains(x, path))) continue;
            result.RemoveAll(x => Contains(path, x));
            result.Add(path);
        }
        return [.. result];
    }

    /// <summary>Whether path is folder itself or lies under it ("C:\a" holds "C:\a\b", not "C:\ab").</summary>
    public static bool Contains(string folder, string path)
    {
        folder = Path.TrimEndingDirectorySeparator(folder);
        path = Path.TrimEndingDirectorySeparator(path);
        if (!path.StartsWith(folder, StringComparison.OrdinalIgnoreCase)) return false;
        return path.Length == folder.Length || Path.EndsInDirectorySeparator(folder)
            || path[folder.Length] == Path.DirectorySeparatorChar || path[folder.Length] == Path.AltDirectorySeparatorChar;
    }
}
