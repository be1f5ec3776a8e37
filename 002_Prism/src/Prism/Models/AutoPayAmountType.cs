/*
 * Which amount an autopay rule pays; UpdateAutoPayRuleRequest carries it next to a separate
 * CustomAmount field.
 */
namespace Prism.Models {

	public enum AutoPayAmountType {
		None = 0,
		AmountDue = 1,
		MinimumDue = 2,
		Balance = 3,
		Other = 4
	}

}
