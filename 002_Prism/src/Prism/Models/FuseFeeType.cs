/*
 * Shape of a fee: Flat, Variable or Step; None = 0 is the unset default.
 */
namespace Prism.Models {

	public enum FuseFeeType {
		None = 0,
		Flat = 1,
		Variable = 2,
		Step = 3
	}

}
