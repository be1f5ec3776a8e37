/*
 * Holds one autopay rule: the biller and account it pays, the payment account, how the amount and
 * dates are chosen, when it ends, and progress counters. Each property setter stores a new value
 * and raises a change notification only when it differs from the old one, which is what lets Merge
 * report whether an update changed anything. Identity rests on Id alone, since CompareTo and
 * Equals look at nothing else. Merge copies the schedule and amount settings from an update but
 * leaves the biller fields, RecordId, PaymentsMade and Created as they were.
 */
using Prism.Models.Core;
using System;

namespace Prism.Models {
	public class AutoPayRule : Model, IComparable<AutoPayRule>, IEquatable<AutoPayRule>, IMergeable<AutoPayRule> {
		private string id;
		private string billerId;
		private string billerAccountId;
		private string paymentAccountId;
		private string recordId;
		private string billerName;
		private string billerNickname;
		private string billerAccountName;
		private string billerAccountNickname;
		private bool isEnabled;
		private AutoPayType ruleType;
		private AutoPayAmountType amountType;
		/// <summary>
		/// The custom amount is kept as text; nothing in this class parses or checks it.
		/// </summary>
		private string customAmount;
		private AutoPayDateType dateType;
		/// <summary>
		/// The schedule fields are nullable so unused parts can stay unset; their setters compare
		/// lifted values, so null to null raises nothing while null to 5 raises a change.
		/// </summary>
		private DateTime? initialDate;
		private AutoPayDayOfWeek? dayOfWeek;
		private int? dayOfMonth1;
		private int? dayOfMonth2;
		private int? dateInterval;
		private AutoPayEndType? endType;
		private DateTime? endDate;
		/// <summary>
		/// Counters start at zero and the next payment date at DateTime.MinValue until values are
		/// assigned.
		/// </summary>
		private int numberOfPayments = 0;
		private int paymentsMade = 0;
		private DateTime nextPaymentDate = DateTime.MinValue;
		private DateTime created;
		private DateTime updated;

		//
		// Constructors
		//

		public AutoPayRule() {
		}

		//
		// Public Properties
		//

		public string Id {
			get { return id; }
			set {
				// Setter pattern shared by every property: string != compares text, so assigning
				// an equal string held in another object raises no notification.
				if (id != value) {
					id = value;
					OnPropertyChanged("Id");
				}
			}
		}

		public string BillerId {
			get { return billerId; }
			set {
				if (billerId != value) {
					billerId = value;
					OnPropertyChanged("BillerId");
				}
			}
		}

		public string BillerAccountId {
			get { return billerAccountId; }
			set {
				if (billerAccountId != value) {
					billerAccountId = value;
					OnPropertyChanged("BillerAccountId");
				}
			}
		}

		public string RecordId {
			get { return recordId; }
			set {
				if (recordId != value) {
					recordId = value;
					OnPropertyChanged("RecordId");
				}
			}
		}

		public string PaymentAccountId {
			get { return paymentAccountId; }
			set {
				if (paymentAccountId != value) {
					paymentAccountId = value;
					OnPropertyChanged("PaymentAccountId");
				}
			}
		}

		public string BillerName {
			get { return billerName; }
			set {
				if (billerName != value) {
					billerName = value;
					OnPropertyChanged("BillerName");
				}
			}
		}

		public string BillerNickname {
			get { return billerNickname; }
			set {
				if (billerNickname != value) {
					billerNickname = value;
					OnPropertyChanged("BillerNickname");
				}
			}
		}

		public string BillerAccountName {
			get { return billerAccountName; }
			set {
				if (billerAccountName != value) {
					billerAccountName = value;
					OnPropertyChanged("BillerAccountName");
				}
			}
		}

		public string BillerAccountNickname {
			get { return billerAccountNickname; }
			set {
				if (billerAccountNickname != value) {
					billerAccountNickname = value;
					OnPropertyChanged("BillerAccountNickname");
				}
			}
		}

		public AutoPayType RuleType {
			get { return ruleType; }
			set {
				if (ruleType != value) {
					ruleType = value;
					OnPropertyChanged("RuleType");
				}
			}
		}

		public AutoPayDateType DateType {
			get { return dateType; }
			set {
				if (dateType != value) {
					dateType = value;
					OnPropertyChanged("DateType");
				}
			}
		}

		public AutoPayAmountType AmountType {
			get { return amountType; }
			set {
				if (amountType != value) {
					amountType = value;
					OnPropertyChanged("AmountType");
				}
			}
		}

		public string CustomAmount {
			get { return customAmount; }
			set {
				if (customAmount != value) {
					customAmount = value;
					OnPropertyChanged("CustomAmount");
				}
			}
		}

