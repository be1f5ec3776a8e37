// Stand-in for the PRISM certificate tool's licence server (the real one can't be had). It answers
// the POST {base}/v1/licenses/{activate|validate|deactivate} requests that PRISM.Services.LicenseService
// sends, on 127.0.0.1 only, and refuses every key: HTTP 403 with {"valid": false, "error": "..."}.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace LicenseServer;

public sealed class LicenseServerStub : IDisposable
{
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _cts = new();

    /// <summary>Starts listening on 127.0.0.1:<paramref name="port"/> (0 picks a free port).</summary>
    public LicenseServerStub(int port = 0)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptLoopAsync();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public string BaseUrl => $"http://127.0.0.1:{Port}";

    private async Task AcceptLoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_cts.Token); }
            catch (Exception) { return; }
            _ = Task.Run(() => ServeAsync(client));
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var head = new StringBuilder();
            var one = new byte[1];
            while (!head.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(one) == 1)
                head.Append((char)one[0]);
            var lines = head.ToString().Split("\r\n");
            var requestLine = lines[0].Split(' ');
            int length = lines.Select(l => l.Split(':', 2))
                .Where(p => p.Length == 2 && p[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                .Select(p => int.Parse(p[1].Trim())).FirstOrDefault();
            var body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = await stream.ReadAsync(body.AsMemory(read));
                if (n == 0) break;
                read += n;
            }

            var json = requestLine[0] == "POST" && requestLine.Length > 1 && requestLine[1].Contains("/v1/licenses/")
                ? JsonSerializer.Serialize(new { valid = false, error = "This license key is not valid." })
                : JsonSerializer.Serialize(new { valid = false, error = "Unknown request." });
            var payload = Encoding.UTF8.GetBytes(json);
            var response = Encoding.ASCII.GetBytes(
                $"HTTP/1.1 403 Forbidden\r\nContent-Type: application/json\r\nContent-Length: {payload.Length}\r\nConnection: close\r\n\r\n");
            await stream.WriteAsync(response);
            await stream.WriteAsync(payload);
        }
    }

    public void Dispose()
    {
        _cts.Cancel();
        _listener.Stop();
    }
}
