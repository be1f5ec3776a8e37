/*
 * Groups a shard collection under one BalanceShardRangeType, and orders and compares ranges by
 * that type alone. Merge updates the shard collection in place and then copies the type; Clone
 * merges into a new range.
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
    public class BalanceShardRange : Model, IComparable<BalanceShardRange>, IEquatable<BalanceShardRange>, IMergeable<BalanceShardRange>, ICloneable<BalanceShardRange>
    {
        #region Properties

        /// <summary>
        /// The Id is the enum member's name from ToString, so renaming a member changes its Id.
        /// </summary>
        public static string GetId(BalanceShardRangeType type) { return type.ToString(); }

        private BalanceShardRangeType type;
        public BalanceShardRangeType Type
        {
            get { return this.type; }
            // Plain setter with no PropertyChanged, unlike the shard properties.
            set { this.type = value; }
        }

        private BalanceShardCollection shards;
        public BalanceShardCollection Shards
        {
            // Created on first read, so Shards is never null through the getter and a fresh range
            // has a collection to merge into.
            get { return this.shards ?? (this.shards = new BalanceShardCollection()); }
            set { this.shards = value; }
        }
        #endregion


        #region Comparison

        public int CompareTo(BalanceShardRange other)
        {
            // A null argument sorts before this range instead of throwing.
            if (other == null)
                return 1;

            return this.type.CompareTo(other.Type);
        }

        public bool Equals(BalanceShardRange other)
        {
            if (other == null)
                return false;

            return this.Type == other.Type;
        }

        #endregion


        #region Copying

        public BalanceShardRange Clone()
        {
            var clone = new BalanceShardRange();
            clone.Merge(this);
            return clone;
        }

        public bool Merge(BalanceShardRange update)
        {
            if (update == null)
                throw new ArgumentNullException("update");

            var changed = false;

            // Reading update.Shards creates an empty collection on update when it had none.
            if (this.Shards.Merge(update.Shards))
                changed = true;

            using (var tracker = this.GetTracker())
            {
                this.Type = update.Type;

                changed |= tracker.ChangeCount > 0;
            }

            return changed;
        }
        #endregion
    }
}
