/*
 * A growable array list whose add and empty take a private lock, while get_Renamed, toArray and
 * Count read without it. Elements fill _elementData from index 0 up to _size, and growth copies
 * them into a larger array.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace lorroren.util
{
    public class ObjectList<T>
    {
        private object _lockInstance = new object();

        virtual public int Count
        {
            get
            {
                return _size;
            }
        }

        [NonSerialized]
        protected internal T[] _elementData;
        protected internal int _size;

        //
        // Constructor Function
        //

        public ObjectList(int initialCapacity)
        {
            if (initialCapacity < 0)
            {
                // A negative capacity throws ArgumentException; zero is allowed and grows to 1 on
                // the first add.
                throw new System.ArgumentException("Illegal Capacity: " + initialCapacity);
            }
            this._elementData = new T[initialCapacity];
        }
		
        public ObjectList()
            : this(107)
        {
        }

        //
        // Public Functions
        //

        public virtual void ensureCapacity(int minCapacity)
        {
            int oldCapacity = _elementData.Length;
            if (minCapacity > oldCapacity)
            {
                T[] oldData = _elementData;
                // New capacity is 1.5 times the old plus 1, or minCapacity if larger: 107 becomes
                // 161.
                int newCapacity = (oldCapacity * 3) / 2 + 1;
                if (newCapacity < minCapacity)
                    newCapacity = minCapacity;
				
                this._elementData = new T[newCapacity];
                // Only the first _size slots are copied.
                Array.Copy(oldData, 0, _elementData, 0, _size);
            }
        }

        public virtual T[] toArray()
        {
            T[] list = new T[_size];
			
            // Returns a new array of exactly _size items.
            Array.Copy(_elementData, 0, list, 0, _size);
			
            return list;
        }

        /// <summary>
        /// get
        /// </summary>
        /// <param name="index"></param>
        /// <returns>T</returns>
        public virtual T get_Renamed(int index)
        {
            RangeCheck(index);
            return _elementData[index];
        }

        /// <summary>
        /// add
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public virtual bool add(T o)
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
                // Only the size is reset; old references stay in the array until later adds
                // overwrite them.
                _size = 0;
            }
        }

        //
        // Protected/Private Functions
        //

        /// <summary>
        /// RangeCheck
        /// </summary>
        /// <param name="index"></param>
        private void RangeCheck(int index)
        {
            // Indexes at or past _size throw IndexOutOfRangeException even when the array slot
            // exists.
            if (index >= _size)
                throw new System.IndexOutOfRangeException("index: " + index + ", size: " + _size);
        }
    }
}
