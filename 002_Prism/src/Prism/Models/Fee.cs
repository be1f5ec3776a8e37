/*
 * Models one fee made of a flat Value plus an optional Percent, applied as a fraction of the
 * amount paid, with optional limits and rounding. IsApplicable and IsPotentiallyApplicable decide
 * whether the fee applies to a payment type and amount. GetFeesPaid computes the fee forward from
 * an amount, while GetAmountPaidFromTotalPaid works backward from a total that already includes
 * the fee. Clone and Merge copy every property and Equals compares them; setters raise change
 * notifications only on an actual change, and Merge reports changes through the Model base's
 * tracker.
 */
using Prism.Models.Core;
using Prism.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using TinyJson;

namespace Prism.Models
{
    /// <summary>
    /// Represents a fee in fee calculation and schedule.
    /// </summary>
    public class Fee : Model, ICloneable<Fee>, IEquatable<Fee>, IMergeable<Fee>
    {
        #region Fields
        private FeeType type;
        private string name;
        private decimal value;
        private decimal? percent;
        private int? delay;
        private ObservableCollection<RecordPaymentType> applicablePaymentTypes;
        private decimal? minimumApplicableAmount;
        private decimal? maximumApplicableAmount;
        private bool ceiling;
        #endregion

        #region Constructors
        public Fee() { }
        #endregion

