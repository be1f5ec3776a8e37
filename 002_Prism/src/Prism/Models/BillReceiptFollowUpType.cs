/*
 * Follow-up reasons a payment receipt can carry, numbered explicitly with 15 unused. ZipCode and
 * SecurityCode share names with BillReceiptFollowUpFieldType but have different numbers (10 and 11
 * here, 8 and 7 there), so never cast between the two enums.
 */
namespace Prism.Models {

	public enum BillReceiptFollowUpType {
		None = 0,
		Outage = 1,
		ErrorOnSubmit = 2,
		CardPaymentComplianceFailure = 3,
		VirtualPaymentComplianceFailure = 4,
		PaymentOnHold = 5,
		LockedIdentificationCodeRequired = 6,
		PaymentLessThanOwedDisallowed = 7,
		PaymentLessThanAmountDisallowed = 8,
		PaymentNewLargerAmountDue = 9,
		ZipCode = 10,
		SecurityCode = 11,
		AccountCardOnly = 12,
		AccountBankOnly = 13,
		AccountDeclined = 14,
		CardNumberIncorrect = 16,
		AccountNumberIncorrect = 17,
		RoutingNumberIncorrect = 18,
		SecurityCodeRequired = 19
	}

}
