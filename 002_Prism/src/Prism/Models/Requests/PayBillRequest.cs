/*
 * Parameters for paying a bill: the account, service and bill ids, an optional date and amount, a
 * security code and several override switches.
 */
using System;

namespace Prism.Models.Requests {

	public class PayBillRequest {
		public string AccountId {
			get;
			set;
		}
		public string ServiceId {
			get;
			set;
		}
		public string BillId {
			get;
			set;
		}
		/// <summary>
		/// Date and AmountPaid are nullable, so they can be left unset, which is different from any
		/// real date or a zero amount.
		/// </summary>
		public DateTime? Date {
			get;
			set;
		}
		public decimal? AmountPaid {
			get;
			set;
		}
		public string SecurityCode {
			get;
			set;
		}
		/// <summary>
		/// This bool and the two override flags are not nullable, so each reads false unless set.
		/// </summary>
		public bool AdditionalPaymentsExpected {
			get;
			set;
		}
		public bool OverrideProfileOptional {
			get;
			set;
		}
		public bool OverrideNameVerification {
			get;
			set;
		}
	}

}
