/*
 * Wraps a 32-bit int as a protocol value. writeStream writes it with ByteUtil.writeInt, writeEmpty
 * writes zero in the same slot, and toObject reads an Int32 back. Equals compares values and
 * GetHashCode returns the value itself, so equal instances always hash alike.
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{

	public class INT:TYPE, NUMBER
	{
        public int _value;
		/// <summary>
		/// Chains to the value constructor so the default instance holds 0.
		/// </summary>
		public INT () : this(0)
		{
		}
        public INT(int value)
        {
            _value = value;
        }
        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.INT; }
        }
        public override string ToString()
        {
            return StringValue;
        }
        public override string StringValue
        {
            get { return Convert.ToString(_value); }
        }
        /// <summary>
        /// Float has a 24-bit significand, so large ints round: 16777217 comes back as 16777216.
        /// </summary>
        public override float NumberValue
        {
            get { return _value; }
        }
        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeInt(outStream, _value);
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeInt(outStream, 0);
        }

        public override int GetHashCode()
        {
            return _value;
        }
        public override bool Equals(Object obj)
        {
            INT v = obj as INT;
            if (v == null)
            {
                return false;
            }
            return this._value == v._value;
        }
        /// <summary>
        /// Keeps only the low 8 bits, so 300 gives 44 and -1 gives 255.
        /// </summary>
        public Byte byteValue()
        {
            return (Byte)_value;
        }

        public Int32 intValue()
        {
            return _value;
        }

        public Int64 longValue()
        {
            return (Int64)_value;
        }
        public Double doubleValue()
        {
            return _value;
        }
        /// <summary>
        /// Reads exactly one Int32 from the reader and wraps it.
        /// </summary>
        public static TYPE toObject(MemoryStreamReader reader)
        {
            return new INT(reader.ReadInt32());
        }
	}
}
