/*
 * Hash set of long values with separate chaining. put, contains, get_Renamed, remove and clear
 * lock on one private object, while getFast reads without locking. A bucket is picked from the
 * value's low 31 bits modulo the table length. The table grows to 2n+1 buckets once the count
 * reaches capacity times the load factor.
 */
using System;
namespace aries.util
{
	/// <summary>
	/// vm/util/LongSet.cs : Long Key Set Implementation based on HashTable
	/// </summary>

	using System;


	public class LongSet
	{
		private static readonly EmptyEnumerator emptyEnumerator = new EmptyEnumerator();
		
		internal class Entry
		{
			//inner class
			internal long value;
			internal Entry next;
			
			protected internal Entry(long value, Entry next)
			{
				this.value = value;
				this.next = next;
			}
		}
		[NonSerialized]
		private Entry[] table;
		[NonSerialized]
		private int count;
		
		/// <summary>
		/// The count at which the next new insert triggers rehash; it is recomputed whenever the
		/// table grows.
		/// </summary>
		private int threshold;

		private readonly float loadFactor;

		/// <summary>
		/// LongSet constructor
		/// </summary>
		/// <param name="initialCapacity">
		/// </param>
		/// <param name="loadFactor">
		/// </param>
		public LongSet(int initialCapacity, float loadFactor)
		{
			// For example, capacity 0 with load factor 0.75 gives 103 buckets and a threshold of
			// 77.
			if (initialCapacity <= 0)
				initialCapacity = 103; // default capacity
			this.loadFactor = loadFactor;
			table = new Entry[initialCapacity];
			threshold = (int) (initialCapacity * loadFactor);
		}
		
		public virtual bool Empty
		{
			get
			{
				return count == 0;
			}
		}

		/// <summary>
		/// return Size of Hashtable
		/// </summary>
		public virtual int size()
		{
			return count;
		}
		
		readonly private object _lockInstance = new object();
		/// <summary>
		/// Returns an enumeration of the set's values
		/// </summary>
		public virtual LongEnumeration elements()
		{
			lock (_lockInstance)
			{
				return this.Enumeration;
			}
		}

