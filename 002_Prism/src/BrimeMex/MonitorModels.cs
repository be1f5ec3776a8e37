/*
 * Describes the data passed between the monitor and the fan controller: sensor readings, fan
 * states and replies are collected in a HardwareSnapshot, and fan curve requests travel inside a
 * HardwareCommand. MonitorReadings picks individual sensors out of a snapshot. A reading is chosen
 * first by hardware type and kind, then by id or name.
 */
namespace BrimeMex;

public sealed record SensorReading(string Id,string Hardware,string HardwareType,string Name,string Kind,float? Value,bool CanControl);
public sealed record FanState(string Id,string Name,float? Rpm,float? Duty,string Mode,float? RequestedDuty,bool Verified,float? BaselineRpm=null,string? ControlNote=null,FanRequest? Applied=null);
public sealed record HardwareReply(string Id,bool Accepted,string Message);

public static class MonitorReadings
{
    public static SensorReading? Find(HardwareSnapshot snapshot,string type,string kind,string name,string? preferredId=null)
    {
        // A type of "Gpu" or "GpuNvidia" matches any hardware type starting with "Gpu", so either
        // one also covers other GPU entries; every other type must match exactly.
        var readings=snapshot.Sensors.Where(s=>s.Kind==kind&&(type is "Gpu" or "GpuNvidia"?s.HardwareType.StartsWith("Gpu",StringComparison.Ordinal):s.HardwareType==type)).ToArray();
        // When a preferred id is given, only that id counts: if it is missing the result is null,
        // and matching by name is not tried.
        if(!string.IsNullOrEmpty(preferredId))return readings.FirstOrDefault(s=>s.Id==preferredId);
        // Without an id the fallback runs exact name, then (for temperatures only) a name
        // containing Package, Tctl or Core, then the first reading of that kind; for example, a
        // requested "CPU Package" that is absent falls back to "Core Max" if present. The result
        // is null only when no reading matches type and kind.
        return readings.FirstOrDefault(s=>s.Name==name)??readings.FirstOrDefault(s=>kind=="Temperature"&&(s.Name.Contains("Package")||s.Name.Contains("Tctl")||s.Name.Contains("Core")))??readings.FirstOrDefault();
    }
    // Only DIMM die 0.
    public static SensorReading[] MemoryTemperatures(HardwareSnapshot snapshot)=>snapshot.Sensors.Where(s=>s.HardwareType=="Memory"&&s.Kind=="Temperature"&&s.Id.StartsWith("/memory/dimm/",StringComparison.Ordinal)&&s.Id.EndsWith("/temperature/0",StringComparison.Ordinal)).OrderBy(s=>s.Id,StringComparer.Ordinal).ToArray();
}

public sealed class HardwareSnapshot
{
    /// <summary>
    /// The default is the local time when the snapshot is created, not when its sensors are read.
    /// </summary>
    public DateTimeOffset Time{get;set;}=DateTimeOffset.Now;
    public List<SensorReading>Sensors{get;set;}=[];
    public List<FanState>Fans{get;set;}=[];
    public string Status{get;set;}="正在检测硬件…";
    public bool OtherFanService{get;set;}
    public bool CanSetFans{get;set;}
    public int SampleMilliseconds{get;set;}=1000;
    public HardwareReply? Reply{get;set;}
}

// One fan's curve request. Mode is quiet/balanced/cool/full.
public sealed class FanRequest
{
    public bool RoleConfirmed{get;set;}
    public string Name{get;set;}="";
    public string? TemperatureSource{get;set;}
    public double Hysteresis{get;set;}
    public double FallSeconds{get;set;}
    public string GroupId{get;set;}="";
    public string Id{get;set;}="";
    public string Role{get;set;}="fan";
    public string Mode{get;set;}=SmartFanCurve.Balanced;
    public int Duty{get;set;}=100;
    public List<FanPoint>Curve{get;set;}=[];
}

public sealed record FanPoint(double Temperature,double Duty);
// One command for the hardware side, or a heartbeat.
public sealed class HardwareCommand
{
    public string Id{get;set;}="";
    /// <summary>
    /// With the default action and no fan, a command acts as a plain heartbeat.
    /// </summary>
    public string Action{get;set;}="heartbeat";
    public FanRequest? Fan{get;set;}
    public List<FanRequest>? Fans{get;set;}
    public int SampleMilliseconds{get;set;}=1000;
}
