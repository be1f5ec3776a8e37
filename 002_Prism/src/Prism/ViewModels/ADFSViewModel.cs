using System.Diagnostics;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Renci.SshNet;

namespace PRISM.ViewModels;

/// <summary>
/// Deploys a PFX to an ADFS server, on this machine or over SSH: the PFX is copied (remote only),
/// imported into LocalMachine\My with PowerShell, set on the ticked ADFS roles, the ADFS service is
/// optionally restarted, and the copied file is removed. Results are reported in StatusMessage.
/// </summary>
public sealed partial class ADFSViewModel : ObservableObject
{
    // Detection / mode
    [ObservableProperty] private bool    _isLocalAdfsDetected;
    [ObservableProperty] private bool    _isLocalMode;

    // SSH connection
    [ObservableProperty] private string  _server           = string.Empty;
    [ObservableProperty] private string  _sshPort          = "22";
    [ObservableProperty] private string  _sshUser          = string.Empty;
    [ObservableProperty] private string  _sshPassword      = string.Empty;
    [ObservableProperty] private bool    _useKeyAuth;
    [ObservableProperty] private string? _sshKeyPath;
    [ObservableProperty] private string  _sshKeyPassphrase = string.Empty;

    // Certificate
    [ObservableProperty] private string? _pfxFilePath;
    [ObservableProperty] private string  _pfxPassword      = string.Empty;

    // Roles — service communications on by default, the token roles off
    [ObservableProperty] private bool _useServiceComm      = true;
    [ObservableProperty] private bool _useTokenSigning;
    [ObservableProperty] private bool _useTokenDecryption;
    [ObservableProperty] private bool _restartService;

