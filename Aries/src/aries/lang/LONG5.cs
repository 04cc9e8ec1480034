/*
 * Holds an unsigned integer limited to 40 bits. The constructor masks every value, including those
 * read by toObject through ReadLong5. writeStream and writeEmpty both go through
 * ByteUtil.writeLong5, with zero used for the empty case. Equality compares the masked value, so
 * inputs that differ only above bit 39 become equal instances.
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{
	public class LONG5:TYPE, NUMBER
	{
        public Int64 _value;
		public LONG5 ():this(0)
		{
		}
        public LONG5(Int64 value)
        {
            // Keeps the low 40 bits, so the value lies between 0 and 1099511627775; -1 becomes
            // 1099511627775.
            _value = value & 0xffffffffff;
        }
        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.LONG5; }
        }
        public override string StringValue
        {
            get { return System.Convert.ToString(_value); }
        }
        public override string ToString()
        {
            return StringValue;
        }
        /// <summary>
        /// A 40-bit value can exceed float's 24-bit significand, so large values round.
        /// </summary>
        public override float NumberValue
        {
            get { return (float)_value; }
        }

        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeLong5(outStream, _value);
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeLong5(outStream, 0);
        }

        public override int GetHashCode()
        {
            // Keeps the low 32 bits of the 40-bit value, so values 2^32 apart collide.
            return (int)_value;
        }
        public override bool Equals(Object obj)
        {
            LONG5 v = obj as LONG5;
            if (v == null)
            {
                return false;
            }
            return this._value == v._value;
        }
        public Byte byteValue()
        {
            return (Byte)_value;
        }

        public Int32 intValue()
        {
            return (Int32)_value;
        }

        public Int64 longValue()
        {
            return _value;
        }
        public Double doubleValue()
        {
            return _value;
        }
        public static TYPE toObject(MemoryStreamReader reader)
        {
            // Going through the constructor masks whatever ReadLong5 returns.
            return new LONG5(reader.ReadLong5());
        }
	}
}
