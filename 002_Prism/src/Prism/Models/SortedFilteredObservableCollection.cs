/*
 * Keeps the subset of a source ObservableCollection accepted by a filter, leaving the placement of
 * each item to the sorted base class's Add. It tracks the source's Add, Remove, Replace and Reset
 * actions. When filter or sort property names are given, it also hooks each source item's
 * PropertyChanged. A change to a filter property re-tests the filter, and a change to a sort
 * property removes and re-adds the item. Dispose unhooks the source and every item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Prism.Models
{
    public class SortedFilteredObservableCollection<T>: SortedObservableCollection<T>, IDisposable, INotifyPropertyChanged where T: class, IComparable<T>
    {
        private readonly ObservableCollection<T> collection;
        private readonly Func<T, bool> filterCallback;
        /// <summary>
        /// Property names that trigger a re-filter or re-sort; with both sets empty, no item
        /// handlers are attached at all.
        /// </summary>
        private readonly HashSet<string> filterPropertyNames;
        private readonly HashSet<string> sortPropertyNames;
        /// <summary>
        /// Every item currently hooked, so Clear can unhook them even if they are no longer in the
        /// source.
        /// </summary>
        private readonly List<T> subscribedItems = new List<T>();
        private bool events;

        public SortedFilteredObservableCollection(ObservableCollection<T> collection)
            : this(collection, null, null, null)
            {}

        public SortedFilteredObservableCollection(ObservableCollection<T> collection, Func<T, bool> filterCallback,
            string[] filterPropertyNames = null, string[] sortPropertyNames = null)
        {
            if(collection == null) {
                throw new ArgumentNullException("collection");
            }

            if(filterCallback == null) {
                // A null filter accepts every item.
                filterCallback = (item) => true;
            }

            this.filterPropertyNames = new HashSet<string>();
            this.sortPropertyNames = new HashSet<string>();
            if(filterPropertyNames != null) {
                this.filterPropertyNames.AddRange(filterPropertyNames);
            }
            if(sortPropertyNames != null) {
                this.sortPropertyNames.AddRange(sortPropertyNames);
            }

            this.events = true;
            this.collection = collection;
            this.collection.CollectionChanged += OnObservableCollectionChanged;
            this.filterCallback = filterCallback;
            Populate();
        }

        /// <summary>
        /// The class list re-implements INotifyPropertyChanged, so interface subscribers attach to
        /// this event; OnPropertyChanged raises only this event, and only while events is true.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void Repopulate()
        {
            // The events flag here gates only PropertyChanged, so per-item collection
            // notifications from the rebuild still reach listeners before the final Reset.
            this.events = false;
            this.Clear();
            Populate();
            this.events = true;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Dispose()
        {
            collection.CollectionChanged -= OnObservableCollectionChanged;
            Clear();
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if(handler != null && this.events) {
                handler(this, e);
            }
        }

        private void Populate()
        {
            // Hooks every source item, including rejected ones, so a later filter-property change
            // can bring an item in.
            AttachPropertyChanged(collection);

            foreach(var item in collection.Where((item) => filterCallback(item))) {
                this.Add(item);
            }
        }

        /// <summary>
        /// Hides the base Clear inside this class: it unhooks all tracked items and calls
        /// OnItemRemoved for each before clearing.
        /// </summary>
        private new void Clear()
        {
            // A copy is iterated because DetachPropertyChanged removes entries from
            // subscribedItems, which would break enumeration of that same list.
            DetachPropertyChanged(subscribedItems.ToList());

            foreach(var item in Items) {
                OnItemRemoved(item);
            }
            base.Clear();
        }

        private void OnObservableCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action) {
            case NotifyCollectionChangedAction.Add: {
                var items = e.NewItems.Cast<T>().ToList();
                AttachPropertyChanged(items);

                var matches = items.Where((item) => filterCallback(item));
                if(matches.Count() == 0) {
                    return;
                }

                foreach(var item in matches) {
                    this.Add(item);
                }
                break;
            }
            case NotifyCollectionChangedAction.Remove: {
                var items = e.OldItems.Cast<T>().ToList();
                // Every removed item is unhooked, but only those the filter still accepts are
                // removed from this view.
                DetachPropertyChanged(items);

                var matches = items.Where((item) => filterCallback(item));
                if(matches.Count() == 0) {
                    return;
                }

                foreach(var item in matches) {
                    Remove(item);
                }
                break;
            }
            // A source reset is answered by unhooking, emptying and refilling from the current
            // source contents.
            case NotifyCollectionChangedAction.Reset:
                Clear();
                Populate();
                break;
            case NotifyCollectionChangedAction.Replace: {
                var oldItems = e.OldItems.Cast<T>().ToList();
                var newItems = e.NewItems.Cast<T>().ToList();
                DetachPropertyChanged(oldItems);
                AttachPropertyChanged(newItems);
                for(int i = 0; i < oldItems.Count; i++) {
                    var oldItem = oldItems[i];
                    var newItem = newItems[i];
                    int index = IndexOf(oldItem);
                    // An old item not in the view gets its accepted replacement through Add, which
                    // lets the base place it; a shown item is swapped in place, or removed if the
                    // replacement is rejected.
                    if(index == -1) {
                        if(filterCallback(newItem)) {
                            this.Add(newItem);
                        }
                    }
                    else {
                        if(!filterCallback(newItem)) {
                            Remove(oldItem);
                        }
                        else {
                            this[index] = newItem;
                        }
                    }
                }
                break;
            }
            }
        }

        private void AttachPropertyChanged(IList<T> items)
        {
            if(!filterPropertyNames.Any() && !sortPropertyNames.Any()) {
                return;
            }

            foreach(var item in items) {
                var inpc = item as INotifyPropertyChanged;
                if(inpc != null) {
                    inpc.PropertyChanged += OnItemPropertyChanged;
                    subscribedItems.Add(item);
                }
            }
        }
        private void DetachPropertyChanged(IList<T> items)
        {
            if(!filterPropertyNames.Any() && !sortPropertyNames.Any()) {
                return;
            }

            foreach(var item in items) {
                var inpc = item as INotifyPropertyChanged;
                if(inpc != null) {
                    inpc.PropertyChanged -= OnItemPropertyChanged;
                    subscribedItems.Remove(item);
                }
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-tests the filter: an item that is newly accepted is added, and one that is newly
            // rejected is removed.
            if(filterPropertyNames.Contains(e.PropertyName)) {
                var item = (T)sender;
                if(filterCallback(item)) {
                    if(!Contains(item)) {
                        this.Add(item);
                    }
                }
                else if(Contains(item)) {
                    this.Remove(item);
                }
            }
            // Removing and re-adding lets Add place the item by its changed sort key; a name in
            // both sets runs both blocks.
            if(sortPropertyNames.Contains(e.PropertyName)) {
                var item = (T)sender;
                if(Contains(item)) {
                    Remove(item);
                    this.Add(item);
                }
            }
        }
    }
}
