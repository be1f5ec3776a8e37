namespace Prism.Models
{
    /// <summary>
    /// Enumeration extensions to BillstubStatus to support further business logic.
    /// </summary>
    public static class BillstubStatusExtensions
    {
        /// <summary>
        /// Returns the BillStatus associated with a BillstubStatus.
        /// </summary>
        public static BillStatus ToBillStatus(this BillstubStatus status)
        {
            // Dismissed is treated as paid for the bill, and every status not listed here,
            // including Paid, Prepaid and Partial, maps to Unpaid.
            switch(status) {
            case BillstubStatus.Dismissed:
                return BillStatus.Paid;

            case BillstubStatus.Skipped:
                return BillStatus.Skipped;

            case BillstubStatus.Scheduled:
                return BillStatus.Scheduled;

            default:
                return BillStatus.Unpaid;
            }
        }
    }
}
