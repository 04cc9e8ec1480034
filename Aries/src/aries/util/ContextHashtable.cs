using System;
using System.Collections;

namespace aries.util
{
    /// <summary>
    /// Thread Context 별 Property Table을 관리하기 위하여 사용된다. Thread별로는 유일성이 보장되지만  
    /// Process 내에서는 중복되어서 key 값을 생성할 수 있다. 중복된 key가 생성되었을 경우 put이 되지 않으므로 
    /// 동일 key를 가질 수 있도록 처리로직을 보강함.
    /// </summary>
    public class ContextHashtable
    {
        /// <summary>
        /// One lock guards table, count and threshold in every method except size and the
        /// enumerator's walk.
        /// </summary>
        private object _lockInstance = new object();

        [NonSerialized] private Entry[] table;
        [NonSerialized] private int count;

        private int threshold;
        private readonly float loadFactor;

        /// <summary>
        /// Selectors that choose what the enumerator yields.
        /// </summary>
        private const int KEYS = 0;
        private const int VALUES = 1;

        /// <summary> Constructs a new, empty hashtable with the specified initial 
        /// capacity and the specified load factor. 
        /// </summary>
        /// <param name="initialCapacity">the initial capacity of the hashtable.
        /// </param>
        /// <param name="loadFactor">the load factor of the hashtable.
        /// </param>
        public ContextHashtable(int initialCapacity, float loadFactor)
        {
            if (initialCapacity < 0)
                throw new System.ArgumentException("Illegal Capacity: " + initialCapacity);
            if (loadFactor <= .0f || float.IsNaN(loadFactor))
                throw new System.ArgumentException("Illegal Load: " + loadFactor);

            // Raises capacity 0 to 1 so the modulo below never divides by zero.
            if (initialCapacity == 0) initialCapacity = 1;
            this.loadFactor = loadFactor;
            table = new Entry[initialCapacity];
            // Example: capacity 11 with load 0.75 gives threshold 8.
            threshold = (int) (initialCapacity*loadFactor);
        }

        /// <summary> Returns the number of keys in this hashtable.
        /// </summary>
        /// <returns>    the number of keys in this hashtable.
        /// </returns>
        public int size()
        {
            // Read without the lock, so the value may be stale while another thread writes.
            return count;
        }

        /// <summary> Returns an enumeration of the values in this hashtable.
        /// Use the Enumeration methods on the returned object to fetch the elements
        /// sequentially.
        /// 
        /// </summary>
        /// <returns>  an enumeration of the values in this hashtable.
        /// </returns>
        public IEnumerator elements()
        {
            // The lock covers only creating the enumerator. Iteration then runs unlocked over the
            // array captured at that moment.
            lock (_lockInstance)
            {
                return getEnumeration(VALUES);
            }
        }

        /// <summary> Tests if the specified integer is a 
        /// key in this hashtable.
        /// 
        /// </summary>
        /// <param name="keyHash">possible key.
        /// </param>
        /// <returns>  <code>true</code> if the specified integer is a 
        /// key in this hashtable; <code>false</code> otherwise.
        /// </returns>
        public bool containsKey(int keyHash)
        {
            lock (_lockInstance)
            {
                Entry[] tab = table;
                int hash = keyHash;
                // Masking the sign bit keeps the index non-negative. Example: -1 becomes
                // 2147483647, which is then taken modulo the length.
                int index = (hash & 0x7FFFFFFF)%tab.Length;
                for (Entry e = tab[index]; e != null; e = e.next)
                {
                    if (e.key == keyHash) return true;
                }
                return false;
            }
        }

        /// <summary> Returns the value to which the specified integer is mapped in 
        /// this hashtable.
        /// 
        /// </summary>
        /// <param name="keyHash">a key in the hashtable.
        /// </param>
        /// <returns>    the value to which the key is mapped in this hashtable; 
        /// <code>null</code> if the key is not mapped to any value in 
        /// this hashtable.
        /// </returns>
        public object get(int keyHash)
        {
            lock (_lockInstance)
            {
                Entry[] tab = table;
                int hash = keyHash;
                int index = (hash & 0x7FFFFFFF)%tab.Length;
                for (Entry e = tab[index]; e != null; e = e.next)
                {
                    if (e.key == keyHash) return e.value;
                }
            }
            return null;
        }

        /// <summary> Increases the capacity of and internally reorganizes this 
        /// hashtable, in order to accommodate and access its entries more 
        /// efficiently.
        /// </summary>
        private void rehash()
        {
            int oldCapacity = table.Length;
            Entry[] oldMap = table;

            // Example: 11 slots become 23.
            int newCapacity = oldCapacity*2 + 1;
            Entry[] newMap = new Entry[newCapacity];

            threshold = (int) (newCapacity*loadFactor);
            table = newMap;

            Entry old;

            int i = oldCapacity;
            while (i-- > 0)
            {
                // Relinking pushes each entry onto the front of its new bucket, so chain order may
                // change.
                old = oldMap[i];
                while (old != null)
                {
                    Entry e = old;
                    old = old.next;

                    // The stored hash equals the key, so entries land in the same bucket that
                    // lookups compute.
                    int index = (e.hash & 0x7FFFFFFF)%newCapacity;
                    e.next = newMap[index];
                    newMap[index] = e;
                }
            }
        }

