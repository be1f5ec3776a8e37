/*
 * Account state as a plain enum, not flags, so only one value applies at a time; None = 0 is the
 * default.
 */
namespace Prism.Models {

	public enum AccountStatus {
		None = 0,
		Expiring = 1,
		Expired = 2,
		Invalid = 3,
		Partial = 4,
		Renamed = 5,
		Internal = 6
	}

}
