/*
 * Keeps receipts in a sorted observable collection and provides lookup by id, deep cloning and
 * merging. GetById tries an exact id match before falling back to the suffix after the last
 * underscore. Merge matches receipts by Id and uses Updated to compare them. A separate view class
 * filters the same receipts down to completed ones and sorts them in reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Models.Core;

namespace Prism.Models
{
    public class ReceiptCollection : SortedObservableCollection<Receipt>, ICloneable<ReceiptCollection>
    {
        #region Constructors

        public ReceiptCollection()
        {
        }

        #endregion Constructors

        public Receipt GetById(string id)
        {
            var item = this.FirstOrDefault(receipt => receipt.Id == id);
            // If there is no exact match, the lookup retries with the text after the last
            // underscore; for example, "abc_123" is retried as "123".
            if (item == null && id != null && id.Contains('_'))
            {
                id = id.Substring(id.LastIndexOf('_') + 1);
                item = this.FirstOrDefault(receipt => receipt.Id == id);
            }
            return item;
        }

        #region Clone/Merge

        public ReceiptCollection Clone()
        {
            var clone = new ReceiptCollection();
            foreach (var item in this)
            {
                // Each receipt is cloned, so the new collection does not share Receipt instances
                // with this one.
                clone.Add(item.Clone());
            }
            return clone;
        }

        public bool Merge(ICollection<Receipt> other)
        {
            // The first comparer matches receipts by Id, and the second compares their Updated
            // timestamps.
            return this.Merge(other, (f1, f2) => f1.Id.CompareTo(f2.Id), (f1, f2) => f1.Updated.CompareTo(f2.Updated));
        }

        #endregion Clone/Merge
    }

    public class ReceiptCollectionDescendingCompleted : SortedFilteredObservableCollection<Receipt>
    {
        public ReceiptCollectionDescendingCompleted(ReceiptCollection receipts)
            : base(receipts, receipt => receipt.Status == ReceiptStatus.Completed, null, null)
        {
        }

        protected override int CompareItems(Receipt item1, Receipt item2)
        {
            // Swapping the arguments reverses the receipts' own ordering, so the view lists them
            // in descending order.
            return item2.CompareTo(item1);
        }
    }
}
