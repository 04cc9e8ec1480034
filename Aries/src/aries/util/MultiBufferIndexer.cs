namespace aries.util
{
    /// <summary>
    /// MultiBufferIndexer class
    /// 
    /// for example
    /// 
    /// byte[] prev = new byte[216];
    /// byte[] cur = new byte[816];
    /// byte[] mark = new byte[] { (byte)'a', (byte)'b', (byte)'c' };
    /// 
    /// MultiBufferIndexer seeker = new MultiBufferIndexer();
    /// seeker.SetPrefix(prev, prev.Length);
    /// seeker.SetBuffer(cur, 0, cur.Length);
    /// 
    /// byte b = seeker[216];
    /// 
    /// _nextReadPosition = seeker.FindAndGetNextStartPos(mark);
    /// </summary>
    public class MultiBufferIndexer
    {
        /// <summary>
        /// Holds the tail of an earlier buffer so that a mark split across two reads can still be
        /// found.
        /// </summary>
        private byte[] _bufPrefix;
        private int _prefixCount;

        private byte[] _buffer;
        private int _bufferOffset;
        private int _bufferCount;

        public MultiBufferIndexer()
        {
            SetBuffer(null, 0, 0);
            SetPrefix(null, 0);
        }

        public void SetBuffer(byte[] buffer, int offset, int count)
        {
            _buffer = buffer;
            _bufferOffset = offset;
            _bufferCount = count;

            if (_buffer == null)
            {
                _buffer = new byte[0];
            }
        }

        public void SetPrefix(byte[] bufPrefix, int prefixCount)
        {
            // A null prefix or a count longer than the array clears the prefix instead of
            // throwing.
            if (bufPrefix == null || bufPrefix.Length < prefixCount)
            {
                _prefixCount = 0;
                return;
            }

            _bufPrefix = new byte[prefixCount];
            _prefixCount = prefixCount;

            // Copies the last prefixCount bytes, i.e. the end of the earlier buffer.
            System.Array.Copy(bufPrefix, bufPrefix.Length - prefixCount, _bufPrefix, 0, prefixCount);
        }

        /// <summary>
        /// Logical index: 0..prefixCount-1 reads the prefix, and higher values map into the buffer
        /// after its offset.
        /// </summary>
        public byte this[int index]
        {
            get
            {
                if (index < _prefixCount)
                {
                    return _bufPrefix[index];
                }
                else
                {
                    return _buffer[index - _prefixCount + _bufferOffset];
                }
            }
        }

        public int Length
        {
            get { return _prefixCount + _bufferCount; }
        }

        private int GetBufferPosition(int pos)
        {
            return pos - _prefixCount + _bufferOffset;
        }

        /// <summary>
        /// Returns the position in the current buffer just after the first match that ends in the
        /// current buffer, or -1. With
        /// prefix 3, offset 0 and a 2-byte mark matching at logical 2, the result is 2+2-3+0=1.
        /// </summary>
        public int FindAndGetNextStartPos(byte[] markBytes)
        {
            // Bounds the start so the full mark fits within prefix plus buffer.
            int lastSourcePos = this.Length - markBytes.Length;

            for (int pos = System.Math.Max(0, _prefixCount - markBytes.Length + 1); pos <= lastSourcePos; pos++)
            {
                bool isFind = true;

                if (this[pos] == markBytes[0])
                {
                    for (int j = 1; j <= markBytes.Length - 1; j++)
                    {
                        if (this[pos + j] != markBytes[j])
                        {
                            isFind = false;
                            break;
                        }
                    }

                    if (isFind)
                    {
                        return GetBufferPosition(pos + markBytes.Length);
                    }
                }
            }

            return -1;
        }
    }
}
