/*
 * Holds an array of doubles as one protocol value. writeStream writes a 16-bit element count
 * through ByteUtil.writeShort, then each element as a double. toObject reads that layout back: it
 * allocates the array from the count and fills it through set. writeEmpty writes only a zero
 * count, which toObject reads back as an empty array. Equals and GetHashCode both compare element
 * contents rather than array identity.
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{

	public class DOUBLES:NUMBERA
	{
        /// <summary>
        /// The array given to the constructor is stored as is, not copied, so later changes to the
        /// caller's array show here.
        /// </summary>
        public double[] _value;
		public DOUBLES ()
		{
            _value=new double[0];
		}
        public DOUBLES(Int32 len)
        {
            _value = new double[len];
        }
        public DOUBLES(double[] value)
        {
            _value = value;
        }
        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.DOUBLES; }
        }

        /// <summary>
        /// Truncates the element toward zero, so 2.9 gives 2.
        /// </summary>
        public override Int64 longValue(Int32 idx)
        {
            return (Int64)_value[idx];
        }

        public override string ToString()
        {
            return "double[]";
        }
        /// <summary>
        /// An array has no single numeric value, so 0 is returned.
        /// </summary>
        public override float NumberValue
        {
            get { return 0; }
        }

        /// <summary>
        /// Builds a brace-wrapped, comma-separated list such as {1.5,2}. It returns null only when
        /// the array field itself is null.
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
            // The count goes first as an Int16, and the loop must then write exactly that many
            // doubles for toObject to read the layout back.
            ByteUtil.writeShort(outStream, (Int16)_value.Length);
            for (int i = 0; i < _value.Length; i++)
            {
                ByteUtil.writeDouble(outStream, _value[i]);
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
                    // The zero test gives 0.0 and -0.0 the same contribution, since the two
                    // compare equal in Equals and so must hash alike.
                    h = unchecked(h * 31 + (_value[i] == 0 ? 0 : _value[i].GetHashCode()));
                }
            }
            return h;
        }
        public override bool Equals(Object obj)
        {
            DOUBLES e = obj as DOUBLES;
            if (e == null)
            {
                return false;
            }

            if (_value.Length != e.Length)
            {
                return false;
            }
            for (int i = 0; i < _value.Length; i++)
            {
                if (_value[i] != e._value[i])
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
        public void set(Int32 idx, double n)
        {
            _value[idx] = n;
        }

        public static TYPE toObject(MemoryStreamReader reader)
        {
            // A negative count is rejected before anything is allocated. A count of zero gives an
            // empty array with no further reads.
            Int32 len = reader.ReadShortAsInt();
            if (len < 0)
            {
                throw new System.ApplicationException("Invalid size=" + len);
            }

            DOUBLES value = new DOUBLES(len);
            for (Int32 i = 0; i < len; i++)
            {
                value.set(i, reader.ReadDouble());
            }
            return value;
        }
	}
}
