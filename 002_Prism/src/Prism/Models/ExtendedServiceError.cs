/*
 * Extra error detail: requested profile fields and whether they're required, affected service ids,
 * and an error type.
 */
namespace Prism.Models
{
    public class ExtendedServiceError
    {
        public ProfileFields RequestedProfileFields { get; set; }

        public bool RequestedProfileRequired { get; set; }

        public string[] ServiceIds { get; set; }

        public ExtendedServiceErrorType Type { get; set; }
    }
}
