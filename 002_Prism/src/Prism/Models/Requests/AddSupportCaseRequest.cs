/*
 * Opens a support case from a support tree and a help topic, carrying a message, an array of
 * SupportTreeItemAnswer entries, the app version and an activities flag.
 */
namespace Prism.Models.Requests
{
    public class AddSupportCaseRequest
    {
        public string AppVersion { get; set; }
        public bool IsAlwaysFinishActivitiesEnabled { get; set; }
        public string SupportTreeId { get; set; }
        public string HelpTopicId { get; set; }
        public string Message { get; set; }
        public SupportTreeItemAnswer[] Answers { get; set; }
    }
}
