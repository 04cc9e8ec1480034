using System.IO;
using aries.net;
using aries.util;

namespace aries.lang
{
    // <summary>
    //  <p> LONG 类 </p>
    // </summary>
    public class LONG : TYPE, NUMBER
    {

        // <summary>
        //  <p> value </p>
        // </summary>
        public long _value;


        // <summary>
        //  <p> LONG 类构造方法 </p>
        // </summary>
        public LONG() : this(0L)
        {
        }

        // <summary>
        //  <p> LONG 类构造方法 </p>
        // </summary>
        // <param name="value"> value </param>
        public LONG(long value) : base()
        {
            this._value = value;
        }


        // <summary>
        //  <p> 协议类型 </p>
        // </summary>
        // <returns> 返回 ProtocolTYPE.LONG </returns>
        public override ProtocolTYPE Type
        {
            get
            {
                return ProtocolTYPE.LONG;
            }
        }

        // <summary>
        //  <p> StringValue </p>
        // </summary>
        // <returns> 返回 </returns>
        public override string StringValue
        {
            get
            {
                return System.Convert.ToString(this._value);
            }
        }

        // <summary>
        //  <p> 输出 </p>
        // </summary>
        // <returns> 返回 </returns>
        public override string ToString()
        {
            return StringValue;
        }

        // <summary>
        //  <p> NumberValue </p>
        // </summary>
        // <returns> 返回 </returns>
        public override float NumberValue
        {
            get
            {
                // Converting to float keeps only 24 bits of precision, so large values round;
                // 16777217 comes back as 16777216.
                return (float)(this._value);
            }
        }

        // <summary>
        //  <p> 输出到字节流 </p>
        // </summary>
        // <param name="outStream"> Stream </param>
        protected override void writeStream(MemoryStream outStream)
        {
            ByteUtil.writeLong(outStream, this._value);
        }

        // <summary>
        //  <p> 输出到字节流 </p>
        // </summary>
        // <param name="outStream"> Stream </param>
        protected override void writeEmpty(MemoryStream outStream)
        {
            // Goes through writeLong like a real value, so an empty field takes the same number of
            // bytes and the reader stays aligned.
            ByteUtil.writeLong(outStream, 0L);
        }

        // <summary>
        //  <p> hashCode </p>
        // </summary>
        // <returns> 返回 </returns>
        public override int GetHashCode()
        {
            // Only the low 32 bits are kept, so 1 and 4294967297 share a hash; equal values still
            // hash alike, matching Equals.
            return (int)this._value;
        }

        // <summary>
        //  <p> 相等 </p>
        // </summary>
        // <param name="obj"> obj </param>
        // <returns> 返回  </returns>
        public override bool Equals(object obj)
        {
            // A null argument or any type other than LONG gives null here, so both compare
            // unequal.
            LONG intType = obj as LONG;
            if (intType == null)
            {
                return false;
            }
            return this._value == intType._value;
        }

        // <summary>
        //  <p> byteValue </p>
        // </summary>
        // <returns> 返回 </returns>
        public byte byteValue()
        {
            // Keeps only the low 8 bits; 300 gives 44.
            return (byte)this._value;
        }

        // <summary>
        //  <p> intValue </p>
        // </summary>
        // <returns> 返回 </returns>
        public int intValue()
        {
            // Keeps only the low 32 bits; 4294967297 gives 1.
            return (int)this._value;
        }

        // <summary>
        //  <p> longValue </p>
        // </summary>
        // <returns> 返回 </returns>
        public long longValue()
        {
            return this._value;
        }

        // <summary>
        //  <p> doubleValue </p>
        // </summary>
        // <returns> 返回 </returns>
        public double doubleValue()
        {
            return (double)this._value;
        }

        // <summary>
        //  <p> 从字节流中获取 </p>
        // </summary>
        // <param name="reader"> Reader </param>
        // <returns> 返回 </returns>
        public static TYPE toObject(MemoryStreamReader reader)
        {
            // Reads one 64-bit value, mirroring writeStream; the two must stay in step or later
            // fields misalign.
            return new LONG(reader.ReadInt64());
        }
    }
}
