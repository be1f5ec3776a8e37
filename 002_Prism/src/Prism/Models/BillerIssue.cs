/*
 * Holds one biller issue as a change-notifying model: each setter writes its field and raises
 * OnPropertyChanged only when the new value differs, so assigning an equal value is silent. Order
 * is by Name and identity is by Id. Merge copies another instance's properties inside a tracker
 * scope and reports whether the tracker counted changes. Clone merges this instance into a fresh
 * one, so it follows Merge's rule of copying Content only from detailed sources.
 */
using Prism.Models.Core;
using System;

namespace Prism.Models
{
    public sealed class BillerIssue : Model, IComparable<BillerIssue>, IEquatable<BillerIssue>, IMergeable<BillerIssue>
    {
        /// <summary>
        /// Backing fields are written only through their properties, so every real change raises a
        /// notification.
        /// </summary>
        private string id;
        private string recordId;
        private string recordName;
        private string name;
        private string summary;
        private string content;
        private int subscriptionCount;

        private DateTime created;
        private DateTime updated;
        /// <summary>
        /// Null while the issue has no close time; the setter's lifted != treats null to a date as
        /// a change.
        /// </summary>
        private DateTime? closed;
        /// <summary>
        /// Merge reads the source's flag to decide whether Content is copied.
        /// </summary>
        private bool detailed;
        private bool subscribed;
        private BillerIssueStatus status;
        private string billNotice;
        private string billUrl;

        public BillerIssue() { }

        public string Id
        {
            get => id;
            set
            {
                // Ordinal string comparison, and null compared with null counts as equal, so no
                // notification is raised.
                if (id != value)
                {
                    id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }
        public string RecordId
        {
            get => recordId;
            set
            {
                if (recordId != value)
                {
                    recordId = value;
                    OnPropertyChanged(nameof(RecordId));
                }
            }
        }
        public string RecordName
        {
            get => recordName;
            set
            {
                if (recordName != value)
                {
                    recordName = value;
                    OnPropertyChanged(nameof(RecordName));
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
        public string Summary
        {
            get => summary;
            set
            {
                if (summary != value)
                {
                    summary = value;
                    OnPropertyChanged(nameof(Summary));
                }
            }
        }

        public string Content
        {
            get => content;
            set
            {
                if (content != value)
                {
                    content = value;
                    OnPropertyChanged(nameof(Content));
                }
            }
        }
        public int SubscriptionCount
        {
            get => subscriptionCount;
            set
            {
                if (subscriptionCount != value)
                {
                    subscriptionCount = value;
                    OnPropertyChanged(nameof(SubscriptionCount));
                }
            }
        }
        public BillerIssueStatus Status
        {
            get => status;
            set
            {
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        public DateTime Created
        {
            get => created;
            set
            {
                if (created != value)
                {
                    created = value;
                    OnPropertyChanged(nameof(Created));
                }
            }
        }
        public DateTime Updated
        {
            get => updated;
            set
            {
                if (updated != value)
                {
                    updated = value;
                    OnPropertyChanged(nameof(Updated));
                }
            }
        }
        public DateTime? Closed
        {
            get => closed;
            set
            {
                if (closed != value)
                {
                    closed = value;
                    OnPropertyChanged(nameof(Closed));
                }
            }
        }

        public bool Detailed
        {
            get => detailed;
            set
            {
                if (detailed != value)
                {
                    detailed = value;
                    OnPropertyChanged(nameof(Detailed));
                }
            }
        }
        public bool Subscribed
        {
            get => subscribed;
            set
            {
                if (subscribed != value)
                {
                    subscribed = value;
                    OnPropertyChanged(nameof(Subscribed));
                }
            }
        }
        public string BillNotice
        {
            get => billNotice;
            set
            {
                if (billNotice != value)
                {
                    billNotice = value;
                    OnPropertyChanged(nameof(BillNotice));
                }
            }
        }
        public string BillUrl
        {
            get => billUrl;
            set
            {
                if (billUrl != value)
                {
                    billUrl = value;
                    OnPropertyChanged(nameof(BillUrl));
                }
            }
        }
        

        /// <summary>
        /// Uses culture-sensitive string.CompareTo on Name; a null argument sorts first, so
        /// x.CompareTo(null) returns 1.
        /// </summary>
        public int CompareTo(BillerIssue other)
        {
            if (other == null)
            {
                return 1;
            }

            return Name.CompareTo(other.Name);
        }
        /// <summary>
        /// Only Id decides equality, with an ordinal match, so two issues with different names but
        /// the same Id are equal, and so are two with null Ids.
        /// </summary>
        public bool Equals(BillerIssue other)
        {
            if (other == null)
            {
                return false;
            }

            // GetHashCode is not overridden here alongside Equals.
            return string.Equals(Id, other.Id);
        }

        public bool Merge(BillerIssue update)
        {
            if (update == null)
            {
                throw new ArgumentNullException(nameof(update));
            }

            // Every assignment runs inside the tracker scope so ChangeCount below covers them all;
            // the using disposes the tracker after the return value is read.
            using (var tracker = GetTracker())
            {
                // Id is overwritten too, so merging a different issue makes this instance take on
                // that issue's identity.
                Id = update.Id;
                RecordId = update.RecordId;
                RecordName = update.RecordName;
                Name = update.Name;
                Created = update.Created;
                Updated = update.Updated;
                Closed = update.Closed;
                Summary = update.Summary;
                SubscriptionCount = update.SubscriptionCount;
                Detailed = update.Detailed;
                Status = update.Status;
                Subscribed = update.Subscribed;
                BillNotice = update.BillNotice;
                BillUrl = update.BillUrl;

                // An update with Detailed false leaves the Content already held, even though
                // Detailed itself was just copied as false.
                if (update.Detailed)
                { 
                    Content = update.Content;
                }

                // True only if the tracker counted at least one change during the assignments
                // above.
                return tracker.ChangeCount > 0;
            }
        }
        /// <summary>
        /// Because copying goes through Merge, cloning an issue whose Detailed is false yields null
        /// Content, since the new instance starts with none.
        /// </summary>
        public BillerIssue Clone()
        {
            var clone = new BillerIssue();
            clone.Merge(this);
            return clone;
        }
    }
}
