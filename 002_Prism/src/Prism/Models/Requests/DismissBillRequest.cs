/*
 * Points at a bill through service, reminder, bill, billstub and schedule ids, plus a Skipped flag
 * that defaults to false.
 */
namespace Prism.Models.Requests
{
    public class DismissBillRequest
    {
        public string ServiceId { get; set; }
        public string ReminderId { get; set; }
        public string BillId { get; set; }
        public string BillstubId { get; set; }

        public bool Skipped { get; set; }
        public string ScheduleId { get; set; }
    }
}
