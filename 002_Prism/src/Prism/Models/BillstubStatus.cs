/*
 * State of a bill stub. It is a smaller set than BillStatus and uses other numbers: Dismissed is 2
 * here but 3 there.
 */
namespace Prism.Models {

	public enum BillstubStatus {
		None = 0,
		Unpaid = 1,
		Dismissed = 2,
		Skipped = 3,
		Scheduled = 4,
		Unknown = 5
	}

}
