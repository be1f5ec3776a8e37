/*
 * Names, by their ids, the payday and the paystub to skip.
 */
namespace Prism.Models.Requests {

	public class SkipPaystubRequest {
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
