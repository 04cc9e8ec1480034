/*
 * Holds an unsigned integer limited to 24 bits. Every value passes through the constructor, which
 * masks it. writeStream hands it to ByteUtil.writeInt3, and toObject reads it with ReadInt24 and
 * then goes through that same constructor. Equality and hashing use the masked value, so inputs
 * that differ only above bit 23 end up equal.
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{
	public class INT3:TYPE, NUMBER
	{
        public int _value;
		public INT3 () : this(0)
		{
		}
        public INT3(int value)
        {
            // Keeps the low 24 bits, so the value always lies between 0 and 16777215. For example,
            // -1 becomes 16777215 and 16777216 becomes 0.
            _value = value & 0xffffff;
        }

        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.INT3; }
        }
        public override string ToString()
        {
            return StringValue;
        }
        public override string StringValue
        {
            get { return Convert.ToString(_value); }
        }
        public override float NumberValue
        {
            // Every 24-bit value converts to float exactly, since float carries 24 significant
            // bits.
            get { return _value; }
        }
        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeInt3(outStream, _value);
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeInt3(outStream, _value);
        }
        public override int GetHashCode()
        {
            return _value;
        }
        public override bool Equals(Object obj)
        {
            INT3 v = obj as INT3;
            if (v == null)
            {
                return false;
            }
            return this._value == v._value;
        }
        /// <summary>
        /// Keeps the low 8 bits, so 16777215 gives 255.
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
        public static TYPE toObject(MemoryStreamReader reader)
        {
            // Building through the constructor applies the 24-bit mask to whatever ReadInt24
            // returns.
            return new INT3(reader.ReadInt24());
        }
	}
}
