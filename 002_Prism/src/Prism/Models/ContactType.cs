/*
 * Contact and account actions offered to a user; CallCustomerSupport = 0 is the default.
 */
namespace Prism.Models {

	public enum ContactType {
		CallCustomerSupport = 0,
		EmailCustomerSupport = 1,
		ViewWebsite = 2,
		ResetPassword = 3,
		CreateAccount = 4,
		Login = 5
	}

}
