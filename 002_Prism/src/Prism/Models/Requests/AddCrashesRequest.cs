/*
 * Bundles an array of Crash entries with the reporting device's type, name, id and properties.
 */
namespace Prism.Models.Requests
{
    public class AddCrashesRequest
    {
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
        public string DeviceProperties { get; set; }
        public Crash[] Crashes { get; set; }
    }
}
