/*
 * Keeps Balance items in a sorted observable collection. GetById returns the first item with a
 * matching Id, or the default value. Clone copies each item through Balance.Clone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prism.Models.Core;

namespace Prism.Models
{
    public class BalanceCollection : SortedObservableCollection<Balance>
    {
        public Balance GetById(string id)
        {
            return this.FirstOrDefault((b) => b.Id == id);
        }

        public BalanceCollection Clone()
        {
            var clone = new BalanceCollection();

            foreach (var balance in this)
                clone.Add(balance.Clone());

            return clone;
        }

        public bool Merge(ICollection<Balance> other)
        {
            // Items are matched by Id and then compared by Updated time. A null Id on the left
            // item throws here.
            return this.Merge(other, (b1, b2) => b1.Id.CompareTo(b2.Id), (b1, b2) => b1.Updated.CompareTo(b2.Updated));
        }
    }
}
