/*
 * Growable array list that appends under a lock and exposes its size, indexed reads and a copy of
 * its live elements. Capacity starts at 107 by default and grows by half plus one.
 */
using System;
namespace aries.util
{
	public class ObjectList<TEntryType>
	{
		[NonSerialized]
	    protected internal TEntryType[] _elementData;
		protected internal int _size;

        private object _lockInstance = new object();

		public ObjectList(int initialCapacity)
		{
			if (initialCapacity < 0)
				throw new System.ArgumentException("Illegal Capacity: " + initialCapacity);
            _elementData = new TEntryType[initialCapacity];
		}
		
		public ObjectList()  : this(107)
		{
		}
		
		public virtual void  ensureCapacity(int minCapacity)
		{
			int oldCapacity = _elementData.Length;
			if (minCapacity > oldCapacity)
			{
                TEntryType[] oldData = _elementData;
				// For example, 107 grows to 161 and 0 grows to 1; a larger minCapacity wins.
				int newCapacity = (oldCapacity * 3) / 2 + 1;
				if (newCapacity < minCapacity)
					newCapacity = minCapacity;
                _elementData = new TEntryType[newCapacity];
                Array.Copy(oldData, 0, _elementData, 0, _size);
			}
		}
		
		public virtual int Count
		{
            get
            {
                return _size;
            }
		}
		
		public virtual TEntryType[] toArray()
		{
            TEntryType[] a = new TEntryType[_size];
			Array.Copy(_elementData, 0, a, 0, _size);
			return a;
		}
		
		public virtual TEntryType get_Renamed(int index)
		{
		    RangeCheck(index);
		    
		    return _elementData[index];
		}
		
		public virtual bool add(TEntryType o)
		{
            lock (_lockInstance)
			{
				ensureCapacity(_size + 1);
                _elementData[_size++] = o;
				return true;
			}
		}
	
		public virtual void empty()
		{
			lock (_lockInstance)
			{
				// Only the size is reset; old references stay in the array until add overwrites
				// them.
				_size = 0;
			}
		}
		
		private void RangeCheck(int index)
		{
			// Only the upper bound is checked here. A negative index fails in the array access
			// itself with IndexOutOfRangeException.
			if (index >= _size)
				throw new System.IndexOutOfRangeException("index: " + index + ", size: " + _size);
		}
	}
}