		public bool IsEnabled {
			get { return isEnabled; }
			set {
				if (isEnabled != value) {
					isEnabled = value;
					OnPropertyChanged("IsEnabled");
				}
			}
		}

		public DateTime NextPaymentDate {
			get { return nextPaymentDate; }
			set {
				if (nextPaymentDate != value) {
					nextPaymentDate = value;
					OnPropertyChanged("NextPaymentDate");
				}
			}
		}

		public DateTime? InitialDate {
			get { return initialDate; }
			set {
				if (initialDate != value) {
					initialDate = value;
					OnPropertyChanged("InitialDate");
				}
			}
		}

		public AutoPayDayOfWeek? DayOfWeek {
			get { return dayOfWeek; }
			set {
				if (dayOfWeek != value) {
					dayOfWeek = value;
					OnPropertyChanged("DayOfWeek");
				}
			}
		}

		public int? DayOfMonth1 {
			get { return dayOfMonth1; }
			set {
				if (dayOfMonth1 != value) {
					dayOfMonth1 = value;
					OnPropertyChanged("DayOfMonth1");
				}
			}
		}

		public int? DayOfMonth2 {
			get { return dayOfMonth2; }
			set {
				if (dayOfMonth2 != value) {
					dayOfMonth2 = value;
					OnPropertyChanged("DayOfMonth2");
				}
			}
		}

		public int? DateInterval {
			get { return dateInterval; }
			set {
				if (dateInterval != value) {
					dateInterval = value;
					OnPropertyChanged("DateInterval");
				}
			}
		}

		public AutoPayEndType? EndType {
			get { return endType; }
			set {
				if (endType != value) {
					endType = value;
					OnPropertyChanged("EndType");
				}
			}
		}

		public DateTime? EndDate {
			get { return endDate; }
			set {
				if (endDate != value) {
					endDate = value;
					OnPropertyChanged("EndDate");
				}
			}
		}

		public int NumberOfPayments {
			get { return numberOfPayments; }
			set {
				if (numberOfPayments != value) {
					numberOfPayments = value;
					OnPropertyChanged("NumberOfPayments");
				}
			}
		}

		public int PaymentsMade {
			get { return paymentsMade; }
			set {
				if (paymentsMade != value) {
					paymentsMade = value;
					OnPropertyChanged("PaymentsMade");
				}
			}
		}

		public DateTime Created {
			get { return created; }
			set {
				if (created != value) {
					created = value;
					OnPropertyChanged("Created");
				}
			}
		}

		public DateTime Updated {
			get { return updated; }
			set {
				if (updated != value) {
					updated = value;
					OnPropertyChanged("Updated");
				}
			}
		}

		//
		// Public Methods
		//

		public int CompareTo(AutoPayRule other) {
			// A null other sorts before this rule; Id must be non-null here, since CompareTo is
			// called on it.
			if (other == null) {
				return 1;
			}
			return Id.CompareTo(other.Id);
		}

		public bool Equals(AutoPayRule other) {
			if (other == null) {
				return false;
			}
			// string.Equals accepts null on either side, so two rules whose Ids are both null
			// count as equal.
			return string.Equals(Id, other.Id);
		}

		public bool Merge(AutoPayRule update) {
			// Unlike Balance.Merge, a null update is rejected before anything is copied.
			if (update == null) {
				throw new ArgumentNullException("update");
			}
			bool changed = false;
			// Assignments run inside the tracker's scope so its ChangeCount can reflect them, and
			// the count is read before the tracker is disposed.
			using (var tracker = GetTracker()) {
				// Id is copied too, so merging an update with another Id changes this rule's
				// identity for Equals and CompareTo.
				Id = update.Id;
				RuleType = update.RuleType;
				AmountType = update.AmountType;
				CustomAmount = update.CustomAmount;
				DateType = update.DateType;
				PaymentAccountId = update.PaymentAccountId;
				// NextPaymentDate comes from the update while PaymentsMade is not copied, so the
				// local count of payments made stays as it was.
				NextPaymentDate = update.NextPaymentDate;
				InitialDate = update.InitialDate;
				DayOfWeek = update.DayOfWeek;
				DayOfMonth1 = update.DayOfMonth1;
				DayOfMonth2 = update.DayOfMonth2;
				DateInterval = update.DateInterval;
				EndType = update.EndType;
				EndDate = update.EndDate;
				NumberOfPayments = update.NumberOfPayments;
				IsEnabled = update.IsEnabled;
				// Updated is copied but Created is not, so the original creation time is kept.
				Updated = update.Updated;
				changed |= tracker.ChangeCount > 0;
			}
			return changed;
		}
	}
}
