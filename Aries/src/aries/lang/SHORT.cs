/*
 * Wraps a 16-bit integer as a protocol value. writeStream writes it with ByteUtil.writeShort,
 * writeEmpty writes zero in the same slot, and toObject reads an Int16 back. Because every short
 * fits exactly in int, long, float and double, all conversions except byteValue are lossless.
 */
using System;
using aries.net;
using aries.util;


namespace aries.lang
{

	public class SHORT:TYPE, NUMBER
	{
        public Int16 _value;
		/// <summary>
		/// The cast picks the Int16 constructor, so the default instance holds 0.
		/// </summary>
		public SHORT() : this((Int16)0)
		{
		}
        public SHORT(Int16 value)
        {
            _value = value;
        }

        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.SHORT; }
        }
        public override string StringValue
        {
            get { return _value.ToString(); }
        }
        public override float NumberValue
        {
            get { return _value; }
        }
        public override string ToString()
        {
            return StringValue;
        }
        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeShort(outStream, _value);
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeShort(outStream, 0);
        }

        public override int GetHashCode()
        {
            // Widening to int is exact, so each distinct short gets its own hash.
            return _value;
        }
        public override bool Equals(Object obj)
        {
            SHORT v = obj as SHORT;
            if (v == null)
            {
                return false;
            }
            return this._value == v._value;
        }
        /// <summary>
        /// Keeps the low 8 bits, so -1 gives 255 and 300 gives 44.
        /// </summary>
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
            return (Int64)_value;
        }
        public Double doubleValue()
        {
            return _value;
        }

        public static TYPE toObject(MemoryStreamReader reader)
        {
            // Reads one Int16 and wraps it.
            return new SHORT(reader.ReadInt16());
        }
	}
}
