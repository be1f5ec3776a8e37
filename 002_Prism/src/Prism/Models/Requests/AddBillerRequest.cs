/*
 * Names a record and a suggestion to add, with an array of proofs.
 */
namespace Prism.Models.Requests
{
    public class AddBillerRequest
    {
        public string RecordId { get; set; }
        public string SuggestionId { get; set; }
        public string[] Proofs { get; set; }
    }
}
