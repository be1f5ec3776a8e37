using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Prism
{
    /// <summary>
    /// Provides helper methods for <see cref="ICollection{T}"/>.
    /// </summary>
    public static class ICollectionExtensions
    {
        /// <summary>
        /// Extends <see cref="ICollection{T}"/> with AddRange behavior.
        /// </summary>
        public static void AddRange<T>(
            this ICollection<T> collection,
            IEnumerable<T> items)
        {
            // Items are added one by one in enumeration order, so a collection that rejects
            // duplicates throws partway and keeps the items already added.
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Extends <see cref="IList{T}"/> with InsertRange behavior.
        /// </summary>
        public static void InsertRange<T>(
            this IList<T> collection,
            int index,
            IEnumerable<T> items)
        {
            // Each item goes in after the previous one, so the inserted block keeps the source
            // order starting at index.
            foreach (var item in items)
            {
                collection.Insert(index, item);
                index++;
            }
        }

        /// <summary>
        /// Extends <see cref="IList{T}"/> with RemoveRange behavior.
        /// </summary>
        public static void RemoveRange<T>(
            this IList<T> collection,
            int index,
            int count)
        {
            // Removing at the same index repeatedly works because each removal shifts the next
            // element down into that slot.
            for (int i = 0; i < count; i++)
            {
                collection.RemoveAt(index);
            }
        }

        /// <summary>
        /// Extends <see cref="IList{T}"/> with Remove behavior.
        /// </summary>
        public static void Remove<T>(
            this IList<T> collection,
            Predicate<T> predicate)
        {
            // Walking backwards keeps the indexes still to be visited valid while items are
            // removed.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (predicate(collection[i]))
                {
                    collection.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Extends <see cref="IList{T}"/> with Contains behavior.
        /// </summary>
        public static bool Contains<T>(
            this IList<T> collection,
            Func<T, bool> predicate)
        {
            // An empty list returns false at once, without building an enumerator or throwing.
            if (collection.Count == 0)
            {
                return false;
            }

            try
            {
                // First throws InvalidOperationException when nothing matches, and that is turned
                // into false below.
                var item = collection.First(predicate);

                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Extends <see cref="IList{T}"/> with ReplaceRange behavior.
        /// </summary>
        public static void ReplaceRange<T>(
            this IList<T> collection,
            int index,
            IEnumerable<T> items)
        {
            // Overwrites existing slots from index onward; it never grows the list, so items past
            // the end throw.
            foreach (var item in items)
            {
                collection[index] = item;
                index++;
            }
        }

        /// <summary>
        /// Returns the list <see cref="IList.Count"/>.
        /// </summary>
        public static int Count(this IList list)
        {
            return list.Count;
        }
    }
}
