/*
 * Models a bill-payment receipt whose setters raise a change notification only when the new value
 * differs from the stored one. Receipts match by Id alone and sort newest first by the date that
 * fits their status. Merge updates a receipt in place by copying every field from another receipt
 * inside a tracker scope, and reports whether anything changed. Clone is just a Merge into a blank
 * receipt, so any field that Merge skips or copies only conditionally is treated the same way by
 * Clone. The follow-up collection is created on first read, and Merge merges it before replacing
 * it.
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
	public class BillReceipt : Model, IComparable<BillReceipt>, IEquatable<BillReceipt>, IMergeable<BillReceipt>, ICloneable<BillReceipt>
	{
		string accountId = default(string);
		DateTime? abortedDate = default(DateTime?);
		decimal? amountDue = default(decimal?);
		decimal? amountPaid = default(decimal?);
		string billDisplayName = default(string);
		string billId = default(string);
		string billName = default(string);
		string billerDisplayName = default(string);
		DateTime? canceledDate = default(DateTime?);
		bool cancelDisabled = default(bool);
		string confirmationNumber = default(string);
		bool deleted = default(bool);
		DateTime? dueDate = default(DateTime?);
		decimal? feesPaid = default(decimal?);
		bool hold = default(bool);
		string id = default(string);
		string logoId = default(string);
		decimal? minimumDue = default(decimal?);
		string notice = default(string);
		DateTime? paidDate = default(DateTime?);
		DateTime? processingDate = default(DateTime?);
		decimal? remainingAmountDue = default(decimal?);
		decimal? remainingMinimumDue = default(decimal?);
		DateTime? scheduledDate = default(DateTime?);
		string serviceId = default(string);
		BillReceiptStatus status = default(BillReceiptStatus);
		DateTime updated = default(DateTime);
		bool virtualBankUsed = default(bool);
		string virtualBankRoutingNumber = default(string);
		string virtualBankAccountNumber = default(string);
		AccountSubtype virtualBankSubtype = default(AccountSubtype);
		bool virtualCardUsed = default(bool);
		string virtualCardNumber = default(string);
		AccountSubtype virtualCardSubtype = default(AccountSubtype);
		BillReceiptAbortedReason abortReason = default(BillReceiptAbortedReason);

		/// <summary>
		/// Stays null until FollowUps is first read. The getter then stores a new empty collection
		/// here, so the property never returns null.
		/// </summary>
		BillReceiptFollowUpCollection followUps = default(BillReceiptFollowUpCollection);

		string virtualBankText = default(string);
		string virtualCardText = default(string);

		string virtualBankHelpTopicId = default(string);
		string virtualCardHelpTopicId = default(string);

		/// <summary>
		/// Once true, Merge never sets it back to false, because Merge ORs the incoming flag into
		/// the current one.
		/// </summary>
		bool detailed = default(bool);
		/// <summary>
		/// Merge overwrites this only when the incoming receipt is Detailed, so a summary update
		/// keeps text that came from an earlier detailed one.
		/// </summary>
		string text = default(string);
		string subServiceId = default(string);

		public BillReceipt()
		{
		}

		/// <summary>
		/// Every setter in this class compares the old and new values, stores the new one, and then
		/// calls OnPropertyChanged with the property's name. Assigning an equal value is therefore
		/// silent, which matters because Merge reassigns every property on every call.
		/// </summary>
		public string AccountId {
			get { return accountId; }
			set {
				if (accountId != value) {
					accountId = value;
					OnPropertyChanged(nameof(AccountId));
				}
			}
		}

		public DateTime? AbortedDate {
			get { return abortedDate; }
			set {
				if (abortedDate != value) {
					abortedDate = value;
					OnPropertyChanged(nameof(AbortedDate));
				}
			}
		}

		public decimal? AmountDue {
			get { return amountDue; }
			set {
				if (amountDue != value) {
					amountDue = value;
					OnPropertyChanged(nameof(AmountDue));
				}
			}
		}

		public decimal? AmountPaid
		{
			get { return amountPaid; }
			set {
				if (amountPaid != value) {
					amountPaid = value;
					OnPropertyChanged(nameof(AmountPaid));
				}
			}
		}

		/// <summary>
		/// Returns null whenever AmountPaid is null, even if fees were paid. Missing fees count as
		/// zero: AmountPaid 100.00 with FeesPaid null gives 100.00, and with FeesPaid 1.50 gives
		/// 101.50. It has no setter, and the AmountPaid and FeesPaid setters raise no notification
		/// under this name.
		/// </summary>
		public decimal? AmountPaidIncludingFees
		{
			get
			{
				if (amountPaid.HasValue)
					return amountPaid.Value + (feesPaid ?? 0m);
				return null;
			}
		}

		public string BillDisplayName {
			get { return billDisplayName; }
			set {
				if (billDisplayName != value) {
					billDisplayName = value;
					OnPropertyChanged(nameof(BillDisplayName));
				}
			}
		}

		public string BillId {
			get { return billId; }
			set {
				if (billId != value) {
					billId = value;
					OnPropertyChanged(nameof(BillId));
				}
			}
		}

		public string BillName {
			get { return billName; }
			set {
				if (billName != value) {
					billName = value;
					OnPropertyChanged(nameof(BillName));
				}
			}
		}

		public string BillerDisplayName {
			get { return billerDisplayName; }
			set {
				if (billerDisplayName != value) {
					billerDisplayName = value;
					OnPropertyChanged(nameof(BillerDisplayName));
				}
			}
		}

		public DateTime? CanceledDate {
			get { return canceledDate; }
			set {
				if (canceledDate != value) {
					canceledDate = value;
					OnPropertyChanged(nameof(CanceledDate));
				}
			}
		}

		public bool CancelDisabled {
			get { return cancelDisabled; }
			set {
				if (cancelDisabled != value) {
					cancelDisabled = value;
					OnPropertyChanged(nameof(CancelDisabled));
				}
			}
		}

		public string ConfirmationNumber {
			get { return confirmationNumber; }
			set {
				if (confirmationNumber != value) {
					confirmationNumber = value;
					OnPropertyChanged(nameof(ConfirmationNumber));
				}
			}
		}

		public bool Deleted {
			get { return deleted; }
			set {
				if (deleted != value) {
					deleted = value;
					OnPropertyChanged(nameof(Deleted));
				}
			}
		}

		/// <summary>
		/// Picks the date that belongs to the current Status; for example, Completed reads PaidDate
		/// and Scheduled reads ScheduledDate. The chosen nullable date must be set, or .Value
		/// throws InvalidOperationException. A status outside these five throws
		/// ArgumentOutOfRangeException. CompareTo calls this on both receipts, so sorting needs
		/// these dates to be filled in.
		/// </summary>
		public DateTime DisplayDate  => Status switch
		{
			BillReceiptStatus.Aborted => AbortedDate.Value,
			BillReceiptStatus.Canceled => CanceledDate.Value,
			BillReceiptStatus.Completed => PaidDate.Value,
			BillReceiptStatus.Processing => ProcessingDate.Value,
			BillReceiptStatus.Scheduled => ScheduledDate.Value,
			_ => throw new ArgumentOutOfRangeException(nameof(status)),
		};

		public DateTime? DueDate {
			get { return dueDate; }
			set {
				if (dueDate != value) {
					dueDate = value;
					OnPropertyChanged(nameof(DueDate));
				}
			}
		}

		public decimal? FeesPaid {
			get { return feesPaid; }
			set {
				if (feesPaid != value) {
					feesPaid = value;
					OnPropertyChanged(nameof(FeesPaid));
				}
			}
		}

		public bool Hold {
			get { return hold; }
			set {
				if (hold != value) {
					hold = value;
					OnPropertyChanged(nameof(Hold));
				}
			}
		}

		public string Id {
			get { return id; }
			set {
				if (id != value) {
					id = value;
					OnPropertyChanged(nameof(Id));
				}
			}
		}

		public string LogoId {
			get { return logoId; }
			set {
				if (logoId != value) {
					logoId = value;
					OnPropertyChanged(nameof(LogoId));
				}
			}
		}

		public decimal? MinimumDue {
			get { return minimumDue; }
			set {
				if (minimumDue != value) {
					minimumDue = value;
					OnPropertyChanged(nameof(MinimumDue));
				}
			}
		}

		public string Notice {
			get { return notice; }
			set {
				if (notice != value) {
					notice = value;
					OnPropertyChanged(nameof(Notice));
				}
			}
		}

		public DateTime? PaidDate {
			get { return paidDate; }
			set {
				if (paidDate != value) {
					paidDate = value;
					OnPropertyChanged(nameof(PaidDate));
				}
			}
		}

		public DateTime? ProcessingDate {
			get { return processingDate; }
			set {
				if (processingDate != value) {
					processingDate = value;
					OnPropertyChanged(nameof(ProcessingDate));
				}
			}
		}

		public decimal? RemainingAmountDue {
			get { return remainingAmountDue; }
			set {
				if (remainingAmountDue != value) {
					remainingAmountDue = value;
					OnPropertyChanged(nameof(RemainingAmountDue));
				}
			}
		}

		public decimal? RemainingMinimumDue {
			get { return remainingMinimumDue; }
			set {
				if (remainingMinimumDue != value) {
					remainingMinimumDue = value;
					OnPropertyChanged(nameof(RemainingMinimumDue));
				}
			}
		}

		public DateTime? ScheduledDate {
			get { return scheduledDate; }
			set {
				if (scheduledDate != value) {
					scheduledDate = value;
					OnPropertyChanged(nameof(ScheduledDate));
				}
			}
		}

		public string ServiceId {
			get { return serviceId; }
			set {
				if (serviceId != value) {
					serviceId = value;
					OnPropertyChanged(nameof(ServiceId));
				}
			}
		}

		public BillReceiptStatus Status {
			get { return status; }
			set {
				if (status != value) {
					status = value;
					OnPropertyChanged(nameof(Status));
				}
			}
		}

		public DateTime Updated {
			get { return updated; }
			set {
				if (updated != value) {
					updated = value;
					OnPropertyChanged(nameof(Updated));
				}
			}
		}

		public bool VirtualBankUsed {
			get { return virtualBankUsed; }
			set {
				if (virtualBankUsed != value) {
					virtualBankUsed = value;
					OnPropertyChanged(nameof(VirtualBankUsed));
				}
			}
		}

		public string VirtualBankRoutingNumber {
			get { return virtualBankRoutingNumber; }
			set {
				if (virtualBankRoutingNumber != value) {
					virtualBankRoutingNumber = value;
					OnPropertyChanged(nameof(VirtualBankRoutingNumber));
				}
			}
		}

		public string VirtualBankAccountNumber {
			get { return virtualBankAccountNumber; }
			set {
				if (virtualBankAccountNumber != value) {
					virtualBankAccountNumber = value;
					OnPropertyChanged(nameof(VirtualBankAccountNumber));
				}
			}
		}

		public AccountSubtype VirtualBankSubtype {
			get { return virtualBankSubtype; }
			set {
				if (virtualBankSubtype != value) {
					virtualBankSubtype = value;
					OnPropertyChanged(nameof(VirtualBankSubtype));
				}
			}
		}

		public bool VirtualCardUsed {
			get { return virtualCardUsed; }
			set {
				if (virtualCardUsed != value) {
					virtualCardUsed = value;
					OnPropertyChanged(nameof(VirtualCardUsed));
				}
			}
		}

		public string VirtualCardNumber {
			get { return virtualCardNumber; }
			set {
				if (virtualCardNumber != value) {
					virtualCardNumber = value;
					OnPropertyChanged(nameof(VirtualCardNumber));
				}
			}
		}

		public AccountSubtype VirtualCardSubtype {
			get { return virtualCardSubtype; }
			set {
				if (virtualCardSubtype != value) {
					virtualCardSubtype = value;
					OnPropertyChanged(nameof(VirtualCardSubtype));
				}
			}
		}

		public BillReceiptAbortedReason AbortedReason {
			get { return abortReason; }
			set {
				if (abortReason != value) {
					abortReason = value;
					OnPropertyChanged(nameof(AbortedReason));
				}
			}
		}

		/// <summary>
		/// The getter replaces a null with a new empty collection and keeps it. The setter compares
		/// references rather than contents, so a different instance with the same items still
		/// notifies. Assigning null stores null, but the next read silently swaps in a new empty
		/// collection.
		/// </summary>
		public BillReceiptFollowUpCollection FollowUps {
			get { return followUps = followUps ?? new BillReceiptFollowUpCollection(); }
			set {
				if (!ReferenceEquals(followUps, value)) {
					followUps = value;
					OnPropertyChanged(nameof(FollowUps));
				}
			}
		}

		public string VirtualBankText {
			get {
				return virtualBankText;
			}
			set {
				if (virtualBankText != value) {
					virtualBankText = value;
					OnPropertyChanged(nameof(VirtualBankText));
				}
			}
		}

		public string VirtualCardText {
			get { return virtualCardText; }
			set {
				if (virtualCardText != value) {
					virtualCardText = value;
					OnPropertyChanged(nameof(VirtualCardText));
				}
			}
		}

		public string VirtualBankHelpTopicId {
			get { return virtualBankHelpTopicId; }
			set {
				if (virtualBankHelpTopicId != value) {
					virtualBankHelpTopicId = value;
					OnPropertyChanged(nameof(VirtualBankHelpTopicId));
				}
			}
		}

		public string VirtualCardHelpTopicId {
			get { return virtualCardHelpTopicId; }
			set {
				if (virtualCardHelpTopicId != value) {
					virtualCardHelpTopicId = value;
					OnPropertyChanged(nameof(VirtualCardHelpTopicId));
				}
			}
		}

		public bool Detailed {
			get { return detailed; }
			set {
				if (detailed != value) {
					detailed = value;
					OnPropertyChanged(nameof(Detailed));
				}
			}
		}

		public string Text {
			get { return text; }
			set {
				if (text != value) {
					text = value;
					OnPropertyChanged(nameof(Text));
				}
			}
		}

		public string SubServiceId {
			get { return subServiceId; }
			set {
				if (subServiceId != value) {
					subServiceId = value;
					OnPropertyChanged(nameof(SubServiceId));
				}
			}
		}

		/// <summary>
		/// Identity is Id alone; the other fields play no part. A null Id equals only
		/// another null Id.
		/// </summary>
		public bool Equals(BillReceipt other)
		{
			if (other is null)
				return false;

			return string.Equals(Id, other.Id);
		}

		/// <summary>
		/// Each comparison is negated, so an ascending sort puts later DisplayDate values first. A
		/// receipt for day 5 returns -1 against one for day 3. Ties go to the higher Status enum
		/// value, then to the BillerDisplayName that sorts later. The last step calls CompareTo on
		/// this receipt's own name, so that name must be non-null. A null other returns 1, which
		/// puts nulls before all receipts.
		/// </summary>
		public int CompareTo(BillReceipt other)
		{
			if (other is null)
				return 1;

			var check = -DisplayDate.CompareTo(other.DisplayDate);
			if (check != 0)
				return check;

			check = -Status.CompareTo(other.Status);
			if (check != 0)
				return check;

			return -BillerDisplayName.CompareTo(other.BillerDisplayName);
		}

		/// <summary>
		/// The new receipt receives every property through its setters. Because Merge assigns
		/// FollowUps by reference, the clone holds the same collection instance as the source. Text
		/// is copied only if the source is Detailed.
		/// </summary>
		public BillReceipt Clone()
		{
			var receipt = new BillReceipt();
			receipt.Merge(this);
			return receipt;
		}

		/// <summary>
		/// other must be non-null, because its FollowUps is read before anything else.
		/// </summary>
		public bool Merge(BillReceipt other)
		{
			var changed = false;

			// Merges the incoming items into the collection this receipt currently holds. This
			// happens before the tracker scope opens, and its result is ORed into changed
			// separately.
			if (FollowUps.Merge(other.FollowUps))
				changed |= true;

			using (var tracker = GetTracker()) {
				AbortedDate = other.AbortedDate;
				AbortedReason = other.AbortedReason;
				AccountId = other.AccountId;
				AmountDue = other.AmountDue;
				AmountPaid = other.AmountPaid;
				BillDisplayName = other.BillDisplayName;
				BillId = other.BillId;
				BillName = other.BillName;
				BillerDisplayName = other.BillerDisplayName;
				CancelDisabled = other.CancelDisabled;
				CanceledDate = other.CanceledDate;
				ConfirmationNumber = other.ConfirmationNumber;
				Deleted = other.Deleted;
				DueDate = other.DueDate;
				FeesPaid = other.FeesPaid;
				// From here on, this receipt and other share one collection object. The setter
				// notifies only when the instance actually differs.
				FollowUps = other.FollowUps;
				Hold = other.Hold;
				Id = other.Id;
				LogoId = other.LogoId;
				MinimumDue = other.MinimumDue;
				Notice = other.Notice;
				PaidDate = other.PaidDate;
				ProcessingDate = other.ProcessingDate;
				RemainingAmountDue = other.RemainingAmountDue;
				RemainingMinimumDue = other.RemainingMinimumDue;
				ScheduledDate = other.ScheduledDate;
				ServiceId = other.ServiceId;
				Status = other.Status;
				Updated = other.Updated;
				VirtualBankRoutingNumber = other.VirtualBankRoutingNumber;
				VirtualBankAccountNumber = other.VirtualBankAccountNumber;
				VirtualBankSubtype = other.VirtualBankSubtype;
				VirtualBankUsed = other.VirtualBankUsed;
				VirtualCardNumber = other.VirtualCardNumber;
				VirtualCardSubtype = other.VirtualCardSubtype;
				VirtualCardUsed = other.VirtualCardUsed;
				VirtualCardText = other.VirtualCardText;
				VirtualBankText = other.VirtualBankText;
				VirtualBankHelpTopicId = other.VirtualBankHelpTopicId;
				VirtualCardHelpTopicId = other.VirtualCardHelpTopicId;
				SubServiceId = other.SubServiceId;

				// Detailed is sticky: a summary update never clears it.
				Detailed = Detailed || other.Detailed;
				// Example: if this receipt is Detailed with Text "A" and the update is not
				// Detailed with Text null, Detailed stays true and Text stays "A".
				if (other.Detailed) {
					Text = other.Text;
				}

				// The result is true if the collection merge reported a change or the tracker
				// counted any property change. It is read inside the using block, before the
				// tracker is disposed.
				changed |= tracker.ChangeCount > 0;
			}

			return changed;
		}
	}
}
