/*
 * Collects what adding a user takes: the user type, username, password and zip code. It also
 * carries every device field the device-adding request has, a notifications flag, and the
 * attribution fields AttributedUserId, BranchData and DeepLinkData. Booleans default to false, and
 * every string is null when omitted.
 */
namespace Prism.Models.Requests
{
    public class AddUserRequest
    {
        public UserType Type { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string ZipCode { get; set; }
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string DeviceUniqueId { get; set; }
        public bool Development { get; set; }
        public string Language { get; set; }
        public bool NotificationsEnabled { get; set; }
        public string AppVersion { get; set; }
        public string TimeZone { get; set; }
        public string CarrierName { get; set; }
        public string AttributedUserId { get; set; }
        public string BranchData { get; set; }
        public string DeepLinkData { get; set; }
        public string AdvertisingId { get; set; }
    }
}
