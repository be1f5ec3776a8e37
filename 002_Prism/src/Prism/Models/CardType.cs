/*
 * Card network of a single card; None = 0 is unset. Its numbers differ from AccountSubtype's card
 * members, so don't cast between them.
 */
namespace Prism.Models {

	public enum CardType {
		None = 0,
		Visa = 1,
		MasterCard = 2,
		Discover = 3,
		AmericanExpress = 4
	}

}
