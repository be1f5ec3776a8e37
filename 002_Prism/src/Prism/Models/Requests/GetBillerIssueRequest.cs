/*
 * Looks up a biller issue by its own id and a record id.
 */
namespace Prism.Models.Requests
{
    public class GetBillerIssueRequest
    {
        public string BillerIssueId { get; set; }
        public string RecordId { get; set; }
    }
}
