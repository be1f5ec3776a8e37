/*
 * Changes one paystub's amount and date. UpdateFuture is a plain bool that reads false unless set.
 */
namespace Prism.Models.Requests {
	public class UpdatePaystubRequest {
		public string PaydayId {
			get;
			set;
		}
		public string PaystubId {
			get;
			set;
		}
		public decimal? Amount {
			get;
			set;
		}
		public string Date {
			get;
			set;
		}
		public bool UpdateFuture {
			get;
			set;
		}
	}
}
