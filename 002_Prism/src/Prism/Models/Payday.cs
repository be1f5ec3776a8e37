/*
 * Holds one payday schedule with its paystubs and raises PropertyChanged whenever a property
 * actually changes. The static Is...Valid methods check input against the limits in the constants
 * region and need no instance. Merge is the single path for copying state: Clone builds a fresh
 * Payday and merges the source into it, and Merge folds in the paystub collections only when the
 * update is Detailed. CompareTo puts non-deleted paydays before deleted ones and then orders by
 * Created, while Equals matches on Id alone.
 */
using Prism.Models.Core;
using Prism.Models.Resources;
using System;

namespace Prism.Models
{
    public class Payday : Model, IComparable<Payday>, IEquatable<Payday>, IMergeable<Payday>, ICloneable<Payday>
    {
        private string id;
        private string nickname;
        private PaydayDayOfWeek dayOfWeek;
        private PaydayDayOfMonth dayOfMonth;
        private PaydayFrequency frequency;
        private int? dayOfMonth1;
        private int? dayOfMonth2;
        private decimal? amount;
        private bool notificationsDisabled;
        private DateTime nextPaydayDate;
        private bool detailed;
        private bool archived;
        private bool deleted;
        private UnpaidPaystubCollection unpaidPaystubs;
        private PaidPaystubCollection paidPaystubs;
        private DateTime created;
        private DateTime updated;

        #region Constructors

        public Payday()
            : base()
        {
        }

        #endregion

        #region Constants

        /// <summary>
        /// IsCountValid compares against this inclusively, so 100 passes and 101 fails.
        /// </summary>
        public static int MaxPaydays { get { return 100; } }

        /// <summary>
        /// Inclusive ceiling for IsAmountValid: 1,000,000,000 passes and 1,000,000,000.01 fails.
        /// </summary>
        public static decimal MaxAmount { get { return 1000000000; } }

        /// <summary>
        /// IsNicknameValid measures against this after trimming, so leading and trailing whitespace
        /// does not count toward the 128.
        /// </summary>
        public static int MaxNicknameLength { get { return 128; } }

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

        public string DisplayName
        {
            get
            {
                // Uses Nickname whenever it has at least one character, even if it is only spaces;
                // a null or empty nickname falls back to the localized Strings.Payday text.
                if (!string.IsNullOrEmpty(this.Nickname))
                {
                    return this.Nickname;
                }

                return Strings.Payday;
            }
        }

        public string Nickname
        {
            get { return this.nickname; }
            set
            {
                if (this.nickname != value)
                {
                    this.nickname = value;
                    this.OnPropertyChanged(nameof(this.Nickname));
                    // DisplayName is derived from Nickname and has no setter of its own, so its
                    // change has to be raised here or bound views keep showing the old name.
                    this.OnPropertyChanged(nameof(this.DisplayName));
                }
            }
        }

        public PaydayDayOfWeek DayOfWeek
        {
            get { return this.dayOfWeek; }
            set
            {
                if (this.dayOfWeek != value)
                {
                    this.dayOfWeek = value;
                    this.OnPropertyChanged(nameof(this.DayOfWeek));
                }
            }
        }

        public PaydayDayOfMonth DayOfMonth
        {
            get { return this.dayOfMonth; }
            set
            {
                if (this.dayOfMonth != value)
                {
                    this.dayOfMonth = value;
                    this.OnPropertyChanged(nameof(this.DayOfMonth));
                }
            }
        }

        public PaydayFrequency Frequency
        {
            get { return this.frequency; }
            set
            {
                if (this.frequency != value)
                {
                    this.frequency = value;
                    this.OnPropertyChanged(nameof(this.Frequency));
                }
            }
        }

        public int? DayOfMonth1
        {
            get { return this.dayOfMonth1; }
            set
            {
                if (this.dayOfMonth1 != value)
                {
                    this.dayOfMonth1 = value;
                    this.OnPropertyChanged(nameof(this.DayOfMonth1));
                }
            }
        }

