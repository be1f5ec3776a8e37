/*
 * Input field kinds for receipt follow-ups. Numbers jump from 8 to 11 and then to 100 for the
 * picker fields, so 9, 10 and 12 to 99 are undefined.
 */
namespace Prism.Models {
	public enum BillReceiptFollowUpFieldType {
		Text = 0,
		CardNumber = 1,
		Currency = 2,
		Email = 3,
		ExpirationDate = 4,
		PhoneNumber = 5,
		RoutingNumber = 6,
		SecurityCode = 7,
		ZipCode = 8,
		AccountNumber = 11,
		BillAccountPicker = 100,
		BillAmountPicker = 101,
		BillDatePicker = 102
	}
}
