/*
 * Sorted observable list of biller accounts with lookup by Id, a deep Clone that clones each
 * account, and a Merge that delegates to the base class with fixed comparers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
	public class BillerAccountCollection : SortedObservableCollection<BillerAccount>, ICloneable<BillerAccountCollection>
	{
		public BillerAccountCollection()
		{
			
		}

		public BillerAccount GetById(string id)
		{
			return this.FirstOrDefault(s => s.Id == id);
		}

		public BillerAccountCollection Clone()
		{
			var result = new BillerAccountCollection();
			foreach (var item in this)
			{
				result.Add(item.Clone());
			}

			return result;
		}

		public bool Merge(ICollection<BillerAccount> other)
		{
			return this.Merge(other,
				(s1, s2) => s1.Id.CompareTo(s2.Id), // sort by id
				(s1, s2) => -1 // sort new items at front
			);
		}
	}
}
