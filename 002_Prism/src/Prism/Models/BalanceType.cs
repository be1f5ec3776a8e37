/*
 * Detailed kinds of balance entry, from cards and bank accounts to suggestions and prepaid items.
 * The explicit numbers skip 17, so casting 17 gives a value that Enum.IsDefined rejects. Keep the
 * explicit numbers when you add members.
 */
namespace Prism.Models {

	public enum BalanceType {
		None = 0,
		AmericanExpress = 1,
		Discover = 2,
		BillMeLater = 3,
		PayPal = 4,
		Visa = 5,
		MasterCard = 6,
		VisaOrMasterCard = 7,
		Store = 8,
		Checking = 9,
		Savings = 10,
		CheckingOrSavings = 11,
		Loan = 12,
		Insurance = 13,
		Mortgage = 14,
		Utility = 15,
		LineOfCredit = 16,
		MoneyMarket = 18,
		CertificateOfDeposit = 19,
		IndividualRetirementAccount = 20,
		HealthSavingsAccount = 21,
		VisaOrMasterCardOrDiscoverOrAmericanExpress = 22,
		ServiceSuggestion = 23,
		Toll = 24,
		ReminderSuggestion = 25,
		CategorySuggestion = 26,
		UserSuggestion = 27,
		Gift = 28,
		PrepaidPhone = 29,
		PrepaidElectric = 30,
		ProofsValid = 31,
		Atm = 32,
		SuggestedCard = 33,
		SuggestedInsurance = 34,
		SuggestedLoan = 35
	}

}
