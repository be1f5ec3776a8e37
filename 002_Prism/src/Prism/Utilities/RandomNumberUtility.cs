/*
 * Supplies random integers, doubles and picks from per-thread Random instances.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;


namespace Prism.Utilities
{
    public static class RandomNumberUtility
    {
        /// <summary>
        /// Each thread lazily creates its own Random, seeded from this shared counter through
        /// Interlocked.Increment. Threads that start within the same tick therefore still get
        /// distinct seeds.
        /// </summary>
        private static int seed = Environment.TickCount;

        [ThreadStatic]
        private static Random rand;


        /// <summary>
        /// maxValue is exclusive, so the result falls in 0 to maxValue - 1. A value of 0 returns 0.
        /// </summary>
        public static int Next(int maxValue = Int32.MaxValue)
        {
            if (rand == null)
                rand = new Random(Interlocked.Increment(ref seed));

            return rand.Next(maxValue);
        }

        public static double NextDouble()
        {
            if (rand == null)
                rand = new Random(Interlocked.Increment(ref seed));

            return rand.NextDouble();
        }

        /// <summary>
        /// An empty list makes Next(0) return 0, and indexing that empty array throws.
        /// </summary>
        public static T PickRandom<T>(params T[] list)
        {
            return list[Next(list.Length)];
        }

        /// <summary>
        ///
        /// http://stackoverflow.com/questions/3655430/selection-based-on-percentage-weighting
        /// </summary>
        public static T PickWeighted<T>(Dictionary<T, float> list)
        {
            // Draws r in [0, 1) and walks the weights in ascending order while adding them up. It
            // returns the first key whose running total reaches r. Example: weights 0.2 and 0.8
            // with r = 0.5 skip the first (0.2), then the total 1.0 picks the second.
            var r = NextDouble();

            var sorted = list.OrderBy(k => k.Value);

            float total = 0;
            foreach (var item in sorted)
            {
                total += item.Value;

                if (r <= total)
                {
                    return item.Key;
                }
            }

            // Reached when the weights sum to less than r, for example an empty dictionary or
            // weights that don't add up to 1.
            throw new InvalidOperationException();
        }
    }
}
