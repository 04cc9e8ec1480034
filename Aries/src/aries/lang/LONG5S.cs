/*
 * Holds an array of 40-bit unsigned integers as one protocol value. The constructor that takes an
 * array and set both mask each element to its low 40 bits. The length constructor, which toObject
 * uses, starts with zeros, so every stored element stays in range. writeStream writes a 16-bit
 * count and then each element through ByteUtil.writeLong5. toObject reads the count, rejects
 * negatives and fills a new instance element by element.
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{
	public class LONG5S:NUMBERA
	{
        /// <summary>
        /// Readonly, and every constructor gives it a non-null array, which is why StringValue has
        /// no null check. Elements can still change through set.
        /// </summary>
        public readonly Int64[] _value;
        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.LONG5S; }
        }

		public LONG5S ()
		{
            _value = ByteOrder.EmptyLongs;
		}
        public LONG5S(Int32 len)
        {
            _value = new Int64[len];
        }
        public LONG5S(Int64[] value)
        {
            if (value == null)
            {
                _value = ByteOrder.EmptyLongs;
            }
            else
            {
                _value = value;
                // The caller's array is kept and masked in place, so the caller sees the change
                // too; an element of -1 becomes 1099511627775 in both.
                for (int i = 0; i < _value.Length; i++)
                {
                    _value[i] = _value[i] & 0xffffffffff;
                }
            }
        }

        /// <summary>
        /// Elements are already masked, so the value returned is always between 0 and
        /// 1099511627775.
        /// </summary>
        public override Int64 longValue(Int32 idx)
        {
            return _value[idx];
        }

        public override string ToString()
        {
            return "long5[]";
        }
        public override float NumberValue
        {
            get { return 0; }
        }

        /// <summary>
        /// Produces a list such as {1,2}. An empty array gives {}.
        /// </summary>
        public override string StringValue
        {
            get
            {
                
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
            // The Int16 count comes first, then one writeLong5 entry per element.
            ByteUtil.writeShort(outStream, (Int16)_value.Length);
            for (int i = 0; i < _value.Length; i++)
            {
                ByteUtil.writeLong5(outStream, _value[i]);
            }
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeShort(outStream, 0);
        }

        
        /// <summary>
        /// Hashes the array contents, so it agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            if (_value != null)
            {
                // The seed of 1 makes an empty array hash to 1. The final 0 is reached only for a
                // null field, which the constructors never produce.
                int h = 1;
                for (int i = 0; i < _value.Length; i++)
                {
                    h = unchecked(31 * h + _value[i].GetHashCode());
                }
                return h;
            }
            return 0;
        }
        public override bool Equals(Object obj)
        {
            LONG5S s = obj as LONG5S;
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
        public void set(Int32 idx, Int64 n)
        {
            // Applies the same 40-bit mask as the constructor, whichever path stores the element.
            _value[idx] = n & 0xffffffffff;
        }

        public static TYPE toObject(MemoryStreamReader reader)
        {
            // A negative count throws before allocation. Zero returns an empty array with no
            // further reads.
            Int32 len = reader.ReadShortAsInt();
            if (len < 0)
            {
                throw new System.ApplicationException("Invalid size=" + len);
            }

            LONG5S value = new LONG5S(len);
            for (Int32 i = 0; i < len; i++)
            {
                value.set(i, reader.ReadLong5());
            }
            return value;
        }
	}
}
