/*
 * State of a bill, numbered explicitly from None = 0 to PaymentScheduled = 22 with no gaps. The
 * explicit numbers keep each existing value the same when members are added.
 */
namespace Prism.Models {

	public enum BillStatus {
		None = 0,
		Unpaid = 1,
		Paid = 2,
		Dismissed = 3,
		Scheduled = 4,
		ServiceAutomatic = 5,
		Dropped = 6,
		Charged = 7,
		Empty = 8,
		Processing = 9,
		PaidPaymentPending = 10,
		ConfirmationPending = 11,
		PaidPartial = 12,
		Unknown = 13,
		Skipped = 14,
		ServiceScheduled = 15,
		Closed = 16,
		Outage = 17,
		Hold = 18,
		FreezeCollections = 19,
		PrivateHold = 20,
		TransferScheduled = 21,
		PaymentScheduled = 22
	}

}
