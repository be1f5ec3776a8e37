/*
 * Request naming one notification by id to mark as read.
 */
namespace Prism.Models.Requests {
	public class MarkNotificationsAsReadRequest {
		public string NotificationId {
			get;
			set;
		}
	}

}
