/*
 * Wraps a single float as a protocol value. writeStream writes it with ByteUtil.writeFloat,
 * writeEmpty writes 0 in the same slot, and toObject reads one float back from a
 * MemoryStreamReader. The remaining members give the value as text or as other numeric types.
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{

	public class FLOAT:TYPE, NUMBER
	{
        public float _value;
		public FLOAT ()
		{
            _value = 0;
		}
        public FLOAT(float value)
        {
            _value = value;
        }
        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.FLOAT; }
        }
        public override string ToString()
        {
            return StringValue;
        }
        public override string StringValue
        {
            get { return _value.ToString(); }
        }
        public override float NumberValue
        {
            get { return _value; }
        }
        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeFloat(outStream, _value);
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeFloat(outStream, 0);
        }
        /// <summary>
        /// Truncates toward zero, so 1.2f and 1.8f share hash 1. Equal floats still always hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_value;
        }
        public override bool Equals(Object obj)
        {
            FLOAT v = obj as FLOAT;
            if (v == null)
            {
                return false;
            }
            return this._value == v._value;
        }
        /// <summary>
        /// The fraction is dropped, so 3.7f gives 3.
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
        /// <summary>
        /// Widening to double is exact, but it exposes float precision: 0.1f becomes about
        /// 0.100000001.
        /// </summary>
        public Double doubleValue()
        {
            return _value;
        }
        public static TYPE toObject(MemoryStreamReader reader)
        {
            return new FLOAT(reader.ReadFloat());
        }
	}
}
