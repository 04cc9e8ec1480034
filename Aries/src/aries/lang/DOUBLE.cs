/*
 * Wraps a single double as a protocol value. Type reports the DOUBLE tag and writeStream emits the
 * number through ByteUtil.writeDouble. writeEmpty puts a zero in the same slot, and toObject reads
 * one double from a MemoryStreamReader to rebuild an instance. The other members turn the stored
 * double into text or other numeric types.
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{

	public class DOUBLE:TYPE, NUMBER
	{
        /// <summary>
        /// Public and mutable, so callers can change the value after construction.
        /// </summary>
        public double _value;
		public DOUBLE ()
		{
            _value = 0;
		}
        public DOUBLE(double value)
        {
            _value = value;
        }

        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.DOUBLE; }
        }
        public override string ToString()
        {
            return StringValue;
        }
        /// <summary>
        /// Narrows to float, so precision is lost; 0.1 comes back only approximately.
        /// </summary>
        public override float NumberValue
        {
            get { return (float)_value; }
        }
        public override string StringValue
        {
            get { return _value.ToString(); }
        }

        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeDouble(outStream, _value);
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeDouble(outStream, 0);
        }
        /// <summary>
        /// Truncates toward zero, so 2.1 and 2.9 both hash to 2. Equal values still always hash
        /// alike, which is what Equals needs.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_value;
        }
        public override bool Equals(Object obj)
        {
            DOUBLE v = obj as DOUBLE;
            if (v == null)
            {
                return false;
            }
            return this._value == v._value;
        }

        /// <summary>
        /// The cast drops the fraction, so 3.7 gives 3.
        /// </summary>
        public virtual Byte byteValue()
        {
            return (Byte)_value;
        }

        public virtual Int32 intValue()
        {
            return (Int32)_value;
        }

        public virtual Int64 longValue()
        {
            return (Int64)_value;
        }
        public virtual Double doubleValue()
        {
            return _value;
        }

        public static TYPE toObject(MemoryStreamReader reader)
        {
            return new DOUBLE(reader.ReadDouble());
        }
	}
}
