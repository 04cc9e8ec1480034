/*
 * Holds an array of 32-bit ints as one protocol value. writeStream writes a 16-bit count, then
 * each element through ByteUtil.writeInt. toObject reads the count, allocates and fills the array
 * through set, and rejects negative counts. writeEmpty writes only a zero count. Equals and
 * GetHashCode both work element by element, and ToString lists the elements rather than naming the
 * type.
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{

	public class INTS:NUMBERA
	{
        /// <summary>
        /// Public and mutable. An array passed to the constructor is stored directly, not copied.
        /// </summary>
        public int[] _value;
        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.INTS; }
        }

		public INTS ()
		{
            _value=new int[0];
		}
        public INTS(Int32 len)
        {
            _value = new int[len];
        }
        public INTS(int[] value)
        {
            _value = value;
        }

        public override Int64 longValue(Int32 idx)
        {
            // Widening from int to Int64 is exact, so every element comes back unchanged.
            return _value[idx];
        }
        public Int32 get(Int32 i)
        {
            return _value[i];
        }
        /// <summary>
        /// Lists the elements in the form int[1,2], in contrast to the braces StringValue uses.
        /// </summary>
        public override string ToString()
        {
            string v="int[";
            for (int i = 0; i < _value.Length; i++)
            {
                if (i > 0)
                {
                    v += ",";
                }
                v += _value[i];
            }
            v += "]";
            return v;
        }
        public override float NumberValue
        {
            get { return 0; }
        }

        /// <summary>
        /// Builds a list such as {1,2}, or returns null if the field has been set to null.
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
            // The Int16 count goes first, so toObject knows how many Int32 values follow.
            ByteUtil.writeShort(outStream, (Int16)_value.Length);
            for (int i = 0; i < _value.Length; i++)
            {
                ByteUtil.writeInt(outStream, _value[i]);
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
                    // The running hash depends on order. {1,2} gives 0*31+1=1 and then 1*31+2=33,
                    // while {2,1} gives 63.
                    h = unchecked(h * 31 + _value[i]);
                }
            }
            return h;
        }
        public override bool Equals(Object obj)
        {
            INTS s = obj as INTS;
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
        /// <summary>
        /// Accepts Int64 but stores only the low 32 bits, so 4294967297 is stored as 1.
        /// </summary>
        public void set(Int32 idx, Int64 n)
        {
            _value[idx] = (Int32)n;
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

            INTS value = new INTS(len);
            for (Int32 i = 0; i < len; i++)
            {
                value.set(i, reader.ReadInt32());
            }
            return value;
        }
	}
}
