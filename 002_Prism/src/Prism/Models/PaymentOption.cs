/*
 * Describes one way to pay, tied to an account and a biller, with amount limits and fees, and
 * raises PropertyChanged when a value changes. It has no Id, so Equals compares all eight
 * properties, including the fee list item by item. Clone and Merge share one path: Clone merges
 * the source into a new instance, which copies every property.
 */
using Prism.Models.Core;
using System;
using System.Linq;

namespace Prism.Models
{
    public class PaymentOption : Model, IMergeable<PaymentOption>, ICloneable<PaymentOption>
    {
        private PaymentOptionType type;
        private AccountSubtype subtype;
        private decimal? minimumPaymentAmount;
        private decimal? maximumPaymentAmount;
        /// <summary>
        /// An array reference: Merge and Clone assign it directly, so the source and the clone
        /// share one array, and a change to an element shows in both.
        /// </summary>
        private Fee[] fees;
        private string accountId;
        private string billerId;
        private AccountFundingType fundingType;

        #region Constructors

        public PaymentOption()
            : base()
        {
        }

        #endregion

        #region Properties

        public PaymentOptionType Type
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

        /// <summary>
        /// A nullable bound; in Equals, a null here matches only another null.
        /// </summary>
        public decimal? MinimumPaymentAmount
        {
            get { return this.minimumPaymentAmount; }
            set
            {
                if (this.minimumPaymentAmount != value)
                {
                    this.minimumPaymentAmount = value;
                    this.OnPropertyChanged(nameof(this.MinimumPaymentAmount));
                }
            }
        }
        public decimal? MaximumPaymentAmount
        {
            get { return this.maximumPaymentAmount; }
            set
            {
                if (this.maximumPaymentAmount != value)
                {
                    this.maximumPaymentAmount = value;
                    this.OnPropertyChanged(nameof(this.MaximumPaymentAmount));
                }
            }
        }

        public Fee[] Fees
        {
            get { return this.fees; }
            set
            {
                // Reference comparison: assigning a different array that holds identical fees
                // still raises PropertyChanged.
                if (this.fees != value)
                {
                    this.fees = value;
                    this.OnPropertyChanged(nameof(this.Fees));
                }
            }
        }

        public string AccountId
        {
            get { return this.accountId; }
            set
            {
                if (this.accountId != value)
                {
                    this.accountId = value;
                    this.OnPropertyChanged(nameof(this.AccountId));
                }
            }
        }

        public string BillerId
        {
            get { return this.billerId; }
            set
            {
                if (this.billerId != value)
                {
                    this.billerId = value;
                    this.OnPropertyChanged(nameof(this.BillerId));
                }
            }
        }

        public AccountFundingType FundingType
        {
            get { return this.fundingType; }
            set
            {
                if (this.fundingType != value)
                {
                    this.fundingType = value;
                    this.OnPropertyChanged(nameof(this.FundingType));
                }
            }
        }

        #endregion

        #region Comparison Methods

        /// <summary>
        /// Fees match when both refer to the same array, which covers both being null, or when both
        /// are non-null, have equal length, and each element Equals the element at the same index
        /// in the other. Order matters, so [a, b] against [b, a] is unequal unless a equals b.
        /// </summary>
        public bool Equals(PaymentOption other)
        {
            if (other == null)
            {
                return false;
            }

            /* Compare if the data is the same. */
            if (this.Type == other.Type &&
                this.Subtype == other.Subtype &&
                this.MinimumPaymentAmount == other.MinimumPaymentAmount &&
                this.MaximumPaymentAmount == other.MaximumPaymentAmount &&
                this.AccountId == other.AccountId &&
                this.BillerId == other.BillerId &&
                this.FundingType == other.FundingType &&
                (this.Fees == other.Fees ||
                 (this.Fees != null && other.Fees != null &&
                  this.Fees.Length == other.Fees.Length &&
                  !this.Fees.Where((t, i) => !t.Equals(other.Fees[i])).Any())))
            {
                return true;
            }

            /* Otherwise, they are not equal. */
            return false;
        }

        #endregion

        #region Clone

        public PaymentOption Clone()
        {
            var clone = new PaymentOption();
            // Merge copies every property, so the clone is equal to the source under Equals and
            // shares its Fees array.
            clone.Merge(this);

            return clone;
        }

        #endregion

        #region Update Methods

        public bool Merge(PaymentOption option)
        {
            // With no Id to keep, Merge overwrites all eight properties; each setter stands alone,
            // so the order of assignment does not affect the result.
            using (var tracker = this.GetTracker())
            {
                this.AccountId = option.AccountId;
                this.BillerId = option.BillerId;
                this.Fees = option.Fees;
                this.FundingType = option.FundingType;
                this.MaximumPaymentAmount = option.MaximumPaymentAmount;
                this.MinimumPaymentAmount = option.MinimumPaymentAmount;
                this.Subtype = option.Subtype;
                this.Type = option.Type;

                // True when at least one assignment counted as a change, read before the tracker
                // is disposed.
                return tracker.ChangeCount > 0;
            }
        }

        #endregion
    }
}
