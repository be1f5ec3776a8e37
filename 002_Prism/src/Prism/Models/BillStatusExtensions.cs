/*
 * Extension methods that group BillStatus values into "paid" and "scheduled", so callers test a
 * category instead of listing statuses.
 */
namespace Prism.Models
{
    public static class BillStatusExtensions
    {
        /// <summary>
        /// Five statuses count as paid, including the hold and freeze states; any other status
        /// returns false.
        /// </summary>
        public static bool IsPaid(this BillStatus status)
        {
            switch (status)
            {
                case BillStatus.Paid:
                case BillStatus.Charged:
                case BillStatus.Hold:
                case BillStatus.FreezeCollections:
                case BillStatus.PrivateHold:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The three scheduled statuses always return true. Unpaid returns true only when
        /// bankAutomaticPayment is true. Anything else returns false.
        /// </summary>
        public static bool IsScheduled(this BillStatus status, bool bankAutomaticPayment)
        {
            switch (status)
            {
                case BillStatus.ServiceScheduled:
                case BillStatus.TransferScheduled:
                case BillStatus.PaymentScheduled:
                    return true;

                case BillStatus.Unpaid when bankAutomaticPayment: // Unpaid + AutomaticPayment is interpreted as Scheduled
                    return true;
            }

            return false;
        }
    }
}
