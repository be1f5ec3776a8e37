/*
 * Pairs a username and password with a device description: type, name, unique id, development
 * flag, language, app version, time zone, carrier and advertising id. Both credentials are plain
 * strings.
 */
namespace Prism.Models.Requests
{
    public class AddDeviceRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string DeviceUniqueId { get; set; }
        public bool Development { get; set; }
        public string Language { get; set; }
        public string AppVersion { get; set; }
        public string TimeZone { get; set; }
        public string CarrierName { get; set; }
        public string AdvertisingId { get; set; }
    }
}