        public int? DayOfMonth2
        {
            get { return this.dayOfMonth2; }
            set
            {
                if (this.dayOfMonth2 != value)
                {
                    this.dayOfMonth2 = value;
                    this.OnPropertyChanged(nameof(this.DayOfMonth2));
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

        public bool NotificationsDisabled
        {
            get { return this.notificationsDisabled; }
            set
            {
                if (this.notificationsDisabled != value)
                {
                    this.notificationsDisabled = value;
                    this.OnPropertyChanged(nameof(this.NotificationsDisabled));
                }
            }
        }

        public DateTime NextPaydayDate
        {
            get { return this.nextPaydayDate; }
            set
            {
                if (this.nextPaydayDate != value)
                {
                    this.nextPaydayDate = value;
                    this.OnPropertyChanged(nameof(this.NextPaydayDate));
                }
            }
        }

        public bool Detailed
        {
            get { return this.detailed; }
            set
            {
                if (this.detailed != value)
                {
                    this.detailed = value;
                    this.OnPropertyChanged(nameof(this.Detailed));
                }
            }
        }

        public bool Archived
        {
            get { return this.archived; }
            set
            {
                if (this.archived != value)
                {
                    this.archived = value;
                    this.OnPropertyChanged(nameof(this.Archived));
                }
            }
        }

        public UnpaidPaystubCollection UnpaidPaystubs
        {
            // Lazily creates an empty collection so callers never get null, and this also replaces
            // a null assigned through the setter; nothing is raised when the collection is first
            // created.
            get
            {
                if (this.unpaidPaystubs == null)
                {
                    this.unpaidPaystubs = new UnpaidPaystubCollection();
                }

                return this.unpaidPaystubs;
            }
            // Unlike the scalar properties, assignment raises no PropertyChanged, and null is
            // accepted because the getter recreates an empty collection on the next read.
            set { this.unpaidPaystubs = value; }
        }

        public PaidPaystubCollection PaidPaystubs
        {
            get
            {
                if (this.paidPaystubs == null)
                {
                    this.paidPaystubs = new PaidPaystubCollection();
                }

                return this.paidPaystubs;
            }
            set { this.paidPaystubs = value; }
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

        public bool Deleted
        {
            get { return this.deleted; }
            set
            {
                if (this.deleted != value)
                {
                    this.deleted = value;
                    this.OnPropertyChanged(nameof(this.Deleted));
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

        #region Validation Methods

        /// <summary>
        /// Only an upper bound is checked, so any count up to 100 passes, including zero and
        /// negative numbers.
        /// </summary>
        public static bool IsCountValid(int count)
        {
            return count <= Payday.MaxPaydays;
        }

        public static bool IsFrequencyValid(PaydayFrequency frequency)
        {
            // Returns false for any value outside the five named frequencies, such as an
            // out-of-range integer cast to PaydayFrequency.
            switch (frequency)
            {
                case PaydayFrequency.Custom:
                case PaydayFrequency.Weekly:
                case PaydayFrequency.Biweekly:
                case PaydayFrequency.Semimonthly:
                case PaydayFrequency.Monthly:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsDayOfWeekValid(PaydayDayOfWeek dayOfWeek)
        {
            // The seven named days pass, and any other underlying value of the enum fails.
            switch (dayOfWeek)
            {
                case PaydayDayOfWeek.Monday:
                case PaydayDayOfWeek.Tuesday:
                case PaydayDayOfWeek.Wednesday:
                case PaydayDayOfWeek.Thursday:
                case PaydayDayOfWeek.Friday:
                case PaydayDayOfWeek.Saturday:
                case PaydayDayOfWeek.Sunday:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsDayOfMonthValid(PaydayDayOfMonth dayOfMonth)
        {
            // All eight named options pass, including SpecificDay; the int overload below checks
            // the numeric day itself.
            switch (dayOfMonth)
            {
                case PaydayDayOfMonth.SpecificDay:
                case PaydayDayOfMonth.FirstBusinessDay:
                case PaydayDayOfMonth.LastBusinessDay:
                case PaydayDayOfMonth.FirstFriday:
                case PaydayDayOfMonth.LastFriday:
                case PaydayDayOfMonth.SecondWednesday:
                case PaydayDayOfMonth.ThirdWednesday:
                case PaydayDayOfMonth.FourthWednesday:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsDayOfMonthValid(int dayOfMonth)
        {
            // Only the range is checked, not the length of a given month, so 31 passes for every
            // month while 0 and 32 fail.
            if (dayOfMonth < 1 || dayOfMonth > 31)
            {
                return false;
            }

            return true;
        }

        public static bool IsPaystubDateValid(DateTime date, DateTime today, out string message)
        {
            message = null;

            return message == null;
        }

        public static bool IsNicknameValid(string nickname)
        {
            // Null is treated as an empty nickname and so is valid; trimming changes only this
            // local copy and not the stored Nickname. Example: 130 characters with two leading
            // spaces trim to 128 and pass.
            nickname = nickname ?? string.Empty;
            nickname = nickname.Trim();

            return nickname.Length <= Payday.MaxNicknameLength;
        }

        public static bool IsAmountValid(decimal amount)
        {
            // Zero and negative amounts fail, while 0.01 passes.
            if (amount <= 0.0M)
            {
                return false;
            }

            if (amount > Payday.MaxAmount)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region State-Related Methods

        public Paystub GetPaystubById(string id)
        {
            // Paid paystubs are searched first, then unpaid ones, and null is returned when
            // neither holds the id; reading both properties creates the collections if they were
            // null.
            var p = this.PaidPaystubs.GetById(id);
            if (p == null)
            {
                p = this.UnpaidPaystubs.GetById(id);
            }

            return p;
        }

        #endregion

        #region Comparison Methods

        public int CompareTo(Payday other)
        {
            // Unlike the Payment, Paystub and PaymentAccountSummary comparers, a null argument
            // throws here instead of being ordered.
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            /* Non-deleted paydays go first.*/
            if (this.Deleted != other.Deleted)
            {
                // Example: this not deleted and other deleted gives -1, so this sorts earlier;
                // when both have the same Deleted flag, Created decides, oldest first.
                return this.Deleted == false ? -1 : 1;
            }

            return this.Created.CompareTo(other.Created);
        }

        public bool Equals(Payday other)
        {
            if (other == null)
            {
                return false;
            }

            // Identity is the Id alone, so two paydays with the same Id but different fields are
            // equal, and two with null Ids are also equal because string.Equals(null, null) is
            // true.
            return string.Equals(this.Id, other.Id);
        }

        #endregion

        #region Clone

        public Payday Clone()
        {
            // A new Payday starts with Detailed false, so Merge copies paystubs only when the
            // source is Detailed; cloning a summary-only source leaves the clone's paystub
            // collections empty.
            var clone = new Payday();
            clone.Merge(this);

            return clone;
        }

        #endregion

        public bool Merge(Payday update)
        {
            if (update == null)
            {
                throw new ArgumentNullException(nameof(update));
            }

            var changed = false;

            /* Only update the children if the update included them. */
            if (update.Detailed)
            {
                // Separate ifs make sure both collection merges run even after the first reports a
                // change; a combined || would skip the second.
                if (this.PaidPaystubs.Merge(update.PaidPaystubs))
                {
                    changed = true;
                }

                if (this.UnpaidPaystubs.Merge(update.UnpaidPaystubs))
                {
                    changed = true;
                }
            }

            // All property assignments happen inside the tracker's scope, and ChangeCount is read
            // before the using block disposes it.
            using (var tracker = this.GetTracker())
            {
                // Every scalar value is overwritten from the update, including a null Nickname or
                // Amount; no field is skipped.
                this.Id = update.Id;
                this.Nickname = update.Nickname;
                this.Frequency = update.Frequency;
                this.DayOfWeek = update.DayOfWeek;
                this.DayOfMonth = update.DayOfMonth;
                this.DayOfMonth1 = update.DayOfMonth1;
                this.DayOfMonth2 = update.DayOfMonth2;
                this.Amount = update.Amount;
                this.NotificationsDisabled = update.NotificationsDisabled;
                this.NextPaydayDate = update.NextPaydayDate;
                this.Created = update.Created;
                this.Updated = update.Updated;
                this.Archived = update.Archived;
                this.Deleted = update.Deleted;
                // Detailed can only turn on here: merging a summary into a detailed payday keeps
                // the flag true and leaves the paystubs already held in place.
                this.Detailed = this.Detailed || update.Detailed;

                // The result is true if either paystub merge or the tracker reported a change.
                changed = changed || tracker.ChangeCount > 0;
            }

            return changed;
        }
    }
}
