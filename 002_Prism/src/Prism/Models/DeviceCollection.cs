/*
 * Keeps devices sorted by their own ordering and reconciles them with an incoming set matched by
 * Id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
	public class DeviceCollection : SortedObservableCollection<Device>, ICloneable<DeviceCollection>
	{
		public DeviceCollection() :
			base()
		{
		}

		public Device GetById(string id)
		{
			return this.FirstOrDefault(d => d.Id == id);
		}

		public DeviceCollection Clone()
		{
			var clone = new DeviceCollection();

			foreach (var item in this)
			{
				clone.Add(item.Clone());
			}

			return clone;
		}

		public bool Merge(ICollection<Device> other)
		{
			// A matched device is merged only when its Updated is earlier than the incoming one's;
			// an equal or later time leaves it as it is.
			return Merge(other, (d1, d2) => { return d1.Id.CompareTo(d2.Id); }, (d1, d2) => { return d1.Updated.CompareTo(d2.Updated); });
		}
	}
}
