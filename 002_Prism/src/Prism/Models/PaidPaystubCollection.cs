/*
 * Keeps pay stubs in a sorted observable collection, supplying lookup by Id, a deep copy and a
 * merge that compares items by Id and Updated. CompareItems negates the pay stub's own ordering,
 * which reverses the sort order the base collection would otherwise use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
    public class PaidPaystubCollection : SortedObservableCollection<Paystub>, ICloneable<PaidPaystubCollection>
    {
        public PaidPaystubCollection() : base()
        {
        }

        /// <summary>
        /// Linear scan that returns the first pay stub with this Id, or null when none matches.
        /// </summary>
        public Paystub GetById(string id)
        {
            return this.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// Each pay stub is cloned, so the copy shares no items with this collection.
        /// </summary>
        public PaidPaystubCollection Clone()
        {
            var clone = new PaidPaystubCollection();

            foreach (var paystub in this)
            {
                clone.Add(paystub.Clone());
            }

            return clone;
        }

        public bool Merge(ICollection<Paystub> other)
        {
            // As in the notification merge, null entries are filtered out here, so no null pay
            // stub reaches the comparers.
            return this.Merge(other.Where(p => p != null).ToList(), (Paystub p1, Paystub p2) =>
            {
                return p1.Id.CompareTo(p2.Id);
            }, (Paystub p1, Paystub p2) =>
            {
                return p1.Updated.CompareTo(p2.Updated);
            });
        }

        /// <summary>
        /// Negating reverses the natural order: if paystub1.CompareTo(paystub2) gives -1, this
        /// gives 1, so paystub2 is placed before paystub1.
        /// </summary>
        protected override int CompareItems(Paystub paystub1, Paystub paystub2)
        {
            return -paystub1.CompareTo(paystub2);
        }
    }
}
