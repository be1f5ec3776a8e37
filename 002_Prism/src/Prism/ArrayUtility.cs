/*
 * Copies arrays into new arrays of the same length. A null input returns null and an empty input
 * returns a fresh empty array, so the result is never the caller's own array.
 */
using System;


namespace Prism
{
    public static class ArrayUtility
    {
        /// <summary>
        /// Deep copy: each slot gets the element's own Clone result. A null element of a reference
        /// type makes that call throw.
        /// </summary>
        public static T[] Clone<T>(T[] array)
            where T : ICloneable<T>
        {
            if (array == null)
            {
                return null;
            }

            if (array.Length == 0)
            {
                return new T[0];
            }

            var clone = new T[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                clone[i] = array[i].Clone();
            }

            return clone;
        }

        /// <summary>
        /// Shallow copy through Array.Copy: reference-type elements are shared with the source
        /// array, not cloned.
        /// </summary>
        public static T[] ClonePrimitive<T>(T[] data)
        {
            if (data == null)
            {
                return null;
            }

            if (data.Length == 0)
            {
                return new T[0];
            }

            var clone = new T[data.Length];
            Array.Copy(data, clone, clone.Length);

            return clone;
        }

    }
}
