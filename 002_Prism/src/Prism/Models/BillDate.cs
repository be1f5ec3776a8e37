/*
 * Pairs a nullable date with its type as observable properties, with Clone and Merge built the
 * same way as in BillAmount.
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
	public class BillDate : Model, ICloneable<BillDate>, IMergeable<BillDate>
	{
		private DateTime? date;
		public DateTime? Date
		{
			get => date;
			set
			{
				if(date != value)
				{
					date = value;
					OnPropertyChanged();
				}
			}
		}

		private BillDateType type;
		public BillDateType Type
		{
			get => type;
			set
			{
				if (type != value)
				{
					type = value;
					OnPropertyChanged();
				}
			}
		}

		public BillDate Clone()
		{
			var clone = new BillDate();
			clone.Merge(this);
			return clone;
		}

		/// <summary>
		/// other must not be null; a null Date is copied as null.
		/// </summary>
		public bool Merge(BillDate other)
		{
			using (var tracker = GetTracker())
			{
				Date = other.Date;
				Type = other.Type;

				return tracker.ChangeCount > 0;
			}
		}
	}
}
