using System;
using Prism.Models.Core;

namespace Prism.Models
{
	/// <summary>
	/// Represents the low, medium, and high sync thresholds.
	/// </summary>
	public class SyncThresholds : Model, IComparable<SyncThresholds>, IMergeable<SyncThresholds>, ICloneable<SyncThresholds>
	{
		#region Fields

		private int low;
		private int medium;
		private int high;

		#endregion

		#region Constructors

		/// <summary>
		/// Instantiates a new instance of the class.
		/// </summary>
		public SyncThresholds()
		{
			// Defaults are set through the properties, so a new instance starts with 36 < 60 < 84.
			// Clone then overwrites them with Merge.
			Low = 36;
			Medium = 60;
			High = 84;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the low unlock.
		/// </summary>
		public int Low
		{
			get => low;
			set
			{
				if (low != value)
				{
					low = value;
					OnPropertyChanged(nameof(Low));
				}
			}
		}

		/// <summary>
		/// Gets or sets the medium unlock.
		/// </summary>
		public int Medium
		{
			get => medium;
			set
			{
				if (medium != value)
				{
					medium = value;
					OnPropertyChanged(nameof(Medium));
				}
			}
		}

		/// <summary>
		/// Gets or sets the high unlock.
		/// </summary>
		public int High
		{
			get => high;
			set
			{
				if (high != value)
				{
					high = value;
					OnPropertyChanged(nameof(High));
				}
			}
		}

		#endregion

		#region IComparable<SyncThresholds> Members

		/// <summary>
		/// Compares the current object with another object of the same type.
		/// </summary>
		public int CompareTo(SyncThresholds thresholds)
		{
			// A null argument sorts after this instance, since this returns -1.
			if (thresholds == null)
				return -1;
			// Compares in order Low, then Medium, then High. The first field that differs decides,
			// so (36,90,90) comes before (40,0,0).
			if (low != thresholds.low)
				return low.CompareTo(thresholds.low);
			if (medium != thresholds.medium)
				return medium.CompareTo(thresholds.medium);
			if (high != thresholds.high)
				return high.CompareTo(thresholds.high);
			return 0;
		}

		#endregion

		#region ICloneable<SyncThresholds> Members

		/// <summary>
		/// Creates a deep copy of the object.
		/// </summary>
		public SyncThresholds Clone()
		{
			SyncThresholds copy = new SyncThresholds();
			copy.Merge(this);
			return copy;
		}

		#endregion

		#region IMergeable<SyncThresholds> Members

		/// <summary>
		/// Merges the specified thresholds into this one.
		/// </summary>
		public bool Merge(SyncThresholds thresholds)
		{
			if (thresholds == null)
				throw new ArgumentNullException(nameof(thresholds));

			using (var tracker = GetTracker())
			{
				// The order of assignment only affects the order of PropertyChanged events. No
				// ordering between the three values is enforced.
				High = thresholds.High;
				Low = thresholds.Low;				
				Medium = thresholds.Medium;
				return tracker.ChangeCount > 0;
			}
		}

		#endregion
	}
}
