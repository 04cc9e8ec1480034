/*
 * Wraps one string as a protocol value. writeStream and writeEmpty both use
 * ByteUtil.writeLongString, and the empty case passes null. toObject reads the text back with
 * ReadLongString. The constructor turns null into an empty string, and the field is readonly, so
 * the stored text never changes after construction. Unlike STRING, this class places no cap on
 * length.
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{

	public class LONG_STRING:TYPE
	{
        public readonly String _value;
		public LONG_STRING():this(string.Empty)
		{
		}
        /// <summary>
        /// Turns null into an empty string, so Equals and GetHashCode never meet a null value.
        /// </summary>
        public LONG_STRING(String value)
        {
            if (value == null)
            {
                _value = string.Empty;
            }
            else
            {
                _value = value;
            }
        }

        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.LONG_STRING; }
        }
        public override string StringValue
        {
            get { return _value; }
        }
        public override string ToString()
        {
            return StringValue;
        }
        /// <summary>
        /// Text has no numeric value here, so 0 is returned.
        /// </summary>
        public override float NumberValue
        {
            get { return 0; }
        }
        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeLongString(outStream, _value);
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeLongString(outStream, null);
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
            LONG_STRING s = obj as LONG_STRING;
            if (s == null)
            {
                return false;
            }
            // String == compares character content, not references.
            return this._value == s._value;
        }
        public static TYPE toObject(MemoryStreamReader reader)
        {
            return new LONG_STRING(reader.ReadLongString());
        }
	}
}
