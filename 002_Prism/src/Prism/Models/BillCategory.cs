/*
 * Categories for bills, numbered explicitly from None = 0 to Collections = 34. BillerCategory
 * repeats these names and numbers and adds Subscription = 35, so casting from BillerCategory can
 * give an undefined BillCategory value.
 */
namespace Prism.Models {

	public enum BillCategory {
		None = 0,
		AutoLoan = 1,
		Club = 2,
		Credit = 3,
		Home = 4,
		Insurance = 5,
		InternetPhoneCable = 6,
		Mortgage = 7,
		License = 8,
		Media = 9,
		Parking = 10,
		Rent = 11,
		Storage = 12,
		StudentLoan = 13,
		Utility = 14,
		Other = 15,
		Bank = 16,
		Electric = 17,
		Gas = 18,
		Water = 19,
		Waste = 20,
		Phone = 21,
		Cable = 22,
		Internet = 23,
		Security = 24,
		Test = 25,
		MortgageRent = 26,
		BalanceCash = 27,
		BalanceCredit = 28,
		BalanceOther = 29,
		Prepaid = 30,
		Gift = 31,
		BalanceLoan = 32,
		Medical = 33,
		Collections = 34
	}

}
