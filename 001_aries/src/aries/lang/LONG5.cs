/*
 * Wraps a signed integer kept to its low 40 bits (five bytes) as a protocol value, and serializes
 * it through ByteUtil's five-byte writer. toObject reads it back from a MemoryStreamReader, and
 * writeEmpty writes zero in the same width.
 */
using System;
using System.IO;
using aries.net;
using aries.util;

namespace aries.lang
{
    public class LONG5 : TYPE, NUMBER
    {
	    public long _value;

        public LONG5() : this(0){
        }

        public LONG5(long value){
            // The mask keeps only the low 40 bits, so -1 becomes 1099511627775 and stored values
            // are never negative.
            _value = value & 0x0000FFFFFFFFFF;
        }

        public override ProtocolTYPE Type { 
            get { return ProtocolTYPE.LONG5; }
        }

        public override string StringValue{
            get {
                return Convert.ToString(_value);
            }
        }

        public override String ToString(){
            return StringValue;
        }

        public override float NumberValue{
            get{ 
                // The conversion to float keeps 24 significant bits, so values above 16777216 may
                // be rounded.
                return _value;
            }
        }

        protected override void writeStream(MemoryStream outStream)
        {
            ByteUtil.writeLong5(outStream, _value);
        }

        protected override void writeEmpty(MemoryStream outStream)
        {
            ByteUtil.writeLong5(outStream, 0);
        }

        public override int GetHashCode()
        {
            // Casting drops the high bits, so values equal in their low 32 bits share a hash.
            return (int)_value;
        }

        public override Boolean Equals(Object obj){
            LONG5 obj2 = obj as LONG5;
            if(obj2 == null)
                return false;
            return _value == obj2._value;
        }

        public Byte byteValue(){
            return (Byte)_value;
        }

        public Int32 intValue(){
            return (Int32)_value;
        }

        public Int64 longValue(){
            return _value;
        }

        public Double doubleValue(){
            return _value;
        }

        public static TYPE toObject(MemoryStreamReader reader)
        {
            // The constructor masks the value that was read, as it does for every other LONG5.
            return new LONG5(reader.ReadLong5());
        }
  }
}
