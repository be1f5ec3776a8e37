/*
 * Names a reminder, a bill and a billstub by string ids.
 */
namespace Prism.Models.Requests
{
    public class GetReminderBillsRequest
    {
        public string ReminderId { get; set; }
        public string BillId { get; set; }
        public string BillstubId { get; set; }
    }
}
