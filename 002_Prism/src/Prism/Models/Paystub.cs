/*
 * Holds one paystub with its status, current and initial date, amount, timestamps and skip state,
 * and raises PropertyChanged when a property actually changes. Clone builds an empty Paystub and
 * merges the source into it, so cloning and merging copy the same nine fields. Equals matches on
 * Id only, while CompareTo orders by Date, oldest first.
 */
using Prism.Models.Core;
using System;

namespace Prism.Models
{
    public class Paystub : Model, IComparable<Paystub>, IEquatable<Paystub>, IMergeable<Paystub>, ICloneable<Paystub>
    {
        private string id;
        private PaystubStatus status;
        private DateTime date;
        /// <summary>
        /// Kept apart from date and copied as its own field by Merge; setting Date never changes
        /// it.
        /// </summary>
        private DateTime initialDate;
        private decimal? amount;
        private DateTime created;
        private DateTime updated;
        private bool skipped;
        /// <summary>
        /// Independent of skipped: no setter keeps the two in step, so Skipped can be true while
        /// SkippedDate is null, or the other way round.
        /// </summary>
        private DateTime? skippedDate;

        #region Constructors

        public Paystub()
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

        public PaystubStatus Status
        {
            get { return this.status; }
            set
            {
                // Setters store and notify only on a real change, so assigning the current Status
                // again does nothing.
                if (this.status != value)
                {
                    this.status = value;
                    this.OnPropertyChanged(nameof(this.Status));
                }
            }
        }

        public DateTime Date
        {
            get { return this.date; }
            set
            {
                if (this.date != value)
                {
                    this.date = value;
                    this.OnPropertyChanged(nameof(this.Date));
                }
            }
        }

        public DateTime InitialDate
        {
            get { return this.initialDate; }
            set
            {
                if (this.initialDate != value)
                {
                    this.initialDate = value;
                    this.OnPropertyChanged(nameof(this.InitialDate));
                }
            }
        }

        public decimal? Amount
        {
            get { return this.amount; }
            set
            {
                if (this.amount != value)
                {
                    this.amount = value;
                    this.OnPropertyChanged(nameof(this.Amount));
                }
            }
        }

        public DateTime Created
        {
            get { return this.created; }
            set
            {
                if (this.created != value)
                {
                    this.created = value;
                    this.OnPropertyChanged(nameof(this.Created));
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

        public bool Skipped
        {
            get { return this.skipped; }
            set
            {
                if (this.skipped != value)
                {
                    this.skipped = value;
                    this.OnPropertyChanged(nameof(this.Skipped));
                }
            }
        }

        public DateTime? SkippedDate
        {
            get
            {
                return this.skippedDate;
            }
            set
            {
                if (this.skippedDate != value)
                {
                    this.skippedDate = value;
                    this.OnPropertyChanged(nameof(this.SkippedDate));
                }
            }
        }

        #endregion

        #region Comparison Methods

        public int CompareTo(Paystub other)
        {
            if (other == null)
            {
                // Returning 1 ranks this paystub after a null, so nulls sort first.
                return 1;
            }

            /* In date order from oldest to newest. */
            return this.Date.CompareTo(other.Date);
        }

        public bool Equals(Paystub other)
        {
            if (other == null)
            {
                return false;
            }

            // Only Id counts, and two null Ids are equal.
            return string.Equals(this.Id, other.Id);
        }

        #endregion

        #region Clone

        public Paystub Clone()
        {
            var clone = new Paystub();
            // Merge copies all nine fields, so the clone is a separate instance that equals the
            // source by Id and sorts with it by Date.
            clone.Merge(this);

            return clone;
        }

        #endregion

        #region Update Methods

        public bool Merge(Paystub update)
        {
            if (update == null)
            {
                // A null update throws before the tracker is opened.
                throw new ArgumentNullException(nameof(update));
            }

            using (var tracker = this.GetTracker())
            {
                // Every field is overwritten, including Skipped and SkippedDate, so an update that
                // clears the skip clears it here too.
                this.Id = update.Id;
                this.Status = update.Status;
                this.Date = update.Date;
                this.InitialDate = update.InitialDate;
                this.Amount = update.Amount;
                this.Created = update.Created;
                this.Updated = update.Updated;
                this.Skipped = update.Skipped;
                this.SkippedDate = update.SkippedDate;

                // Read before the tracker is disposed at the end of the using block.
                return tracker.ChangeCount > 0;
            }
        }

        #endregion
    }
}
