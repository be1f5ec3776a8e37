/*
 * Works out the lowest and highest payment amount allowed for a payable. A caller-supplied soft
 * limit can replace the payable's own bound, but only when the payable's matching flag disables
 * paying below or above the due amount.
 */
using Prism.Models;


namespace Prism
{
    public static class PayableExtensions
    {
        public static (decimal minimumAmount, decimal maximumAmount) GetMinMaxAmounts(
            this Payable payable, decimal? softMinAmount = null, decimal? softMaxAmount = null)
        {
            decimal min = payable.MinimumPaymentAmount ?? decimal.Zero;
            decimal max = payable.HardMaximumPaymentAmount ?? decimal.MaxValue;

            decimal minAmount = 0;
            decimal maxAmount = 0;

            // The soft minimum wins only when paying less than due is disabled and a soft value is
            // passed. Otherwise the payable minimum applies, or zero when it has none. Example:
            // payable minimum 10, flag set, soft 25 gives 25; with the flag clear, it gives 10.
            if (payable.LessThanDuePaymentAmountDisabled && softMinAmount.HasValue)
            {
                minAmount = softMinAmount.Value;
            }
            else
            {
                minAmount = min;
            }

            // Same rule at the top end. With no hard maximum and no soft override in effect, the
            // upper bound is decimal.MaxValue.
            if (payable.MoreThanDuePaymentAmountDisabled && softMaxAmount.HasValue)
            {
                maxAmount = softMaxAmount.Value;
            }
            else
            {
                maxAmount = max;
            }

            return (minAmount, maxAmount);
        }
    }
}
