/*
 * Sorted observable list of help topics, with lookup by Id and a merge that hands the base class
 * an Id comparison and an Updated-time comparison.
 */
using System.Collections.Generic;
using System.Linq;


namespace Prism.Models
{
	public class HelpTopicCollection : SortedObservableCollection<HelpTopic>
	{
		public HelpTopicCollection()
		{
		}
		
	
		public HelpTopic GetById(string id)
		{
			// Linear scan; returns null when no topic has this Id.
			return this.FirstOrDefault(t => t.Id == id);
		}
	
		public bool Merge(ICollection<HelpTopic> other)
		{
			return this.Merge(other, (t1, t2) => t1.Id.CompareTo(t2.Id), (t1, t2) => t1.Updated.CompareTo(t2.Updated));
		}
	}
}
