/*
 * Carries the code that confirms a username registration.
 */
namespace Prism.Models.Requests {
	public class VerifyRegisterUsernameRequest {
		public string Code {
			get;
			set;
		}
	}
}
