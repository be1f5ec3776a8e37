using System;
using Prism.Models.Core;
using Prism.Utilities;

namespace Prism.Models
{
    /// <summary>
    /// Stub status values; None covers upcoming, due and past due, so any status other than None
    /// records a user action or payment outcome.
    /// </summary>
    public enum BillstubStatus
    {
        /// <summary>
        /// UPCOMING, DUE, or PAST DUE (i.e. none of the below other statuses).
        /// </summary>
        None,

        /// <summary>
        /// The user had manually viewed and marked the stub as dismissed.
        /// </summary>
        Dismissed,

        /// <summary>
        /// The user has marked the stub as skipped.
        /// </summary>
        Skipped,

        /// <summary>
        /// The user has made plans to pay the stub on a future date.
        /// </summary>
        Scheduled,

        /// <summary>
        /// The user has already paid their bill (but purposely waited for the bill longer in order to accumulate
        /// more points in some form, such as airline miles); therefore once the user starts using EB and sees
        /// the new stub, they MUST mark the bill as 'already paid', and therefore any future notifications will be squelched
        /// until the next cycle's bill appears (at a date given that was taken from MX or the other aggregators/providers).
        /// </summary>
        Prepaid,

        /// <summary>
        /// User has sent full amount.
        /// </summary>
        Paid,

        /// <summary>
        /// User has sent less than a minimum due, or possibly none at all.
        /// </summary>
        Unpaid,

        /// <summary>
        /// User has sent a partial payment.
        /// </summary>
        Partial,

        /// <summary>
        /// User has sent a payment in excess of the full balance due.
        /// </summary>
        OverPayment,

        /// <summary>
        /// User has set a reminder to never see this stub again.
        /// </summary>
        Never
    }

    /// <summary>
    /// Observable bill stub model. Every setter raises a change notification only when the value
    /// actually differs, which lets Merge count real changes through the tracker.
    /// </summary>
    public class Billstub : Model, ICloneable<Billstub>, IComparable<Billstub>, IEquatable<Billstub>, IMergeable<Billstub>
    {
        /// <summary>
        /// Backing fields are written only through the property setters so that change
        /// notifications and tracker counts stay accurate.
        /// </summary>
        private string id;
        private string reminderId;
        private string serviceId;
        private string subServiceId;
        private BillstubStatus status;
        private DateTime dueDate;
        private DateTime initialDate;
        private DateTime dismissedDate;
        private DateTime plannedDate;
        private decimal amountDue;
        private decimal? minimumDue;
        private decimal? plannedAmount;
        private decimal? initialAmount;
        private DateTime created;
        private DateTime updated;

        public Billstub()
        {
        }

        public string Id
        {
            get { return this.id; }
            set
            {
                // Equal values are skipped so that re-assigning the same data raises no
                // notification and adds nothing to the change count.
                if(this.id != value) {
                    this.id = value;
                    this.OnPropertyChanged(nameof(Id));
                }
            }
        }

        public string ReminderId
        {
            get { return this.reminderId; }
            set
            {
                if(this.reminderId != value) {
                    this.reminderId = value;
                    this.OnPropertyChanged(nameof(ReminderId));
                }
            }
        }

        public string ServiceId
        {
            get { return this.serviceId; }
            set
            {
                if(this.serviceId != value) {
                    this.serviceId = value;
                    this.OnPropertyChanged(nameof(ServiceId));
                }
            }
        }

        public string SubServiceId
        {
            get { return this.subServiceId; }
            set
            {
                if(this.subServiceId != value) {
                    this.subServiceId = value;
                    this.OnPropertyChanged(nameof(SubServiceId));
                }
            }
        }

        public BillstubStatus Status
        {
            get { return this.status; }
            set
            {
                if(this.status != value) {
                    this.status = value;
                    this.OnPropertyChanged(nameof(Status));
                }
            }
        }

        public DateTime DueDate
        {
            get { return this.dueDate; }
            set
            {
                if(this.dueDate != value) {
                    this.dueDate = value;
                    this.OnPropertyChanged(nameof(DueDate));
                }
            }
        }

