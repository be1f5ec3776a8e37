/*
 * Groups balances into cash, credit, loan and other ranges; None = 0 is the unset default.
 */
namespace Prism.Models {

	public enum BalanceShardRangeType {
		None = 0,
		Cash = 1,
		Credit = 2,
		Other = 3,
		Loan = 4
	}

}
