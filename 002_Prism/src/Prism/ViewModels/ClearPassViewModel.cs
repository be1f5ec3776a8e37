/*
 * Authenticates to a server's REST API with OAuth client credentials, lists the cluster's servers,
 * then imports a PFX certificate into a chosen service on each server the user selects.
 * ConnectAsync must succeed first, because it stores the bearer token in _accessToken and fills
 * Servers, and UploadCertAsync reuses both. IsBusy, IsConnected and the token together decide,
 * through CanConnect and CanUpload, which command the UI can run. Both commands report their
 * outcome only through StatusMessage and IsSuccess.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PRISM.ViewModels;

public sealed partial class ClearPassViewModel : ObservableObject
{
    [ObservableProperty]
    private string _host = string.Empty;

    [ObservableProperty]
    private string _clientId = string.Empty;

    [ObservableProperty]
    private string _clientSecret = string.Empty;

    /// <summary>
    /// When false, both commands install a handler callback that accepts any server certificate.
    /// </summary>
    [ObservableProperty]
    private bool _verifySSL = true;

    /// <summary>
    /// Set true only at the end of a fully successful connect, and changing it re-evaluates whether
    /// upload can run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UploadCertCommand))]
    private bool _isConnected;

    /// <summary>
    /// While true, CanConnect and CanUpload both return false, so neither command can start again
    /// mid-request.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    [NotifyCanExecuteChangedFor(nameof(UploadCertCommand))]
    private bool _isBusy;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private bool _isSuccess;

    [ObservableProperty]
    private string? _pfxFilePath;

    [ObservableProperty]
    private string _pfxPassword = string.Empty;

    /// <summary>
    /// Expected to be one of ServiceTypes; UploadCertAsync maps any unrecognised value to
    /// "https_rsa".
    /// </summary>
    [ObservableProperty]
    private string _serviceType = "HTTPS RSA";

    private static readonly string[] ServiceTypes =
        ["HTTPS RSA", "HTTPS ECC", "RADIUS Server", "RadSec"];

    public IReadOnlyList<string> AvailableServiceTypes => ServiceTypes;

    public ObservableCollection<ClearPassServer> Servers { get; } = [];

    /// <summary>
    /// Bearer token from the last connect; it is cleared at the start of every attempt, so a failed
    /// reconnect also keeps upload disabled.
    /// </summary>
    private string? _accessToken;

    [RelayCommand(CanExecute = nameof(CanConnect))]
    private async Task ConnectAsync()
    {
        // Validation runs before IsBusy is set, so missing input never disables the commands.
        if (string.IsNullOrWhiteSpace(Host) || string.IsNullOrWhiteSpace(ClientId) || string.IsNullOrWhiteSpace(ClientSecret))
        {
            StatusMessage = "Host, Client ID, and Client Secret are required.";
            IsSuccess = false;
            return;
        }

        IsBusy = true;
        IsSuccess = false;
        StatusMessage = "Connecting to ClearPass...";
        // Old servers, connection flag and token are reset before any network call, so a failure
        // leaves no stale state behind.
        Servers.Clear();
        IsConnected = false;
        _accessToken = null;

        try
        {
            using var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = VerifySSL
                    ? null
                    : static (_, _, _, _) => true
            };

            using var client = new HttpClient(handler)
            {
                BaseAddress = new Uri($"https://{Host.TrimEnd('/')}/api/"),
                Timeout = TimeSpan.FromSeconds(30)
            };

            // Authenticate
            using var authResponse = await client.PostAsync("oauth", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "client_credentials",
                ["client_id"] = ClientId,
                ["client_secret"] = ClientSecret
            }));
            authResponse.EnsureSuccessStatusCode();

            var authJson = await authResponse.Content.ReadAsStringAsync();
            using var authDoc = JsonDocument.Parse(authJson);
            // A missing access_token property makes GetProperty throw, and a JSON null throws
            // here; the catch below turns either into a status message.
            _accessToken = authDoc.RootElement.GetProperty("access_token").GetString()
                ?? throw new InvalidOperationException("No access_token in response.");

            StatusMessage = "Authenticated. Discovering servers...";

            // Fetch servers
            client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _accessToken);

            // Only the first page of at most 100 servers is requested.
            using var clusterResponse = await client.GetAsync("cluster/server?calculate_count=true&offset=0&limit=100");
            clusterResponse.EnsureSuccessStatusCode();

            var clusterJson = await clusterResponse.Content.ReadAsStringAsync();
            using var clusterDoc = JsonDocument.Parse(clusterJson);

            // The response must hold an _embedded.items array, or GetProperty throws into the
            // catch below.
            var items = clusterDoc.RootElement
                .GetProperty("_embedded")
                .GetProperty("items");

            foreach (var item in items.EnumerateArray())
            {
                // A missing management IP becomes an empty string, and a missing server name falls
                // back to the IP.
                var ip = item.TryGetProperty("management_ip", out var mgmtIp) ? mgmtIp.GetString() ?? string.Empty : string.Empty;
                var name = item.TryGetProperty("server_name", out var sName) ? sName.GetString() ?? ip : ip;
                Servers.Add(new ClearPassServer(ip, name));
            }

            IsConnected = true;
            IsSuccess = true;
            StatusMessage = $"Connected. Found {Servers.Count} server(s).";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Connection failed: {ex.Message}";
            IsSuccess = false;
        }
        finally
        {
            // Runs on success and failure alike, so the commands are always re-enabled.
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanUpload))]
    private async Task UploadCertAsync()
    {
        // Re-checks the path at upload time, since the file may have moved after it was chosen.
        if (string.IsNullOrWhiteSpace(PfxFilePath) || !File.Exists(PfxFilePath))
        {
            StatusMessage = "Please select a valid PFX file.";
            IsSuccess = false;
            return;
        }

        // Snapshot of the checked servers, taken before any request so the count stays fixed for
        // the messages.
        var selected = Servers.Where(s => s.IsSelected).ToList();
        if (selected.Count == 0)
        {
            StatusMessage = "Please select at least one server.";
            IsSuccess = false;
            return;
        }

        IsBusy = true;
        IsSuccess = false;
        StatusMessage = $"Uploading certificate to {selected.Count} server(s)...";

        try
        {
            using var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = VerifySSL
                    ? null
                    : static (_, _, _, _) => true
            };

            using var client = new HttpClient(handler)
            {
                BaseAddress = new Uri($"https://{Host.TrimEnd('/')}/api/"),
                Timeout = TimeSpan.FromSeconds(60)
            };

            // The null-forgiving operator relies on CanUpload, which allows this command only when
            // a token is present.
            client.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _accessToken!);

            // The file is read and Base64-encoded once, and the same data is sent to every server.
            var pfxBytes = await File.ReadAllBytesAsync(PfxFilePath);
            var pfxB64 = Convert.ToBase64String(pfxBytes);
            var serviceName = ServiceType switch
            {
                "HTTPS ECC" => "https_ecc",
                "RADIUS Server" => "radius_server",
                "RadSec" => "radsec",
                _ => "https_rsa"
            };

            int successCount = 0;
            var errors = new List<string>();

            // Servers are handled one at a time, and a failure on one is recorded without stopping
            // the rest.
            foreach (var server in selected)
            {
                try
                {
                    var payload = new
                    {
                        server = server.IP,
                        service = serviceName,
                        data = pfxB64,
                        password = PfxPassword
                    };

                    var json = JsonSerializer.Serialize(payload);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    using var result = await client.PostAsync("certificate/service/import", content);

                    // A non-success status does not throw here; it only adds an entry naming the
                    // server and the HTTP code.
                    if (result.IsSuccessStatusCode)
                        successCount++;
                    else
                        errors.Add($"{server.Name}: HTTP {(int)result.StatusCode}");
                }
                catch (Exception ex)
                {
                    errors.Add($"{server.Name}: {ex.Message}");
                }
            }

            if (errors.Count == 0)
            {
                StatusMessage = $"Certificate uploaded successfully to {successCount} server(s).";
                IsSuccess = true;
            }
            else
            {
                // Example: with 3 servers selected and one answering 500, the message is "Uploaded
                // to 2/3 servers." followed by that server's error line.
                StatusMessage = $"Uploaded to {successCount}/{selected.Count} servers.\n" + string.Join("\n", errors);
                // A partial upload still counts as success when at least one server accepted the
                // certificate.
                IsSuccess = successCount > 0;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Upload failed: {ex.Message}";
            IsSuccess = false;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanConnect() => !IsBusy;
    /// <summary>
    /// Needs a stored token as well as IsConnected.
    /// </summary>
    private bool CanUpload() => !IsBusy && IsConnected && !string.IsNullOrEmpty(_accessToken);
}
