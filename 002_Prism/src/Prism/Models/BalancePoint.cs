/*
 * Models one timed balance amount as a bindable object whose setters raise PropertyChanged only
 * when a value actually changes. Points order and compare equal by Synced time alone, and Clone
 * copies through Merge.
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
    public class BalancePoint : Model, IComparable<BalancePoint>, IEquatable<BalancePoint>, IMergeable<BalancePoint>, ICloneable<BalancePoint>
    {
        #region Properties

        private DateTime synced; 
        public DateTime Synced
        {
            get { return this.synced; }
            set
            {
                if (this.synced != value)
                {
                    this.synced = value;
                    this.OnPropertyChanged("Synced");
                }
            }
        }

        private decimal amount;
        public decimal Amount
        {
            get { return this.amount; }
            set
            {
                if (this.amount != value)
                {
                    this.amount = value;
                    this.OnPropertyChanged("Amount");
                }
            }
        }

        #endregion


        #region Comparison

        public int CompareTo(BalancePoint other)
        {
            // Orders by Synced only; a null argument throws NullReferenceException instead of
            // sorting first.
            return this.Synced.CompareTo(other.Synced);
        }

        public bool Equals(BalancePoint other)
        {
            // Two points at the same Synced time are equal even when their Amounts differ.
            return this.Synced.Equals(other.Synced);
        }

        #endregion


        #region Copying

        public BalancePoint Clone()
        {
            var clone = new BalancePoint();
            clone.Merge(this);
            return clone;
        }

        public bool Merge(BalancePoint other)
        {
            // Both assignments go through the setters, so equal values raise nothing. The result
            // is whether the tracker counted any change, read before the tracker is disposed.
            using (var tracker = this.GetTracker())
            {
                this.Synced = other.Synced;
                this.Amount = other.Amount;

                return tracker.ChangeCount > 0;
            }
        }

        #endregion
    }
}
