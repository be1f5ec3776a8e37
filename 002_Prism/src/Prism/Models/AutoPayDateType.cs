/*
 * When autopay runs: relative to the due date, or on a weekly, monthly or semimonthly schedule.
 */
namespace Prism.Models {

	public enum AutoPayDateType {
		None = 0,
		OneBusinessDayBeforeDueDate = 1,
		ThreeBusinessDaysBeforeDueDate = 2,
		DueDate = 3,
		Weekly = 4,
		Monthly = 5,
		Semimonthly = 6
	}

}
