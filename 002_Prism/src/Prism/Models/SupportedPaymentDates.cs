using Prism.Models.Core;

namespace Prism.Models
{
	/// <summary>
	/// Represents the dates a bill or loan can be paid.
	/// </summary>
	public class SupportedPaymentDates : Model
	{
		/// <summary>
		/// Gets or sets the deadline date. This can be fixed or determined by additional properties.
		/// </summary>
		public PaymentDeadline Deadline { get; set; }

		/// <summary>
		/// Gets or sets the maximum allowed date. The minimum is always assumed to be today, or the bill's due date.
		/// </summary>
		public string MaximumAllowed { get; set; }
	}
}