        public DateTime InitialDate
        {
            get { return this.initialDate; }
            set
            {
                if(this.initialDate != value) {
                    this.initialDate = value;
                    this.OnPropertyChanged(nameof(InitialDate));
                }
            }
        }

        public DateTime DismissedDate
        {
            get { return this.dismissedDate; }
            set
            {
                if(this.dismissedDate != value) {
                    this.dismissedDate = value;
                    this.OnPropertyChanged(nameof(DismissedDate));
                }
            }
        }

        public DateTime PlannedDate
        {
            get { return this.plannedDate; }
            set
            {
                if(this.plannedDate != value) {
                    this.plannedDate = value;
                    this.OnPropertyChanged(nameof(PlannedDate));
                }
            }
        }

        public decimal AmountDue
        {
            get { return this.amountDue; }
            set
            {
                if(this.amountDue != value) {
                    this.amountDue = value;
                    this.OnPropertyChanged(nameof(AmountDue));
                }
            }
        }

        public decimal? MinimumDue
        {
            get { return this.minimumDue; }
            set
            {
                if(this.minimumDue != value) {
                    this.minimumDue = value;
                    this.OnPropertyChanged(nameof(MinimumDue));
                }
            }
        }

        public decimal? PlannedAmount
        {
            get { return this.plannedAmount; }
            set
            {
                if(this.plannedAmount != value) {
                    this.plannedAmount = value;
                    this.OnPropertyChanged(nameof(PlannedAmount));
                }
            }
        }

        public decimal? InitialAmount
        {
            get { return this.initialAmount; }
            set
            {
                if(this.initialAmount != value) {
                    this.initialAmount = value;
                    this.OnPropertyChanged(nameof(InitialAmount));
                }
            }
        }

        public DateTime Created
        {
            get { return this.created; }
            set
            {
                if(this.created != value) {
                    this.created = value;
                    this.OnPropertyChanged(nameof(Created));
                }
            }
        }

        public DateTime Updated
        {
            get { return this.updated; }
            set
            {
                if(this.updated != value) {
                    this.updated = value;
                    this.OnPropertyChanged(nameof(Updated));
                }
            }
        }

        /// <summary>
        /// Orders stubs by InitialDate alone, so two stubs with the same initial date compare as
        /// equal regardless of Id. A null other sorts before this stub.
        /// </summary>
        public int CompareTo(Billstub other)
        {
            if(other == null) {
                return 1;
            }

            return this.InitialDate.CompareTo(other.InitialDate);
        }

        /// <summary>
        /// Identity is the Id alone; other fields may differ.
        /// </summary>
        public bool Equals(Billstub other)
        {
            if(other == null) {
                return false;
            }

            return string.Equals(Id, other.Id);
        }

        /// <summary>
        /// Copies every field by merging into a fresh instance, so a new field needs adding to
        /// Merge or Clone will drop it.
        /// </summary>
        public Billstub Clone()
        {
            var clone = new Billstub();
            clone.Merge(this);
            return clone;
        }

        /// <summary>
        /// Overwrites every field with the update's values, including nulls and default dates, and
        /// returns true only when at least one property really changed.
        /// </summary>
        public bool Merge(Billstub update)
        {
            if(update == null) {
                throw new ArgumentNullException(nameof(update));
            }

            // The tracker counts property changes raised while it is open; the count is read
            // before disposal so that the result reflects this merge only.
            using(var tracker = GetTracker()) {
                Id = update.Id;
                ReminderId = update.ReminderId;
                ServiceId = update.ServiceId;
                SubServiceId = update.SubServiceId;
                Status = update.Status;
                DueDate = update.DueDate;
                InitialDate = update.InitialDate;
                DismissedDate = update.DismissedDate;
                PlannedDate = update.PlannedDate;
                AmountDue = update.AmountDue;
                MinimumDue = update.MinimumDue;
                PlannedAmount = update.PlannedAmount;
                InitialAmount = update.InitialAmount;
                Created = update.Created;
                Updated = update.Updated;
                return(tracker.ChangeCount > 0);
            }
        }
    }
}
