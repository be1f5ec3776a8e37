/*
 * Provides the fixtures shared by the PRISM tests. TestPki builds a fresh three-level RSA chain
 * for each instance and writes it as PEM, DER, PKCS#7, a PKCS#8 key or a PFX. LoopbackServer is a
 * minimal HTTP/1.1 server: a background loop accepts connections and optionally wraps each in TLS
 * with a self-signed certificate. It then parses one request into HttpRequestData, records it in
 * Requests, and writes the handler's HttpResponseData back before closing. Tests read Requests
 * after awaiting a command, which works because a request is recorded before its response is sent.
 */
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PRISM.Tests;

/// <summary>A private CA made for the tests: root → intermediate → leaf, written as files.</summary>
internal sealed class TestPki
{
    public X509Certificate2 Root { get; }
    public X509Certificate2 Inter { get; }
    public X509Certificate2 Leaf { get; }
    /// <summary>
    /// Kept for the instance's lifetime: the write helpers export it, and tests compare public keys
    /// against it.
    /// </summary>
    public RSA LeafKey { get; }

    public TestPki(string leafCn = "www.test.example", bool leafAia = false, RSA? leafKey = null)
    {
        using var rootKey = RSA.Create(2048);
        var rootReq = new CertificateRequest("CN=Test Root CA", rootKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The extension marks the certificate as a CA, sets no path-length limit and is critical;
        // the intermediate uses the same extension.
        rootReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        // Validity starts a day back so that small clock differences do not make the chain not yet
        // valid.
        Root = rootReq.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));

