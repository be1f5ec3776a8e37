/*
 * A view model that uploads a certificate and private key from a PFX file to a remote certificate
 * API, with a connection test beforehand if wanted. Both commands validate the bound fields first,
 * then set IsBusy, which disables both commands through CanAct until the finally block clears it.
 * Each command builds its own authenticated HttpClient from the connection fields. Outcomes are
 * reported through StatusMessage, IsSuccess and IsConnected. The import path converts the PFX into
 * a PEM certificate and an encrypted PKCS#8 PEM key, then posts them with the service flags as one
 * JSON body.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PRISM.ViewModels;

public sealed partial class ISEViewModel : ObservableObject
{
    // Connection
    [ObservableProperty] private string  _iseHost          = string.Empty;
    [ObservableProperty] private string  _iseHostname      = string.Empty;
    [ObservableProperty] private string  _username         = string.Empty;
    [ObservableProperty] private string  _password         = string.Empty;
    /// <summary>
    /// When false, BuildHttpClient accepts any server certificate instead of using system
    /// validation.
    /// </summary>
    [ObservableProperty] private bool    _verifySSL        = true;

    // File
    [ObservableProperty] private string? _pfxFilePath;
    [ObservableProperty] private string  _pfxPassword      = string.Empty;

    // Certificate metadata
    [ObservableProperty] private string  _friendlyName     = string.Empty;
    /// <summary>
    /// Sent as portalGroupTag on import; only this default is set here, and the user may change it.
    /// </summary>
    [ObservableProperty] private string  _portalGroupTag   = "My Default Portal Certificate Group";

    // Service flags — small set, Portal defaults on, everything else off
    [ObservableProperty] private bool _usePortal           = true;
    [ObservableProperty] private bool _useAdmin            = false;
    [ObservableProperty] private bool _useEAP              = false;
    [ObservableProperty] private bool _useRADIUS           = false;
    [ObservableProperty] private bool _usePxGrid           = false;
    [ObservableProperty] private bool _useSAML             = false;
    [ObservableProperty] private bool _useIMS              = false;

    // State
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(TestConnectionCommand))]
    [NotifyCanExecuteChangedFor(nameof(ImportCertCommand))]
    private bool   _isBusy;
    [ObservableProperty] private string _statusMessage     = string.Empty;
    [ObservableProperty] private bool   _isSuccess;
    [ObservableProperty] private bool   _isConnected;

    /// <summary>
    /// CanAct returns !IsBusy, and IsBusy notifies this command, so the button stays disabled while
    /// either operation is running.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAct))]
    private async Task TestConnectionAsync()
    {
        // Validation happens before IsBusy is set, so these early returns need no finally block to
        // reset it.
        if (string.IsNullOrWhiteSpace(IseHost) ||
            string.IsNullOrWhiteSpace(Username) ||
            string.IsNullOrWhiteSpace(Password))
        {
            StatusMessage = "ISE host, username, and password are required.";
            IsSuccess = false;
            return;
        }

        IsBusy        = true;
        IsSuccess     = false;
        IsConnected   = false;
        StatusMessage = "Testing connection…";

        try
        {
            // The short 15-second timeout suits a single small read. A timeout or network failure
            // throws and lands in the catch below.
            using var http = BuildHttpClient(15);

            // GET the system cert list — lightweight read that verifies credentials
            var certName = string.IsNullOrWhiteSpace(IseHostname) ? "localhost" : IseHostname;
            // Falls back to "localhost" when no hostname is given. Any success status counts as
            // valid credentials.
            var url = $"/api/v1/certs/system-certificate/{certName}?size=1";
            var response = await http.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                IsConnected   = true;
                IsSuccess     = true;
                StatusMessage = "Connection successful.";
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // Non-success statuses are thrown on purpose so that one catch block builds every
                // "Connection failed:" message.
                throw new InvalidOperationException(
                    "Invalid credentials (HTTP 401). Check username and password.");
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                throw new InvalidOperationException(
                    "Access denied (HTTP 403). The account must have ERS Admin or Super Admin rights.");
            }
            else
            {
                // Only the first 300 characters of the body are shown. A 1000-character body is
                // cut to 300, and an empty body gives an empty suffix.
                var body = await response.Content.ReadAsStringAsync();
                throw new InvalidOperationException(
                    $"HTTP {(int)response.StatusCode}: {body[..Math.Min(300, body.Length)]}");
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Connection failed: {ex.Message}";
            IsSuccess     = false;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanAct))]
    private async Task ImportCertAsync()
    {
        // File.Exists also returns false for a path that cannot be accessed, which gives the same
        // message.
        if (string.IsNullOrWhiteSpace(PfxFilePath) || !File.Exists(PfxFilePath))
        {
            StatusMessage = "Please select a valid PFX file.";
            IsSuccess = false;
            return;
        }
        if (string.IsNullOrWhiteSpace(IseHost) ||
            string.IsNullOrWhiteSpace(Username) ||
            string.IsNullOrWhiteSpace(Password))
        {
            StatusMessage = "ISE host, username, and password are required.";
            IsSuccess = false;
            return;
        }
        if (string.IsNullOrWhiteSpace(FriendlyName))
        {
            StatusMessage = "A friendly name is required.";
            IsSuccess = false;
            return;
        }

        IsBusy        = true;
        IsSuccess     = false;
        StatusMessage = "Extracting certificate and key from PFX…";

        try
        {
            // A new random key password is generated for each import. It travels in the body as
            // password, next to the PEM key it decrypts.
            var (certPem, keyPem, keyPassword) = ExtractPemFromPfx(PfxFilePath, PfxPassword);

            StatusMessage = "Importing certificate into ISE…";

            // The timeout is longer than the test's, since the upload carries the certificate and
            // key.
            using var http = BuildHttpClient(60);

            var body = new
            {
                Admin                                = UseAdmin,
                allowExtendedValidity                = true,
                allowOutOfDateCert                   = true,
                allowPortalTagTransferForSameSubject = true,
                allowReplacementOfCertificates       = true,
                allowReplacementOfPortalGroupTag     = true,
                allowRoleTransferForSameSubject      = true,
                allowSHA1Certificates                = true,
                allowWildCardCertificates            = false,
                data                                 = certPem,
                EAP                                  = UseEAP,
                IMS                                  = UseIMS,
                name                                 = FriendlyName,
                password                             = keyPassword,
                Portal                               = UsePortal,
                portalGroupTag                       = PortalGroupTag,
                privateKeyData                       = keyPem,
                pxGrid                               = UsePxGrid,
                RADIUS                               = UseRADIUS,
                SAML                                 = UseSAML,
                validateCertificateExtensions        = false
            };

            // With default options, JsonSerializer keeps the anonymous type's property names as
            // written, so mixed casing such as Admin, pxGrid and privateKeyData reaches the server
            // exactly.
            var bodyJson = JsonSerializer.Serialize(body);
            var content  = new StringContent(bodyJson, Encoding.UTF8, "application/json");

            var response = await http.PostAsync(
                "/api/v1/certs/system-certificate/import",
                content);

            if (response.IsSuccessStatusCode)
            {
                IsSuccess     = true;
                // A successful import also marks the connection as verified, even if
                // TestConnection was never run.
                IsConnected   = true;
                StatusMessage = $"Certificate imported successfully into {IseHost}.";
            }
            else
            {
                // Error bodies are cut to 500 characters, more than the test allows, so validation
                // details from the server stay visible.
                var errBody = await response.Content.ReadAsStringAsync();
                throw new InvalidOperationException(
                    $"HTTP {(int)response.StatusCode}: {errBody[..Math.Min(500, errBody.Length)]}");
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Import failed: {ex.Message}";
            IsSuccess     = false;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Shared CanExecute for both commands.
    /// </summary>
    private bool CanAct() => !IsBusy;

    private HttpClient BuildHttpClient(int timeoutSeconds)
    {
        // Trust the admin node's self-signed certificate
        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = VerifySSL
                ? null  // use system validation
                : (_, _, _, _) => true
        };

        // Normalise host to full base URL
        var host    = IseHost.TrimEnd('/');
        var baseUrl = host.StartsWith("http", StringComparison.OrdinalIgnoreCase)
            ? host
            : $"https://{host}:443";

        // HttpClient disposes the handler along with itself, so the caller's using statement frees
        // both.
        var client = new HttpClient(handler)
        {
            BaseAddress = new Uri(baseUrl),
            Timeout     = TimeSpan.FromSeconds(timeoutSeconds)
        };

        // Basic auth header
        var credBytes = Encoding.UTF8.GetBytes($"{Username}:{Password}");
        // Basic scheme: "username:password" is encoded as UTF-8, then Base64. It goes on every
        // request from this client.
        client.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Basic", Convert.ToBase64String(credBytes));

        // Asks the server for JSON responses.
        client.DefaultRequestHeaders.Accept.Add(
            new MediaTypeWithQualityHeaderValue("application/json"));

        return client;
    }

    /// <summary>
    /// Exports the cert chain PEM and an encrypted PKCS#8 private key PEM from a PFX.
    /// The key PEM is encrypted with a random password that is returned alongside it.
    /// </summary>
    private static (string CertPem, string KeyPem, string KeyPassword) ExtractPemFromPfx(
        string pfxPath, string pfxPassword)
    {
        // Load with both flags so we can re-export the key
        using var cert = new X509Certificate2(
            File.ReadAllBytes(pfxPath),
            pfxPassword,
            X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet);

        // Export certificate (just the leaf, not the full chain)
        var certPem = cert.ExportCertificatePem();

        // Export the private key encrypted — .NET 9 native
        // Use a random passphrase for transit; ISE payload upload requires this
        var keyPassword = Guid.NewGuid().ToString("N");

        // Encrypt the PKCS#8 key with AES-256-CBC and SHA-256
        var pbeParams = new PbeParameters(
            PbeEncryptionAlgorithm.Aes256Cbc,
            System.Security.Cryptography.HashAlgorithmName.SHA256,
            1);

        // Exportable allows the key to be exported again. EphemeralKeySet keeps it in memory
        // rather than in a key store, and disposing the certificate frees it.
        string keyPem;
        // RSA is tried first. GetRSAPrivateKey returns null for a non-RSA key, which moves on to
        // ECDSA. A PFX with neither key type, or with no private key at all, throws, and
        // ImportCertAsync reports that as an import failure.
        var rsaPrivKey = cert.GetRSAPrivateKey();
        if (rsaPrivKey is not null)
        {
            // RSA path — encrypt and export using .NET 9 native PKCS#8 PEM
            keyPem = rsaPrivKey.ExportEncryptedPkcs8PrivateKeyPem(keyPassword, pbeParams);
        }
        else
        {
            // ECDSA path
            var ecPrivKey = cert.GetECDsaPrivateKey()
                ?? throw new InvalidOperationException("No supported private key found in PFX (expected RSA or ECDSA).");
            // Same PbeParameters and password as the RSA branch, so the server gets one format
            // whichever algorithm the key uses.
            keyPem = ecPrivKey.ExportEncryptedPkcs8PrivateKeyPem(keyPassword, pbeParams);
        }

        // Only the leaf certificate is returned as certPem; any chain certificates in the PFX are
        // not included.
        return (certPem, keyPem, keyPassword);
    }

    /// <summary>Call this after construction to set sensible defaults.</summary>
    public void InitDefaults()
    {
        // Fills in the name only when it is empty, so a name set before this call is kept. The
        // timestamp is in local time, to the minute.
        if (string.IsNullOrEmpty(FriendlyName))
            FriendlyName = $"PRISM Import {DateTime.Now:yyyy-MM-dd HH:mm}";
    }
}
