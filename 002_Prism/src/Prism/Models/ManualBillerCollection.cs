/*
 * Sorted, observable list of manual billers that adds lookup by Id and by category, item-by-item
 * cloning, and a merge that passes an Id comparer and then an Updated comparer to the base
 * collection.
 */
using System.Linq;
using System.Collections.Generic;

namespace Prism.Models
{
    public class ManualBillerCollection : SortedObservableCollection<ManualBiller>, ICloneable<ManualBillerCollection>
    {
        public ManualBillerCollection() : base()
        {

        }

        public ManualBiller GetById(string id)
        {
            return this.FirstOrDefault(b => b.Id == id);
        }

        public IEnumerable<ManualBiller> GetByCategory(BillerCategory category)
        {
            // Deferred query: the filter runs when the result is enumerated, so it shows the
            // collection's contents at that moment and not at the time of the call.
            return this.Where(b => b.Category == category);
        }

        public ManualBillerCollection Clone()
        {
            var clone = new ManualBillerCollection();

            foreach (var item in this) {
                // Each biller goes through ManualBiller.Clone, so each clone still shares its
                // RecurringRules array with the original.
                clone.Add(item.Clone());
            }

            return clone;
        }

        public bool Merge(ICollection<ManualBiller> other)
        {
            return Merge(other,
                (b1, b2) => b1.Id.CompareTo(b2.Id),
                (b1, b2) => b1.Updated.CompareTo(b2.Updated)
            );
        }
    }
}
