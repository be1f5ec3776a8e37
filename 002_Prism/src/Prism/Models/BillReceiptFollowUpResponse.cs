/*
 * Models a recorded answer to a follow-up field: its name, the value given, the field type and
 * when it was created. Setters notify only on a real change. Merge copies these properties from
 * another response inside a tracker scope and returns whether any changed. Clone is a Merge into a
 * new instance.
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
    public class BillReceiptFollowUpResponse : Model, IMergeable<BillReceiptFollowUpResponse>, ICloneable<BillReceiptFollowUpResponse>
    {
        string name = default(string);
        string value = default(string);

		BillReceiptFollowUpFieldType fieldType = default(BillReceiptFollowUpFieldType);
        DateTime created = default(DateTime);

        public BillReceiptFollowUpResponse()
        {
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

        public BillReceiptFollowUpFieldType FieldType {
            get { return fieldType; }
            set {
                if (fieldType != value) {
                    fieldType = value;
                    OnPropertyChanged(nameof(FieldType));
                }
            }
        }

        public DateTime Created {
            get { return created; }
            set {
                if (created != value) {
                    created = value;
                    OnPropertyChanged(nameof(Created));
                }
            }
        }

        public BillReceiptFollowUpResponse Clone()
        {
            var response = new BillReceiptFollowUpResponse();
            response.Merge(this);
            return response;
        }

        /// <summary>
        /// other must be non-null. It reads other's private field directly as well as its
        /// properties, which works because both are instances of this class.
        /// </summary>
        public bool Merge(BillReceiptFollowUpResponse other)
        {
            using (var tracker = GetTracker())
            {
                Created = other.Created;
                FieldType = other.FieldType;
                Name = other.Name;
                Value = other.Value;
                FieldType = other.fieldType;

                // Evaluated inside the using block, so the tracker's count is taken before it is
                // disposed.
                return tracker.ChangeCount > 0;
            }
        }
    }
}
