/*
 * Why a payment receipt was aborted; None = 0 when no reason is set.
 */
namespace Prism.Models {

	public enum BillReceiptAbortedReason {
		None = 0,
		Outage = 1,
		LockedIdentificationCodeRequired = 2
	}

}
