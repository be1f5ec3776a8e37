/*
 * Runs ProductClient against an HttpListener on a free loopback port that answers the account and
 * post routes. Serve takes one request at a time on a background task, records its method and path
 * in seen, and picks the first matching arm. The CSRF route always answers, anything else without
 * the token gets 403, and a post must pass a 428 verification challenge before it is accepted.
 * xUnit builds a new instance per test, so each test gets its own listener. Dispose closes that
 * listener, which ends Serve.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using BrimeMex;

namespace BrimeMex.Tests;

/// <summary>ProductClient against a small web service on 127.0.0.1 that checks the CSRF token and asks for verification on posts.</summary>
public sealed class ProductClientTests : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string origin;
    private readonly List<string> seen = [];
    /// <summary>
    /// Set when a post is answered 428; the retry must send it back in X-PRISM-Verification.
    /// </summary>
    private string? challengeId;

    public ProductClientTests()
    {
        // Binding port 0 lets the system pick a free port. The port is released at once and reused
        // for the listener's prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        origin = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(origin);
        listener.Start();
        _ = Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Dispose closes the listener, which ends the loop.
            try { context = await listener.GetContextAsync(); } catch { return; }
            var request = context.Request;
            string body = await new StreamReader(request.InputStream).ReadToEndAsync();
            string path = request.Url!.AbsolutePath;
            // Locked because this loop runs apart from the test that reads seen.
            lock (seen) seen.Add(request.HttpMethod + " " + path);
            (int status, object reply) = path switch
            {
                "/api/account/csrf" => (200, new { data = new { token = "csrf-1" } }),
                _ when request.Headers["X-PRISM-CSRF"] != "csrf-1" => (403, new { message = "csrf" }),
                "/api/account/login" or "/api/account/register" when body.Contains("\"expired\"") => (401, (object)new { }),
                "/api/account/login" or "/api/account/register" => (200, new { data = new { id = Guid.NewGuid(), username = "alice", displayName = "Alice" } }),
                "/api/posts" when request.Headers["X-PRISM-Verification"] is null => (428, new { verification = new { id = challengeId = Guid.NewGuid().ToString("N"), nonce = new string('a', 48), scene = "content", expiresUtc = DateTime.UtcNow.AddMinutes(5) } }),
                "/api/posts" when request.Headers["X-PRISM-Verification"] == challengeId && request.Headers["X-PRISM-Captcha"] == "proof-token-123456" => (200, new { data = new { id = Guid.NewGuid(), title = "hello" } }),
                _ => (400, new { message = "bad request" }),
            };
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();

    [Theory]
    [InlineData("account/login")]
    [InlineData("account/register")]
    public async Task Sign_in_sends_the_csrf_token_and_a_401_asks_for_a_new_login(string route)
    {
        using var client = new ProductClient(origin);
        var profile = await client.Send<AccountProfile>(route, new { Username = "alice", Password = "pw" });
        Assert.Equal("Alice", profile.DisplayName);
        // Username "expired" makes the service answer 401. That must surface as a ServiceFailure
        // with LoginRequired set.
        var failure = await Assert.ThrowsAsync<ServiceFailure>(() => client.Send<AccountProfile>(route, new { Username = "expired", Password = "pw" }));
        Assert.True(failure.LoginRequired);
        // The token was fetched from the CSRF route before the sign-in was sent.
        Assert.Contains("GET /api/account/csrf", seen);
    }

    [Fact]
    public async Task A_post_answered_428_is_verified_on_this_origin_and_sent_again()
    {
        using var client = new ProductClient(origin);
        Uri? page = null;
        // The verifier records the page built for the challenge and returns the captcha proof. The
        // service accepts the retried post only when both headers match.
        client.VerifyChallenge = challenge => { page = challenge.Page(false); return Task.FromResult<string?>("proof-token-123456"); };
        var post = await client.Send<CommunityPost>("posts", new { category = "feedback", title = "hello", body = "text" });
        Assert.Equal("hello", post.Title);
        // The verification page sits on the client's own origin, under api/account/verification/
        // followed by the challenge id.
        Assert.StartsWith(origin + "api/account/verification/" + challengeId, page!.AbsoluteUri);
        // A verifier that returns null cancels the post with VerificationCancelledException.
        client.VerifyChallenge = _ => Task.FromResult<string?>(null);
        await Assert.ThrowsAsync<VerificationCancelledException>(() => client.Send<CommunityPost>("posts", new { title = "x" }));
    }
}
