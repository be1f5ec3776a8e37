/*
 * Settings store for LibreHardwareMonitor that keeps nothing, and returns "100" for any name
 * ending "/control/value".
 */
using LibreHardwareMonitor.Hardware;

namespace BrimeMex;

internal sealed class SafeSensorSettings : ISettings
{
    public bool Contains(string name) => false;
    public void SetValue(string name, string value) { }
    public string GetValue(string name, string value) => name.EndsWith("/control/value", StringComparison.Ordinal) ? "100" : value;
    public void Remove(string name) { }
}
