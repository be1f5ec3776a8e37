/*
 * Holds a mutable amount paired with a PayableAmountType, and raises a change notification only
 * when a setter receives a different value.
 */
using System;

namespace Prism.Models
{
    public class PayableAmount : Core.Model
    {
        PayableAmountType type;
        decimal amount;

        public PayableAmount()
        {
        }

        public decimal Amount
        {
            get => this.amount;
            set
            {
                // Equal values are ignored, and decimal equality ignores scale. So assigning 5.0
                // over 5.00 counts as no change, raises nothing and keeps the old scale.
                if (this.amount != value)
                {
                    this.amount = value;
                    this.OnPropertyChanged(nameof(Amount));
                }
            }
        }

        public PayableAmountType Type
        {
            get => this.type;
            set
            {
                if (this.type != value)
                {
                    this.type = value;
                    this.OnPropertyChanged(nameof(Type));
                }
            }
        }
    }
}
