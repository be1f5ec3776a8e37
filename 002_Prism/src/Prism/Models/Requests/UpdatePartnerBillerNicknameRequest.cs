/*
 * Carries the new nickname for a partner biller.
 */
namespace Prism.Models.Requests {
	public class UpdatePartnerBillerNicknameRequest {
		public string Nickname {
			get;
			set;
		}
	}
}
