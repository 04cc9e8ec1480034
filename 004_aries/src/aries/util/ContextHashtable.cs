/*
 * A chained hash table with int keys, where the key itself serves as both the hash and the
 * identity compared on lookup. Lookups, puts and removals lock a private object. Before an insert,
 * the table grows to 2n+1 buckets once count has reached threshold, and it never shrinks. Values
 * are read through an enumerator that walks the buckets from the last index down, following each
 * chain.
 */
using System;
using System.Collections;

namespace aries.util
{
    public class ContextHashtable
    {
        [NonSerialized]
        private Entry[] table;
        [NonSerialized]
        private int count;

        /// <summary>
        /// Capacity times loadFactor, truncated; for example, 11 × 0.75 gives 8. put rehashes once
        /// count reaches this value.
        /// </summary>
        private int threshold;
        private readonly float loadFactor;

        /// <summary>
        /// Enumerator type selector: KEYS returns the boxed int key, VALUES returns the value, and
        /// any other number returns the Entry itself.
        /// </summary>
        private const int KEYS = 0;
        private const int VALUES = 1;

        private object _lockInstnace = new object();

        internal sealed class Entry
        {
            internal int hash;
            internal int key;
            internal object value;
            internal Entry next;

            internal Entry(int hash, int key, object value, Entry next)
            {
                this.hash = hash;
                this.key = key;
                this.value = value;
                this.next = next;
            }
        }

        private sealed class Enumerator : IEnumerator
        {
            private object tempAuxObj;

            public bool MoveNext()
            {
                bool findNext = hasMoreElements();
                if (findNext)
                {
                    tempAuxObj = nextElement();
                }

                return findNext;
            }

            /// <summary>
            /// Reset only clears Current and does not rewind the bucket index, so a finished
            /// enumerator stays finished.
            /// </summary>
            public void Reset()
            {
                tempAuxObj = null;
            }

            public object Current => tempAuxObj;

            private ContextHashtable enclosingInstance;

            internal Entry[] table;

            internal int index;

            internal Entry entry;

            internal int type;

            internal Enumerator(ContextHashtable enclosingInstance, int type)
            {
                this.enclosingInstance = enclosingInstance;

                // Keeps the bucket array that is current at creation and starts just past its end;
                // iteration runs without the table's lock.
                table = this.enclosingInstance.table;
                index = table.Length;
                this.type = type;
            }

            public bool hasMoreElements()
            {
                Entry e = entry;
                int i = index;
                Entry[] t = table;
                // Moves down to the next non-empty bucket only when the current chain is used up,
                // and stores the position so nextElement starts there.
                while (e == null && i > 0)
                {
                    e = t[--i];
                }
                entry = e;
                index = i;
                return e != null;
            }
            public object nextElement()
            {
                Entry et = entry;
                int i = index;
                Entry[] t = table;
                while (et == null && i > 0)
                {
                    et = t[--i];
                }
                entry = et;
                index = i;
                if (entry != null)
                {
                    Entry e = entry;
                    // Advances along the chain before returning, so the next call moves to e.next
                    // or, when that is null, to a lower bucket.
                    entry = e.next;
                    return type == KEYS ? (object)e.key : (type == VALUES) ? e.value : (object)e;
                }
                else
                    throw new ArgumentOutOfRangeException("ThreadKeyHashtable Enumerator");
            }
        }

        #region public method

        public ContextHashtable(int initialCapacity, float loadFactor)
        {
            if (initialCapacity < 0)
                throw new ArgumentException("Illegal Capacity: " +
                    initialCapacity.ToString());
            if (loadFactor <= 0 || float.IsNaN(loadFactor))
                throw new ArgumentException("Illegal Load: " + loadFactor.ToString());
            // A capacity of 0 is raised to 1 so the modulo in every lookup has a nonzero divisor.
            if (initialCapacity == 0)
            {
                initialCapacity = 1;
            }
            this.loadFactor = loadFactor;
            table = new Entry[initialCapacity];

            threshold = (int)(initialCapacity * loadFactor);
        }

        /// <summary>
        /// Reads count without taking the lock.
        /// </summary>
        public int size()
        {
            return count;
        }

