/*
 * Carries a verification code to be checked.
 */
namespace Prism.Models.Requests {
	public class VerifyCodeRequest {
		public string Code {
			get;
			set;
		}
	}
}
