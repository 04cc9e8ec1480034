namespace aries.runtime.tracer.sql
{
    using System;

    /// 
    /// Simple string weak reference hash table.
    /// 
    public class StringWeekHashtable
    {
        /// 
        /// The hash table keys.
        /// 
        private Entry[] _table;

        /// 
        /// The total number of entries in the hash table.
        /// 
        [NonSerialized]
        private int _count;

        /// 
        /// Rehashes the content of the table into a bigger table.
        /// This method is called automatically when the hash table's size exceeds the threshold.
        /// 
        private void rehash()
        {
            int oldCapacity = this._table.Length;
            Entry[] oldStrings = this._table;

            // Doubling plus one keeps the capacity odd, e.g. 107 gives 215.
            int newCapacity = oldCapacity * 2 + 1;
            Entry[] newStrings = new Entry[newCapacity];

            for (int i = oldCapacity; i-- > 0; )
            {
                for (Entry old = oldStrings[i]; old != null; )
                {
                    Entry e = old;
                    old = old.next;

                    // Clearing the sign bit keeps the bucket index non-negative.
                    int index = (e.hash & int.MaxValue) % newCapacity;
                    e.next = newStrings[index];
                    newStrings[index] = e;
                }
            }

            // Called with the lock held, from inside intern.
            this._threshold = (int)(newCapacity * this._loadFactor);
            this._table = newStrings;
        }

        /// 
        /// The hash table threshold.
        /// 
        private int _threshold;

        /// 
        /// The hash table load factor.
        /// 
        private readonly float _loadFactor;

        public int Count => this._count;

        private readonly object _lockInstance = new object();
        public StringWeekHashtable(int initialCapacity, float loadFactor)
        {
            if (initialCapacity <= 0)
            {
                // Capacities that are zero or negative fall back to 107.
                initialCapacity = 107;
            }
            this._loadFactor = loadFactor;
            this._table = new Entry[initialCapacity];
            this._threshold = (int)(initialCapacity * loadFactor);
        }

        public string intern(int hash, string value)
        {
            if (value == null)
            {
                return null;
            }
            lock (this._lockInstance)
            {

                // An empty string is returned as it is and is never stored.
                if (value.Length != 0)
                {
                    Entry[] tab = this._table;
                    int index = (hash & int.MaxValue) % tab.Length;

                    Entry e = tab[index];
                    while (e != null)
                    {
                        // Matching is by hash alone, so two different strings with the same hash
                        // share the first one stored.
                        if (e.hash == hash)
                        {
                            // The old string was collected, so the given value takes its place.
                            if (!(e.value.Target is string target))
                            {
                                e.value = new WeakReference(value);
                                target = value;
                            }
                            return target;
                        }
                        e = e.next;
                    }

                    // The check runs before the add, so the count can reach the threshold before a
                    // rehash happens.
                    if (this._count >= this._threshold)
                    {
                        // Rehash the table if the threshold is exceeded
                        this.rehash();
                        tab = this._table;
                        index = (hash & int.MaxValue) % tab.Length;
                    }

                    // Creates the new entry.
                    e = new Entry(hash, new WeakReference(value), tab[index]);
                    tab[index] = e;
                    this._count++;
                }
                return value;
            }
        }

        /// 
        /// Removes the key (and its corresponding value) from this
        /// hash table. This method does nothing if the key is not in the hash
        /// table.
        /// 
        public string? remove(int hash)
        {
            lock (this._lockInstance)
            {

                Entry[] tab = this._table;
                int index = (hash & int.MaxValue) % tab.Length;

                Entry? e = tab[index], prev = null;
                while (e != null)
                {
                    if (e.hash == hash)
                    {
                        if (prev != null)
                        {
                            prev.next = e.next;
                        }
                        else
                        {
                            tab[index] = e.next;
                        }
                        this._count--;

                        string? oldValue = e.value.Target as string;
                        // Emptying the removed entry breaks its links.
                        e.value = null!;
                        e.next = null!;
                        return oldValue;
                    }
                    prev = e;
                    e = e.next;
                }

                return null;
            }
        }

        /// 
        /// This utility class even does not need hash code or equlas function
        /// because hash is only the index of the entries, and weak references
        /// can be compared by references.
        /// 
        private class Entry
        {
            internal int hash;
            internal WeakReference value;
            internal Entry? next;

            internal Entry(int hash, WeakReference value, Entry? next)
            {
                this.hash = hash;
                this.value = value;
                this.next = next;
            }
        }
    }

}
