/*
 * Holds billers in a SortedObservableCollection and adds lookup by id or category, a copying
 * clone, and a merge keyed on biller id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
    public class BillerCollection : SortedObservableCollection<Biller>, ICloneable<BillerCollection>
    {
        public BillerCollection()
        {
        }

        public Biller GetById(string id)
        {
            // Returns the first biller whose Id equals id, or null when none matches.
            return this.FirstOrDefault(b => b.Id == id);
        }

        public IEnumerable<Biller> GetByCategory(BillerCategory category)
        {
            return this.Where(b => b.Category == category);
        }

        public BillerCollection Clone()
        {
            BillerCollection result = new BillerCollection();
            foreach (var item in this)
            {
                // Each biller is cloned through Biller.Clone, so the new collection does not hold
                // the same Biller references.
                result.Add(item.Clone());
            }
            return result;
        }

        public bool Merge(ICollection<Biller> other)
        {
            // Passes the base Merge two comparers: the first compares billers by Id, and the
            // second compares billers by their Updated values.
            return this.Merge(other, (b1, b2) => b1.Id.CompareTo(b2.Id), (b1, b2) => b1.Updated.CompareTo(b2.Updated));
        }
    }
}
