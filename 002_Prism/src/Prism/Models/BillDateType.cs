/*
 * Relative date choices for a bill. There is no None member, so Today = 0 is the default.
 */
namespace Prism.Models {

	public enum BillDateType {
		Today = 0,
		Tomorrow = 1,
		ThreeDaysBefore = 2,
		OneDayBefore = 3,
		Other = 4
	}

}
