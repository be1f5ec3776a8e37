using Prism.Models.Core;

namespace Prism.Models
{
	/// <summary>
	/// Represents the amounts a bill or loan can be paid.
	/// </summary>
	public class SupportedPaymentAmounts : Model
	{
		#region Fields

		/// <summary>
		/// Amounts are kept as strings, so no numeric parsing, rounding or range check happens in
		/// this model; callers compare and convert them.
		/// </summary>
		private string minimumAllowed;
		private string maximumAllowed;
		private string amountDue;
		private string minimumDue;
		private string pastDue;
		private string balance;
		private bool isCustomAllowed;
		private bool isMoreThanDueAllowed;
		private bool isLessThanDueAllowed;

		#endregion
		
		#region Properties

		/// <summary>
		/// Gets or sets the minimum amount allowed.
		/// </summary>
		public string MinimumAllowed
		{
			get => minimumAllowed;
			set
			{
				// Setters raise PropertyChanged only on a real change, so assigning the same
				// string again is silent. String comparison is ordinal, so "10.0" and "10" count
				// as different values.
				if (minimumAllowed != value)
				{
					minimumAllowed = value;
					OnPropertyChanged(nameof(MinimumAllowed));
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum amount allowed.
		/// </summary>
		public string MaximumAllowed
		{
			get => maximumAllowed;
			set
			{
				if (maximumAllowed != value)
				{
					maximumAllowed = value;
					OnPropertyChanged(nameof(MaximumAllowed));
				}
			}
		}

		/// <summary>
		/// Gets or sets the amount due.
		/// </summary>
		public string AmountDue
		{
			get => amountDue;
			set
			{
				if (amountDue != value)
				{
					amountDue = value;
					OnPropertyChanged(nameof(AmountDue));
				}
			}
		}

		/// <summary>
		/// Gets or sets the minimum amount due.
		/// </summary>
		public string MinimumDue
		{
			get => minimumDue;
			set
			{
				if (minimumDue != value)
				{
					minimumDue = value;
					OnPropertyChanged(nameof(MinimumDue));
				}
			}
		}

		/// <summary>
		/// Gets or sets the past due amount.
		/// </summary>
		public string PastDue
		{
			get => pastDue;
			set
			{
				if (pastDue != value)
				{
					pastDue = value;
					OnPropertyChanged(nameof(PastDue));
				}
			}
		}

		/// <summary>
		/// Gets or sets the balance.
		/// </summary>
		public string Balance
		{
			get => balance;
			set
			{
				if (balance != value)
				{
					balance = value;
					OnPropertyChanged(nameof(Balance));
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether paying a custom amount is allowed.
		/// </summary>
		public bool IsCustomAllowed
		{
			// The three flags are independent; nothing here keeps them consistent with each other
			// or with the amount strings.
			get => isCustomAllowed;
			set
			{
				if (isCustomAllowed != value)
				{
					isCustomAllowed = value;
					OnPropertyChanged(nameof(IsCustomAllowed));
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether paying less than the amount due is accepted.
		/// </summary>
		public bool IsLessThanDueAllowed
		{
			get => isLessThanDueAllowed;
			set
			{
				if (isLessThanDueAllowed != value)
				{
					isLessThanDueAllowed = value;
					OnPropertyChanged(nameof(IsLessThanDueAllowed));
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether paying more than the amount due is accepted.
		/// </summary>
		public bool IsMoreThanDueAllowed
		{
			get => isMoreThanDueAllowed;
			set
			{
				if (isMoreThanDueAllowed != value)
				{
					isMoreThanDueAllowed = value;
					OnPropertyChanged(nameof(IsMoreThanDueAllowed));
				}
			}
		}

		#endregion
	}
}
