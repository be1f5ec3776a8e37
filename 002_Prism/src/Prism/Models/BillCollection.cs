/*
 * Sorted observable collection of bills that adds lookup by Id, a clone of every bill, and a merge
 * keyed on Id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
	public class BillCollection : SortedObservableCollection<Bill>, ICloneable<BillCollection>
	{
		public BillCollection() : base() { }

		public Bill GetById(string id)
		{
			return this.FirstOrDefault((b) => b.Id == id);
		}

		public BillCollection Clone()
		{
			var clone = new BillCollection();
			foreach (var bill in this)
			{
				clone.Add(bill.Clone());
			}
			return clone;
		}

		/// <summary>
		/// The Id comparer calls Id.CompareTo, so every bill compared needs a non-null Id.
		/// </summary>
		public bool Merge(ICollection<Bill> other)
		{
			return Merge(other, (b1, b2) => b1.Id.CompareTo(b2.Id), (b1, b2) => b1.Updated.CompareTo(b2.Updated));
		}
	}
}
