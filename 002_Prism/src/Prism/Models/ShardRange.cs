/*
 * Identifies one month by Year and Month, and each setter raises OnPropertyChanged only on a real
 * change. CompareTo orders by the month index Year * 12 + Month, and Equals matches both fields.
 * Clone copies through Merge, which assigns under a tracker from GetTracker. GetId pads with
 * format strings, so year 987 and month 12 give "0987-12".
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
    /// <summary>
    /// One month of the bill timeline; ordering and equality use only Year and Month, like
    /// BalanceShardRange uses Type.
    /// </summary>
    public class ShardRange : Model, IComparable<ShardRange>, IEquatable<ShardRange>, IMergeable<ShardRange>, ICloneable<ShardRange>
    {
        #region Properties

        /// <summary>
        /// The id is the year and month, for example "2024-03".
        /// </summary>
        public static string GetId(int year, int month) { return year.ToString("0000") + "-" + month.ToString("00"); }

        private int year;
        public int Year
        {
            get { return this.year; }
            set
            {
                if (this.year != value)
                {
                    this.year = value;
                    this.OnPropertyChanged(nameof(Year));
                }
            }
        }

        private int month;
        public int Month
        {
            get { return this.month; }
            set
            {
                if (this.month != value)
                {
                    this.month = value;
                    this.OnPropertyChanged(nameof(Month));
                }
            }
        }
        #endregion


        #region Comparison

        public int CompareTo(ShardRange other)
        {
            if (other == null)
                return 1;

            // For example, 2023-12 gives 24288 and 2024-01 gives 24289, so December sorts before
            // the next January; a null other sorts first because this instance compares greater.
            return (this.Year * 12 + this.Month).CompareTo(other.Year * 12 + other.Month);
        }

        public bool Equals(ShardRange other)
        {
            if (other == null)
                return false;

            return this.Year == other.Year && this.Month == other.Month;
        }

        #endregion


        #region Copying

        public ShardRange Clone()
        {
            // A fresh instance starts at year 0 and month 0, and Merge then overwrites both.
            var clone = new ShardRange();
            clone.Merge(this);
            return clone;
        }

        public bool Merge(ShardRange update)
        {
            // Thrown before the tracker is taken; Clone never reaches it because it passes this.
            if (update == null)
                throw new ArgumentNullException("update");

            using (var tracker = this.GetTracker())
            {
                this.Year = update.Year;
                this.Month = update.Month;

                return tracker.ChangeCount > 0;
            }
        }
        #endregion
    }
}
