/*
 * Request type with no properties, so there are no parameters to set.
 */
namespace Prism.Models.Requests {
	public class SyncPartnerBillerRequest {

	}
}
