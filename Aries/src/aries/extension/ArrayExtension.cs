using System.Collections.Generic;

namespace aries.@extension
{
    public static class ArrayExtension
    {
        /// <summary>
        /// True when both arrays hold the same elements the same number of times, in any order, so
        /// [1,2] equals [2,1] but [1,1,2] does not equal [1,2,2]. Two nulls are equal; null never
        /// equals an array, not even an empty one. Elements compare with EqualityComparer&lt;T&gt;.Default.
        /// </summary>
        public static bool ArrayEqualsInAnySequence<T>(this T[] a, T[] b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            if (a.Length != b.Length) return false;

            // A dictionary cannot hold a null key, so null elements are counted on their own.
            var counts = new Dictionary<T, int>(a.Length, EqualityComparer<T>.Default);
            int nullCount = 0;
            foreach (T item in a)
            {
                if (item == null)
                {
                    nullCount++;
                    continue;
                }
                counts.TryGetValue(item, out int n);
                counts[item] = n + 1;
            }

            // With equal lengths, matching every element of b uses up every element of a.
            foreach (T item in b)
            {
                if (item == null)
                {
                    if (--nullCount < 0) return false;
                    continue;
                }
                if (!counts.TryGetValue(item, out int n) || n == 0) return false;
                counts[item] = n - 1;
            }
            return true;
        }
    }
}
