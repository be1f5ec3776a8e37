/*
 * Defines the abstract, read-only shape of something a user can pay, and subclasses fill it in. It
 * covers the funding account, amount and date choices with a default for each, many status flags,
 * nullable amounts and dates, payment history, virtual bank and card details, and biller issue
 * text. Every member is abstract, so the class holds no state or logic of its own. Because it
 * derives from Core.Model and implements IDisposable, subclasses can raise property change
 * notifications and must release what they hold in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Prism.Models
{
    public abstract class Payable : Core.Model, IDisposable
    {
        /// <summary>
        /// The three choice lists are ObservableCollections, so bound views see items added or
        /// removed. Each default getter near the end returns one value of the matching item type,
        /// and the subclass decides whether that value comes from these lists.
        /// </summary>
        public abstract ObservableCollection<PayableAccount> AvailableAccounts { get; }
        public abstract bool AvailableAccountsFilteredExternal { get; }
        public abstract bool AvailableAccountsFilteredUnsupported { get; }
        public abstract ObservableCollection<PayableAmount> AvailableAmounts { get; }
        public abstract ObservableCollection<PayableDate> AvailableDates { get; }
        public abstract BillerCategory BillerCategory { get; }
        public abstract string BillerDisplayName { get; }
        public abstract string BillerId { get; }
        public abstract string BillerLogoId { get; }
        public abstract string DisplayName { get; }
        public abstract bool HasPayment { get; }
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract string Notice { get; }
        public abstract string ReceiptId { get; }
        public abstract string RecordId { get; }

        public abstract string BillerAccountDisplayName { get; }
        public abstract string BillerAccountId { get; }
        public abstract string PaymentId { get; }
        public abstract bool VirtualCardPaymentAllowed { get; }

        /// <summary>
        /// These flags are independent abstract booleans and nothing here keeps them exclusive. A
        /// caller can't assume that exactly one of Paid, Unpaid, Scheduled and the rest is true, so
        /// it should test each flag it depends on.
        /// </summary>
        public abstract bool DocumentsSupported { get; }
        public abstract bool BillPaymentDisabled { get; }
        public abstract bool Completed { get; }
        public abstract bool ConfirmationPending { get; }
        public abstract bool Dismissed { get; }
        public abstract bool Empty { get; }
        public abstract bool Locked { get; }
        public abstract bool Paid { get; }
        public abstract bool PaymentDisabled { get; }
        public abstract bool Processing { get; }
        public abstract bool ProofsInvalid { get; }
        public abstract bool ProofsMissing { get; }
        public abstract bool ProofsValid { get; }
        public abstract bool Scheduled { get; }
        public abstract bool ScheduledAutomatic { get; }
        public abstract bool ScheduledService { get; }
        public abstract bool Skipped { get; }
        public abstract bool Unpaid { get; }
        public abstract bool Undismissable { get; }
        public abstract bool Unskippable { get; }
        public abstract bool Charged { get; }
        public abstract bool Dropped { get; }
        public abstract bool PaidPaymentPending { get; }
        public abstract bool PaidPaymentPendingConfirmed { get; }
        public abstract bool Unknown { get; }
        public abstract bool PaidNotificationsDisabled { get; }

        /// <summary>
        /// The amount due of the last paid bill, and whether this bill asks for that same amount
        /// again, which suggests a statement that is already paid.
        /// </summary>
        public abstract decimal? SuspiciousAmountDuePrevious { get; }
        public abstract bool SuspiciousAmountDue { get; }

        /// <summary>
        /// The biller's balance for this bill's account; null when the biller reports none.
        /// </summary>
        public abstract decimal? BalanceAvailable { get; }
        public abstract decimal? BalanceOutstanding { get; }
        public abstract DateTime? BalanceSynced { get; }

        /// <summary>
        /// Amounts are nullable, so each can be absent rather than zero. Callers must handle null
        /// before doing arithmetic, because a lifted expression such as AmountDue - AmountPaid
        /// yields null when either side is null.
        /// </summary>
        public abstract decimal? AmountDue { get; }
        public abstract decimal? AmountPaid { get; }
        public abstract decimal? AmountPaidIncludingFees { get; }
        public abstract decimal? MinimumDue { get; }
        public abstract decimal? MinimumPaymentAmount { get; }
        public abstract decimal? HardMaximumPaymentAmount { get; }
        public abstract decimal? PastDueAmount { get; }
        public abstract decimal? PlannedAmount { get; }
        public abstract decimal? RemainingAmountDue { get; }
        public abstract decimal? RemainingMinimumDue { get; }

        public abstract DocumentCollection Documents { get; }
        public abstract string ConfirmationNumber { get; }
        /// <summary>
        /// Dates are nullable, so a missing date is null rather than DateTime.MinValue. PastDue and
        /// PaymentDeadline are plain values and always carry one.
        /// </summary>
        public abstract DateTime? DismissedDate { get; }
        public abstract DateTime? DueDate { get; }
        public abstract DateTime? HardMaximumPaymentDate { get; }
        public abstract DateTime? PaidDate { get; }
        public abstract bool PastDue { get; }
        public abstract PaymentDeadline PaymentDeadline { get; }
        public abstract DateTime? PaymentDeadlineTime { get; }
        public abstract DateTime? PlannedDate { get; }
        public abstract DateTime? ScheduledDate { get; }

        public abstract decimal? FeesPaid { get; }
        public abstract bool PaperlessEnabled { get; }
        public abstract bool PaperlessRequired { get; }
        public abstract BillPaidVia PaidVia { get; }
        public abstract string PaidWith { get; }
        public abstract bool PaymentConfirmationAvailable { get; }
        public abstract bool PaymentConfirmationRequested { get; }

        /// <summary>
        /// Payments is a plain List, unlike the ObservableCollection choice lists, so changing its
        /// contents raises no collection change event for bound views.
        /// </summary>
        public abstract List<BillPayment> Payments { get; }

        public abstract bool IsPayable { get; }
        public abstract bool LessThanDuePaymentAmountDisabled { get; }
        public abstract bool MoreThanDuePaymentAmountDisabled { get; }
        public abstract bool OutOfBandPaymentDisabled { get; }

        public abstract bool VirtualBankUsed { get; }
        public abstract string VirtualBankRoutingNumber { get; }
        public abstract string VirtualBankAccountNumber { get; }
        public abstract AccountSubtype VirtualBankSubtype { get; }
        public abstract string VirtualBankHelpTopicId { get; }
        public abstract string VirtualBankText { get; }
        public abstract bool VirtualCardUsed { get; }
        public abstract string VirtualCardNumber { get; }
        public abstract CardType VirtualCardType { get; }
        public abstract AccountSubtype VirtualCardSubtype { get; }
        public abstract string VirtualCardHelpTopicId { get; }
        public abstract string VirtualCardText { get; }

        /// <summary>
        /// Nothing here ties HasBillerIssue to the issue strings below being non-null, so callers
        /// should read each of them separately.
        /// </summary>
        public abstract bool HasBillerIssue { get; }
        public abstract string BillerIssueId { get; }
        public abstract string BillerIssueBillNotice { get; }
        public abstract string BillerIssueBillUrl { get; }
        public abstract string BillerIssueContent { get; }
        public abstract string BillerIssueSummary { get; }

        /// <summary>
        /// Dispose is abstract, so each subclass decides what to release. PayableAccount, the item
        /// type of AvailableAccounts, detaches its event handlers only in its own Dispose, so
        /// whoever owns those items needs to dispose them.
        /// </summary>
        public abstract void Dispose();
        public abstract PayableAccount GetDefaultAccount();
        public abstract PayableAmount GetDefaultAmount();
        public abstract PayableDate GetDefaultDate();
        /// <summary>
        /// Returns a nullable decimal, which lets a subclass report null when there is no previous
        /// amount to give.
        /// </summary>
        public abstract decimal? GetHighestPreviousAmountDue();
    }
}
