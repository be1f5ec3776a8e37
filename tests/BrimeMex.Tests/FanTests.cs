/*
 * Checks the fan policy and the elevated hardware worker that applies it. The first tests call
 * FanPolicy and FanGroupPolicy directly with requests built by Fan. The worker test holds the
 * server end of a named pipe that HardwareWorker connects to, and each message either way is one
 * line of JSON. MonitorConnectionTests runs the test assembly's own executable with "--connection"
 * and checks the one JSON line it prints. Both worker tests return at once without elevation, and
 * each points PRISM_DATA_DIR at a new temp folder so runs share no data.
 */
using System.IO.Pipes;
using System.Text.Json;
using BrimeMex;

namespace BrimeMex.Tests;

// The worker admits one instance per machine (a named mutex), so its tests do not run side by side.
[Collection("monitor worker")]
public sealed class FanTests
{
    /// <summary>
    /// Every request is role-confirmed and CPU-driven, with hysteresis 2 and a 30 s fall time, so a
    /// test varies only the mode and the controller id.
    /// </summary>
    private static FanRequest Fan(string mode, string id = "/lpc/nct6798d/0/control/0") =>
        new() { Id = id, Mode = mode, RoleConfirmed = true, TemperatureSource = "cpu", Hysteresis = 2, FallSeconds = 30 };

    /// <summary>
    /// One point per preset curve, compared to six decimals: for example, balanced at 62.5 degrees
    /// must give duty 75, and full gives 100 even at 40.
    /// </summary>
    [Theory]
    [InlineData("quiet", 45, 45)]
    [InlineData("balanced", 62.5, 75)]
    [InlineData("cool", 20, 65)]
    [InlineData("full", 40, 100)]
    public void Preset_duty_follows_its_curve(string mode, double temperature, double duty) =>
        Assert.Equal(duty, FanPolicy.Duty(Fan(mode), temperature), 6);

    [Fact]
    public void Custom_curve_interpolates_and_an_unreadable_or_hot_cpu_gives_full_speed()
    {
        var fan = Fan("curve");
        fan.Curve = [new(30, 40), new(70, 100)];
        Assert.Null(FanPolicy.Validate(fan));
        // Between (30, 40) and (70, 100), the duty at 50 is 40 + (50 - 30) / (70 - 30) * 60 = 70.
        Assert.Equal(70, FanPolicy.Duty(fan, 50));
        // Both a missing temperature and a reading past the last point (80) give 100.
        Assert.Equal(100, FanPolicy.Duty(fan, null));
        Assert.Equal(100, FanPolicy.Duty(fan, 80));
        // A curve whose duty falls as the temperature rises must fail validation.
        fan.Curve = [new(30, 60), new(70, 50)];
        Assert.NotNull(FanPolicy.Validate(fan));
    }

    [Fact]
    public void Group_policy_takes_one_preset_and_only_confirmed_fans()
    {
        // Two fans on different channels with one preset pass. Mixed presets, a repeated id, or a
        // fan with the pump role in the group each return an error.
        Assert.Null(FanGroupPolicy.Validate([Fan("cool"), Fan("cool", "/lpc/nct6798d/0/control/1")]));
        Assert.NotNull(FanGroupPolicy.Validate([Fan("cool"), Fan("quiet", "/lpc/nct6798d/0/control/1")]));
        Assert.NotNull(FanGroupPolicy.Validate([Fan("cool"), Fan("cool")]));
        var pump = Fan("full", "/lpc/nct6798d/0/control/3"); pump.Role = "pump";
        Assert.NotNull(FanGroupPolicy.Validate([Fan("full"), pump]));
    }

