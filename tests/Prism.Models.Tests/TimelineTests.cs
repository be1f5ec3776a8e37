/*
 * Covers three pieces: the default sort order of timeline shards by the day each one displays,
 * per-key refresh timestamps in LocalSettings with clone and merge, and membership of a user id in
 * a percentage-based user group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Models;
using Prism.Models.Utilities;

public class TimelineTests
{
    [Fact]
    public void ShardsOrderByDisplayDayWithOpenItemsCarriedToToday()
    {
        // Every shard date is relative to today, so the expected order holds whatever day the test
        // runs.
        var today = DateTime.Today;
        var shards = new List<Shard>
        {
            new Shard { Id = "unpaid", Type = ShardType.UnpaidBill, DisplayName = "Water", BillDueDate = today.AddDays(-3), BillPlannedAmount = 40 },
            new Shard { Id = "paid", Type = ShardType.PaidBill, DisplayName = "Gas", BillDueDate = today.AddDays(-5), BillPaidDate = today.AddDays(-2), BillAmountPaid = 100, BillFeesPaid = 2.5m },
            new Shard { Id = "pending", Type = ShardType.PaidPaymentPending, DisplayName = "Phone", BillDueDate = today.AddDays(-4), BillPaidDate = today.AddDays(-6) },
            new Shard { Id = "paystub", Type = ShardType.Paystub, DisplayName = "Acme", PaystubDate = today.AddDays(1), PaystubAmount = 900 },
            new Shard { Id = "confirmed", Type = ShardType.PaidPaymentPending, DisplayName = "Cable", BillPaidPaymentPendingConfirmed = true, BillDueDate = today.AddDays(-1), BillPaidDate = today.AddDays(-6) },
        };

        // Sort with no comparer uses Shard's own default comparison.
        shards.Sort();

        // The confirmed pending shard displays six days back and sorts first. The unpaid bill, due
        // three days ago, comes after the past-dated items and before tomorrow's paystub.
        Assert.Equal(new[] { "confirmed", "paid", "pending", "unpaid", "paystub" }, shards.Select(s => s.Id));
        // The paid amount includes fees: 100 + 2.5 = 102.5. Both pending shards show -1, the
        // unpaid bill shows its planned 40 and the paystub shows 900.
        Assert.Equal(new decimal?[] { -1, 102.5m, -1, 40, 900 }, shards.Select(s => s.DisplayAmount));
        // A confirmed pending payment displays its paid date (-6), while the unconfirmed one
        // displays its due date (-4).
        Assert.Equal(today.AddDays(-6), shards[0].DisplayDate);
        Assert.Equal(today.AddDays(-4), shards[2].DisplayDate);
    }

    [Fact]
    public void LocalSettingsTracksRefreshTimesPerKey()
    {
        var settings = new LocalSettings();
        var time = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // A bill without SubServiceId is keyed by the biller id "B1", and one with "s2" is keyed
        // "B1_s2".
        settings.UpdateBillerBillLastRefreshed(new[] { new Bill(), new Bill { SubServiceId = "s2" } }, "B1", time);
        // Shard ranges are keyed as four-digit year and two-digit month: 2024 and 3 give
        // "2024-03".
        settings.UpdateShardRangeLastRefreshed(new[] { new ShardRange { Year = 2024, Month = 3 } }, time);
        Assert.Equal(new[] { "B1", "B1_s2" }, settings.BillerBillsLastRefreshed.Keys.OrderBy(k => k));
        Assert.Equal(time, settings.BillShardRangeLastRefreshed["2024-03"]);

        var copy = settings.Clone();
        // Merging an identical clone reports no change.
        Assert.False(copy.Merge(settings));
        // A null time removes the "B1_s2" key. The next merge reports a change and drops that key
        // from the copy.
        settings.UpdateBillerBillLastRefreshed(new[] { new Bill { SubServiceId = "s2" } }, "B1", null);
        Assert.True(copy.Merge(settings));
        Assert.Equal(new[] { "B1" }, copy.BillerBillsLastRefreshed.Keys);
    }

    /// <summary>
    /// At 0 percent "00" is excluded, and at 100 "ff" is included. At 50, "7f" is in and "80" is
    /// out, which fixes the boundary.
    /// </summary>
    [Theory]
    [InlineData("00ab", 50, true)]
    [InlineData("7f", 50, true)]
    [InlineData("80", 50, false)]
    [InlineData("ff01", 99, false)]
    [InlineData("00", 0, false)]
    [InlineData("ff", 100, true)]
    public void UserGroups(string userId, int percentage, bool inGroup)
    {
        Assert.Equal(inGroup, UserGroupUtility.IsInUserGroup(userId, percentage));
    }
}
