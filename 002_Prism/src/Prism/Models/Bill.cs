/*
 * Holds one bill's state as observable properties; every setter assigns and calls
 * OnPropertyChanged only when the new value differs, and the Name and Nickname setters also notify
 * the derived DisplayName. The static GetApplicableFee overloads turn an account, or a default
 * checking type, into a payment type and search the bill's Fees, first for that exact type and
 * then for its primary type. Merge copies an update property by property inside a tracker from the
 * Model base and reports whether anything changed, and Clone is just a Merge into a new Bill.
 * Bills order by due date, latest first, and are equal by Id alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Models.Core;

namespace Prism.Models
{
	/// <summary>
	/// Clone relies on Merge, so any property added to this class must also be assigned in Merge,
	/// or clones and merged bills will keep its default or old value.
	/// </summary>
	public class Bill : Model, IComparable<Bill>, IEquatable<Bill>, IMergeable<Bill>, ICloneable<Bill>
	{
		private string id;
		/// <summary>
		/// Id is what Equals compares and what BillCollection.GetById searches by, and
		/// BillCollection.Merge orders by it through Id.CompareTo, which needs it to be non-null.
		/// </summary>
		public string Id
		{
			get => id;
			set
			{
				// String != compares by value with ordinal rules, so assigning equal text raises
				// nothing, while a change only in letter case does raise a notification.
				if (id != value)
				{
					id = value;
					OnPropertyChanged();
				}
			}
		}

		private BillStatus status;
		/// <summary>
		/// IsPaid reads only this value, through the status type's IsPaid method.
		/// </summary>
		public BillStatus Status
		{
			get => status;
			set
			{
				if (status != value)
				{
					status = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Derived value: the nickname when it is neither null nor empty, otherwise the name, which
		/// may itself be null. Example: Name "Water" with Nickname "" reads as "Water"; setting
		/// Nickname to "Home water" makes it read "Home water".
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (String.IsNullOrEmpty(nickname))
					return name;

				return nickname;
			}
			// Writing DisplayName stores into the nickname field, so it also changes what Nickname
			// returns; writing null or empty makes the getter fall back to Name.
			set
			{
				if (nickname != value)
				{
					nickname = value;
					OnPropertyChanged();
				}
			}
		}

		private string name;
		public string Name
		{
			get => name;
			set
			{
				if (name != value)
				{
					name = value;
					OnPropertyChanged();
					// DisplayName is computed from name, so its listeners must hear about this
					// change too; without this line a bound display name would go stale when there
					// is no nickname.
					OnPropertyChanged(nameof(DisplayName));
				}
			}
		}

		private string nickname;
		public string Nickname
		{
			get => nickname;
			set
			{
				if (nickname != value)
				{
					nickname = value;
					OnPropertyChanged();
					// Notifies DisplayName for the same reason as Name, since the nickname takes
					// precedence in that getter.
					OnPropertyChanged(nameof(DisplayName));
				}
			}
		}

		private string notice;
		public string Notice
		{
			get => notice;
			set
			{
				if (notice != value)
				{
					notice = value;
					OnPropertyChanged();
				}
			}
		}

		private decimal amountDue;
		/// <summary>
		/// Unlike the other amounts this is a plain decimal, so an unset value reads as 0 rather
		/// than null.
		/// </summary>
		public decimal AmountDue
		{
			get => amountDue;
			set
			{
				if (amountDue != value)
				{
					amountDue = value;
					OnPropertyChanged();
				}
			}
		}

		private decimal? minimumDue;
		/// <summary>
		/// Nullable amounts compare with lifted !=, so going from null to 0 counts as a change and
		/// raises a notification, while null to null does not.
		/// </summary>
		public decimal? MinimumDue
		{
			get => minimumDue;
			set
			{
				if (minimumDue != value)
				{
					minimumDue = value;
					OnPropertyChanged();
				}
			}
		}

		private decimal? pastDue;
		public decimal? PastDue
		{
			get => pastDue;
			set
			{
				if (pastDue != value)
				{
					pastDue = value;
					OnPropertyChanged();
				}
			}
		}

		private decimal? amountPaid;
		public decimal? AmountPaid
		{
			get => amountPaid;
			set
			{
				if (amountPaid != value)
				{
					amountPaid = value;
					OnPropertyChanged();
				}
			}
		}

        private decimal? feesPaid;
        /// <summary>
        /// Added to AmountPaid by GetAmountPaidIncludingFees, but it never makes that total
        /// non-null on its own.
        /// </summary>
        public decimal? FeesPaid
        {
            get => feesPaid;
            set
            {
                if (feesPaid != value)
                {
                    feesPaid = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Builds the payment type from the account's Subtype and FundingType, so account must not
        /// be null.
        /// </summary>
        public static Fee GetApplicableFee(Bill bill, Account account, decimal? amount)
		{
			return GetApplicableFee(bill, account.Subtype, account.FundingType, amount);
		}
		/// <summary>
		/// Looks up the fee as if paying from a checking account whose funding type is unknown.
		/// </summary>
		public static Fee GetApplicableFee(Bill bill, Biller biller, decimal? amount)
		{
			return GetApplicableFee(bill, AccountSubtype.Checking, AccountFundingType.Unknown, amount);
		}

		/// <summary>
		/// Returns the first applicable fee in list order, so the order of Fees decides between
		/// several matches, or null when neither pass finds one; bill must not be null. A null
		/// amount is passed to IsApplicable as 0.
		/// </summary>
		public static Fee GetApplicableFee(Bill bill, AccountSubtype subtype, AccountFundingType fundingType, decimal? amount)
		{
			// Fees never returns null, so a bill without fees simply yields no match in either
			// pass.
			var fees = bill.Fees;
			var paymentType = subtype.ToPaymentType(fundingType);

			// First, try exact match of type
			var fee = fees.FirstOrDefault((f) => { return f.IsApplicable(amount ?? 0, paymentType); });

			// If there is no fee yet, look for a fee matching a general type
			if (fee == null)
			{
				var primaryType = paymentType.GetPrimaryType();
				// The fallback uses the same amount as the first pass, so only the payment type
				// used for matching differs between them.
				fee = fees.FirstOrDefault((f) => { return f.IsApplicable(amount ?? 0, primaryType); });
			}

			return fee;
		}

		/// <summary>
		/// Depends on Status alone; PaidDate, AmountPaid and Payments are not consulted.
		/// </summary>
		public bool IsPaid()
		{
			return status.IsPaid();
		}

		/// <summary>
		/// Returns null whenever AmountPaid is null, even if FeesPaid has a value; otherwise a
		/// missing FeesPaid counts as 0. Example: AmountPaid 100 and FeesPaid 2.50 give 102.50,
		/// AmountPaid 100 and FeesPaid null give 100, AmountPaid null and FeesPaid 3 give null.
		/// </summary>
		public decimal? GetAmountPaidIncludingFees()
		{
			var totalAmountPaid = amountPaid;
			if (totalAmountPaid != null)
			{
				totalAmountPaid += feesPaid ?? 0;
			}
			return totalAmountPaid;
		}

		private DateTime invoiceDate;
		/// <summary>
		/// This and the other DateTime properties down to Updated are non-nullable, so a date never
		/// assigned reads as default(DateTime), not null; the planned and maximum-payment dates
		/// further down are nullable instead.
		/// </summary>
		public DateTime InvoiceDate
		{
			get => invoiceDate;
			set
			{
				if (invoiceDate != value)
				{
					invoiceDate = value;
					OnPropertyChanged();
				}
			}
		}

		private DateTime dueDate;
		public DateTime DueDate
		{
			get => dueDate;
			set
			{
				if (dueDate != value)
				{
					dueDate = value;
					OnPropertyChanged();
				}
			}
		}

		private DateTime initialDueDate;
		public DateTime InitialDueDate
		{
			get => initialDueDate;
			set
			{
				if (initialDueDate != value)
				{
					initialDueDate = value;
					OnPropertyChanged();
				}
			}
		}

		private DateTime scheduledDate;
		public DateTime ScheduledDate
		{
			get => scheduledDate;
			set
			{
				if (scheduledDate != value)
				{
					scheduledDate = value;
					OnPropertyChanged();
				}
			}
		}

		private DateTime paidDate;
		public DateTime PaidDate
		{
			get => paidDate;
			set
			{
				if (paidDate != value)
				{
					paidDate = value;
					OnPropertyChanged();
				}
			}
		}

		private DateTime dismissedDate;
		public DateTime DismissedDate
		{
			get => dismissedDate;
			set
			{
				if (dismissedDate != value)
				{
					dismissedDate = value;
					OnPropertyChanged();
				}
			}
		}

		private DateTime created;
		/// <summary>
		/// Merge never copies Created, so a clone keeps default(DateTime) here and a merged bill
		/// keeps its own value.
		/// </summary>
		public DateTime Created
		{
			get => created;
			set
			{
				if (created != value)
				{
					created = value;
					OnPropertyChanged();
				}
			}
		}

		private DateTime updated;
		/// <summary>
		/// BillCollection.Merge passes a comparer on this value alongside its Id comparer.
		/// </summary>
		public DateTime Updated
		{
			get => updated;
			set
			{
				if (updated != value)
				{
					updated = value;
					OnPropertyChanged();
				}
			}
		}

		private bool paymentDisabled;
		public bool PaymentDisabled
		{
			get => paymentDisabled;
			set
			{
				if (paymentDisabled != value)
				{
					paymentDisabled = value;
					OnPropertyChanged();
				}
			}
		}

		private bool cardPaymentDisabled;
		public bool CardPaymentDisabled
		{
			get => cardPaymentDisabled;
			set
			{
				if (cardPaymentDisabled != value)
				{
					cardPaymentDisabled = value;
					OnPropertyChanged();
				}
			}
		}

		private bool primePaymentDisabled;
		public bool PrimePaymentDisabled
		{
			get => primePaymentDisabled;
			set
			{
				if (primePaymentDisabled != value)
				{
					primePaymentDisabled = value;
					OnPropertyChanged();
				}
			}
		}

		private bool inFlux;
		/// <summary>
		/// InFlux, HasNoPaymentHistory and HasStatementAmountOnly are left out of Merge, so they
		/// start false in a clone and keep their values when a bill is merged.
		/// </summary>
		public bool InFlux
		{
			get => inFlux;
			set
			{
				if (inFlux != value)
				{
					inFlux = value;
					OnPropertyChanged();
				}
			}
		}


		private bool hasNoPaymentHistory;
		public bool HasNoPaymentHistory
		{
			get => hasNoPaymentHistory;
			set
			{
				if (hasNoPaymentHistory != value)
				{
					hasNoPaymentHistory = value;
					OnPropertyChanged();
				}
			}
		}

		private bool hasStatementAmountOnly;
		public bool HasStatementAmountOnly
		{
			get => hasStatementAmountOnly;
			set
			{
				if (hasStatementAmountOnly != value)
				{
					hasStatementAmountOnly = value;
					OnPropertyChanged();
				}
			}
		}

		private string accountId;
		public string AccountId
		{
			get => accountId;
			set
			{
				if (accountId != value)
				{
					accountId = value;
					OnPropertyChanged();
				}
			}
		}

		private string confirmationNumber;
		public string ConfirmationNumber
		{
			get => confirmationNumber;
			set
			{
				if (confirmationNumber != value)
				{
					confirmationNumber = value;
					OnPropertyChanged();
				}
			}
		}

		private List<Fee> fees;
        /// <summary>
        /// Lazily created: the getter swaps a null field for an empty list without raising a
        /// notification, so callers can add to Fees directly and never see null.
        /// </summary>
        public List<Fee> Fees
        {
            get
            {
				if (fees == null)
                    fees = new List<Fee>();

                return fees;
            }
			set
			{
				// Comparison is by reference: assigning another list with the same fees counts as
				// a change, while editing the current list in place raises nothing.
				if (fees != value)
				{
					fees = value;
					OnPropertyChanged();
				}
			}
        }


		private string plannedAccountId;
		public string PlannedAccountId
		{
			get => plannedAccountId;
			set
			{
				if (plannedAccountId != value)
				{
					plannedAccountId = value;
					OnPropertyChanged();
				}
			}
		}


		private DateTime? plannedDate;
		public DateTime? PlannedDate
		{
			get => plannedDate;
			set
			{
				if (plannedDate != value)
				{
					plannedDate = value;
					OnPropertyChanged();
				}
			}
		}

		private decimal? plannedAmount;
		public decimal? PlannedAmount
		{
			get => plannedAmount;
			set
			{
				if (plannedAmount != value)
				{
					plannedAmount = value;
					OnPropertyChanged();
				}
			}
		}

		private decimal? hardMaximumPaymentAmount;
		public decimal? HardMaximumPaymentAmount
		{
			get => hardMaximumPaymentAmount;
			set
			{
				if (hardMaximumPaymentAmount != value)
				{
					hardMaximumPaymentAmount = value;
					OnPropertyChanged();
				}
			}
		}
		private DateTime? hardMaximumPaymentDate;
		public DateTime? HardMaximumPaymentDate
		{
			get => hardMaximumPaymentDate;
			set
			{
				if (hardMaximumPaymentDate != value)
				{
					hardMaximumPaymentDate = value;
					OnPropertyChanged();
				}
			}
		}

		private DateTime? softMaximumPaymentDate;
		public DateTime? SoftMaximumPaymentDate
		{
			get => softMaximumPaymentDate;
			set
			{
				if (softMaximumPaymentDate != value)
				{
					softMaximumPaymentDate = value;
					OnPropertyChanged();
				}
			}
		}

		private DateTime? paymentDeadlineTime;
		public DateTime? PaymentDeadlineTime
		{
			get => paymentDeadlineTime;
			set
			{
				if (paymentDeadlineTime != value)
				{
					paymentDeadlineTime = value;
					OnPropertyChanged();
				}
			}
		}

		private bool dismissed;
		public bool Dismissed
		{
			get => dismissed;
			set
			{
				if (dismissed != value)
				{
					dismissed = value;
					OnPropertyChanged();
				}
			}
		}

		private bool skipped;
		public bool Skipped
		{
			get => skipped;
			set
			{
				if (skipped != value)
				{
					skipped = value;
					OnPropertyChanged();
				}
			}
		}

		private bool deleted;
		public bool Deleted
		{
			get => deleted;
			set
			{
				if (deleted != value)
				{
					deleted = value;
					OnPropertyChanged();
				}
			}
		}

		private bool paidPaymentPendingConfirmed;
		public bool PaidPaymentPendingConfirmed
		{
			get => paidPaymentPendingConfirmed;
			set
			{
				if (paidPaymentPendingConfirmed != value)
				{
					paidPaymentPendingConfirmed = value;
					OnPropertyChanged();
				}
			}
		}

		private bool virtualBankUsed;
		public bool VirtualBankUsed
		{
			get => virtualBankUsed;
			set
			{
				if (virtualBankUsed != value)
				{
					virtualBankUsed = value;
					OnPropertyChanged();
				}
			}
		}

		private AccountSubtype virtualBankSubtype;
		public AccountSubtype VirtualBankSubtype
		{
			get => virtualBankSubtype;
			set
			{
				if (virtualBankSubtype != value)
				{
					virtualBankSubtype = value;
					OnPropertyChanged();
				}
			}
		}

		private string virtualBankRoutingNumber;
		public string VirtualBankRoutingNumber
		{
			get => virtualBankRoutingNumber;
			set
			{
				if (virtualBankRoutingNumber != value)
				{
					virtualBankRoutingNumber = value;
					OnPropertyChanged();
				}
			}
		}

		private string virtualBankAccountNumber;
		public string VirtualBankAccountNumber
		{
			get => virtualBankAccountNumber;
			set
			{
				if (virtualBankAccountNumber != value)
				{
					virtualBankAccountNumber = value;
					OnPropertyChanged();
				}
			}
		}

		private bool virtualCardUsed;
		public bool VirtualCardUsed
		{
			get => virtualCardUsed;
			set
			{
				if (virtualCardUsed != value)
				{
					virtualCardUsed = value;
					OnPropertyChanged();
				}
			}
		}

		private AccountSubtype virtualCardSubtype;
		public AccountSubtype VirtualCardSubtype
		{
			get => virtualCardSubtype;
			set
			{
				if (virtualCardSubtype != value)
				{
					virtualCardSubtype = value;
					OnPropertyChanged();
				}
			}
		}

		private string virtualCardNumber;
		public string VirtualCardNumber
		{
			get => virtualCardNumber;
			set
			{
				if (virtualCardNumber != value)
				{
					virtualCardNumber = value;
					OnPropertyChanged();
				}
			}
		}

		private BillPaidVia paidVia;
		public BillPaidVia PaidVia
		{
			get => paidVia;
			set
			{
				if (paidVia != value)
				{
					paidVia = value;
					OnPropertyChanged();
				}
			}
		}

		private bool paymentConfirmationRequested;
		public bool PaymentConfirmationRequested
		{
			get => paymentConfirmationRequested;
			set
			{
				if (paymentConfirmationRequested != value)
				{
					paymentConfirmationRequested = value;
					OnPropertyChanged();
				}
			}
		}

		private List<BillPayment> payments;
		/// <summary>
		/// Same lazy creation and reference comparison as Fees.
		/// </summary>
		public List<BillPayment> Payments
		{
			get
			{
				if (payments == null)
					payments = new List<BillPayment>();

				return payments;
			}
			set
			{
				if (payments != value)
				{
					payments = value;
					OnPropertyChanged();
				}
			}
		}

		private bool payable;
		public bool Payable
		{
			get => payable;
			set
			{
				if (payable != value)
				{
					payable = value;
					OnPropertyChanged();
				}
			}
		}

		private decimal? remainingAmountDue;
		public decimal? RemainingAmountDue
		{
			get => remainingAmountDue;
			set
			{
				if (remainingAmountDue != value)
				{
					remainingAmountDue = value;
					OnPropertyChanged();
				}
			}
		}

		private decimal? remainingMinimumDue;
		public decimal? RemainingMinimumDue
		{
			get => remainingMinimumDue;
			set
			{
				if (remainingMinimumDue != value)
				{
					remainingMinimumDue = value;
					OnPropertyChanged();
				}
			}
		}

		private BillCategory category;
		public BillCategory Category
		{
			get => category;
			set
			{
				if (category != value)
				{
					category = value;
					OnPropertyChanged();
				}
			}
		}

		private bool additionalPaymentsExpected;
		public bool AdditionalPaymentsExpected
		{
			get => additionalPaymentsExpected;
			set
			{
				if (additionalPaymentsExpected != value)
				{
					additionalPaymentsExpected = value;
					OnPropertyChanged();
				}
			}
		}

		private bool bankAutomaticPaymentEnabled;
		public bool BankAutomaticPaymentEnabled
		{
			get => bankAutomaticPaymentEnabled;
			set
			{
				if (bankAutomaticPaymentEnabled != value)
				{
					bankAutomaticPaymentEnabled = value;
					OnPropertyChanged();
				}
			}
		}

		private string virtualBankText;
		public string VirtualBankText
		{
			get => virtualBankText;
			set
			{
				if(virtualBankText != value)
				{
					virtualBankText = value;
					OnPropertyChanged();
				}
			}
		}

		private string virtualCardText;
		public string VirtualCardText
		{
			get => virtualCardText;
			set
			{
				if(virtualCardText != value)
				{
					virtualCardText = value;
					OnPropertyChanged();
				}
			}
		}
		private string virtualBankHelpTopicId;
		public string VirtualBankHelpTopicId
		{
			get => virtualBankHelpTopicId;
			set
			{
				if (virtualBankHelpTopicId != value)
				{
					virtualBankHelpTopicId = value;
					OnPropertyChanged();
				}
			}
		}

		private string virtualCardHelpTopicId;
		public string VirtualCardHelpTopicId
		{
			get => virtualCardHelpTopicId;
			set
			{
				if (virtualCardHelpTopicId != value)
				{
					virtualCardHelpTopicId = value;
					OnPropertyChanged();
				}
			}
		}

		private string subServiceId;
		public string SubServiceId
		{
			get => subServiceId;
			set
			{
				if (subServiceId != value)
				{
					subServiceId = value;
					OnPropertyChanged();
				}
			}
		}
		public bool LessThanOwedDisallowed
		{
			get => lessThanOwedDisallowed;
			set
			{
				if (lessThanOwedDisallowed != value)
				{
					lessThanOwedDisallowed = value;
					OnPropertyChanged();
				}
			}
		}

		private bool lessThanOwedDisallowed;

		private string[] relatedDocumentIds;
		/// <summary>
		/// Compared by reference like Fees, but with no lazy creation, so this can return null.
		/// </summary>
		public string[] RelatedDocumentIds
		{
			get => relatedDocumentIds;
			set
			{
				if(relatedDocumentIds != value)
				{
					relatedDocumentIds = value;
					OnPropertyChanged();
				}
			}
		}

		private string recordId;
		public string RecordId
		{
			get => recordId;
			set
			{
				if (recordId != value)
				{
					recordId = value;
					OnPropertyChanged();
				}
			}
		}

		private SyncStatus syncStatus;
		public SyncStatus SyncStatus
		{
			get => syncStatus;
			set
			{
				if (syncStatus != value)
				{
					syncStatus = value;
					OnPropertyChanged();
				}
			}
		}

		private PaymentDeadline paymentDeadline;
		public PaymentDeadline PaymentDeadline
		{
			get => paymentDeadline;
			set
			{
				if (paymentDeadline != value)
				{
					paymentDeadline = value;
					OnPropertyChanged();
				}
			}
		}

		private string paidWith;
		/// <summary>
		/// The account the bill was paid from, as the service reports it.
		/// </summary>
		public string PaidWith
		{
			get => paidWith;
			set
			{
				if (paidWith != value)
				{
					paidWith = value;
					OnPropertyChanged();
				}
			}
		}

		private Bill[] paidBills;
		/// <summary>
		/// Earlier statements of this account that are paid; compared by reference like
		/// RelatedDocumentIds.
		/// </summary>
		public Bill[] PaidBills
		{
			get => paidBills;
			set
			{
				if (paidBills != value)
				{
					paidBills = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Orders by due date with the latest first: a bill due later compares as less and so sorts
		/// ahead. Equal due dates give 0 whatever the Ids, so this ordering and Equals need not
		/// agree.
		/// </summary>
		public int CompareTo(Bill other)
		{
			// A null other makes this bill greater, placing null ahead of every bill in an
			// ascending sort.
			if (other == null)
				return 1;

			// Sort in reverse order based on due date
			return -DueDate.CompareTo(other.DueDate);
		}

		/// <summary>
		/// Identity is the Id alone. A null Id equals only another null Id. GetHashCode is not
		/// overridden here, so hash-based sets do not follow this equality.
		/// </summary>
		public bool Equals(Bill other)
		{
			if (other == null)
				return false;

			return String.Equals(Id, other.Id);
		}

		/// <summary>
		/// The clone therefore shares the Fees and Payments lists and the RelatedDocumentIds and
		/// PaidBills arrays with this bill, so editing them in one is seen in the other; Created
		/// and the flags Merge skips stay at their defaults.
		/// </summary>
		public Bill Clone()
		{
			var clone = new Bill();
			clone.Merge(this);
			return clone;
		}

		/// <summary>
		/// Overwrites every listed property from update and returns true when at least one value
		/// changed. Created and InFlux, HasNoPaymentHistory and HasStatementAmountOnly
		/// are not copied. Fees, Payments and RelatedDocumentIds are
		/// assigned by reference. update must not be null.
		/// </summary>
		public bool Merge(Bill update)
		{
			// The tracker is created before the first assignment and disposed only after the
			// return value is read, so every assignment below falls inside its scope.
			using (var tracker = GetTracker())
			{
				Id = update.Id;
				Status = update.Status;
				// Runs before Name and Nickname, only when the update has a nickname, so it assigns
				// that nickname into the nickname field. The Nickname assignment below then
				// sets the update's real value.
				if (!String.IsNullOrEmpty(update.Nickname))
					DisplayName = update.DisplayName;
				// When the update has a nickname, the DisplayName step above has already written
				// it, so the Nickname assignment next raises nothing, while Name still notifies
				// DisplayName if it changed.
				Name = update.Name;
				Nickname = update.Nickname;
				Notice = update.Notice;
				AmountDue = update.AmountDue;
				MinimumDue = update.MinimumDue;
				PastDue = update.PastDue;
				AmountPaid = update.AmountPaid;
                FeesPaid = update.FeesPaid;
				InvoiceDate = update.InvoiceDate;
				DueDate = update.DueDate;
				InitialDueDate = update.InitialDueDate;
				ScheduledDate = update.ScheduledDate;
				PaidDate = update.PaidDate;
				DismissedDate = update.DismissedDate;
				Updated = update.Updated;
				PaymentDisabled = update.PaymentDisabled;
				CardPaymentDisabled = update.CardPaymentDisabled;
				PrimePaymentDisabled = update.PrimePaymentDisabled;
				AccountId = update.AccountId;
				ConfirmationNumber = update.ConfirmationNumber;
				// Reading update.Fees makes the update create an empty list if its field is null,
				// so this bill's Fees never comes out null from a merge and both bills hold the
				// same list object.
				Fees = update.Fees;
				PlannedAccountId = update.PlannedAccountId;
				PlannedAmount = update.PlannedAmount;
				PlannedDate = update.PlannedDate;
				HardMaximumPaymentDate = update.HardMaximumPaymentDate;
				SoftMaximumPaymentDate = update.SoftMaximumPaymentDate;
				PaymentDeadlineTime = update.PaymentDeadlineTime;
				Dismissed = update.Dismissed;
				Skipped = update.Skipped;
				Deleted = update.Deleted;
				VirtualBankUsed = update.VirtualBankUsed;
				VirtualBankSubtype = update.VirtualBankSubtype;
				VirtualBankRoutingNumber = update.VirtualBankRoutingNumber;
				VirtualBankAccountNumber = update.VirtualBankAccountNumber;
				VirtualCardUsed = update.VirtualCardUsed;
				VirtualCardSubtype = update.VirtualCardSubtype;
				VirtualCardNumber = update.VirtualCardNumber;
				PaidPaymentPendingConfirmed = update.PaidPaymentPendingConfirmed;
				PaidVia = update.PaidVia;
				PaymentConfirmationRequested = update.PaymentConfirmationRequested;
				// As with Fees, the update's getter guarantees a list, and both bills end up
				// holding the same Payments object.
				Payments = update.Payments;
				Payable = update.Payable;
				RemainingAmountDue = update.RemainingAmountDue;
				RemainingMinimumDue = update.RemainingMinimumDue;
				HardMaximumPaymentAmount = update.HardMaximumPaymentAmount;
				// Reads the update's private field directly; the Category getter returns that same
				// field, so the result matches update.Category.
				Category = update.category;
				AdditionalPaymentsExpected = update.AdditionalPaymentsExpected;
				BankAutomaticPaymentEnabled = update.BankAutomaticPaymentEnabled;
				VirtualCardText = update.VirtualCardText;
				VirtualBankText = update.VirtualBankText;
				VirtualBankHelpTopicId = update.VirtualBankHelpTopicId;
				VirtualCardHelpTopicId = update.VirtualCardHelpTopicId;
				SubServiceId = update.SubServiceId;
				LessThanOwedDisallowed = update.LessThanOwedDisallowed;
				RelatedDocumentIds = update.RelatedDocumentIds;
				RecordId = update.RecordId;
				SyncStatus = update.SyncStatus;
				PaymentDeadline = update.PaymentDeadline;
				PaidWith = update.PaidWith;
				// Assigned by reference, so the elements are the same Bill objects, not clones,
				// even when this runs inside Clone.
				PaidBills = update.PaidBills;

				// True when the tracker's ChangeCount is above zero; it is read before the using
				// block disposes the tracker.
				return tracker.ChangeCount > 0;
			}
		}
	}
}
