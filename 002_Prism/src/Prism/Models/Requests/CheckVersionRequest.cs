/*
 * Reports the device type, device name, app version and development flag for a version check.
 */
namespace Prism.Models.Requests
{
    public class CheckVersionRequest
    {
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string AppVersion { get; set; }
        public bool Development { get; set; }
    }
}
