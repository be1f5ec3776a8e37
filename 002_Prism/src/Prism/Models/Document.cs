using System;
using Prism.Models.Core;

namespace Prism.Models
{
    /// <summary>
    /// A document a biller holds for an account (a statement or a notice), shaped like Billstub:
    /// setters raise a change only when the value differs, so Merge counts real changes.
    /// </summary>
    public class Document : Model, ICloneable<Document>, IComparable<Document>, IEquatable<Document>, IMergeable<Document>
    {
        private string id;
        private string subServiceId;
        private DateTime updated;

        public string Id
        {
            get { return this.id; }
            set
            {
                if (this.id != value)
                {
                    this.id = value;
                    this.OnPropertyChanged(nameof(Id));
                }
            }
        }

        public string SubServiceId
        {
            get { return this.subServiceId; }
            set
            {
                if (this.subServiceId != value)
                {
                    this.subServiceId = value;
                    this.OnPropertyChanged(nameof(SubServiceId));
                }
            }
        }

        public DateTime Updated
        {
            get { return this.updated; }
            set
            {
                if (this.updated != value)
                {
                    this.updated = value;
                    this.OnPropertyChanged(nameof(Updated));
                }
            }
        }

        /// <summary>
        /// Orders documents by Updated; a null other sorts before this document.
        /// </summary>
        public int CompareTo(Document other)
        {
            if (other == null)
            {
                return 1;
            }

            return this.Updated.CompareTo(other.Updated);
        }

        /// <summary>
        /// Equality uses only Id, while CompareTo uses only Updated, so CompareTo returning 0 does
        /// not mean Equals is true. Two documents whose Id is null are equal.
        /// </summary>
        public bool Equals(Document other)
        {
            if (other == null)
            {
                return false;
            }

            return Id == other.Id;
        }

        public Document Clone()
        {
            // A clone holds exactly the fields Merge assigns, so a new field must be added to
            // Merge or clones will lack it.
            var clone = new Document();
            clone.Merge(this);
            return clone;
        }

        public bool Merge(Document update)
        {
            if (update == null)
            {
                throw new ArgumentNullException(nameof(update));
            }

            using (var tracker = GetTracker())
            {
                Id = update.Id;
                SubServiceId = update.SubServiceId;
                Updated = update.Updated;
                // ChangeCount is read before the tracker is disposed at the end of the using
                // block.
                return tracker.ChangeCount > 0;
            }
        }
    }
}
