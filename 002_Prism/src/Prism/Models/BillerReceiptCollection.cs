namespace Prism.Models
{
    using System.Collections.Generic;
    
    using Prism.Models.Core;

    /// <summary>
    /// Holds one receipt collection per biller account, keyed by biller id and biller account id
    /// joined with an underscore.
    /// </summary>
    public class BillerReceiptCollection : Model, ICloneable<BillerReceiptCollection>
    {
        private Dictionary<string, ReceiptCollection> collections;

        public BillerReceiptCollection()
        {
        }

        public Dictionary<string, ReceiptCollection> Collections
        {
            get
            {
                // Created on first read, so callers never see a null dictionary even after the
                // setter was given null.
                if (this.collections == null)
                {
                    this.collections = new Dictionary<string, ReceiptCollection>();
                }

                return this.collections;
            }

            set
            {
                // Only a new dictionary instance raises a change; adding or removing keys inside
                // it raises nothing here.
                if (this.collections != value)
                {
                    this.collections = value;
                    OnPropertyChanged(nameof(this.Collections));
                }
            }
        }

        public ReceiptCollection GetById(string billerId, string billerAccountId)
        {
            // The key is built as billerId_billerAccountId, so ids "a" and "b" give "a_b". If the
            // ids themselves contain underscores, two different pairs can map to the same key.
            var key = $"{billerId}_{billerAccountId}";
            // An unknown pair gets a new empty collection stored under its key, so this never
            // returns null.
            if (!this.Collections.ContainsKey(key))
            {
                this.Collections[key] = new ReceiptCollection();
            }

            return this.Collections[key];
        }

        /// <summary>
        /// Each per-key ReceiptCollection is copied into a new list, so the clone does not share
        /// the collections of this object.
        /// </summary>
        public BillerReceiptCollection Clone()
        {
            var clone = new BillerReceiptCollection();
            foreach (var item in this.Collections)
            {
                var copy = new ReceiptCollection();
                copy.AddRange(item.Value);
                clone.Collections[item.Key] = copy;
            }
            return clone;
        }

        /// <summary>
        /// Returns true when a key was added or a shared key's collection reported a change from
        /// its own Merge.
        /// </summary>
        public bool Merge(BillerReceiptCollection other)
        {
            var dataChanged = false;
            foreach (var pair in other.Collections)
            {
                if (this.Collections.ContainsKey(pair.Key))
                {
                    if (this.Collections[pair.Key].Merge(pair.Value))
                    {
                        dataChanged = true;
                    }
                }
                else
                {
                    // The incoming collection is stored by reference, so later edits to it show up
                    // here too.
                    this.Collections[pair.Key] = pair.Value;
                    dataChanged = true;
                }
            }

            return dataChanged;
        }

        /// <summary>
        ///     Merges new data with this collection. 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        /// <remarks>
        ///     Collections are merged one by one. If a collection is not part of this collection
        ///     then it is added to this collection. if this collection already contains an item with
        ///     the same key, the items are merged. If that results in the collection order to change,
        ///     the collection is reordered. The theory is that if the date changed so did the order, but
        ///     if date did not change the order will not change either.
        /// </remarks>
        public bool Update(BillerReceiptCollection other)
        {
            var dataChanged = false;
            foreach (var pair in other.Collections)
            {
                if (this.Collections.ContainsKey(pair.Key))
                {
                    // Uses |= so that one unchanged collection does not clear a change already
                    // seen on an earlier key.
                    dataChanged |= this.OnAddOrUpdate(this.Collections[pair.Key], pair.Value);
                }
                else
                {
                    // A key this object lacks takes the incoming collection by reference, the same
                    // as in Merge.
                    this.Collections[pair.Key] = pair.Value;
                    dataChanged = true;
                }
            }

            return dataChanged;
        }

        /// <summary>
        /// Merges each incoming receipt into the one with the same Id in origin, and adds receipts
        /// origin does not have yet.
        /// </summary>
        private bool OnAddOrUpdate(ReceiptCollection origin, ReceiptCollection other)
        {
            var dataChanged = false;

            foreach (var item in other)
            {
                var originItem = origin.GetById(item.Id);
                if (originItem == null)
                {
                    origin.Add(item);
                    dataChanged = true;
                }
                else
                {
                    // Fairly expensive way to check this but we need to figure out if the
                    // sorted order will change when we merge the new data.
                    var oldResult = originItem.CompareTo(item);

                    // Only a merge that changed fields can move the item, so an unchanged item
                    // keeps its place.
                    if (originItem.Merge(item))
                    {
                        // A nonzero compare before the merge means the sort keys differed, so the
                        // item is removed and added again, which lets Add set its position.
                        if (oldResult != 0)
                        {
                            origin.Remove(originItem);
                            origin.Add(originItem);
                        }

                        dataChanged = true;
                    }
                }
            }

            return dataChanged;
        }
    }

}
