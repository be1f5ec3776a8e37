/*
 * Holds bill stubs with lookup by Id, per-stub cloning, and merging against another set matched by
 * Id and compared by Updated.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Prism.Models
{
    public class BillstubCollection: SortedObservableCollection<Billstub>, ICloneable<BillstubCollection>
    {
        public BillstubCollection() {}

        public Billstub GetById(string id)
        {
            return (this.FirstOrDefault((b) => (b.Id == id)));
        }

        public BillstubCollection Clone()
        {
            var clone = new BillstubCollection();
            foreach(var stub in this) {
                clone.Add(stub.Clone());
            }

            return clone;
        }

        public bool Merge(ICollection<Billstub> other)
        {
            return(Merge(other, (b1, b2) => b1.Id.CompareTo(b2.Id), (b1, b2) => b1.Updated.CompareTo(b2.Updated)));
        }

        /// <summary>
        /// Orders stubs by Billstub.CompareTo, which compares InitialDate, so earlier stubs come
        /// first; a null second argument makes the first stub compare as greater.
        /// </summary>
        protected override int CompareItems(Billstub bill1, Billstub bill2)
        {
            return bill1.CompareTo(bill2);
        }
    }
}