        using var interKey = RSA.Create(2048);
        var interReq = new CertificateRequest("CN=Test Intermediate CA", interKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        interReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        // Create signs with Root's private key, and CopyWithPrivateKey attaches interKey so Inter
        // can sign the leaf in turn.
        Inter = interReq.Create(Root, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(3), Serial())
            .CopyWithPrivateKey(interKey);

        // A caller-supplied key lets a test reuse a known key; otherwise a new 2048-bit key is
        // created.
        LeafKey = leafKey ?? RSA.Create(2048);
        var leafReq = new CertificateRequest($"CN={leafCn}", LeafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        // The leaf's only SAN is its CN as a DNS name, and the leaf has no basic-constraints
        // extension.
        san.AddDnsName(leafCn);
        leafReq.CertificateExtensions.Add(san.Build());
        if (leafAia)
            leafReq.CertificateExtensions.Add(new X509AuthorityInformationAccessExtension(null, ["http://127.0.0.1/ca.cer"]));
        // The leaf is valid for 90 days and is signed by Inter, not by the root.
        Leaf = leafReq.Create(Inter, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(90), Serial());
    }

    /// <summary>
    /// Random 8-byte serials keep certificates from different instances distinct.
    /// </summary>
    private static byte[] Serial() => RandomNumberGenerator.GetBytes(8);

    /// <summary>
    /// Concatenates the certificates' PEM blocks in the given order, each followed by a newline.
    /// </summary>
    public static string Pem(params X509Certificate2[] certs) =>
        string.Concat(certs.Select(c => c.ExportCertificatePem() + "\n"));

    public string Write(string dir, string name, string text)
    {
        // Returns the full path, so a call can be passed straight into a view-model property.
        var path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    public string WriteDer(string dir, string name, X509Certificate2 cert)
    {
        var path = Path.Combine(dir, name);
        File.WriteAllBytes(path, cert.RawData);
        return path;
    }

    /// <summary>A DER PKCS#7 bundle holding the given certificates in the given order.</summary>
    public static string WriteP7b(string dir, string name, params X509Certificate2[] certs)
    {
        var path = Path.Combine(dir, name);
        // Export includes only the certificates, without private keys.
        File.WriteAllBytes(path, new X509Certificate2Collection(certs).Export(X509ContentType.Pkcs7)!);
        return path;
    }

    public string WriteKey(string dir, string? password = null)
    {
        // Without a password, writes plain PKCS#8. With one, writes encrypted PKCS#8 using
        // AES-128-CBC, SHA-256 and 1000 iterations. Both go to leaf.key, which replaces any
        // earlier key file in that folder.
        var pem = password is null
            ? LeafKey.ExportPkcs8PrivateKeyPem()
            : LeafKey.ExportEncryptedPkcs8PrivateKeyPem(password,
                new PbeParameters(PbeEncryptionAlgorithm.Aes128Cbc, HashAlgorithmName.SHA256, 1000));
        return Write(dir, "leaf.key", pem);
    }

    public string WritePfx(string dir, string password)
    {
        // Only the leaf gets the private key, and the order is leaf, intermediate, root. The file
        // name is fixed as leaf.pfx.
        var col = new X509Certificate2Collection { Leaf.CopyWithPrivateKey(LeafKey), Inter, Root };
        var path = Path.Combine(dir, "leaf.pfx");
        File.WriteAllBytes(path, col.Export(X509ContentType.Pfx, password)!);
        return path;
    }
}

/// <summary>
/// Serve builds Headers with a case-insensitive comparer, so tests can look up names in any case.
/// </summary>
internal sealed record HttpRequestData(string Method, string Path, Dictionary<string, string> Headers, string Body);
internal sealed record HttpResponseData(int Status, string Body, string ContentType = "application/json");

/// <summary>
/// A small HTTP/1.1 server on 127.0.0.1 (TLS with a self-signed certificate when <c>tls</c>), one request
/// per connection, answering through the given handler.
/// </summary>
internal sealed class LoopbackServer : IDisposable
{
    /// <summary>
    /// Port 0 asks the OS for a free port, which is read back through Port.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly Func<HttpRequestData, HttpResponseData> _handler;
    private readonly X509Certificate2? _cert;
    public List<HttpRequestData> Requests { get; } = new();

    public LoopbackServer(Func<HttpRequestData, HttpResponseData> handler, bool tls)
    {
        _handler = handler;
        if (tls)
        {
            using var key = RSA.Create(2048);
            var req = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var self = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            // The self-signed certificate is exported to PFX bytes and loaded back as a new
            // instance that is kept for all connections; the first instance is disposed.
            _cert = X509CertificateLoader.LoadPkcs12(self.Export(X509ContentType.Pfx), null);
        }
        _listener.Start();
        // The listener is already started when the constructor returns, so Port and Authority are
        // usable at once.
        _ = Task.Run(AcceptLoop);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public string Authority => $"127.0.0.1:{Port}";

    private async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            // Once Dispose stops the listener, the pending accept throws, and the loop ends.
            try { client = await _listener.AcceptTcpClientAsync(); } catch { return; }
            // Each connection runs on its own task, so a slow client does not hold up the others;
            // exceptions there are not observed.
            _ = Task.Run(() => Serve(client));
        }
    }

    private async Task Serve(TcpClient client)
    {
        using (client)
        {
            Stream stream = client.GetStream();
            if (_cert != null)
            {
                var ssl = new SslStream(stream);
                // No client certificate is requested, and clients must be set to accept this
                // self-signed certificate.
                await ssl.AuthenticateAsServerAsync(_cert);
                stream = ssl;
            }
            var head = new List<byte>();
            var one = new byte[1];
            // Reads one byte at a time until the blank line that ends the headers, so no body
            // bytes are consumed early; end of stream also stops the loop.
            while (!(head.Count >= 4 && head[^4] == '\r' && head[^3] == '\n' && head[^2] == '\r' && head[^1] == '\n')
                   && await stream.ReadAsync(one) == 1)
                head.Add(one[0]);
            var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
            var first = lines[0].Split(' ');
            // Lines without a colon, including the empty lines at the end, are skipped.
            var headers = lines.Skip(1).Select(l => l.Split(':', 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
            // The body length comes only from Content-Length; without that header the body is
            // empty.
            var body = new byte[headers.TryGetValue("Content-Length", out var cl) ? int.Parse(cl) : 0];
            // Loops because ReadAsync may return fewer bytes than requested; a closed stream stops
            // early and leaves the rest of the buffer zero.
            for (int read = 0; read < body.Length;)
            {
                int n = await stream.ReadAsync(body.AsMemory(read));
                if (n == 0) break;
                read += n;
            }
            var request = new HttpRequestData(first[0], first[1], headers, Encoding.UTF8.GetString(body));
            // The lock is needed because connections are served concurrently. Recording before the
            // handler runs means rejected requests are listed too.
            lock (Requests) Requests.Add(request);
            var response = _handler(request);
            var payload = Encoding.UTF8.GetBytes(response.Body);
            // The reason phrase is a fixed "X", and Connection: close matches serving one request
            // per connection.
            await stream.WriteAsync(Encoding.ASCII.GetBytes(
                $"HTTP/1.1 {response.Status} X\r\nContent-Type: {response.ContentType}\r\n" +
                $"Content-Length: {payload.Length}\r\nConnection: close\r\n\r\n"));
            await stream.WriteAsync(payload);
            await stream.FlushAsync();
        }
    }

    /// <summary>
    /// Stops accepting new connections; connections already being served run to completion.
    /// </summary>
    public void Dispose() => _listener.Stop();
}
