using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PRISM.Services;

/// <summary>
/// Trial and licence state. The trial starts on first use and is recorded in AppSettings; a key
/// counts only while the licence server accepts it, which is asked on every check.
/// </summary>
public sealed class LicenseService : ObservableObject
{
    public static LicenseService Instance { get; } = new();

    /// <summary>Length of the trial in days, counted from the first check.</summary>
    public const int TrialDays = 14;

    private const string DefaultServerUrl = "https://licenses.example";

    // AppSettings keys
    private const string ServerUrlSetting  = "licenseServerUrl";
    private const string KeySetting        = "licenseKey";
    private const string TrialStartSetting = "trialStartedUtc";
    private const string LastSeenSetting   = "trialLastSeenUtc";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    private LicenseStateKind _state = LicenseStateKind.Loading;
    private bool _isActivating;
    private string? _activationError;
    private int _trialDaysRemaining;

    private LicenseService() { }

    public LicenseStateKind State
    {
        get => _state;
        private set { if (SetProperty(ref _state, value)) OnPropertyChanged(nameof(IsGated)); }
    }

    public bool IsActivating
    {
        get => _isActivating;
        private set => SetProperty(ref _isActivating, value);
    }

    public string? ActivationError
    {
        get => _activationError;
        private set => SetProperty(ref _activationError, value);
    }

    public int TrialDaysRemaining
    {
        get => _trialDaysRemaining;
        private set => SetProperty(ref _trialDaysRemaining, value);
    }

    /// <summary>True once the trial has ended without an accepted key.</summary>
    public bool IsGated => State == LicenseStateKind.TrialExpired;

    private static string ServerUrl => (AppSettings.Get(ServerUrlSetting) ?? DefaultServerUrl).TrimEnd('/');

    public async Task CheckLicenseAsync()
    {
        var key = AppSettings.Get(KeySetting);
        if (!string.IsNullOrEmpty(key))
        {
            var (accepted, _) = await AskServerAsync("validate", key).ConfigureAwait(false);
            if (accepted)
            {
                State = LicenseStateKind.Licensed;
                return;
            }
        }
        ApplyTrialState();
    }

    public async Task<bool> ActivateLicenseAsync(string key)
    {
        key = key.Trim();
        IsActivating = true;
        ActivationError = null;
        try
        {
            var (accepted, error) = await AskServerAsync("activate", key).ConfigureAwait(false);
            if (!accepted)
            {
                ActivationError = error;
                return false;
            }
            AppSettings.Set(KeySetting, key);
            State = LicenseStateKind.Licensed;
            return true;
        }
        finally
        {
            IsActivating = false;
        }
    }

    public void DeactivateLicense()
    {
        var key = AppSettings.Get(KeySetting);
        AppSettings.Set(KeySetting, null);
        ActivationError = null;
        // The server is told so the seat is freed; the local state does not wait for it.
        if (!string.IsNullOrEmpty(key)) _ = AskServerAsync("deactivate", key);
        ApplyTrialState();
    }

    private void ApplyTrialState()
    {
        var now = DateTime.UtcNow;
        var startText = AppSettings.Get(TrialStartSetting);
        DateTime start;
        if (startText is null)
        {
            start = now;
            AppSettings.Set(TrialStartSetting, start.ToString("O"));
        }
        else if (!DateTime.TryParse(startText, null, System.Globalization.DateTimeStyles.RoundtripKind, out start)
                 || start.ToUniversalTime() > now)
        {
            // An unreadable start, or one later than now, does not begin a new trial.
            start = DateTime.MinValue;
        }

        // A clock set back is read as the latest time seen.
        if (DateTime.TryParse(AppSettings.Get(LastSeenSetting), null,
                System.Globalization.DateTimeStyles.RoundtripKind, out var lastSeen) && lastSeen.ToUniversalTime() > now)
            now = lastSeen.ToUniversalTime();
        else
            AppSettings.Set(LastSeenSetting, now.ToString("O"));

        var left = start.ToUniversalTime().AddDays(TrialDays) - now;
        TrialDaysRemaining = left <= TimeSpan.Zero ? 0 : (int)Math.Ceiling(left.TotalDays);
        State = left > TimeSpan.Zero ? LicenseStateKind.Trial : LicenseStateKind.TrialExpired;
    }

    /// <summary>
    /// POSTs {"key", "device"} to {server}/v1/licenses/{action}. Accepted only on a success status
    /// whose JSON says "valid": true; otherwise the server's "error" text or a reason is returned.
    /// </summary>
    private static async Task<(bool Accepted, string Error)> AskServerAsync(string action, string key)
    {
        try
        {
            using var response = await Http.PostAsJsonAsync($"{ServerUrl}/v1/licenses/{action}",
                new { key, device = Environment.MachineName }).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            JsonElement root = default;
            try { root = JsonDocument.Parse(body).RootElement; } catch (JsonException) { }

            if (response.IsSuccessStatusCode && root.ValueKind == JsonValueKind.Object
                && root.TryGetProperty("valid", out var valid) && valid.ValueKind == JsonValueKind.True)
                return (true, string.Empty);

            var error = root.ValueKind == JsonValueKind.Object && root.TryGetProperty("error", out var e)
                        && e.ValueKind == JsonValueKind.String
                ? e.GetString()!
                : $"The license server refused the key (HTTP {(int)response.StatusCode}).";
            return (false, error);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or UriFormatException)
        {
            return (false, $"Could not reach the license server: {ex.Message}");
        }
    }
}
