/*
 * Keeps records in a sorted observable list and mirrors them in a private Id-keyed dictionary, so
 * GetById is a hash lookup instead of a scan. The insert, remove, set and clear overrides keep the
 * two in step. Merge adds unseen records and swaps in newer ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Prism.Models
{
    public class RecordCollection : SortedObservableCollection<Record>, ICloneable<RecordCollection>
    {
        /// <summary>
        /// Ids must be unique: inserting a second record with an Id already present makes
        /// Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<string, Record> records;
        private DateTime lastUpdated;

        public RecordCollection()
        {
            this.records = new Dictionary<string, Record>();
        }

        public DateTime LastUpdated
        {
            get
            {
                return this.lastUpdated;
            }
            set
            {
                if (this.lastUpdated != value)
                {
                    this.lastUpdated = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("LastUpdated"));
                }
            }
        }

        public Record GetById(string id)
        {
            Record record;
            // An absent id yields null; a null id makes TryGetValue throw.
            this.records.TryGetValue(id, out record);
            return record;
        }

        public RecordCollection Clone()
        {
            RecordCollection clone = new RecordCollection();
            foreach (Record record in this)
            {
                clone.Add(record.Clone());
            }
            return clone;
        }

        public bool Merge(IEnumerable<Record> update)
        {
            bool changed = false;
            foreach (Record record in update)
            {
                Record current = this.GetById(record.Id);
                if (current == null)
                {
                    this.Add(record);
                    changed = true;
                }
                else if (current.Updated < record.Updated)
                {
                    // Only a strictly newer Updated value replaces the stored record: stored 10:00
                    // and incoming 10:05 swap, while equal or older values are ignored. Removing
                    // first frees the Id in the dictionary before Add inserts the new record.
                    this.Remove(current);
                    this.Add(record);
                    changed = true;
                }
            }
            return changed;
        }

        protected override void InsertItem(int index, Record item)
        {
            base.InsertItem(index, item);
            this.records.Add(item.Id, item);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.records.Clear();
            // Clearing also resets LastUpdated, which raises its change notification if it held
            // another value.
            this.LastUpdated = DateTime.MinValue;
        }

        protected override void RemoveItem(int index)
        {
            // Read before removal, since afterwards the index points at a different item.
            Record record = this[index];
            base.RemoveItem(index);
            if (record != null)
            {
                this.records.Remove(record.Id);
            }
        }

        protected override void SetItem(int index, Record newItem)
        {
            Record oldItem = this[index];
            base.SetItem(index, newItem);
            // The old key is removed before the new one is added, so replacing a record with one
            // of the same Id doesn't collide.
            if (oldItem != null)
            {
                this.records.Remove(oldItem.Id);
            }
            if (newItem != null)
            {
                this.records.Add(newItem.Id, newItem);
            }
        }
    }
}
