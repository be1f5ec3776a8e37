/*
 * Request body naming, by its id, the account to mark as read.
 */
namespace Prism.Models.Requests {
	public class MarkAccountAsReadRequest {
		public string AccountId {
			get;
			set;
		}
	}

}
