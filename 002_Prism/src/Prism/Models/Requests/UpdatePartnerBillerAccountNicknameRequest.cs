/*
 * Carries the new nickname for a partner biller account.
 */
namespace Prism.Models.Requests {
	public class UpdatePartnerBillerAccountNicknameRequest {
		public string Nickname {
			get;
			set;
		}
	}
}
