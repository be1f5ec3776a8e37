/*
 * Requests a token for a user and device. It sends the device id and key together with the device
 * description: type, name, unique id, language, app version, time zone, carrier and advertising
 * id. The NeedsSecurityCodeKey, IsSystem and Development flags default to false, and ChannelUri is
 * a plain string.
 */
namespace Prism.Models.Requests
{
    public class GetTokenRequest
    {
        public string UserId { get; set; }
        public string DeviceId { get; set; }
        public string DeviceKey { get; set; }
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string DeviceUniqueId { get; set; }
        public bool Development { get; set; }
        public string Language { get; set; }
        public string AppVersion { get; set; }
        public string TimeZone { get; set; }
        public string CarrierName { get; set; }
        public bool NeedsSecurityCodeKey { get; set; }
        public bool IsSystem { get; set; }
        public string ChannelUri { get; set; }
        public string AdvertisingId { get; set; }
    }
}
