/*
 * A single Archive flag, which stays false unless it is set.
 */
namespace Prism.Models.Requests
{
    public class ArchivePartnerBillerRequest
    {
        public bool Archive { get; set; }
    }
}
