/*
 * Request body carrying the one username to register.
 */
namespace Prism.Models.Requests {
	public sealed class RegisterUsernameRequest {
		public string Username {
			get;
			set;
		}
	}

}
