/*
 * A hash set of long values built on chained buckets: each value lives in one Entry linked into
 * the bucket chosen by its low 31 bits modulo the table length. put, contains, get_Renamed,
 * remove, clear and elements take a private lock, while getFast reads without it. The table grows
 * through rehash when put finds the count at the threshold. elements walks the buckets with an
 * Enumerator that keeps the table array it saw when created.
 */
using System;

namespace lorroren.util
{
	
    public class LongSet
    {
        private object _lockInstance = new object();

        virtual public bool Empty
        {
            get
            {
                return count == 0;
            }
			
        }
        /// <summary>
        /// An empty set returns the shared EmptyEnumerator instead of allocating one.
        /// </summary>
        private LongEnumeration Enumeration
        {
            get
            {
                if (count == 0)
                {
                    return emptyEnumerator;
                }
                else
                {
                    return new Enumerator(this);
                }
            }
			
        }
        [NonSerialized]
        private Entry[] table;
        [NonSerialized]
        private int count;
        /// <summary>
        /// threshold = capacity × loadFactor; once count reaches it, the next new value grows the
        /// table first.
        /// </summary>
        private int threshold;
        private readonly float loadFactor;

        public LongSet(int initialCapacity, float loadFactor)
        {
            if (initialCapacity <= 0)
            {
                // A zero or negative capacity falls back to 103 buckets, so the bucket modulo
                // never divides by zero.
                initialCapacity = 103;
            }
            this.loadFactor = loadFactor;
            table = new Entry[initialCapacity];
            // With 103 buckets and load factor 0.75, threshold is 77.
            threshold = (int) (initialCapacity * loadFactor);
        }

        public virtual int size()
        {
            return count;
        }
		
