/*
 * Talks to the PRISM service API over HTTP. Responses are JSON with the payload under "data" and
 * errors under "message". Writes run one at a time: each one fetches a CSRF token, posts the
 * serialized body, and, if the server answers 428 with a verification challenge, checks the
 * challenge, hands it to the VerifyChallenge callback and retries once with the returned token.
 * VerificationChallenge also checks the proof message a verification page reports back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;

namespace BrimeMex;

internal sealed class ServiceFailure : Exception
{
    /// <summary>
    /// True only when the failure came from a 401 response.
    /// </summary>
    internal bool LoginRequired { get; }
    public ServiceFailure(string message, bool loginRequired = false) : base(message) => LoginRequired = loginRequired;
}
internal sealed class VerificationChallenge
{
    public string Id { get; set; } = "";
    public string Nonce { get; set; } = "";
    public string Scene { get; set; } = "";
    public DateTime ExpiresUtc { get; set; }
    /// <summary>
    /// Valid requires a 32-hex-digit id, a 48-character lowercase hex nonce, a known scene, and an
    /// expiry that is in the future but no more than six minutes away.
    /// </summary>
    internal bool Valid => Guid.TryParseExact(Id, "N", out _) && Nonce.Length == 48 && Nonce.All(c => c is >= '0' and <= '9' or >= 'a' and <= 'f') && Scene is "login" or "register" or "content" && ExpiresUtc > DateTime.UtcNow && ExpiresUtc <= DateTime.UtcNow.AddMinutes(6);
    /// <summary>The service origin the challenge came from; ProductClient sets it, the server's JSON cannot.</summary>
    internal Uri Origin { get; set; } = new("https://tool.example/");
    internal Uri Page(bool dark) => new(Origin, $"api/account/verification/{Id}?nonce={Nonce}&theme={(dark ? "dark" : "light")}");
    internal string? ProofFrom(string source, string raw, bool dark)
    {
        // The reporting page must be exactly this challenge's page for the current theme, and the
        // message may be at most 8192 characters.
        if (!Valid || source != Page(dark).AbsoluteUri || raw.Length > 8192) return null;
        try
        {
            using var document = JsonDocument.Parse(raw);
            var root = document.RootElement;
            // A missing property throws KeyNotFoundException and a non-string value throws
            // InvalidOperationException; the catch below turns both into null.
            if (root.GetProperty("type").GetString() != "verified" || root.GetProperty("id").GetString() != Id || root.GetProperty("nonce").GetString() != Nonce) return null;
            string? token = root.GetProperty("token").GetString();
            // The token must be 16–4096 printable ASCII characters with no spaces.
            return token is { Length: >= 16 and <= 4096 } && token.All(c => c is >= '!' and <= '~') ? token : null;
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException or KeyNotFoundException)
        {
            return null;
        }
    }
}
internal sealed class VerificationCancelledException : OperationCanceledException;
internal sealed class AccountProfile
{
    public Guid Id { get; set; }
    public string Username { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public bool CommunityMuted { get; set; }
    public bool CommunityBlocked { get; set; }
    public DateTime CreatedUtc { get; set; }
}
internal sealed class ProductClient : IDisposable
{
    private sealed record Csrf(string Token);
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpClient http;
    private readonly SemaphoreSlim writes = new(1, 1);
    internal Func<VerificationChallenge, Task<string?>>? VerifyChallenge { get; set; }
    internal ProductClient(HttpMessageHandler? transport = null) : this("https://tool.example", transport)
    {
    }
    internal ProductClient(string origin, HttpMessageHandler? transport = null)
    {
        // A supplied transport is used as-is; the default one keeps session cookies and does not
        // follow redirects.
        HttpMessageHandler handler = transport ?? new HttpClientHandler { CookieContainer = new System.Net.CookieContainer(), AllowAutoRedirect = false };
        // Requests time out after 15 seconds and response bodies are limited to 2 MiB.
        http = new HttpClient(handler) { BaseAddress = ServiceOrigin(origin), Timeout = TimeSpan.FromSeconds(15), MaxResponseContentBufferSize = 2_097_152 };
    }
    internal static Uri ServiceOrigin(string? origin)
    {
        if (!Uri.TryCreate(origin?.Trim(), UriKind.Absolute, out var uri) || uri.UserInfo.Length != 0 || uri.Query.Length != 0 || uri.Fragment.Length != 0 || uri.AbsolutePath != "/" || uri.Scheme != "https" && (uri.Scheme != "http" || !uri.IsLoopback))
            throw new ArgumentException("请输入 HTTPS 服务根地址；本机开发可使用 HTTP 回环地址，不包含路径、账号或参数。");
        return new Uri(uri.GetLeftPart(UriPartial.Authority) + "/");
    }
    private async Task<T> Read<T>(HttpResponseMessage response)
    {
        using (response)
        {
            // A 401 is reported before the body is parsed, so an empty or non-JSON 401 body still
            // yields a login-required failure.
            if (response.StatusCode == HttpStatusCode.Unauthorized) throw new ServiceFailure("PRISM 登录已过期，请重新登录。", true);
            using var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            if (!response.IsSuccessStatusCode) throw new ServiceFailure(document.RootElement.TryGetProperty("message", out var m) ? m.GetString() ?? "请求失败" : "PRISM 服务暂时无法完成操作");
            // A success body without "data" throws KeyNotFoundException instead of a
            // ServiceFailure.
            return document.RootElement.GetProperty("data").Deserialize<T>(Json)!;
        }
    }
    internal async Task<T> Get<T>(string path) => await Read<T>(await http.GetAsync("api/" + path));
    internal async Task<T> Send<T>(string path, object? body = null, bool put = false)
    {
        // The lock is held across the CSRF fetch, the request and any verification retry, so
        // concurrent writes never interleave.
        await writes.WaitAsync();
        try
        {
            var csrf = await Get<Csrf>("account/csrf") ?? throw new ServiceFailure("会话校验失败");
            // The body is serialized once so the retry sends identical bytes; a null body is sent
            // as JSON null.
            byte[] payload = JsonSerializer.SerializeToUtf8Bytes(body, Json);
            async Task<HttpResponseMessage> Request(string? verification = null, string? token = null)
            {
                using var request = new HttpRequestMessage(put ? HttpMethod.Put : HttpMethod.Post, "api/" + path)
                {
                    Content = new ByteArrayContent(payload)
                };
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                request.Headers.Add("X-PRISM-CSRF", csrf.Token);
                if (verification is not null)
                {
                    request.Headers.Add("X-PRISM-Verification", verification);
                    request.Headers.Add("X-PRISM-Captcha", token);
                }
                return await http.SendAsync(request);
            }
            var response = await Request();
            // Only 428 Precondition Required starts verification; every other status goes through
            // Read.
            if (response.StatusCode != HttpStatusCode.PreconditionRequired) return await Read<T>(response);
            using var first = response;
            using var document = JsonDocument.Parse(await first.Content.ReadAsStringAsync());
            if (!document.RootElement.TryGetProperty("verification", out var item))
                throw new ServiceFailure("安全验证无法启动，请稍后重试。");
            var challenge = item.Deserialize<VerificationChallenge>(Json) ?? throw new ServiceFailure("安全验证无法启动，请稍后重试。");
            // The origin comes from the client's own base address, never from the server's JSON.
            challenge.Origin = http.BaseAddress!;
            if (!challenge.Valid || VerifyChallenge is null) throw new ServiceFailure("请使用支持安全验证的新版 PRISM 完成此操作。");
            string? token = await VerifyChallenge(challenge);
            if (token is null) throw new VerificationCancelledException();
            // The callback's token faces the same length and character rules as ProofFrom.
            if (token.Length is < 16 or > 4096 || token.Any(c => c is < '!' or > '~')) throw new ServiceFailure("安全验证凭证无效，请重新验证。");
            // There is a single retry; a second 428 goes to Read, which throws because it is not a
            // success status.
            return await Read<T>(await Request(challenge.Id, token));
        }
        finally { writes.Release(); }
    }
    public void Dispose() => http.Dispose();
}
