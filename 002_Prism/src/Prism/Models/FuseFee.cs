/*
 * Holds a fee described entirely by strings (name, description, value, percent) plus a
 * FuseFeeType, raising change notifications through the Model base when a property actually
 * changes. Clone copies all five properties into a new instance, while Equals compares only Type,
 * Name, Value and Description, so two fees that differ only in Percent are equal.
 */
using Prism.Models.Core;

namespace Prism.Models
{
    public class FuseFee : Model, System.IEquatable<FuseFee>
    {
        private FuseFeeType type;
        private string name;
        private string description;
        private string value;
        private string percent;

        #region Constructors
        public FuseFee() { }
        #endregion

        #region Properties
        public FuseFeeType Type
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
        public string Description
        {
            get => description;
            set
            {
                if (description != value)
                {
                    description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }
        public string Value
        {
            get => value;
            set
            {
                // The setter writes to this.value because the parameter named value shadows the
                // field.
                if (this.value != value)
                {
                    this.value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }
        public string Percent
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
        #endregion

        /// <summary>
        /// A plain property copy into an object initializer; the new instance starts with no change
        /// subscribers.
        /// </summary>
        public FuseFee Clone() => new FuseFee
        {
            Name = Name,
            Description = Description,
            Percent = Percent,
            Type = Type,
            Value = Value
        };

        /// <summary>
        /// A null other returns false, and Percent is not part of the comparison.
        /// </summary>
        public bool Equals(FuseFee other)
        {
            if (other is null)
                return false;
            if (Type != other.Type || Name != other.Name || Value != other.Value || Description != other.Description)
                return false;
            return true;
        }
    }
}
