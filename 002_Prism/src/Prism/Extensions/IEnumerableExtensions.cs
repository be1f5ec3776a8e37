/*
 * Builds a dictionary from a sequence in which keys may repeat: each item overwrites any earlier
 * entry with the same key, so the last item seen for a key wins.
 */
using System.Collections.Generic;

namespace Prism.Extensions
{
    public static class IEnumerableExtensions
    {
        public static Dictionary<TKey, TValue> ToDictionaryWithDuplicateKeys<TKey, TValue, TItem>(
            this IEnumerable<TItem> items,
            System.Func<TItem, TKey> keySelector,
            System.Func<TItem, TValue> valueSelector)
        {
            var dictionary = new Dictionary<TKey, TValue>();

            foreach (var item in items)
            {
                // For example, items keyed A, B, A give two entries, with A holding the third
                // item's value.
                var key = keySelector(item);
                var value = valueSelector(item);

                // Use indexer to eliminate duplicate keys.
                dictionary[key] = value;
            }

            return dictionary;
        }
    }
}
