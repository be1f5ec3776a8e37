/*
 * Asks for the current biller issue of one RecordId.
 */
namespace Prism.Models.Requests
{
    public class GetCurrentBillerIssueRequest
    {
        public string RecordId { get; set; }
    }
}
