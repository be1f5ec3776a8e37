/*
 * Lists the notification ids to dismiss, with a FromInbox flag.
 */
namespace Prism.Models.Requests
{
    public class DismissNotificationsRequest
    {
        public string[] NotificationIds { get; set; }
        public bool FromInbox { get; set; }
    }
}
