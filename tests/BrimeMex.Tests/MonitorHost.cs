using System.Text.Json;
using BrimeMex;

namespace BrimeMex.Tests;

/// <summary>
/// Entry point of the test assembly's own launcher. MonitorConnection starts the running program
/// again with "--monitor-worker &lt;pipe&gt;", as Program.Main does; "--connection" runs a monitor
/// connection in this process and prints what it saw as JSON.
/// </summary>
public static class MonitorHost
{
    public static async Task<int> Main(string[] args)
    {
        if (args.Length == 2 && args[0] == "--monitor-worker")
        {
            await HardwareWorker.RunAsync(args[1]);
            return Environment.ExitCode;
        }
        if (args.Length != 1 || args[0] != "--connection") return 2;
        var connection = new MonitorConnection();
        await connection.StartAsync();
        while (connection.Latest?.Fans.Count is not > 0) await Task.Delay(50);
        var first = connection.Latest!;
        var reply = await connection.RequestAsync(new HardwareCommand { Action = "fan", Fan = new() { Id = "/lpc/nct6798d/0/control/1", Mode = "manual", Duty = 60, RoleConfirmed = true, TemperatureSource = "cpu", Hysteresis = 2, FallSeconds = 30 } });
        FanState? fan = null;
        for (int i = 0; i < 100 && fan?.Duty != 60; i++) { await Task.Delay(50); fan = connection.Latest?.Fans.FirstOrDefault(f => f.Id == "/lpc/nct6798d/0/control/1"); }
        await connection.StopAsync();
        Console.WriteLine(JsonSerializer.Serialize(new { first.CanSetFans, reply.Accepted, fan?.Duty, fan?.Rpm, fan?.Mode }));
        return 0;
    }
}
