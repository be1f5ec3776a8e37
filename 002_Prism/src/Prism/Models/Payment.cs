/*
 * Holds one recorded payment and raises PropertyChanged whenever a property actually changes.
 * Clone and Merge share one path: Clone creates an empty Payment, merges the source into it, and
 * the tracker reports whether any of the five values changed. Equals matches on Id alone, while
 * CompareTo sorts newest first by PaidDate.
 */
using Prism.Models.Core;
using System;

namespace Prism.Models
{
    public class Payment : Model, IComparable<Payment>, IEquatable<Payment>, IMergeable<Payment>, ICloneable<Payment>
    {
        private string id;
        /// <summary>
        /// Stored as text, so CompareTo orders payments by string order rather than calendar order,
        /// and the two agree only when the text format sorts that way.
        /// </summary>
        private string paidDate;
        private string amountPaid;
        private string receiptId;
        private DateTime updated;

        #region Constructors

        public Payment()
            : base()
        {
        }

        #endregion

        #region Properties

        public string Id
        {
            get { return this.id; }
            set
            {
                if (this.id != value)
                {
                    this.id = value;
                    this.OnPropertyChanged(nameof(this.Id));
                }
            }
        }

        public string PaidDate
        {
            get { return this.paidDate; }
            set
            {
                if (this.paidDate != value)
                {
                    this.paidDate = value;
                    this.OnPropertyChanged(nameof(this.PaidDate));
                }
            }
        }

        public string AmountPaid
        {
            get { return this.amountPaid; }
            set
            {
                if (this.amountPaid != value)
                {
                    this.amountPaid = value;
                    this.OnPropertyChanged(nameof(this.AmountPaid));
                }
            }
        }

        public string ReceiptId
        {
            get { return this.receiptId; }
            set
            {
                if (this.receiptId != value)
                {
                    this.receiptId = value;
                    this.OnPropertyChanged(nameof(this.ReceiptId));
                }
            }
        }

        public DateTime Updated
        {
            get { return this.updated; }
            set
            {
                if (this.updated != value)
                {
                    this.updated = value;
                    this.OnPropertyChanged(nameof(this.Updated));
                }
            }
        }

        #endregion

        #region Clone

        public Payment Clone()
        {
            var clone = new Payment();
            clone.Merge(this);

            return clone;
        }

        #endregion

        #region Comparison Methods

        public bool Equals(Payment other)
        {
            if (other == null)
            {
                return false;
            }

            return string.Equals(this.Id, other.Id);
        }

        public int CompareTo(Payment other)
        {
            if (other == null)
            {
                // Returning 1 ranks this payment after a null, so nulls sort first.
                return 1;
            }

            /* In date order from newest to oldest. */
            return -1 * this.PaidDate.CompareTo(other.PaidDate);
        }

        #endregion

        #region Update Methods

        public bool Merge(Payment update)
        {
            using (var tracker = this.GetTracker())
            {
                // All five fields are overwritten, including Id, so merging a different payment
                // turns this one into a copy of it.
                this.Id = update.Id;
                this.PaidDate = update.PaidDate;
                this.AmountPaid = update.AmountPaid;
                this.ReceiptId = update.ReceiptId;
                this.Updated = update.Updated;

                return tracker.ChangeCount > 0;
            }
        }

        #endregion
    }
}
