/*
 * Copies files into a per-domain archive folder. The folder sits under the given archive base
 * directory or, when that is blank, under a .archive folder inside the save directory.
 */
namespace PRISM.Services;

public static class ArchiveService
{
    public static string GetArchiveFolder(string saveDir, string domain, string? archiveBaseDir = null)
    {
        var baseDir = !string.IsNullOrWhiteSpace(archiveBaseDir)
            ? archiveBaseDir
            : System.IO.Path.Combine(saveDir, ".archive");
        return System.IO.Path.Combine(baseDir, SanitizeName(domain));
    }

    public static string? Archive(string saveDir, string domain, IEnumerable<string> filePaths,
        string? archiveBaseDir = null)
    {
        // With neither directory usable there is nowhere to archive, so null is returned and
        // nothing is copied.
        if (string.IsNullOrWhiteSpace(archiveBaseDir) && string.IsNullOrWhiteSpace(saveDir)) return null;
        var folder = GetArchiveFolder(saveDir ?? "", domain, archiveBaseDir);
        System.IO.Directory.CreateDirectory(folder);
        foreach (var src in filePaths)
        {
            // Missing source files are skipped silently, and an archived copy with the same file
            // name is overwritten.
            if (!System.IO.File.Exists(src)) continue;
            var dest = System.IO.Path.Combine(folder, System.IO.Path.GetFileName(src));
            System.IO.File.Copy(src, dest, overwrite: true);
        }
        return folder;
    }

    public static string SanitizeName(string name)
    {
        var invalid = System.IO.Path.GetInvalidFileNameChars();
        // Each invalid file-name character becomes an underscore and outer dots are trimmed, so
        // "a/b." becomes "a_b".
        return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim('.');
    }
}
