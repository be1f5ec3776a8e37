/*
 * Holds BalanceShardRange items in a sorted observable collection. Clone copies each range through
 * its own Clone, and GetByType returns the first range of a given type, or null.
 */
using System.Linq;
using Prism.Models.Core;

namespace Prism.Models
{
    public class BalanceShardRangeCollection : SortedObservableCollection<BalanceShardRange>, ICloneable<BalanceShardRangeCollection>
    {
        public BalanceShardRangeCollection()
        {
        }


        #region Copying

        public BalanceShardRangeCollection Clone()
        {
            var clone = new BalanceShardRangeCollection();

            foreach (var balanceGroup in this)
                clone.Add(balanceGroup.Clone());

            return clone;
        }
        #endregion


        #region Convenience Methods

        public BalanceShardRange GetByType(BalanceShardRangeType type)
        {
            return this.FirstOrDefault((s) => s.Type == type);
        }
        #endregion
    }
}
