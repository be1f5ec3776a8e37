/*
 * Which amount of a bill is meant. There is no None member, so AmountDue = 0 is the default.
 */
namespace Prism.Models {

	public enum BillAmountType {
		AmountDue = 0,
		MinimumDue = 1,
		PastDue = 2,
		Planned = 3,
		RemainingAmountDue = 4,
		RemainingMinimumDue = 5,
		Balance = 6,
		Maximum = 7,
		Other = 8
	}

}
