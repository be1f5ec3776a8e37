/*
 * Partial update of user settings. Every member can be null: the flags, dates and count are
 * nullable value types and the two strings are reference types. A caller can therefore leave any
 * setting unset instead of sending false, zero or a default date.
 */
using System;

namespace Prism.Models.Requests {

	public sealed class UpdateSettingsRequest {
		public string EmailAddress {
			get;
			set;
		}
		public bool? EmailDigestEnabled {
			get;
			set;
		}
		public bool? EmailMarketingEnabled {
			get;
			set;
		}
		public bool? EmailOffersEnabled {
			get;
			set;
		}
		public bool? EmailProductNewsEnabled {
			get;
			set;
		}
		public bool? EmailTipsEnabled {
			get;
			set;
		}
		public bool? EmailBillsEnabled {
			get;
			set;
		}
		public bool? EmailAppRemindersEnabled {
			get;
			set;
		}
		public bool? EmailBillerProblemsEnabled {
			get;
			set;
		}
		public bool? FirstRunViewed {
			get;
			set;
		}
		public bool? FirstRunPickerViewed {
			get;
			set;
		}
		public bool? NotificationsEnabled {
			get;
			set;
		}
		public bool? NotificationsMarketingEnabled {
			get;
			set;
		}
		public bool? NotificationsProductNewsEnabled {
			get;
			set;
		}
		public bool? NotificationsOffersEnabled {
			get;
			set;
		}
		public bool? NotificationsTipsEnabled {
			get;
			set;
		}
		public bool? NotificationsTransactionalEnabled {
			get;
			set;
		}
		public bool? NotificationsPaymentConfirmationsEnabled {
			get;
			set;
		}
		public bool? NotificationsBillsEnabled {
			get;
			set;
		}
		public bool? PayBillViewed {
			get;
			set;
		}
		public bool? PaymentBiometricsRequired {
			get;
			set;
		}
		public DateTime? ReviewDismissed {
			get;
			set;
		}
		/// <summary>
		/// An int?, so a count of zero stays distinct from no count at all.
		/// </summary>
		public int? ReviewDismissCount {
			get;
			set;
		}
		/// <summary>
		/// The property has the same name as its enum type. Where a type is expected, C# reads
		/// Theme as the type, and elsewhere as this property.
		/// </summary>
		public Theme? Theme {
			get;
			set;
		}
		public DateTime? UpsellDismissed {
			get;
			set;
		}
		public string ZipCode {
			get;
			set;
		}
		
	}
}
