/*
 * Holds an array of 64-bit integers as one protocol value. writeStream writes a 16-bit count
 * through ByteUtil.writeShort and then each element through ByteUtil.writeLong. toObject reads the
 * count, rejects negatives and fills a new instance through set. writeEmpty writes only a zero
 * count. Equals and GetHashCode both compare elements, so two separate arrays with the same
 * numbers are treated as the same value.
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{
	public class LONGS:NUMBERA
	{
        /// <summary>
        /// Readonly, and never null: the array constructor substitutes ByteOrder.EmptyLongs for
        /// null, and the others allocate. A passed array is stored directly, not copied.
        /// </summary>
        public readonly Int64[] _value;
        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.LONGS; }
        }

		public LONGS ()
		{
            _value=new Int64[0];
		}
        public LONGS(Int32 len)
        {
            _value = new Int64[len];
        }
        public LONGS(Int64[] value)
        {
            if (value == null)
            {
                _value = ByteOrder.EmptyLongs;
            }
            else
            {
                _value=value;
            }
        }
        /// <summary>
        /// No conversion is needed, so the element is returned exactly.
        /// </summary>
        public override Int64 longValue(Int32 idx)
        {
            return _value[idx];
        }
        public override string ToString()
        {
            return "long[]";
        }
        public override float NumberValue
        {
            get { return 0; }
        }

        /// <summary>
        /// Builds a list such as {1,2}. The null branch does not apply while the constructors keep
        /// the field non-null.
        /// </summary>
        public override string StringValue
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }
                System.Text.StringBuilder buffer = new System.Text.StringBuilder();
                buffer.Append("{");
                for (int i = 0; i < _value.Length; i++)
                {
                    if (i > 0)
                    {
                        buffer.Append(",");
                    }
                    buffer.Append(_value[i]);
                }
                buffer.Append("}");
                return buffer.ToString();
            }
        }
        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            // The count goes first as an Int16, so toObject knows how many elements follow.
            ByteUtil.writeShort(outStream, (Int16)_value.Length);
            for (int i = 0; i < _value.Length; i++)
            {
                ByteUtil.writeLong(outStream, _value[i]);
            }
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeShort(outStream, 0);
        }
        
        /// <summary>
        /// Hashes the array contents, as Equals compares contents.
        /// </summary>
        public override int GetHashCode()
        {
            int h = 0;
            if (_value != null)
            {
                for (int i = 0; i < _value.Length; i++)
                {
                    // Combines element hashes in order with a factor of 31, so swapping two
                    // elements usually changes the result.
                    h = unchecked(h * 31 + _value[i].GetHashCode());
                }
            }
            return h;
        }
        public override int Length
        {
            get
            {
                if (_value != null)
                {
                    return _value.Length;
                }
                return 0;
            }
        }
        public override bool Equals(Object obj)
        {
            LONGS s = obj as LONGS;
            if (s == null)
            {
                return false;
            }

            if (_value.Length != s.Length)
            {
                return false;
            }
            for (int i = 0; i < _value.Length; i++)
            {
                if (_value[i] != s._value[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Stores the value unchanged; unlike LONG5S, there is no masking.
        /// </summary>
        public void set(Int32 idx, Int64 n)
        {
            _value[idx] = n;
        }

        public static TYPE toObject(MemoryStreamReader reader)
        {
            // A negative count throws before allocation. Zero returns an empty array and reads
            // nothing more.
            Int32 len = reader.ReadShortAsInt();
            if (len < 0)
            {
                throw new System.ApplicationException("Invalid size=" + len);
            }

            LONGS value = new LONGS(len);
            for (Int32 i = 0; i < len; i++)
            {
                value.set(i, reader.ReadInt64());
            }
            return value;
        }
	}
}
