/*
 * Adds Content to the support case named by SupportCaseId, along with the app version, a Rating
 * flag and an activities flag.
 */
namespace Prism.Models.Requests
{
    public class AddSupportCaseMessageRequest
    {
        public string AppVersion { get; set; }
        public bool IsAlwaysFinishActivitiesEnabled { get; set; }
        public string SupportCaseId { get; set; }
        public string Content { get; set; }
        public bool Rating { get; set; }
    }
}
