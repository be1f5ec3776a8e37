/*
 * Installs signed updates in stages, each stage checking the package before anything is switched
 * over. Verify checks an RSA-PSS signature on the manifest before parsing it, then applies limits
 * to its version, channel, expiry, size and URL. Download streams the package to disk while
 * hashing it, and VerifyPackage hashes it again later. Extract and VerifyRelease unpack and audit
 * the archive into a staging folder. Install moves the release into place and rewrites the
 * PRISM-current.json pointer. ApplyRequest runs these in order after the old process exits, rolls
 * back the pointer and relaunches the old build on failure, and records the outcome through
 * SaveResult.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
namespace BrimeMex;

internal static class OnlineUpdate
{
    /// <summary>
    /// Web defaults plus case-insensitive names, shared by every manifest, trust and request read
    /// and by the result write.
    /// </summary>
    internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// The trust file is read from the running program's own folder, not the data directory.
    /// </summary>
    internal static string TrustPath => Path.Combine(AppContext.BaseDirectory, "update-trust.json");
    internal static string ResultPath => Path.Combine(Program.DataDir, "updates", "result.json");
    /// <summary>
    /// Throws if the file is missing or deserializes to null, so no update step can run without a
    /// publisher key.
    /// </summary>
    internal static UpdateTrust Trust()
        => File.Exists(TrustPath) ? JsonSerializer.Deserialize<UpdateTrust>(File.ReadAllText(TrustPath), Json) ?? throw new InvalidDataException("更新信任配置无效。")
            : throw new InvalidDataException("尚未配置发布方验签公钥，暂不能下载和安装更新。");
    /// <summary>
    /// Lengths are capped before Base64 decoding, and the manifest JSON is parsed only after the
    /// signature over the decoded bytes has passed.
    /// </summary>
    internal static UpdateManifest Verify(UpdateOffer offer, UpdateTrust trust, string current, string channel, DateTime now)
    {
        if (offer.SignedManifest.Length > 16000 || offer.Signature.Length > 2048) throw new InvalidDataException("更新清单过大。");
        var payload = Convert.FromBase64String(offer.SignedManifest);
        using var rsa = RSA.Create(); rsa.ImportFromPem(trust.PublicKeyPem);
        // Keys under 3072 bits are rejected even when the signature is valid.
        if (rsa.KeySize < 3072 || !rsa.VerifyData(payload, Convert.FromBase64String(offer.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pss)) throw new InvalidDataException("更新签名无效，下载已阻止。");
        var m = JsonSerializer.Deserialize<UpdateManifest>(payload, Json) ?? throw new InvalidDataException("更新清单无效。");
        // Example: with current 1.2.3, manifest 1.2.10 passes because Version compares fields
        // numerically, while 1.2 fails the regex and 1.2.3 fails the greater-than test.
        if (!Regex.IsMatch(m.Version, @"^\d{1,4}\.\d{1,4}\.\d{1,4}$") || !Version.TryParse(m.Version, out var v) || v <= Version.Parse(current)) throw new InvalidDataException("更新版本必须高于当前版本，且为三段数字版本号。");
        // Expiry must be in the future but no more than 90 days ahead; the channel must agree
        // across manifest, offer and caller, and be stable or beta.
        if (m.Version != offer.Version || m.Channel != offer.Channel || m.Channel != channel || m.Channel is not ("stable" or "beta") || m.ExpiresUtc <= now || m.ExpiresUtc > now.AddDays(90)) throw new InvalidDataException("更新渠道、版本或有效期不匹配。");
        if (m.Size <= 0 || m.Size > 1_073_741_824 || !Regex.IsMatch(m.Sha256, @"^[0-9a-fA-F]{64}$")) throw new InvalidDataException("更新包大小或摘要无效。");
        // Only https URLs whose host is listed in AllowedHosts (case-insensitive) are accepted,
        // with no user info and no fragment.
        if (!Uri.TryCreate(m.PackageUrl, UriKind.Absolute, out var u) || u.Scheme != Uri.UriSchemeHttps || u.UserInfo.Length != 0 || u.Fragment.Length != 0 || !trust.AllowedHosts.Contains(u.Host, StringComparer.OrdinalIgnoreCase)) throw new InvalidDataException("下载地址未受信任。");
        return m;
    }
    internal static async Task<string> Download(UpdateManifest m, string folder, IProgress<double>? progress, CancellationToken token, HttpMessageHandler? transport = null)
    {
        Directory.CreateDirectory(folder); var tmp = Path.Combine(folder, "package.zip");
        // Unless a transport is injected, redirects and cookies are off, so only the signed URL
        // itself is fetched.
        using var http = new HttpClient(transport ?? new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { Timeout = TimeSpan.FromMinutes(20) };
        try
        {
            using var r = await http.GetAsync(m.PackageUrl, HttpCompletionOption.ResponseHeadersRead, token);
            // The declared Content-Length must equal the signed size before any body is read; a
            // response with a Location header is rejected.
            r.EnsureSuccessStatusCode(); if (r.Headers.Location is not null || r.Content.Headers.ContentLength is not { } n || n != m.Size) throw new InvalidDataException("下载长度不符或服务要求重定向。");
            // CreateNew makes the open fail if package.zip already exists rather than appending to
            // it.
            await using var src = await r.Content.ReadAsStreamAsync(token); await using var dst = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None, 65536, true);
            using var h = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            var b = new byte[65536]; long total = 0; var timer = Stopwatch.StartNew(); int read;
            while ((read = await src.ReadAsync(b, token)) > 0) { total += read; if (total > m.Size) throw new InvalidDataException("下载超过签名声明大小。"); await dst.WriteAsync(b.AsMemory(0, read), token); h.AppendData(b, 0, read);
                // Progress is reported at most every 150 ms as a percentage; for example, 50 MB
                // read of 200 MB reports 25.
                if (timer.ElapsedMilliseconds >= 150) { progress?.Report(total * 100d / m.Size); timer.Restart(); } }
            if (total != m.Size || !Convert.ToHexString(h.GetHashAndReset()).Equals(m.Sha256, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("更新包校验失败，请重新下载。");
            progress?.Report(100); return tmp;
        }
        catch { if (File.Exists(tmp)) File.Delete(tmp); throw; }
    }
    internal static void VerifyPackage(string package, UpdateManifest manifest)
    {
        using var file = new FileStream(package, FileMode.Open, FileAccess.Read, FileShare.Read);
        // The hash is recomputed from disk so a package changed since download is refused.
        if (file.Length != manifest.Size || !Convert.ToHexString(SHA256.HashData(file)).Equals(manifest.Sha256, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("待安装文件已改变，安装已取消。");
    }
    internal static string Extract(string package, UpdateManifest manifest, string stage)
    {
        using var file = File.OpenRead(package);
        return Extract(file, manifest, stage);
    }
    private static string Extract(Stream source, UpdateManifest manifest, string stage)
    {
        Directory.CreateDirectory(stage);
        // leaveOpen is true because Install owns the stream it passes in.
        using var zip = new ZipArchive(source, ZipArchiveMode.Read, true);
        long total = 0; var root = "PRISM-" + manifest.Version + "/"; var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (zip.Entries.Count > 2000) throw new InvalidDataException("更新包文件过多。");
        foreach (var entry in zip.Entries)
        {
            var name = entry.FullName.Replace('\\', '/'); total += entry.Length;
            // Rejects a declared uncompressed total over 2 GiB and names outside the
            // PRISM-<version>/ root. Also rejects names with colons, dot segments, or segments
            // ending in a space or dot, case-insensitive duplicates, and entries whose Unix mode
            // bits mark a symbolic link.
            if (total > 2_147_483_648 || !name.StartsWith(root, StringComparison.Ordinal) || name.Contains(':') || name.Split('/').Any(x => x is "." or ".." || x.EndsWith(' ') || x.EndsWith('.')) || !seen.Add(name) || (entry.ExternalAttributes >> 16 & 0xF000) == 0xA000) throw new InvalidDataException("更新包目录不合法。");
            // Each entry's resolved path must lie strictly inside the stage folder; all entries
            // are checked before anything is written.
            var target = Path.GetFullPath(Path.Combine(stage, name)); if (!target.StartsWith(Path.GetFullPath(stage) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("更新包路径越界。");
        }
        // Extraction runs only after every entry has passed, and the result is then audited
        // against the release's own file list.
        ZipFileExtensions.ExtractToDirectory(zip, stage);
        var release = Path.Combine(stage, "PRISM-" + manifest.Version); VerifyRelease(release, manifest.Version); return release;
    }
    internal static void VerifyRelease(string release, string expected)
    {
        using var j = JsonDocument.Parse(File.ReadAllText(Path.Combine(release, "release-manifest.json")));
        if (j.RootElement.GetProperty("Version").GetString() != expected) throw new InvalidDataException("安装包版本不符。");
        // The manifest itself is pre-listed so the final scan does not treat it as an unregistered
        // file.
        var listed = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "release-manifest.json" };
        foreach (var f in j.RootElement.GetProperty("Files").EnumerateArray())
        {
            var rel = f.GetProperty("Path").GetString()!; var path = Path.GetFullPath(Path.Combine(release, rel));
            // Each listed path must stay inside the release and appear only once; separators are
            // normalised to forward slashes.
            if (rel.Contains(':') || !path.StartsWith(Path.GetFullPath(release) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) || !listed.Add(rel.Replace('\\', '/'))) throw new InvalidDataException("文件清单路径非法。");
            using var s = File.OpenRead(path); if (!Convert.ToHexString(SHA256.HashData(s)).Equals(f.GetProperty("Sha256").GetString(), StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("包内文件校验失败。");
        }
        // Prism.exe must be listed, and any file on disk that is not in the list fails the
        // release.
        if (!listed.Contains("Prism.exe") || Directory.EnumerateFiles(release, "*", SearchOption.AllDirectories).Any(x => !listed.Contains(Path.GetRelativePath(release, x).Replace('\\', '/')))) throw new InvalidDataException("安装包包含未登记文件或缺少程序。");
    }
    internal static string Install(string package, UpdateManifest manifest, string installRoot, string currentVersion, bool requireTrust = false)
    {
        // FileShare.Read keeps other writers out while the same open stream is hashed and then
        // extracted.
        using var file = new FileStream(package, FileMode.Open, FileAccess.Read, FileShare.Read);
        if (file.Length != manifest.Size || !Convert.ToHexString(SHA256.HashData(file)).Equals(manifest.Sha256, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("待安装文件已改变，安装已取消。");
        // Hashing consumed the stream, so it is rewound before extraction.
        file.Position = 0;
        var dest = Path.Combine(installRoot, "PRISM-" + manifest.Version);
        if (Directory.Exists(dest)) throw new IOException("该版本目录已存在，未覆盖已有文件。");
        // A fresh GUID-named stage under the install root keeps the final Directory.Move on the
        // same volume.
        var stage = Path.Combine(installRoot, ".update-" + Guid.NewGuid().ToString("N"));
        var moved = false;
        string? tempPointer = null;
        try
        {
            var release = Extract(file, manifest, stage);
            // With requireTrust, the switch is cancelled if the new release lacks its own
            // update-trust.json, which Trust reads from the base directory.
            if (requireTrust && !File.Exists(Path.Combine(release, "update-trust.json"))) throw new InvalidDataException("新版安装包缺少发布信任配置，已取消切换。");
            Directory.Move(release, dest); moved = true;
            var pointer = Path.Combine(installRoot, "PRISM-current.json"); tempPointer = Path.Combine(installRoot, "PRISM-current." + Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllText(tempPointer, JsonSerializer.Serialize(new { Version = manifest.Version, Previous = currentVersion }));
            // The pointer is written to a temp file and then moved over the old one, so it is
            // replaced as a whole.
            File.Move(tempPointer, pointer, true);
            return dest;
        }
        catch { if (moved) Directory.Delete(dest, true); throw; }
        finally
        {
            // Cleanup runs on success and failure alike.
            if (Directory.Exists(stage)) Directory.Delete(stage, true);
            if (tempPointer is not null && File.Exists(tempPointer)) File.Delete(tempPointer);
        }
    }
    internal static void ApplyRequest(string path)
    {
        // These flags record how far the update got, so the failure path undoes only the completed
        // steps.
        string? oldDir = null, pointer = null, oldPointer = null; bool portableStopped = false, oldExited = false, restoreStartup = false;
        try
        {
            if (AppDistribution.ManualUpdate)
                throw new InvalidDataException(AppDistribution.UpdateInstructions);
            var request = JsonSerializer.Deserialize<UpdateRequest>(File.ReadAllText(path), Json) ?? throw new InvalidDataException("更新任务无效。");
            oldDir = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
            // Runs only from a folder named PRISM-<current version> that contains a release
            // manifest.
            if (Path.GetFileName(oldDir) != "PRISM-" + Program.Version || !File.Exists(Path.Combine(oldDir, "release-manifest.json"))) throw new InvalidDataException("只能从正式版本目录执行更新。");
            if (File.Exists(Path.Combine(oldDir, "portable.flag"))) throw new InvalidDataException("便携模式请使用手动升级，并迁移程序旁的 data 目录。");
            restoreStartup = request.RestoreStartup;
            // ArgumentException means the parent process is already gone, which counts as exited;
            // a timeout after 60 seconds cancels the update.
            try { using var old = Process.GetProcessById(request.ParentId); if (!old.WaitForExit(60000)) throw new IOException("旧程序未退出，更新已取消。"); }
            catch (ArgumentException) { }
            oldExited = true;
            // The offer is verified again here against this build's trust file and version before
            // the package is rehashed.
            var manifest = Verify(request.Offer, Trust(), Program.Version, request.Offer.Channel, DateTime.UtcNow);
            VerifyPackage(request.Package, manifest);
            var parent = Directory.GetParent(oldDir)!.FullName; pointer = Path.Combine(parent, "PRISM-current.json");
            // The previous pointer text is saved so it can be restored if a later step fails.
            oldPointer = File.Exists(pointer) ? File.ReadAllText(pointer) : null;
            var dest = Install(request.Package, manifest, parent, Program.Version, true); portableStopped = true;
            var warning = "";
            // A startup registration failure only adds a warning and does not undo the install.
            try { if (request.RestoreStartup) StartupRegistration.SetAsync(true, Path.Combine(dest, "Prism.exe")).GetAwaiter().GetResult(); }
            catch (Exception) { warning = " 开机启动入口未更新，请在新版设置中重新开启。"; }
            if (Process.Start(new ProcessStartInfo(Path.Combine(dest, "Prism.exe")) { UseShellExecute = true, WorkingDirectory = dest, WindowStyle = ProcessWindowStyle.Hidden }) is null) throw new IOException("新版启动失败。");
            SaveResult(true, "更新已安装，旧版本已保留。" + warning);
            // Deleting the package and request is best effort after success has been recorded.
            try { File.Delete(request.Package); File.Delete(path); }
            catch (Exception) { }
        }
        catch (Exception ex)
        {
            SaveResult(false, ex.Message);
            // Restores the pointer only once Install has returned, deleting it if none existed
            // before.
            if (portableStopped && pointer is not null)
                try
                {
                    if (oldPointer is null) File.Delete(pointer); else File.WriteAllText(pointer, oldPointer);
                }
                catch (Exception)
                {
                }
            // Once the old process has exited, startup registration is re-enabled with a null path
            // and the old build is relaunched, each step ignoring its own errors.
            if (oldExited && oldDir is not null)
            {
                if (restoreStartup) try { StartupRegistration.SetAsync(true, null).GetAwaiter().GetResult(); } catch (Exception) { }
                try { Process.Start(new ProcessStartInfo(Path.Combine(oldDir, "Prism.exe")) { UseShellExecute = true, WorkingDirectory = oldDir, WindowStyle = ProcessWindowStyle.Hidden }); } catch (Exception) { }
            }
        }
    }
    private static void SaveResult(bool success, string message)
    {
        // Errors are swallowed so reporting can never throw out of the failure path.
        try { Directory.CreateDirectory(Path.GetDirectoryName(ResultPath)!); File.WriteAllText(ResultPath, JsonSerializer.Serialize(new { Success = success, Message = message, UtcTime = DateTime.UtcNow })); }
        catch (Exception) { }
    }
}
