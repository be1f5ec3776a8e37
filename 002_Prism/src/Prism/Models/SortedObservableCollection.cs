using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Prism.Models
{
	/// <summary>
	/// Keeps items ordered by CompareItems; every insert goes to its binary-search position,
	/// whatever index the caller asks for.
	/// </summary>
	public class SortedObservableCollection<T> : ObservableCollection<T>
		where T : class, IComparable<T>
	{
		public SortedObservableCollection() :
			base()
		{
		}

		protected virtual bool IsReplaceSupported { get { return false; } }

		/// <summary>
		/// Merges a fresh snapshot into this list. Returns true if any item was merged, replaced,
		/// removed or added. Both sides must not hold null items, since null marks a consumed slot.
		/// </summary>
		protected bool Merge(IEnumerable<T> items, Func<T, T, int> compare, Func<T, T, int> diff)
		{
			var comparer = new Comparer(compare);
			// Both sides are sorted by the identity comparer so one linear walk pairs matching
			// items, whatever order CompareItems keeps the list in.
			using (var listEnumerator = Items.OrderBy(item => item, comparer).GetEnumerator())
			using (var itemsEnumerator = items.OrderBy(item => item, comparer).GetEnumerator())
			{
				List<T> itemsToAdd = null;
				List<T> itemsToRemove = null;
				T existingItem = null;
				T newItem = null;
				bool changed = false;

				while (true)
				{
					if (existingItem == null && listEnumerator.MoveNext())
					{
						existingItem = listEnumerator.Current;
					}

					if (newItem == null && itemsEnumerator.MoveNext())
					{
						newItem = itemsEnumerator.Current;
					}


					if (existingItem == null && newItem == null)
					{
						// Both lists are exhausted.
						break;
					}
					else if (existingItem == null)
					{
						// The original list is exhausted, add all remaining new items.
						if (itemsToAdd == null)
						{
							itemsToAdd = new List<T>();
						}

						itemsToAdd.Add(newItem);

						while (itemsEnumerator.MoveNext())
						{
							itemsToAdd.Add(itemsEnumerator.Current);
						}

						break;
					}
					else if (newItem == null)
					{
						// The new item list is exhausted, remove all remaining original items.
						if (itemsToRemove == null)
						{
							itemsToRemove = new List<T>();
						}

						itemsToRemove.Add(existingItem);

						while (listEnumerator.MoveNext())
						{
							itemsToRemove.Add(listEnumerator.Current);
						}

						break;
					}

					// compare decides identity; diff below 0 means the existing item is older than
					// the new one.
					var comparison = compare(existingItem, newItem);

					if (comparison == 0)
					{
						// A diff of zero or more leaves the existing item untouched.
						if (diff(existingItem, newItem) < 0)
						{
							// The two are the same, but not equal. Merge the new one into the existing.
							var mergeable = (existingItem as IMergeable<T>);

							if (mergeable != null)
							{
								// Computed before merging, as it compares the item with the
								// incoming one, which may not sort the same.
								var isEqual = CompareItems(existingItem, newItem) == 0;

								if (mergeable.Merge(newItem))
								{
									changed = true;
								}

								// The merged item may now sort differently, so it is taken out and
								// put back at its new position.
								if (!isEqual)
								{
									// If they don't sort the same way remove and re-add
									if (itemsToAdd == null)
									{
										itemsToAdd = new List<T>();
									}
									if (itemsToRemove == null)
									{
										itemsToRemove = new List<T>();
									}

									itemsToAdd.Add(existingItem);
									itemsToRemove.Add(existingItem);
								}
							}
							else
							{
								if (itemsToAdd == null)
								{
									itemsToAdd = new List<T>();
								}
								if (itemsToRemove == null)
								{
									itemsToRemove = new List<T>();
								}

								itemsToAdd.Add(newItem);
								itemsToRemove.Add(existingItem);
							}
						}

						existingItem = null;
						newItem = null;
					}
					else if (comparison < 0)
					{
						// Not found in new list, removed.
						if (itemsToRemove == null)
						{
							itemsToRemove = new List<T>();
						}

						itemsToRemove.Add(existingItem);
						existingItem = null;
					}
					else
					{
						// Not found in original list, added.
						if (itemsToAdd == null)
						{
							itemsToAdd = new List<T>();
						}

						itemsToAdd.Add(newItem);
						newItem = null;
					}
				}

				// Replacing in place keeps one slot instead of a remove plus an insert; subclasses
				// opt in.
				if (itemsToRemove != null && itemsToAdd != null && IsReplaceSupported)
				{
					// Items of an ObservableCollection built with the default constructor is a
					// List<T>, so the cast succeeds.
					var sortedItems = (Items as List<T>);
					var itemsComparer = new Comparer(CompareItems);

					// Find pairs that can be replaced rather than removed/added
					for (int i = itemsToRemove.Count - 1; i >= 0 && itemsToAdd.Count > 0; i--)
					{
						// Find the index in the collection of the object to be removed
						int oldIndex = sortedItems.BinarySearch(itemsToRemove[i], itemsComparer);

						// The binary search can miss when several items compare equal, or when an
						// item mutated by merging no longer sorts where it sits, so fall back to a
						// linear search.
						if (oldIndex < 0)
						{
							oldIndex = sortedItems.IndexOf(itemsToRemove[i]);
						}

						// Check to see if an added item should be in the same place
						for (int j = 0; j < itemsToAdd.Count; j++)
						{
							// Check to see where the item would need to be inserted
							int insertIndex = sortedItems.BinarySearch(itemsToAdd[j], itemsComparer);

							if (insertIndex < 0)
							{
								insertIndex = ~insertIndex;
							}

							// If insertIndex is greater than the old index one less
							// element will be present after removing the old object.
							if (oldIndex < insertIndex)
							{
								// Example: old at 2 and insertion at 5; after removing the old
								// item the new one belongs at 4.
								insertIndex--;
							}

							// If we were going to insert at the old location, it is a replace
							if (oldIndex == insertIndex)
							{
								SetItem(oldIndex, itemsToAdd[j]);

								itemsToRemove.RemoveAt(i);
								itemsToAdd.RemoveAt(j);
								changed = true;
								break;
							}
						}
					}
				}

				if (itemsToRemove != null && itemsToRemove.Count > 0)
				{
					changed = true;

					// Removals run before additions so re-added merged items are inserted at their
					// new sorted place.
					RemoveRange(itemsToRemove);
				}

				if (itemsToAdd != null && itemsToAdd.Count > 0)
				{
					changed = true;

					AddRange(itemsToAdd);
				}

				return changed;
			}
		}

		protected class Comparer : IComparer<T>
		{
			private readonly Func<T, T, int> comparer;

			public Comparer(Func<T, T, int> comparer)
			{
				this.comparer = comparer;
			}

			public int Compare(T x, T y)
			{
				return comparer.Invoke(x, y);
			}
		}

		protected virtual int CompareItems(T item1, T item2)
		{
			return item1.CompareTo(item2);
		}

		/// <summary>
		/// The index is ignored: Add and Insert both place the item at its sorted position.
		/// </summary>
		protected override void InsertItem(int index, T item)
		{
			InsertSorted(item);
		}

		protected override void RemoveItem(int index)
		{
			var item = this[index];

			base.RemoveItem(index);

			// Subclass hook after the base removal has raised its notification.
			OnItemRemoved(item);
		}

		protected virtual void OnItemAdded(T item)
		{
		}

		protected virtual void OnItemRemoved(T item)
		{
		}

		private void AddRange(IEnumerable<T> items)
		{
			foreach (var item in items)
			{
				Add(item);
			}
		}

		private void InsertSorted(T item)
		{
			// ~index turns a negative BinarySearch result into the insertion point; equal items go
			// next to an existing match.
			var index = (Items as List<T>).BinarySearch(item, new Comparer(CompareItems));

			if (index < 0)
			{
				index = ~index;
			}

			base.InsertItem(index, item);

			OnItemAdded(item);
		}

		public void RemoveRange(IEnumerable<T> items)
		{
			foreach (var item in items)
			{
				RemoveSorted(item);
			}
		}

		/// <summary>
		/// Binary search may hit a different item that only compares equal; RemoveAt then drops
		/// that one. The Remove fallback covers items whose sort position went stale.
		/// </summary>
		private void RemoveSorted(T item)
		{
			var index = (Items as List<T>).BinarySearch(item, new Comparer(CompareItems));

			if (index >= 0)
			{
				// RemoveAt reaches RemoveItem, which calls OnItemRemoved.
				RemoveAt(index);
			}
			else
			{
				Remove(item);
			}
		}
	}
}
