/*
 * Holds a raw byte array as one protocol value. Unlike the other array types, it writes an Int32
 * length prefix followed by the bytes in a single block. toObject reads that length and collects
 * the bytes in slices of at most 8192. StringValue decodes the bytes as text through CharEncoding
 * and returns null if decoding throws. Equality and hashing compare byte contents.
 */
using System;
using aries.net;
using aries.util;


namespace aries.lang
{
	public class LONG_BYTES:NUMBERA
	{
        /// <summary>
        /// Public and mutable. An array passed to the constructor is stored directly, not copied.
        /// </summary>
        public Byte[] _value;
		public LONG_BYTES ()
		{
            _value = new Byte[0];
		}
        public LONG_BYTES(Int32 len)
        {
            _value = new Byte[len];
        }
        public LONG_BYTES(Byte[] value)
        {
            _value = value;
        }
        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.LONG_BYTES; }
        }
        /// <summary>
        /// Byte is unsigned, so each element widens to a value from 0 to 255.
        /// </summary>
        public override Int64 longValue(Int32 idx)
        {
            return (Int64)_value[idx];
        }
        public override string ToString()
        {
            return "byte[]";
        }
        public override float NumberValue
        {
            get { return 0; }
        }
        public override string StringValue
        {
            get
            {
                if (_value == null)
                {
                    return null;

                }
                // Any exception from decoding becomes null. A failed decode therefore looks the
                // same as a null array to callers.
                try
                {
                    return CharEncoding.getString(_value);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        public override int Length
        {
            get
            {
                if (_value!=null)
                {
                    return _value.Length;
                }
                return 0;
            }
        }
        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            // The Int32 length allows larger payloads than the Int16 counts used by the other
            // array types.
            ByteUtil.writeInt(outStream, _value.Length);
            outStream.Write(_value, 0, _value.Length);
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeInt(outStream, 0);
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
                    // Adds bytes as unsigned values, so {1,2} hashes to 33 and {255} hashes to
                    // 255.
                    h = unchecked(h * 31 + _value[i]);
                }
            }
            return h;
        }
        public override bool Equals(Object obj)
        {
            LONG_BYTES s = obj as LONG_BYTES;
            if (s == null)
            {
                return false;
            }

            if (_value.Length != s.Length)
            {
                return false;
            }
            for (int i = 0; i < _value.Length; i++)
            {
                if (_value[i] != s._value[i])
                {
                    return false;
                }
            }
            return true;
        }
        public static TYPE toObject(MemoryStreamReader reader)
        {
            Int32 len = reader.ReadInt32();
            if (len < 0)
            {
                throw new System.ApplicationException("Invalid size=" + len);
            }

            // Collects the payload in slices of at most 8192 bytes; a length of 20000 reads 8192,
            // 8192, then 3616.
            System.IO.MemoryStream buffer = new System.IO.MemoryStream();
            Int32 remaining = len;
            while (remaining > 0)
            {
                Byte[] chunk = reader.ReadBytes(Math.Min(remaining, 8192));
                // A null or empty slice ends the loop, so the result can be shorter than the
                // declared length rather than spinning forever.
                if (chunk == null || chunk.Length == 0)
                {
                    break;
                }
                buffer.Write(chunk, 0, chunk.Length);
                remaining -= chunk.Length;
            }
            return new LONG_BYTES(buffer.ToArray());
        }
	}
}
