/*
 * Adapts a bill that has no payment on it to the Payable model. It reads live values from the
 * bill, its biller, the biller account and the optional option sets. The constructor subscribes to
 * change events on those sources and builds three choice lists: payable accounts from the payment
 * options, amounts from the bill's remaining dues and the fuse options, and dates relative to
 * today and the due date. Property-changed handlers turn source property names into Payable
 * notifications, and an options change or a billers collection change rebuilds the account list.
 * Payment-state members return fixed values, and Dispose detaches every subscription the
 * constructor made.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Prism.Models
{
	public class BillerEmptyPayable : Payable
	{
		/// <summary>
		/// Passed to every PayableAccount built in PopulateAccounts and read nowhere else in this
		/// class.
		/// </summary>
		readonly Settings settings;
		/// <summary>
		/// Account lookups for account-backed and Prism payment options. The local list in
		/// PopulateAccounts shadows this name, so lookups there go through this.accounts.
		/// </summary>
		readonly AccountCollection accounts;
		/// <summary>
		/// Resolves BillerOptions to billers, and its CollectionChanged event triggers an
		/// account-list rebuild through OnOptionsChanged.
		/// </summary>
		readonly BillerCollection billers;
		readonly Biller biller;
		readonly BillerAccount billerAccount;
		readonly Bill bill;
		/// <summary>
		/// May be null, and every reader checks first. Without options, the filter, virtual-card
		/// and paperless flags are false, GetHighestPreviousAmountDue is null and the account list
		/// is empty.
		/// </summary>
		readonly BillPaymentOptions options;
		/// <summary>
		/// May be null. Without fuse options, PaymentDisabled is true, MinimumPaymentAmount is
		/// null, PaymentDeadline is None, both more/less-than-due flags are false and no balance or
		/// Other amount is offered.
		/// </summary>
		readonly FusePaymentOptions fuseOptions;
		/// <summary>
		/// May be null. In that case HasBillerIssue is false and every issue text is null.
		/// </summary>
		readonly BillerIssue billerIssue;
		/// <summary>
		/// Backing stores for the three choice lists. The Populate methods fill them, and their
		/// getters put an empty collection in place whenever one is null.
		/// </summary>
		ObservableCollection<PayableAccount> availableAccounts;
		ObservableCollection<PayableAmount> availableAmounts;
		ObservableCollection<PayableDate> availableDates;

		/// <summary>
		/// bill, biller, billers and billerAccount are dereferenced at once to subscribe, so they
		/// must be non-null. options, fuseOptions and billerIssue may be null and are subscribed
		/// only when present. Each subscription lets the source reach this instance until Dispose
		/// removes it.
		/// </summary>
		public BillerEmptyPayable(
			AccountCollection accounts,
			BillerCollection billers,
			Biller biller,
			BillerAccount billerAccount,
			Bill bill,
			BillPaymentOptions options,
			FusePaymentOptions fuseOptions,
			Settings settings,
			BillerIssue billerIssue
		)
		{
			this.accounts = accounts;
			this.bill = bill;
			this.bill.PropertyChanged += OnBillPropertyChanged;

			this.biller = biller;
			this.biller.PropertyChanged += OnBillerPropertyChanged;

			this.billers = billers;
			this.billers.CollectionChanged += OnBillersCollectionChanged;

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
			this.billerAccount.PropertyChanged += OnBillerAccountPropertyChanged;

			this.billerIssue = billerIssue;
			if (this.billerIssue != null)
			{
				this.billerIssue.PropertyChanged += OnBillerIssuePropertyChanged;
			}

			// The lists are built after all subscriptions are in place. Amounts and dates are
			// computed only here, so they reflect the bill and the date at construction. Only the
			// account list is rebuilt later, by OnOptionsChanged.
			PopulateAccounts();
			PopulateAmounts();
			PopulateDates();
		}

		public override ObservableCollection<PayableAccount> AvailableAccounts
		{
			get
			{
				// Never returns null: after Dispose the getter supplies a fresh empty collection.
				// OnOptionsChanged swaps in a new instance, so anyone holding the old collection
				// must re-read it on the AvailableAccounts notification.
				if (availableAccounts == null)
				{
					availableAccounts = new ObservableCollection<PayableAccount>();
				}
				return availableAccounts;
			}
		}

		public override bool AvailableAccountsFilteredExternal
		{
			get
			{
				// Without options no filtering is reported. The same false default applies to
				// VirtualCardPaymentAllowed and the paperless flags.
				return (options != null) ? options.FilteredExternalAccounts : false;
			}
		}

		public override bool AvailableAccountsFilteredUnsupported
		{
			get
			{
				return (options != null) ? options.FilteredUnsupportedAccounts : false;
			}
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
			get
			{
				return biller.Category;
			}
		}

		public override string BillerDisplayName
		{
			get
			{
				return billerAccount.Name;
			}
		}

		public override string BillerId
		{
			get
			{
				return biller.Id;
			}
		}

		public override string BillerLogoId
		{
			get
			{
				return biller.RecordId;
			}
		}

		public override string DisplayName
		{
			get
			{ 
				return bill.Name;
			}
		}

		/// <summary>
		/// The payment-state members from here on mostly return constants instead of reading the
		/// bill: no payment, not scheduled, not paid, no receipt and no confirmation.
		/// </summary>
		public override bool HasPayment
		{
			get
			{
				return false;
			}
		}

		public override string Id
		{
			get
			{
				return bill.Id;
			}
		}
		public override string Name
		{
			get
			{
				return bill.Name;
			}
		}

		public override string Notice
		{
			get
			{
				return null;
			}
		}
		public override string ReceiptId
		{
			get
			{
				return null;
			}
		}

		public override string RecordId
		{
			get
			{
				return biller.RecordId;
			}
		}

		public override string BillerAccountDisplayName
		{
			get
			{
				return billerAccount.DisplayName;
			}
		}

		public override string BillerAccountId
		{
			get
			{
				return billerAccount.Id;
			}
		}

		public override string PaymentId
		{
			get
			{
				return null;
			}
		}

		public override bool VirtualCardPaymentAllowed
		{
			get
			{
				return (options != null) ? options.VirtualCardPaymentAllowed : false;
			}
		}

		public override bool DocumentsSupported
		{
			get
			{
				return biller.IsDocumentSyncingEnabled;
			}
		}

		public override bool BillPaymentDisabled
		{
			get
			{
				return bill.PaymentDisabled;
			}
		}

		public override bool Completed
		{
			get
			{
				return false;
			}
		}

		public override bool ConfirmationPending
		{
			get
			{
				return false;
			}
		}

		public override bool Dismissed
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Empty, Unpaid and IsPayable are the status members fixed at true. The other fixed status
		/// flags are false.
		/// </summary>
		public override bool Empty
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Each sync flag compares biller.SyncStatus with one value. PaymentDisabled checks the
		/// same status, so a Locked biller also disables payment.
		/// </summary>
		public override bool Locked
		{
			get
			{
				return biller.SyncStatus == SyncStatus.Locked;
			}
		}

		public override bool Paid
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The checks run in this order: the bill's own flag, missing fuse options, a biller status
		/// of ProofsInvalid, Locked or ProofsMissing, and an empty account list; any match returns
		/// true. Example: with fuse options and a ProofsValid biller, but no option that resolved
		/// to an account, this still returns true because AvailableAccounts is empty.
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
				switch (biller.SyncStatus)
				{
					case SyncStatus.ProofsInvalid:
					case SyncStatus.Locked:
					case SyncStatus.ProofsMissing:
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
			get
			{
				return false;
			}
		}

		public override bool ProofsInvalid
		{
			get
			{
				return biller.SyncStatus == SyncStatus.ProofsInvalid;
			}
		}

		public override bool ProofsMissing
		{
			get
			{
				return biller.SyncStatus == SyncStatus.ProofsMissing;
			}
		}

		public override bool ProofsValid
		{
			get
			{
				return biller.SyncStatus == SyncStatus.ProofsValid;
			}
		}

		public override bool Scheduled
		{
			get
			{
				return false;
			}
		}

		public override bool ScheduledAutomatic
		{
			get
			{
				return false;
			}
		}

		public override bool ScheduledService
		{
			get
			{
				return false;
			}
		}

		public override bool Skipped
		{
			get
			{
				return false;
			}
		}

		public override bool Unpaid
		{
			get
			{
				return true;
			}
		}

		public override bool Undismissable
		{
			get
			{
				return false;
			}
		}

		public override bool Unskippable
		{
			get
			{
				return false;
			}
		}

		public override bool Charged
		{
			get
			{
				return false;
			}
		}

		public override bool Dropped
		{
			get
			{
				return false;
			}
		}

		public override bool PaidPaymentPending
		{
			get
			{
				return false;
			}
		}

		public override bool PaidPaymentPendingConfirmed
		{
			get
			{
				return false;
			}
		}

		public override bool Unknown
		{
			get
			{
				return false;
			}
		}

		public override bool PaidNotificationsDisabled
		{
			get
			{
				return billerAccount.PaidNotificationsDisabled;
			}
		}

		/// <summary>
		/// The last paid statement is the one with the latest due date.
		/// </summary>
		public override decimal? SuspiciousAmountDuePrevious
		{
			get
			{
				// Null when PaidBills is null or empty. When due dates tie, the stable sort keeps
				// the one listed first in PaidBills.
				return bill.PaidBills?.OrderByDescending(b => b.DueDate).FirstOrDefault()?.AmountDue;
			}
		}

		public override bool SuspiciousAmountDue
		{
			get
			{
				// False whenever either side is null. Example: AmountDue 80 against a latest paid
				// AmountDue of 80 gives true, while 80 against 75, or no paid bills at all, gives
				// false.
				return AmountDue.HasValue && AmountDue == SuspiciousAmountDuePrevious;
			}
		}

		public override decimal? BalanceAvailable
		{
			get
			{
				// All three balance members go through GetBalance, so each of them is null when no
				// balance matches.
				return GetBalance()?.Available;
			}
		}

		public override decimal? BalanceOutstanding
		{
			get
			{
				return GetBalance()?.Outstanding;
			}
		}

		public override DateTime? BalanceSynced
		{
			get
			{
				return GetBalance()?.Synced;
			}
		}

		public override CardType VirtualCardType
		{
			get
			{
				return CardType.None;
			}
		}

		/// <summary>
		/// The biller's balance for the bill's sub-service, or its first balance when the bill
		/// names none.
		/// </summary>
		Balance GetBalance()
		{
			// When a SubServiceId is set and no balance carries it, null is returned rather than
			// falling back to the first balance.
			if (String.IsNullOrEmpty(bill.SubServiceId))
			{
				return biller.Balances.FirstOrDefault();
			}
			return biller.Balances.FirstOrDefault(b => b.SubServiceId == bill.SubServiceId);
		}

		public override decimal? AmountDue
		{
			get
			{
				// Only a positive remaining amount counts as due. Example: a RemainingAmountDue of
				// 0 or -5 yields null, which also makes DueDate null and SuspiciousAmountDue
				// false.
				decimal? amount = bill.RemainingAmountDue;
				if (amount.HasValue && amount.Value > 0)
				{
					return amount;
				}
				return null;
			}
		}

		public override decimal? AmountPaid
		{
			get
			{
				return null;
			}
		}

		public override decimal? AmountPaidIncludingFees
		{
			get
			{
				return null;
			}
		}

		public override decimal? MinimumDue
		{
			get
			{
				// Passes the remaining minimum through as is, so zero or negative values are
				// returned, unlike in AmountDue.
				return bill.RemainingMinimumDue;
			}
		}

		public override decimal? MinimumPaymentAmount
		{
			get
			{
				if (fuseOptions != null)
				{
					// MinimumAllowed is a string. Any value decimal.TryParse rejects under the
					// current culture yields null, the same as having no fuse options.
					if (decimal.TryParse(fuseOptions.SupportedAmounts.MinimumAllowed, out decimal amount))
					{
						return amount;
					}
				}
				return null;
			}
		}

		public override decimal? HardMaximumPaymentAmount
		{
			get
			{
				return bill.HardMaximumPaymentAmount;
			}
		}

		public override decimal? PastDueAmount
		{
			get
			{
				return null;
			}
		}

		public override decimal? PlannedAmount
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// The remaining-due members return null here; the bill's remaining values are exposed
		/// through AmountDue and MinimumDue instead.
		/// </summary>
		public override decimal? RemainingAmountDue
		{
			get
			{
				return null;
			}
		}

		public override decimal? RemainingMinimumDue
		{
			get
			{
				return null;
			}
		}

		public override DocumentCollection Documents
		{
			get
			{
				return null;
			}
		}

		public override string ConfirmationNumber
		{
			get
			{
				return null;
			}
		}

		public override DateTime? DismissedDate
		{
			get
			{
				return null;
			}
		}

		public override DateTime? DueDate
		{
			get
			{
				// A due date is reported only when it is set and a positive amount remains. A bill
				// with a date but nothing left to pay yields null.
				DateTime date = bill.DueDate;
				if (date.IsEmpty())
				{
					return null;
				}
				if (AmountDue == null)
				{
					return null;
				}
				return date;
			}
		}

		public override DateTime? HardMaximumPaymentDate
		{
			get
			{
				// The latest allowed payment date is the bill's HardMaximumPaymentDate, which
				// PopulateDates also reads.
				return bill.HardMaximumPaymentDate;
			}
		}

		public override DateTime? PaidDate
		{
			get
			{
				return null;
			}
		}

		public override bool PastDue
		{
			get
			{
				return false;
			}
		}

		public override PaymentDeadline PaymentDeadline
		{
			get
			{
				// The deadline kind comes from the fuse options, while PaymentDeadlineTime below
				// comes from the bill.
				if (fuseOptions != null)
				{
					return fuseOptions.SupportedDates.Deadline;
				}
				return PaymentDeadline.None;
			}
		}

		public override DateTime? PaymentDeadlineTime
		{
			get
			{
				return bill.PaymentDeadlineTime;
			}
		}

		public override DateTime? PlannedDate
		{
			get
			{
				return null;
			}
		}

		public override DateTime? ScheduledDate
		{
			get
			{
				return null;
			}
		}

		public override decimal? FeesPaid
		{
			get
			{
				return null;
			}
		}

		public override bool PaperlessEnabled
		{
			get
			{
				return (options != null) ? options.PaperlessEnabled : false;
			}
		}

		public override bool PaperlessRequired
		{
			get
			{
				return (options != null) ? options.PaperlessRequired : false;
			}
		}

		public override BillPaidVia PaidVia
		{
			get
			{
				return BillPaidVia.Unknown;
			}
		}

		public override string PaidWith
		{
			get
			{
				return null;
			}
		}

		public override bool PaymentConfirmationAvailable
		{
			get
			{
				return false;
			}
		}

		public override bool PaymentConfirmationRequested
		{
			get
			{
				return false;
			}
		}

		public override List<BillPayment> Payments
		{
			get
			{
				return bill.Payments;
			}
		}

		public override bool IsPayable
		{
			get
			{
				return true;
			}
		}

		public override bool LessThanDuePaymentAmountDisabled
		{
			get
			{
				// Inverts the allowed flag, so missing fuse options report nothing disabled.
				// Example: IsLessThanDueAllowed false gives true here, and the same logic applies
				// to the more-than-due flag below.
				return (fuseOptions != null) ? !fuseOptions.SupportedAmounts.IsLessThanDueAllowed : false;
			}
		}

		public override bool MoreThanDuePaymentAmountDisabled
		{
			get
			{
				return (fuseOptions != null) ? !fuseOptions.SupportedAmounts.IsMoreThanDueAllowed : false;
			}
		}

		public override bool OutOfBandPaymentDisabled
		{
			get
			{
				return false;
			}
		}

		public override bool VirtualBankUsed
		{
			get
			{
				return false;
			}
		}

		public override string VirtualBankRoutingNumber
		{
			get
			{
				return null;
			}
		}

		public override string VirtualBankAccountNumber
		{
			get
			{
				return null;
			}
		}

		public override AccountSubtype VirtualBankSubtype
		{
			get
			{
				return AccountSubtype.None;
			}
		}

		public override string VirtualBankHelpTopicId
		{
			get
			{
				return null;
			}
		}

		public override string VirtualBankText
		{
			get
			{
				return null;
			}
		}

		public override bool VirtualCardUsed
		{
			get
			{
				return false;
			}
		}

		public override string VirtualCardNumber
		{
			get
			{
				return null;
			}
		}

		public override AccountSubtype VirtualCardSubtype
		{
			get
			{
				return AccountSubtype.None;
			}
		}

		public override string VirtualCardHelpTopicId
		{
			get
			{
				return null;
			}
		}

		public override string VirtualCardText
		{
			get
			{
				return null;
			}
		}

		public override bool HasBillerIssue
		{
			get
			{
				return billerIssue != null;
			}
		}

		public override string BillerIssueId
		{
			get
			{
				// Each issue accessor checks HasBillerIssue first and returns null when no issue
				// was supplied.
				return (HasBillerIssue) ? billerIssue.Id : null;
			}
		}

		public override string BillerIssueBillNotice
		{
			get
			{
				return (HasBillerIssue) ? billerIssue.BillNotice : null;
			}
		}

		public override string BillerIssueBillUrl
		{
			get
			{
				return (HasBillerIssue) ? billerIssue.BillUrl : null;
			}
		}

		public override string BillerIssueContent
		{
			get
			{
				return (HasBillerIssue) ? billerIssue.Content : null;
			}
		}

		public override string BillerIssueSummary
		{
			get
			{
				return (HasBillerIssue) ? billerIssue.Summary : null;
			}
		}

		/// <summary>
		/// Detaches from the same events the constructor attached, with the same null checks. It
		/// then disposes each account entry and clears the list. A later read of AvailableAccounts
		/// gets a new empty collection.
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
			if (billerIssue != null)
			{
				billerIssue.PropertyChanged -= OnBillerIssuePropertyChanged;
			}
			if (availableAccounts != null)
			{
				foreach (PayableAccount p in availableAccounts)
				{
					p.Dispose();
				}
				availableAccounts = null;
			}
		}

		/// <summary>
		/// No default account, amount or date is chosen: each of the three GetDefault methods
		/// returns null.
		/// </summary>
		public override PayableAccount GetDefaultAccount()
		{
			return null;
		}

		public override PayableAmount GetDefaultAmount()
		{
			return null;
		}

		public override PayableDate GetDefaultDate()
		{
			return null;
		}

		/// <summary>
		/// Returns null when options is null.
		/// </summary>
		public override decimal? GetHighestPreviousAmountDue()
		{
			if (options == null)
			{
				return null;
			}
			return options.HighestPreviousAmountDue;
		}

		/// <summary>
		/// Builds entries in a fixed order, which becomes the list order: resolved account options,
		/// new options, resolved biller options, then Prism options. Account and biller options
		/// whose id resolves to nothing are dropped, while new and Prism options are always added.
		/// With options null the result is an empty collection.
		/// </summary>
		void PopulateAccounts()
		{
			// This local shadows the accounts field, which is why the lookups below use
			// this.accounts.
			var accounts = new List<PayableAccount>();
			if (options != null)
			{
				foreach (PaymentOption option in options.AccountOptions)
				{
					Account account = this.accounts.GetById(option.AccountId);
					if (account != null)
					{
						accounts.Add(new PayableAccount(bill, option, account, settings));
					}
				}
				foreach (PaymentOption option in options.NewOptions)
				{
					accounts.Add(new PayableAccount(bill, option, settings));
				}
				foreach (PaymentOption option in options.BillerOptions)
				{
					// This local shadows the biller field, so the entry is built with the option's
					// biller, not the bill's biller.
					Biller biller = billers.GetById(option.BillerId);
					if (biller != null)
					{
						accounts.Add(new PayableAccount(bill, option, biller, settings));
					}
				}
				foreach (PaymentOption option in options.PrismOptions)
				{
					// A Prism option keeps its entry even without an account. account stays null
					// when AccountId is empty or matches no account.
					Account account = null;
					if (!string.IsNullOrEmpty(option.AccountId))
					{
						account = this.accounts.FirstOrDefault(a => (a.Id == option.AccountId));
					}
					accounts.Add(new PayableAccount(bill, option, account, settings));
				}
			}
			// A new collection instance replaces the old one rather than being filled in place.
			availableAccounts = new ObservableCollection<PayableAccount>(accounts);
		}

		/// <summary>
		/// Entries are added in this order: remaining amount due, remaining minimum due, balance or
		/// capped maximum, then Other. Due values that are null or not positive are skipped.
		/// Example: remaining 120, minimum 25, balance "300" with no cap and custom amounts allowed
		/// gives 120, 25, 300 as Balance and 0 as Other.
		/// </summary>
		void PopulateAmounts()
		{
			var amounts = new List<PayableAmount>();
			if (bill.RemainingAmountDue.HasValue)
			{
				if (bill.RemainingAmountDue.Value > 0)
				{
					amounts.Add(new PayableAmount
					{
						Amount = bill.RemainingAmountDue.Value,
						Type = PayableAmountType.RemainingAmountDue
					});
				}
			}
			if (bill.RemainingMinimumDue.HasValue)
			{
				if (bill.RemainingMinimumDue.Value > 0)
				{
					amounts.Add(new PayableAmount
					{
						Amount = bill.RemainingMinimumDue.Value,
						Type = PayableAmountType.RemainingMinimumDue
					});
				}
			}
			// Balance is a string. An unparseable value adds nothing, just as missing fuse options
			// do.
			if (fuseOptions != null && decimal.TryParse(fuseOptions.SupportedAmounts.Balance, out decimal balance))
			{
				if (balance > 0)
				{
					// When HardMaximumPaymentAmount is null, the balance is offered. With a
					// cap, the lower of cap and balance is offered. Example: balance 250 with a
					// cap of 200 adds 200 as Maximum, and balance 150 with a cap of 200 adds 150
					// as Balance.
					decimal maximum = HardMaximumPaymentAmount ?? balance;
					// A cap equal to the balance is not below it, so the Balance type is used.
					// Example: cap 200 with balance 200 adds 200 as Balance.
					if (maximum < balance)
					{
						amounts.Add(new PayableAmount
						{
							Amount = maximum,
							Type = PayableAmountType.Maximum
						});
					}
					else
					{
						amounts.Add(new PayableAmount
						{
							Amount = balance,
							Type = PayableAmountType.Balance
						});
					}
				}
			}
			if (fuseOptions != null)
			{
				// Other is added with Amount 0, and only when the flag compares equal to true.
				if (fuseOptions.SupportedAmounts.IsCustomAllowed == true)
				{
					amounts.Add(new PayableAmount
					{
						Amount = 0,
						Type = PayableAmountType.Other
					});
				}
			}
			availableAmounts = new ObservableCollection<PayableAmount>(amounts);
		}

		/// <summary>
		/// Today is always the first entry. More entries need a set due date and a positive
		/// remaining amount or minimum; otherwise the list holds Today alone.
		/// </summary>
		void PopulateDates()
		{
			DateTime dueDate = bill.DueDate;
			DateTime? maximumDate = bill.HardMaximumPaymentDate;
			// Taken once at construction, so the offered dates do not move forward when the day
			// changes.
			DateTime today = DateTime.Now.GetDateOf();
			var dates = new List<PayableDate>();
			dates.Add(new PayableDate { Date = today, Type = PayableDateType.Today });
			if (!dueDate.IsEmpty())
			{
				decimal? amountDue = bill.RemainingAmountDue;
				decimal? minimumDue = bill.RemainingMinimumDue;
				if ((amountDue.HasValue && amountDue.Value > 0) || (minimumDue.HasValue && minimumDue.Value > 0))
				{
					DateTime tomorrow = today.AddDays(1);
					DateTime threeDaysBefore = dueDate.GetBusinessDaysBefore(3);
					DateTime oneDayBefore = dueDate.GetBusinessDaysBefore(1);
					// When IsNowOrSoon holds, only Tomorrow and Other are added, and neither is
					// checked against maximumDate.
					if (dueDate.IsNowOrSoon())
					{
						dates.Add(new PayableDate { Date = tomorrow, Type = PayableDateType.Tomorrow });
						dates.Add(new PayableDate { Type = PayableDateType.Other });
					}
					else
					{
						// Tomorrow is skipped on the due date itself and when it falls after the
						// hard maximum date.
						if ((today != dueDate) && (!maximumDate.HasValue || tomorrow <= maximumDate.Value))
						{
							dates.Add(new PayableDate { Date = tomorrow, Type = PayableDateType.Tomorrow });
						}
						// A before-due date is offered only if it is still in the future and not
						// already offered as Tomorrow. Example: if GetBusinessDaysBefore(3)
						// returns tomorrow's date, only the Tomorrow entry appears for that day.
						if (threeDaysBefore > today && threeDaysBefore != tomorrow)
						{
							dates.Add(new PayableDate { Date = threeDaysBefore, Type = PayableDateType.ThreeDaysBefore });
						}
						if (oneDayBefore > today && oneDayBefore != tomorrow)
						{
							dates.Add(new PayableDate { Date = oneDayBefore, Type = PayableDateType.OneDayBefore });
						}
						// Other is offered unless today is already past the hard maximum date.
						if (!maximumDate.HasValue || today <= maximumDate.Value)
						{
							dates.Add(new PayableDate { Type = PayableDateType.Other });
						}
					}
				}
			}
			availableDates = new ObservableCollection<PayableDate>(dates);
		}

		/// <summary>
		/// PopulateAccounts resolves biller options through billers, so any change to that
		/// collection rebuilds the account list just as an options change does. This subscription
		/// is made even when options is null, and the rebuild then yields an empty list again.
		/// </summary>
		void OnBillersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnOptionsChanged(sender, e);
		}

		/// <summary>
		/// Translates a bill property name into the Payable notifications that depend on it. Each
		/// case returns at once, and unlisted names are ignored.
		/// </summary>
		void OnBillPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// SuspiciousAmountDue compares AmountDue with the previous paid amount, so both
				// suspicious-amount members are raised along with AmountDue.
				case nameof(Bill.AmountDue):
					OnPropertyChanged(nameof(Payable.AmountDue));
					OnPropertyChanged(nameof(Payable.SuspiciousAmountDue));
					OnPropertyChanged(nameof(Payable.SuspiciousAmountDuePrevious));
					return;
				case nameof(Bill.AmountPaid):
					OnPropertyChanged(nameof(Payable.AmountPaid));
					return;
				case nameof(Bill.ConfirmationNumber):
					OnPropertyChanged(nameof(Payable.ConfirmationNumber));
					return;
				case nameof(Bill.Dismissed):
					OnPropertyChanged(nameof(Payable.Dismissed));
					OnPropertyChanged(nameof(Payable.PastDue));
					OnPropertyChanged(nameof(Payable.PaymentDisabled));
					OnPropertyChanged(nameof(Payable.Undismissable));
					OnPropertyChanged(nameof(Payable.Unpaid));
					return;
				case nameof(Bill.DismissedDate):
					OnPropertyChanged(nameof(Payable.DismissedDate));
					return;
				case nameof(Bill.DisplayName):
					OnPropertyChanged(nameof(Payable.DisplayName));
					return;
				case nameof(Bill.DueDate):
					OnPropertyChanged(nameof(Payable.DueDate));
					OnPropertyChanged(nameof(Payable.PastDue));
					return;
				case nameof(Bill.FeesPaid):
					OnPropertyChanged(nameof(Payable.FeesPaid));
					return;
				case nameof(Bill.Id):
					OnPropertyChanged(nameof(Payable.Id));
					return;
				case nameof(Bill.HardMaximumPaymentDate):
					OnPropertyChanged(nameof(Payable.HardMaximumPaymentDate));
					return;
				case nameof(Bill.MinimumDue):
					OnPropertyChanged(nameof(Payable.MinimumDue));
					return;
				case nameof(Bill.Notice):
					OnPropertyChanged(nameof(Payable.Notice));
					return;
				// SuspiciousAmountDuePrevious reads PaidBills, and SuspiciousAmountDue depends on
				// it, so both are raised.
				case nameof(Bill.PaidBills):
					OnPropertyChanged(nameof(Payable.SuspiciousAmountDue));
					OnPropertyChanged(nameof(Payable.SuspiciousAmountDuePrevious));
					return;
				case nameof(Bill.PaidDate):
					OnPropertyChanged(nameof(Payable.PaidDate));
					return;
				case nameof(Bill.PaidPaymentPendingConfirmed):
					OnPropertyChanged(nameof(Payable.Paid));
					OnPropertyChanged(nameof(Payable.PaidPaymentPendingConfirmed));
					OnPropertyChanged(nameof(Payable.PastDue));
					return;
				case nameof(Bill.PaidVia):
					OnPropertyChanged(nameof(Payable.PaidVia));
					return;
				case nameof(Bill.PaidWith):
					OnPropertyChanged(nameof(Payable.PaidWith));
					return;
				case nameof(Bill.PastDue):
					OnPropertyChanged(nameof(Payable.PastDueAmount));
					return;
				case nameof(Bill.PaymentConfirmationRequested):
					OnPropertyChanged(nameof(Payable.PaymentConfirmationRequested));
					return;
				case nameof(Bill.PaymentDeadline):
					OnPropertyChanged(nameof(Payable.PaymentDeadline));
					return;
				case nameof(Bill.PaymentDeadlineTime):
					OnPropertyChanged(nameof(Payable.PaymentDeadlineTime));
					return;
				case nameof(Bill.PaymentDisabled):
					OnPropertyChanged(nameof(Payable.PaymentDisabled));
					return;
				case nameof(Bill.Payments):
					OnPropertyChanged(nameof(Payable.Payments));
					return;
				case nameof(Bill.PlannedAmount):
					OnPropertyChanged(nameof(Payable.PlannedAmount));
					return;
				case nameof(Bill.PlannedDate):
					OnPropertyChanged(nameof(Payable.PlannedDate));
					return;
				case nameof(Bill.RecordId):
					OnPropertyChanged(nameof(Payable.RecordId));
					return;
				case nameof(Bill.RemainingAmountDue):
					OnPropertyChanged(nameof(Payable.RemainingAmountDue));
					return;
				case nameof(Bill.RemainingMinimumDue):
					OnPropertyChanged(nameof(Payable.RemainingMinimumDue));
					return;
				case nameof(Bill.ScheduledDate):
					OnPropertyChanged(nameof(Payable.ScheduledDate));
					return;
				case nameof(Bill.Skipped):
					OnPropertyChanged(nameof(Payable.PastDue));
					OnPropertyChanged(nameof(Payable.PaymentDisabled));
					OnPropertyChanged(nameof(Payable.Skipped));
					OnPropertyChanged(nameof(Payable.Unpaid));
					OnPropertyChanged(nameof(Payable.Unskippable));
					return;
				case nameof(Bill.Status):
					OnPropertyChanged(nameof(Payable.Charged));
					OnPropertyChanged(nameof(Payable.ConfirmationPending));
					OnPropertyChanged(nameof(Payable.Dropped));
					OnPropertyChanged(nameof(Payable.Paid));
					OnPropertyChanged(nameof(Payable.PaidPaymentPending));
					OnPropertyChanged(nameof(Payable.PastDue));
					OnPropertyChanged(nameof(Payable.PaymentConfirmationAvailable));
					OnPropertyChanged(nameof(Payable.PaymentDisabled));
					OnPropertyChanged(nameof(Payable.Processing));
					OnPropertyChanged(nameof(Payable.Scheduled));
					OnPropertyChanged(nameof(Payable.ScheduledAutomatic));
					OnPropertyChanged(nameof(Payable.ScheduledService));
					OnPropertyChanged(nameof(Payable.Undismissable));
					OnPropertyChanged(nameof(Payable.Unknown));
					OnPropertyChanged(nameof(Payable.Unpaid));
					OnPropertyChanged(nameof(Payable.Unskippable));
					return;
				case nameof(Bill.SyncStatus):
					OnPropertyChanged(nameof(Payable.Locked));
					OnPropertyChanged(nameof(Payable.PaymentDisabled));
					OnPropertyChanged(nameof(Payable.ProofsInvalid));
					OnPropertyChanged(nameof(Payable.ProofsMissing));
					OnPropertyChanged(nameof(Payable.ProofsValid));
					return;
				case nameof(Bill.VirtualBankRoutingNumber):
					OnPropertyChanged(nameof(Payable.VirtualBankRoutingNumber));
					return;
				case nameof(Bill.VirtualBankAccountNumber):
					OnPropertyChanged(nameof(Payable.VirtualBankAccountNumber));
					return;
				case nameof(Bill.VirtualBankSubtype):
					OnPropertyChanged(nameof(Payable.VirtualBankSubtype));
					return;
				case nameof(Bill.VirtualBankUsed):
					OnPropertyChanged(nameof(Payable.VirtualBankUsed));
					return;
				case nameof(Bill.VirtualCardNumber):
					OnPropertyChanged(nameof(Payable.VirtualCardNumber));
					return;
				case nameof(Bill.VirtualCardSubtype):
					OnPropertyChanged(nameof(Payable.VirtualCardSubtype));
					return;
				case nameof(Bill.VirtualCardUsed):
					OnPropertyChanged(nameof(Payable.VirtualCardUsed));
					return;
				default:
					return;
			}
		}

		void OnBillerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// All three balance members read through GetBalance, so any change to Balances
				// raises every one of them.
				case nameof(Biller.Balances):
					OnPropertyChanged(nameof(Payable.BalanceAvailable));
					OnPropertyChanged(nameof(Payable.BalanceOutstanding));
					OnPropertyChanged(nameof(Payable.BalanceSynced));
					return;
				case nameof(Biller.Category):
					OnPropertyChanged(nameof(Payable.BillerCategory));
					return;
				case nameof(Biller.DisplayName):
					OnPropertyChanged(nameof(Payable.BillerDisplayName));
					return;
				case nameof(Biller.Id):
					OnPropertyChanged(nameof(Payable.BillerId));
					return;
				case nameof(Biller.LogoId):
					OnPropertyChanged(nameof(Payable.BillerLogoId));
					return;
				default:
					return;
			}
		}

		void OnFuseOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// The amount rules are read from SupportedAmounts, which a merge replaces whole.
				case nameof(FusePaymentOptions.SupportedAmounts):
					OnPropertyChanged(nameof(Payable.LessThanDuePaymentAmountDisabled));
					OnPropertyChanged(nameof(Payable.MinimumPaymentAmount));
					OnPropertyChanged(nameof(Payable.MoreThanDuePaymentAmountDisabled));
					return;
				default:
					return;
			}
		}

		/// <summary>
		/// Forwards the three billerAccount fields this class exposes; other names are ignored.
		/// </summary>
		void OnBillerAccountPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(BillerAccount.DisplayName):
					OnPropertyChanged(nameof(Payable.BillerAccountDisplayName));
					return;
				case nameof(BillerAccount.Id):
					OnPropertyChanged(nameof(Payable.BillerAccountId));
					return;
				case nameof(BillerAccount.PaidNotificationsDisabled):
					OnPropertyChanged(nameof(Payable.PaidNotificationsDisabled));
					return;
				default:
					return;
			}
		}

		void OnPaymentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(BillPayment.AmountPaid):
					OnPropertyChanged(nameof(Payable.AmountPaid));
					return;
				case nameof(BillPayment.ConfirmationNumber):
					OnPropertyChanged(nameof(Payable.ConfirmationNumber));
					return;
				case nameof(BillPayment.PaidDate):
					OnPropertyChanged(nameof(Payable.PaidDate));
					return;
				default:
					return;
			}
		}

		/// <summary>
		/// Maps BillPayment property names to the Payable notifications of the same name; names not
		/// listed are ignored.
		/// </summary>
		void OnBillPaymentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(BillPayment.AmountPaid):
					OnPropertyChanged(nameof(Payable.AmountPaid));
					return;
				case nameof(BillPayment.ConfirmationNumber):
					OnPropertyChanged(nameof(Payable.ConfirmationNumber));
					return;
				case nameof(BillPayment.PaidDate):
					OnPropertyChanged(nameof(Payable.PaidDate));
					return;
				case nameof(BillPayment.VirtualCardNumber):
					OnPropertyChanged(nameof(Payable.VirtualCardNumber));
					return;
				case nameof(BillPayment.VirtualCardType):
					OnPropertyChanged(nameof(Payable.VirtualCardType));
					return;
				case nameof(BillPayment.VirtualCardUsed):
					OnPropertyChanged(nameof(Payable.VirtualCardUsed));
					return;
				default:
					return;
			}
		}

		void OnBillReceiptPropertyChanged(object sender, PropertyChangedEventArgs e)
		{ }

		/// <summary>
		/// The filter, out-of-band and paperless flags are forwarded here. Changes to the option
		/// lists arrive through OptionsChanged instead.
		/// </summary>
		void OnOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(BillPaymentOptions.FilteredExternalAccounts):
					OnPropertyChanged(nameof(Payable.AvailableAccountsFilteredExternal));
					return;
				case nameof(BillPaymentOptions.FilteredUnsupportedAccounts):
					OnPropertyChanged(nameof(Payable.AvailableAccountsFilteredUnsupported));
					return;
				case nameof(BillPaymentOptions.OutOfBandPaymentsDisabled):
					OnPropertyChanged(nameof(Payable.OutOfBandPaymentDisabled));
					return;
				case nameof(BillPaymentOptions.PaperlessEnabled):
					OnPropertyChanged(nameof(Payable.PaperlessEnabled));
					return;
				case nameof(BillPaymentOptions.PaperlessRequired):
					OnPropertyChanged(nameof(Payable.PaperlessRequired));
					return;
				default:
					return;
			}
		}

		/// <summary>
		/// Only BillNotice and BillUrl are forwarded; changes to Id, Content or Summary raise
		/// nothing.
		/// </summary>
		void OnBillerIssuePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(BillerIssue.BillNotice):
					OnPropertyChanged(nameof(Payable.BillerIssueBillNotice));
					return;
				case nameof(BillerIssue.BillUrl):
					OnPropertyChanged(nameof(Payable.BillerIssueBillUrl));
					return;
				default:
					return;
			}
		}

		/// <summary>
		/// Rebuilds the account list from scratch: it disposes every current entry, drops the
		/// collection and repopulates. It then raises AvailableAccounts and the flags that depend
		/// on the options or on the account count. PaymentDisabled is among them because an empty
		/// rebuilt list makes it true.
		/// </summary>
		void OnOptionsChanged(object sender, EventArgs e)
		{
			foreach (PayableAccount a in AvailableAccounts.ToArray())
			{
				a.Dispose();
			}
			availableAccounts = null;
			PopulateAccounts();
			OnPropertyChanged(nameof(Payable.AvailableAccounts));
			OnPropertyChanged(nameof(Payable.AvailableAccountsFilteredExternal));
			OnPropertyChanged(nameof(Payable.AvailableAccountsFilteredUnsupported));
			OnPropertyChanged(nameof(Payable.PaymentDisabled));
		}
	}
}
