/*
 * Checks the signed online-update path: offers must verify against a trusted key, downloads must
 * match the signed size and hash, and installs must sit beside the previous version. Offer and
 * Package are built to match, because the manifest records the SHA-256 and byte length of exactly
 * the zip that Package returns. Verify must accept only a newer version signed by the key that
 * Trust holds. Download must reject altered bytes without leaving a package file. Install must
 * unpack the zip into its own folder, write a pointer that names the version it replaced, and
 * refuse to install the same version twice. Feed answers every request with fixed bytes, so no
 * network is used.
 */
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BrimeMex;

namespace BrimeMex.Tests;

public sealed class UpdateTests
{
    /// <summary>
    /// Generated once and shared by all tests here. Trust embeds its public half, so offers signed
    /// with this key should verify and offers signed with another key should not.
    /// </summary>
    private static readonly RSA Key = RSA.Create(3072);
    /// <summary>
    /// The only allowed host is updates.local, which matches the URL that Offer writes into each
    /// manifest.
    /// </summary>
    private static readonly UpdateTrust Trust = new(Key.ExportSubjectPublicKeyInfoPem(), ["updates.local"]);
    /// <summary>
    /// Each test instance gets its own random temp folder, so download and install targets from
    /// separate runs do not collide.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "brimemex-update-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Serialises a manifest with the same JSON options OnlineUpdate uses and signs those exact
    /// UTF-8 bytes with RSA-PSS over SHA-256. Payload and signature are both carried as Base64.
    /// Passing another signer yields a well-formed offer that the trusted key cannot verify.
    /// </summary>
    private static UpdateOffer Offer(string version, byte[] package, RSA? signer = null)
    {
        // The hash is upper-case hex of the package bytes and the size is its byte length, so
        // Download can check both. The expiry is set a week ahead of now.
        var manifest = new UpdateManifest(version, "stable", "https://updates.local/PRISM-" + version + ".zip", Convert.ToHexString(SHA256.HashData(package)), package.Length, DateTime.UtcNow.AddDays(7));
        var payload = JsonSerializer.SerializeToUtf8Bytes(manifest, OnlineUpdate.Json);
        var signature = (signer ?? Key).SignData(payload, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
        return new(version, "stable", "", Convert.ToBase64String(payload), Convert.ToBase64String(signature));
    }

    /// <summary>
    /// Builds an in-memory zip with one top folder, PRISM-&lt;version&gt;. The folder holds a
    /// program file and a release manifest that lists that file with its SHA-256.
    /// </summary>
    private static byte[] Package(string version)
    {
        var program = Encoding.UTF8.GetBytes("program " + version);
        using var buffer = new MemoryStream();
        // With leaveOpen true the MemoryStream stays usable after the archive is disposed.
        // Disposing the archive writes the central directory, so ToArray must run after this
        // block.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
        {
            void Add(string name, byte[] data) { using var entry = zip.CreateEntry($"PRISM-{version}/{name}").Open(); entry.Write(data); }
            Add("Prism.exe", program);
            Add("release-manifest.json", JsonSerializer.SerializeToUtf8Bytes(new { Version = version, Files = new[] { new { Path = "Prism.exe", Sha256 = Convert.ToHexString(SHA256.HashData(program)) } } }));
        }
        return buffer.ToArray();
    }

    /// <summary>
    /// Returns 200 with the same body for any request URL, so each test decides exactly which bytes
    /// Download receives.
    /// </summary>
    private sealed class Feed(byte[] body) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(body) });
    }

    [Fact]
    public void An_offer_is_accepted_only_when_newer_and_signed_by_the_trusted_key()
    {
        var package = Package("1.0.1");
        // Offering 1.0.1 to an installed 1.0.0 on the stable channel is accepted, and the returned
        // manifest keeps version 1.0.1.
        Assert.Equal("1.0.1", OnlineUpdate.Verify(Offer("1.0.1", package), Trust, "1.0.0", "stable", DateTime.UtcNow).Version);
        // An offer equal to the installed version is rejected as well, not only older ones.
        Assert.Throws<InvalidDataException>(() => OnlineUpdate.Verify(Offer("1.0.0", package), Trust, "1.0.0", "stable", DateTime.UtcNow));
        using var other = RSA.Create(3072);
        // A valid signature from any key other than the trusted one must also fail.
        Assert.Throws<InvalidDataException>(() => OnlineUpdate.Verify(Offer("1.0.1", package, other), Trust, "1.0.0", "stable", DateTime.UtcNow));
    }

    [Fact]
    public async Task The_package_is_downloaded_with_size_and_hash_checked_and_installed_beside_the_old_version()
    {
        var package = Package("1.0.1");
        var manifest = OnlineUpdate.Verify(Offer("1.0.1", package), Trust, "1.0.0", "stable", DateTime.UtcNow);
        // Flipping the low bit of the last byte keeps the size but changes the SHA-256, so only
        // the hash check can catch it.
        var tampered = (byte[])package.Clone(); tampered[^1] ^= 1;
        await Assert.ThrowsAsync<InvalidDataException>(() => OnlineUpdate.Download(manifest, Path.Combine(folder, "bad"), null, CancellationToken.None, new Feed(tampered)));
        // A failed download must leave no package file in its target folder.
        Assert.False(File.Exists(Path.Combine(folder, "bad", "package.zip")));
        string file = await OnlineUpdate.Download(manifest, Path.Combine(folder, "download"), null, CancellationToken.None, new Feed(package));
        string installed = OnlineUpdate.Install(file, manifest, Path.Combine(folder, "install"), "1.0.0");
        Assert.Equal("program 1.0.1", File.ReadAllText(Path.Combine(installed, "Prism.exe")));
        // The install root gets a pointer file whose Previous entry names the replaced version,
        // 1.0.0 here.
        using var pointer = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "install", "PRISM-current.json")));
        Assert.Equal("1.0.0", pointer.RootElement.GetProperty("Previous").GetString());
        // A second install of the same version into the same root is refused with IOException.
        Assert.Throws<IOException>(() => OnlineUpdate.Install(file, manifest, Path.Combine(folder, "install"), "1.0.0"));
    }
}

public sealed class ShippedDataTests
{
    [Fact]
    public void The_shipped_trust_and_compatibility_files_load()
    {
        var trust = OnlineUpdate.Trust();
        using var rsa = RSA.Create();
        // The shipped key must parse as PEM RSA of at least 3072 bits, and the trust file must
        // name at least one host.
        rsa.ImportFromPem(trust.PublicKeyPem);
        Assert.True(rsa.KeySize >= 3072);
        Assert.NotEmpty(trust.AllowedHosts);
        // The shipped compatibility catalog must load and contain at least one family in this
        // category.
        Assert.Contains(CompatibilityCatalog.Load().Families, f => f.Category == "内存");
    }
}
