/*
 * Narrows a bill query by service, sub-service, bill and billstub ids, each a string that is null
 * when unset.
 */
namespace Prism.Models.Requests
{
    public class GetBillsRequest
    {
        public string ServiceId { get; set; }
        public string SubServiceId { get; set; }
        public string BillId { get; set; }
        public string BillstubId { get; set; }
    }
}
