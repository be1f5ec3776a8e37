using System;
using System.Globalization;


namespace Prism.Utilities
{
    public static class DateTimeUtility
    {
        /// <summary>
        /// Midnight on the given day, with Kind set to Utc.
        /// </summary>
        public static DateTime CreateUtc(int year, int month, int day)
        {
            return new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
        }

        public static bool TryParseExact(string value, string format, IFormatProvider provider, out DateTime result)
        {
            return DateTime.TryParseExact(value, format, provider, DateTimeStyles.None, out result);
        }

        public static DateTime ParseExactUtc(string value, string format)
        {
            // Text without a zone marker is taken as UTC; any zone marker or offset is converted to UTC.
            return DateTime.ParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}