        #region Properties
        public FeeType Type
        {
            get => type;
            set
            {
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }
        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        public decimal Value
        {
            get => value;
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }
        public decimal? Percent
        {
            get => percent;
            set
            {
                if (percent != value)
                {
                    percent = value;
                    OnPropertyChanged(nameof(Percent));
                }
            }
        }
        public int? Delay
        {
            get => delay;
            set
            {
                if (delay != value)
                {
                    delay = value;
                    OnPropertyChanged(nameof(Delay));
                }
            }
        }
        public bool Ceiling
        {
            get => ceiling;
            set
            {
                if (ceiling != value)
                {
                    ceiling = value;
                    OnPropertyChanged(nameof(Ceiling));
                }
            }
        }
        public decimal? MinimumApplicableAmount
        {
            get => minimumApplicableAmount;
            set
            {
                if (minimumApplicableAmount != value)
                {
                    minimumApplicableAmount = value;
                    OnPropertyChanged(nameof(MinimumApplicableAmount));
                }
            }
        }
        public decimal? MaximumApplicableAmount
        {
            get => maximumApplicableAmount;
            set
            {
                if (maximumApplicableAmount != value)
                {
                    maximumApplicableAmount = value;
                    OnPropertyChanged(nameof(MaximumApplicableAmount));
                }
            }
        }

        /// <summary>
        /// Serialized under the JSON name "ApplicableAccounts". The getter creates an empty
        /// collection when the field is null, so it never returns null even after null is assigned.
        /// An empty collection means no restriction by payment type.
        /// </summary>
        [JsonPropertyAttribute(PropertyName = "ApplicableAccounts")]
        public ObservableCollection<RecordPaymentType> ApplicablePaymentTypes
        {
            get
            {
                if (applicablePaymentTypes == null)
                {
                    applicablePaymentTypes = new ObservableCollection<RecordPaymentType>();
                }

                return applicablePaymentTypes;
            }
            set
            {
                // Unlike the other properties, this setter raises no change notification.
                applicablePaymentTypes = value;
            }
        }

        #endregion

        public bool IsPercentage()
        {
            // Decided only by whether Percent has a value; Value may still be nonzero, giving a
            // mixed fee.
            return percent.HasValue;
        }

        public bool IsPotentiallyApplicable(RecordPaymentType paymentType)
        {
            var paymentTypes = ApplicablePaymentTypes;
            // An empty list means every payment type qualifies; otherwise the type must be in the
            // list. Unlike IsApplicable, this does not check the amount limits.
            if (paymentTypes.Any() && !paymentTypes.Contains(paymentType))
                return false;

            return true;
        }

        public bool IsApplicable(decimal amountPaid, RecordPaymentType paymentType)
        {
            var paymentTypes = ApplicablePaymentTypes;
            if (paymentTypes.Any() && !paymentTypes.Contains(paymentType))
                return false;

            // Both limits are inclusive: with a minimum of 10, an amount of exactly 10 qualifies
            // and 9.99 does not.
            if (MinimumApplicableAmount.HasValue)
            {
                if (MinimumApplicableAmount.Value > amountPaid)
                    return false;
            }
            if (MaximumApplicableAmount.HasValue)
            {
                if (MaximumApplicableAmount.Value < amountPaid)
                    return false;
            }
            return true;
        }

        public decimal GetFeesPaid(decimal amountPaid)
        {
            var feesPaid = Value;
            // Percent is a fraction, not a whole number. Value 1.50, Percent 0.03 and an amount of
            // 100 give 1.50 + 3.00 = 4.50.
            if (Percent.HasValue)
                feesPaid += amountPaid * (Percent.Value);

            // Ceiling rounds up to a whole unit, so 4.50 becomes 5. Otherwise the fee is rounded
            // to two decimals using Math.Round's default rule, which rounds midpoints to even.
            if (Ceiling)
                feesPaid = Math.Ceiling(feesPaid);
            else
                feesPaid = Math.Round(feesPaid, 2);
            return feesPaid;
        }

        /// <summary>
        /// Inverts GetFeesPaid. With a total of 104.50, Value 1.50 and Percent 0.03, (104.50 −
        /// 1.50) / 1.03 = 100, so the fee is 4.50. The fee is then clamped and rounded, and the
        /// amount is recomputed as total minus fee, so the two outputs always sum to totalPaid.
        /// </summary>
        public decimal GetAmountPaidFromTotalPaid(decimal totalPaid, out decimal feesPaid)
        {
            // Calculate the portion that the amount paid takes up of
            // the total as (amountPaid + fee + (amountPaid * percent) = total).
            var amountPaid = totalPaid - Value;
            // Factor in the percentage fees.
            if (Percent.HasValue)
                amountPaid = amountPaid / (1 + Percent.Value);

            feesPaid = totalPaid - amountPaid;
            // Here the minimum and maximum bound the fee itself, whereas IsApplicable compares
            // them with the amount paid. With a minimum of 5, the 4.50 fee above becomes 5 and the
            // returned amount 99.50.
            if (MinimumApplicableAmount.HasValue)
            {
                if (feesPaid < MinimumApplicableAmount.GetValueOrDefault() && MinimumApplicableAmount.HasValue)
                    feesPaid = MinimumApplicableAmount.Value;
            }
            if (MaximumApplicableAmount.HasValue)
            {
                if (feesPaid > MaximumApplicableAmount.GetValueOrDefault() && MaximumApplicableAmount.HasValue)
                    feesPaid = MaximumApplicableAmount.Value;
            }
            // Rounding after clamping gives the returned fee the same rounding as GetFeesPaid,
            // even when a limit applied.
            if (Ceiling)
                feesPaid = Math.Ceiling(feesPaid);
            else
                feesPaid = Math.Round(feesPaid, 2);

            // Calculate amount paid from the final fees paid.
            amountPaid = totalPaid - feesPaid;
            return amountPaid;
        }

        public string GetDescription(decimal? amountPaid)
        {
            var builder = new StringBuilder();
            // With Ceiling set and a known amount, the description is the rounded-up fee itself.
            // Otherwise it describes the rate as a percentage, then " + ", then the flat value. A
            // zero flat value is omitted, and a fee with no percent and zero value yields an empty
            // string.
            if (Ceiling && amountPaid.HasValue)
            {
                var total = GetFeesPaid(amountPaid.Value);
                builder.Append(total.ToCurrencyUsdShort());
            }
            else
            {
                if (Percent.HasValue)
                {
                    var percent = Percent.Value;
                    builder.Append(percent.ToPercentage());
                }
                if (Value > 0)
                {
                    if (Percent.HasValue)
                        builder.Append(" + ");
                    builder.Append(Value.ToCurrencyUsdShort());
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Built by merging into a fresh instance, so the clone gets its own copy of the
        /// payment-type list.
        /// </summary>
        public Fee Clone()
        {
            var fee = new Fee();
            fee.Merge(this);
            return fee;
        }

        #region IEquatable
        public bool Equals(Fee other)
        {
            if (other is null)
                return false;
            if (Type != other.Type ||
                Name != other.Name ||
                Value != other.Value ||
                Delay != other.Delay ||
                Percent != other.Percent ||
                Ceiling != other.Ceiling ||
                MinimumApplicableAmount != other.MinimumApplicableAmount ||
                MaximumApplicableAmount != other.MaximumApplicableAmount)
                return false;
            var otherPaymentTypes = other.ApplicablePaymentTypes;
            var paymentTypes = ApplicablePaymentTypes;
            // Payment types are compared position by position, so the same types in a different
            // order make the fees unequal.
            if (paymentTypes.Count != otherPaymentTypes.Count)
                return false;
            for (int i = 0; i < paymentTypes.Count; i++)
            {
                if (paymentTypes[i] != otherPaymentTypes[i])
                    return false;
            }
            return true;
        }
        #endregion

        #region IMerging
        public bool Merge(Fee other)
        {
            using (var tracker = GetTracker())
            {
                // A new collection is built so the two fees never share one list; later edits to
                // one list do not affect the other.
                ApplicablePaymentTypes = new ObservableCollection<RecordPaymentType>(other.ApplicablePaymentTypes);
                Ceiling = other.Ceiling;
                Delay = other.Delay;
                MaximumApplicableAmount = other.MaximumApplicableAmount;
                MinimumApplicableAmount = other.MinimumApplicableAmount;
                Name = other.Name;
                Percent = other.Percent;
                Type = other.Type;
                Value = other.Value;
                // True when the tracker recorded at least one property change inside this block.
                return tracker.ChangeCount > 0;
            }
        }
        #endregion
    }
}
