/*
 * A copy-on-write hash set: each write builds a new HashSet from the current one and then replaces
 * the field, while reads use whichever set the field holds, without a lock. A set is not changed
 * after it is stored in the field.
 */
using aries.lang;
using System.Collections.Generic;

namespace aries.util
{
    public class NoLockSet<T>
    {
        private HashSet<T> _set;

        public int Count
        {
            get
            {
                return _set.Count;
            }
        }

        public NoLockSet()
        {
            this._set = new HashSet<T>();
        }

        public bool contains(T key)
        {
            return this._set.Contains(key);
        }

        public void put(T value)
        {
            HashSet<T> newSet = new HashSet<T>(this._set);
            newSet.Add(value);
            this._set = newSet;
        }

        public void AddRange(T[] values)
        {
            HashSet<T> newSet = new HashSet<T>(this._set);

            foreach (T value in values)
            {
                newSet.Add(value);
            }

            this._set = newSet;
        }

        public void AddSet(NoLockSet<T> target)
        {
            if (target == null)
            {
                return;
            }

            HashSet<T> newSet = new HashSet<T>();
            // Unions both sets into a new one; a null target leaves the set unchanged.
            newSet.UnionWith(this._set);
            newSet.UnionWith(target._set);
            this._set = newSet;
        }

        public bool HasSameElements(NoLockSet<T> target)
        {
            if (target == null)
            {
                return false;
            }

            // Different counts answer false before the element-by-element SetEquals.
            if (Count != target.Count)
            {
                return false;
            }

            return this._set.SetEquals(target._set);
        }

        public STRINGS toStrings()
        {
            // The field is read once into a local, so the array size and the loop refer to the
            // same set even if a write replaces the field meanwhile.
            HashSet<T> set = this._set;
            string[] array = new string[set.Count];

            int i = 0;

            foreach (T value in set)
            {
                // Null elements, and elements whose ToString returns null, become empty strings.
                if (value == null)
                {
                    array[i] = "";
                }
                else
                {
                    array[i] = value.ToString() ?? "";
                }

                i++;
            }

            return new STRINGS(array);
        }

        public T[] ToArray()
        {
            HashSet<T> set = this._set;
            T[] array = new T[set.Count];

            int i = 0;

            foreach (T v in set)
            {
                array[i] = v;
                i++;
            }

            return array;
        }
    }
}
