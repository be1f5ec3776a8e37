/*
 * Pairs an amount with its type as observable properties; Clone merges into a new instance, and
 * Merge copies both values and reports whether the tracker saw a change.
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
	public class BillAmount : Model, ICloneable<BillAmount>, IMergeable<BillAmount>
	{
		private BillAmountType type;
		public BillAmountType Type
		{
			get => type;
			set
			{
				if(type != value)
				{
					type = value;
					OnPropertyChanged();
				}
			}
		}

		private decimal amount;
		public decimal Amount
		{
			get => amount;
			set
			{
				if(amount != value)
				{
					amount = value;
					OnPropertyChanged();
				}
			}
		}

		public BillAmount Clone()
		{
			var clone = new BillAmount();
			clone.Merge(this);
			return clone;
		}

		/// <summary>
		/// other must not be null, since both values are read from it without a check.
		/// </summary>
		public bool Merge(BillAmount other)
		{
			using (var tracker = GetTracker())
			{
				Amount = other.Amount;
				Type = other.Type;

				return tracker.ChangeCount > 0;
			}
		}
	}
}
