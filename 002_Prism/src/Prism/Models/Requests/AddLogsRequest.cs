/*
 * Sends one Logs string along with the reporting device's type, name, id, properties and app
 * version.
 */
namespace Prism.Models.Requests
{
    public class AddLogsRequest
    {
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
        public string DeviceProperties { get; set; }

        public string AppVersion { get; set; }

        public string Logs { get; set; }
    }
}
