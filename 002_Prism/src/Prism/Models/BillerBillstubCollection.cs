/*
 * Groups bill stub collections in a dictionary keyed either by a biller Id or by
 * "billerId_billerAccountId". Both lookups create and store an empty group when the key is
 * missing, so reads can add keys. Merge and Update walk the incoming dictionary and adopt groups
 * whose key is new. For shared keys, Merge delegates to the group's own Merge, while Update folds
 * items in one by one by Id. Neither removes keys or items absent from the incoming data.
 */
using System;
using System.Collections.Generic;

namespace Prism.Models
{
	public class BillerBillstubCollection : Core.Model, ICloneable<BillerBillstubCollection>
	{
		private Dictionary<string, BillstubCollection> collections;

		public BillerBillstubCollection()
		{
			
		}

		public Dictionary<string, BillstubCollection> Collections
		{
			get
			{
				if (this.collections == null)
				{
					this.collections = new Dictionary<string, BillstubCollection>();
				}

				return this.collections;
			}
			set
			{
				if (this.collections != value)
				{
					this.collections = value;
					this.OnPropertyChanged(nameof(this.Collections));
				}
			}
		}

		/// <summary>
		/// A null billerId maps to the key "", and only the exact key matches, so groups stored
		/// under "billerId_x" keys are not included.
		/// </summary>
		public BillstubCollection GetById(string billerId)
		{
			var id = billerId ?? "";
			if (!this.Collections.ContainsKey(id))
			{
				this.Collections[id] = new BillstubCollection();
			}

			return this.Collections[id];
		}

		public BillstubCollection GetById(string billerId, string billerAccountId)
		{
			// Null parts interpolate as empty text, so ("7", null) uses the key "7_".
			var id = $"{billerId}_{billerAccountId}";
			if (!this.Collections.ContainsKey(id))
			{
				this.Collections[id] = new BillstubCollection();
			}

			return this.Collections[id];
		}

		/// <summary>
		/// Each per-key BillstubCollection is copied into a new list, so the clone does not share
		/// the source's collections.
		/// </summary>
		public BillerBillstubCollection Clone()
		{
			var result = new BillerBillstubCollection();
			foreach (var item in this.Collections)
			{
				var copy = new BillstubCollection();
				copy.AddRange(item.Value);
				result.Collections[item.Key] = copy;
			}
			return result;
		}

		public bool Merge(BillerBillstubCollection other)
		{
			var changed = false;

			foreach (var kvp in other.Collections)
			{
				// For a new key the incoming group instance itself is stored, so both dictionaries
				// then share that group.
				if (this.Collections.ContainsKey(kvp.Key))
				{
					if (this.Collections[kvp.Key].Merge(kvp.Value))
					{
						changed = true;
					}
				}
				else
				{
					// new collection
					this.Collections[kvp.Key] = kvp.Value;
					changed = true;
				}
			}

			return changed;
		}

		public bool Update(BillerBillstubCollection other)
		{
			var changed = false;

			foreach (var kvp in other.Collections)
			{
				if (this.Collections.ContainsKey(kvp.Key))
				{
					changed |= this.OnAddOrUpdate(this.Collections[kvp.Key], kvp.Value);
				}
				else
				{
					// new collection
					this.Collections[kvp.Key] = kvp.Value;
					changed = true;
				}
			}

			return changed;
		}

		private bool OnAddOrUpdate(BillstubCollection origin, BillstubCollection other)
		{
			var changed = false;

			// update existing collection

			foreach (var update in other)
			{
				var existing = origin.GetById(update.Id);

				if (existing == null)
				{
					// new item
					origin.Add(update);
					changed = true;
				}
				else
				{
					// update existing item
					var previousSortOrder = existing.CompareTo(update);
					// previousSortOrder is taken before merging. A nonzero value means the stored
					// item and the update order differently, so after a successful merge the item
					// is removed and added again to take its new position.
					if (existing.Merge(update))
					{
						if (previousSortOrder != 0)
						{
							// we need to resort so remove and reinsert the item
							origin.Remove(existing);
							origin.Add(existing);
						}

						changed = true;
					}
				}
			}

			return changed;
		}
	}
}
