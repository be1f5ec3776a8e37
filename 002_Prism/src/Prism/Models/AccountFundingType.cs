/*
 * Funding kind of a payment account; None = 0 marks an unset value, separate from the explicit
 * Unknown = 1.
 */
namespace Prism.Models {

	public enum AccountFundingType {
		None = 0,
		Unknown = 1,
		Credit = 2,
		Prepaid = 3,
		Debit = 4
	}

}
