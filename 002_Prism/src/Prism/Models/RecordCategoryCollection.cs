/*
 * Sorted collection of record categories that looks up records across every category and clones
 * itself category by category.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
    public class RecordCategoryCollection : SortedObservableCollection<RecordCategory>, ICloneable<RecordCategoryCollection>
    {
        public RecordCategoryCollection()
        {
        }

        public Record GetRecord(string recordId)
        {
            // Flattens each category's records in order and returns the first one with a matching
            // Id, or null if none matches.
            return this.SelectMany(c => c.Records).FirstOrDefault(r => r.Id == recordId);
        }

        public RecordCollection GetRecords(IEnumerable<string> recordIds)
        {
            RecordCollection result = new RecordCollection();
            // Each record is checked against every id, and Distinct drops a record seen twice
            // across categories; a null recordIds makes Any throw.
            IEnumerable<Record> records = this.SelectMany(c => c.Records).Where(r => recordIds.Any(i => r.Id == i)).Distinct();
            result.AddRange(records);
            return result;
        }

        public RecordCategory GetByCategory(BillerCategory category)
        {
            return this.FirstOrDefault(c => c.Category == category);
        }

        public RecordCategoryCollection Clone()
        {
            RecordCategoryCollection clone = new RecordCategoryCollection();
            foreach (RecordCategory category in this)
            {
                clone.Add(category.Clone());
            }
            return clone;
        }
    }
}
