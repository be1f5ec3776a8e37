/*
 * Opens a support case that carries raw bytes in Data, a message, the app version and an
 * activities flag.
 */
namespace Prism.Models.Requests
{
    public class AddSupportCaseWithScreenshotRequest
    {
        public string AppVersion { get; set; }
        public byte[] Data { get; set; }
        public bool IsAlwaysFinishActivitiesEnabled { get; set; }
        public string Message { get; set; }
    }
}
