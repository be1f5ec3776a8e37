/*
 * Kind of biller entry, including several suggestion kinds; None = 0 means unset.
 */
namespace Prism.Models {

	public enum BillerType {
		None = 0,
		Service = 1,
		Reminder = 2,
		ServiceSuggestion = 3,
		CategorySuggestion = 4,
		ReminderSuggestion = 5,
		UserSuggestion = 6
	}

}
