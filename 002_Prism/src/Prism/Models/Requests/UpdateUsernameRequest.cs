/*
 * Carries the new username being requested.
 */
namespace Prism.Models.Requests {
	public class UpdateUsernameRequest {
		public string NewUsername {
			get;
			set;
		}
	}
}