        /// <summary> Maps the specified <code>key</code> to the specified 
        /// <code>value</code> in this hashtable. The value can not be <code>null</code>. 
        ///
        /// <p>The value can be retrieved by calling the <code>get</code> method 
        /// with a key that is equal to the original key.
        /// 
        /// </summary>
        /// <param name="keyHash">key with which the specified value is to be associated.
        /// </param>
        /// <param name="value">the value to be associated with the specified key.
        /// </param>
        /// <returns>  the previous value of the specified key in this hashtable,
        /// or <code>null</code> if it did not have one.
        /// </returns>
        public object put(int keyHash, object value)
        {
            lock (_lockInstance)
            {
                // Make sure the value is not null
                if (value == null)
                {
                    // Null values are rejected so that a null from get or remove means only that
                    // the key is absent.
                    throw new System.NullReferenceException();
                }
                // Makes sure the key is not already in the hashtable.
                Entry[] tab = table;
                int hash = keyHash;
                int index = (hash & 0x7FFFFFFF)%tab.Length;
                for (Entry e = tab[index]; e != null; e = e.next)
                {
                    // For an existing key the value is replaced, count is unchanged and the old
                    // value is returned.
                    if (e.key == keyHash)
                    {
                        object old = e.value;
                        e.value = value;
                        return old;
                    }
                }

                // Growth is checked only for new keys and before inserting. The index is
                // recomputed because the capacity has changed.
                if (count >= threshold)
                {
                    // Rehash the table if the threshold is exceeded
                    rehash();

                    tab = table;
                    index = (hash & 0x7FFFFFFF)%tab.Length;
                }

                // Creates the new entry.
                Entry ne = new Entry(hash, keyHash, value, tab[index]);
                tab[index] = ne;
                count++;
                return null;
            }
        }

        /// <summary> Removes the key (and its corresponding value) from this 
        /// hashtable. This method does nothing if the key is not in the hashtable.
        /// 
        /// </summary>
        /// <param name="keyHash">the key that needs to be removed.
        /// </param>
        /// <returns>   the value to which the key had been mapped in this hashtable,
        /// or <code>null</code> if the key did not have a mapping.
        /// </returns>
        public object remove(int keyHash)
        {
            lock (_lockInstance)
            {
                Entry[] tab = table;
                int hash = keyHash;
                int index = (hash & 0x7FFFFFFF)%tab.Length;
                Entry e = tab[index];
                for (Entry prev = null; e != null; prev = e, e = e.next)
                {
                    if (e.key == keyHash)
                    {
                        if (prev != null)
                        {
                            prev.next = e.next;
                        }
                        else
                        {
                            tab[index] = e.next;
                        }
                        count--;
                        object oldValue = e.value;
                        // Clears the value so the removed entry no longer holds a reference to it.
                        e.value = null;
                        return oldValue;
                    }
                }
                return null;
            }
        }


        /// <summary> Returns a enumeration of the specified type.
        /// </summary>
        private IEnumerator getEnumeration(int type)
        {
            // An empty table returns the shared empty enumerator.
            if (count == 0)
            {
                return EmptyEnumerator.Empty;
            }
            return new Enumerator(this, type);
        }


        /// <summary> Hashtable collision list.</summary>
        internal sealed class Entry
        {
            internal int hash;
            internal int key;
            internal object value;
            internal Entry next;

            /// <param name="next">either the next valid Entry or null if
            /// there are no more entries. 
            /// </param>
            internal Entry(int hash, int key, object value, Entry next)
            {
                this.hash = hash;
                this.key = key;
                this.value = value;
                this.next = next;
            }
        }


        /// <summary> A hashtable enumerator class.  This class
        /// should remain opaque to the client. It will use the
        /// Enumeration interface.
        /// </summary>
        private sealed class Enumerator : IEnumerator
        {
            private object current = null;

            /// <summary>
            /// MoveNext advances and caches the element, so Current is null before the first call.
            /// </summary>
            public bool MoveNext()
            {
                bool ret = hasMoreElements();
                if (ret)
                {
                    current = nextElement();
                }

                return ret;
            }

            /// <summary>
            /// Clears only Current. The position is kept, so enumeration does not restart.
            /// </summary>
            public void Reset()
            {
                current = null;
            }

            public object Current
            {
                get { return current; }
            }

            private ContextHashtable enclosingInstance;

            internal Entry[] table;
            internal int index;
            internal Entry entry;
            internal int type;


            /// <summary>
            /// Snapshots the table reference, so after a rehash it keeps walking the old array.
            /// Buckets are visited from last to first.
            /// </summary>
            internal Enumerator(ContextHashtable enclosingInstance, int type)
            {
                this.enclosingInstance = enclosingInstance;
                table = this.enclosingInstance.table;
                index = table.Length;
                this.type = type;
            }


            public bool hasMoreElements()
            {

                {
                    Entry e = entry;
                    int i = index;
                    Entry[] t = table;
                    /*No need to observe SyncLock policies, this class CANNOT be instantiated from the outside.*/
                    while (e == null && i > 0)
                    {
                        e = t[--i];
                    }
                    entry = e;
                    index = i;
                    return e != null;
                }
            }
     
            public System.Object nextElement()
            {

                {
                    Entry et = entry;
                    int i = index;
                    Entry[] t = table;
                    /*No need to observe SyncLock policies, this class CANNOT be instantiated from the outside.*/
                    while (et == null && i > 0)
                    {
                        et = t[--i];
                    }
                    entry = et;
                    index = i;
                    if (entry != null)
                    {

                        Entry e = entry;
                        entry = e.next;
                        // KEYS yields the key, VALUES the value, and any other type the Entry
                        // itself.
                        return type != KEYS ? (type != VALUES ? e : e.value) : e.key;
                    }
                    // Reached when nextElement is called after the last element.
                    throw new System.ArgumentOutOfRangeException("ThreadKeyHashtable Enumerator");
                }
            }
        }
    }
}
