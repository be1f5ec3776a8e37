/*
 * Models one input field on a follow-up: name, text, value, a field type, an optional card subtype
 * and optional amount bounds. Each setter notifies only when the value really changes. Merge
 * copies all eight instance properties from an update inside a tracker scope and returns whether
 * any changed. Clone is a Merge into a new instance.
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
    public class BillReceiptFollowUpField : Model, IMergeable<BillReceiptFollowUpField>, ICloneable<BillReceiptFollowUpField>
    {
        bool isDefault = default(bool);
        string name = default(string);
        string text = default(string);
        string value = default(string);
        BillReceiptFollowUpFieldType type = default(BillReceiptFollowUpFieldType);
        AccountSubtype? cardNumberType = default(AccountSubtype?);
        decimal? maximumAmount = default(decimal?);
        decimal? minimumAmount = default(decimal?);

        public BillReceiptFollowUpField()
        {
        }

        /// <summary>
        /// A fixed limit of 255, exposed statically for callers; nothing in this class reads it.
        /// </summary>
        public static int MaxTextLength =>  255;

        public bool Default {
            get { return isDefault; }
            set {
                if (isDefault != value) {
                    isDefault = value;
                    OnPropertyChanged(nameof(Default));
                }
            }
        }

        public string Name {
            get { return name; }
            set {
                if (name != value) {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Text {
            get { return text; }
            set {
                if (text != value) {
                    text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        /// <summary>
        /// `this.value` is the backing field and the bare `value` is the setter's argument.
        /// </summary>
        public string Value {
            get { return value; }
            set {
                if (this.value != value) {
                    this.value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public BillReceiptFollowUpFieldType Type {
            get { return type; }
            set {
                if (type != value) {
                    type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        /// <summary>
        /// Nullable, so "no card subtype" can be told apart from the enum's default member. The
        /// lifted != treats null and a set value as different.
        /// </summary>
        public AccountSubtype? CardNumberType {
            get { return cardNumberType; }
            set {
                if (cardNumberType != value) {
                    cardNumberType = value;
                    OnPropertyChanged(nameof(CardNumberType));
                }
            }
        }

        /// <summary>
        /// Null means no upper bound was supplied. Moving between null and any number raises a
        /// notification.
        /// </summary>
        public decimal? MaximumAmount {
            get { return maximumAmount; }
            set {
                if (maximumAmount != value) {
                    maximumAmount = value;
                    OnPropertyChanged(nameof(MaximumAmount));
                }
            }
        }

        public decimal? MinimumAmount {
            get { return minimumAmount; }
            set {
                if (minimumAmount != value) {
                    minimumAmount = value;
                    OnPropertyChanged(nameof(MinimumAmount));
                }
            }
        }

        public BillReceiptFollowUpField Clone()
        {
            var field = new BillReceiptFollowUpField();
            field.Merge(this);
            return field;
        }

        /// <summary>
        /// update must be non-null. The order of assignments does not change the result, because
        /// each property is set independently and the tracker's count is read once at the end.
        /// </summary>
        public bool Merge(BillReceiptFollowUpField update)
        {
            using (var tracker = GetTracker())
            {
                CardNumberType = update.CardNumberType;
                Default = update.Default;
                MaximumAmount = update.MaximumAmount;
                MinimumAmount = update.MinimumAmount;
                Name = update.Name;
                Text = update.Text;
                Type = update.Type;
                Value = update.Value;
                return tracker.ChangeCount > 0;
            }
        }
    }
}
