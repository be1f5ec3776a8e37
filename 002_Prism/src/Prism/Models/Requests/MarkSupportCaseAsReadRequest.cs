/*
 * Request naming, by its id, the support case to mark as read.
 */
namespace Prism.Models.Requests {
	public class MarkSupportCaseAsReadRequest {
		public string SupportCaseId {
			get;
			set;
		}
	}

}
