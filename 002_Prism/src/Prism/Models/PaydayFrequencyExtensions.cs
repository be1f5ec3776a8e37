/*
 * Tells whether a pay frequency is tied to days of the month: Semimonthly and Monthly are, while
 * Weekly, Biweekly and Custom are not.
 */
namespace Prism.Models
{
    public static class PaydayFrequencyExtensions
    {
        public static bool IsMonthBased(this PaydayFrequency frequency)
        {
            switch (frequency)
            {
                case PaydayFrequency.Semimonthly:
                case PaydayFrequency.Monthly:
                    return true;
                default:
                    return false;
            }
        }
    }
}
