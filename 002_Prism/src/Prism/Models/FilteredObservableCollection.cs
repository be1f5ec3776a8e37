/*
 * Mirrors a source ObservableCollection, keeping only the items the predicate accepts and placing
 * them by their source order. It listens to the source's CollectionChanged and translates each
 * Add, Remove, Move, Replace or Reset into matching edits on itself. The events flag mutes this
 * view's own notifications while Repopulate clears and refills, after which a single Reset is
 * raised. Dispose detaches the source handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Prism.Models
{
    public class FilteredObservableCollection<T> : ObservableCollection<T>, IDisposable
    {
        protected ObservableCollection<T> collection;
        private readonly Predicate<T> filterCallback;
        /// <summary>
        /// While false, both CollectionChanged and PropertyChanged notifications from this view are
        /// swallowed.
        /// </summary>
        private bool events;

        public FilteredObservableCollection(ObservableCollection<T> collection, Predicate<T> filterCallback)
        {
            this.collection = collection;
            collection.CollectionChanged += OnCollectionChanged;
            this.events = true;

            this.filterCallback = filterCallback;
            Populate();
        }

        /// <summary>
        /// Filtering goes through the virtual OnFilterItem, so a subclass supplies the predicate by
        /// overriding it; this constructor neither subscribes to nor populates from a source.
        /// </summary>
        protected FilteredObservableCollection(ObservableCollection<T> collection)
        {
            this.events = true;
            this.filterCallback = OnFilterItem;
        }

        public virtual void Dispose()
        {
            collection.CollectionChanged -= OnCollectionChanged;
        }

        public void Repopulate()
        {
            // Muting the per-item Clear and Add notifications means listeners see one Reset
            // instead of a burst of changes.
            this.events = false;
            Clear();
            Populate();
            this.events = true;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if(this.events) {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if(this.events) {
                base.OnPropertyChanged(e);
            }
        }

        protected virtual bool OnFilterItem(T item)
        {
            return filterCallback(item);
        }

        protected void Populate()
        {
            this.AddRange(collection.Where((item) => filterCallback(item)));
        }

        /// <summary>
        /// New items go before the first later source item that is already in the view. Example:
        /// source [a,b,c,d] with b filtered out gives view [a,c,d]; inserting x at source index 1
        /// makes index 2, b is skipped, c is found at view index 1, so x goes there, giving
        /// [a,x,c,d]. With no such later item the new items are appended.
        /// </summary>
        protected virtual void OnItemsAdded(IList newItems, int newStartingIndex)
        {
            var addedItems = newItems.Cast<T>().Where((item) => filterCallback(item));
            if(addedItems.Count() == 0) {
                return;
            }

            int index = (newStartingIndex + newItems.Count);
            if(index < collection.Count) {
                for(int n = index, m = collection.Count; n < m; n++) {
                    var nextItem = collection[n];
                    if(filterCallback(nextItem)) {
                        int offset = IndexOf(nextItem);
                        if(offset != -1) {
                            this.InsertRange(offset, addedItems);
                            return;
                        }
                    }
                }
            }

            this.AddRange(addedItems);
        }

        /// <summary>
        /// Items that were filtered out are not in the view and are skipped.
        /// </summary>
        protected virtual void OnItemsRemoved(IList items)
        {
            foreach(T item in items) {
                int index = IndexOf(item);
                if(index != -1) {
                    this.RemoveAt(index);
                }
            }
        }

        protected virtual void OnItemsReset()
        {
            Repopulate();
        }

        protected void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action) {
            case NotifyCollectionChangedAction.Add:
                this.OnItemsAdded(e.NewItems, e.NewStartingIndex);
                break;
            case NotifyCollectionChangedAction.Remove:
                OnItemsRemoved(e.OldItems);
                break;
            case NotifyCollectionChangedAction.Move:
                OnItemsMoved(e.NewItems, e.NewStartingIndex);
                break;
            case NotifyCollectionChangedAction.Replace:
                OnItemsReplaced(e.NewItems, e.NewStartingIndex, e.OldItems, e.OldStartingIndex);
                break;
            case NotifyCollectionChangedAction.Reset:
                OnItemsReset();
                break;
            }
        }

        private void OnItemsMoved(IList newItems, int newStartingIndex)
        {
            // ObservableCollection moves one item at a time, so only the first entry is examined.
            var item = (T)newItems[0];
            int fromIndex = IndexOf(item);
            if(fromIndex == -1) {
                if(filterCallback(item)) {
                    OnItemsAdded(newItems, newStartingIndex);
                }
            }
            else {
                if(!filterCallback(item)) {
                    RemoveAt(fromIndex);
                    return;
                }

                // The target position is the item's index among the accepted source items, which
                // keeps the view in source order.
                var matches = collection.Where((i) => filterCallback(i)).ToList();
                var toIndex = matches.IndexOf(item);
                if(toIndex != fromIndex) {
                    MoveItem(fromIndex, toIndex);
                }
            }
        }

        private void OnItemsReplaced(IList newItems, int newStartingIndex, IList oldItems, int oldStartingIndex)
        {
            // Pairs old and new items by position: an absent old item with an accepted replacement
            // is inserted, a present one whose replacement is rejected is removed, and otherwise
            // it is swapped in place.
            for(int i = 0; i < oldItems.Count; i++) {
                var oldItem = (T)oldItems[i];
                var newItem = (T)newItems[i];
                int index = IndexOf(oldItem);
                if(index == -1) {
                    if(filterCallback(newItem)) {
                        this.OnItemsAdded(new[] { newItem }, (newStartingIndex + i));
                    }
                }
                else {
                    if(!filterCallback(newItem)) {
                        OnItemsRemoved(new[] { oldItem });
                    }
                    else {
                        this[index] = newItem;
                    }
                }
            }
        }
    }
}
