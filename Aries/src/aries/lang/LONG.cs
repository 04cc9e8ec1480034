/*
 * Wraps a 64-bit integer as a protocol value. writeStream writes it with ByteUtil.writeLong,
 * writeEmpty writes zero in the same slot, and toObject reads an Int64 back from the reader.
 * Conversions to narrower types keep only the low bits or round, while Equals compares the full
 * 64-bit value.
 */
using System;
using aries.net;
using aries.util;
using System.IO;

namespace aries.lang
{

	public class LONG:TYPE, NUMBER
	{
        public Int64 _value;
		public LONG ():this(0)
		{
		}
        public LONG(Int64 value)
        {
            _value = value;
        }
        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.LONG; }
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
        /// Float keeps 24 significant bits, so 16777217 comes back as 16777216.
        /// </summary>
        public override float NumberValue
        {
            get { return (float)_value; }
        }
        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeLong(outStream, _value);
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeLong(outStream, 0);
        }

        /// <summary>
        /// Keeps the low 32 bits, so 4294967297 hashes to 1. Values that differ only in their high
        /// half collide, and Equals then tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_value;
        }
        public override bool Equals(Object obj)
        {
            LONG v = obj as LONG;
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

        /// <summary>
        /// Keeps the low 32 bits, with the same truncation GetHashCode uses.
        /// </summary>
        public Int32 intValue()
        {
            return (Int32)_value;
        }

        public Int64 longValue()
        {
            return _value;
        }
        /// <summary>
        /// Double keeps 53 significant bits, so 9007199254740993 comes back as 9007199254740992.
        /// </summary>
        public Double doubleValue()
        {
            return _value;
        }
        public static TYPE toObject(MemoryStreamReader reader)
        {
            return new LONG(reader.ReadInt64());
        }
	}
}
