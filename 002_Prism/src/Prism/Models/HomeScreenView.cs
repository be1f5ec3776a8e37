/*
 * Which home screen view is chosen; Bills = 0 is the default.
 */
namespace Prism.Models {

	public enum HomeScreenView {
		Bills = 0,
		Balances = 1,
		Today = 2,
		Notifications = 3,
		Account = 4,
		Calendar = 5
	}

}
