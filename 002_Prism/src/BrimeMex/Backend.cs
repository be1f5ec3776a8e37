using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using Microsoft.Win32;

namespace BrimeMex;

/// <summary>
/// The lighting side of the program: takes the board's lighting over from the ASUS service, starts
/// the bundled OpenRGB server (OpenRGB\OpenRGB.exe beside the program) in a job that ends it with
/// this process, and connects an RgbClient to it on 127.0.0.1.
/// </summary>
internal sealed class Backend
{
    internal const string LightingServiceName = "LightingService";
    internal static string ServerPath => Path.Combine(AppContext.BaseDirectory, "OpenRGB", "OpenRGB.exe");
    private readonly LightingOwnership ownership = new(new WindowsLightingService(LightingServiceName), new FileLightingBackupStore(), Log);
    private OwnedProcessJob? job;
    private Process? server;
    private RgbClient? client;

    /// <summary>The PawnIO driver OpenRGB needs for SMBus access to the memory sticks.</summary>
    internal bool PawnInstalled
    {
        get
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\PawnIO");
            return key is not null;
        }
    }

    /// <summary>A server still running, or a takeover of the ASUS service not yet confirmed, must be undone before exit.</summary>
    internal bool NeedsCleanup => server is not null || ownership.NeedsRollback;

    internal async Task<RgbClient> StartAsync(CancellationToken token)
    {
        await StopAsync();
        await ownership.AcquireAsync();
        try
        {
            if (!File.Exists(ServerPath)) throw new FileNotFoundException("缺少随程序提供的 OpenRGB 控制模块。", ServerPath);
            int port = FreePort();
            job = new OwnedProcessJob();
            var start = new ProcessStartInfo(ServerPath) { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = Path.GetDirectoryName(ServerPath)! };
            foreach (string argument in new[] { "--server", "--server-port", port.ToString(System.Globalization.CultureInfo.InvariantCulture) }) start.ArgumentList.Add(argument);
            server = job.Start(start);
            Log("控制模块已启动，端口 " + port);
            // The server opens its port only after it has scanned the devices, which can take a while.
            var deadline = DateTime.UtcNow.AddSeconds(45);
            while (true)
            {
                token.ThrowIfCancellationRequested();
                if (server.HasExited) throw new IOException("控制模块已退出，代码 " + server.ExitCode + "。");
                var attempt = new RgbClient();
                try
                {
                    await attempt.ConnectAsync(port, token);
                    ownership.AssertExclusive();
                    return client = attempt;
                }
                catch (Exception ex) when (ex is SocketException or IOException or OperationCanceledException && !token.IsCancellationRequested && DateTime.UtcNow < deadline)
                {
                    attempt.Dispose();
                    await Task.Delay(500, token);
                }
            }
        }
        catch
        {
            await StopAsync();
            throw;
        }
    }

    /// <summary>Called once the devices have been read: the takeover is kept from now on.</summary>
    internal void CommitConnection() => ownership.Commit();

    internal void AssertExclusive() => ownership.AssertExclusive();

    /// <summary>A backed-up configuration of the ASUS service that can be given back.</summary>
    internal bool CanRestore => ownership.CanRestore;

    /// <summary>Ends the server first, so the service is given back a board nothing else holds.</summary>
    internal async Task RestoreAsync()
    {
        await StopAsync();
        await ownership.RestoreAsync();
    }

    /// <summary>Closes the client, ends the server and gives back an unconfirmed takeover.</summary>
    internal async Task StopAsync()
    {
        client?.Dispose();
        client = null;
        if (server is not null)
        {
            try { if (!server.HasExited) { server.Kill(); await server.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(10)); } }
            catch (Exception ex) when (ex is InvalidOperationException or System.TimeoutException or System.ComponentModel.Win32Exception) { Log("控制模块结束未确认：" + ex.Message); }
            server.Dispose();
            server = null;
        }
        job?.Dispose();
        job = null;
        await ownership.EndSessionAsync();
    }

    internal static void Log(string message) => RollingLog.Write("backend", message);

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        finally { listener.Stop(); }
    }
}

/// <summary>A Windows service through the service manager; its start type is changed with sc.exe.</summary>
internal sealed class WindowsLightingService(string name) : ILightingService
{
    public LightingServiceState? Inspect()
    {
        using var controller = new ServiceController(name);
        try
        {
            var status = controller.Status;
            using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name);
            bool delayed = key?.GetValue("DelayedAutostart") is int value && value != 0;
            return new LightingServiceState((int)controller.StartType, delayed, status is not (ServiceControllerStatus.Stopped or ServiceControllerStatus.StopPending));
        }
        catch (InvalidOperationException) { return null; }
    }

    public async Task SetStartupAsync(int startType, bool delayedAutoStart)
    {
        string start = startType switch
        {
            0 => "boot", 1 => "system", 2 => delayedAutoStart ? "delayed-auto" : "auto", 3 => "demand", 4 => "disabled",
            _ => throw new ArgumentOutOfRangeException(nameof(startType))
        };
        var info = new ProcessStartInfo("sc.exe") { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string argument in new[] { "config", name, "start=", start }) info.ArgumentList.Add(argument);
        using var process = Process.Start(info) ?? throw new IOException("无法调用服务管理器。");
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(15));
        if (process.ExitCode != 0) throw new IOException("服务启动方式未能修改：" + (await output) + (await errors));
    }

    public Task StopAsync() => Task.Run(() =>
    {
        using var controller = new ServiceController(name);
        if (controller.Status is not (ServiceControllerStatus.Stopped or ServiceControllerStatus.StopPending)) controller.Stop();
        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(20));
    });

    public Task StartAsync() => Task.Run(() =>
    {
        using var controller = new ServiceController(name);
        if (controller.Status is not (ServiceControllerStatus.Running or ServiceControllerStatus.StartPending)) controller.Start();
        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(20));
    });
}
