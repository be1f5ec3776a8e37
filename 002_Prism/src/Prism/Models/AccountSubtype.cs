/*
 * Account subtypes, including combined members such as CheckingOrSavings that name a set of
 * choices rather than one; None = 0 means unset.
 */
namespace Prism.Models {

	public enum AccountSubtype {
		None = 0,
		Checking = 1,
		Savings = 2,
		Visa = 3,
		MasterCard = 4,
		Discover = 5,
		AmericanExpress = 6,
		CheckingOrSavings = 7,
		VisaOrMasterCard = 8,
		VisaOrMasterCardOrDiscoverOrAmericanExpress = 9
	}

}
