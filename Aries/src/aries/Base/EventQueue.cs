/*
 * A first-in, first-out object queue on a circular array whose enqueue and dequeue share one lock,
 * so producers on several threads and one consumer can use it together. New items go to `head` and
 * are taken from `tail`. When the array is full it is replaced by a larger one before the next
 * write. A null return from dequeue means the queue is empty, and ScheduleEventHandler stops
 * draining when it sees one.
 */
using System;

namespace aries.Base
{
    /// <summary>
    /// Queue implemented by ring buffer structure
    /// </summary>
    public class EventQueue
    {
        /// <summary>
        /// Circular storage. Slots between tail and head, wrapping at the end, hold live items, and
        /// freed slots are set to null so they do not keep objects alive.
        /// </summary>
        private object[] elementData;

        private int elementCount;

        /// <summary>
        /// Index of the next slot to write.
        /// </summary>
        private int head;

        /// <summary>
        /// Index of the oldest item, read next by dequeue.
        /// </summary>
        private int tail;

        public EventQueue()
            : this(33)
        {
        }

        private object _lockInstance = new object();

        public EventQueue(int initialCapacity)
        {
            elementCount = 0;
            head = 0;
            tail = 0;
            elementData = new object[initialCapacity];
        }

        /// <summary>
        /// Called only when the array is full, which leaves head equal to tail. The two copies put
        /// the oldest items first. For example, a full 33-slot array becomes 1090 slots (1024 + 33
        /// * 2), with items 0..32 in order, head = 33 and tail = 0.
        /// </summary>
        private void expandCapacity()
        {
            int len = this.elementData.Length;
            object[] original = this.elementData;

            // doubled capacity plus 1024
            int newLength = 1024 + len * 2;

            this.elementData = new object[newLength];

            System.Array.Copy(original, tail, this.elementData, 0, original.Length - tail);
            System.Array.Copy(original, 0, this.elementData, original.Length - tail, tail);
            head = original.Length;
            tail = 0;
        }

        public object enqueue(object item)
        {
            lock (_lockInstance)
            {
                // A check against Length instead of a free-slot test means the array grows exactly
                // when every slot is taken.
                if (elementCount + 1 > this.elementData.Length)
                {
                    this.expandCapacity();
                }

                this.elementData[head++] = item;

                if (head == this.elementData.Length)
                {
                    head = 0;
                }

                this.elementCount++;

                return item;
            }
        }

        public object dequeue()
        {
            lock (_lockInstance)
            {
                object result = this.peek();
                if (result == null)
                    return null;

                // The count drops before the slot is cleared, and both happen under the same lock
                // as enqueue, so size never counts a freed slot.
                this.elementCount--;
                this.elementData[tail++] = null;

                if (tail == this.elementData.Length)
                {
                    tail = 0;
                }

                return result;
            }
        }

        /// <summary>
        /// Takes no lock itself. It is only called from dequeue, which already holds the lock.
        /// </summary>
        private object peek()
        {
            if (this.elementCount == 0)
            {
                return null;
            }
            else
            {
                return this.elementData[tail];
            }
        }

        /// <summary>
        /// Reads the count without the lock, so the value can be stale by the time the caller acts
        /// on it.
        /// </summary>
        public int size()
        {
            return this.elementCount;
        }
    }
}
