/*
 * Parses card-style expiration text into a month and a two-digit year and checks it against a
 * validity window. TryParse trims the input and tries three patterns in turn, and the first match
 * wins. IsExpirationDateValid converts the result with GetDateTime and compares it with a window
 * from the first day of the current month to December ten years ahead. Month and Year raise
 * property-change notifications through the Model base.
 */
using Prism.Models.Core;
using Prism.Models.Resources;
using Prism.Utilities;
using System;
using System.Text.RegularExpressions;
using TinyJson;

namespace Prism.Models
{
    public class ExpirationDate : Model
    {
        private static readonly Regex FormattedRegex;
        private static readonly Regex DoubleMonthRegex;
        private static readonly Regex SingleMonthRegex;

        private int month;
        private int year;

        static ExpirationDate()
        {
            // Accepts months 01 to 12 with a leading zero, then an optional "/" or "-", then
            // exactly two year digits; "05/27", "05-27" and "0527" all give month 5, year 27.
            FormattedRegex = new Regex(@"^((?:10|11|12)|(?:0[1-9]))[/-]?(\d\d)$");
            DoubleMonthRegex = new Regex(@"^(10|11|12)(\d\d)$");
            // Covers a single unpadded month from 2 to 9 with no separator, so "527" gives month
            // 5, year 27. A leading 1 is not accepted, and "127" matches none of the three
            // patterns.
            SingleMonthRegex = new Regex(@"^([2-9])(\d\d)$");
        }

        public ExpirationDate() { }

        public static DateTime MinExpirationDate
        {
            get
            {
                var now = DateTime.Now;
                // Uses day 1 of the current month, so a card expiring in the current month still
                // passes: GetDateTime also returns day 1, and the check is strictly less-than.
                return DateTimeUtility.CreateUtc(now.Year, now.Month, 1);
            }
        }

        public static DateTime MaxExpirationDate
        {
            // The upper bound is December 1 of the year ten years from now; because GetDateTime
            // returns day 1, a December expiry in that year is still accepted.
            get => DateTimeUtility.CreateUtc(DateTime.Now.Year + 10, 12, 1);
        }

        public int Month
        {
            get => month;
            set
            {
                if (month != value)
                {
                    month = value;
                    OnPropertyChanged(nameof(Month));
                }
            }
        }
        public int Year
        {
            get => year;
            set
            {
                if (year != value)
                {
                    year = value;
                    OnPropertyChanged(nameof(Year));
                }
            }
        }

        public DateTime GetDateTime()
        {
            // Two-digit years are read as 2000 plus the year, so 27 becomes 2027. A month outside
            // 1 to 12, which only the setter can produce, makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            return new DateTime(year + 2000, month, 1);
        }

        public string ToDisplay()
        {
            // Pads both parts to two digits, so month 5, year 7 displays as "05/07".
            return $"{month:00}/{year:00}";
        }

        public static ExpirationDate Parse(string text)
        {
            if (!TryParse(text, out var date))
                throw new ArgumentOutOfRangeException(nameof(text));
            return date;
        }

        public static bool TryParse(string text, out ExpirationDate date)
        {
            date = null;
            text = text.TrimSafe();

            if (string.IsNullOrEmpty(text))
                return false;

            var formatted = FormattedRegex.Match(text);
            if (formatted.Success)
            {
                date = new ExpirationDate
                {
                    Month = int.Parse(formatted.Groups[1].Value),
                    Year = int.Parse(formatted.Groups[2].Value)
                };
                return true;
            }

            var doubleMonth = DoubleMonthRegex.Match(text);
            if (doubleMonth.Success)
            {
                date = new ExpirationDate
                {
                    Month = int.Parse(doubleMonth.Groups[1].Value),
                    Year = int.Parse(doubleMonth.Groups[2].Value)
                };
                return true;
            }

            var singleMonth = SingleMonthRegex.Match(text);
            if (singleMonth.Success)
            {
                date = new ExpirationDate
                {
                    Month = int.Parse(singleMonth.Groups[1].Value),
                    Year = int.Parse(singleMonth.Groups[2].Value)
                };
                return true;
            }
            return false;
        }

        public static bool IsExpirationDateValid(string expirationDate, out string message)
        {
            message = null;
            ExpirationDate exp = null;
            // Any text that TryParse rejects, including malformed non-empty text, reports the
            // ExpirationDateEmpty message.
            if (!TryParse(expirationDate, out exp))
            {
                message = Strings.ExpirationDateEmpty;
                return false;
            }

            var date = exp.GetDateTime();
            if (date < MinExpirationDate)
            {
                message = Strings.ExpirationDateTooEarly(MinExpirationDate.ToShortMonthYearString());
                return false;
            }
            if (date > MaxExpirationDate)
            {
                message = Strings.ExpirationDateTooLate(MaxExpirationDate.ToShortMonthYearString());
                return false;
            }
            return true;
        }
    }
}
