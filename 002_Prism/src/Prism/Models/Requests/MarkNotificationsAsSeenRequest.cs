/*
 * Request type with no properties, so there is nothing to set on it.
 */
namespace Prism.Models.Requests {
	public class MarkNotificationsAsSeenRequest {

	}
}
