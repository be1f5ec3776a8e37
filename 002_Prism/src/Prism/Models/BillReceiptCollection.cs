/*
 * Holds bill receipts with lookup by biller and bill or by Id. A batch Add folds receipts whose Id
 * is already stored into the existing object and appends the rest. Clone copies each receipt, and
 * Merge reconciles against another set by Id and Updated.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
    public class BillReceiptCollection: SortedObservableCollection<BillReceipt>, ICloneable<BillReceiptCollection>
    {
        public BillReceiptCollection() {}

        public BillReceipt GetByBill(Biller biller, Bill bill)
        {
            // Both ServiceId and BillId must match; returns null when no receipt does.
            return (this.FirstOrDefault((r) => (r.ServiceId == biller.Id && r.BillId == bill.Id)));
        }

        public BillReceipt GetById(string id)
        {
            return (this.FirstOrDefault((b) => (b.Id == id)));
        }

        public void Add(IEnumerable<BillReceipt> receipts)
        {
            var newReceipts = new List<BillReceipt>();
            // Lookups see only receipts already stored, so two incoming receipts that share a new
            // Id are both appended.
            foreach(var receipt in receipts) {
                var existing = GetById(receipt.Id);
                if(existing != null) {
                    existing.Merge(receipt);
                }
                else {
                    newReceipts.Add(receipt);
                }
            }

            ICollectionExtensions.AddRange(this, newReceipts);
        }

        public BillReceiptCollection Clone()
        {
            var clone = new BillReceiptCollection();
            foreach(var receipt in this) {
                clone.Add(receipt.Clone());
            }

            return clone;
        }

        public bool Merge(ICollection<BillReceipt> other)
        {
            return(Merge(other, (b1, b2) => b1.Id.CompareTo(b2.Id), (b1, b2) => b1.Updated.CompareTo(b2.Updated)));
        }
    }
}