        public virtual LongEnumeration elements()
        {
            lock(_lockInstance)
            {
                return Enumeration;
            }
        }
        public virtual bool contains(long value_Renamed)
        {
            lock(_lockInstance)
            {
                Entry[] tab = table;
                // Masking with Int32.MaxValue keeps the low 31 bits, which are never negative, so
                // the modulo yields a valid bucket; 0x100000005 and 5 share bucket 5 of any table
                // longer than 5.
                int hash = (int) (value_Renamed & Int32.MaxValue) % tab.Length;
				
                for (Entry e = tab[hash]; e != null; e = e.next)
                {
                    if (e.value_Renamed == value_Renamed)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        protected internal virtual void rehash()
        {
            int oldCapacity = table.Length;
            Entry[] oldMap = table;
			
            // Capacity grows to 2n+1, e.g. 103 to 207, and threshold is recomputed from the new
            // size.
            int newCapacity = oldCapacity * 2 + 1;
            Entry[] newMap = new Entry[newCapacity];
			
            threshold = (int) (newCapacity * loadFactor);
            table = newMap;

            // Existing Entry objects are relinked at the head of their new bucket rather than
            // copied; rehash takes no lock itself and is reached from put while the lock is held.
            for (int i = oldCapacity; i-- > 0; )
            {
                for (Entry old = oldMap[i]; old != null; )
                {
                    Entry e = old;
                    old = old.next;
					
                    int index = (int) (e.value_Renamed & Int32.MaxValue) % newCapacity;
                    e.next = newMap[index];
                    newMap[index] = e;
                }
            }
        }
		
        public virtual long put(long value_Renamed)
        {
            lock(_lockInstance)
            {
                // Makes sure the key is not already in the hashtable.
                Entry[] tab = table;
                int hash = (int) (value_Renamed & Int32.MaxValue) % tab.Length;
                Entry e = tab[hash];
                for (; e != null; e = e.next)
                {
                    if (e.value_Renamed == value_Renamed)
                    {
                        // A value already present is left in place and returned; a new value makes
                        // put return 0, so for the value 0 both cases give the same result.
                        return value_Renamed;
                    }
                }
				
                // The growth check runs before inserting and only for a new value, so a duplicate
                // never causes a rehash; the bucket is recomputed because the table length
                // changed.
                if (count >= threshold)
                {
                    // Rehash the table if the threshold is exceeded
                    rehash();
					
                    tab = table;
                    hash = (int) (value_Renamed & Int32.MaxValue) % tab.Length;
                }
				
                // Creates the new entry.
                e = new Entry(value_Renamed, tab[hash]);
                tab[hash] = e;
                count++;
                return 0;
            }
        }

        public virtual long get_Renamed(long value_Renamed)
        {
            lock(_lockInstance)
            {
                Entry[] tab = table;
                int hash = (int) (value_Renamed & Int32.MaxValue) % tab.Length;
				
                for (Entry e = tab[hash]; e != null; e = e.next)
                {
                    if (e.value_Renamed == value_Renamed)
                    {
                        return value_Renamed;
                    }
                }
                // A missing value gives 0, the same as a stored 0.
                return 0L;
            }
        }

        public virtual long getFast(long hash)
        {
            // Same lookup as get_Renamed but without the lock; any exception while reading is
            // swallowed and reported as 0.
            try
            {
                Entry[] tab = table;
                int index = (int) (hash & Int32.MaxValue) % tab.Length;

                for (Entry e = tab[index]; e != null; e = e.next)
                {
                    if (e.value_Renamed == hash)
                    {
                        return hash;
                    }
                }
            }
            catch
            {
            }
            return 0L;
        }

        public virtual long remove(long hash)
        {
            lock(_lockInstance)
            {
                Entry[] tab = table;
                int index = (int) (hash & Int32.MaxValue) % tab.Length;
                Entry e = tab[index];
                for (Entry prev = null; e != null; e = e.next)
                {
                    if (e.value_Renamed == hash)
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
                        e.next = null;
                        return hash;
                    }
                    prev = e;
                }
                // A missing value also returns the argument, so the result does not show whether
                // anything was removed.
                return hash;
            }
        }

        public virtual void clear()
        {
            lock(_lockInstance)
            {
                Entry[] tab = table;
                // Buckets are nulled in place; the table keeps its grown size and threshold.
                for (int index = tab.Length; --index >= 0; )
                {
                    tab[index] = null;
                }
                count = 0;
            }
        }
		
        /// <summary>
        /// Walks buckets from the highest index down to 0 and each chain from its head, over the
        /// table array captured at construction.
        /// </summary>
        private class Enumerator : LongEnumeration
        {
            private LongSet enclosingInstance;

            private void  InitBlock(LongSet enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public LongSet Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
				
            }

            internal Entry[] table;
            internal int index;
            internal Entry entry;
            internal Entry lastReturned;
            virtual public bool hasMoreLong()
            {
                Entry e = entry;
                int i = index;
                Entry[] t = table;
                /* Use locals for faster loop iteration */
                while (e == null && i > 0)
                {
                    e = t[--i];
                }
                // hasMoreLong stores its position, so repeated calls skip nothing; nextLong
                // repeats the same scan, so it also works without a prior hasMoreLong.
                entry = e;
                index = i;
                return e != null;
            }

            virtual public long nextLong()
            {
                Entry et = entry;
                int i = index;
                Entry[] t = table;
                /* Use locals for faster loop iteration */
                while (et == null && i > 0)
                {
                    et = t[--i];
                }
                entry = et;
                index = i;
                if (et != null)
                {
                    Entry e = lastReturned = entry;
                    entry = e.next;
                    return e.value_Renamed;
                }
                // Calling nextLong past the last value throws ArgumentOutOfRangeException.
                throw new System.ArgumentOutOfRangeException("IntHashtable Enumerator");
            }

            internal Enumerator(LongSet enclosingInstance)
            {
                InitBlock(enclosingInstance);
                table = Enclosing_Instance.table;
                // Starting at table.Length makes the first --i land on the last bucket.
                index = table.Length;
                entry = null;
                lastReturned = null;
            }
        }

        private class EmptyEnumerator : LongEnumeration
        {
            virtual public bool hasMoreLong()
            {
                return false;
            }

            virtual public long nextLong()
            {
                throw new System.ArgumentOutOfRangeException("LongSet Enumerator");
            }
			
            internal EmptyEnumerator()
            {
            }
        }
        /// <summary>
        /// One chain node: value_Renamed is the stored long and next the following node in the same
        /// bucket.
        /// </summary>
        internal class Entry
        {
            internal long value_Renamed;
            internal Entry next;

            protected internal Entry(long value_Renamed, Entry next)
            {
                this.value_Renamed = value_Renamed;
                this.next = next;
            }
        }
		
        private static readonly EmptyEnumerator emptyEnumerator = new EmptyEnumerator();
    }
}
