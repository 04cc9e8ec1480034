/*
 * Wraps one string as a protocol value of at most 32767 characters. The constructor turns null
 * into an empty string and cuts anything longer. writeStream and writeEmpty use
 * ByteUtil.writeString, and the empty case passes null. toObject reads the text back with
 * ReadString and goes through the same constructor, so the limit applies on both paths.
 */
using System;
using aries.net;
using aries.util;


namespace aries.lang
{
    
    public class STRING : TYPE
    {
        /// <summary>
        /// Public and mutable, so a direct assignment bypasses the null and length handling in the
        /// constructor.
        /// </summary>
        public String _value;
        public STRING():this(string.Empty)
        {
        }
        public STRING(String value)
        {
            if (value == null)
            {
                _value = string.Empty;
            }
            else
            {
                _value = value;
                // A 40000-character string keeps its first 32767 characters, the largest positive
                // Int16. The count is in chars, not encoded bytes.
                if (_value.Length > 32767)
                {
                    _value = _value.Substring(0, 32767);
                }
            }
        }
        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.STRING; }
        }
        public override string StringValue
        {
            get { return _value; }
        }
        /// <summary>
        /// Text has no numeric value here, so 0 is returned.
        /// </summary>
        public override float NumberValue
        {
            get { return 0; }
        }
        public override string ToString()
        {
            return StringValue;
        }
        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeString(outStream, _value);
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeString(outStream, null);
        }
        public override int GetHashCode()
        {
            if (_value != null)
            {
                return _value.GetHashCode();
            }
            return 0;
        }
        public override bool Equals(Object obj)
        {
            STRING s = obj as STRING;
            if (s == null)
            {
                return false;
            }
            // String == compares character content, not references.
            return this._value == s._value;
        }
        public static TYPE toObject(MemoryStreamReader reader)
        {
            return new STRING(reader.ReadString());
        }
	}
}
