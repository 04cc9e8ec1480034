/*
 * Quicksort helpers over int arrays: sort_int sorts values read from an enumerator, and
 * sort_with_key reorders an int array in place by a parallel long key array, swapping both
 * together. Each partitions around the first element of the range with indexes moving inward, then
 * recurses on the two halves, comparing through CompareTo.
 */
using System;
using System.Collections.Generic;

namespace lorroren.util
{
    public static class SortUtil
    {
        public static int[] sort_int(IEnumerator<Int32> src, int size)
        {
            if (size < 1)
            {
                return new int[0];
            }

            int[] targetArray = new int[size];

            int i = 0;

            // Reads at most size items; if the enumerator ends early, only the first i slots are
            // sorted and the rest of the array stays 0.
            for (; i < size && src.MoveNext(); i++)
            {
                targetArray[i] = src.Current;
            }

            quicksort_int(targetArray, 0, i - 1);
            return targetArray;
        }

        private static void quicksort_int(int[] A, int p, int r)
        {
            if (A == null)
            {
                return;
            }

            if (p < r)
            {
                int q = partion_int(A, p, r);
                quicksort_int(A, p, q);
                quicksort_int(A, (q + 1), r);
            }
        }

        private static int partion_int(int[] A, int p, int r)
        {
            int middle = A[p];
            int i = p - 1;
            int j = r + 1;

            while (true)
            {
                j--;

                // j moves down one step per pass; only when A[j] is not above the pivot does i
                // advance to the next element not below it, and the pair is swapped if the indexes
                // have not crossed.
                if (compare(A[j], middle) <= 0)
                {
                    do
                    {
                        i++;
                    } while (compare(A[i], middle) < 0);

                    if (i < j)
                    {
                        int t = A[i];
                        A[i] = A[j];
                        A[j] = t;
                    }
                    else
                    {
                        // When the indexes meet or cross, j splits the range into [p, j] and [j +
                        // 1, r].
                        return j;
                    }
                }
            }
        }

        #region Sort
        /// <summary>
        /// long type key를 기준으로 정렬후,
        /// int type target 배열의 정렬된 index를 리턴한다.
        /// ex) [20, 30, 40, 50]
        /// loop - (50,3)(20,0)(30,1)(40,2) ->
        /// [3,0,1,2]
        /// </summary>
        public static int[] sort_with_key(int[] target, long[] key, int length, bool forward)
        {
            // Null arrays, an empty target, or arrays shorter than length give an empty result
            // instead of sorting.
            if (target == null || key == null || target.Length == 0 || target.Length < length || key.Length < length)
            {
                return new int[0];
            }

            quicksort_with_key(target, 0, length - 1, key, forward);

            // The returned array is target itself, reordered in place, and key is reordered the
            // same way: target [0,1,2,3] with key [50,20,30,40] and forward true becomes
            // [1,2,3,0].
            return target;
        }

        private static void quicksort_with_key(int[] target, int p, int r, long[] key, bool forward)
        {
            if (p < r)
            {
                int q = partion_with_key(target, p, r, key, forward);
                quicksort_with_key(target, p, q, key, forward);
                quicksort_with_key(target, (q + 1), r, key, forward);
            }
        }

        private static int partion_with_key(int[] target, int p, int r, long[] key, bool forward)
        {
            long middle = key[p];
            int i = p - 1;
            int j = r + 1;

            while (true)
            {
                // forward true sorts keys ascending; false swaps the compare arguments to sort
                // them descending.
                if (forward)
                {
                    do
                    {
                        j--;
                    } while (compare(key[j], middle) > 0);

                    do
                    {
                        i++;
                    } while (compare(key[i], middle) < 0);
                }
                else
                {
                    do
                    {
                        j--;
                    } while (compare(middle, key[j]) > 0);

                    do
                    {
                        i++;
                    } while (compare(middle, key[i]) < 0);
                }

                // Key and target are swapped as a pair, keeping each target value beside its key.
                if (i < j)
                {
                    long sortKey = key[i];
                    key[i] = key[j];
                    key[j] = sortKey;

                    int t = target[i];
                    target[i] = target[j];
                    target[j] = t;
                }
                else
                {
                    return j;
                }
            }
        }
        #endregion

        /// <summary>
        /// Uses CompareTo because subtracting ints could overflow for values far apart.
        /// </summary>
        private static int compare(int i, int j)
        {
            return i.CompareTo(j);
        }

        private static int compare(long i, long j)
        {
            return i.CompareTo(j);
        }
    }
}
