/*
 * Adds or inserts a sequence into a collection one element at a time through the collection's own
 * Add or Insert, so an observable target raises one notification per element.
 */
using System;
using System.Collections.Generic;

namespace Prism.Models
{
    public static class ICollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if(collection == null) {
                throw new ArgumentNullException("collection");
            }
            if(items == null) {
                throw new ArgumentNullException("items");
            }

            using(var enumerator = items.GetEnumerator()) {
                while(enumerator.MoveNext()) {
                    collection.Add(enumerator.Current);
                }
            }
        }

        public static void InsertRange<T>(this IList<T> collection, int index, IEnumerable<T> items)
        {
            if(collection == null) {
                throw new ArgumentNullException("collection");
            }
            if(items == null) {
                throw new ArgumentNullException("items");
            }

            // Both methods reject null arguments before touching the collection; the index
            // advances after each insert, so the items keep their order starting at the given
            // position.
            using(var enumerator = items.GetEnumerator()) {
                while(enumerator.MoveNext()) {
                    collection.Insert(index++, enumerator.Current);
                }
            }
        }
    }
}
