namespace Prism.Models
{
	public static class ShardTypeExtensions
	{
		#region Methods

		/// <summary>
		/// Gets whether a timeline entry of this type keeps a past date on its own day. Entries
		/// for things that have happened (paid, skipped, dismissed, paystubs, payments) stay in
		/// the past; anything still to be done is carried forward to today. A pending payment
		/// stays in the past only once it is confirmed.
		/// </summary>
		public static bool IsPastAllowed(this ShardType type, bool paidPaymentPendingConfirmed)
		{
			switch (type)
			{
				case ShardType.Paystub:
				case ShardType.SkippedPaystub:
				case ShardType.PaidBill:
				case ShardType.SkippedBill:
				case ShardType.DismissedBill:
				case ShardType.Payment:
					return true;
				case ShardType.PaidPaymentPending:
					return paidPaymentPendingConfirmed;
				default:
					return false;
			}
		}

		#endregion
	}
}
