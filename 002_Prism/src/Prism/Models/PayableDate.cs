/*
 * Holds a mutable, nullable date paired with a PayableDateType, and raises a change notification
 * only when a setter receives a different value.
 */
using System;

namespace Prism.Models
{
    public class PayableDate : Core.Model
    {
        DateTime? date;
        PayableDateType type;

        public PayableDate()
        {
        }

        public DateTime? Date
        {
            get => this.date;
            set
            {
                // Two nulls are equal, and null against a date is not. DateTime equality compares
                // ticks only, so a value differing only in Kind raises nothing and keeps the old
                // Kind.
                if (this.date != value)
                {
                    this.date = value;
                    this.OnPropertyChanged(nameof(Date));
                }
            }
        }

        public PayableDateType Type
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
