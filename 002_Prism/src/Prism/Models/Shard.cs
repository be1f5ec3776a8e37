/*
 * Models one entry in a timeline of paystubs, bills, billstubs, suggestions and sync states as a
 * change-notifying object. Each setter stores a new value and raises a notification only when the
 * value actually differs. Setters whose fields feed DisplayDate or DisplayAmount also raise those
 * derived names, because the derived values are computed on every read and have no backing field.
 * Merge copies every tracked property from another instance through those setters inside a change
 * tracker, and Clone is built on it. CompareTo orders entries first by alert recency and then by a
 * normalised date, a type rank, name and Id.
 */
using System;
using System.Collections.Generic;
using Prism.Models.Core;

namespace Prism.Models
{
#pragma warning disable CS0659
	/// <summary>
	/// A mutable entry whose Type decides which of its bill, paystub, billstub or suggestion fields
	/// are shown as its date and amount, and whether it counts as an alert.
	/// </summary>
	public class Shard : Model, IComparable<Shard>, IEquatable<Shard>, IMergeable<Shard>, ICloneable<Shard>
#pragma warning restore CS0659
	{
		/// <summary>
		/// These fields back the properties below. Later properties declare their backing field
		/// just above themselves, so every assignment still goes through a setter and its change
		/// check.
		/// </summary>
		string id;
		string serviceId;
		string reminderId;
		string subServiceId;
		string paydayId;
		string paystubId;
		string billId;
		string uri;
		ShardType type;
		string logoId;
		string displayName;
		string recordId;
		BillerCategory billerCategory;
		BillerType billerType;
		bool hidden;
		DateTime created;
		DateTime updated;
		bool isDismissable;

		public Shard()
		{
		}

		public string Id
		{
			get => id;
			set
			{
				// Setters compare before assigning, so writing the same value again raises
				// nothing. Strings compare by value here, so an equal but separate string instance
				// counts as no change.
				if (id != value)
				{
					id = value;
					OnPropertyChanged(nameof(Id));
				}
			}
		}

		public string ServiceId
		{
			get => serviceId;
			set
			{
				if (serviceId != value)
				{
					serviceId = value;
					OnPropertyChanged(nameof(ServiceId));
				}
			}
		}

		public string ReminderId
		{
			get => reminderId;
			set
			{
				if (reminderId != value)
				{
					reminderId = value;
					OnPropertyChanged(nameof(ReminderId));
				}
			}
		}

		public string SubServiceId
		{
			get => subServiceId;
			set
			{
				if (subServiceId != value)
				{
					subServiceId = value;
					OnPropertyChanged(nameof(SubServiceId));
				}
			}
		}

		public string BillId
		{
			get => billId;
			set
			{
				if (billId != value)
				{
					billId = value;
					OnPropertyChanged(nameof(BillId));
				}
			}
		}

		public string PaydayId
		{
			get => paydayId;
			set
			{
				if (paydayId != value)
				{
					paydayId = value;
					OnPropertyChanged(nameof(PaydayId));
				}
			}
		}

		public string PaystubId
		{
			get => paystubId;
			set
			{
				if (paystubId != value)
				{
					paystubId = value;
					OnPropertyChanged(nameof(PaystubId));
				}
			}
		}

		string suggestionId;
		public string SuggestionId
		{
			get => suggestionId;
			set
			{
				if (suggestionId != value)
				{
					suggestionId = value;
					OnPropertyChanged(nameof(SuggestionId));
				}
			}
		}

		DateTime? suggestionDate;
		public DateTime? SuggestionDate
		{
			get => suggestionDate;
			set
			{
				if (suggestionDate != value)
				{
					suggestionDate = value;
					// SuggestionDate is what DisplayDate returns for the suggestion and sync
					// types, so the derived name is raised as well.
					OnPropertyChanged(nameof(SuggestionDate));
					OnPropertyChanged(nameof(DisplayDate));
				}
			}
		}

		public string Uri
		{
			get => uri;
			set
			{
				if (uri != value)
				{
					uri = value;
					OnPropertyChanged(nameof(Uri));
				}
			}
		}

		public ShardType Type
		{
			get => type;
			set
			{
				if (type != value)
				{
					type = value;
					OnPropertyChanged(nameof(Type));
				}
			}
		}

		public string LogoId
		{
			get => logoId;
			set
			{
				if (logoId != value)
				{
					logoId = value;
					OnPropertyChanged(nameof(LogoId));
				}
			}
		}

		public string DisplayName
		{
			get => displayName;
			set
			{
				if (displayName != value)
				{
					displayName = value;
					OnPropertyChanged(nameof(DisplayName));
				}
			}
		}

		/// <summary>
		/// Computed on each read from Type. Paystub types use their own dates, suggestion and sync
		/// types use SuggestionDate, scheduled and autopay bills use BillScheduledDate, and the
		/// other bill kinds fall back through their paid, dismissed, planned and due dates.
		/// </summary>
		public DateTime? DisplayDate
		{
			get
			{
				switch (Type)
				{
					case ShardType.Paystub:
						return PaystubDate;
					case ShardType.SkippedPaystub:
						return PaystubSkippedDate;
					case ShardType.PaidBill:
						return BillPaidDate ?? BillDueDate;
					case ShardType.PaidPaymentPending:
						// Uses the pending date only once confirmed. For example, a
						// PaidPaymentPending entry with a paid date but
						// BillPaidPaymentPendingConfirmed false still shows BillDueDate.
						return (billPaidPaymentPendingConfirmed && billPaidDate.HasValue) ? billPaidDate : billDueDate;
				}
				if (Type == ShardType.Suggestion ||
					Type == ShardType.ProofsValid ||
					Type == ShardType.Unsynced ||
					Type == ShardType.Syncing ||
					Type == ShardType.Synced)
				{
					return SuggestionDate;
				}
				if (Type == ShardType.ServiceAutomaticBill ||
					Type == ShardType.ServiceScheduledBill ||
					Type == ShardType.ScheduledBill ||
					Type == ShardType.PrismAutoPay)
				{
					return BillScheduledDate;
				}
				if (Type == ShardType.SkippedBill || Type == ShardType.DismissedBill)
				{
					// Falls back from dismissed to paid to due, so a skipped bill with none of
					// these set yields null.
					return BillDismissedDate ?? BillPaidDate ?? BillDueDate;
				}
				if (Type == ShardType.UnpaidBill || 
					Type == ShardType.ReminderBill ||
					Type == ShardType.BankAutomaticBill ||
					Type == ShardType.ReminderScheduledBill)
				{
					// A planned date that is null or equal to DateTime.MinValue is treated as
					// unset. For example, BillPlannedDate = MinValue with a due date set returns
					// the due date.
					var plannedDate = BillPlannedDate ?? DateTime.MinValue;
					return plannedDate != DateTime.MinValue ? plannedDate : BillDueDate;
				}
				if (Type == ShardType.Payment)
				{
					return BillPaidDate;
				}
				if (Type == ShardType.Billstub)
				{
					// Dismissed or skipped billstubs return their dismissed date even when it is
					// null; there is no fallback to the due date here.
					if (billstubStatus == BillstubStatus.Dismissed || billstubStatus == BillstubStatus.Skipped)
					{
						return BillstubDismissedDate;
					}
					var plannedDate = BillstubPlannedDate ?? DateTime.MinValue;
					return plannedDate != DateTime.MinValue ? plannedDate : BillstubDueDate;
				}
				// Types with no branch above, such as TipUpsell and PartialAccount, have no
				// display date.
				return (DateTime?)null;
			}
		}

		/// <summary>
		/// Chooses the amount by Type. Some cases return null when nothing applies, while
		/// DismissedBill, the paid types and every type not listed return -1 instead, so callers
		/// see two different "no amount" values.
		/// </summary>
		public decimal? DisplayAmount
		{
			get
			{
				switch (Type)
				{
					case ShardType.Paystub:
						return PaystubAmount;
					case ShardType.Billstub:
						// Prefers the planned amount, then the minimum due, then the amount due. A
						// billstub with none of these gives null, not -1.
						if (BillstubPlannedAmount.HasValue)
						{
							return BillstubPlannedAmount.Value;
						}
						if (BillstubMinimumDue.HasValue)
						{
							return BillstubMinimumDue.Value;
						}
						if (BillstubAmountDue.HasValue)
						{
							return BillstubAmountDue.Value;
						}
						return null;

					case ShardType.DismissedBill:
						// Prefers what was paid, then the minimum due, then the amount due, and
						// ends at -1 when all three are missing.
						if (BillAmountPaid.HasValue)
						{
							return BillAmountPaid.Value;
						}
						if (BillMinimumDue.HasValue)
						{
							return BillMinimumDue.Value;
						}
						if (BillAmountDue.HasValue)
						{
							return BillAmountDue.Value;
						}
						return -1;

					case ShardType.PaidBill:
					case ShardType.PaidPaymentPending:
						if (BillAmountPaid.HasValue)
						{
							// Missing fees count as zero. For example, paid 100.00 with fees 2.50
							// shows 102.50, and paid 100.00 with no fees shows 100.00. When the
							// paid amount itself is null the result is -1 whatever the fees are.
							var fees = BillFeesPaid ?? 0;
							return BillAmountPaid.Value + fees;
						}
						return -1;

					case ShardType.ServiceAutomaticBill:
					case ShardType.ServiceScheduledBill:
					case ShardType.ScheduledBill:
					case ShardType.PrismAutoPay:
						// Returned as is, so these types show null when no paid amount is set.
						return BillAmountPaid;

					case ShardType.SkippedBill:
						return BillAmountDue;
						
					case ShardType.UnpaidBill:
					case ShardType.ReminderBill:
					case ShardType.BankAutomaticBill:
					case ShardType.ReminderScheduledBill:
						return BillPlannedAmount;

					case ShardType.Payment:
						return BillAmountPaid;

				}
				return -1m;
			}
		}

		public string RecordId
		{
			get => recordId;
			set
			{
				if (recordId != value)
				{
					recordId = value;
					OnPropertyChanged(nameof(RecordId));
				}
			}
		}

		public BillerCategory BillerCategory
		{
			get => billerCategory;
			set
			{
				if (billerCategory != value)
				{
					billerCategory = value;
					OnPropertyChanged(nameof(BillerCategory));
				}
			}
		}

		public BillerType BillerType
		{
			get => billerType;
			set
			{
				if (billerType != value)
				{
					billerType = value;
					OnPropertyChanged(nameof(BillerType));
				}
			}
		}

		public bool Hidden
		{
			get => hidden;
			set
			{
				if (hidden != value)
				{
					hidden = value;
					OnPropertyChanged(nameof(Hidden));
				}
			}
		}

		public bool IsDismissable
		{
			get => isDismissable;
			set
			{
				if (isDismissable != value)
				{
					isDismissable = value;
					OnPropertyChanged(nameof(IsDismissable));
				}
			}
		}

		/// <summary>
		/// True for every Unsynced, Syncing and PartialAccount entry, and for a Suggestion only
		/// when its BillerType is ServiceSuggestion. Synced and all other types are never alerts.
		/// CompareTo uses this value to decide whether to order by creation time.
		/// </summary>
		public bool IsAlert
		{ 
			get
			{
				switch(Type) {
					case ShardType.Suggestion:
						return BillerType == BillerType.ServiceSuggestion;
					
					case ShardType.Unsynced:
					case ShardType.Syncing:
					case ShardType.PartialAccount:
						return true;
				}

				return false; 
			} 
		}

		public DateTime Created
		{
			get => created;
			set
			{
				if (created != value)
				{
					created = value;
					OnPropertyChanged(nameof(Created));
				}
			}
		}

		public DateTime Updated
		{
			get => updated;
			set
			{
				if (updated != value)
				{
					updated = value;
					OnPropertyChanged(nameof(Updated));
				}
			}
		}
		
		BillStatus billStatus;
		public BillStatus BillStatus
		{
			get => billStatus;
			set
			{
				if (billStatus != value)
				{
					billStatus = value;
					OnPropertyChanged(nameof(BillStatus));
				}
			}
		}

		DateTime? billDueDate;
		public DateTime? BillDueDate
		{
			get => billDueDate;
			set
			{
				if (billDueDate != value)
				{
					billDueDate = value;
					OnPropertyChanged(nameof(BillDueDate));
					OnPropertyChanged(nameof(DisplayDate));
				}
			}
		}

		DateTime? billPaidDate;
		public DateTime? BillPaidDate
		{
			get => billPaidDate;
			set
			{
				if (billPaidDate != value)
				{
					billPaidDate = value;
					OnPropertyChanged(nameof(BillPaidDate));
					OnPropertyChanged(nameof(DisplayDate));
				}
			}
		}

		DateTime? billDismissedDate;
		public DateTime? BillDismissedDate
		{
			get => billDismissedDate;
			set
			{
				if (billDismissedDate != value)
				{
					billDismissedDate = value;
					OnPropertyChanged(nameof(BillDismissedDate));
					OnPropertyChanged(nameof(DisplayDate));
				}
			}
		}

		DateTime? billScheduledDate;
		public DateTime? BillScheduledDate
		{
			get => billScheduledDate;
			set
			{
				if (billScheduledDate != value)
				{
					billScheduledDate = value;
					OnPropertyChanged(nameof(BillScheduledDate));
					OnPropertyChanged(nameof(DisplayDate));
				}
			}
		}

		DateTime? billPlannedDate;
		public DateTime? BillPlannedDate
		{
			get => billPlannedDate;
			set
			{
				if (billPlannedDate != value)
				{
					billPlannedDate = value;
					OnPropertyChanged(nameof(BillPlannedDate));
					OnPropertyChanged(nameof(DisplayDate));
				}
			}
		}

		DateTime? billSoftMaximumPaymentDate;
		public DateTime? BillSoftMaximumPaymentDate {
			get => billSoftMaximumPaymentDate;
			set {
				if (billSoftMaximumPaymentDate != value) {
					billSoftMaximumPaymentDate = value;
					OnPropertyChanged (nameof (BillSoftMaximumPaymentDate));
				}
			}
		}

		DateTime? billHardMaximumPaymentDate;
		public DateTime? BillHardMaximumPaymentDate {
			get => billHardMaximumPaymentDate;
			set {
				if (billHardMaximumPaymentDate != value) {
					billHardMaximumPaymentDate = value;
					OnPropertyChanged (nameof (BillHardMaximumPaymentDate));
				}
			}
		}

		decimal? billAmountDue;
		public decimal? BillAmountDue
		{
			get => billAmountDue;
			set
			{
				if (billAmountDue != value)
				{
					billAmountDue = value;
					OnPropertyChanged(nameof(BillAmountDue));
					OnPropertyChanged(nameof(DisplayAmount));
				}
			}
		}

		decimal? billMinimumDue;
		public decimal? BillMinimumDue
		{
			get => billMinimumDue;
			set
			{
				if (billMinimumDue != value)
				{
					billMinimumDue = value;
					OnPropertyChanged(nameof(BillMinimumDue));
					OnPropertyChanged(nameof(DisplayAmount));
				}
			}
		}

		decimal? billPastDue;
		public decimal? BillPastDue
		{
			get => billPastDue;
			set
			{
				if (billPastDue != value)
				{
					billPastDue = value;
					OnPropertyChanged(nameof(BillPastDue));
				}
			}
		}

		decimal? billAmountPaid;
		public decimal? BillAmountPaid
		{
			get => billAmountPaid;
			set
			{
				if (billAmountPaid != value)
				{
					billAmountPaid = value;
					OnPropertyChanged(nameof(BillAmountPaid));
					OnPropertyChanged(nameof(DisplayAmount));
				}
			}
		}

		decimal? billFeesPaid;
		public decimal? BillFeesPaid
		{
			get => billFeesPaid;
			set
			{
				if (billFeesPaid != value)
				{
					billFeesPaid = value;
					OnPropertyChanged(nameof(BillFeesPaid));
					OnPropertyChanged(nameof(DisplayAmount));
				}
			}
		}
		
		decimal? billPlannedAmount;
		public decimal? BillPlannedAmount
		{
			get => billPlannedAmount;
			set
			{
				if (billPlannedAmount != value)
				{
					billPlannedAmount = value;
					OnPropertyChanged(nameof(BillPlannedAmount));
					OnPropertyChanged(nameof(DisplayAmount));
				}
			}
		}

		decimal? billMinimumPaymentAmount;
		public decimal? BillMinimumPaymentAmount {
			get => billMinimumPaymentAmount;
			set {
				if (billMinimumPaymentAmount != value) {
					billMinimumPaymentAmount = value;
					OnPropertyChanged (nameof (BillMinimumPaymentAmount));
				}
			}
		}

		string notice;
		public string Notice
		{
			get => notice;
			set
			{
				if (notice != value)
				{
					notice = value;
					OnPropertyChanged(nameof (Notice));
				}
			}
		}

		bool billPaymentDisabled;
		public bool BillPaymentDisabled {
			get => billPaymentDisabled;
			set {
				if (billPaymentDisabled != value)
				{
					billPaymentDisabled = value;
					OnPropertyChanged (nameof (BillPaymentDisabled));
				}
			}
		}

		string billConfirmationNumber;
		public string BillConfirmationNumber {
			get => billConfirmationNumber;
			set {
				if (billConfirmationNumber != value)
				{
					billConfirmationNumber = value;
					OnPropertyChanged (nameof (BillConfirmationNumber));
				}
			}
		}

		List<Fee> billFees;
		/// <summary>
		/// The getter never returns null. The first read when the field is empty creates an empty
		/// list, stores it and raises no notification.
		/// </summary>
		public List<Fee> BillFees
		{
			get
			{
				if (billFees == null)
				{
					billFees = new List<Fee>();
				}
				return billFees;
			}
			set
			{
				// Compares references, so assigning a different list with the same contents still
				// notifies, while changes made inside the current list raise nothing.
				if (billFees != value)
				{
					billFees = value;
					OnPropertyChanged(nameof(BillFees));
				}
			}
		}

		bool billCustomPaymentAmountDisabled;
		public bool BillCustomPaymentAmountDisabled {
			get => billCustomPaymentAmountDisabled;
			set {
				if (billCustomPaymentAmountDisabled != value)
				{
					billCustomPaymentAmountDisabled = value;
					OnPropertyChanged (nameof (BillCustomPaymentAmountDisabled));
				}
			}
		}

		bool billLessThanDuePaymentAmountDisabled;
		public bool BillLessThanDuePaymentAmountDisabled {
			get => billLessThanDuePaymentAmountDisabled;
			set {
				if (billLessThanDuePaymentAmountDisabled != value)
				{
					billLessThanDuePaymentAmountDisabled = value;
					OnPropertyChanged (nameof (BillLessThanDuePaymentAmountDisabled));
				}
			}
		}

		bool billPaidPaymentPendingConfirmed;
		public bool BillPaidPaymentPendingConfirmed {
			get => billPaidPaymentPendingConfirmed;
			set {
				if (billPaidPaymentPendingConfirmed != value)
				{
					billPaidPaymentPendingConfirmed = value;
					OnPropertyChanged (nameof (BillPaidPaymentPendingConfirmed));
				}
			}
		}

		PaystubStatus paystubStatus;
		public PaystubStatus PaystubStatus
		{
			get => paystubStatus;
			set
			{
				if (paystubStatus != value)
				{
					paystubStatus = value;
					OnPropertyChanged(nameof(PaystubStatus));
				}
			}
		}

		DateTime? paystubDate;
		public DateTime? PaystubDate
		{
			get => paystubDate;
			set
			{
				if (paystubDate != value)
				{
					paystubDate = value;
					OnPropertyChanged(nameof(PaystubDate));
					OnPropertyChanged(nameof(DisplayDate));
				}
			}
		}

		DateTime? paystubSkippedDate;
		public DateTime? PaystubSkippedDate
		{
			get => paystubSkippedDate;
			set
			{
				if (paystubSkippedDate != value)
				{
					paystubSkippedDate = value;
					OnPropertyChanged(nameof(PaystubSkippedDate));
					OnPropertyChanged(nameof(DisplayDate));
				}
			}
		}

		decimal? paystubAmount;
		public decimal? PaystubAmount
		{
			get => paystubAmount;
			set
			{
				if (paystubAmount != value)
				{
					paystubAmount = value;
					OnPropertyChanged(nameof(PaystubAmount));
					OnPropertyChanged(nameof(DisplayAmount));
				}
			}
		}

		string billstubId;
		public string BillstubId
		{
			get => billstubId;
			set
			{
				if (billstubId != value)
				{
					billstubId = value;
					OnPropertyChanged(nameof(BillstubId));
				}
			}
		}

		BillstubStatus billstubStatus;
		public BillstubStatus BillstubStatus
		{
			get => billstubStatus;
			set
			{
				if (billstubStatus != value)
				{
					billstubStatus = value;
					OnPropertyChanged(nameof(BillstubStatus));
				}
			}
		}

		DateTime? billstubDueDate;
		public DateTime? BillstubDueDate
		{
			get => billstubDueDate;
			set
			{
				if (billstubDueDate != value)
				{
					billstubDueDate = value;
					OnPropertyChanged(nameof(BillstubDueDate));
					OnPropertyChanged(nameof(DisplayDate));
				}
			}
		}

		DateTime? billstubDismissedDate;
		public DateTime? BillstubDismissedDate
		{
			get => billstubDismissedDate;
			set
			{
				if (billstubDismissedDate != value)
				{
					billstubDismissedDate = value;
					OnPropertyChanged(nameof(BillstubDismissedDate));
					OnPropertyChanged(nameof(DisplayDate));
				}
			}
		}

		DateTime? billstubPlannedDate;
		public DateTime? BillstubPlannedDate
		{
			get => billstubPlannedDate;
			set
			{
				if (billstubPlannedDate != value)
				{
					billstubPlannedDate = value;
					OnPropertyChanged(nameof(BillstubPlannedDate));
					OnPropertyChanged(nameof(DisplayDate));
				}
			}
		}

		decimal? billstubAmountDue;
		public decimal? BillstubAmountDue
		{
			get => billstubAmountDue;
			set
			{
				if (billstubAmountDue != value)
				{
					billstubAmountDue = value;
					OnPropertyChanged(nameof(BillstubAmountDue));
					OnPropertyChanged(nameof(DisplayAmount));
				}
			}
		}

		decimal? billstubInitialDue;
		public decimal? BillstubInitialDue
		{
			get => billstubInitialDue;
			set
			{
				if (billstubInitialDue != value)
				{
					billstubInitialDue = value;
					OnPropertyChanged(nameof(BillstubInitialDue));
					OnPropertyChanged(nameof(DisplayAmount));
				}
			}
		}

		decimal? billstubMinimumDue;
		public decimal? BillstubMinimumDue
		{
			get => billstubMinimumDue;
			set
			{
				if (billstubMinimumDue != value)
				{
					billstubMinimumDue = value;
					OnPropertyChanged(nameof(BillstubMinimumDue));
					OnPropertyChanged(nameof(DisplayAmount));
				}
			}
		}

		decimal? billstubPlannedAmount;
		public decimal? BillstubPlannedAmount
		{
			get => billstubPlannedAmount;
			set
			{
				if (billstubPlannedAmount != value)
				{
					billstubPlannedAmount = value;
					OnPropertyChanged(nameof(BillstubPlannedAmount));
					OnPropertyChanged(nameof(DisplayAmount));
				}
			}
		}

		ConsolidatedSyncStatus consolidatedSyncStatus;
		public ConsolidatedSyncStatus ConsolidatedSyncStatus
		{
			get => consolidatedSyncStatus;
			set
			{
				if (consolidatedSyncStatus != value)
				{
					consolidatedSyncStatus = value;
					OnPropertyChanged(nameof(ConsolidatedSyncStatus));
				}
			}
		}

		string consolidatedSyncStatusText;
		public string ConsolidatedSyncStatusText
		{
			get => consolidatedSyncStatusText;
			set
			{
				if (consolidatedSyncStatusText != value)
				{
					consolidatedSyncStatusText = value;
					OnPropertyChanged(nameof(ConsolidatedSyncStatusText));
				}
			}
		}

		/// <summary>
		/// Builds the copy by merging into a fresh instance, so it takes exactly the properties
		/// Merge copies. BillFees is assigned by reference, so the clone and the source share one
		/// List&lt;Fee&gt;, and reading it creates an empty list on the source if it had none.
		/// </summary>
		public Shard Clone()
		{
			var shard = new Shard();
			shard.Merge(this);
			return shard;
		}

		/// <summary>
		/// A null argument throws. When both entries are alerts, the later Created time, truncated
		/// to the second, sorts first because the comparison is negated. For example, alerts
		/// created at 10:00:05 and 10:00:02 order the 10:00:05 one first. Equal seconds, or any
		/// pair where at least one side is not an alert, fall through to CompareBillShards. Alert
		/// status therefore does not by itself place alerts ahead of non-alerts.
		/// </summary>
		public int CompareTo(Shard other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			var comparison = 0;
			if (this.IsAlert && other.IsAlert)
			{
				var myCreated = Created.TruncateToSecond();
				var otherCreated = other.Created.TruncateToSecond();
				if (DateTime.Compare(myCreated, otherCreated) == 0)
				{
					comparison = CompareBillShards(other);
				}
				else
				{
					comparison = myCreated.CompareTo(otherCreated);
					comparison = comparison * -1;
				}
			}
			else
			{
				comparison = CompareBillShards(other);
			}
			return comparison;
		}

		public bool Equals(Shard other)
		{
			// Unlike CompareTo and Merge, a null argument returns false instead of throwing.
			if (other == null)
			{
				return false;
			}
			// Equality is by Id alone, so two entries with different contents but the same Id are
			// equal.
			return string.Equals(this.Id, other.Id);
		}

		string details;
		public string Details
		{
			get => details;
			set
			{
				if (details != value)
				{
					details = value;
					OnPropertyChanged(nameof(Details));
				}
			}
		}

		/// <summary>
		/// Requires a non-null update. Each property is assigned through its setter, so only values
		/// that differ raise notifications, and the result reports whether the tracker's
		/// ChangeCount ended above zero. The tracker is disposed when the using block exits,
		/// including on the early return.
		/// </summary>
		public bool Merge(Shard update)
		{
			if (update == null)
			{
				throw new ArgumentNullException(nameof(update));
			}

			using (var tracker = GetTracker())
			{
				Id = update.Id;
				ServiceId = update.ServiceId;
				ReminderId = update.ReminderId;
				SubServiceId = update.SubServiceId;
				PaydayId = update.PaydayId;
				PaystubId = update.PaystubId;
				SuggestionId = update.SuggestionId;
				BillId = update.BillId;
				Uri = update.Uri;
				// Type is copied before the date and amount fields. By the time those setters
				// raise DisplayDate and DisplayAmount, the branch the derived properties take is
				// already the one for the incoming Type.
				Type = update.Type;
				LogoId = update.LogoId;
				DisplayName = update.DisplayName;
				RecordId = update.RecordId;
				BillerCategory = update.BillerCategory;
				BillerType = update.BillerType;
				Hidden = update.Hidden;
				IsDismissable = update.IsDismissable;
				Created = update.Created;
				Updated = update.Updated;
				Notice = update.Notice;

				// Bill
				BillStatus = update.BillStatus;
				BillDueDate = update.BillDueDate;
				BillPaidDate = update.BillPaidDate;
				BillDismissedDate = update.BillDismissedDate;
				BillScheduledDate = update.BillScheduledDate;
				BillPlannedDate = update.BillPlannedDate;
				BillSoftMaximumPaymentDate = update.BillSoftMaximumPaymentDate;
				BillHardMaximumPaymentDate = update.BillHardMaximumPaymentDate;
				BillAmountDue = update.BillAmountDue;
				BillMinimumDue = update.BillMinimumDue;
				BillPastDue = update.BillPastDue;
				BillAmountPaid = update.BillAmountPaid;
				BillFeesPaid = update.BillFeesPaid;
				BillPlannedAmount = update.BillPlannedAmount;
				BillMinimumPaymentAmount = update.BillMinimumPaymentAmount;
				BillPaymentDisabled = update.BillPaymentDisabled;
				BillConfirmationNumber = update.BillConfirmationNumber;
				// This shares the update's list instance rather than copying its elements. It also
				// goes through the getter on update, which creates an empty list there when it had
				// none.
				BillFees = update.BillFees;
				BillCustomPaymentAmountDisabled = update.BillCustomPaymentAmountDisabled;
				BillLessThanDuePaymentAmountDisabled = update.BillLessThanDuePaymentAmountDisabled;
				BillPaidPaymentPendingConfirmed = update.BillPaidPaymentPendingConfirmed;

				// Paystub
				PaystubDate = update.PaystubDate;
				PaystubAmount = update.PaystubAmount;
				PaystubStatus = update.PaystubStatus;
				PaystubSkippedDate = update.PaystubSkippedDate;

				// Billstub
				BillstubId = update.BillstubId;
				BillstubDueDate = update.BillstubDueDate;
				BillstubDismissedDate = update.BillstubDismissedDate;
				BillstubAmountDue = update.BillstubAmountDue;
				BillstubInitialDue = update.BillstubInitialDue;
				BillstubMinimumDue = update.BillstubMinimumDue;
				BillstubStatus = update.BillstubStatus;
				BillstubPlannedAmount = update.BillstubPlannedAmount;
				BillstubPlannedDate = update.BillstubPlannedDate;
				SuggestionDate = update.SuggestionDate;

				return tracker.ChangeCount > 0;
			}
		}

		/// <summary>
		/// Tie-breaks in fixed order: normalised date, then type rank, then DisplayName compared
		/// with CompareToIgnoreArticle, then Id. Id.CompareTo is a culture-sensitive string
		/// comparison, and a null Id on this instance throws a NullReferenceException when the
		/// earlier keys all tie.
		/// </summary>
		int CompareBillShards(Shard other)
		{
			var comparison = GetDateOrder().CompareTo(other.GetDateOrder());
			if (comparison == 0)
			{
				comparison = GetTypeOrder().CompareTo(other.GetTypeOrder());
				if (comparison == 0)
				{
					comparison = DisplayName.CompareToIgnoreArticle(other.DisplayName);
					if (comparison == 0)
					{
						comparison = Id.CompareTo(other.Id);
					}
				}
			}
			return comparison;
		}
		
		DateTime GetDateOrder()
		{
			// A missing DisplayDate is replaced by DateTime.MinValue before normalising, so
			// entries without a date still get a sort key.
			var date = DisplayDate ?? DateTime.MinValue;
			if (date.IsNowOrSoon())
			{
				// Entries that are now or soon are pinned to 23:00 today. That places them after
				// the entries packed into today's early hours below and before any later calendar
				// day.
				date = DateTime.Today.AddHours(23);
			}
			else
			{
				// A past date is kept as its local calendar day only when the type's IsPastAllowed
				// accepts it, using the confirmed-pending flag. Otherwise a past date falls into
				// the next branch.
				if (IsPast(date) && Type.IsPastAllowed(billPaidPaymentPendingConfirmed))
				{
					date = ToDisplayDate(date);
				}
				else if (IsTodayOrPast(date))
				{
					// Remaining today-or-past dates collapse onto today, offset by
					// Year*10000+Month*100+Day milliseconds. That keeps earlier days before later
					// ones while all of them stay on today. For a year in the two-thousands the
					// offset runs from 20,000,101 to 29,991,231 ms, about 5.6 to 8.3 hours, which
					// is ahead of the 23:00 slot.
					date = DateTime.Today.AddMilliseconds(date.Year * 10000 + date.Month * 100 + date.Day);
				}
				else
				{
					// Future dates sort by their local calendar day, so the time of day never
					// separates two entries on the same day.
					date = ToDisplayDate(date);
				}
			}
			return date;
		}

		/// <summary>
		/// Reads the field directly. Paystubs rank 1, all bill and billstub kinds 2, suggestion and
		/// sync states 3 and ProofsValid 4. Since CompareBillShards compares ascending, TipUpsell
		/// and any unlisted type with rank 0 sort ahead of all these on the same date.
		/// </summary>
		int GetTypeOrder()
		{
			switch (type)
			{
				case ShardType.Paystub:
				case ShardType.SkippedPaystub:
					return 1;

				case ShardType.UnpaidBill:
				case ShardType.ServiceAutomaticBill:
				case ShardType.ServiceScheduledBill:
				case ShardType.ScheduledBill:
				case ShardType.PaidBill:
				case ShardType.ReminderBill:
				case ShardType.SkippedBill:
				case ShardType.DismissedBill:
				case ShardType.BankAutomaticBill:
				case ShardType.Billstub:
				case ShardType.PaidPaymentPending:
				case ShardType.PrismAutoPay:
				case ShardType.ReminderScheduledBill:
					return 2;

				case ShardType.Suggestion:
				case ShardType.Unsynced:
				case ShardType.Syncing:
				case ShardType.Synced:
					return 3;

				case ShardType.ProofsValid:
					return 4;

				// Lowest Priority
				case ShardType.TipUpsell:
				default:
					return 0;
			}
		}

		/// <summary>
		/// A value with a time of day goes through ToLocalTime before its time is dropped, while a
		/// value exactly at midnight is taken as is. ToLocalTime leaves Local values unchanged and
		/// treats Unspecified ones as UTC, so a UTC 23:30 in a zone ahead of UTC lands on the next
		/// day.
		/// </summary>
		static DateTime ToDisplayDate(DateTime dateTime)
		{
			if (dateTime.Date != dateTime)
			{
				dateTime = dateTime.ToLocalTime();
			}
			return dateTime.Date;
		}

		/// <summary>
		/// Strictly before today, compared on the local calendar day that ToDisplayDate yields.
		/// </summary>
		static bool IsPast(DateTime dateTime)
		{
			return ToDisplayDate(dateTime) < DateTime.Today;
		}

		/// <summary>
		/// Like IsPast but inclusive, so any time today also counts.
		/// </summary>
		static bool IsTodayOrPast(DateTime dateTime)
		{
			return ToDisplayDate(dateTime) <= DateTime.Today;
		}
	}
}
