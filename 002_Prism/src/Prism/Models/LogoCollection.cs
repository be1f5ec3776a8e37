/*
 * Sorted, observable list of logos with lookup by Id, per-item cloning, and a merge that hands the
 * base collection an Id comparer and an Updated comparer.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
    public class LogoCollection : SortedObservableCollection<Logo>
    {
        public LogoCollection() : base()
        {

        }

        public Logo GetById(string id)
        {
            // Linear scan that returns the first match, or null when no logo has that Id.
            return this.FirstOrDefault(l => l.Id == id);
        }

        public LogoCollection Clone()
        {
            var clone = new LogoCollection();

            foreach (var item in this) {
                clone.Add(item.Clone());
            }

            return clone;
        }

        public bool Merge(ICollection<Logo> other)
        {
            return Merge(other,
                (l1, l2) => l1.Id.CompareTo(l2.Id),
                (l1, l2) => l1.Updated.CompareTo(l2.Updated)
            );
        }
    }
}
