using System;
using System.Collections.Generic;

namespace Prism.Models
{
	/// <summary>
	/// Groups bills under keys of the form "billerId_accountId", so one biller spans several keys.
	/// </summary>
	public class BillerBillCollection : Core.Model, ICloneable<BillerBillCollection>
	{
		private Dictionary<string, BillCollection> collections;

		public BillerBillCollection()
		{
			
		}

		public Dictionary<string, BillCollection> Collections
		{
			get
			{
				if (this.collections == null)
				{
					this.collections = new Dictionary<string, BillCollection>();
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
		/// Matches keys starting with billerId followed by "_", so billerId "12" does not collect bills
		/// stored under "123_x". Null or empty matches every group. Returns a fresh collection, so adding to it never alters
		/// the stored groups.
		/// </summary>
		public BillCollection GetById(string billerId)
		{
			var result = new BillCollection();

			var id = billerId ?? "";
			var prefix = id.Length == 0 ? "" : id + "_";
			foreach (var kvp in this.Collections)
			{
				if (kvp.Key.StartsWith(prefix))
				{
					result.AddRange(kvp.Value);
				}
			}

			return result;
		}

		/// <summary>
		/// Creates and stores an empty group on first access, so a lookup alone grows the
		/// dictionary. A null id becomes empty in the key, e.g. (null, "a") gives "_a".
		/// </summary>
		public BillCollection GetById(string billerId, string billerAccountId)
		{
			var id = $"{billerId}_{billerAccountId}";
			if (!this.Collections.ContainsKey(id))
			{
				this.Collections[id] = new BillCollection();
			}

			return this.Collections[id];
		}

		/// <summary>
		/// Each per-key BillCollection is copied into a new list, so the clone does not share its
		/// per-key collections with the source.
		/// </summary>
		public BillerBillCollection Clone()
		{
			var result = new BillerBillCollection();
			foreach (var item in this.Collections)
			{
				var copy = new BillCollection();
				copy.AddRange(item.Value);
				result.Collections[item.Key] = copy;
			}
			return result;
		}

		/// <summary>
		/// Existing keys are merged; new keys take the incoming collection instance itself, not a
		/// copy. Throws if other is null.
		/// </summary>
		public bool Merge(BillerBillCollection other)
		{
			var changed = false;

			foreach (var kvp in other.Collections)
			{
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

		/// <summary>
		/// Like Merge, but existing groups are updated item by item by Id so current instances are
		/// kept and re-sorted only when needed.
		/// </summary>
		public bool Update(BillerBillCollection other)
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

		private bool OnAddOrUpdate(BillCollection origin, BillCollection other)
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
