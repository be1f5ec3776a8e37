/*
 * Presents one bill as a Payable by combining the bill, its biller, the biller account, and
 * optional payment, receipt, payment options, amount/date options and biller issue. Most getters
 * read a source directly; payment details come from the first of several sources that exists: the
 * matching bill payment record, the receipt, the payment, or the bill. The constructor subscribes
 * to each source's change events and then builds account, amount and date choice lists. Handlers
 * map source property names to this object's notifications, and an options change rebuilds the
 * account list. Dispose removes every handler it added.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace Prism.Models
{
	/// <summary>
	/// Wraps a single bill. bill, biller, billers and billerAccount are used without null checks
	/// and must be supplied. payment, receipt, options, fuseOptions and billerIssue may be null,
	/// and each getter handles their absence.
	/// </summary>
	public class BillerPayable : Payable
	{
		/// <summary>
		/// Read by PaymentConfirmationAvailable and passed to every PayableAccount that
		/// PopulateAccounts builds.
		/// </summary>
		private readonly Settings settings;

		/// <summary>
		/// Resolves the account ids in the options' AccountOptions and PrismOptions when the
		/// account list is built.
		/// </summary>
		private readonly AccountCollection accounts;
		/// <summary>
		/// Resolves BillerOptions ids. Its CollectionChanged event rebuilds the account list
		/// through OnOptionsChanged.
		/// </summary>
		private readonly BillerCollection billers;

		private readonly Biller biller;
		private readonly BillerAccount billerAccount;
		private readonly Bill bill;
		/// <summary>
		/// Sibling bills. The default pickers search this collection for an earlier paid bill with
		/// the same SubServiceId.
		/// </summary>
		private readonly BillCollection bills;
		private readonly DocumentCollection documents;
		private readonly Payment payment;
		/// <summary>
		/// The entry in bill.Payments whose Id equals payment.Id. It is looked up once in the
		/// constructor and only when a payment is given. Most payment-detail getters prefer it over
		/// the bill and treat PaymentStatus.Reversed as if no payment had been made.
		/// </summary>
		private readonly BillPayment billPayment;
		private readonly Receipt receipt;
		/// <summary>
		/// May be null. In that case the account list stays empty, which makes PaymentDisabled
		/// true, and the flag getters that read it return false.
		/// </summary>
		private readonly BillPaymentOptions options;
		/// <summary>
		/// May be null. In that case PaymentDisabled is always true, PaymentDeadline is None, and
		/// PopulateAmounts adds no Balance, Maximum or Other entries.
		/// </summary>
		private readonly FusePaymentOptions fuseOptions;
		private readonly BillerIssue billerIssue;

		/// <summary>
		/// Built by PopulateAccounts, replaced whole by OnOptionsChanged, and set to null by
		/// Dispose after its entries are disposed.
		/// </summary>
		private ObservableCollection<PayableAccount> availableAccounts;
		/// <summary>
		/// Built only once, in the constructor. Later bill changes raise notifications for the
		/// amount properties but do not rebuild this list.
		/// </summary>
		private ObservableCollection<PayableAmount> availableAmounts;
		/// <summary>
		/// Built only once, in the constructor, from the date on that day. Entries such as Today
		/// and Tomorrow are not moved forward later.
		/// </summary>
		private ObservableCollection<PayableDate> availableDates;

		/// <summary>
		/// Assigns all fields before the three Populate calls. Those calls read options,
		/// fuseOptions, settings and the bill, and PopulateAmounts also goes through
		/// LessThanDuePaymentAmountDisabled and HardMaximumPaymentAmount. Each subscription made
		/// here has a matching removal in Dispose.
		/// </summary>
		public BillerPayable(AccountCollection accounts, BillerCollection billers, Biller biller, BillerAccount billerAccount, Bill bill, BillCollection bills, Payment payment, Receipt receipt, BillPaymentOptions options, FusePaymentOptions fuseOptions, Settings settings, DocumentCollection documents, BillerIssue billerIssue)
		{
			this.accounts = accounts;
			this.bill = bill;
			bill.PropertyChanged += OnBillPropertyChanged;
			this.bills = bills;
			this.biller = biller;
			biller.PropertyChanged += OnBillerPropertyChanged;
			this.billers = billers;
			billers.CollectionChanged += OnBillersCollectionChanged;
			this.documents = documents;
			this.settings = settings;
			this.options = options;
			this.fuseOptions = fuseOptions;
			if (this.options != null)
			{
				this.options.PropertyChanged += OnOptionsPropertyChanged;
				this.options.OptionsChanged += OnOptionsChanged;
			}
			if (this.fuseOptions != null)
			{
				this.fuseOptions.PropertyChanged += OnFuseOptionsPropertyChanged;
			}
			this.billerAccount = billerAccount;
			billerAccount.PropertyChanged += OnBillerAccountPropertyChanged;
			this.payment = payment;
			if (this.payment != null)
			{
				this.payment.PropertyChanged += OnPaymentPropertyChanged;
				// Requires bill.Payments to be non-null whenever a payment is passed. If no entry
				// matches, billPayment stays null and the getters fall back to the bill.
				billPayment = bill.Payments.FirstOrDefault(bp => bp.Id == payment.Id);
				if (billPayment != null)
				{
					billPayment.PropertyChanged += OnBillPaymentPropertyChanged;
				}
			}
			this.receipt = receipt;
			if (this.receipt != null)
			{
				this.receipt.PropertyChanged += OnBillReceiptPropertyChanged;
			}
			this.billerIssue = billerIssue;
			if (this.billerIssue != null)
			{
				this.billerIssue.PropertyChanged += OnBillerIssuePropertyChanged;
			}
			// Accounts are built first. Amounts and dates do not depend on them, but
			// PaymentDisabled reads the account count.
			PopulateAccounts();
			PopulateAmounts();
			PopulateDates();
		}

		/// <summary>
		/// Creates an empty collection if the field is null, which can happen after Dispose.
		/// Readers therefore never get null.
		/// </summary>
		public override ObservableCollection<PayableAccount> AvailableAccounts
		{
			get
			{
				if (availableAccounts == null)
				{
					availableAccounts = new ObservableCollection<PayableAccount>();
				}
				return availableAccounts;
			}
		}

		public override bool AvailableAccountsFilteredExternal
		{
			// Mirrors an options flag; false when there are no options.
			get { return options != null && options.FilteredExternalAccounts; }
		}

		public override bool AvailableAccountsFilteredUnsupported
		{
			get { return options != null && options.FilteredUnsupportedAccounts; }
		}

		public override ObservableCollection<PayableAmount> AvailableAmounts
		{
			get
			{
				if (availableAmounts == null)
				{
					availableAmounts = new ObservableCollection<PayableAmount>();
				}
				return availableAmounts;
			}
		}

		public override ObservableCollection<PayableDate> AvailableDates
		{
			get
			{
				if (availableDates == null)
				{
					availableDates = new ObservableCollection<PayableDate>();
				}
				return availableDates;
			}
		}

		public override BillerCategory BillerCategory
		{
			// The biller-derived getters below read the live biller. OnBillerPropertyChanged
			// raises their notifications.
			get { return biller.Category; }
		}

		public override string BillerDisplayName
		{
			get { return biller.DisplayName; }
		}

		public override string BillerId
		{
			get { return biller.Id; }
		}

		public override string BillerLogoId
		{
			// Both this and RecordId return the biller's RecordId.
			get { return biller.RecordId; }
		}

		public override string DisplayName
		{
			get { return bill.Name; }
		}

		public override bool HasPayment
		{
			// True when either a payment object or a matching bill payment record exists, whatever
			// the payment's status.
			get { return billPayment != null || payment != null; }
		}

		public override string Id
		{
			get { return bill.Id; }
		}

		public override string Name
		{
			get { return bill.Name; }
		}

		public override string Notice
		{
			get { return bill.Notice; }
		}

		/// <summary>
		/// Checks the receipt first, then the bill payment record, then the payment. Returns null
		/// when none of them is present.
		/// </summary>
		public override string ReceiptId
		{
			get
			{
				if (receipt != null)
				{
					return receipt.Id;
				}
				if (billPayment != null)
				{
					return billPayment.ReceiptId;
				}
				if (payment != null)
				{
					return payment.ReceiptId;
				}
				return null;
			}
		}

		public override string RecordId
		{
			get { return biller.RecordId; }
		}

		public override string BillerAccountDisplayName
		{
			get { return billerAccount.DisplayName; }
		}

		public override string BillerAccountId
		{
			get { return billerAccount.Id; }
		}

		public override string PaymentId
		{
			get
			{
				if (payment != null)
				{
					return payment.Id;
				}
				return null;
			}
		}

		public override bool VirtualCardPaymentAllowed
		{
			get { return options != null && options.VirtualCardPaymentAllowed; }
		}

		public override bool DocumentsSupported
		{
			get { return biller.IsDocumentSyncingEnabled; }
		}

		public override bool BillPaymentDisabled
		{
			get { return bill.PaymentDisabled; }
		}

		public override bool Completed
		{
			// Requires a receipt whose status is Completed. Without a receipt, this is false.
			get { return receipt != null && receipt.Status == ReceiptStatus.Completed; }
		}

		public override bool ConfirmationPending
		{
			get { return bill.Status == BillStatus.ConfirmationPending; }
		}

		public override bool Dismissed
		{
			get { return bill.Dismissed; }
		}

		public override bool Empty
		{
			// A bill-backed payable is never the empty placeholder.
			get { return false; }
		}

		public override bool Locked
		{
			get { return biller.SyncStatus == SyncStatus.Locked; }
		}

		/// <summary>
		/// When a matching bill payment exists, it alone decides: reversed means unpaid even if the
		/// bill reports paid. Otherwise the bill's IsPaid result is used.
		/// </summary>
		public override bool Paid
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return false;
					}
					return true;
				}
				return bill.IsPaid();
			}
		}

		/// <summary>
		/// Checks in order and returns true at the first blocking condition: the bill's own flag,
		/// missing amount/date options, a bill already paid, dismissed or skipped, an existing
		/// payment, a biller enrollment or proofs problem, a blocking bill status, or no payable
		/// accounts. For example, an unpaid bill with options and a healthy biller, but whose
		/// account options all fail to resolve, still returns true because the account count is
		/// zero.
		/// </summary>
		public override bool PaymentDisabled
		{
			get
			{
				if (bill.PaymentDisabled)
				{
					return true;
				}
				if (fuseOptions == null)
				{
					return true;
				}
				if (bill.IsPaid() || bill.Dismissed || bill.Skipped)
				{
					return true;
				}
				if (payment != null )
				{
					return true;
				}
				var syncStatus = biller.SyncStatus;
				// Only these three sync states block payment here. ProofsInvalid and Locked are
				// exposed separately and do not disable payment in this getter.
				if (syncStatus == SyncStatus.EnrollmentInvalid || syncStatus == SyncStatus.EnrollmentMissing || syncStatus == SyncStatus.ProofsMissing)
				{
					return true;
				}
				var status = bill.Status;
				// These statuses mean a payment is already under way or cannot be made. Unpaid,
				// Scheduled and ServiceAutomatic fall through to the account check.
				if (status == BillStatus.ConfirmationPending || status == BillStatus.Dropped || status == BillStatus.Processing || status == BillStatus.ServiceScheduled)
				{
					return true;
				}
				if (AvailableAccounts.Count == 0)
				{
					return true;
				}
				return false;
			}
		}

		public override bool Processing
		{
			get { return bill.Status == BillStatus.Processing; }
		}

		public override bool ProofsInvalid
		{
			get { return biller.SyncStatus == SyncStatus.ProofsInvalid; }
		}

		public override bool ProofsMissing
		{
			get { return biller.SyncStatus == SyncStatus.ProofsMissing; }
		}

		public override bool ProofsValid
		{
			get { return biller.SyncStatus == SyncStatus.ProofsValid; }
		}

		public override bool Scheduled
		{
			get { return bill.Status == BillStatus.Scheduled; }
		}

		public override bool ScheduledAutomatic
		{
			get { return bill.Status == BillStatus.ServiceAutomatic; }
		}

		public override bool ScheduledService
		{
			get { return bill.Status == BillStatus.ServiceScheduled; }
		}

		public override bool Skipped
		{
			get { return bill.Status == BillStatus.Skipped; }
		}

		public override bool Unpaid
		{
			// An existing payment object hides the Unpaid status, even while the bill record still
			// reports Unpaid.
			get { return payment == null && bill.Status == BillStatus.Unpaid; }
		}

		public override bool Undismissable
		{
			get
			{
				// For these three statuses the result follows the bill's Dismissed flag. Every
				// other status reports false.
				switch (bill.Status)
				{
					case BillStatus.Unpaid:
					case BillStatus.ServiceAutomatic:
					case BillStatus.ServiceScheduled:
						return Dismissed;
					default:
						return false;
				}
			}
		}

		public override bool Unskippable
		{
			get
			{
				switch (bill.Status)
				{
					case BillStatus.Unpaid:
					case BillStatus.ServiceAutomatic:
					case BillStatus.ServiceScheduled:
						return Skipped;
					default:
						return false;
				}
			}
		}

		public override bool Charged
		{
			get { return bill.Status == BillStatus.Charged; }
		}

		public override bool Dropped
		{
			get { return bill.Status == BillStatus.Dropped; }
		}

		public override bool PaidPaymentPending
		{
			get { return bill.Status == BillStatus.PaidPaymentPending; }
		}

		public override bool PaidPaymentPendingConfirmed
		{
			get { return bill.PaidPaymentPendingConfirmed; }
		}

		public override bool Unknown
		{
			get { return bill.Status == BillStatus.Unknown; }
		}

		public override bool PaidNotificationsDisabled
		{
			get { return billerAccount.PaidNotificationsDisabled; }
		}

		/// <summary>
		/// The last paid statement is the one with the latest due date.
		/// </summary>
		public override decimal? SuspiciousAmountDuePrevious
		{
			// Null when PaidBills is null or empty. OrderByDescending is a stable sort, so when
			// two statements share a due date the earlier one in the list is kept.
			get { return bill.PaidBills?.OrderByDescending(b => b.DueDate).FirstOrDefault()?.AmountDue; }
		}

		public override bool SuspiciousAmountDue
		{
			// Compares with the AmountDue getter, which is null for zero or negative amounts. For
			// example, a current amount of 120 and a last paid statement of 120 give true, while a
			// current amount of 0 gives false.
			get { return AmountDue.HasValue && AmountDue == SuspiciousAmountDuePrevious; }
		}

		public override decimal? BalanceAvailable
		{
			// The three balance getters return null when GetBalance finds no matching balance.
			get { return GetBalance()?.Available; }
		}

		public override decimal? BalanceOutstanding
		{
			get { return GetBalance()?.Outstanding; }
		}

		public override DateTime? BalanceSynced
		{
			get { return GetBalance()?.Synced; }
		}

		public override CardType VirtualCardType
		{
			get
			{
				// A reversed bill payment, or no bill payment at all, reports CardType.None.
				if (billPayment != null && billPayment.Status != PaymentStatus.Reversed)
				{
					return billPayment.VirtualCardType;
				}
				return CardType.None;
			}
		}

		/// <summary>
		/// The biller's balance for the bill's sub-service, or its first balance when the bill
		/// names none.
		/// </summary>
		Balance GetBalance()
		{
			if (String.IsNullOrEmpty(bill.SubServiceId))
			{
				return biller.Balances.FirstOrDefault();
			}
			// Returns null when no balance carries the bill's sub-service id, even if the biller
			// has other balances.
			return biller.Balances.FirstOrDefault(b => b.SubServiceId == bill.SubServiceId);
		}

		public override decimal? AmountDue
		{
			get
			{
				var result = bill.AmountDue;
				// Zero and negative amounts become null. For example, -5 reports no amount due.
				return result > 0 ? result : (decimal?)null;
			}
		}

		public override decimal? AmountPaid
		{
			get
			{
				// A reversed bill payment yields null instead of falling back to the bill's own
				// AmountPaid.
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return null;
					}
					return (decimal?)billPayment.AmountPaid;
				}
				return bill.AmountPaid;
			}
		}

		public override decimal? AmountPaidIncludingFees
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return null;
					}
					return (decimal?)billPayment.AmountPaidIncludingFees;
				}
				// Without a bill payment record, the bill has no separate fee-inclusive figure, so
				// its AmountPaid is returned.
				return bill.AmountPaid;
			}
		}

		public override decimal? MinimumDue
		{
			get { return bill.MinimumDue; }
		}

		public override decimal? MinimumPaymentAmount
		{
			get
			{
				// When paying less than owed is not allowed, the minimum equals AmountDue, which
				// is null if the amount is zero or below.
				if (bill.LessThanOwedDisallowed)
				{
					return AmountDue;
				}
				decimal amount;
				// MinimumAllowed is a string parsed with Decimal.TryParse using the current
				// culture. An unparsable value leaves no minimum.
				if (fuseOptions != null && Decimal.TryParse(fuseOptions.SupportedAmounts.MinimumAllowed, out amount))
				{
					return amount;
				}
				return null;
			}
		}

		public override decimal? HardMaximumPaymentAmount
		{
			get { return bill.HardMaximumPaymentAmount; }
		}

		public override decimal? PastDueAmount
		{
			get { return bill.PastDue; }
		}

		public override decimal? PlannedAmount
		{
			get { return bill.PlannedAmount; }
		}

		public override decimal? RemainingAmountDue
		{
			get { return bill.RemainingAmountDue; }
		}

		public override decimal? RemainingMinimumDue
		{
			get { return bill.RemainingMinimumDue; }
		}

		public override DocumentCollection Documents
		{
			get { return documents; }
		}

		public override string ConfirmationNumber
		{
			get
			{
				// The bill payment's number is used even when that payment is reversed. The bill's
				// own number is used only while Paid holds.
				if (billPayment != null)
				{
					return billPayment.ConfirmationNumber;
				}
				if (receipt != null)
				{
					return receipt.ConfirmationNumber;
				}
				if (Paid)
				{
					return bill.ConfirmationNumber;
				}
				return null;
			}
		}

		public override DateTime? DismissedDate
		{
			get { return bill.DismissedDate; }
		}

		public override DateTime? DueDate
		{
			get
			{
				var result = bill.DueDate;
				// The IsEmpty extension decides what counts as an unset due date. Such a date is
				// reported as null.
				return result.IsEmpty() ? null : (DateTime?)result;
			}
		}

		public override DateTime? HardMaximumPaymentDate
		{
			get { return bill.HardMaximumPaymentDate; }
		}

		public override DateTime? PaidDate
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return null;
					}
					return billPayment.PaidDate;
				}
				// Without a bill payment, the bill's paid date is shown only for paid or
				// processing bills.
				if (Paid || Processing)
				{
					return bill.PaidDate;
				}
				return null;
			}
		}

		public override bool PastDue
		{
			get
			{
				// Bills that are settled, dismissed or skipped, or that already have a payment,
				// are never past due.
				if (bill.IsPaid() || bill.Dismissed || bill.Skipped)
				{
					return false;
				}
				if (payment != null)
				{
					return false;
				}
				DateTime? date = DueDate;
				if (date.HasValue)
				{
					DateTime dueDate = date.Value;
					// Compares with today's date taken through GetDateOf and excludes dates that
					// IsNowOrSoon accepts. For example, a due date a week ago that IsNowOrSoon
					// rejects gives true.
					return !dueDate.IsNowOrSoon() && dueDate < DateTime.Now.GetDateOf();
				}
				return false;
			}
		}

		public override PaymentDeadline PaymentDeadline
		{
			get
			{
				// The deadline comes from the date options; without them there is no deadline.
				return (fuseOptions == null) ? PaymentDeadline.None : fuseOptions.SupportedDates.Deadline;
			}
		}

		public override DateTime? PaymentDeadlineTime
		{
			get { return bill.PaymentDeadlineTime; }
		}

		public override DateTime? PlannedDate
		{
			get { return bill.PlannedDate; }
		}

		public override DateTime? ScheduledDate
		{
			get { return bill.ScheduledDate; }
		}

		public override decimal? FeesPaid
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return null;
					}
					return billPayment.FeesPaid;
				}
				// Without a bill payment, fees are shown only for bills in a paid, processing or
				// scheduled state.
				if (Paid || Processing || Scheduled || ScheduledAutomatic || ScheduledService)
				{
					return bill.FeesPaid;
				}
				return null;
			}
		}

		public override bool PaperlessEnabled
		{
			get { return options != null && options.PaperlessEnabled; }
		}

		public override bool PaperlessRequired
		{
			get { return options != null && options.PaperlessRequired; }
		}

		public override BillPaidVia PaidVia
		{
			get { return bill.PaidVia; }
		}

		public override string PaidWith
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return null;
					}
					return billPayment.AccountId;
				}
				// Returns the account id of the bill's own payment only while it is scheduled,
				// processing or paid.
				if (Scheduled || Processing ||  Paid)
				{
					return bill.AccountId;
				}
				return null;
			}
		}

		public override bool PaymentConfirmationAvailable
		{
			get
			{
				// When the user already receives payment confirmation notifications, no separate
				// confirmation is offered.
				if (settings.NotificationsPaymentConfirmationsEnabled)
				{
					return false;
				}
				switch (bill.Status)
				{
					case BillStatus.Scheduled:
					case BillStatus.Processing:
						return true;
					default:
						return false;
				}
			}
		}

		public override bool PaymentConfirmationRequested
		{
			get { return bill.PaymentConfirmationRequested; }
		}

		public override List<BillPayment> Payments
		{
			get { return bill.Payments; }
		}

		public override bool IsPayable
		{
			get
			{
				// The bill's Payable flag wins. Otherwise an unpaid bill qualifies only if bank
				// automatic payment is off and it is neither dismissed nor skipped.
				if (bill.Payable)
				{
					return true;
				}
				if (bill.Status == BillStatus.Unpaid && !bill.BankAutomaticPaymentEnabled && !bill.Dismissed && !bill.Skipped)
				{
					return true;
				}
				return false;
			}
		}

		public override bool LessThanDuePaymentAmountDisabled
		{
			get
			{
				// Without amount options, neither amount direction is reported as disabled.
				return fuseOptions != null && !fuseOptions.SupportedAmounts.IsLessThanDueAllowed;
			}
		}

		public override bool MoreThanDuePaymentAmountDisabled
		{
			get
			{
				return fuseOptions != null && !fuseOptions.SupportedAmounts.IsMoreThanDueAllowed;
			}
		}

		public override bool OutOfBandPaymentDisabled
		{
			get { return options != null && options.OutOfBandPaymentsDisabled; }
		}

		public override bool VirtualBankUsed
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return false;
					}
					return billPayment.VirtualBankUsed;
				}
				// Without a bill payment record, the bill's virtual bank flag counts only while
				// Paid holds. VirtualCardUsed follows the same rule.
				return Paid && bill.VirtualBankUsed;
			}
		}

		public override string VirtualBankRoutingNumber
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return null;
					}
					return billPayment.VirtualBankRoutingNumber;
				}
				return bill.VirtualBankRoutingNumber;
			}
		}

		public override string VirtualBankAccountNumber
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return null;
					}
					return billPayment.VirtualBankAccountNumber;
				}
				return bill.VirtualBankAccountNumber;
			}
		}

		public override AccountSubtype VirtualBankSubtype
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return AccountSubtype.None;
					}
					return billPayment.VirtualBankSubtype;
				}
				return bill.VirtualBankSubtype;
			}
		}

		public override string VirtualBankHelpTopicId
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return null;
					}
					return billPayment.VirtualBankHelpTopicId;
				}
				return null;
			}
		}

		public override string VirtualBankText
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return null;
					}
					return billPayment.VirtualBankText;
				}
				return bill.VirtualBankText;
			}
		}

		public override bool VirtualCardUsed
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return false;
					}
					return billPayment.VirtualCardUsed;
				}
				return Paid && bill.VirtualCardUsed;
			}
		}

		public override string VirtualCardNumber
		{
			get
			{
				if (billPayment != null)
				{
					return billPayment.VirtualCardNumber;
				}
				return bill.VirtualCardNumber;
			}
		}

		public override AccountSubtype VirtualCardSubtype
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return AccountSubtype.None;
					}
					return billPayment.VirtualCardSubtype;
				}
				return bill.VirtualCardSubtype;
			}
		}

		public override string VirtualCardHelpTopicId
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return null;
					}
					return billPayment.VirtualCardHelpTopicId;
				}
				return string.Empty;
			}
		}

		public override string VirtualCardText
		{
			get
			{
				if (billPayment != null)
				{
					if (billPayment.Status == PaymentStatus.Reversed)
					{
						return null;
					}
					return billPayment.VirtualCardText;
				}
				return bill.VirtualCardText;
			}
		}

		public override bool HasBillerIssue
		{
			// All biller issue getters below return null when no issue was supplied.
			get { return billerIssue != null; }
		}

		public override string BillerIssueId
		{
			get
			{
				if (HasBillerIssue)
				{
					return billerIssue.Id;
				}
				return null;
			}
		}

		public override string BillerIssueBillNotice
		{
			get
			{
				if (HasBillerIssue)
				{
					return billerIssue.BillNotice;
				}
				return null;
			}
		}

		public override string BillerIssueBillUrl
		{
			get
			{
				if (HasBillerIssue)
				{
					return billerIssue.BillUrl;
				}
				return null;
			}
		}

		public override string BillerIssueContent
		{
			get
			{
				if (HasBillerIssue)
				{
					return billerIssue.Content;
				}
				return null;
			}
		}

		public override string BillerIssueSummary
		{
			get
			{
				if (HasBillerIssue)
				{
					return billerIssue.Summary;
				}
				return null;
			}
		}

		/// <summary>
		/// Removes every handler added in the constructor, using the same null checks. Only
		/// PayableAccount entries are disposed; amount and date entries are not. Clearing the field
		/// means a second call disposes nothing again.
		/// </summary>
		public override void Dispose()
		{
			bill.PropertyChanged -= OnBillPropertyChanged;
			biller.PropertyChanged -= OnBillerPropertyChanged;
			billers.CollectionChanged -= OnBillersCollectionChanged;
			billerAccount.PropertyChanged -= OnBillerAccountPropertyChanged;
			if (options != null)
			{
				options.OptionsChanged -= OnOptionsChanged;
				options.PropertyChanged -= OnOptionsPropertyChanged;
			}
			if (fuseOptions != null)
			{
				fuseOptions.PropertyChanged -= OnFuseOptionsPropertyChanged;
			}
			if (payment != null)
			{
				payment.PropertyChanged -= OnPaymentPropertyChanged;
			}
			if (billPayment != null)
			{
				billPayment.PropertyChanged -= OnBillPaymentPropertyChanged;
			}
			if (receipt != null)
			{
				receipt.PropertyChanged -= OnBillReceiptPropertyChanged;
			}
			if (billerIssue != null)
			{
				billerIssue.PropertyChanged -= OnBillerIssuePropertyChanged;
			}
			if (availableAccounts != null)
			{
				foreach (PayableAccount availableAccount in availableAccounts)
				{
					availableAccount.Dispose();
				}
				availableAccounts = null;
			}
		}

		/// <summary>
		/// Three cases. If the bill names an account, that account is chosen. If it has a planned
		/// account, that account is used only when some paid bill of the same sub-service records
		/// an account. Otherwise the account of the first such paid bill is reused. Returns null
		/// when the chosen id is not in AvailableAccounts.
		/// </summary>
		public override PayableAccount GetDefaultAccount()
		{
			if (bill.AccountId != null)
			{
				return AvailableAccounts.FirstOrDefault(a => a.AccountId == bill.AccountId);
			}
			if (bill.PlannedAccountId != null)
			{
				// Takes the first match in the collection's own order. Which earlier bill that is
				// depends on how BillCollection orders its items.
				IEnumerable<Bill> paidBills = bills.Where(b => b.IsPaid());
				Bill previous = paidBills.FirstOrDefault(b => b.SubServiceId == bill.SubServiceId && b.AccountId != null);
				if (previous != null)
				{
					return AvailableAccounts.FirstOrDefault(a => a.AccountId == bill.PlannedAccountId);
				}
			}
			else
			{
				IEnumerable<Bill> paidBills = bills.Where(b => b.IsPaid());
				Bill previous = paidBills.FirstOrDefault(b => b.SubServiceId == bill.SubServiceId && b.AccountId != null);
				if (previous != null && previous.AccountId != null)
				{
					return AvailableAccounts.FirstOrDefault(a => a.AccountId == previous.AccountId);
				}
			}
			return null;
		}

		/// <summary>
		/// Picks an entry from AvailableAmounts. It first matches the bill's nonzero planned
		/// amount, then imitates the amount paid on the first paid, unskipped bill of the same
		/// sub-service. For example, planned 50 against 80 due gives the Other entry set to 50.
		/// That entry is replaced by the AmountDue entry when Other is absent or paying less than
		/// due is disabled. Returns null when no rule applies.
		/// </summary>
		public override PayableAmount GetDefaultAmount()
		{
			IEnumerable<Bill> paidBills = bills.Where(b => b.IsPaid());
			Bill previous = paidBills.FirstOrDefault(b => b.SubServiceId == bill.SubServiceId && !b.Skipped);
			// A null or zero planned amount sends the method to the previous-bill rules instead.
			if (bill.PlannedAmount.GetValueOrDefault() != 0)
			{
				decimal planned = bill.PlannedAmount.Value;
				decimal due = bill.AmountDue;
				// When the bill has no minimum, the minimum counts as equal to the amount due.
				// Because the amount-due test comes first, a planned amount equal to both selects
				// AmountDue.
				decimal minimum = bill.MinimumDue.GetValueOrDefault(due);
				if (planned == due)
				{
					// A planned amount that matches a standard entry is used only when an earlier
					// paid bill exists. Without one, the method returns null.
					if (previous != null)
					{
						return AvailableAmounts.FirstOrDefault(a => a.Type == PayableAmountType.AmountDue);
					}
				}
				else if (planned == minimum)
				{
					if (previous != null)
					{
						return AvailableAmounts.FirstOrDefault(a => a.Type == PayableAmountType.MinimumDue);
					}
				}
				else if (planned < due)
				{
					PayableAmount otherAmount = AvailableAmounts.FirstOrDefault(a => a.Type == PayableAmountType.Other);
					if (otherAmount == null || LessThanDuePaymentAmountDisabled)
					{
						return AvailableAmounts.FirstOrDefault(a => a.Type == PayableAmountType.AmountDue);
					}
					// Changes the shared Other entry inside AvailableAmounts, so the planned
					// amount remains visible to anything bound to that list.
					otherAmount.Amount = planned;
					return otherAmount;
				}
				else if (planned > due)
				{
					PayableAmount otherAmount = AvailableAmounts.FirstOrDefault(a => a.Type == PayableAmountType.Other);
					if (otherAmount == null || MoreThanDuePaymentAmountDisabled)
					{
						return AvailableAmounts.FirstOrDefault(a => a.Type == PayableAmountType.AmountDue);
					}
					otherAmount.Amount = planned;
					return otherAmount;
				}
			}
			else if (previous != null)
			{
				if (previous.AmountPaid.HasValue)
				{
					decimal previousDue = previous.AmountDue;
					decimal previousPaid = previous.AmountPaid.Value;
					decimal previousFeesPaid = previous.FeesPaid.GetValueOrDefault();
					// A previous payment counts as the full amount whether or not fees are
					// included. For example, 102 paid with 2 in fees on 100 due matches.
					if (previousPaid == previousDue || (previousPaid - previousFeesPaid) == previousDue)
					{
						// AmountDue is chosen only when both bills agree on whether a minimum
						// exists.
						if (previous.MinimumDue.HasValue == bill.MinimumDue.HasValue)
						{
							return AvailableAmounts.FirstOrDefault(a => a.Type == PayableAmountType.AmountDue);
						}
					}
					else if (previous.MinimumDue.HasValue)
					{
						if (bill.MinimumDue.HasValue)
						{
							decimal previousMinimum = previous.MinimumDue.Value;
							if (previousPaid == previousMinimum || (previousPaid - previousFeesPaid) == previousMinimum)
							{
								return AvailableAmounts.FirstOrDefault(a => a.Type == PayableAmountType.MinimumDue);
							}
							else if (previous.AmountPaid.Value > previous.MinimumDue.Value)
							{
								if (previous.AmountPaid.Value < previous.AmountDue)
								{
									if (previous.AmountPaid.Value > bill.AmountDue)
									{
										return AvailableAmounts.FirstOrDefault(a => a.Type == PayableAmountType.AmountDue);
									}
									else if (previous.AmountPaid.Value < bill.MinimumDue.Value)
									{
										return AvailableAmounts.FirstOrDefault(a => a.Type == PayableAmountType.MinimumDue);
									}
									else if (AvailableAmounts.Any(a => a.Type == PayableAmountType.Other))
									{
										PayableAmount otherAmount = AvailableAmounts.FirstOrDefault(a => a.Type == PayableAmountType.Other);
										otherAmount.Amount = previous.AmountPaid.Value;
										return otherAmount;
									}
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Picks an entry from the date list. A future planned date is matched to Tomorrow, one
		/// business day before the due date, three business days before, or else Other. Without a
		/// planned date, the timing of the earlier paid bill is copied relative to its own due
		/// date. Whenever an earlier paid bill exists and nothing else matched, Today is returned.
		/// Returns null when the list is empty.
		/// </summary>
		public override PayableDate GetDefaultDate()
		{
			// Reads the field directly. The constructor always fills it, and its first entry is
			// always Today.
			if (availableDates.Count == 0)
			{
				return null;
			}
			IEnumerable<Bill> paidBills = bills.Where(b => b.IsPaid());
			Bill previous = paidBills.FirstOrDefault(b => b.SubServiceId == bill.SubServiceId && b.AccountId != null);
			DateTime dueDate = bill.DueDate;
			DateTime? hardMaximumPaymentDate = bill.HardMaximumPaymentDate;
			DateTime today = DateTime.Now.GetDateOf();
			DateTime tomorrow = today.AddDays(1);
			DateTime businessDaysBeforeDueDateOfThree = dueDate.GetBusinessDaysBefore(3);
			DateTime businessDaysBeforeDueDateOfOne = dueDate.GetBusinessDaysBefore(1);
			PayableDate defaultDate = null;
			// All cases except the Other branch require an earlier paid bill for the same
			// sub-service that records an account.
			if (bill.PlannedDate.HasValue)
			{
				DateTime plannedDate = bill.PlannedDate.Value;
				if (!plannedDate.IsTodayOrPast())
				{
					if (plannedDate == tomorrow)
					{
						if (previous != null)
						{
							defaultDate = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.Tomorrow);
						}
					}
					else if (plannedDate == businessDaysBeforeDueDateOfOne)
					{
						if (previous != null)
						{
							defaultDate = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.OneDayBefore);
						}
					}
					else if (plannedDate == businessDaysBeforeDueDateOfThree)
					{
						if (previous != null)
						{
							defaultDate = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.ThreeDaysBefore);
						}
					}
					else if (!hardMaximumPaymentDate.HasValue || plannedDate <= hardMaximumPaymentDate.Value)
					{
						PayableDate other = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.Other);
						if (other != null)
						{
							// Gives the placeholder Other entry, which PopulateDates creates
							// without a date, the planned date. This changes the shared list
							// entry.
							other.Date = plannedDate;
						}
						defaultDate = other;
					}
				}
				else
				{
					if (previous != null)
					{
						defaultDate = availableDates.FirstOrDefault(d => d.Type == PayableDateType.Today);
					}
				}
			}
			else if (previous != null)
			{
				// Once the due date has arrived or passed, the earliest option, Today, is chosen.
				if (today >= dueDate)
				{
					defaultDate = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.Today);
				}
				else
				{
					// A late previous payment is treated as paid on its due date, so it falls into
					// the on-due-date case.
					DateTime previousDate = previous.PaidDate;
					if (previousDate > previous.DueDate)
					{
						previousDate = previous.DueDate;
					}
					if (previousDate == previous.DueDate)
					{
						if (today == dueDate)
						{
							defaultDate = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.Today);
						}
					}
					else if (previousDate >= previous.DueDate.GetBusinessDaysBefore(1))
					{
						if (tomorrow == businessDaysBeforeDueDateOfOne)
						{
							defaultDate = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.Tomorrow);
						}
						else if (today == businessDaysBeforeDueDateOfOne)
						{
							defaultDate = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.Today);
						}
						else
						{
							defaultDate = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.OneDayBefore);
						}
					}
					else if (previousDate >= previous.DueDate.GetBusinessDaysBefore(3))
					{
						if (tomorrow == businessDaysBeforeDueDateOfThree)
						{
							defaultDate = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.Tomorrow);
						}
						else if (today == businessDaysBeforeDueDateOfThree)
						{
							defaultDate = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.Today);
						}
						else
						{
							defaultDate = AvailableDates.FirstOrDefault(d => d.Type == PayableDateType.ThreeDaysBefore);
						}
					}
				}
			}
			// If no rule matched, Today is chosen whenever an earlier paid bill exists.
			if (defaultDate == null && previous != null)
			{
				defaultDate = AvailableDates.FirstOrDefault(a => a.Type == PayableDateType.Today);
			}
			return defaultDate;
		}

		public override decimal? GetHighestPreviousAmountDue()
		{
			// Returns null when there are no payment options.
			return options?.HighestPreviousAmountDue;
		}

		/// <summary>
		/// Builds the account list from the options in a fixed order: resolved account options,
		/// new-account options, resolved biller options, then the remaining options. Account
		/// options and biller options whose id does not resolve are dropped. New options are always
		/// kept. The last group is kept even when its account id is empty or unknown, and the
		/// account is then null. Without options the list is empty.
		/// </summary>
		private void PopulateAccounts()
		{
			List<PayableAccount> payableAccounts = new List<PayableAccount>();
			if (options != null)
			{
				foreach (var paymentOption in options.AccountOptions)
				{
					Account account = accounts.GetById(paymentOption.AccountId);
					if (account != null)
					{
						var payableAccount = new PayableAccount(bill, paymentOption, account, settings);
						payableAccounts.Add(payableAccount);
					}
				}
				foreach (var paymentOption in options.NewOptions)
				{
					var payableAccount = new PayableAccount(bill, paymentOption, settings);
					payableAccounts.Add(payableAccount);
				}
				foreach (var paymentOption in options.BillerOptions)
				{
					Biller billAccount = billers.GetById(paymentOption.BillerId);
					if (billAccount != null)
					{
						var payableAccount = new PayableAccount(bill, paymentOption, billAccount, settings);
						payableAccounts.Add(payableAccount);
					}
				}
				foreach (PaymentOption paymentOption in options.PrismOptions)
				{
					Account prismAccount = null;
					if (!String.IsNullOrEmpty(paymentOption.AccountId))
					{
						// Searches accounts with FirstOrDefault on Id, while the first group uses
						// GetById.
						prismAccount = accounts.FirstOrDefault(a => a.Id == paymentOption.AccountId);
					}
					var payableAccount = new PayableAccount(bill, paymentOption, prismAccount, settings);
					payableAccounts.Add(payableAccount);
				}
			}
			// The list is wrapped in a new collection, so anyone holding the previous instance has
			// to read AvailableAccounts again.
			availableAccounts = new ObservableCollection<PayableAccount>(payableAccounts);
		}

		/// <summary>
		/// Builds amount choices in this order: the remaining or full amount due, the minimum, the
		/// past-due amount, the balance or maximum, and one Other entry. For example, 200 due with
		/// 150 remaining gives a RemainingAmountDue entry of 150 in place of AmountDue. With 200
		/// remaining, the AmountDue entry of 200 is used.
		/// </summary>
		private void PopulateAmounts()
		{
			List<PayableAmount> payableAmounts = new List<PayableAmount>();
			bool lessThanOwedDisallowed = bill.LessThanOwedDisallowed;
			decimal? remainingAmountDue = bill.RemainingAmountDue;
			// Partial-payment entries are skipped when paying less than owed is not allowed. The
			// remaining amount is used only when it is positive and differs from the full amount
			// due.
			if (remainingAmountDue.HasValue && !lessThanOwedDisallowed && remainingAmountDue.Value > 0 && remainingAmountDue.Value != bill.AmountDue)
			{
				var payableAmount = new PayableAmount()
				{
					Amount = bill.RemainingAmountDue.Value,
					Type = PayableAmountType.RemainingAmountDue
				};
				payableAmounts.Add(payableAmount);
			}
			// Ensures exactly one entry for the due amount, even if that amount is zero.
			if (payableAmounts.Count == 0)
			{
				var payableAmount = new PayableAmount()
				{
					Amount = bill.AmountDue,
					Type = PayableAmountType.AmountDue
				};
				payableAmounts.Add(payableAmount);
			}
			decimal? minimumDue = bill.MinimumDue;
			if (minimumDue.HasValue && !lessThanOwedDisallowed)
			{
				decimal? remainingMinimumDue = bill.RemainingMinimumDue;
				if (remainingMinimumDue.HasValue)
				{
					// A remaining minimum of 0 adds no entry. A remaining minimum of 10 against a
					// minimum of 25 is labelled RemainingMinimumDue, and 25 is labelled
					// MinimumDue.
					if (remainingMinimumDue.Value > 0)
					{
						var payableAmount = new PayableAmount()
						{
							Amount = remainingMinimumDue.Value,
							Type = (remainingMinimumDue.Value != minimumDue.Value) ? PayableAmountType.RemainingMinimumDue : PayableAmountType.MinimumDue
						};
						payableAmounts.Add(payableAmount);
					}
				}
				else
				{
					var payableAmount = new PayableAmount()
					{
						Amount = minimumDue.Value,
						Type = PayableAmountType.MinimumDue
					};
					payableAmounts.Add(payableAmount);
				}
			}
			if (bill.PastDue.HasValue)
			{
				// A past-due amount at or above the amount due adds nothing, because the AmountDue
				// entry already covers it.
				if (bill.PastDue.Value < bill.AmountDue)
				{
					if (!LessThanDuePaymentAmountDisabled)
					{
						var payableAmount = new PayableAmount()
						{
							Amount = bill.PastDue.Value,
							Type = PayableAmountType.PastDue
						};
						payableAmounts.Add(payableAmount);
					}
				}
			}
			decimal balance;
			// The balance is a string. It is used only when it parses and is positive. For
			// example, a balance of 500 with a hard maximum of 300 gives a Maximum entry of 300.
			// With no hard maximum, it gives a Balance entry of 500.
			if (!string.IsNullOrEmpty(fuseOptions?.SupportedAmounts.Balance) && decimal.TryParse(fuseOptions.SupportedAmounts.Balance, out balance) && balance > 0)
			{
				// A missing hard maximum counts as the balance, so the Balance entry is offered
				// then.
				decimal maximum = HardMaximumPaymentAmount.GetValueOrDefault(balance);
				if (maximum < balance)
				{
					var payableAmount = new PayableAmount()
					{
						Amount = maximum,
						Type = PayableAmountType.Maximum
					};
					payableAmounts.Add(payableAmount);
				}
				else
				{
					var payableAmount = new PayableAmount()
					{
						Amount = balance,
						Type = PayableAmountType.Balance
					};
					payableAmounts.Add(payableAmount);
				}
			}
			if (fuseOptions != null && fuseOptions.SupportedAmounts.IsCustomAllowed)
			{
				decimal minimumAllowed;
				// Paying less than due through Other requires three things: the options allow it,
				// the bill allows it, and the parsed minimum is below the amount due.
				if (fuseOptions.SupportedAmounts.IsLessThanDueAllowed && !lessThanOwedDisallowed && decimal.TryParse(fuseOptions.SupportedAmounts.MinimumAllowed, out minimumAllowed))
				{
					if (minimumAllowed < bill.AmountDue)
					{
						var payableAmount = new PayableAmount()
						{
							Amount = 0,
							Type = PayableAmountType.Other
						};
						payableAmounts.Add(payableAmount);
					}
				}
				// Allowing more than due also adds Other, but only once.
				if (!payableAmounts.Contains(i => i.Type == PayableAmountType.Other) && fuseOptions.SupportedAmounts.IsMoreThanDueAllowed)
				{
					var payableAmount = new PayableAmount()
					{
						Amount = 0,
						Type = PayableAmountType.Other
					};
					payableAmounts.Add(payableAmount);
				}
			}
			availableAmounts = new ObservableCollection<PayableAmount>(payableAmounts);
		}

		/// <summary>
		/// Builds date choices from today's date and the bill's due date. Today always comes first.
		/// When IsNowOrSoon accepts the due date, only Tomorrow and Other follow, and the hard
		/// maximum is not checked. Otherwise Tomorrow, the three- and one-business-day-before
		/// dates, and Other are added when their conditions hold.
		/// </summary>
		private void PopulateDates()
		{
			DateTime dueDate = bill.DueDate;
			DateTime? hardMaximumPaymentDate = bill.HardMaximumPaymentDate;
			DateTime today = DateTime.Now.GetDateOf();
			DateTime tomorrow = today.AddDays(1);
			DateTime businessDaysBeforeDueDateOfThree = dueDate.GetBusinessDaysBefore(3);
			DateTime businessDaysBeforeDueDateOfOne = dueDate.GetBusinessDaysBefore(1);
			List<PayableDate> payableDates = new List<PayableDate>();
			{
				var payableDate = new PayableDate()
				{
					Date = today,
					Type = PayableDateType.Today
				};
				payableDates.Add(payableDate);
			}
			if (dueDate.IsNowOrSoon())
			{
				{
					var payableDate = new PayableDate()
					{
						Date = tomorrow,
						Type = PayableDateType.Tomorrow
					};
					payableDates.Add(payableDate);
				}
				var payableOther = new PayableDate()
				{
					Type = PayableDateType.Other
				};
				payableDates.Add(payableOther);
			}
			else
			{
				// Tomorrow is left out when today is the due date, or when tomorrow is after the
				// hard maximum payment date.
				if (today != dueDate)
				{
					if (!hardMaximumPaymentDate.HasValue || tomorrow <= hardMaximumPaymentDate.Value)
					{
						var payableDate = new PayableDate()
						{
							Date = tomorrow,
							Type = PayableDateType.Tomorrow
						};
						payableDates.Add(payableDate);
					}
				}
				// Only future dates are offered. A date equal to tomorrow is skipped because the
				// Tomorrow entry already stands for it.
				if (businessDaysBeforeDueDateOfThree > today && businessDaysBeforeDueDateOfThree != tomorrow)
				{
					var payableDate = new PayableDate()
					{
						Date = businessDaysBeforeDueDateOfThree,
						Type = PayableDateType.ThreeDaysBefore
					};
					payableDates.Add(payableDate);
				}
				if (businessDaysBeforeDueDateOfOne > today && businessDaysBeforeDueDateOfOne != tomorrow)
				{
					var payableDate = new PayableDate()
					{
						Date = businessDaysBeforeDueDateOfOne,
						Type = PayableDateType.OneDayBefore
					};
					payableDates.Add(payableDate);
				}
				// Other has no date until GetDefaultDate or the user sets one. It is left out once
				// today is past the hard maximum payment date.
				if (!hardMaximumPaymentDate.HasValue || today <= hardMaximumPaymentDate.Value)
				{
					var payableOther = new PayableDate()
					{
						Type = PayableDateType.Other
					};
					payableDates.Add(payableOther);
				}
			}
			availableDates = new ObservableCollection<PayableDate>(payableDates);
		}

		/// <summary>
		/// Biller options are resolved against the billers collection, so any change to that
		/// collection rebuilds the account list.
		/// </summary>
		private void OnBillersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnOptionsChanged(sender, e);
		}

		/// <summary>
		/// Converts bill property names into this object's notifications. One bill change can
		/// affect several derived getters; for example, Status alone refreshes every status flag,
		/// PastDue and PaymentDisabled. Names without a nameof form are matched as plain strings
		/// and must stay in step with the names the bill raises.
		/// </summary>
		private void OnBillPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(Bill.AmountDue):
					OnPropertyChanged(nameof(AmountDue));
					// SuspiciousAmountDue depends on both AmountDue and PaidBills, so either
					// change refreshes both properties.
					OnPropertyChanged("SuspiciousAmountDue");
					OnPropertyChanged("SuspiciousAmountDuePrevious");
					break;
				case nameof(Bill.AmountPaid):
					OnPropertyChanged(nameof(AmountPaid));
					break;
				case nameof(Bill.ConfirmationNumber):
					OnPropertyChanged(nameof(ConfirmationNumber));
					break;
				case nameof(Bill.Dismissed):
					OnPropertyChanged(nameof(Dismissed));
					OnPropertyChanged(nameof(PastDue));
					OnPropertyChanged(nameof(PaymentDisabled));
					OnPropertyChanged(nameof(Undismissable));
					OnPropertyChanged(nameof(Unpaid));
					break;
				case nameof(Bill.DismissedDate):
					OnPropertyChanged(nameof(DismissedDate));
					break;
				case "DisplayName":
					OnPropertyChanged(nameof(DisplayName));
					break;
				case nameof(Bill.DueDate):
					OnPropertyChanged(nameof(DueDate));
					OnPropertyChanged(nameof(PastDue));
					break;
				case nameof(Bill.FeesPaid):
					OnPropertyChanged(nameof(FeesPaid));
					break;
				case nameof(Bill.Id):
					OnPropertyChanged(nameof(Id));
					break;
				case nameof(Bill.HardMaximumPaymentDate):
					OnPropertyChanged(nameof(HardMaximumPaymentDate));
					break;
				case nameof(Bill.MinimumDue):
					OnPropertyChanged(nameof(MinimumDue));
					break;
				case nameof(Bill.Notice):
					OnPropertyChanged(nameof(Notice));
					break;
				case "PaidBills":
					OnPropertyChanged("SuspiciousAmountDue");
					OnPropertyChanged("SuspiciousAmountDuePrevious");
					break;
				case nameof(Bill.PaidDate):
					OnPropertyChanged(nameof(PaidDate));
					break;
				case "PaidPaymentPendingConfirmed":
					// The bill's PaidPaymentPendingConfirmed flag also refreshes Paid and PastDue.
					OnPropertyChanged(nameof(Paid));
					OnPropertyChanged("PaidPaymentPendingConfirmed");
					OnPropertyChanged(nameof(PastDue));
					break;
				case nameof(Bill.PaidVia):
					OnPropertyChanged(nameof(PaidVia));
					break;
				case nameof(Bill.PaidWith):
					OnPropertyChanged(nameof(PaidWith));
					break;
				// The bill's PastDue value is exposed as PastDueAmount. The PastDue getter here is
				// a separate computed flag.
				case nameof(Bill.PastDue):
					OnPropertyChanged(nameof(PastDueAmount));
					break;
				case nameof(Bill.PaymentConfirmationRequested):
					OnPropertyChanged(nameof(PaymentConfirmationRequested));
					break;
				case "PaymentDeadline":
					OnPropertyChanged(nameof(PaymentDeadline));
					break;
				case nameof(Bill.PaymentDeadlineTime):
					OnPropertyChanged(nameof(PaymentDeadlineTime));
					break;
				case nameof(Bill.PaymentDisabled):
					OnPropertyChanged(nameof(PaymentDisabled));
					break;
				case nameof(Bill.Payments):
					OnPropertyChanged(nameof(Payments));
					break;
				case nameof(Bill.PlannedAmount):
					OnPropertyChanged(nameof(PlannedAmount));
					break;
				case nameof(Bill.PlannedDate):
					OnPropertyChanged(nameof(PlannedDate));
					break;
				case "RecordId":
					OnPropertyChanged(nameof(RecordId));
					break;
				case nameof(Bill.RemainingAmountDue):
					OnPropertyChanged(nameof(RemainingAmountDue));
					break;
				case nameof(Bill.RemainingMinimumDue):
					OnPropertyChanged(nameof(RemainingMinimumDue));
					break;
				case nameof(Bill.ScheduledDate):
					OnPropertyChanged(nameof(ScheduledDate));
					break;
				case nameof(Bill.Skipped):
					OnPropertyChanged(nameof(PastDue));
					OnPropertyChanged(nameof(PaymentDisabled));
					OnPropertyChanged(nameof(Skipped));
					OnPropertyChanged(nameof(Unpaid));
					OnPropertyChanged(nameof(Unskippable));
					break;
				case nameof(Bill.Status):
					OnPropertyChanged("Charged");
					OnPropertyChanged(nameof(ConfirmationPending));
					OnPropertyChanged("Dropped");
					OnPropertyChanged(nameof(Paid));
					OnPropertyChanged("PaidPaymentPending");
					OnPropertyChanged(nameof(PastDue));
					OnPropertyChanged(nameof(PaymentConfirmationAvailable));
					OnPropertyChanged(nameof(PaymentDisabled));
					OnPropertyChanged(nameof(Processing));
					OnPropertyChanged(nameof(Scheduled));
					OnPropertyChanged(nameof(ScheduledAutomatic));
					OnPropertyChanged(nameof(ScheduledService));
					OnPropertyChanged(nameof(Undismissable));
					OnPropertyChanged("Unknown");
					OnPropertyChanged(nameof(Unpaid));
					OnPropertyChanged(nameof(Unskippable));
					break;
				// A SyncStatus name raised by the bill refreshes the properties computed from the
				// biller's sync status.
				case "SyncStatus":
					OnPropertyChanged(nameof(Locked));
					OnPropertyChanged(nameof(PaymentDisabled));
					OnPropertyChanged(nameof(ProofsInvalid));
					OnPropertyChanged(nameof(ProofsMissing));
					OnPropertyChanged(nameof(ProofsValid));
					break;
				case nameof(Bill.VirtualBankRoutingNumber):
					OnPropertyChanged(nameof(VirtualBankRoutingNumber));
					break;
				case nameof(Bill.VirtualBankAccountNumber):
					OnPropertyChanged(nameof(VirtualBankAccountNumber));
					break;
				case nameof(Bill.VirtualBankSubtype):
					OnPropertyChanged(nameof(VirtualBankSubtype));
					break;
				case nameof(Bill.VirtualBankUsed):
					OnPropertyChanged(nameof(VirtualBankUsed));
					break;
				case nameof(Bill.VirtualCardNumber):
					OnPropertyChanged(nameof(VirtualCardNumber));
					break;
				case nameof(Bill.VirtualCardSubtype):
					OnPropertyChanged(nameof(VirtualCardSubtype));
					break;
				case nameof(Bill.VirtualCardUsed):
					OnPropertyChanged(nameof(VirtualCardUsed));
					break;
			}
		}

		/// <summary>
		/// Notifies only the biller-derived properties listed here. The three balance getters are
		/// all refreshed on a Balances change because GetBalance picks among the balances.
		/// </summary>
		private void OnBillerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Balances":
					OnPropertyChanged("BalanceAvailable");
					OnPropertyChanged("BalanceOutstanding");
					OnPropertyChanged("BalanceSynced");
					break;
				case nameof(Biller.Category):
					OnPropertyChanged(nameof(BillerCategory));
					break;
				case nameof(Biller.DisplayName):
					OnPropertyChanged(nameof(BillerDisplayName));
					break;
				case nameof(Biller.Id):
					OnPropertyChanged(nameof(BillerId));
					break;
				case "LogoId":
					OnPropertyChanged(nameof(BillerLogoId));
					break;
			}
		}

		private void OnFuseOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// The amount rules are read from SupportedAmounts, which a merge replaces whole.
				case nameof(FusePaymentOptions.SupportedAmounts):
					OnPropertyChanged(nameof(LessThanDuePaymentAmountDisabled));
					OnPropertyChanged(nameof(MinimumPaymentAmount));
					OnPropertyChanged(nameof(MoreThanDuePaymentAmountDisabled));
					break;
			}
		}

		/// <summary>
		/// Forwards the biller account's display name, id and paid-notification flag.
		/// </summary>
		private void OnBillerAccountPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(BillerAccount.DisplayName):
					OnPropertyChanged(nameof(BillerAccountDisplayName));
					break;
				case nameof(BillerAccount.Id):
					OnPropertyChanged(nameof(BillerAccountId));
					break;
				case "PaidNotificationsDisabled":
					OnPropertyChanged("PaidNotificationsDisabled");
					break;
			}
		}

		/// <summary>
		/// Forwards the payment object's paid values. The getters still prefer the bill payment
		/// record when one exists.
		/// </summary>
		private void OnPaymentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "AmountPaid":
					OnPropertyChanged(nameof(AmountPaid));
					break;
				case "ConfirmationNumber":
					OnPropertyChanged(nameof(ConfirmationNumber));
					break;
				case "PaidDate":
					OnPropertyChanged(nameof(PaidDate));
					break;
			}
		}

		/// <summary>
		/// Forwards changes to the matched bill payment record. A status change is not listed, so
		/// the reversed checks are not refreshed by this handler.
		/// </summary>
		private void OnBillPaymentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(BillPayment.AmountPaid):
					OnPropertyChanged(nameof(AmountPaid));
					break;
				case nameof(BillPayment.ConfirmationNumber):
					OnPropertyChanged(nameof(ConfirmationNumber));
					break;
				case nameof(BillPayment.PaidDate):
					OnPropertyChanged(nameof(PaidDate));
					break;
				case nameof(BillPayment.VirtualCardNumber):
					OnPropertyChanged(nameof(VirtualCardNumber));
					break;
				case "VirtualCardType":
					OnPropertyChanged("VirtualCardType");
					break;
				case nameof(BillPayment.VirtualCardUsed):
					OnPropertyChanged(nameof(VirtualCardUsed));
					break;
			}
		}

		private void OnBillReceiptPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Forwards the options flags to the matching getters. Account list changes come through
		/// OnOptionsChanged instead.
		/// </summary>
		private void OnOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(BillPaymentOptions.FilteredExternalAccounts):
					OnPropertyChanged(nameof(AvailableAccountsFilteredExternal));
					break;
				case nameof(BillPaymentOptions.FilteredUnsupportedAccounts):
					OnPropertyChanged(nameof(AvailableAccountsFilteredUnsupported));
					break;
				case nameof(BillPaymentOptions.OutOfBandPaymentsDisabled):
					OnPropertyChanged(nameof(OutOfBandPaymentDisabled));
					break;
				case nameof(BillPaymentOptions.PaperlessEnabled):
					OnPropertyChanged(nameof(PaperlessEnabled));
					break;
				case nameof(BillPaymentOptions.PaperlessRequired):
					OnPropertyChanged(nameof(PaperlessRequired));
					break;
			}
		}

		private void OnBillerIssuePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(BillerIssue.BillNotice):
					OnPropertyChanged(nameof(BillerIssueBillNotice));
					break;
				case nameof(BillerIssue.BillUrl):
					OnPropertyChanged(nameof(BillerIssueBillUrl));
					break;
			}
		}

		/// <summary>
		/// Disposes the current accounts before building new ones. It iterates a copy, so disposing
		/// does not change the collection being enumerated. After the rebuild it raises
		/// AvailableAccounts, the two filter flags and PaymentDisabled, since PaymentDisabled
		/// depends on the account count.
		/// </summary>
		private void OnOptionsChanged(object sender, EventArgs e)
		{
			foreach (PayableAccount availableAccount in AvailableAccounts.ToArray())
			{
				availableAccount.Dispose();
			}
			availableAccounts = null;
			PopulateAccounts();
			OnPropertyChanged(nameof(AvailableAccounts));
			OnPropertyChanged(nameof(AvailableAccountsFilteredExternal));
			OnPropertyChanged(nameof(AvailableAccountsFilteredUnsupported));
			OnPropertyChanged(nameof(PaymentDisabled));
		}
	}
}
