/*
 * Kind of fee charged. There is no None member, so Convenience = 0 is the default.
 */
namespace Prism.Models {

	public enum FeeType {
		Convenience = 0,
		Tax = 1,
		Late = 2,
		InsufficientFunds = 3,
		Other = 4,
		Card = 5,
		Prism = 6,
		SmallBiller = 7
	}

}
