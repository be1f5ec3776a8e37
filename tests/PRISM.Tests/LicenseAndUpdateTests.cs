/*
 * Drives the shared LicenseService through trial, expired and activation states by writing
 * settings through AppSettings and then calling CheckLicenseAsync to recompute. Refused and
 * unreachable activation servers are tried, and the test checks that a stored key alone does not
 * license. Update tests serve an appcast and a download from a loopback server, then check whether
 * UpdateService offers the version and that the download arrives whole with progress reaching 1.0.
 * The service and the settings outlive each test, so every test resets the relevant keys first.
 */
using LicenseServer;
using PRISM.Services;

namespace PRISM.Tests;

public class LicenseAndUpdateTests
{
    /// <summary>
    /// This is one instance for the whole process, so state carries from test to test. Each test
    /// sets its settings and calls CheckLicenseAsync again before asserting.
    /// </summary>
    private static readonly LicenseService License = LicenseService.Instance;

    /// <summary>
    /// The start time is stored as a round-trip "O" string, or cleared when null. The last-seen
    /// time and the license key are cleared so that neither can affect the next check.
    /// </summary>
    private static void ResetTrial(DateTime? startedUtc)
    {
        AppSettings.Set("trialStartedUtc", startedUtc?.ToString("O"));
        AppSettings.Set("trialLastSeenUtc", null);
        AppSettings.Set("licenseKey", null);
    }

    [Fact]
    public async Task FreshStart_IsTrialWithFullDayCount()
    {
        // With no recorded start, the check begins a fresh trial with every day remaining.
        ResetTrial(null);
        await License.CheckLicenseAsync();

        Assert.Equal(LicenseStateKind.Trial, License.State);
        Assert.Equal(LicenseService.TrialDays, License.TrialDaysRemaining);
        Assert.False(License.IsGated);
    }

    /// <summary>
    /// The first case starts TrialDays+1 days ago, so the trial has expired with 0 days left. The
    /// second starts TrialDays−0.5 days ago and leaves half a day, which is reported as 1, so the
    /// count rounds up.
    /// </summary>
    [Theory]
    [InlineData(-(LicenseService.TrialDays + 1), LicenseStateKind.TrialExpired, 0)]
    [InlineData(-LicenseService.TrialDays + 0.5, LicenseStateKind.Trial, 1)]
    [InlineData(5, LicenseStateKind.TrialExpired, 0)] // a start later than now begins no new trial
    public async Task TrialStart_DecidesStateAndDaysLeft(double startOffsetDays, LicenseStateKind state, int daysLeft)
    {
        ResetTrial(DateTime.UtcNow.AddDays(startOffsetDays));
        await License.CheckLicenseAsync();

        Assert.Equal(state, License.State);
        Assert.Equal(daysLeft, License.TrialDaysRemaining);
        // In these cases gating is on exactly when the trial has expired.
        Assert.Equal(state == LicenseStateKind.TrialExpired, License.IsGated);
    }

    [Fact]
    public async Task ClockSetBack_CountsFromTheLatestTimeSeen()
    {
        ResetTrial(DateTime.UtcNow.AddDays(-20));
        // The last-seen time is 30 days ahead, so 50 days count from the start. The check measures
        // to the later of that time and the clock, so setting the clock back gains nothing.
        AppSettings.Set("trialLastSeenUtc", DateTime.UtcNow.AddDays(30).ToString("O"));
        await License.CheckLicenseAsync();
        Assert.True(License.IsGated);
    }

    [Fact]
    public async Task Activation_RefusedByServer_StaysInTrial_AndStoredKeyDoesNotLicense()
    {
        using var server = new LicenseServerStub();
        // Activation calls go to the local stub, which refuses the key.
        AppSettings.Set("licenseServerUrl", server.BaseUrl);
        ResetTrial(DateTime.UtcNow.AddDays(-2));
        await License.CheckLicenseAsync();

        // A refused key returns false, sets the message, clears IsActivating, leaves the trial in
        // place and saves no key.
        Assert.False(await License.ActivateLicenseAsync("AAAA-BBBB-CCCC"));
        Assert.Equal("This license key is not valid.", License.ActivationError);
        Assert.False(License.IsActivating);
        Assert.Equal(LicenseStateKind.Trial, License.State);
        Assert.Null(AppSettings.Get("licenseKey"));

        // A key written straight into settings, without the server approving it, still leaves the
        // state at Trial.
        AppSettings.Set("licenseKey", "AAAA-BBBB-CCCC");
        await License.CheckLicenseAsync();
        Assert.Equal(LicenseStateKind.Trial, License.State);

        // Nothing is expected to answer on loopback port 1, so the error changes to the
        // unreachable message instead of the refusal.
        AppSettings.Set("licenseServerUrl", "http://127.0.0.1:1");
        Assert.False(await License.ActivateLicenseAsync("AAAA-BBBB-CCCC"));
        Assert.StartsWith("Could not reach the license server", License.ActivationError);
        // Deactivation removes the stored key.
        License.DeactivateLicense();
        Assert.Null(AppSettings.Get("licenseKey"));
    }

    /// <summary>
    /// Only 9.0.1 is offered. 7.3.3 and 7.2.10 are expected not to be newer than the running build.
    /// </summary>
    [Theory]
    [InlineData("9.0.1", true)]
    [InlineData("7.3.3", false)]
    [InlineData("7.2.10", false)]
    public async Task UpdateCheck_ReadsAppcastOnLoopback(string latest, bool offered)
    {
        // The server answers by path: "/appcast.xml" returns a feed holding the version under
        // test, and every other path returns 5000 bytes that stand in for the installer.
        using var server = new LoopbackServer(r => r.Path switch
        {
            "/appcast.xml" => new(200, $"""
                <rss xmlns:sparkle="http://www.andymatuschak.org/xml-namespaces/sparkle"><channel>
                <item><title>PRISM</title><sparkle:shortVersionString>{latest}</sparkle:shortVersionString></item>
                </channel></rss>
                """, "application/xml"),
            _ => new(200, new string('x', 5000), "application/octet-stream"),
        }, tls: false);
        AppSettings.Set("updateAppcastUrl", $"http://{server.Authority}/appcast.xml");
        AppSettings.Set("updateDownloadBaseUrl", $"http://{server.Authority}/dl/");

        // CheckAsync returns null when the feed holds no newer version.
        var info = await UpdateService.CheckAsync();

        Assert.Equal(offered, info is not null);
        if (info is null) return;
        // The download URL is built from the download base plus "PRISM-Windows-V", the version and
        // ".exe".
        Assert.Equal($"http://{server.Authority}/dl/PRISM-Windows-V{latest}.exe", info.DownloadUrl);
        var dest = Path.Combine(TestSetup.NewDir(), "setup.exe");
        var progress = new List<double>();
        // SyncProgress is used instead of Progress<T>, which can post reports to another thread.
        // That could leave the list incomplete when the assertions run.
        await UpdateService.DownloadUpdateAsync(info.DownloadUrl, dest, new SyncProgress(progress.Add));
        Assert.Equal(5000, new FileInfo(dest).Length);
        // The final report is 1.0, meaning the download has finished.
        Assert.Equal(1.0, progress.Last());
    }

    /// <summary>
    /// Calls the given action on the reporting thread, so every value is in the list before
    /// DownloadUpdateAsync returns.
    /// </summary>
    private sealed class SyncProgress(Action<double> report) : IProgress<double>
    {
        public void Report(double value) => report(value);
    }
}
