/*
 * Static extension methods over DateTime that answer calendar questions, do business-day
 * arithmetic and render dates as relative, human-readable text. The static constructor fills a
 * holiday lookup and sets two sentinel markers, Now and Soon, plus the empty-value bounds. Most
 * predicates and formatters first pass the value through ToDisplayTime, which shifts values that
 * carry a time of day to local time and leaves date-only values alone. After that they compare the
 * result against DateTime.Today. The sentinels are checked early in most paths, so they format as
 * the Now or Soon strings rather than as real dates. Business-day methods step one day at a time
 * and rely on IsBusinessDay, which combines a weekend check with the holiday lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Prism.Models.Resources;
using Prism.Utilities;

namespace Prism.Models
{
	public static class DateTimeExtensions
	{
		// Minimum values seen accross code bases
		public static readonly DateTime DotNetMinValue;
		public static readonly DateTime DotNetMaxValue;

		// Serialized via Azure storage API
		public static readonly DateTime AzureMinValue;
		public static readonly DateTime AzureMaxValue;

		/// <summary>
		/// Sentinel markers, not real times: IsNow and IsSoon compare against them by exact tick
		/// equality, and most predicates treat them as neither past, today nor future.
		/// </summary>
		public static readonly DateTime Now;
		public static readonly DateTime Soon;

		/// <summary>
		/// Holiday lookup filled once by the static constructor; only the keys are read, through
		/// ContainsKey, and the bool values are never consulted.
		/// </summary>
		private static readonly Dictionary<DateTime, bool> Holidays = new Dictionary<DateTime, bool>();

		static DateTimeExtensions()
		{
			// This local array shadows the static field of the same name, so the loop below must
			// qualify the field with the class name to reach the dictionary.
			DateTime[] Holidays = {
				                      // New Years
				                      DateTimeUtility.CreateUtc(2012, 1, 2),
				                      DateTimeUtility.CreateUtc(2012, 1, 16),
				                      DateTimeUtility.CreateUtc(2012, 2, 20),
				                      // Memorial Day
				                      DateTimeUtility.CreateUtc(2012, 5, 28),
				                      // July 4th
				                      DateTimeUtility.CreateUtc(2012, 7, 4),
				                      // Labor Day
				                      DateTimeUtility.CreateUtc(2012, 9, 3),
				                      // Columbus Day
				                      DateTimeUtility.CreateUtc(2012, 10, 8),
				                      // Veteran's Day
				                      DateTimeUtility.CreateUtc(2012, 11, 12),
				                      DateTimeUtility.CreateUtc(2012, 11, 22),
				                      // Christmas
				                      DateTimeUtility.CreateUtc(2012, 12, 25),
				                      // New Years
				                      DateTimeUtility.CreateUtc(2013, 1, 1),
				                      // MLK
				                      DateTimeUtility.CreateUtc(2013, 1, 21),
				                      DateTimeUtility.CreateUtc(2013, 2, 18),
				                      // Memorial Day
				                      DateTimeUtility.CreateUtc(2013, 5, 27),
				                      // July 4th
				                      DateTimeUtility.CreateUtc(2013, 7, 4),
				                      // Labor Day
				                      DateTimeUtility.CreateUtc(2013, 9, 2),
				                      // Columbus Day
				                      DateTimeUtility.CreateUtc(2013, 10, 14),
				                      // Veteran's Day
				                      DateTimeUtility.CreateUtc(2013, 11, 11),
				                      DateTimeUtility.CreateUtc(2013, 11, 28),
				                      // Christmas
				                      DateTimeUtility.CreateUtc(2013, 12, 25),
				                      // New Years
				                      DateTimeUtility.CreateUtc(2014, 1, 1),
				                      // MLK
				                      DateTimeUtility.CreateUtc(2014, 1, 20),
				                      DateTimeUtility.CreateUtc(2014, 2, 17),
				                      // Memorial Day
				                      DateTimeUtility.CreateUtc(2014, 5, 26),
				                      // July 4th
				                      DateTimeUtility.CreateUtc(2014, 7, 4),
				                      // Labor Day
				                      DateTimeUtility.CreateUtc(2014, 9, 1),
				                      // Columbus Day
				                      DateTimeUtility.CreateUtc(2014, 10, 13),
				                      // Veteran's Day
				                      DateTimeUtility.CreateUtc(2014, 11, 11),
				                      DateTimeUtility.CreateUtc(2014, 11, 27),
				                      // Christmas
				                      DateTimeUtility.CreateUtc(2014, 12, 25),
				                      // New Years
				                      DateTimeUtility.CreateUtc(2015, 1, 1),
				                      // MLK
				                      DateTimeUtility.CreateUtc(2015, 1, 19),
				                      DateTimeUtility.CreateUtc(2015, 2, 16),
				                      // Memorial Day
				                      DateTimeUtility.CreateUtc(2015, 5, 25),
				                      // July 4th
				                      DateTimeUtility.CreateUtc(2015, 7, 3),
				                      // Labor Day
				                      DateTimeUtility.CreateUtc(2015, 9, 7),
				                      // Columbus Day
				                      DateTimeUtility.CreateUtc(2015, 10, 12),
				                      // Veteran's Day
				                      DateTimeUtility.CreateUtc(2015, 11, 11),
				                      DateTimeUtility.CreateUtc(2015, 11, 26),
				                      // Christmas
				                      DateTimeUtility.CreateUtc(2015, 12, 25),
				                      // New Years
				                      DateTimeUtility.CreateUtc(2016, 1, 1),
				                      // MLK
				                      DateTimeUtility.CreateUtc(2016, 1, 18),
				                      DateTimeUtility.CreateUtc(2016, 2, 15),
				                      // Memorial Day
				                      DateTimeUtility.CreateUtc(2016, 5, 30),
				                      // July 4th
				                      DateTimeUtility.CreateUtc(2016, 7, 4),
				                      // Labor Day
				                      DateTimeUtility.CreateUtc(2016, 9, 5),
				                      // Columbus Day
				                      DateTimeUtility.CreateUtc(2016, 10, 10),
				                      // Veteran's Day
				                      DateTimeUtility.CreateUtc(2016, 11, 11),
				                      DateTimeUtility.CreateUtc(2016, 11, 24),
				                      // Christmas
				                      DateTimeUtility.CreateUtc(2016, 12, 26),
				                      // New Years
				                      DateTimeUtility.CreateUtc(2017, 1, 2),
				                      // MLK
				                      DateTimeUtility.CreateUtc(2017, 1, 16),
				                      DateTimeUtility.CreateUtc(2017, 2, 20),
				                      // Memorial Day
				                      DateTimeUtility.CreateUtc(2017, 5, 29),
				                      // July 4th
				                      DateTimeUtility.CreateUtc(2017, 7, 4),
				                      // Labor Day
				                      DateTimeUtility.CreateUtc(2017, 9, 4),
				                      // Columbus Day
				                      DateTimeUtility.CreateUtc(2017, 10, 9),
				                      DateTimeUtility.CreateUtc(2017, 11, 23),
				                      // Christmas
				                      DateTimeUtility.CreateUtc(2017, 12, 25),
				                      // New Years
				                      DateTimeUtility.CreateUtc(2018, 1, 1),
				                      // MLK
				                      DateTimeUtility.CreateUtc(2018, 1, 15),
				                      DateTimeUtility.CreateUtc(2018, 2, 19),
				                      // Memorial Day
				                      DateTimeUtility.CreateUtc(2018, 5, 28),
				                      // July 4th
				                      DateTimeUtility.CreateUtc(2018, 7, 4),
				                      // Labor Day
				                      DateTimeUtility.CreateUtc(2018, 9, 3),
				                      // Columbus Day
				                      DateTimeUtility.CreateUtc(2018, 10, 8),
				                      // Veteran's Day
				                      DateTimeUtility.CreateUtc(2018, 11, 12),
				                      DateTimeUtility.CreateUtc(2018, 11, 22),
				                      // Christmas
				                      DateTimeUtility.CreateUtc(2018, 12, 25),
				                      // New Years
				                      DateTimeUtility.CreateUtc(2019, 1, 1),
				                      // MLK
				                      DateTimeUtility.CreateUtc(2019, 1, 21),
				                      DateTimeUtility.CreateUtc(2019, 2, 18),
				                      // Memorial Day
				                      DateTimeUtility.CreateUtc(2019, 5, 27),
				                      // July 4th
				                      DateTimeUtility.CreateUtc(2019, 7, 4),
				                      // Labor Day
				                      DateTimeUtility.CreateUtc(2019, 9, 2),
				                      // Columbus Day
				                      DateTimeUtility.CreateUtc(2019, 10, 14),
				                      // Veteran's Day
				                      DateTimeUtility.CreateUtc(2019, 11, 11),
				                      DateTimeUtility.CreateUtc(2019, 11, 28),
				                      // Christmas
				                      DateTimeUtility.CreateUtc(2019, 12, 25),
				                      // New Years
				                      DateTimeUtility.CreateUtc(2020, 1, 1),
				                      // MLK
				                      DateTimeUtility.CreateUtc(2020, 1, 20),
				                      DateTimeUtility.CreateUtc(2020, 2, 17),
				                      // Memorial Day
				                      DateTimeUtility.CreateUtc(2020, 5, 25),
				                      // Labor Day
				                      DateTimeUtility.CreateUtc(2020, 9, 7),
				                      // Columbus Day
				                      DateTimeUtility.CreateUtc(2020, 10, 12),
				                      // Veteran's Day
				                      DateTimeUtility.CreateUtc(2020, 11, 11),
				                      DateTimeUtility.CreateUtc(2020, 11, 26),
				                      // Christmas
				                      DateTimeUtility.CreateUtc(2020, 12, 25),
				                      // New Years
				                      DateTimeUtility.CreateUtc(2021, 1, 1),
				                      // MLK
				                      DateTimeUtility.CreateUtc(2021, 1, 18),
				                      DateTimeUtility.CreateUtc(2021, 2, 15),
				                      // Memorial Day
				                      DateTimeUtility.CreateUtc(2021, 5, 31),
				                      // July 4th
				                      DateTimeUtility.CreateUtc(2021, 7, 5),
				                      // Labor Day
				                      DateTimeUtility.CreateUtc(2021, 9, 6),
				                      // Columbus Day
				                      DateTimeUtility.CreateUtc(2021, 10, 11),
				                      // Veteran's Day
				                      DateTimeUtility.CreateUtc(2021, 11, 11),
				                      DateTimeUtility.CreateUtc(2021, 11, 25)
			                      };

			// Dictionary.Add throws on a duplicate key, which would fail the whole type
			// initializer, so each entry in the array must be distinct; dates outside the listed
			// years are never treated as holidays.
			foreach (DateTime holiday in Holidays)
				DateTimeExtensions.Holidays.Add(holiday, true);

			// Both sentinels are assigned here rather than as field initializers; all later reads
			// go through IsNow and IsSoon, which match on ticks only.
			Now = DateTimeUtility.CreateUtc(1776, 07, 04);
			Soon = DateTimeUtility.CreateUtc(1969, 07, 20);

			// The Kind is set to Utc, but DateTime.Equals compares ticks only, so IsEmpty matches
			// MinValue whatever Kind the caller's value has.
			DotNetMinValue = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);
			DotNetMaxValue = DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);

			// File time zero is the Windows file-time epoch; values read back from storage at that
			// floor are treated as empty by IsEmpty just like DateTime.MinValue.
			AzureMinValue = DateTime.FromFileTimeUtc(0);
			AzureMaxValue = DotNetMaxValue;
		}

		/// <summary>
		/// Sentinels return false here, so IsFuture, which negates this method, reports true for
		/// Now and Soon.
		/// </summary>
		public static bool IsTodayOrPast(this DateTime dateTime) {
            if (IsNowOrSoon(dateTime)) {
                return false;
            }

			// Only the calendar date after display conversion matters, so any time earlier today
			// still counts as today.
			dateTime = dateTime.ToDisplayTime();
			return (dateTime.Date <= DateTime.Today);
		}

        /// <summary>
        /// Strictly before today's local date; sentinels are excluded, which makes IsTodayOrFuture
        /// true for them.
        /// </summary>
        public static bool IsPast(this DateTime dateTime) {
            if (IsNowOrSoon(dateTime)) {
                return false;
            }

            dateTime = dateTime.ToDisplayTime();
            return (dateTime.Date < DateTime.Today);
        }

        /// <summary>
        /// Because IsPast returns false for sentinels, this returns true for them.
        /// </summary>
        public static bool IsTodayOrFuture(this DateTime dateTime) {
            return !(IsPast(dateTime));
        }

		public static bool IsFuture(this DateTime dateTime) {
			return !(IsTodayOrPast(dateTime));
		}

		/// <summary>
		/// Each half rejects the sentinels on its own, so this is false for them too.
		/// </summary>
		public static bool IsTodayOrTomorrow(this DateTime dateTime) {
			return IsToday(dateTime) || IsTomorrow(dateTime);
		}

		public static bool IsToday(this DateTime dateTime) {
            if (IsNowOrSoon(dateTime)) {
                return false;
            }

            dateTime = dateTime.ToDisplayTime();
			return (dateTime.Date == DateTime.Today);
		}

		/// <summary>
		/// The date is compared with DateTime.Today plus one day, after the same sentinel check and
		/// display conversion as IsToday.
		/// </summary>
		public static bool IsTomorrow(this DateTime dateTime) {
            if (IsNowOrSoon(dateTime)) {
                return false;
            }

			dateTime = dateTime.ToDisplayTime();
			return (dateTime.Date == DateTime.Today.AddDays(1));
		}

		public static bool IsYesterday(this DateTime dateTime) {
            if (IsNowOrSoon(dateTime)) {
                return false;
            }

			// Unlike its siblings, this converts with ToLocalTime unconditionally instead of
			// ToDisplayTime, so a date-only value is shifted as well.
			dateTime = dateTime.ToLocalTime();
			return ((dateTime.Date == DateTime.Today.AddDays(-1)));
		}

		/// <summary>
		/// DaysInMonth accounts for leap years: the 29th of February is the last day only in a leap
		/// year, and the 28th only otherwise.
		/// </summary>
		public static bool IsLastDayOfMonth(this DateTime dateTime)
		{
			int daysInMonth = DateTime.DaysInMonth(dateTime.Year, dateTime.Month);
			return (dateTime.Day == daysInMonth);
		}

		/// <summary>
		/// The time of day is ignored: the holiday lookup uses Date, and dictionary key equality
		/// compares ticks only, so the Kind does not matter either.
		/// </summary>
		public static bool IsBusinessDay(this DateTime dateTime)
		{
			if (dateTime.IsWeekendDay())
				return false;

			return !Holidays.ContainsKey(dateTime.Date);
		}

		public static bool IsWeekendDay(this DateTime dateTime)
		{
			return (dateTime.DayOfWeek == DayOfWeek.Saturday || dateTime.DayOfWeek == DayOfWeek.Sunday);
		}

        /// <summary>
        /// Sunday, Friday and Saturday return true; the other four days return false.
        /// </summary>
        public static bool IsFridayOrWeekendDay(this DateTime dateTime)
        {
            switch (dateTime.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                case DayOfWeek.Friday:
                case DayOfWeek.Saturday:
                    return true;
                default:
                    return false;
            }
        }

		/// <summary>
		/// Returns false only on Friday and Saturday; Sunday through Thursday return true.
		/// </summary>
		public static bool IsDailyErrorGenerationDay(this DateTime dateTime)
		{
			switch (dateTime.DayOfWeek) {
				case DayOfWeek.Friday:
				case DayOfWeek.Saturday:
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// Drops the time of day and rebuilds the value through CreateUtc from its year, month and
		/// day.
		/// </summary>
		public static DateTime GetDateOf(this DateTime dateTime) {
			return DateTimeUtility.CreateUtc(dateTime.Year, dateTime.Month, dateTime.Day);
		}

		/// <summary>
		/// The first day of the value's month, built through CreateUtc; used below as the month key
		/// for comparisons.
		/// </summary>
		public static DateTime GetMonthOf(this DateTime dateTime)
		{
			return DateTimeUtility.CreateUtc(dateTime.Year, dateTime.Month, 1);
		}

		/// <summary>
		/// Walks backward from dateTime itself, inclusive, and collects business days newest first.
		/// It stops when days have been found or once it passes the start of startDate's day, so
		/// fewer than days results may be returned. Zero or negative days yields an empty array.
		/// </summary>
		public static DateTime[] GetLastBusinessDays(this DateTime dateTime, int days, DateTime startDate)
		{
			var results = new List<DateTime>();

			while (results.Count < days && dateTime >= startDate.Date)
			{
				if (dateTime.IsBusinessDay())
					results.Add(dateTime);
				dateTime = dateTime.AddDays(-1);
			}

			return results.ToArray();
		}

		/// <summary>
		/// Walks forward from dateTime inclusive, so the start day is the first result when it is a
		/// business day. The time of day is carried into every result. Zero or negative days
		/// returns an empty array without looping.
		/// </summary>
		public static DateTime[] GetAllBusinessDaysAfter(this DateTime dateTime, int days)
		{
			var results = new List<DateTime>();

			while (results.Count < days)
			{
				if (dateTime.IsBusinessDay())
					results.Add(dateTime);
				dateTime = dateTime.AddDays(1);
			}

			return results.ToArray();
		}

		/// <summary>
		/// The start day itself is never counted. For example, from a Monday with days 1 the loop
		/// tries Sunday and Saturday, skips both, and stops on Friday, unless Friday is a holiday.
		/// The time of day is kept.
		/// </summary>
		public static DateTime GetBusinessDaysBefore(this DateTime dateTime, int days)
		{
			if (days <= 0)
				throw new ArgumentOutOfRangeException("days");

			while (days > 0)
			{
				dateTime = dateTime.AddDays(-1);
				if (dateTime.IsBusinessDay())
					days--;
			}

			return dateTime;
		}

		/// <summary>
		/// This mirrors GetBusinessDaysBefore going forward: from a Friday with days 1 it skips
		/// Saturday and Sunday and returns Monday, or the next business day if Monday is a holiday.
		/// </summary>
		public static DateTime GetBusinessDaysAfter(this DateTime dateTime, int days)
		{
			if (days <= 0)
				throw new ArgumentOutOfRangeException("days");

			while (days > 0)
			{
				dateTime = dateTime.AddDays(1);
				if (dateTime.IsBusinessDay())
					days--;
			}

			return dateTime;
		}

		/// <summary>
		/// Reports whether dateTimeFuture's date is reached within days business days after
		/// dateTime. Non-business days are stepped over without using up the budget, so from a
		/// Friday with days 1 a Monday target is reached. With days 0 only the same date matches.
		/// </summary>
		public static bool IsBusinessDaysAfter(this DateTime dateTime, DateTime dateTimeFuture, int days)
		{
			if (days < 0)
				throw new ArgumentOutOfRangeException("days");

			if (dateTime.Date == dateTimeFuture.Date)
				return true;

			while (days > 0)
			{
				dateTime = dateTime.AddDays(1);
				// The target date is checked before the budget is charged, so landing on it on the
				// last allowed business day still counts.
				if (dateTime.Date == dateTimeFuture.Date)
					return true;

				if (dateTime.IsBusinessDay())
					days--;
			}

			return false;
		}

		public static bool IsHoliday(this DateTime dateTime)
		{
			return Holidays.ContainsKey(dateTime.Date);
		}

		/// <summary>
		/// Equals compares ticks only, so this matches the sentinel's exact tick value regardless
		/// of Kind; a value that differs by any time of day does not match.
		/// </summary>
		public static bool IsNow (this DateTime dateTime) {
			return Now.Equals(dateTime);
		}

		public static bool IsSoon(this DateTime dateTime) {
			return Soon.Equals(dateTime);
		}

		public static bool IsNowOrSoon(this DateTime dateTime) {
			return IsNow(dateTime) || IsSoon(dateTime);
		}

		public static bool IsWithin(this DateTime dateTime, TimeSpan ts)
		{
			// The subtraction ignores Kind, so a local-kind value is treated as if it were UTC.
			// Any future value gives a negative span, which is below any positive ts, so it
			// returns true.
			return (DateTime.UtcNow - dateTime) < ts;
		}

		public static string ToShortDateString(this DateTime dateTime) {
            // Empty values, either MinValue or the file-time floor, format as an empty string;
            // everything else uses the current culture's short date pattern without display
            // conversion.
            return dateTime.IsEmpty() ? string.Empty : dateTime.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
		}

		/// <summary>
		/// The checks run in a fixed order: empty gives an empty string, then the Now sentinel
		/// gives "Now", then Soon gives "Soon", and only a real date is formatted.
		/// </summary>
		public static string ToShortDueDateString(this DateTime dateTime) {
			if (dateTime.IsEmpty()) {
				return string.Empty;
			}

			if (dateTime.IsNow()) {
				return "Now";
			}

			return dateTime.IsSoon() ? "Soon" : dateTime.ToShortDateString();
		}

		/// <summary>
		/// A value exactly at midnight is taken as a date-only value and left as is. Any other
		/// value goes through ToLocalTime, which converts Utc and Unspecified values and leaves
		/// Local ones unchanged.
		/// </summary>
		public static DateTime ToDisplayTime(this DateTime dateTime) {
			if (dateTime.Date != dateTime) {
				dateTime = dateTime.ToLocalTime();
			}
			return dateTime;
		}

		public static string ToShortMonthYearString(this DateTime dateTime) {
			dateTime = dateTime.ToDisplayTime();
			return dateTime.ToString("MM/yy");
		}

        /// <summary>
        /// Two representations count as empty: the .NET minimum and the file-time epoch. Both are
        /// compared by ticks, so the Kind of the argument is irrelevant.
        /// </summary>
        public static bool IsEmpty(this DateTime dateTime) {
            return DotNetMinValue.Equals(dateTime) || AzureMinValue.Equals(dateTime);
        }

        /// <summary>
        /// A null nullable is empty as well, so callers can test missing and floor values in one
        /// call.
        /// </summary>
        public static bool IsEmpty(this DateTime? dateTime) {
            return !dateTime.HasValue || dateTime.Value.IsEmpty();
        }

        public static string ToShortDayString(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();
            return dateTime.ToString("ddd");
        }

        /// <summary>
        /// Formats relative to the machine's current local date and the default day format.
        /// </summary>
        public static string ToDaysString(this DateTime dateTime) {
            return ToDaysString(dateTime, DateTime.Today);
        }

        public static string ToDaysString(this DateTime dateTime, DateTime start) {
            return dateTime.ToDaysStringFormat(start, Strings.DayFormat);
        }

        public static string ToDaysStringFormat(this DateTime dateTime, string dayFormat) {
            return dateTime.ToDaysStringFormat(DateTime.Today, dayFormat);
        }

        /// <summary>
        /// Steps in order: sentinel markers, today, tomorrow, yesterday, and then within three days
        /// either side the caller's dayFormat. Within 44 days it gives a count of days until or
        /// ago. Beyond that ToMonthsString takes over, and that method measures from
        /// DateTime.Today, not from start.
        /// </summary>
        public static string ToDaysStringFormat(this DateTime dateTime, DateTime start, string dayFormat) {
            dateTime = dateTime.ToDisplayTime();

            DateTime given = dateTime.Date;
            DateTime today = start.Date;

            if (given.IsNow()) {
                return Strings.Now;
            }

            if (given.IsSoon()) {
                return Strings.Soon;
            }

            if (today.Equals(given)) {
                return Strings.Today;
            }

            // Tomorrow
            if (today.AddDays(1).Equals(given)) {
                return Strings.Tomorrow;
            }

            // Yesterday
            if (today.AddDays(-1).Equals(given)) {
                return Strings.Yesterday;
            }

            // Both operands are whole dates, so TotalDays is already integral and the rounding
            // only converts it to int; for example a date ten days back gives -10.
            int days = RoundTowardZero((given - today).TotalDays);

            // Ordinal dates
            if (Math.Abs(days) < 4) {
                // Reached only for a distance of two or three days, since zero and one day were
                // handled above; the display-converted value is passed so the format can use its
                // weekday or time.
                return string.Format(dayFormat, dateTime);
            }

            // Week Day + Frequent dates
            if (Math.Abs(days) < 45) {
                if (days >= 0) {
                    return string.Format(Strings.DaysUntilFormat, days);
                }

                // The sign is flipped so the ago format gets a positive count: -10 becomes "10" in
                // DaysAgoFormat.
                days *= -1;
                return string.Format(Strings.DaysAgoFormat, days);
            }
            // Month dates - Far out from this point
            return ToMonthsString(dateTime);
        }

		/// <summary>
		/// Compares month keys from GetMonthOf, so only year and month matter: the same month, one
		/// month ahead and one month back get fixed strings, and anything else gets a signed month
		/// count.
		/// </summary>
		public static string ToMonthsString(this DateTime dateTime) {
			dateTime = dateTime.ToDisplayTime();

			DateTime month  = GetMonthOf(DateTime.Today);
			DateTime other = GetMonthOf(dateTime);

			if (month.Equals(other))
			{
				return Strings.ThisMonth;
			}

			DateTime nextMonth = month.AddMonths(1);

			if (nextMonth.Equals(other))
			{
				return Strings.NextMonth;
			}

			DateTime lastMonth = month.AddMonths(-1);

			if (lastMonth.Equals(other))
			{
				return Strings.LastMonth;
			}

			// Calculate the month difference between the months.
			int months = other.Month - month.Month + 12 * (other.Year - month.Year);

			if (months >= 0)
			{
				return string.Format(Strings.MonthsUntilFormat, months);
			}

			months *= -1;
            return string.Format(Strings.MonthsAgoFormat, months);
		}

		/// <summary>
		/// Only the exact strings "Next Month" and "This Month" are accepted, and any other value,
		/// null included, throws. The result is a midnight value with Unspecified kind.
		/// </summary>
		public static DateTime GetLastOfMonth(this DateTime dateTime, string thisOrNext) {
			if (thisOrNext == "Next Month") {
				DateTime monthOf = new DateTime(dateTime.Year, dateTime.Month, 1);
				// Going two months past the first and then back one day gives the last day of the
				// following month: from any day of month 1 this is the first of month 3 less a
				// day, which is the end of month 2.
				monthOf = monthOf.AddMonths(2);
				return monthOf.AddDays(-1);
			}

			if (thisOrNext == "This Month") {
				DateTime monthOf = new DateTime(dateTime.Year, dateTime.Month, 1);
				monthOf = monthOf.AddMonths(1);
				return monthOf.AddDays(-1);
			}

			throw new Exception("Unknown parameter: " + thisOrNext);
		}

		/// <summary>
		/// Uses the same two accepted strings as GetLastOfMonth; the result is the first of this or
		/// the following month at midnight with Unspecified kind.
		/// </summary>
		public static DateTime GetFirstOfMonth(this DateTime dateTime, string thisOrNext) {
			if (thisOrNext == "Next Month") {
				DateTime dt = new DateTime(dateTime.Year, dateTime.Month, 1);
				return dt.AddMonths(1);
			}

			if (thisOrNext == "This Month") {
				return new DateTime(dateTime.Year, dateTime.Month, 1);
			}

			throw new Exception("Unknown parameter: " + thisOrNext);
		}

		public static string ToTimeString(this DateTime dateTime) {
			dateTime = dateTime.ToDisplayTime();
			// The "t" specifier uses the current culture's short time pattern, unlike
			// ToShortTimeString below, which uses a fixed pattern.
			return dateTime.ToString("t");
		}

        /// <summary>
        /// This selects how ToMinutesHoursString clamps values that lie on the unexpected side of
        /// the present time.
        /// </summary>
        private enum DateTimeDirection {
            Past,
            Future
        }

		public static string ToMinutesHoursDateFutureString(this DateTime dateTime)
		{
			return dateTime.ToMinutesHoursDateString(DateTimeDirection.Future);
		}

        public static string ToMinutesHoursDatePastString(this DateTime dateTime) {
            return dateTime.ToMinutesHoursDateString(DateTimeDirection.Past);
        }

        public static string ToMinutesHoursLongDatePastString(this DateTime dateTime) {
            return dateTime.ToMinutesHoursLongDateString(DateTimeDirection.Past);
        }

        public static string ToMinutesHoursDaysPastString(this DateTime dateTime) {
            return dateTime.ToMinutesHoursDaysString(DateTimeDirection.Past);
        }

        /// <summary>
        /// Both empty markers map to plain DateTime.MinValue, so the file-time floor comes back as
        /// the .NET minimum; any other value passes through unchanged.
        /// </summary>
        public static DateTime ToDateTime(this DateTime value)
        {
            if (value.IsEmpty())
                return DateTime.MinValue;
            return value;
        }

        /// <summary>
        /// Today's values, and any value within six hours of now even across midnight, get minutes
        /// or hours wording. Yesterday gets a part-of-day label. Everything else falls back to
        /// ToDaysString.
        /// </summary>
        private static string ToMinutesHoursDaysString(this DateTime dateTime, DateTimeDirection expected) {
            dateTime = dateTime.ToDisplayTime();

            DateTime today = DateTime.Today;
            DateTime other = dateTime.Date;

			if (today.Equals(other) || dateTime.IsNearHours()) {
                return dateTime.ToMinutesHoursString(expected);
            }

            if (today.AddDays(-1).Equals(other)) {
                return dateTime.ToYesterdayString();
            }

			return dateTime.ToDaysString();
        }

        /// <summary>
        /// This method branches the same way as ToMinutesHoursDaysString, but the final fallback is
        /// ToDateString, which gives a calendar date rather than a day count.
        /// </summary>
        private static string ToMinutesHoursDateString(this DateTime dateTime, DateTimeDirection expected)
        {
            dateTime = dateTime.ToDisplayTime();

            DateTime today = DateTime.Today;
            DateTime other = dateTime.Date;

			if (today.Equals(other) || dateTime.IsNearHours())
            {
                return dateTime.ToMinutesHoursString(expected);
            }

            if (today.AddDays(-1).Equals(other))
            {
                return dateTime.ToYesterdayString();
            }

            return dateTime.ToDateString();
        }

		/// <summary>
		/// The same branching again, with ToFullDateString as the fallback, which uses the
		/// month-name date formats.
		/// </summary>
		private static string ToMinutesHoursLongDateString(this DateTime dateTime, DateTimeDirection expected) {
			dateTime = dateTime.ToDisplayTime();

			DateTime today = DateTime.Today;
			DateTime other = dateTime.Date;

			if (today.Equals(other) || dateTime.IsNearHours()) {
				return dateTime.ToMinutesHoursString(expected);
			}

			if (today.AddDays(-1).Equals(other)) {
				return dateTime.ToYesterdayString();
			}

            return dateTime.ToFullDateString();
        }

		/// <summary>
		/// The six-hour window applies in both directions because the absolute difference from the
		/// local time now is taken.
		/// </summary>
		private static bool IsNearHours(this DateTime dateTime)
			{
				var now = DateTime.Now;
				var timeSpan = now - dateTime;
				return Math.Abs(timeSpan.TotalHours) <= 6;	
			}

        private static string ToYesterdayString(this DateTime dateTime) {
            // Uses the hour of the display-converted value: 0 to 11 is morning, 12 to 17 is
            // afternoon, and 18 to 23 is evening.
            if (dateTime.Hour < 12) {
                return Strings.YesterdayMorning;
            }

            if (dateTime.Hour < 18) {
                return Strings.YesterdayAfternoon;
            }

            return Strings.YesterdayEvening;
        }

        /// <summary>
        /// A positive diff means the value lies ahead of now. Values on the unexpected side are
        /// clamped first: any future or exact value asked for as Past reads as a moment ago, and
        /// the opposite case reads as a moment until.
        /// </summary>
        private static string ToMinutesHoursString(this DateTime dateTime, DateTimeDirection expected) {
            TimeSpan diff = dateTime - DateTime.Now;

            int seconds = RoundTowardZero(diff.TotalSeconds);

            if (seconds >= 0 && expected == DateTimeDirection.Past) {
                return Strings.MomentAgo;
            }

            if (seconds <= 0 && expected == DateTimeDirection.Future) {
                return Strings.MomentUntil;
            }

            // Past the clamps, anything under a minute either way is a moment; for example -45
            // seconds reads as a moment ago.
            if (Math.Abs(diff.TotalSeconds) < 60) {
                if (RoundTowardZero(diff.TotalSeconds) > 0) {
                    return Strings.MomentUntil;
                }

                return Strings.MomentAgo;
            }

            if (Math.Abs(diff.TotalMinutes) < 60) {
                // Truncation toward zero means -90 seconds is -1.5 minutes, which gives -1 and
                // OneMinuteAgo, while -150 seconds gives -2 and "2" in MinutesAgoFormat.
                int minutes = RoundTowardZero(diff.TotalMinutes);

                if (minutes == -1) {
                    return Strings.OneMinuteAgo;
                }

                if (minutes == 1) {
                    return Strings.OneMinuteUntil;
                }

                if (minutes >= 0) {
                    return string.Format(Strings.MinutesUntilFormat, minutes);
                }

                minutes *= -1;
                return string.Format(Strings.MinutesAgoFormat, minutes);
            }

            // Reached only when the value is an hour or more away; -5.9 hours truncates to -5 and
            // is shown as 5 hours ago.
            int hours = RoundTowardZero(diff.TotalHours);

            if (hours == -1) {
                return Strings.OneHourAgo;
            }

            if (hours == 1) {
                return Strings.OneHourUntil;
            }

            if (hours >= 0) {
                return string.Format(Strings.HoursUntilFormat, hours);
            }

            hours *= -1;
            return string.Format(Strings.HoursAgoFormat, hours);
        }

        public static string ToSimpleDateString(this DateTime dateTime) {
            return dateTime.ToSimpleDateString(DateTime.Today);
        }

        /// <summary>
        /// No display conversion is done here. The year check compares start's year with the raw
        /// value's year to choose between the short formats with and without a year.
        /// </summary>
        public static string ToSimpleDateString(this DateTime dateTime, DateTime start) {
            DateTime given = dateTime.Date;

            if (given.IsNow()) {
                return Strings.Now;
            }

            if (given.IsSoon()) {
                return Strings.Soon;
            }

            if (start.Year == dateTime.Year) {
                return string.Format(Strings.ShortDateFormat, dateTime);
            }

            return string.Format(Strings.ShortDateYearFormat, dateTime);
        }

        public static string ToDateString(this DateTime dateTime) {
            return dateTime.ToDateString(DateTime.Today);
        }

        /// <summary>
        ///   Returns a human readable string like: (Today, Tomorrow, Yesterday, July 27).  The latter two
        ///   requiring the second parameter being set.
        /// 
        ///   For example:
        ///     1. Today.ToDateString(); // Today
        ///     2. Today.AddDay(1).ToDateString(); // Tomorrow
        ///     3. Today.AddDay(-1).ToDateString(); // Yesterday
        ///     4. Today.ToDateString(Today.AddDay(1)); // Yesterday
        /// </summary>
        public static string ToDateString(this DateTime dateTime, DateTime start) {
            // Beyond the today, tomorrow and yesterday words, this uses the day format within
            // three days and otherwise the date formats with or without a year.
            return dateTime.ToDateStringFormat(start, Strings.DayFormat, Strings.DateFormat, Strings.DateYearFormat);
        }

        public static string ToFullDateString(this DateTime dateTime) {
            return dateTime.ToFullDateString(DateTime.Today);
        }

        public static string ToFullDateString(this DateTime dateTime, DateTime start) {
            return dateTime.ToDateStringFormat(start, Strings.DayFormat, Strings.DateMonthFormat, Strings.DateMonthYearFormat);
        }

        public static string ToDateStringShort(this DateTime dateTime) {
            return dateTime.ToDateStringFormat(Strings.ShortDayFormat, Strings.ShortDateFormat, Strings.ShortDateYearFormat);
        }

        public static string ToDateStringFormat(this DateTime dateTime, string dayFormat, string sameYearFormat, string differentYearFormat) {
            return dateTime.ToDateStringFormat(DateTime.Today, dayFormat, sameYearFormat, differentYearFormat);
        }

        /// <summary>
        /// Follows the same order as ToDaysStringFormat up to the three-day window. After that it
        /// chooses between the two caller formats by whether the value falls in start's year,
        /// instead of counting days.
        /// </summary>
        public static string ToDateStringFormat(this DateTime dateTime, DateTime start, string dayFormat, string sameYearFormat, string differentYearFormat)
        {
            dateTime = dateTime.ToDisplayTime();

            DateTime given = dateTime.Date;
            DateTime today = start.Date;

            // Both operands are midnight dates, so the day count is exact; it is only used once
            // the named cases above have been ruled out.
            int days = RoundTowardZero((given - today).TotalDays);

            if (given.IsNow())
            {
                return Strings.Now;
            }

            if (given.IsSoon())
            {
                return Strings.Soon;
            }

            if (today.Equals(given))
            {
                return Strings.Today;
            }

            // Tomorrow
            if (today.AddDays(1).Equals(given))
            {
                return Strings.Tomorrow;
            }

            // Yesterday
            if (today.AddDays(-1).Equals(given))
            {
                return Strings.Yesterday;
            }

            // Ordinal dates
            if (Math.Abs(days) < 4)
            {
                return string.Format(dayFormat, dateTime);
            }

            // today here is start's date, so with an explicit start the year comparison is against
            // that date's year rather than the current year.
            if (today.Year == given.Year)
            {
                return string.Format(sameYearFormat, dateTime);
            }

            return string.Format(differentYearFormat, dateTime);
        }

        public static string ToShortMonthString(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();

            // When the abbreviated name differs from the full name, for example "Jan" against
            // "January" in English, MonthAbbreviation is applied to the abbreviation. A month
            // whose short and full names match, such as "May", is returned bare.
            string full  = dateTime.ToString("MMMM");
            string month = dateTime.ToString("MMM");

            if (full != month) {
                month = string.Format(Strings.MonthAbbreviation, month);
            }

            return month;
        }

        public static string ToLongMonthString(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();
            return dateTime.ToString("MMMM");
        }

        public static string ToLongYearString(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();
            return dateTime.ToString("yyyy");
        }

        public static string ToLongMonthYearString(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();
            return dateTime.ToString("MMMM yyyy");
        }

		/// <summary>
		/// One millisecond before the start of the following month, built from the GetMonthOf month
		/// key.
		/// </summary>
		public static DateTime GetEndOfMonth(this DateTime dateTime)
		{
			var nextMonth = dateTime.GetMonthOf().AddMonths(1);
			return nextMonth.AddMilliseconds(-1);
		}

		public static DateTime GetStartOfMonth(this DateTime dateTime)
		{
			// The first of the month at midnight, built with the plain constructor rather than
			// CreateUtc, so its Kind is Unspecified.
			return new DateTime(dateTime.Year, dateTime.Month, 1);
		}

        /// <summary>
        /// Both ends of a month lie in the same year, so their week-of-year numbers can be
        /// subtracted directly. For example, a 31-day month that starts on a Saturday has its 1st
        /// in week w and its 31st, a Monday, in week w+5, which gives 6 weeks.
        /// </summary>
        public static int GetWeeksInMonth(this DateTime dateTime) {
            Calendar calendar = CultureInfo.CurrentCulture.Calendar;
            dateTime = dateTime.ToDisplayTime();

            // Start of the month
            DateTime startOfMonth    = dateTime.GetMonthOf();
            int      startOfMonthRaw = calendar.GetWeekOfYear(startOfMonth, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);

            // End of the month
            DateTime endOfMonth    = dateTime.GetEndOfMonth();
            int      endOfMonthRaw = calendar.GetWeekOfYear(endOfMonth, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);

            // Return how many weeks the month spans.
            return endOfMonthRaw - startOfMonthRaw + 1;
        }

        public static int GetWeekInMonth(this DateTime dateTime) {
            Calendar calendar = CultureInfo.CurrentCulture.Calendar;
            dateTime = dateTime.ToDisplayTime();

            // Start of the month
            DateTime startOfMonth    = dateTime.GetMonthOf();
            int      startOfMonthRaw = calendar.GetWeekOfYear(startOfMonth, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);

            // The weeks start on Sunday with the FirstDay rule, matching GetWeeksInMonth; in the
            // month above, the 9th falls in week w+2, which gives week 3.
            int dateRaw = calendar.GetWeekOfYear(dateTime, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);

            // Return the week of the month the date falls in.
            return dateRaw - startOfMonthRaw + 1;
        }

        /// <summary>
        /// These week checks use Monday-start weeks from GetStartOfWeek, unlike the Sunday-start
        /// weeks used by the month helpers above. Last week is the seven days that end on the
        /// Sunday before this week's Monday.
        /// </summary>
        public static bool IsLastWeek(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();

            DateTime givenDate = dateTime.Date;
            DateTime lastWeekStart = DateTime.Today.GetStartOfWeek().AddDays(-7);
            DateTime lastWeekEnd = lastWeekStart.AddDays(6);

            return ((givenDate >= lastWeekStart) && (givenDate <= lastWeekEnd));
        }

        public static bool IsThisWeek(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();

            DateTime givenDate = dateTime.Date;
            DateTime thisWeekStart = DateTime.Today.GetStartOfWeek();
            DateTime thisWeekEnd = thisWeekStart.AddDays(6);

            return ((givenDate >= thisWeekStart) && (givenDate <= thisWeekEnd));
        }

        public static bool IsNextWeek(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();

            DateTime givenDate = dateTime.Date;
            // Stepping a week ahead before searching back to Monday lands on the Monday seven days
            // after this week's Monday.
            DateTime nextWeekStart = DateTime.Today.AddDays(7).GetStartOfWeek();
            DateTime nextWeekEnd = nextWeekStart.AddDays(6);

            return ((givenDate >= nextWeekStart) && (givenDate <= nextWeekEnd));
        }

		public static bool IsThisMonth(this DateTime dateTime) {
			return IsInSameMonth(dateTime, DateTime.Today);
		}

		/// <summary>
		/// Both values go through display conversion before their month and year are compared, so a
		/// UTC time near midnight on a month boundary can fall into the neighbouring month.
		/// </summary>
		public static bool IsInSameMonth(this DateTime dateTime, DateTime targetMonth) {
			dateTime = dateTime.ToDisplayTime();
			targetMonth = targetMonth.ToDisplayTime();

			return ((dateTime.Month == targetMonth.Month) && (dateTime.Year == targetMonth.Year));
		}

        public static bool IsNextMonth(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();

            // AddMonths clamps the day to the target month's length, which is harmless because
            // only the month and year are compared.
            DateTime senderMonth = DateTime.Today.AddMonths(1); // now.IsThisMonth() && IsNextMonth(senderMonth) -> True
            return ((senderMonth.Month == dateTime.Month) && (senderMonth.Year == dateTime.Year));
        }

        /// <summary>
        /// The date itself is returned when it already falls on day, so at most six days are added;
        /// the time of day is kept.
        /// </summary>
        public static DateTime GetNextDayOfWeek(this DateTime dateTime, DayOfWeek day) {
            while (dateTime.DayOfWeek != day) {
                dateTime = dateTime.AddDays(1);
            }

            return dateTime;
        }

        public static DateTime GetLastDayOfMonth(this DateTime dateTime, DayOfWeek day) {
            // Starts from the last calendar day of the month, and the loop moves back at most six
            // days to the last occurrence of day; the time is dropped and the Kind becomes
            // Unspecified.
            dateTime = new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));

            while (dateTime.DayOfWeek != day) {
                dateTime = dateTime.AddDays(-1);
            }

            return dateTime;
        }

        public static DateTime GetNthDayOfMonth(this DateTime dateTime, DayOfWeek day, int nth) {
            // nth is not range-checked: if the 1st is a Wednesday and day is Monday, the loop
            // stops on the 6th, and nth 3 gives the 20th. Too large a value runs into the next
            // month, and zero or less goes back before the 1st.
            dateTime = new DateTime(dateTime.Year, dateTime.Month, 1);

            while (dateTime.DayOfWeek != day) {
                dateTime = dateTime.AddDays(1);
            }

            // About as lame as you can get:
            //   1st Day: Date + 0
            //   2nd Day: Date + 7
            //   3rd Day: Date + 14

            return dateTime.AddDays(7 * (nth - 1));
        }

        /// <summary>
        /// Walks forward from the 1st past weekends and any listed holidays. The result is a
        /// midnight value with Unspecified kind.
        /// </summary>
        public static DateTime GetFirstBusinessDayOfMonth(this DateTime dateTime) {
            dateTime = new DateTime(dateTime.Year, dateTime.Month, 1);

            while (!dateTime.IsBusinessDay()) {
                dateTime = dateTime.AddDays(1);
            }

            return dateTime;
        }

        /// <summary>
        /// Walks back from the last calendar day of the month past weekends and listed holidays.
        /// </summary>
        public static DateTime GetLastBusinessDayOfMonth(this DateTime dateTime) {
            dateTime = new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));

            while (!dateTime.IsBusinessDay()) {
                dateTime = dateTime.AddDays(-1);
            }

            return dateTime;
        }

        /// <summary>
        /// Counts whole calendar months from the value's month up to the current month. Zero, one,
        /// and any negative count for a future month all give OneMonth. Counts up to 11 are shown
        /// as months, 12 to 23 as over a year, and beyond that as whole years by integer division,
        /// so 30 months shows 2.
        /// </summary>
        public static string GetFriendlyTimeUntilNowString(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();

            var today = DateTime.Today.GetMonthOf();

            DateTime monthDate  = dateTime.GetMonthOf();

			// Calculate the month difference between the months.
			int months = today.Month - monthDate.Month + 12 * (today.Year - monthDate.Year);

			// They might be the same month, one off, or up to a year
			if (months <= 1)
			{
                return Strings.OneMonth;
			}

            if (months < 12)
			{
                return string.Format(Strings.MonthsFormat, months);
			}

            if (months < 24)
            {
                return Strings.OverOneYear;
            }

            return string.Format(Strings.OverYearsFormat, months / 12);
        }

		/// <summary>
		/// Steps back to the most recent Monday, which is the date itself when it is a Monday; at
		/// most six steps, and the time of day is kept.
		/// </summary>
		private static DateTime GetStartOfWeek(this DateTime dateTime) {
			while (dateTime.DayOfWeek != DayOfWeek.Monday) {
				dateTime = dateTime.AddDays(-1);
			}

			return dateTime;
		}

        /// <summary>
        /// Truncates toward zero in either direction, so 2.7 gives 2 and -2.7 gives -2; callers
        /// rely on this so that partial units never round up.
        /// </summary>
        private static int RoundTowardZero(double d) {
            if (d > 0) {
                return (int)Math.Floor(d);
            }
            else if (d < 0) {
                return (int)Math.Ceiling(d);
            }

            return 0;
        }

		/// <summary>
		///  Takes a time like: Today 7:00 AM and returns June 28.
		///  If it is the Now / Soon marker it returns Now / Soon.
		/// </summary>
        public static string ToMonthDateString(this DateTime dateTime) {
            // The sentinel check runs after display conversion. A midnight sentinel is left
            // unchanged by ToDisplayTime and still matches.
            dateTime = dateTime.ToDisplayTime();

            if (dateTime.IsNowOrSoon()) {
                return dateTime.GetNowOrSoonString();
            }

            return dateTime.ToLongMonthString() + " " + dateTime.Day;
        }

        public static string ToMonthDateOrdinalString(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();

            if (dateTime.IsNowOrSoon()) {
                return dateTime.GetNowOrSoonString();
            }

            // The day number goes through ToOrdinal, and the year is appended only when the value
            // falls outside the current local year.
            string result = dateTime.ToLongMonthString() + " " + dateTime.Day.ToOrdinal();

            if (dateTime.Year != DateTime.Today.Year) {
                result += ", " + dateTime.Year;
            }

            return result;
        }

		public static string ToMonthDateOrdinalNoYearString(this DateTime dateTime) {
			dateTime = dateTime.ToDisplayTime();
			if (dateTime.IsNowOrSoon()) {
				return dateTime.GetNowOrSoonString();
			}
			// The same as ToMonthDateOrdinalString, but it never appends a year.
			return dateTime.ToLongMonthString() + " " + dateTime.Day.ToOrdinal();
		}

		public static string ToShortMonthDateOrdinalNoYearString(this DateTime dateTime) {
			dateTime = dateTime.ToDisplayTime();
			if (dateTime.IsNowOrSoon()) {
				return dateTime.GetNowOrSoonString();
			}
			// Uses the possibly abbreviated month from ToShortMonthString instead of the full
			// month name.
			return dateTime.ToShortMonthString() + " " + dateTime.Day.ToOrdinal();
		}

        public static string ToMonthDateOrdinalRelativeString(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();

            // Now and Soon are very special
            if (dateTime.IsNowOrSoon()) {
                return dateTime.GetNowOrSoonString();
            }

            // This re-enters display conversion; a value already converted to Local kind is
            // returned as is by ToLocalTime, so it is not shifted twice.
            string result = dateTime.ToMonthDateOrdinalString();
            string relative = null;
            DateTime given = dateTime.Date;

            if (given.IsToday()) {
                relative = Strings.Today.ToUpperFirst();
            }
            else if (given.IsTomorrow()) {
                relative = Strings.Tomorrow.ToUpperFirst();
            }
            else if (given.IsYesterday()) {
                relative = Strings.Yesterday.ToUpperFirst();
            }
            else {
                DateTime today = DateTime.Today;
                // Reached only two or three days either side of today, when the weekday name is
                // used; dates further away get no parenthetical suffix at all.
                int days = RoundTowardZero((given - today).TotalDays);

                // Ordinal dates
                if (Math.Abs(days) < 4) {
                    relative = dateTime.ToString("dddd");
                }
            }

            if (!string.IsNullOrEmpty(relative)) {
                result += " (";
                result += relative;
                result += ")";
            }

            return result;
        }

        public static string ToDayMonthDateOrdinalString(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();

            if (dateTime.IsNowOrSoon()) {
                return dateTime.GetNowOrSoonString();
            }

            // Full weekday name first, then the month, the ordinal day, and the year only if it
            // differs from the current year.
            string result = dateTime.ToString("dddd") + ", " + dateTime.ToLongMonthString() + " " + dateTime.Day.ToOrdinal();

            if (dateTime.Year != DateTime.Today.Year) {
                result += ", " + dateTime.Year;
            }

            return result;
        }

        public static string ToShortTimeString(this DateTime dateTime) {
            dateTime = dateTime.ToDisplayTime();
            // A fixed 12-hour pattern that does not depend on the culture's short time pattern.
            return dateTime.ToString("h:mm tt");
        }

        public static bool IsPostBillGO(this DateTime dateTime) {
            // We're at a point where new bill GO codes are delivered in batches and we're concerned about 
            // which codes were delivered for a certain patient.  The batch drops the end date so checking
            // for an existing end date is no longer going to work.  Instead we're hard-coding a date in which
            // bills after a certain date will use a new algorithm for determining their eligibility date. My
            // apologies if this causes any maintenance headaches but the cutoff date is after this method
            // is planned for deprecation.
            return dateTime >= new DateTime(2018, 10, 11);
        }

		/// <summary>
		/// The last millisecond of the day, built with the plain constructor, so Kind becomes
		/// Unspecified.
		/// </summary>
		public static DateTime GetEndOfDay(this DateTime dateTime)
		{
			return new DateTime (dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59, 999);
		}


        /// <summary>
        /// Truncate DateTime to second by zeroing out the milliseconds.
        /// </summary>
        public static DateTime TruncateToSecond(this DateTime d)
        {
            // The plain constructor also resets Kind to Unspecified, so a UTC or local value loses
            // its Kind here.
            return new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second);
        }

		/// <summary>
		/// Only called after IsNowOrSoon has matched, so any value that is not Now must be Soon.
		/// </summary>
		private static string GetNowOrSoonString(this DateTime dateTime) {
			return dateTime.IsNow() ? Strings.Now : Strings.Soon;
		}
	}
}
