/*
 * Reads a PaymentDeadline as a clock hour plus a time-zone flag and formats it for display.
 * GetHour and IsLocal split each value into its hour and whether it is local or eastern, and
 * ToFriendlyString combines both with the due date to build text such as "5:00 PM EST".
 */
using Prism.Models.Resources;
using System;

namespace Prism.Models
{
    public static class PaymentDeadlineExtensions
    {
        /// <summary>
        /// Whether the deadline is in the user's local time rather than eastern time.
        /// </summary>
        /// <param name="deadline"></param>
        /// <returns>True for a local-time deadline</returns>
        public static bool IsLocal(this PaymentDeadline deadline)
        {
            switch (deadline)
            {
                case PaymentDeadline.Local3pm:
                case PaymentDeadline.Local4pm:
                case PaymentDeadline.Local5pm:
                case PaymentDeadline.Local6pm:
                case PaymentDeadline.Local7pm:
                case PaymentDeadline.Local8pm:
                case PaymentDeadline.Local9pm:
                case PaymentDeadline.Local10pm:
                case PaymentDeadline.Local11pm:
                case PaymentDeadline.Local12am:
                    return true;
                default:
                    return false;
            }
        }

        public static int GetHour(this PaymentDeadline deadline)
        {
            // The Eastern and Local variants of the same time map to one 24-hour value; midnight
            // comes back as 24, not 0, so that ToFriendlyString can subtract 12 and get 12.
            switch (deadline)
            {
                case PaymentDeadline.Eastern3pm:
                case PaymentDeadline.Local3pm:
                    return 15;
                case PaymentDeadline.Eastern4pm:
                case PaymentDeadline.Local4pm:
                    return 16;
                case PaymentDeadline.Eastern5pm:
                case PaymentDeadline.Local5pm:
                    return 17;
                case PaymentDeadline.Eastern6pm:
                case PaymentDeadline.Local6pm:
                    return 18;
                case PaymentDeadline.Eastern7pm:
                case PaymentDeadline.Local7pm:
                    return 19;
                case PaymentDeadline.Eastern8pm:
                case PaymentDeadline.Local8pm:
                    return 20;
                case PaymentDeadline.Eastern9pm:
                case PaymentDeadline.Local9pm:
                    return 21;
                case PaymentDeadline.Eastern10pm:
                case PaymentDeadline.Local10pm:
                    return 22;
                case PaymentDeadline.Eastern11pm:
                case PaymentDeadline.Local11pm:
                    return 23;
                case PaymentDeadline.Eastern12am:
                case PaymentDeadline.Local12am:
                    return 24;
                default:
                    return 0;
            }
        }

        public static string ToFriendlyString(this PaymentDeadline deadline, DateTime due)
        {
            var hour = deadline.GetHour();
            // Subtracting 12 gives the 12-hour figure because every named hour is 15 or more: 15
            // gives "3:00 PM" and 24 gives "12:00 AM".
            var text = $"{hour - 12}:00 {(hour == 24 ? "AM" : "PM")}";

            if (!deadline.IsLocal())
            {
                // Any deadline not flagged as local is labeled eastern, so Eastern5pm becomes
                // "5:00 PM EST".
                text += " EST";
            }

            // When the due date is tomorrow, the text is wrapped in the localized tomorrow format
            // instead of being returned as it is.
            if (due.IsTomorrow())
            {
                return Strings.DeadlineTomorrowFormat(text);
            }

            return text;
        }
    }
}
