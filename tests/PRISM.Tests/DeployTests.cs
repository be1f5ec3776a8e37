/*
 * Runs two certificate-upload view models against a TLS LoopbackServer. Each handler routes by
 * method, path and credentials, so wrong secrets get error codes and correct ones succeed. One
 * test covers token login, server listing and upload. One turns certificate checking on and
 * expects the self-signed server to be refused. One covers basic auth, its 401 message and the
 * JSON of an import. After each upload, the last recorded request body is parsed to check what was
 * actually sent.
 */
using System.Text;
using System.Text.Json;
using PRISM.ViewModels;

namespace PRISM.Tests;

/// <summary>ClearPass and Cisco ISE deployment against a small HTTPS server on 127.0.0.1.</summary>
public class DeployTests
{
    [Fact]
    public async Task ClearPass_GetsToken_ListsServers_UploadsToTheSelectedOne()
    {
        // The query string is dropped before matching. The oauth route succeeds only when the form
        // body carries the right secret, and the other routes require the token it returns.
        using var server = new LoopbackServer(r => (r.Method, r.Path.Split('?')[0]) switch
        {
            ("POST", "/api/oauth") when r.Body.Contains("client_secret=s3cret")
                => new(200, """{"access_token":"tok-1","expires_in":28800}"""),
            ("POST", "/api/oauth") => new(401, """{"detail":"invalid_client"}"""),
            ("GET", "/api/cluster/server") when r.Headers["Authorization"] == "Bearer tok-1"
                => new(200, """{"_embedded":{"items":[{"management_ip":"10.0.0.5","server_name":"cppm-a"},{"management_ip":"10.0.0.6"}]}}"""),
            ("POST", "/api/certificate/service/import") when r.Headers["Authorization"] == "Bearer tok-1" => new(200, "{}"),
            _ => new(404, "{}"),
        }, tls: true);
        var pfx = new TestPki().WritePfx(TestSetup.NewDir(), "pw");
        // With VerifySSL false, the client accepts the server's self-signed certificate.
        var vm = new ClearPassViewModel { Host = server.Authority, ClientId = "prism", ClientSecret = "bad", VerifySSL = false };

        await vm.ConnectCommand.ExecuteAsync(null);
        Assert.False(vm.IsConnected);
        // The bad secret hits the 401 route, and the status text must show that code.
        Assert.Contains("401", vm.StatusMessage);

        vm.ClientSecret = "s3cret";
        await vm.ConnectCommand.ExecuteAsync(null);
        Assert.True(vm.IsConnected, vm.StatusMessage);
        Assert.Equal([("10.0.0.5", "cppm-a"), ("10.0.0.6", "10.0.0.6")], vm.Servers.Select(s => (s.IP, s.Name)));

        vm.PfxFilePath = pfx;
        vm.PfxPassword = "pw";
        vm.ServiceType = "RADIUS Server";
        // Only the second server is selected, so the upload must name 10.0.0.6.
        vm.Servers[1].IsSelected = true;
        await vm.UploadCertCommand.ExecuteAsync(null);

        Assert.True(vm.IsSuccess, vm.StatusMessage);
        var upload = JsonDocument.Parse(server.Requests.Last().Body).RootElement;
        Assert.Equal("10.0.0.6", upload.GetProperty("server").GetString());
        // The display name "RADIUS Server" must map to the API value radius_server.
        Assert.Equal("radius_server", upload.GetProperty("service").GetString());
        // The PFX file's bytes must be sent unchanged, Base64-encoded in the data field.
        Assert.Equal(File.ReadAllBytes(pfx), Convert.FromBase64String(upload.GetProperty("data").GetString()!));
    }

    [Fact]
    public async Task ClearPass_WithCertificateCheck_RefusesSelfSignedServer()
    {
        // Every request would get 200, so a failure can only come from the TLS certificate check.
        using var server = new LoopbackServer(_ => new(200, "{}"), tls: true);
        var vm = new ClearPassViewModel { Host = server.Authority, ClientId = "a", ClientSecret = "b", VerifySSL = true };

        await vm.ConnectCommand.ExecuteAsync(null);

        Assert.False(vm.IsConnected);
        Assert.StartsWith("Connection failed:", vm.StatusMessage);
    }

    [Fact]
    public async Task Ise_TestsConnection_ImportsCertAndKey_AndExplains401()
    {
        // Only basic credentials admin:pw pass; any other Authorization header gets 401 before
        // routing.
        var basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:pw"));
        using var server = new LoopbackServer(r =>
            r.Headers.GetValueOrDefault("Authorization") != basic ? new(401, "") :
            r.Method == "GET" && r.Path.StartsWith("/api/v1/certs/system-certificate/ise1") ? new(200, """{"response":[]}""") :
            r.Method == "POST" && r.Path == "/api/v1/certs/system-certificate/import" ? new(200, """{"response":{"id":"1"}}""") :
            new(400, "bad request"), tls: true);
        var pki = new TestPki();
        var vm = new ISEViewModel
        {
            IseHost = $"https://{server.Authority}", IseHostname = "ise1", Username = "admin", Password = "nope",
            VerifySSL = false, PfxFilePath = pki.WritePfx(TestSetup.NewDir(), "pw"), PfxPassword = "pw", UseAdmin = true
        };

        await vm.TestConnectionCommand.ExecuteAsync(null);
        Assert.Equal("Connection failed: Invalid credentials (HTTP 401). Check username and password.", vm.StatusMessage);

        vm.Password = "pw";
        await vm.TestConnectionCommand.ExecuteAsync(null);
        Assert.True(vm.IsConnected, vm.StatusMessage);

        // After InitDefaults, the import body must carry Portal as true as well as Admin.
        vm.InitDefaults();
        await vm.ImportCertCommand.ExecuteAsync(null);
        Assert.True(vm.IsSuccess, vm.StatusMessage);
        var body = JsonDocument.Parse(server.Requests.Last().Body).RootElement;
        Assert.True(body.GetProperty("Admin").GetBoolean());
        Assert.True(body.GetProperty("Portal").GetBoolean());
        // The certificate travels as the leaf's PEM. The key travels as encrypted PEM, with its
        // password sent in the same body.
        Assert.Equal(pki.Leaf.ExportCertificatePem(), body.GetProperty("data").GetString());
        using var key = System.Security.Cryptography.RSA.Create();
        key.ImportFromEncryptedPem(body.GetProperty("privateKeyData").GetString(), body.GetProperty("password").GetString());
        Assert.Equal(pki.LeafKey.ExportRSAPublicKey(), key.ExportRSAPublicKey());
    }
}
