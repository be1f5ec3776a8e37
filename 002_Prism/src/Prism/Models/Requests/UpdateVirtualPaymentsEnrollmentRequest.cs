/*
 * Sets the virtual payments enrollment status; being non-nullable, it holds its zero value unless
 * set.
 */
namespace Prism.Models.Requests {
	public class UpdateVirtualPaymentsEnrollmentRequest {
		public VirtualPaymentEnrollmentStatus Status {
			get;
			set;
		}
	}
}
