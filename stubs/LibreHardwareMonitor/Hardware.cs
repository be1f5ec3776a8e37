// Stand-in for LibreHardwareMonitorLib (LibreHardwareMonitor.Hardware), which is not served.
// Only what HardwareWorker and SafeSensorSettings call. It simulates one board: an
// "ASUS TUF GAMING B760M-PLUS WIFI II" motherboard whose Nuvoton NCT6798D Super I/O has fan
// channels under /lpc/nct6798d/0/, a CPU package temperature and two memory DIMMs. Each fan's
// speed follows the duty set through its control (software) or the firmware's own default; the
// CPU temperature drifts with the cooling the fans give.
namespace LibreHardwareMonitor.Hardware;

public enum HardwareType { Motherboard, SuperIO, Cpu, Memory, GpuNvidia, GpuAmd, GpuIntel, Storage, Network, Cooler, EmbeddedController, Psu, Battery }

public enum SensorType { Voltage, Current, Power, Clock, Temperature, Load, Frequency, Fan, Flow, Control, Level, Factor, Data, SmallData, Throughput, TimeSpan, Energy, Noise }

public enum ControlMode { Undefined, Software, Default }

public interface ISettings
{
    bool Contains(string name);
    void SetValue(string name, string value);
    string GetValue(string name, string value);
    void Remove(string name);
}

public sealed class Identifier(params string[] parts)
{
    readonly string text = "/" + string.Join('/', parts);
    public override string ToString() => text;
    public override bool Equals(object? obj) => obj is Identifier other && other.text == text;
    public override int GetHashCode() => text.GetHashCode(StringComparison.Ordinal);
}

public interface IControl
{
    ControlMode ControlMode { get; }
    float SoftwareValue { get; }
    void SetSoftware(float value);
    void SetDefault();
}

public interface ISensor
{
    Identifier Identifier { get; }
    string Name { get; }
    SensorType SensorType { get; }
    float? Value { get; }
    IControl? Control { get; }
}

public interface IHardware
{
    HardwareType HardwareType { get; }
    string Name { get; }
    ISensor[] Sensors { get; }
    IHardware[] SubHardware { get; }
    void Update();
}

sealed class Sensor(Identifier identifier, string name, SensorType type) : ISensor
{
    public Identifier Identifier { get; } = identifier;
    public string Name { get; } = name;
    public SensorType SensorType { get; } = type;
    public float? Value { get; set; }
    public IControl? Control { get; set; }
}

sealed class FanControl(Sensor sensor, ISettings settings) : IControl
{
    public ControlMode ControlMode { get; private set; } = ControlMode.Default;
    public float SoftwareValue { get; private set; }
    public void SetSoftware(float value)
    {
        if (!float.IsFinite(value) || value < 0 || value > 100) throw new ArgumentOutOfRangeException(nameof(value));
        ControlMode = ControlMode.Software;
        SoftwareValue = value;
        settings.SetValue(sensor.Identifier + "/value", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
    public void SetDefault()
    {
        ControlMode = ControlMode.Default;
        settings.Remove(sensor.Identifier + "/value");
    }
}

sealed class Hardware(HardwareType type, string name, Action<Hardware> update) : IHardware
{
    public HardwareType HardwareType { get; } = type;
    public string Name { get; } = name;
    public ISensor[] Sensors { get; set; } = [];
    public IHardware[] SubHardware { get; set; } = [];
    public void Update() => update(this);
}

/// <summary>The simulated machine. Hardware is empty until Open and again after Close.</summary>
public sealed class Computer(ISettings settings)
{
    /// <summary>Fan channels of the simulated Super I/O: name and full-speed RPM (0: nothing connected).</summary>
    static readonly (string Name, float MaxRpm)[] Channels = [("CPU Fan", 2000), ("Chassis Fan #1", 1500), ("Chassis Fan #2", 1500), ("Pump Fan", 0)];
    readonly List<IHardware> hardware = [];
    double cpuTemperature = 45;
    public bool IsCpuEnabled { get; set; }
    public bool IsGpuEnabled { get; set; }
    public bool IsMemoryEnabled { get; set; }
    public bool IsMotherboardEnabled { get; set; }
    public bool IsControllerEnabled { get; set; }
    public bool IsNetworkEnabled { get; set; }
    public bool IsStorageEnabled { get; set; }
    public IList<IHardware> Hardware => hardware;

    public void Open()
    {
        hardware.Clear();
        if (IsMotherboardEnabled)
        {
            var controls = new List<ISensor>();
            var fans = new List<Sensor>();
            for (int i = 0; i < Channels.Length; i++)
            {
                var fan = new Sensor(new("lpc", "nct6798d", "0", "fan", i.ToString()), Channels[i].Name, SensorType.Fan);
                var control = new Sensor(new("lpc", "nct6798d", "0", "control", i.ToString()), Channels[i].Name, SensorType.Control);
                control.Control = new FanControl(control, settings);
                fans.Add(fan);
                controls.Add(control);
            }
            var temperature = new Sensor(new("lpc", "nct6798d", "0", "temperature", "0"), "Motherboard", SensorType.Temperature);
            var superIo = new Hardware(HardwareType.SuperIO, "Nuvoton NCT6798D", h => UpdateSuperIo(fans, controls, temperature)) { Sensors = [.. fans, .. controls, temperature] };
            hardware.Add(new Hardware(HardwareType.Motherboard, "ASUS TUF GAMING B760M-PLUS WIFI II", _ => { }) { SubHardware = [superIo] });
        }
        if (IsCpuEnabled)
        {
            var package = new Sensor(new("intelcpu", "0", "temperature", "0"), "CPU Package", SensorType.Temperature);
            hardware.Add(new Hardware(HardwareType.Cpu, "Intel Core i5-13400F", _ => package.Value = (float)cpuTemperature) { Sensors = [package] });
        }
        if (IsMemoryEnabled)
            for (int i = 0; i < 2; i++)
            {
                var dimm = new Sensor(new("memory", "dimm", i.ToString(), "temperature", "0"), "DIMM #" + i, SensorType.Temperature);
                hardware.Add(new Hardware(HardwareType.Memory, "DIMM #" + i, _ => dimm.Value = (float)(cpuTemperature - 8)) { Sensors = [dimm] });
            }
        foreach (var h in hardware) { h.Update(); foreach (var sub in h.SubHardware) sub.Update(); }
    }

    public void Close() => hardware.Clear();

    void UpdateSuperIo(List<Sensor> fans, List<ISensor> controls, Sensor temperature)
    {
        double cooling = 0;
        for (int i = 0; i < fans.Count; i++)
        {
            var control = (FanControl)controls[i].Control!;
            // The firmware's own curve: 30% at 40 °C rising to 100% at 80 °C; the stored "/control/value" is not consulted here.
            float duty = control.ControlMode == ControlMode.Software ? control.SoftwareValue : (float)Math.Clamp(30 + (cpuTemperature - 40) * 70 / 40, 30, 100);
            ((Sensor)controls[i]).Value = duty;
            fans[i].Value = Channels[i].MaxRpm * duty / 100f;
            if (Channels[i].MaxRpm > 0) cooling += duty / 100d;
        }
        // Steady state: 75 °C with no airflow, falling as the connected fans speed up; moves a fifth of the way each update.
        double target = 75 - 10 * cooling;
        cpuTemperature += (target - cpuTemperature) / 5;
        temperature.Value = (float)(cpuTemperature - 10);
    }
}
