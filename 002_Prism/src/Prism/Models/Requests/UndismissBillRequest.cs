/*
 * Names a bill to undismiss by service, reminder, bill and billstub ids.
 */
namespace Prism.Models.Requests {
	public class UndismissBillRequest {
		public string ServiceId {
			get;
			set;
		}
		public string ReminderId {
			get;
			set;
		}
		public string BillId {
			get;
			set;
		}
		public string BillstubId {
			get;
			set;
		}
	}
}
