/*
 * How an autopay series ends: after a count of payments or on a date; None = 0 is unset.
 */
namespace Prism.Models {

	public enum AutoPayEndType {
		None = 0,
		NumberOfPayments = 1,
		Date = 2
	}

}
