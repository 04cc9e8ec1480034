/*
 * Implements a fixed-size array with a fill position, where every access locks on the array. Adds
 * beyond capacity are ignored, and clear only resets the position, so old references stay in the
 * array until they are overwritten.
 */
using System;

namespace aries.runtime
{
    public class BucketYoung 
    {
        public TraceInfo[] entry;
        public int pos;

        public BucketYoung(int capacity)
        {
            entry = new TraceInfo[capacity];
        }

        public TraceInfo add(TraceInfo o)
        {
            lock (entry)
            {
                if (pos < entry.Length)
                {
                    entry[pos++] = o;
                }
            }
            // The argument is returned whether or not it was stored.
            return o;
        }

        public void clear()
        {
            lock (entry)
            {
                pos = 0;
            }
        }

        public int size()
        {
            lock (entry)
            {
                return pos;
            }
        }

        public TraceInfo get(int x)
        {
            lock (entry)
            {
                return entry[x];
            }
        }
        public override string ToString()
        {
        	return String.Format("Size: {0}",pos);
        }
    }
}