    // State
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(TestConnectionCommand))]
    [NotifyCanExecuteChangedFor(nameof(DeployCertCommand))]
    private bool   _isBusy;
    [ObservableProperty] private string _statusMessage     = string.Empty;
    [ObservableProperty] private bool   _isSuccess;

    /// <summary>The Windows service name of ADFS.</summary>
    private const string AdfsServiceName = "adfssrv";

    /// <summary>
    /// Sets IsLocalAdfsDetected when the ADFS service is installed on this machine, and then
    /// switches to local mode. Off Windows, or when PowerShell can't run, nothing is detected.
    /// </summary>
    public async Task DetectLocalAdfsAsync()
    {
        if (!OperatingSystem.IsWindows()) return;
        try
        {
            var (exit, output) = await RunLocalPowerShellAsync(
                $"if (Get-Service -Name {AdfsServiceName} -ErrorAction SilentlyContinue) {{ 'ADFS' }}");
            IsLocalAdfsDetected = exit == 0 && output.Trim() == "ADFS";
            if (IsLocalAdfsDetected) IsLocalMode = true;
        }
        catch
        {
            IsLocalAdfsDetected = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanAct))]
    private async Task TestConnectionAsync()
    {
        // Cleared first, so the same message from a repeated run still raises a change.
        StatusMessage = string.Empty;
        if (!IsLocalMode && ValidateConnection() is { } error)
        {
            Report(false, error);
            return;
        }

        IsBusy = true;
        try
        {
            // Errors are caught and written as plain text: PowerShell run with -EncodedCommand
            // and redirected output would otherwise report them as CLIXML.
            var script = $"try {{ (Get-Service -Name {AdfsServiceName} -ErrorAction Stop).Status }} "
                + "catch { Write-Output \"ERROR: $($_.Exception.Message)\"; exit 1 }";
            if (IsLocalMode)
            {
                var (exit, output) = await RunLocalPowerShellAsync(script);
                Report(exit == 0, exit == 0
                    ? $"Local ADFS service status: {output.Trim()}."
                    : $"ADFS service not found on this machine: {output.Trim()}");
                return;
            }

            // The SSH work runs off the UI thread; the result is reported back on the caller's.
            var (found, status) = await Task.Run(() =>
            {
                using var ssh = new SshClient(BuildConnectionInfo());
                ssh.Connect();
                using var cmd = ssh.RunCommand(PowerShellCommandLine(script));
                return (cmd.ExitStatus == 0, (cmd.Result + cmd.Error).Trim());
            });
            Report(found, found
                ? $"Connected to {Server}. ADFS service status: {status}."
                : $"Connected to {Server}, but the ADFS service was not found: {status}");
        }
        catch (Exception ex)
        {
            Report(false, $"Connection failed: {ex.Message}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanAct))]
    private async Task DeployCertAsync()
    {
        StatusMessage = string.Empty;
        if (ValidateDeploy() is { } error)
        {
            Report(false, error);
            return;
        }

        IsBusy = true;
        try
        {
            string output;
            if (IsLocalMode)
            {
                var (exit, text) = await RunLocalPowerShellAsync(BuildDeployScript(PfxFilePath!));
                if (exit != 0) throw new InvalidOperationException(text.Trim());
                output = text;
            }
            else
            {
                output = await Task.Run(DeployOverSsh);
            }

            var thumbprint = output.Split('\n').Select(l => l.Trim())
                .FirstOrDefault(l => l.StartsWith("Thumbprint: "))?["Thumbprint: ".Length..];
            var target = IsLocalMode ? "this machine" : Server;
            Report(true, $"Certificate {thumbprint} deployed to {target} for {string.Join(", ", SelectedRoleNames())}."
                + (RestartService ? " The ADFS service was restarted." : " Restart the ADFS service to apply it."));
        }
        catch (Exception ex)
        {
            Report(false, $"Deployment failed: {ex.Message}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanAct() => !IsBusy;

    /// <summary>
    /// Copies the PFX to the SSH user's home folder over SFTP, runs the deploy script there and
    /// removes the copy again, whether or not the script succeeded. Returns the script's output.
    /// </summary>
    private string DeployOverSsh()
    {
        var info = BuildConnectionInfo();
        using var sftp = new SftpClient(info);
        using var ssh  = new SshClient(info);
        sftp.Connect();
        ssh.Connect();

        // Windows OpenSSH shows C:\Users\x as /C:/Users/x; PowerShell takes C:/Users/x.
        var home = sftp.WorkingDirectory.TrimEnd('/');
        var remotePath = $"{home}/prism-{Guid.NewGuid():N}.pfx";
        var scriptPath = remotePath.Length > 2 && remotePath[0] == '/' && remotePath[2] == ':'
            ? remotePath[1..] : remotePath;
        try
        {
            using (var file = File.OpenRead(PfxFilePath!))
                sftp.UploadFile(file, remotePath);

            using var cmd = ssh.RunCommand(PowerShellCommandLine(BuildDeployScript(scriptPath)));
            if (cmd.ExitStatus != 0)
                throw new InvalidOperationException((cmd.Result + cmd.Error).Trim());
            return cmd.Result;
        }
        finally
        {
            if (sftp.Exists(remotePath)) sftp.DeleteFile(remotePath);
        }
    }

    private ConnectionInfo BuildConnectionInfo()
    {
        AuthenticationMethod auth = UseKeyAuth
            ? new PrivateKeyAuthenticationMethod(SshUser, string.IsNullOrEmpty(SshKeyPassphrase)
                ? new PrivateKeyFile(SshKeyPath!)
                : new PrivateKeyFile(SshKeyPath!, SshKeyPassphrase))
            : new PasswordAuthenticationMethod(SshUser, SshPassword);
        return new ConnectionInfo(Server.Trim(), int.Parse(SshPort), SshUser, auth)
        {
            Timeout = TimeSpan.FromSeconds(15)
        };
    }

    /// <summary>The SSH fields a remote run needs; null when they are complete.</summary>
    internal string? ValidateConnection()
    {
        if (string.IsNullOrWhiteSpace(Server) || string.IsNullOrWhiteSpace(SshUser))
            return "Server and SSH user are required.";
        if (!int.TryParse(SshPort, out var port) || port is < 1 or > 65535)
            return "SSH port must be a number from 1 to 65535.";
        if (UseKeyAuth)
        {
            if (string.IsNullOrWhiteSpace(SshKeyPath) || !File.Exists(SshKeyPath))
                return "Please select a valid SSH key file.";
        }
        else if (string.IsNullOrEmpty(SshPassword))
        {
            return "SSH password is required.";
        }
        return null;
    }

    /// <summary>What a deployment needs: a PFX, at least one role and, remotely, the SSH fields.</summary>
    internal string? ValidateDeploy()
    {
        if (string.IsNullOrWhiteSpace(PfxFilePath) || !File.Exists(PfxFilePath))
            return "Please select a valid PFX file.";
        if (!UseServiceComm && !UseTokenSigning && !UseTokenDecryption)
            return "Select at least one ADFS role.";
        return IsLocalMode ? null : ValidateConnection();
    }

    private IEnumerable<string> SelectedRoleNames()
    {
        if (UseServiceComm)     yield return "Service Communications";
        if (UseTokenSigning)    yield return "Token Signing";
        if (UseTokenDecryption) yield return "Token Decryption";
    }

    /// <summary>
    /// The PowerShell that imports the PFX at <paramref name="pfxPath"/> (a path on the ADFS
    /// server) into LocalMachine\My, sets it on the ticked roles, restarts ADFS when asked and
    /// writes "Thumbprint: X". Errors end it with exit code 1 and "ERROR: message".
    /// </summary>
    internal string BuildDeployScript(string pfxPath)
    {
        var sb = new StringBuilder();
        sb.AppendLine("$ErrorActionPreference = 'Stop'");
        sb.AppendLine("$ProgressPreference = 'SilentlyContinue'");
        sb.AppendLine("try {");
        sb.AppendLine($"    $pfxPassword = ConvertTo-SecureString -String {Quote(PfxPassword)} -AsPlainText -Force");
        sb.AppendLine($"    $cert = Import-PfxCertificate -FilePath {Quote(pfxPath)} -CertStoreLocation Cert:\\LocalMachine\\My -Password $pfxPassword -Exportable |");
        sb.AppendLine("        Where-Object { $_.HasPrivateKey } | Select-Object -First 1");
        sb.AppendLine("    if (-not $cert) { throw 'The PFX holds no certificate with a private key.' }");
        sb.AppendLine("    $thumb = $cert.Thumbprint");
        if (UseServiceComm)
        {
            sb.AppendLine("    Set-AdfsCertificate -CertificateType Service-Communications -Thumbprint $thumb");
            sb.AppendLine("    Set-AdfsSslCertificate -Thumbprint $thumb");
        }
        // Token certificates can be replaced by hand only while automatic rollover is off.
        if (UseTokenSigning || UseTokenDecryption)
            sb.AppendLine("    Set-AdfsProperties -AutoCertificateRollover $false");
        if (UseTokenSigning)
            sb.AppendLine("    Add-AdfsCertificate -CertificateType Token-Signing -Thumbprint $thumb -IsPrimary");
        if (UseTokenDecryption)
            sb.AppendLine("    Add-AdfsCertificate -CertificateType Token-Decrypting -Thumbprint $thumb -IsPrimary");
        if (RestartService)
            sb.AppendLine($"    Restart-Service -Name {AdfsServiceName} -Force");
        sb.AppendLine("    Write-Output \"Thumbprint: $thumb\"");
        sb.AppendLine("} catch {");
        sb.AppendLine("    Write-Output \"ERROR: $($_.Exception.Message)\"");
        sb.AppendLine("    exit 1");
        sb.AppendLine("}");
        return sb.ToString();
    }

    /// <summary>A PowerShell single-quoted literal: nothing inside is expanded.</summary>
    private static string Quote(string value) => "'" + value.Replace("'", "''") + "'";

    /// <summary>
    /// The script as one command line; -EncodedCommand (UTF-16LE, base64) carries it through
    /// cmd.exe and the SSH server unchanged.
    /// </summary>
    private static string PowerShellCommandLine(string script) =>
        "powershell -NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand "
        + Convert.ToBase64String(Encoding.Unicode.GetBytes(script));

    private static async Task<(int ExitCode, string Output)> RunLocalPowerShellAsync(string script)
    {
        var psi = new ProcessStartInfo("powershell.exe",
            PowerShellCommandLine(script)["powershell ".Length..])
        {
            UseShellExecute        = false,
            CreateNoWindow         = true,
            RedirectStandardOutput = true,
            RedirectStandardError  = true
        };
        using var process = Process.Start(psi)!;
        var stdout = process.StandardOutput.ReadToEndAsync();
        var stderr = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        return (process.ExitCode, await stdout + await stderr);
    }

    private void Report(bool success, string message)
    {
        IsSuccess     = success;
        StatusMessage = message;
    }
}
