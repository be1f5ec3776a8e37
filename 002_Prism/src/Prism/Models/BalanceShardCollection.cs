/*
 * Keeps BalanceShard items in a sorted observable collection, with lookup by Id, per-item cloning
 * and a merge that matches shards by Id. When comparing matched shards, the merge checks Updated
 * first and then SyncThresholds.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Models.Core;

namespace Prism.Models
{
    public class BalanceShardCollection : SortedObservableCollection<BalanceShard>, ICloneable<BalanceShardCollection>
    {
        public BalanceShardCollection()
        {
        }

        public BalanceShardCollection(IEnumerable<BalanceShard> shards)
        {
            this.AddRange(shards);
        }


        #region Convenience Methods

        public BalanceShard GetById(string id)
        {
            // Returns the first shard with a matching Id, or null when none matches.
            return this.FirstOrDefault((d) => d.Id == id);
        }
        #endregion


        #region Copying

        public BalanceShardCollection Clone()
        {
            var clone = new BalanceShardCollection();

            foreach (var balance in this)
                clone.Add(balance.Clone());

            return clone;
        }

        public bool Merge(ICollection<BalanceShard> other)
        {
            // A null Id on the left shard throws here. The second comparison returns 0 only when
            // Updated and SyncThresholds both compare equal.
            return this.Merge(other, (s1, s2) => s1.Id.CompareTo(s2.Id), (s1, s2) =>
            {
                var compare = s1.Updated.CompareTo(s2.Updated);

                if (compare != 0)
                    return compare;

                compare = s1.SyncThresholds.CompareTo(s2.SyncThresholds);

                if (compare != 0)
                    return compare;

                return 0;
            });
        }
        #endregion
    }
}
