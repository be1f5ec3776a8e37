/*
 * Keeps documents sorted and reconciles them with an incoming set matched by Id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
	public class DocumentCollection : SortedObservableCollection<Document>, ICloneable<DocumentCollection>
	{
		public DocumentCollection() :
			base()
		{
		}

		public Document GetById(string id)
		{
			return this.FirstOrDefault(b => b.Id == id);
		}

		public DocumentCollection Clone()
		{
			var clone = new DocumentCollection();

			foreach (var item in this)
			{
				clone.Add(item.Clone());
			}

			return clone;
		}

		public bool Merge(ICollection<Document> other)
		{
			// A matched document is merged only when its Updated is earlier than the incoming
			// one's; an equal or later time leaves it as it is.
			return Merge(other, (b1, b2) => { return b1.Id.CompareTo(b2.Id); }, (b1, b2) => { return b1.Updated.CompareTo(b2.Updated); });
		}
	}
}
