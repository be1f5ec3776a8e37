/*
 * Points at a record with an optional category and two flags, FromSuggested and FromSearch, which
 * are false unless set.
 */
namespace Prism.Models.Requests
{
    public class AddSuggestionRequest
    {
        public string RecordId { get; set; }
        public BillerCategory? Category { get; set; }
        public bool FromSuggested { get; set; }
        public bool FromSearch { get; set; }
    }
}
