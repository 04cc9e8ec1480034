/*
 * Holds an array of 16-bit integers as one protocol value. writeStream writes a 16-bit count and
 * then each element through ByteUtil.writeShort. toObject reads the count, rejects negatives,
 * allocates the array and fills it through set. writeEmpty writes only a zero count. Equals and
 * GetHashCode both work on element contents, and ToString lists the elements in the form
 * short[1,2].
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{
	public class SHORTS:NUMBERA
	{
        /// <summary>
        /// Public and not readonly. The array constructor replaces null with ByteOrder.EmptyShorts,
        /// but later assignment to the field can still set null. A passed array is stored directly,
        /// not copied.
        /// </summary>
        public Int16[] _value;
        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.SHORTS; }
        }

		public SHORTS ()
		{
            _value = ByteOrder.EmptyShorts;
		}
        public SHORTS(Int32 len)
        {
            _value = new Int16[len];
        }
        public SHORTS(Int16[] value)
        {
            if (value == null)
            {
                _value = ByteOrder.EmptyShorts;
            }
            else
            {
                _value = value;
            }
        }

        /// <summary>
        /// Widening is exact, so negative shorts stay negative: -1 gives -1.
        /// </summary>
        public override Int64 longValue(Int32 idx)
        {
            return (Int64)_value[idx];
        }

        /// <summary>
        /// Lists the elements in the form short[1,2], in contrast to the braces StringValue uses.
        /// </summary>
        public override string ToString()
        {
            string v="short[";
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
            // The element count and each element are written with the same writeShort call.
            ByteUtil.writeShort(outStream, (Int16)_value.Length);
            for (int i = 0; i < _value.Length; i++)
            {
                ByteUtil.writeShort(outStream, _value[i]);
            }
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeShort(outStream, 0);
        }
        
        /// <summary>
        /// Hashes the array contents, matching Equals, so two equal instances hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            if (_value != null)
            {
                // The seed of 17 makes an empty array hash to 17. {1,2} gives 17*31+1=528 and then
                // 528*31+2=16370.
                int h = 17;
                for (int i = 0; i < _value.Length; i++)
                {
                    h = unchecked(h * 31 + _value[i]);
                }
                return h;
            }
            return 0;
        }
        public override bool Equals(Object obj)
        {
            SHORTS s = obj as SHORTS;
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
        public void set(Int32 idx, Int16 n)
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

            SHORTS value = new SHORTS(len);
            for (Int32 i = 0; i < len; i++)
            {
                value.set(i, reader.ReadInt16());
            }
            return value;
        }
	}
}
