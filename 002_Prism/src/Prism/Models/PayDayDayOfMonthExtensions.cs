/*
 * Turns each PaydayDayOfMonth value into its localized display text from the Strings resources, so
 * the schedule choice can be shown to the user.
 */
using Prism.Models.Resources;
using System;

namespace Prism.Models
{
    public static class PayDayDayOfMonthExtensions
    {
        public static string GetDescription(this PaydayDayOfMonth dayOfMonth)
        {
            switch (dayOfMonth)
            {
                case PaydayDayOfMonth.FirstBusinessDay:
                    return Strings.DayOfMonthFirstBusinessDay;
                case PaydayDayOfMonth.LastBusinessDay:
                    return Strings.DayOfMonthLastBusinessDay;
                case PaydayDayOfMonth.FirstFriday:
                    return Strings.DayOfMonthFirstFriday;
                case PaydayDayOfMonth.LastFriday:
                    return Strings.DayOfMonthLastFriday;
                case PaydayDayOfMonth.SecondWednesday:
                    return Strings.DayOfMonthSecondWednesday;
                case PaydayDayOfMonth.ThirdWednesday:
                    return Strings.DayOfMonthThirdWednesday;
                case PaydayDayOfMonth.FourthWednesday:
                    return Strings.DayOfMonthFourthWednesday;
                case PaydayDayOfMonth.SpecificDay:
                    return Strings.DayOfMonthSpecificDay;
                // Any value outside the eight named members, such as an integer cast to the enum,
                // throws rather than returning empty text, so a member added to the enum needs its
                // own case here.
                default:
                    throw new ArgumentOutOfRangeException(nameof(dayOfMonth));
            }
        }
    }
}
