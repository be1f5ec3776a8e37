/*
 * Carries one account identifier for accepting account terms; nothing here validates it.
 */
namespace Prism.Models.Requests
{
    public class AcceptAccountTermsRequest
    {
        public string AccountId { get; set; }
    }
}