		/// <summary>
		/// Checks if value is in this set
		/// </summary>
		public virtual bool contains(long value)
		{
			lock (_lockInstance)
			{
				Entry[] tab = table;
				// Only the low 32 bits pick a bucket, so 5 and 0x100000005 both land in bucket 5
				// of 103. Equality is still checked on the full long.
				int hash = ((int) value & int.MaxValue) % tab.Length;
				
				for (Entry e = tab[hash]; e != null; e = e.next)
				{
					if (e.value == value)
						return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Relinks the existing entries into a table of 2n+1 buckets (103 becomes 207) without
		/// allocating new entries, and chain order within a bucket may change. It is called only
		/// from put while put holds its lock.
		/// </summary>
		protected internal virtual void  rehash()
		{
			int oldCapacity = table.Length;
			Entry[] oldTable = table;
			
			int newCapacity = oldCapacity * 2 + 1;
			Entry[] newTable = new Entry[newCapacity];
			
			threshold = (int) (newCapacity * loadFactor);
			table = newTable;

			int i = oldCapacity;
			while (i-- > 0)
			{
			    for (Entry old = oldTable[i]; old != null; )
			    {
			        Entry e = old;
			        old = old.next;
			        
			        int index = ((int) e.value & int.MaxValue) % newCapacity;
			        e.next = newTable[index];
			        newTable[index] = e;
			    }
			}
		}
		
		public virtual long put(long value)
		{
			
			lock (_lockInstance)
			{
				Entry[] tab = table;
				int hash = ((int) value & int.MaxValue) % tab.Length;
				
				Entry e = tab[hash];
				
				for (; e != null; e = e.next)
				{
					if (e.value == value)
					{
						// Returns the value itself for a duplicate and 0 for a new insert; a
						// duplicate leaves the set unchanged.
						return value;
					}
				}
				
				// Growing before inserting means the bucket index must be recomputed against the
				// new table length.
				if (count >= threshold)
				{
					rehash();
					
					tab = table;
					hash = ((int) value & int.MaxValue) % tab.Length;
				}
				
				// New entries go at the head of their chain.
				e = new Entry(value, tab[hash]);
				tab[hash] = e;
				
				count++;
				return 0;
			}
		}
		
		public virtual long get_Renamed(long value)
		{
			lock (_lockInstance)
			{
				Entry[] tab = table;
				int hash = ((int) value & int.MaxValue) % tab.Length;
				
				for (Entry e = tab[hash]; e != null; e = e.next)
				{
					if (e.value == value)
					{
						return value;
					}
				}
				// 0 marks absence, so a stored 0 looks the same as a missing value.
				return 0;
			}
		}
		
		
		/// <summary> This method is not thread-safe. Using this method when Conf's value changed,
		/// but it just for timesaving
		/// </summary>
		public virtual long getFast(long hash)
		{
			try
			{
				// Reading table once into a local keeps the scan on one array even if put replaces
				// it mid-call.
				Entry[] tab = table;
				int index = ((int) hash & int.MaxValue) % tab.Length;
				for (Entry e = tab[index]; e != null; e = e.next)
				{
					if (e.value == hash)
					{
						return hash;
					}
				}
			}
			catch (System.Exception)
			{
				// MightBeNull,Range[OutOfBounds,Error]
				// not thrown because this method is not thread-safe
			}
			return 0;
		}
		
		public virtual long remove(long hash)
		{
			lock (_lockInstance)
			{
				Entry[] tab = table;
				// Masking before the cast gives the same bucket as the other methods'
				// cast-then-mask.
				int index = (int) (hash & int.MaxValue) % tab.Length;
				Entry e = tab[index];
				Entry prev = null;
				for (; e != null; e = e.next)
				{
					if (e.value == hash)
					{
						if (prev != null)
							prev.next = e.next;
						else
							tab[index] = e.next;
						count--;
						e.next = null;
						return hash;
					}
					prev = e;
				}
				
				// Returns the argument whether or not it was found, so the result doesn't say
				// whether anything was removed.
				return hash;
			}
		}
		
		public virtual void  clear()
		{
			lock (_lockInstance)
			{
				Entry[] tab = table;
				// Keeps the current capacity and threshold; only the chains and the count are
				// reset.
				for (int index = tab.Length; --index >= 0; )
					tab[index] = null;
				count = 0;
			}
		}
		
		private class Enumerator : LongEnumeration
		{
			public LongSet Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private LongSet enclosingInstance;
			internal Entry[] table;
			internal int index;
			
			internal Entry entry;
			internal Entry lastReturned;
			
			public virtual bool hasMoreLong()
			{
				// Advances to the next non-empty bucket and remembers it, so a following nextLong
				// returns from there without rescanning.
				Entry e = entry;
				int i = index;
				Entry[] t = table;
				/* Use locals for faster loop iteration */
				while (e == null && i > 0)
				{
					e = t[--i];
				}
				entry = e;
				index = i;
				return e != null;
			}
			
			public virtual long nextLong()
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
				if (et != null)
				{
					Entry e = lastReturned = entry;
					entry = e.next;
					return e.value;
				}
				// Thrown once every bucket has been walked.
				throw new System.ArgumentOutOfRangeException("IntHashtable Enumerator");
			}
			
			internal Enumerator(LongSet enclosingInstance)
			{
				InitBlock(enclosingInstance);
				// Keeps the table array captured here; a later rehash replaces the set's table but
				// not this one.
				table = Enclosing_Instance.table;
				index = table.Length;
				entry = null;
				lastReturned = null;
			}
			
			private void  InitBlock(LongSet enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
		}
		
		private class EmptyEnumerator : LongEnumeration
		{
			public virtual bool hasMoreLong()
			{
				return false;
			}
			
			public virtual long nextLong()
			{
				throw new System.ArgumentOutOfRangeException("LongSet Enumerator");
			}
		}
		
		private LongEnumeration Enumeration
		{
			get
			{
				if (count == 0)
				{
					return emptyEnumerator;
				}
				return new Enumerator(this);
			}
			
		}
	}
}
