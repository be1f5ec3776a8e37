/*
 * Details of a manually added biller, with every field held as a string, including frequency, due
 * date, category and amount.
 */
namespace Prism.Models.Requests {
	public class UpdateManualBillerRequest {
		public string Nickname {
			get;
			set;
		}
		public string Number {
			get;
			set;
		}
		/// <summary>
		/// Frequency and Category are strings, not ManualBillerFrequency or BillerCategory, so any
		/// text can be sent and the enums' defined values do not constrain it.
		/// </summary>
		public string Frequency {
			get;
			set;
		}
		public string DueDate {
			get;
			set;
		}
		public string Category {
			get;
			set;
		}
		public string AmountDue {
			get;
			set;
		}
		public string WebsiteUrl {
			get;
			set;
		}
		public string Address1 {
			get;
			set;
		}
		public string Address2 {
			get;
			set;
		}
		public string City {
			get;
			set;
		}
		public string State {
			get;
			set;
		}
		public string ZipCode {
			get;
			set;
		}
	}
}
