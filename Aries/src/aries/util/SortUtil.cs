/*
 * Integer sorting helpers built on Hoare-style quicksort that uses the first element of each range
 * as the pivot. sort_int fills a new array from an enumerator and sorts it ascending.
 * sort_with_key sorts a key array in place and applies each swap to a parallel int array, so the
 * ints end up ordered by their keys, ascending or descending.
 */
using System.Collections.Generic;
namespace aries.util
{
    public static class SortUtil
    {
        public static int[] sort_int(System.Collections.Generic.IEnumerator<int> src, int size)
        {
            if (size < 1)
            {
                return new int[0];
            }

            int[] result = new int[size];
            int i;
            // Stops at size items or when the enumerator runs out. In the short case only the
            // filled prefix is sorted and the unused tail stays 0, so size 5 with values 3 and 1
            // gives [1, 3, 0, 0, 0].
            for (i = 0; i < size && src.MoveNext(); i++)
            {
                result[i] = src.Current;
            }
            quicksort_int(result, 0, i - 1);
            return result;
        }

        private static void quicksort_int(int[] A, int p, int r)
        {
            int q; /* need to keep track for the partition point */
            if (A == null)
            {
                /* return since array is empty */
                return;
            }
            if (p < r)
            {
                q = partition_int(A, p, r);
                // Hoare partitioning returns a split point that belongs to the left range, so q is
                // included there and the right range starts at q+1.
                quicksort_int(A, p, q);
                quicksort_int(A, q + 1, r);
            }
        }

        private static int partition_int(int[] A, int p, int r)
        {
            int x = A[p];
            int i = p - 1;
            int j = r + 1;
            while (true)
            {
                // j moves left to an element no greater than the pivot, then i moves right to one
                // no smaller. Out-of-place pairs are swapped until the two scans meet.
                j--;
                if (compare(A[j], x) <= 0)
                {
                    do
                    {
                        i++;
                    } while (compare(A[i], x) < 0);

                    if (i < j)
                    {
                        // Exchange A[i] and A[j];
                        int tempvar = A[i];
                        A[i] = A[j];
                        A[j] = tempvar;
                    }
                    else
                    {
                        return j;
                    }
                }
            }
        }


        public static int[] sort_with_key(int[] target, long[] key, int length, bool forward)
        {
            // Invalid input returns a new empty array rather than target. Otherwise target itself
            // is returned, sorted in place, and a length of 0 leaves it unchanged.
            if (target == null || key == null ||
                target.Length == 0 ||
                target.Length < length || key.Length < length)
            {
                return new int[0];
            }

            quicksort_with_key(target, 0, length - 1, key, forward);
            return target;
        }

        private static void quicksort_with_key(int[] target, int p, int r, long[] key, bool forward)
        {
            if (p < r)
            {
                /* before array is not empty */
                int q = partition_with_key(target, p, r, key, forward);
                quicksort_with_key(target, p, q, key, forward);
                quicksort_with_key(target, q + 1, r, key, forward);
            }
        }

        private static int partition_with_key(int[] target, int p, int r, long[] key, bool forward)
        {
            long x = key[p];
            int i = p - 1;
            int j = r + 1;
            while (true)
            {
                if (forward)
                {
                    do
                    {
                        j--;
                    } while (compare(key[j], x) > 0);
                    do
                    {
                        i++;
                    } while (compare(key[i], x) < 0);
                }
                else
                {
                    // Reversing the compare arguments flips the order: keys [1, 3, 2] with targets
                    // [10, 30, 20] become [3, 2, 1] and [30, 20, 10].
                    do
                    {
                        j--;
                    } while (compare(x, key[j]) > 0);
                    do
                    {
                        i++;
                    } while (compare(x, key[i]) < 0);
                }
                if (i < j)
                {
                    // Exchange key[i] and key[j];
                    long tempvar = key[i];
                    key[i] = key[j];
                    key[j] = tempvar;
                    // Swapping target alongside key keeps each int paired with its key.
                    int tempvar2 = target[i];
                    target[i] = target[j];
                    target[j] = tempvar2;
                }
                else
                {
                    return j;
                }
            }
        }

        private static int compare(long i, long j)
        {
            return i < j ? -1 : (i > j ? 1 : 0);
        }
        
        private static int compare(int i, int j)
        {
            // Compares directly, so values far apart, e.g. int.MinValue and 1, keep the right
            // sign.
            return i < j ? -1 : (i > j ? 1 : 0);
        }
    }
}
