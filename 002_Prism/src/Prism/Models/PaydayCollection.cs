/*
 * Keeps paydays in a sorted observable list and adds lookup by Id, deep cloning and merging.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
    public class PaydayCollection : SortedObservableCollection<Payday>, ICloneable<PaydayCollection>
    {
        #region Constructors

        public PaydayCollection()
            : base()
        {
        }

        #endregion

        #region Find Methods

        public Payday GetById(string id)
        {
            // A linear scan that returns the first match or null; with duplicate Ids, only the
            // first one in list order is found.
            return this.FirstOrDefault(p => p.Id == id);
        }

        #endregion

        #region Clone Methods

        public PaydayCollection Clone()
        {
            var clone = new PaydayCollection();
            foreach (var payday in this)
            {
                // Each payday is cloned, so the copy holds new instances and edits to it do not
                // reach these.
                clone.Add(payday.Clone());
            }

            return clone;
        }

        public bool Merge(ICollection<Payday> other)
        {
            return this.Merge(other, (p1, p2) => p1.Id.CompareTo(p2.Id), (p1, p2) => p1.Updated.CompareTo(p2.Updated));
        }

        #endregion
    }
}
