/*
 * Empties a list and hands back its former contents as a separate array.
 */
using System.Collections.Generic;

namespace Prism.Extensions
{
    public static class ListExtensions
    {
        public static T[] Reset<T>(this List<T> list)
        {
            var copy = list.ToArray();
            list.Clear();
            return copy;
        }
    }
}
