/*
 * Kind of alert shown for an item; None = 0 is the unset default.
 */
namespace Prism.Models {

	public enum AlertType {
		None = 0,
		Completed = 1,
		Warning = 2,
		Pending = 3,
		Skipped = 4,
		Projected = 5
	}

}
