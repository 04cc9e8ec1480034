using System;

namespace aries.Base
{
	/// <summary>
	/// Ring buffer guarded by a lock; head is the next write slot and tail the next read slot.
	/// </summary>
	public class EventQueue
	{
		public EventQueue()
			: this(33)
		{
		}

        /// <summary>
        /// Threading lock instance
        /// </summary>
        private object _lockInstance = new object();

        /// <summary>
        /// Local field for storing data in Queue
        /// </summary>
		private object[] elementData;

        /// <summary>
        /// Number of elements currently in the queue
        /// </summary>
		private int elementCount;

        /// <summary>
        /// Write (head) and read (tail) positions in the ring buffer
        /// </summary>
        private int head, tail;
	
        /// <summary>
        /// Initializes an empty queue with the given capacity.
        /// </summary>
        /// <param name="initialCapacity">Initial size of the ring buffer</param>
		public EventQueue(int initialCapacity)
		{
			elementCount = 0;
			head = 0;
			tail = 0;
			elementData = new object[initialCapacity];
		}

        private void expandCapacity()
        {
            int oldCapacity = elementData.Length;
            Object[] oldData = elementData;
            // Grows to 1024 + twice the old size, so a capacity of 33 becomes 1090.
            int newCapacity = 1024 + oldCapacity * 2;
            elementData = new Object[newCapacity];
            // Copies from tail to the end and then the wrapped start, so the items sit in order
            // from index 0; head then points just past them, at the old length.
            Array.Copy(oldData, tail, elementData, 0, oldData.Length - tail);
            Array.Copy(oldData, 0, elementData, oldData.Length - tail, tail);
            head = oldData.Length;
            tail = 0;
        }

        public object enqueue(Object item)
        {
            lock (_lockInstance)
            {
                // Grows only when the buffer is completely full, in which case head equals tail
                // and the order-restoring copy is valid.
                if (elementCount + 1 > elementData.Length)
                {
                    expandCapacity();
                }
                elementData[head++] = item;
                if (head == elementData.Length)
                {
                    head = 0;
                }
                elementCount++;
                return item;
            }
        }

        public object dequeue()
        {
            lock (_lockInstance)
            {
                // A stored null looks the same as an empty queue and is left in place; callers
                // stop draining when they see it.
                object retVal = peek();
                if (retVal == null)
                {
                    return null;
                }
                elementCount--;
                // Clears the slot so the dequeued object is no longer referenced by the buffer.
                elementData[tail++] = null;
                if (tail == elementData.Length)
                {
                    tail = 0;
                }

                return retVal;
            }
        }

        private object peek()
        {
            if (elementCount == 0)
            {
                return null;
            }
            return elementData[tail];
        }

        /// <summary>
        /// Read without the lock, so the value can already be out of date when it is used.
        /// </summary>
        public int size()
        {
            return elementCount;
        }

    }
}
