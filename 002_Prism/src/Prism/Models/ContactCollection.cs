/*
 * Keeps contacts sorted and reconciles them with an incoming set, pairing entries by Type.
 */
using System.Collections.Generic;

namespace Prism.Models
{
	public class ContactCollection : SortedObservableCollection<Contact>
	{
		public ContactCollection() :
			base()
		{
		}

		public ContactCollection Clone()
		{
			var clone = new ContactCollection();

			foreach (var item in this)
			{
				clone.Add(item.Clone());
			}

			return clone;
		}

		public bool Merge(ICollection<Contact> other)
		{
			return Merge(other, (c1, c2) => { return c1.Type.CompareTo(c2.Type); }, (c1, c2) => { return Diff(c1, c2); });
		}

		/// <summary>
		/// Any Value mismatch returns -1 because the base merge only checks for a negative result
		/// before merging the pair.
		/// </summary>
		private int Diff(Contact contact1, Contact contact2)
		{
			if (contact1.Value.Equals(contact2.Value))
			{
				return 0;
			}

			return -1;
		}
	}
}
