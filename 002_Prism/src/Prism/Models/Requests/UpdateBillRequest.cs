/*
 * Edits a bill found by service, reminder, bill or billstub id, changing its due and planned
 * amounts, dates and account.
 */
namespace Prism.Models.Requests {
	public class UpdateBillRequest {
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
		public decimal? AmountDue {
			get;
			set;
		}
		/// <summary>
		/// Dates are strings here, unlike the DateTime? in PayBillRequest, so their text form is
		/// chosen by whoever fills them in.
		/// </summary>
		public string DueDate {
			get;
			set;
		}
		public decimal? PlannedAmount {
			get;
			set;
		}
		public string PlannedDate {
			get;
			set;
		}
		public string PlannedAccountId {
			get;
			set;
		}
		public bool? PaymentConfirmationRequested {
			get;
			set;
		}
		/// <summary>
		/// Nullable, so the choice to update future bills can be left unset instead of being sent
		/// as false.
		/// </summary>
		public bool? UpdateFuture {
			get;
			set;
		}
	}
}
