/*
 * Checks an appcast XML feed for a newer release and downloads the installer to disk with progress
 * reporting. CheckAsync fetches the feed, takes the first item's version string and compares it
 * with the running version through IsNewer. When the feed is newer, it builds an installer URL
 * from the download base. GetDefaultUpdatePath gives a local-app-data target file with the same
 * naming, and DownloadUpdateAsync streams the URL into it. One shared HttpClient serves both
 * requests.
 */
using System.Net.Http;
using System.Xml.Linq;

namespace PRISM.Services;

public record UpdateInfo(string Version, string DownloadUrl);

public static class UpdateService
{
    private const string AppcastUrl =
        "https://updates.example/appcast-windows.xml";
    private const string R2Base =
        "https://downloads.example";

    // AppSettings values "updateAppcastUrl" and "updateDownloadBaseUrl" override the two addresses.
    private static string AppcastAddress  => AppSettings.Get("updateAppcastUrl") ?? AppcastUrl;
    /// <summary>
    /// A trailing slash is trimmed so the URL built in CheckAsync has exactly one separator:
    /// "base/" becomes "base/PRISM-Windows-V…".
    /// </summary>
    private static string DownloadAddress => (AppSettings.Get("updateDownloadBaseUrl") ?? R2Base).TrimEnd('/');

    /// <summary>
    /// A single static client reused for the feed and the installer, with a long timeout to allow
    /// large downloads.
    /// </summary>
    private static readonly HttpClient Http = new()
    {
        Timeout = TimeSpan.FromMinutes(10)
    };

    public static async Task<UpdateInfo?> CheckAsync()
    {
        // Network, HTTP and XML errors all yield null, the same result as "no update available".
        try
        {
            var xml    = await Http.GetStringAsync(AppcastAddress).ConfigureAwait(false);
            var doc    = XDocument.Parse(xml);
            var sparkle = (XNamespace)"http://www.andymatuschak.org/xml-namespaces/sparkle";

            // Takes the first item, in document order, that carries a shortVersionString in the
            // sparkle namespace; items without one are passed over.
            var latestVersion = doc.Descendants("item")
                .Select(item => item.Element(sparkle + "shortVersionString")?.Value)
                .FirstOrDefault(v => v is not null);

            if (latestVersion is null) return null;

            if (!IsNewer(latestVersion, AppInfo.Version)) return null;

            return new UpdateInfo(
                Version:     latestVersion,
                DownloadUrl: $"{DownloadAddress}/PRISM-Windows-V{latestVersion}.exe");
        }
        catch { return null; }
    }

    public static async Task DownloadUpdateAsync(
        string url,
        string destinationPath,
        IProgress<double>? progress = null,
        CancellationToken ct = default)
    {
        // ResponseHeadersRead lets the body be streamed rather than buffered, and
        // EnsureSuccessStatusCode throws before the destination file is created.
        using var response = await Http.GetAsync(url,
            HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var totalBytes = response.Content.Headers.ContentLength;
        await using var inStream  = await response.Content.ReadAsStreamAsync(ct)
                                                  .ConfigureAwait(false);
        // FileMode.Create truncates any existing file at the path, and the final true opens it for
        // asynchronous I/O.
        await using var outStream = new FileStream(
            destinationPath, FileMode.Create, FileAccess.Write,
            FileShare.None, 81920, true);

        var buffer    = new byte[81920];
        long downloaded = 0;
        int  read;
        while ((read = await inStream.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
        {
            await outStream.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
            downloaded += read;
            // ContentLength is null when the server omits it, and then no progress is reported.
            // For example, 40,960 of 81,920 bytes reports 0.5.
            if (totalBytes > 0)
                progress?.Report((double)downloaded / totalBytes.Value);
        }
    }

    /// <summary>
    /// Compares numerically per component, so "1.10.0" is newer than "1.9.0". If either string
    /// fails to parse, the result is false and no update is offered.
    /// </summary>
    private static bool IsNewer(string remote, string local)
        => Version.TryParse(remote, out var r) && Version.TryParse(local, out var l) && r > l;

    public static string GetDefaultUpdatePath(string version)
    {
        var dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PRISM", "updates");
        // Creates the updates folder if needed, so the returned path can be written directly.
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, $"PRISM-Windows-V{version}.exe");
    }
}
