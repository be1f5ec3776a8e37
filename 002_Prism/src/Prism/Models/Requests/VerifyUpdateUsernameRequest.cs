/*
 * Carries the code that confirms a username change; the property is named ResetCode, not Code.
 */
namespace Prism.Models.Requests {
	public class VerifyUpdateUsernameRequest {
		public string ResetCode {
			get;
			set;
		}
	}
}
