/*
 * Tests the Prism.Models formatting extensions for currency, percentages, and relative and short
 * dates, plus business-day counting over weekends and holidays and the naming of record
 * categories.
 */
using System;
using System.Globalization;
using Prism;
using Prism.Models;

public class FormattingTests
{
    /// <summary>
    /// The short form drops .00 only for whole amounts. The truncated form cuts cents and then
    /// shows thousands as K and millions as M with up to two decimals, so 1230000 gives $1.23M.
    /// </summary>
    [Theory]
    [InlineData("1234.5", "$1,234.50", "$1,234.50", "$1,234")]
    [InlineData("-5", "-$5.00", "-$5", "-$5")]
    [InlineData("1", "$1.00", "$1", "$1")]
    [InlineData("123453.46", "$123,453.46", "$123,453.46", "$123K")]
    [InlineData("1230000", "$1,230,000.00", "$1,230,000", "$1.23M")]
    public void DecimalFormatters(string value, string usd, string usdShort, string truncated)
    {
        // Invariant parsing keeps the decimal point from depending on the machine's culture.
        var d = decimal.Parse(value, CultureInfo.InvariantCulture);
        Assert.Equal(usd, d.ToCurrencyUsd());
        Assert.Equal(usdShort, d.ToCurrencyUsdShort());
        Assert.Equal(truncated, d.ToCurrencyUsdTruncated());
    }

    [Fact]
    public void PercentagesAndDollars()
    {
        Assert.Equal("12.34%", 0.12345m.ToPercentage());
        // Whole dollars are rounded, so 1234567.89 gives $1,234,568.
        Assert.Equal("$1,234,568", 1234567.89m.ToCurrencyUsdDollars());
        Assert.Equal("$100", 100.00m.ToCurrencyUsdDollars());
    }

    [Fact]
    public void DateFormatters()
    {
        // The invariant culture fixes day names and date patterns for these checks, and it stays
        // set on this thread after the test.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var start = new DateTime(2024, 3, 4);
        // 4 March 2024 is a Monday: one day on reads tomorrow, three days on names the weekday,
        // and ten days on gives a count.
        Assert.Equal("tomorrow", start.AddDays(1).ToDaysString(start));
        Assert.Equal("yesterday", start.AddDays(-1).ToDaysString(start));
        Assert.Equal("on Thursday", start.AddDays(3).ToDaysString(start));
        Assert.Equal("in 10 days", start.AddDays(10).ToDaysString(start));
        Assert.Equal("3/14", start.AddDays(10).ToSimpleDateString(start));
        Assert.Equal("03/24", start.ToShortMonthYearString());
        Assert.Equal("Now", DateTimeExtensions.Now.ToShortDueDateString());
    }

    [Fact]
    public void BusinessDaysSkipWeekendsAndListedHolidays()
    {
        // Wednesday 10 November 2021 plus one business day lands on Friday the 12th, so the 11th
        // must be a listed holiday.
        Assert.Equal(new DateTime(2021, 11, 12), new DateTime(2021, 11, 10).GetBusinessDaysAfter(1));
        Assert.Equal(new DateTime(2021, 11, 15), new DateTime(2021, 11, 12).GetBusinessDaysAfter(1));
        // From Wednesday the 24th, the 25th is a holiday and the weekend is skipped, so two
        // business days reach Friday the 26th and then Monday the 29th. Counting back from the
        // 29th gives the 24th.
        Assert.Equal(new DateTime(2021, 11, 29), new DateTime(2021, 11, 24).GetBusinessDaysAfter(2));
        Assert.Equal(new DateTime(2021, 11, 24), new DateTime(2021, 11, 29).GetBusinessDaysBefore(2));
        Assert.True(new DateTime(2021, 11, 25).IsHoliday());
        // A count of zero days is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => DateTime.Today.GetBusinessDaysAfter(0));
    }

    [Fact]
    public void SubscriptionRecordsHaveABillCategoryAndLabels()
    {
        var category = RecordCategoriesExt.ToBillerCategory(RecordCategories.None, RecordCategories2.Subscription);

        // The bill category isn't checked; the call only has to return without throwing.
        category.ToBillCategory();
        Assert.NotNull(category.ToName());
        Assert.NotNull(category.ToTitle());
    }
}