        public IEnumerator elements()
        {
            // The lock covers only the creation of the enumerator, not the iteration.
            lock (_lockInstnace)
            {
                return getEnumeration(VALUES);
            }
        }

        public bool containsKey(int keyHash)
        {
            lock (_lockInstnace)
            {
                Entry[] tab = table;
                // Masking off the sign bit keeps the bucket index non-negative: key -5 becomes
                // 2147483643, which lands in bucket 8 of 11.
                int index = (keyHash & 0x7FFFFFFF) % tab.Length;
                for (Entry e = tab[index]; e != null; e = e.next)
                {
                    if ((e.key == keyHash))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns null when the key is absent; since put rejects null values, null always means
        /// absent.
        /// </summary>
        public object get(int keyHash)
        {
            lock (_lockInstnace)
            {
                Entry[] tab = table;
                int index = (keyHash & 0x7FFFFFFF) % tab.Length;
                for (Entry e = tab[index]; e != null; e = e.next)
                {
                    if ((e.key == keyHash))
                    {
                        return e.value;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Called only from put, which already holds the lock. Each entry is pushed onto the head
        /// of its new bucket, so 11 buckets become 23 and the order within each chain is reversed.
        /// </summary>
        private void rehash()
        {
            int tmpLength = table.Length;
            Entry[] oldMap = table;
            int newCapacity = tmpLength * 2 + 1;
            Entry[] newMap = new Entry[newCapacity];

            threshold = (int)(newCapacity * loadFactor);
            table = newMap;

            Entry old;

            for (int i = tmpLength; i-- > 0; )
            {
                for (old = oldMap[i]; old != null; )
                {
                    Entry e = old;
                    old = old.next;
                    int index = (e.hash & 0x7FFFFFFF) % newCapacity;
                    e.next = newMap[index];
                    newMap[index] = e;
                }
            }
        }

        public object put(int keyHash, object value)
        {
            lock (_lockInstnace)
            {
                // Null values throw NullReferenceException, which keeps null free to mean a
                // missing key in get and remove.
                if (value == null)
                {
                    throw new System.NullReferenceException();
                }

                Entry[] tab = table;
                int hash = keyHash;
                int index = (hash & 0x7FFFFFFF) % tab.Length;
                for (Entry e = tab[index]; e != null; e = e.next)
                {
                    // An existing key keeps its place and the count is unchanged; only the value
                    // is swapped, and the old one is returned.
                    if ((e.key == keyHash))
                    {
                        object old = e.value;
                        e.value = value;
                        return old;
                    }
                }

                // Rehash the table if the threshold is exceeded
                if (count >= threshold)
                {
                    rehash();

                    // The index is recomputed because the bucket count has changed.
                    tab = table;
                    index = (hash & 0x7FFFFFFF) % tab.Length;
                }

                // Creates the new entry.
                Entry ent = new Entry(hash, keyHash, value, tab[index]);
                // The new entry goes at the head of its chain, and put returns null for a new key.
                tab[index] = ent;
                count++;

                return null;
            }
        }

        public object remove(int keyHash)
        {
            lock (_lockInstnace)
            {
                Entry[] tab = table;
                int hash = keyHash;
                int index = (hash & 0x7FFFFFFF) % tab.Length;
                Entry e = tab[index];
                Entry prev = null;
                while (e != null)
                {
                    if ((e.key == keyHash))
                    {
                        if (prev != null)
                        {
                            prev.next = e.next;
                        }
                        else
                        {
                            tab[index] = e.next;
                        }
                        // The entry is unlinked and its value cleared, and the bucket array never
                        // shrinks. Returns null when the key is absent.
                        count--;
                        object oldValue = e.value;
                        e.value = null;
                        return oldValue;
                    }
                    prev = e;
                    e = e.next;
                }
                return null;
            }
        }

        #endregion

        #region private method
        private IEnumerator getEnumeration(int type)
        {
            // An empty table returns the shared EmptyEnumerator.Empty instead of a new Enumerator.
            if (count == 0)
            {
                return EmptyEnumerator.Empty;
            }
            else
            {
                return new Enumerator(this, type);
            }
        }

        #endregion
    }
}
