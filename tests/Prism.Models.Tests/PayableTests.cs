/*
 * Builds one shared bill, biller, payment options and fee setup per test instance, then checks
 * what a BillerPayable and a BillerEmptyPayable derive from them: accounts, fees, amount and date
 * choices, limits, balances and change notifications. The payables get these objects by reference,
 * so a test can change the bill, options or payment-support data after construction and watch the
 * payable react. xUnit creates a new class instance for each test, so one test's changes never
 * reach another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism;
using Prism.Models;

public class PayableTests
{
    /// <summary>
    /// Static, so it is computed once per run: thirty days after DateTime.Now passed through
    /// GetDateOf. With this spacing the first test expects ThreeDaysBefore and OneDayBefore choices
    /// as well as Today and Tomorrow.
    /// </summary>
    static readonly DateTime Due = DateTime.Now.GetDateOf().AddDays(30);

    /// <summary>
    /// The earlier paid bill, with 80 paid. It appears both in bill.PaidBills and in the bill
    /// collection, and 80 is the value the first test expects as SuspiciousAmountDuePrevious.
    /// </summary>
    readonly Bill previous = new Bill { Id = "old", Status = BillStatus.Paid, AccountId = "acc1", AmountDue = 80, MinimumDue = 20, AmountPaid = 80, DueDate = Due.AddMonths(-1), PaidDate = Due.AddMonths(-1) };
    /// <summary>
    /// 100 due and 25 minimum. The first test expects 100 as the default amount.
    /// </summary>
    readonly Bill bill = new Bill { Id = "b1", Status = BillStatus.Unpaid, AmountDue = 100, MinimumDue = 25, DueDate = Due };
    readonly Biller biller = new Biller { Id = "r1", RecordId = "rec1", SyncStatus = SyncStatus.Synced };
    readonly BillerAccount billerAccount = new BillerAccount { Id = "ba1", Name = "Home" };
    /// <summary>
    /// All option arrays start empty, and the constructor adds the single checking account option.
    /// </summary>
    readonly BillPaymentOptions options = new BillPaymentOptions { BillerOptions = new PaymentOption[0], NewOptions = new PaymentOption[0], PrismOptions = new PaymentOption[0] };
    /// <summary>
    /// MinimumAllowed is text. "5" becomes the 5m lower bound that GetMinMaxAmounts reports.
    /// </summary>
    readonly FusePaymentOptions fuse = new FusePaymentOptions
    {
        SupportedAmounts = new SupportedPaymentAmounts { MinimumAllowed = "5", IsCustomAllowed = true, IsLessThanDueAllowed = true },
        SupportedDates = new SupportedPaymentDates { Deadline = PaymentDeadline.Eastern5pm }
    };

    public PayableTests()
    {
        // The 1.5 fee applies only to Checking payments. The account is Checking, so on a 100
        // payment the fee paid is 1.5.
        var fee = new Fee { Value = 1.5m };
        fee.ApplicablePaymentTypes.Add(RecordPaymentType.Checking);
        // AccountId "acc1" must match the Account passed in NewPayable for it to appear as the
        // single available account.
        options.AccountOptions = new[] { new PaymentOption { AccountId = "acc1", Subtype = AccountSubtype.Checking, Fees = new[] { fee } } };
        bill.PaidBills = new[] { previous };
        // This 250 balance is what BalanceAvailable reports.
        biller.Balances.Add(new Balance { Id = "bal1", Available = 250m });
    }

    /// <summary>
    /// Builds a new payable over the shared fields, so changes a test makes to them afterwards stay
    /// visible to it.
    /// </summary>
    BillerPayable NewPayable() => new BillerPayable(
        new AccountCollection { new Account { Id = "acc1", Subtype = AccountSubtype.Checking } },
        new BillerCollection { biller }, biller, billerAccount, bill, new BillCollection { previous, bill },
        null, null, options, fuse, new Settings(), new DocumentCollection(), null);

    [Fact]
    public void PayScreenChoicesForOneBill()
    {
        var payable = NewPayable();

        var account = Assert.Single(payable.AvailableAccounts);
        Assert.Same(account, payable.GetDefaultAccount());
        Assert.Equal(1.5m, account.GetApplicableFee(100m).GetFeesPaid(100m));
        Assert.False(payable.PaymentDisabled);

        Assert.Equal(new[] { PayableAmountType.AmountDue, PayableAmountType.MinimumDue, PayableAmountType.Other }, payable.AvailableAmounts.Select(a => a.Type));
        Assert.Equal(100m, payable.GetDefaultAmount().Amount);
        // With no soft maximum the upper bound is decimal.MaxValue. Passing 120 caps it: (5, 120).
        Assert.Equal((5m, decimal.MaxValue), payable.GetMinMaxAmounts());
        Assert.Equal((5m, 120m), payable.GetMinMaxAmounts(softMaxAmount: 120m));

        Assert.Equal(new[] { PayableDateType.Today, PayableDateType.Tomorrow, PayableDateType.ThreeDaysBefore, PayableDateType.OneDayBefore, PayableDateType.Other },
            payable.AvailableDates.Select(d => d.Type));
        Assert.Equal(PayableDateType.Today, payable.GetDefaultDate().Type);
        Assert.Equal(PaymentDeadline.Eastern5pm, payable.PaymentDeadline);

        Assert.Equal(250m, payable.BalanceAvailable);
        // The previous bill paid 80. The current 100 due differs, so SuspiciousAmountDue is false.
        Assert.Equal(80m, payable.SuspiciousAmountDuePrevious);
        Assert.False(payable.SuspiciousAmountDue);
        // After construction, set AmountDue equal to the previous 80. SuspiciousAmountDue then
        // turns true, so the property reads the live bill on each get.
        bill.AmountDue = 80;
        Assert.True(payable.SuspiciousAmountDue);
    }

    [Fact]
    public void RaisesItsOwnPropertyNames()
    {
        var payable = NewPayable();
        // The empty payable shares the biller, bill, options and fuse data, so one change can
        // raise on both. Its events are prefixed with "empty." to tell them apart.
        var empty = new BillerEmptyPayable(new AccountCollection(), new BillerCollection { biller }, biller, billerAccount, bill, options, fuse, new Settings(), null);
        var raised = new List<string>();
        payable.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
        empty.PropertyChanged += (s, e) => raised.Add("empty." + e.PropertyName);

        // Every change comes after the handlers are subscribed. Each must surface as the payable's
        // own property name, for example options.OutOfBandPaymentsDisabled as
        // OutOfBandPaymentDisabled.
        bill.PaidWith = "acc1";
        options.FilteredExternalAccounts = true;
        options.FilteredUnsupportedAccounts = true;
        options.OutOfBandPaymentsDisabled = true;
        // Replaces the whole SupportedAmounts object instead of one field. It must still raise
        // MinimumPaymentAmount, and the new "7" reads back as 7m.
        fuse.SupportedAmounts = new SupportedPaymentAmounts { MinimumAllowed = "7" };

        Assert.Contains(nameof(Payable.PaidWith), raised);
        Assert.Contains(nameof(Payable.AvailableAccountsFilteredExternal), raised);
        Assert.Contains(nameof(Payable.AvailableAccountsFilteredUnsupported), raised);
        Assert.Contains(nameof(Payable.OutOfBandPaymentDisabled), raised);
        Assert.Contains("empty." + nameof(Payable.OutOfBandPaymentDisabled), raised);
        Assert.Contains(nameof(Payable.MinimumPaymentAmount), raised);
        Assert.Contains("empty." + nameof(Payable.MinimumPaymentAmount), raised);
        Assert.True(payable.OutOfBandPaymentDisabled);
        Assert.Equal(7m, payable.MinimumPaymentAmount);
    }

    [Fact]
    public void EmptyPayableWithoutHardMaximumsOffersTheBalanceAndLaterDates()
    {
        // The options argument is null here, so the amount and date choices come from the bill and
        // the fuse data alone.
        bill.RemainingAmountDue = 100;
        // A balance of "300" becomes a Balance amount choice of 300m. With no hard maximums there
        // is no Maximum choice and no HardMaximumPaymentDate.
        fuse.SupportedAmounts.Balance = "300";
        var empty = new BillerEmptyPayable(new AccountCollection(), new BillerCollection { biller }, biller, billerAccount, bill, null, fuse, new Settings(), null);

        Assert.Contains(empty.AvailableAmounts, a => a.Type == PayableAmountType.Balance && a.Amount == 300m);
        Assert.DoesNotContain(empty.AvailableAmounts, a => a.Type == PayableAmountType.Maximum);
        Assert.Contains(empty.AvailableDates, d => d.Type == PayableDateType.Tomorrow);
        Assert.Contains(empty.AvailableDates, d => d.Type == PayableDateType.Other);
        Assert.Null(empty.HardMaximumPaymentDate);
        Assert.False(empty.PaperlessEnabled);
    }
}
