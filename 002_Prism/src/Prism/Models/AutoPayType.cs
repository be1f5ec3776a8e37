/*
 * Autopay mode of a bill; None = 0 is the default for an unset value.
 */
namespace Prism.Models {

	public enum AutoPayType {
		None = 0,
		Pay = 1,
		PaidExternal = 2,
		Biller = 3,
		BillerPaymentNotAllowed = 4,
		Unsupported = 5
	}

}
