/*
 * Resend request for a username reset code, with its ResendCodeMode.
 */
namespace Prism.Models.Requests {
	public class ResendUsernameResetCodeRequest {
		public ResendCodeMode Mode {
			get;
			set;
		}
	}

}
