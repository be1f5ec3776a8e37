/*
 * Broad kind of account; None = 0 is the default for an unset value.
 */
namespace Prism.Models {

	public enum AccountType {
		None = 0,
		Bank = 1,
		Card = 2,
		Virtual = 3
	}

}
