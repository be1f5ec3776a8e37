/*
 * Supplies a security code for a payment receipt named by its id.
 */
namespace Prism.Models.Requests {
	public class UpdateReceiptSecurityCodeRequest {
		public string ReceiptId {
			get;
			set;
		}
		public string SecurityCode {
			get;
			set;
		}
	}
}
