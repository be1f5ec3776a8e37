/*
 * Identifies a bill to cancel by its ServiceId and BillId.
 */
namespace Prism.Models.Requests
{
    public class CancelBillRequest
    {
        public string ServiceId { get; set; }
        public string BillId { get; set; }
    }
}
