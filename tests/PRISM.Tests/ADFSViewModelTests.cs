/*
 * Drives ADFSViewModel through its commands. The tests cover input checks before any connection,
 * the PowerShell script built for the chosen certificate roles, a connection to a closed local
 * port, and, when the machine allows it, a full run against a temporary OpenSSH daemon. Each test
 * starts from a view model filled with valid remote settings by Remote plus a small PFX file from
 * TempPfx, then changes only what the case needs. StatusMessage, IsSuccess and IsBusy are the
 * observed results.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PRISM.ViewModels;

namespace PRISM.Tests;

public class ADFSViewModelTests
{
    /// <summary>
    /// Valid settings for password login to port 22 on loopback; each test overrides only the
    /// fields it needs.
    /// </summary>
    private static ADFSViewModel Remote(string pfx) => new()
    {
        PfxFilePath = pfx, Server = "127.0.0.1", SshPort = "22", SshUser = "admin", SshPassword = "pw"
    };

    private static string TempPfx()
    {
        var path = Path.Combine(TestSetup.NewDir(), "site.pfx");
        // The file exists, which is what the PFX check needs here; its three bytes are not a real
        // certificate.
        File.WriteAllBytes(path, [1, 2, 3]);
        return path;
    }

    [Theory]
    [InlineData("nopfx",   "Please select a valid PFX file.")]
    [InlineData("noroles", "Select at least one ADFS role.")]
    [InlineData("noserver", "Server and SSH user are required.")]
    [InlineData("port0",   "SSH port must be a number from 1 to 65535.")]
    [InlineData("porttext", "SSH port must be a number from 1 to 65535.")]
    [InlineData("nopass",  "SSH password is required.")]
    [InlineData("nokey",   "Please select a valid SSH key file.")]
    public async Task Deploy_RefusesIncompleteInput_AndRepeatsTheMessage(string fault, string expected)
    {
        var vm = Remote(TempPfx());
        // Each case breaks exactly one input, and the expected message shows which check must fire
        // for it.
        switch (fault)
        {
            case "nopfx":    vm.PfxFilePath = Path.Combine(TestSetup.NewDir(), "missing.pfx"); break;
            // Clearing service communication must leave no role selected, so the token roles are
            // expected to default to off.
            case "noroles":  vm.UseServiceComm = false; break;
            case "noserver": vm.Server = " "; break;
            case "port0":    vm.SshPort = "0"; break;
            case "porttext": vm.SshPort = "ssh"; break;
            case "nopass":   vm.SshPassword = ""; break;
            // Key login with a path inside a fresh, empty folder, so the key file does not exist.
            case "nokey":    vm.UseKeyAuth = true; vm.SshKeyPath = Path.Combine(TestSetup.NewDir(), "id"); break;
        }
        var shown = new List<string>();
        // Records every non-empty status text at the moment it is raised, so a repeated message is
        // counted only if PropertyChanged fires each time.
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(vm.StatusMessage) && vm.StatusMessage != "") shown.Add(vm.StatusMessage);
        };

        // The page closes its bar before each run: the same message must be raised again.
        await vm.DeployCertCommand.ExecuteAsync(null);
        await vm.DeployCertCommand.ExecuteAsync(null);

        // Exactly two entries are expected, so no other non-empty status, such as a progress text,
        // may be raised during a refused run.
        Assert.Equal([expected, expected], shown);
        Assert.False(vm.IsSuccess);
        Assert.False(vm.IsBusy);
    }

    [Theory]
    [InlineData(true,  false, false, false)]
    [InlineData(false, true,  false, true)]
    [InlineData(false, false, true,  false)]
    [InlineData(true,  true,  true,  true)]
    public void DeployScript_SetsOnlyTheTickedRoles(bool service, bool signing, bool decryption, bool restart)
    {
        // The PFX password contains an apostrophe to test quoting in the generated script.
        var vm = new ADFSViewModel
        {
            UseServiceComm = service, UseTokenSigning = signing, UseTokenDecryption = decryption,
            RestartService = restart, PfxPassword = "it's"
        };

        var script = vm.BuildDeployScript("C:/Users/admin/prism.pfx");

        // Inside a PowerShell single-quoted literal, the apostrophe must appear doubled.
        Assert.Contains("ConvertTo-SecureString -String 'it''s'", script);
        Assert.Contains("Import-PfxCertificate -FilePath 'C:/Users/admin/prism.pfx' -CertStoreLocation Cert:\\LocalMachine\\My", script);
        Assert.Equal(service, script.Contains("Set-AdfsCertificate -CertificateType Service-Communications -Thumbprint $thumb"));
        Assert.Equal(service, script.Contains("Set-AdfsSslCertificate -Thumbprint $thumb"));
        // Automatic rollover is turned off only when a token role is set, not when service
        // communication is the only role.
        Assert.Equal(signing || decryption, script.Contains("Set-AdfsProperties -AutoCertificateRollover $false"));
        Assert.Equal(signing, script.Contains("Add-AdfsCertificate -CertificateType Token-Signing -Thumbprint $thumb -IsPrimary"));
        Assert.Equal(decryption, script.Contains("Add-AdfsCertificate -CertificateType Token-Decrypting -Thumbprint $thumb -IsPrimary"));
        Assert.Equal(restart, script.Contains("Restart-Service -Name adfssrv -Force"));
        // All four role combinations must produce a script with a failing exit path.
        Assert.Contains("exit 1", script);
    }

    [Fact]
    public async Task TestConnection_ReportsAnUnreachableServer()
    {
        // Port 0 lets the OS pick a free port, which the test reads back before releasing it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();   // nothing listens there now
        var vm = Remote(TempPfx());
        vm.SshPort = port.ToString();

        await vm.TestConnectionCommand.ExecuteAsync(null);

        Assert.StartsWith("Connection failed: ", vm.StatusMessage);
        Assert.False(vm.IsSuccess);
        Assert.False(vm.IsBusy);
    }

    /// <summary>
    /// Against an OpenSSH server on 127.0.0.1 that the test starts (when sshd is installed and the
    /// run is root): key authentication with a passphrase, the PFX copy over SFTP and its removal
    /// after the (here missing) PowerShell fails, and a refused login.
    /// </summary>
    [Fact]
    public async Task OverOpenSsh_CopiesRunsAndCleansUp()
    {
        const string sshd = "/usr/sbin/sshd";
        // Returns without asserting unless sshd and ssh-keygen are present and the test runs as
        // root, because the daemon is started directly and the login user is root.
        if (!File.Exists(sshd) || !File.Exists("/usr/bin/ssh-keygen") || Environment.UserName != "root") return;

        var dir = TestSetup.NewDir();
        var home = Directory.CreateDirectory(Path.Combine(dir, "home")).FullName;
        // The host key has no passphrase; the client key is protected by "phrase", which the view
        // model must supply to load it.
        Run("/usr/bin/ssh-keygen", "-q", "-t", "ed25519", "-N", "", "-f", Path.Combine(dir, "host"));
        Run("/usr/bin/ssh-keygen", "-q", "-t", "ed25519", "-N", "phrase", "-f", Path.Combine(dir, "client"));
        File.Copy(Path.Combine(dir, "client.pub"), Path.Combine(dir, "authorized_keys"));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The daemon listens only on loopback at the chosen port and keeps its keys and pid file
        // in the temp folder. It accepts public keys only and starts SFTP sessions in the empty
        // home folder, so uploaded files can be counted there.
        File.WriteAllLines(Path.Combine(dir, "sshd_config"),
        [
            "ListenAddress 127.0.0.1", $"Port {port}", $"HostKey {dir}/host", $"PidFile {dir}/sshd.pid",
            $"AuthorizedKeysFile {dir}/authorized_keys", "StrictModes no", "UsePAM no",
            "PasswordAuthentication no", "KbdInteractiveAuthentication no", "PermitRootLogin prohibit-password",
            $"Subsystem sftp internal-sftp -d {home}"
        ]);
        // sshd expects this privilege-separation directory to exist before it starts.
        Directory.CreateDirectory("/run/sshd");
        // -D keeps sshd in the foreground so this Process owns it and Kill can stop it, and -e
        // sends its log to stderr.
        using var server = Process.Start(new ProcessStartInfo(sshd, ["-D", "-e", "-f", Path.Combine(dir, "sshd_config")])
        { RedirectStandardError = true })!;
        try
        {
            // Polls up to 50 times at 100 ms, about five seconds, until the port accepts a
            // connection; the test goes on even if it never does.
            for (var i = 0; i < 50 && !Listening(port); i++) await Task.Delay(100);
            var vm = Remote(TempPfx());
            vm.SshUser = "root";
            vm.SshPort = port.ToString();
            vm.UseKeyAuth = true;
            vm.SshKeyPath = Path.Combine(dir, "client");
            vm.SshKeyPassphrase = "phrase";

            await vm.TestConnectionCommand.ExecuteAsync(null);
            // Key login with the passphrase succeeds, but the service check on the remote side
            // finds nothing, which gives this message.
            Assert.StartsWith("Connected to 127.0.0.1, but the ADFS service was not found: ", vm.StatusMessage);

            await vm.DeployCertCommand.ExecuteAsync(null);
            Assert.StartsWith("Deployment failed: ", vm.StatusMessage);
            Assert.Contains("powershell", vm.StatusMessage);   // the copy succeeded; the command ran
            Assert.Empty(Directory.GetFiles(home));             // and the copy was removed
            Assert.False(vm.IsSuccess);

            // With key login cleared, the password "pw" set by Remote is used again.
            vm.UseKeyAuth = false;
            await vm.TestConnectionCommand.ExecuteAsync(null);
            Assert.StartsWith("Connection failed: ", vm.StatusMessage);   // the server takes keys only
            Assert.False(vm.IsSuccess);
        }
        finally
        {
            // Runs even when an assertion fails, so the daemon does not outlive the test.
            server.Kill();
        }
    }

    /// <summary>
    /// Runs a tool to completion and fails the test on any non-zero exit code.
    /// </summary>
    private static void Run(string file, params string[] args)
    {
        using var p = Process.Start(new ProcessStartInfo(file, args))!;
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
    }

    /// <summary>
    /// A successful connect means the daemon is accepting connections; a refused connect surfaces
    /// as SocketException and returns false.
    /// </summary>
    private static bool Listening(int port)
    {
        try { using var c = new TcpClient(); c.Connect(IPAddress.Loopback, port); return true; }
        catch (SocketException) { return false; }
    }
}
