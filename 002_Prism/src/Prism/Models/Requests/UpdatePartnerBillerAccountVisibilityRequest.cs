/*
 * Hides or shows a partner biller account; IsHidden reads false unless set.
 */
namespace Prism.Models.Requests {
	public class UpdatePartnerBillerAccountVisibilityRequest {
		public bool IsHidden {
			get;
			set;
		}
	}
}
