/*
 * Display models and helpers: DeliveryRecord describes the last send, SampleHistory keeps a
 * rolling hour of timed readings, and FanReadings builds status text and picks a CPU or GPU
 * temperature. SampleHistory accepts only strictly increasing times and stores non-finite values
 * as null gaps.
 */
namespace BrimeMex;

public sealed class DeliveryRecord
{
    public DateTimeOffset Time { get; set; }
    public bool Off { get; set; }
    public string Summary { get; set; } = "尚无发送记录";
    public Dictionary<string, uint> Colors { get; set; } = new();
}
public sealed record TimedSample(DateTimeOffset Time, double? Value);
public sealed class SampleHistory
{
    private readonly List<TimedSample> samples = [];
    public IReadOnlyList<TimedSample> Samples => samples;
    public void Clear() => samples.Clear();

    public void Add(DateTimeOffset time, double? value)
    {
        // Out-of-order or repeated timestamps are dropped instead of inserted.
        if (samples.Count > 0 && time <= samples[^1].Time) return;
        samples.Add(new(time, value is { } actual && double.IsFinite(actual) ? actual : null));
        // The window is measured from the newest sample. The count cap of 3601 matches 3600
        // one-second steps plus both endpoints.
        samples.RemoveAll(s => s.Time < time - TimeSpan.FromMinutes(60));
        if (samples.Count > 3601) samples.RemoveRange(0, samples.Count - 3601);
    }
}
public static class FanReadings
{
    public static string Channel(string id)
    {
        var last = id.Split('/')[^1];
        // The last path segment is treated as zero-based, so "x/0" shows as channel 1. A
        // non-numeric segment gives the unknown label.
        return int.TryParse(last, out var number) ? $"通道 {number + 1}" : "未知通道";
    }
    public static string Rpm(float? value) => value is { } rpm && float.IsFinite(rpm) && rpm >= 0 ? $"{rpm:0} RPM" : "转速不可读";
    public static string Output(FanState fan) =>
        fan.Duty is { } duty && float.IsFinite(duty) && duty is >= 0 and <= 100
            ? $"控制器读数 {duty:0}%"
            : "控制输出不可读";
    public static string Summary(FanState fan, bool stale) => stale ? "读数已过期" : $"{Rpm(fan.Rpm)} · {Output(fan)} · {(fan.Mode == "default" ? "主板原控制" : FanPolicy.ModeName(fan.Mode))}";
    public static string Hint(FanState fan) => fan.Name.Contains("pump", StringComparison.OrdinalIgnoreCase) ? "后端标记为水泵，请核对接线。" : fan.Rpm >= 2400 ? "较高 RPM 可能来自水泵或高速风扇，不能根据转速自动判断用途。" : "按实际接线确认用途；分线器通常只回传一路转速。";
    public static double? Temperature(IEnumerable<SensorReading> sensors, string source)
    {
        static double? Pick(IEnumerable<SensorReading> sensors, bool gpu)
        {
            // Drops readings that are non-finite or negative, and sensors named as distance, limit
            // or TjMax values.
            var items = sensors.Where(s => s.Kind == "Temperature" && (gpu ? s.HardwareType.StartsWith("Gpu", StringComparison.Ordinal) : s.HardwareType == "Cpu") && s.Value is { } v && float.IsFinite(v) && v >= 0 && !s.Name.Contains("Distance", StringComparison.OrdinalIgnoreCase) && !s.Name.Contains("Limit", StringComparison.OrdinalIgnoreCase) && !s.Name.Contains("TjMax", StringComparison.OrdinalIgnoreCase)).ToArray();
            if (!gpu)
            {
                // For the CPU, Package, Tctl or Tdie sensors take precedence when any exist.
                var preferred = items.Where(s => s.Name.Contains("Package", StringComparison.OrdinalIgnoreCase) || s.Name.Contains("Tctl", StringComparison.OrdinalIgnoreCase) || s.Name.Contains("Tdie", StringComparison.OrdinalIgnoreCase)).ToArray();
                if (preferred.Length > 0) items = preferred;
            }
            // This is the highest remaining value, or null when nothing qualified.
            return items.Select(s => (double?)s.Value).DefaultIfEmpty().Max();
        }

        var cpu = Pick(sensors, false); var gpu = Pick(sensors, true);
        // A missing CPU reading returns null for every source, including
        // "gpu".
        if (!cpu.HasValue) return null;
        // "max" needs both readings, and any other source value returns the CPU reading.
        return source == "gpu" ? gpu : source == "max" ? (gpu is { } g ? (double?)Math.Max(cpu.Value, g) : null) : cpu;
    }
}
