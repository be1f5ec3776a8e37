/*
 * Models one action choice on a follow-up: a name, display text, a value and a default flag, each
 * with a setter that notifies only on a real change. Merge copies all four properties from an
 * update inside a tracker scope and returns whether any changed. Clone is a Merge into a new
 * instance.
 */
using Prism.Models.Core;

namespace Prism.Models
{
    public class BillReceiptFollowUpAction : Model, IMergeable<BillReceiptFollowUpAction>, ICloneable<BillReceiptFollowUpAction>
    {
        bool @default = default(bool);
        string name = default(string);
        string text = default(string);
        string value = default(string);

        public BillReceiptFollowUpAction()
        {
        }

        public bool Default {
            get { return @default; }
            set {
                if (@default != value) {
                    @default = value;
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
        /// Inside the setter, `this.value` is the backing field and the bare `value` is the
        /// incoming argument.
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

        public BillReceiptFollowUpAction Clone()
        {
            var action = new BillReceiptFollowUpAction();
            action.Merge(this);
            return action;
        }

        /// <summary>
        /// update must be non-null. ChangeCount is read inside the using block, before the tracker
        /// is disposed.
        /// </summary>
        public bool Merge(BillReceiptFollowUpAction update)
        {
            using (var tracker = GetTracker())
            {
                Default = update.Default;
                Name = update.Name;
                Text = update.Text;
                Value = update.Value;
                return tracker.ChangeCount > 0;
            }
        }
    }
}