    [Fact]
    public async Task Worker_sends_snapshots_and_drives_a_fan_over_the_pipe_and_refuses_other_controllers()
    {
        if (!Program.IsAdmin) return; // the worker runs only elevated
        Environment.SetEnvironmentVariable("PRISM_DATA_DIR", Path.Combine(Path.GetTempPath(), "brimemex-worker-" + Guid.NewGuid().ToString("N")));
        string name = "BrimeMex-Monitor-" + Guid.NewGuid().ToString("N");
        await using var pipe = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
        // RunAsync is started against the unique pipe name and must connect within 10 s.
        var worker = HardwareWorker.RunAsync(name);
        await pipe.WaitForConnectionAsync().WaitAsync(TimeSpan.FromSeconds(10));
        using var reader = new StreamReader(pipe, leaveOpen: true);
        await using var writer = new StreamWriter(pipe, leaveOpen: true) { AutoFlush = true };
        // Each snapshot arrives as one line read with MonitorJson.Options, and each read fails
        // after 10 s.
        async Task<HardwareSnapshot> Next() => JsonSerializer.Deserialize<HardwareSnapshot>((await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10)))!, MonitorJson.Options)!;
        async Task<HardwareSnapshot> Send(HardwareCommand command)
        {
            await writer.WriteLineAsync(JsonSerializer.Serialize(command));
            // Snapshots keep arriving while a command runs, so Send skips up to 10 of them until
            // one carries a reply with the command's Id.
            for (int i = 0; i < 10; i++) { var s = await Next(); if (s.Reply?.Id == command.Id) return s; }
            throw new TimeoutException();
        }

        var first = await Next();
        Assert.True(first.CanSetFans);
        Assert.Contains(first.Sensors, s => s.HardwareType == "Cpu" && s.Kind == "Temperature");
        var accepted = await Send(new HardwareCommand { Id = "a", Action = "fan", Fan = Fan("full") });
        Assert.True(accepted.Reply!.Accepted, accepted.Reply.Message);
        // After full mode is accepted, the next snapshot must show control/0 at duty 100 and 2000
        // rpm.
        var fan = (await Next()).Fans.Single(f => f.Id == "/lpc/nct6798d/0/control/0");
        Assert.Equal((100f, 2000f), (fan.Duty, fan.Rpm));
        // A fan on another controller and control/3 on the same controller are both refused.
        var refused = await Send(new HardwareCommand { Id = "b", Action = "fan", Fan = Fan("full", "/lpc/it8689e/0/control/0") });
        Assert.False(refused.Reply!.Accepted);
        var stalled = await Send(new HardwareCommand { Id = "c", Action = "fan", Fan = Fan("full", "/lpc/nct6798d/0/control/3") });
        Assert.False(stalled.Reply!.Accepted);
        // The stop action must end RunAsync within 10 s.
        await writer.WriteLineAsync(JsonSerializer.Serialize(new HardwareCommand { Action = "stop" }));
        await worker.WaitAsync(TimeSpan.FromSeconds(10));
    }
}

[Collection("monitor worker")]
public sealed class MonitorConnectionTests
{
    [Fact]
    public async Task Connection_starts_the_worker_reads_snapshots_and_has_a_fan_command_confirmed()
    {
        if (!Program.IsAdmin) return; // the worker runs only elevated
        // The launcher is this test assembly's own executable, whose entry point handles
        // --connection. It gets its own data folder through the child's environment.
        string launcher = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "BrimeMex.Tests.exe" : "BrimeMex.Tests");
        var start = new System.Diagnostics.ProcessStartInfo(launcher, "--connection") { RedirectStandardOutput = true, UseShellExecute = false };
        start.Environment["PRISM_DATA_DIR"] = Path.Combine(Path.GetTempPath(), "brimemex-monitor-" + Guid.NewGuid().ToString("N"));
        using var process = System.Diagnostics.Process.Start(start)!;
        string output = await process.StandardOutput.ReadToEndAsync().WaitAsync(TimeSpan.FromSeconds(60));
        await process.WaitForExitAsync();
        Assert.Equal(0, process.ExitCode);
        // The output must be exactly one line: the first snapshot could set fans, the manual 60%
        // command was accepted, and control/1 then reported duty 60 at 900 rpm in manual mode.
        Assert.Equal("{\"CanSetFans\":true,\"Accepted\":true,\"Duty\":60,\"Rpm\":900,\"Mode\":\"manual\"}", output.Trim());
    }
}
