/*
 * Describes one payment account, with general fields plus bank and card details, and raises
 * PropertyChanged whenever a property actually changes value. Merge copies an update's values in
 * under the tracker and reports whether anything changed. Equals matches on Id only, and CompareTo
 * puts the newest Created first. Most fields are nullable, so an update can carry an unset value,
 * and Merge copies that null across.
 */
using Prism.Models.Core;
using System;

namespace Prism.Models
{
    public class PaymentAccountSummary : Model, IComparable<PaymentAccountSummary>, IEquatable<PaymentAccountSummary>, IMergeable<PaymentAccountSummary>
    {
        private string id;
        private AccountType type;
        private AccountSubtype subtype;
        private string name;
        private DateTime? created;
        private DateTime? updated;
        private AccountStatus? accountStatus;
        private AccountOwnerType? ownerType;
        private string accountHoldersName;
        /// <summary>
        /// The routing, account and card numbers are plain strings that Merge copies as they are,
        /// with no formatting or checks.
        /// </summary>
        private string routingNumber;
        private string accountNumber;
        private string cardNumber;
        private bool? isSecurityCodeNeeded;
        /// <summary>
        /// The setter compares this array by reference, so a new array with equal contents still
        /// counts as a change.
        /// </summary>
        private Fee[] fees;

        #region Constructor

        public PaymentAccountSummary()
            : base()
        {
        }

        #endregion

        #region General Properties

        /// <summary>
        /// Like every setter in this class, it stores and notifies only when the new value differs,
        /// so when Merge assigns the same Id, nothing is raised.
        /// </summary>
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

        /// <summary>
        /// Not nullable, so a fresh summary holds the enum's default value until a value is
        /// assigned or merged in.
        /// </summary>
        public AccountType Type
        {
            get { return this.type; }
            set
            {
                if (this.type != value)
                {
                    this.type = value;
                    this.OnPropertyChanged(nameof(this.Type));
                }
            }
        }

        public AccountSubtype Subtype
        {
            get { return this.subtype; }
            set
            {
                if (this.subtype != value)
                {
                    this.subtype = value;
                    this.OnPropertyChanged(nameof(this.Subtype));
                }
            }
        }

        public string Name
        {
            get { return this.name; }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged(nameof(this.Name));
                }
            }
        }

        public Fee[] Fees
        {
            get { return this.fees; }
            set
            {
                if (this.fees != value)
                {
                    this.fees = value;
                    this.OnPropertyChanged(nameof(this.Fees));
                }
            }
        }

        public DateTime? Created
        {
            get { return this.created; }
            set
            {
                // Nullable comparison: null to a value, or a value to null, counts as a change,
                // while null to null does not.
                if (this.created != value)
                {
                    this.created = value;
                    this.OnPropertyChanged(nameof(this.Created));
                }
            }
        }

        public DateTime? Updated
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

        public AccountStatus? AccountStatus
        {
            get { return this.accountStatus; }
            set
            {
                if (this.accountStatus != value)
                {
                    this.accountStatus = value;
                    this.OnPropertyChanged(nameof(this.AccountStatus));
                }
            }
        }

        public AccountOwnerType? OwnerType
        {
            get { return this.ownerType; }
            set
            {
                if (this.ownerType != value)
                {
                    this.ownerType = value;
                    this.OnPropertyChanged(nameof(this.OwnerType));
                }
            }
        }

        #endregion

        #region Type-Specific Properties

        public string AccountHoldersName
        {
            get { return this.accountHoldersName; }
            set
            {
                if (this.accountHoldersName != value)
                {
                    this.accountHoldersName = value;
                    this.OnPropertyChanged(nameof(this.AccountHoldersName));
                }
            }
        }

        public string RoutingNumber
        {
            get { return this.routingNumber; }
            set
            {
                if (this.routingNumber != value)
                {
                    this.routingNumber = value;
                    this.OnPropertyChanged(nameof(this.RoutingNumber));
                }
            }
        }

        public string AccountNumber
        {
            get { return this.accountNumber; }
            set
            {
                if (this.accountNumber != value)
                {
                    this.accountNumber = value;
                    this.OnPropertyChanged(nameof(this.AccountNumber));
                }
            }
        }

        public string CardNumber
        {
            get { return this.cardNumber; }
            set
            {
                if (this.cardNumber != value)
                {
                    this.cardNumber = value;
                    this.OnPropertyChanged(nameof(this.CardNumber));
                }
            }
        }

        public bool? IsSecurityCodeNeeded
        {
            get { return this.isSecurityCodeNeeded; }
            set
            {
                // Has three states, so setting false over null is a change and raises
                // PropertyChanged.
                if (this.isSecurityCodeNeeded != value)
                {
                    this.isSecurityCodeNeeded = value;
                    this.OnPropertyChanged(nameof(this.IsSecurityCodeNeeded));
                }
            }
        }

        #endregion

        #region IComparable

        public int CompareTo(PaymentAccountSummary other)
        {
            // Returning 1 ranks this summary after a null, so null entries sort first.
            if (other == null)
            {
                return 1;
            }

            // A missing Created becomes DateTime.MinValue and the sign is then flipped, so the
            // newest come first and undated summaries go last. Example: if this was created after
            // other, the comparison gives 1, which is negated to -1, so this sorts earlier.
            return -1 * this.Created.GetValueOrDefault().CompareTo(other.Created.GetValueOrDefault());
        }

        #endregion

        #region IEquatable

        public bool Equals(PaymentAccountSummary other)
        {
            if (other == null)
            {
                return false;
            }

            // Only Id decides equality; type, name and account numbers are ignored, and two null
            // Ids are equal.
            return string.Equals(this.Id, other.Id);
        }

        #endregion

        #region Merge

        public bool Merge(PaymentAccountSummary update)
        {
            // A null update throws before the tracker is ever opened.
            if (update == null)
            {
                throw new ArgumentNullException(nameof(update));
            }

            using (var tracker = this.GetTracker())
            {
                // Thirteen properties are copied; Fees is not among them and keeps whatever value
                // it already had.
                this.Id = update.Id;
                this.Type = update.Type;
                this.Subtype = update.Subtype;
                this.Name = update.Name;
                this.Created = update.Created;
                this.Updated = update.Updated;
                this.AccountStatus = update.AccountStatus;
                this.OwnerType = update.OwnerType;
                this.AccountHoldersName = update.AccountHoldersName;
                this.RoutingNumber = update.RoutingNumber;
                this.AccountNumber = update.AccountNumber;
                this.CardNumber = update.CardNumber;
                this.IsSecurityCodeNeeded = update.IsSecurityCodeNeeded;

                // Read inside the using block, before the tracker is disposed.
                return tracker.ChangeCount > 0;
            }
        }

        #endregion
    }
}
