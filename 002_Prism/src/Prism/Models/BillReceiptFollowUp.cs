/*
 * Models one follow-up entry on a bill receipt, with action and field arrays, message text, a
 * type, read and active flags, and timestamps; every setter notifies only on a real change.
 * CompareTo puts active entries before inactive ones and newer entries before older ones. Merge
 * copies every property from an update inside a tracker scope and returns whether any changed.
 * Clone merges into a new entry and then replaces both arrays with the results of
 * ArrayUtility.Clone.
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
    public class BillReceiptFollowUp : Model, IComparable<BillReceiptFollowUp>, IMergeable<BillReceiptFollowUp>, ICloneable<BillReceiptFollowUp>
    {
        BillReceiptFollowUpAction[] actions = default(BillReceiptFollowUpAction[]);
        BillReceiptFollowUpField[] fields = default(BillReceiptFollowUpField[]);

        bool active = default(bool);
        DateTime created = default(DateTime);
        string id = default(string);
        BillReceiptFollowUpType type = default(BillReceiptFollowUpType);
        DateTime updated = default(DateTime);
        bool unread = default(bool);
        string message = default(string);
        string title = default(string);
        string helpTopicId = default(string);
        string additionalMessage = default(string);
        decimal? minPaymentAmount = default(decimal?);

        public BillReceiptFollowUp()
        {
        }

        /// <summary>
        /// The comparison is by array reference, not by contents, so assigning a different array
        /// with equal elements still raises a notification.
        /// </summary>
        public BillReceiptFollowUpAction[] Actions {
            get { return actions; }
            set {
                if (actions != value) {
                    actions = value;
                    OnPropertyChanged(nameof(Actions));
                }
            }
        }

        /// <summary>
        /// Same reference comparison as Actions: a new array with the same elements counts as a
        /// change.
        /// </summary>
        public BillReceiptFollowUpField[] Fields {
            get { return fields; }
            set {
                if (fields != value) {
                    fields = value;
                    OnPropertyChanged(nameof(Fields));
                }
            }
        }

        public bool Active {
            get { return active; }
            set {
                if (active != value) {
                    active = value;
                    OnPropertyChanged(nameof(Active));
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

        public string Id {
            get { return id; }
            set {
                if (id != value) {
                    id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }

        public BillReceiptFollowUpType Type {
            get { return type; }
            set {
                if (type != value) {
                    type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        public DateTime Updated {
            get { return updated; }
            set {
                if (updated != value) {
                    updated = value;
                    OnPropertyChanged(nameof(Updated));
                }
            }
        }

        public bool Unread {
            get { return unread; }
            set {
                if (unread != value) {
                    unread = value;
                    OnPropertyChanged(nameof(Unread));
                }
            }
        }

        public string Message {
            get { return message; }
            set {
                if (message != value) {
                    message = value;
                    OnPropertyChanged(nameof(Message));
                }
            }
        }

        public string Title {
            get { return title; }
            set {
                if (title != value) {
                    title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public string HelpTopicId {
            get { return helpTopicId; }
            set {
                if (helpTopicId != value) {
                    helpTopicId = value;
                    OnPropertyChanged(nameof(HelpTopicId));
                }
            }
        }

        public string AdditionalMessage {
            get { return additionalMessage; }
            set {
                if (additionalMessage != value) {
                    additionalMessage = value;
                    OnPropertyChanged(nameof(AdditionalMessage));
                }
            }
        }

        public decimal? MinPaymentAmount {
            get { return minPaymentAmount; }
            set {
                if (minPaymentAmount != value) {
                    minPaymentAmount = value;
                    OnPropertyChanged(nameof(MinPaymentAmount));
                }
            }
        }

        /// <summary>
        /// bool.CompareTo orders false before true, and the negation flips that, so an active entry
        /// returns -1 against an inactive one. When both have the same Active value, the later
        /// Updated comes first. A null other returns 1.
        /// </summary>
        public int CompareTo(BillReceiptFollowUp other)
        {
            if (other == null)
                return 1;

            var check = -Active.CompareTo(other.Active);
            if (check != 0)
                return check;

            return -Updated.CompareTo(other.Updated);
        }

        public BillReceiptFollowUp Clone()
        {
            var followUp = new BillReceiptFollowUp();
            followUp.Merge(this);
            // Merge has just copied the source's array references into the clone. These two lines
            // must run after Merge, because before it the clone's arrays are still null.
            followUp.Actions = ArrayUtility.Clone(followUp.Actions);
            followUp.Fields = ArrayUtility.Clone(followUp.Fields);
            return followUp;
        }

        /// <summary>
        /// update must be non-null. Actions and Fields are taken by reference here; only Clone
        /// replaces them afterwards.
        /// </summary>
        public bool Merge(BillReceiptFollowUp update)
        {
            using (var tracker = GetTracker())
            {
                Actions = update.Actions;
                Fields = update.Fields;
                Active = update.Active;
                AdditionalMessage = update.AdditionalMessage;
                Created = update.Created;
                HelpTopicId = update.HelpTopicId;
                Message = update.Message;
                Id = update.Id;
                Title = update.Title;
                Type = update.Type;
                Unread = update.Unread;
                Updated = update.Updated;
				MinPaymentAmount = update.MinPaymentAmount;

				// The return value is computed inside the using block, so ChangeCount is read
				// before the tracker is disposed.
				return tracker.ChangeCount > 0;
            }
        }
    }
}
