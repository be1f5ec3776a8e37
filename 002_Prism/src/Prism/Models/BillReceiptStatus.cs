/*
 * Lifecycle state of a payment receipt; None = 0 is the unset default.
 */
namespace Prism.Models {

	public enum BillReceiptStatus {
		None = 0,
		Processing = 1,
		Scheduled = 2,
		Canceled = 3,
		Completed = 4,
		Aborted = 5
	}

}
