/*
 * Counterpart of SkipPaystubRequest, with the same payday and paystub ids.
 */
namespace Prism.Models.Requests {
	public class UnskipPaystubRequest {
		public string PaydayId {
			get;
			set;
		}
		public string PaystubId {
			get;
			set;
		}
	}
}
