/*
 * Answers one follow-up on a receipt with an array of BillReceiptFollowUpResponse entries.
 */
namespace Prism.Models.Requests
{
    public class AddReceiptFollowUpResponseRequest
    {
        public string ReceiptId { get; set; }
        public string FollowUpId { get; set; }
        public BillReceiptFollowUpResponse[] Responses { get; set; }
    }
}
