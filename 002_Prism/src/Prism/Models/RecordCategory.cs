/*
 * Holds one BillerCategory together with its records and suggested records. Ordering and equality
 * compare Category alone. Clone merges this instance into a fresh one, so the clone gets its own
 * collection objects.
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
	public sealed class RecordCategory : Model, ICloneable<RecordCategory>, IComparable<RecordCategory>, IEquatable<RecordCategory>, IMergeable<RecordCategory>
	{
		private RecordCollection records;
		private RecordCollection suggestedRecords;
		private DateTime updated;
		
		
		public RecordCategory()
		{}
		
		
		public BillerCategory Category {get;set;}
		/// <summary>
		/// The getter never returns null, and assigning null makes the next read create an empty
		/// collection.
		/// </summary>
		public RecordCollection Records
		{
			get { 
				if(records == null) {
					records = new RecordCollection();
				}
				return records;
			}
			set { records = value; }
		}
		public RecordCollection SuggestedRecords
		{
			get { 
				if(suggestedRecords == null) {
					suggestedRecords = new RecordCollection();
				}
				return suggestedRecords; }
			set { suggestedRecords = value; }
		}
		public DateTime Updated
		{
			get { return updated; }
			set {
				if(updated != value) {
					updated = value;
				}
			}
		}
		
		
		#region Operator Methods
		public RecordCategory Clone()
		{
			RecordCategory clone = new RecordCategory();
			clone.Merge(this);
			return clone;
		}
		
		/// <summary>
		/// A null other sorts before any instance.
		/// </summary>
		public int CompareTo(RecordCategory other)
		{
			if(other == null) {
				return 1;
			}
			return Category.CompareTo(other.Category);
		}
        
        public bool Equals(RecordCategory other)
        {
			if(other == null) {
				return false;
			}
			return (Category == other.Category);
        }
        
        /// <summary>
        /// Both collections are merged before the tracker exists, so the returned flag reports only
        /// a change to Category. The update must not be null, since its members are read without a
        /// check.
        /// </summary>
        public bool Merge(RecordCategory update)
        {
			bool changed = false;
			if(update.Records != null) {
				Records.Merge(update.Records);
			}
			if(update.SuggestedRecords != null) {
				SuggestedRecords.Merge(update.SuggestedRecords);
			}
			using(ModelPropertyChangedTracker tracker = GetTracker())
			{
				Category = update.Category;
				changed = (tracker.ChangeCount > 0);
			}
			return changed;
        }
		#endregion
				
	}
}
