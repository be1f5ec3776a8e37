/*
 * Pairs a biller issue id with a record id to change a subscription.
 */
namespace Prism.Models.Requests {
	public class UpdateBillerIssueSubscriptionRequest {
		public string BillerIssueId {
			get;
			set;
		}
		public string RecordId {
			get;
			set;
		}
	}
}
