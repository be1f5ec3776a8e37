/*
 * Converts between PaydayDayOfWeek and System.DayOfWeek in both directions, mapping each named day
 * to the same named day, so a round trip returns the starting value. Both methods throw
 * ArgumentOutOfRangeException for any value outside the seven named days instead of picking a
 * fallback.
 */
using System;

namespace Prism.Models
{
    public static class PaydayDayOfWeekExtensions
    {
        public static DayOfWeek ToDayOfWeek(this PaydayDayOfWeek dayOfWeek)
        {
            // The mapping goes by name, not by numeric value, so the underlying numbers of the two
            // enums do not have to line up.
            switch (dayOfWeek)
            {
                case PaydayDayOfWeek.Monday:
                    return DayOfWeek.Monday;
                case PaydayDayOfWeek.Tuesday:
                    return DayOfWeek.Tuesday;
                case PaydayDayOfWeek.Wednesday:
                    return DayOfWeek.Wednesday;
                case PaydayDayOfWeek.Thursday:
                    return DayOfWeek.Thursday;
                case PaydayDayOfWeek.Friday:
                    return DayOfWeek.Friday;
                case PaydayDayOfWeek.Saturday:
                    return DayOfWeek.Saturday;
                case PaydayDayOfWeek.Sunday:
                    return DayOfWeek.Sunday;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dayOfWeek));
            }
        }

        public static PaydayDayOfWeek ToPaydayDayOfWeek(this System.DayOfWeek dayOfWeek)
        {
            // Used to turn a DateTime's DayOfWeek back into a payday setting; an undefined
            // System.DayOfWeek value cast from an integer such as 7 throws.
            switch (dayOfWeek)
            {
                case System.DayOfWeek.Monday:
                    return PaydayDayOfWeek.Monday;
                case System.DayOfWeek.Tuesday:
                    return PaydayDayOfWeek.Tuesday;
                case System.DayOfWeek.Wednesday:
                    return PaydayDayOfWeek.Wednesday;
                case System.DayOfWeek.Thursday:
                    return PaydayDayOfWeek.Thursday;
                case System.DayOfWeek.Friday:
                    return PaydayDayOfWeek.Friday;
                case System.DayOfWeek.Saturday:
                    return PaydayDayOfWeek.Saturday;
                case System.DayOfWeek.Sunday:
                    return PaydayDayOfWeek.Sunday;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dayOfWeek));
            }
        }
    }
}
