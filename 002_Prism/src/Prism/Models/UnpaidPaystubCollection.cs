using System.Collections.Generic;
using System.Linq;
using Prism.Models.Core;

namespace Prism.Models
{
	/// <summary>
	/// Represents a collection of paystubs, sorted by paystub date.
	/// </summary>
	public class UnpaidPaystubCollection : SortedObservableCollection<Paystub>, ICloneable<UnpaidPaystubCollection>
	{
		#region Constructors

		/// <summary>
		/// Instantiates a new instance of the class.
		/// </summary>
		public UnpaidPaystubCollection()
		{

		}

		#endregion

		#region Methods

		/// <summary>
		/// Attempts to retrieve a paystub by its ID.
		/// </summary>
		public Paystub GetById(string id)
		{
			// Returns null when no paystub has the ID. This is a linear scan.
			return this.FirstOrDefault(p => p.Id == id);
		}

		#endregion

		#region ICloneable<UnpaidPaystubCollection> Members

		/// <summary>
		/// Creates a deep copy of the object.
		/// </summary>
		public UnpaidPaystubCollection Clone()
		{
			var copy = new UnpaidPaystubCollection();
			// Each paystub is cloned on its own, so edits to the copy's items do not reach the
			// original. Add keeps the sorted order.
			foreach (var paystub in this)
				copy.Add(paystub.Clone());
			return copy;
		}

		#endregion

		#region Merge

		/// <summary>
		/// Merges the specified collection with this one.
		/// </summary>
		public bool Merge(ICollection<Paystub> other)
		{
			// Items are matched by Id and, it appears, the one with the later Updated time wins. A
			// null Id would throw in CompareTo.
			return Merge(other.Where(p => p != null).ToList(), (p1, p2) => p1.Id.CompareTo(p2.Id), (p1, p2) => p1.Updated.CompareTo(p2.Updated));
		}

		#endregion

		#region Overrides / Event Triggers

		/// <summary>
		/// Compares two items contained in the collection.
		/// </summary>
		protected override int CompareItems(Paystub paystub1, Paystub paystub2)
		{
			// Sort order comes from Paystub.CompareTo, not from Id. The Merge key and the sort key
			// are therefore different.
			return paystub1.CompareTo(paystub2);
		}

		#endregion
	}
}
