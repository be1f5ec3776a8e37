/*
 * Holds receipt follow-ups with lookup by Id or by the Active flag, deep copying through each
 * follow-up's Clone, and merging another set matched by Id and compared by Updated.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
    public class BillReceiptFollowUpCollection: SortedObservableCollection<BillReceiptFollowUp>, ICloneable<BillReceiptFollowUpCollection>
    {
        public BillReceiptFollowUpCollection() {}

        public BillReceiptFollowUp GetById(string id)
        {
            return (this.FirstOrDefault((f) => (f.Id == id)));
        }

        public BillReceiptFollowUp GetActiveFollowUp()
        {
            // Returns the first active follow-up in collection order, or null when none is active.
            return (this.FirstOrDefault((f) => f.Active));
        }

        public BillReceiptFollowUpCollection Clone()
        {
            var clone = new BillReceiptFollowUpCollection();
            foreach(var followUp in this) {
                clone.Add(followUp.Clone());
            }

            return clone;
        }

        public bool Merge(ICollection<BillReceiptFollowUp> other)
        {
            return(Merge(other, (b1, b2) => b1.Id.CompareTo(b2.Id), (b1, b2) => b1.Updated.CompareTo(b2.Updated)));
        }
    }
}
