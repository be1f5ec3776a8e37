/*
 * Checks Merge on single models and on BillCollection, the depth of Clone, the sync rule on
 * SyncStatus, and that SortedFilteredObservableCollection reports each item once through its add
 * and remove hooks. The Bills and HookedView subclasses record hook calls as "+id" or "-id", so
 * the tests can compare call sequences.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Prism.Models;

public class MergeTests
{
    class Bills : BillCollection
    {
        public readonly List<string> Hooks = new List<string>();
        protected override void OnItemAdded(Bill item) => Hooks.Add("+" + item.Id);
        protected override void OnItemRemoved(Bill item) => Hooks.Add("-" + item.Id);
    }

    /// <summary>
    /// The due date is the given day of May 2024; updated counts days from 1 January 2024, so a
    /// negative value gives an older bill than the default.
    /// </summary>
    static Bill NewBill(string id, int day, int updated = 0, decimal due = 10) =>
        new Bill { Id = id, DueDate = new DateTime(2024, 5, day), Updated = new DateTime(2024, 1, 1).AddDays(updated), AmountDue = due };

    [Fact]
    public void ModelMergeReportsRealChangesOnly()
    {
        var bill = NewBill("a", 1);
        bill.Name = "Power Co";
        var changed = new List<string>();
        bill.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

        // A clone carries no differences, so Merge reports false.
        Assert.False(bill.Merge(bill.Clone()));
        var update = bill.Clone();
        update.AmountDue = 20;
        Assert.True(bill.Merge(update));
        // Only the property whose value differs raises PropertyChanged.
        Assert.Equal(new[] { nameof(Bill.AmountDue) }, changed);
        Assert.False(new Bill().Equals(bill));

        var contact = new Contact { Type = ContactType.CallCustomerSupport, Value = "tel:+15555551234" };
        Assert.True(contact.Merge(new Contact { Type = ContactType.EmailCustomerSupport, Value = "mailto:help@example.com" }));
        // The expected display value drops the mailto: scheme from the merged value.
        Assert.Equal("help@example.com", contact.DisplayValue);
    }

    [Fact]
    public void AccountCloneKeepsItsOwnBalance()
    {
        var account = new BillerAccount { Id = "ba1" };
        account.BalanceInfo.Apr = "5%";
        var clone = account.Clone();
        clone.BalanceInfo.Apr = "9%";

        // Editing the clone's BalanceInfo must not reach the original, so Clone gives the copy its
        // own BalanceInfo.
        Assert.Equal("5%", account.BalanceInfo.Apr);
    }

    [Fact]
    public void SyncWaitsOnlyForWorkInProgressOrBadProofs()
    {
        Assert.True(SyncStatus.ProofsValid.IsSyncAllowed());
        Assert.True(SyncStatus.Synced.IsSyncAllowed());
        Assert.False(SyncStatus.ProofsInvalid.IsSyncAllowed());
    }

    [Fact]
    public void CollectionMergeAddsUpdatesRemovesAndKeepsOrder()
    {
        var bills = new Bills { NewBill("a", 1), NewBill("b", 2), NewBill("c", 3) };
        var kept = bills.GetById("b");
        bills.Hooks.Clear();
        var events = new List<NotifyCollectionChangedAction>();
        bills.CollectionChanged += (s, e) => events.Add(e.Action);

        // b is newer and now due last, c is older (ignored), a is gone, d is new.
        var changed = bills.Merge(new[] { NewBill("b", 9, updated: 1, due: 99), NewBill("c", 3, updated: -1, due: 1), NewBill("d", 4) });

        Assert.True(changed);
        // The expected order b, d, c matches due dates 9, 4, 3, from latest to earliest.
        Assert.Equal(new[] { "b", "d", "c" }, bills.Select(b => b.Id));
        // b keeps its instance while it moves to the front, and is updated in place to 99.
        Assert.Same(kept, bills[0]);
        Assert.Equal(99m, kept.AmountDue);
        // The update for c has an older Updated stamp, so its amount of 1 is ignored and 10 stays.
        Assert.Equal(10m, bills.GetById("c").AmountDue);
        // Sorting by the id letter, then minus before plus, fixes the order whatever order the
        // hooks ran in; b shows both a removal and an addition, matching its move.
        Assert.Equal(new[] { "-a", "-b", "+b", "+d" }, bills.Hooks.OrderBy(h => h[1]).ThenBy(h => h[0] == '+'));
        // Four change events, the same count as the hook calls above.
        Assert.Equal(4, events.Count);
        // Merging its own current items changes nothing and returns false.
        Assert.False(bills.Merge(bills.ToList()));
    }

    [Fact]
    public void FilteredViewCallsItsHooksOnce()
    {
        var source = new ObservableCollection<Bill> { NewBill("a", 1, due: 5), NewBill("b", 2, due: 50) };
        var view = new HookedView(source);

        // The filter keeps only AmountDue above 10, so building the view fires +b for b (50) and
        // nothing for a (5).
        Assert.Equal(new[] { "+b" }, view.Hooks);
        source.Add(NewBill("c", 3, due: 60));
        source.RemoveAt(1);
        // After c is appended, source index 1 is still b, so removing it fires -b; each hook fires
        // exactly once per item.
        Assert.Equal(new[] { "+b", "+c", "-b" }, view.Hooks);
        Assert.Equal(new[] { "c" }, view.Select(b => b.Id));
    }

    class HookedView : SortedFilteredObservableCollection<Bill>
    {
        public List<string> Hooks;
        public HookedView(ObservableCollection<Bill> source) : base(source, b => b.AmountDue > 10) { }
        /// <summary>
        /// The list is created on first use, so a hook call made during the base constructor still
        /// finds it.
        /// </summary>
        protected override void OnItemAdded(Bill item) => (Hooks ??= new List<string>()).Add("+" + item.Id);
        protected override void OnItemRemoved(Bill item) => (Hooks ??= new List<string>()).Add("-" + item.Id);
    }
}
