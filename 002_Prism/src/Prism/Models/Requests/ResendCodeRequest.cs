/*
 * Asks for a code to be sent again, using the given ResendCodeMode.
 */
namespace Prism.Models.Requests {
	public class ResendCodeRequest {
		public ResendCodeMode Mode {
			get;
			set;
		}

	}
}
