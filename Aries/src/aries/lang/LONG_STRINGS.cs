/*
 * Holds an array of strings as one protocol value. The array constructor replaces null elements
 * with empty strings. writeStream writes a 16-bit count through ByteUtil.writeShort and then each
 * element through ByteUtil.writeLongString. toObject reads the count and that many strings, then
 * builds the result through the same constructor, so nulls from the reader are normalised as well.
 * Equals compares element contents.
 */
using System;
using aries.net;
using aries.util;

namespace aries.lang
{
	public class LONG_STRINGS:STRINGA
	{
        /// <summary>
        /// Readonly and never null, since every constructor assigns a non-null array. Elements can
        /// still be replaced through set.
        /// </summary>
        public readonly String[] _value;
		public LONG_STRINGS ()
		{
            _value = ByteOrder.EmptyStrings;
		}
        public LONG_STRINGS(String[] value)
        {
            if (value == null)
            {
                _value = ByteOrder.EmptyStrings;
            }
            else
            {
                _value = value;
                // The caller's array is stored, not copied, so null elements are replaced in that
                // same array.
                for (int i = 0; i < _value.Length; i++)
                {
                    if (_value[i] == null)
                    {
                        _value[i] = string.Empty;
                    }
                }
            }
        }

        public override ProtocolTYPE Type
        {
            get { return ProtocolTYPE.LONG_STRINGS; }
        }
        /// <summary>
        /// Uses square brackets, unlike the numeric arrays: {"a","b"} gives [a,b], and an empty
        /// array gives [].
        /// </summary>
        public override string StringValue
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                b.Append("[");
                b.Append(string.Join(",", _value));
                b.Append("]");
                return b.ToString();
            }
        }
        public override float NumberValue
        {
            get { return 0; }
        }
        /// <summary>
        /// No null check is needed, because the constructors never leave the field null.
        /// </summary>
        public override int Length
        {
            get
            {
                return _value.Length;
            }
        }
        public override string ToString()
        {
            return StringValue;
        }
        protected override void writeStream(System.IO.MemoryStream outStream)
        {
            // The Int16 count comes first, and the loop writes exactly Length strings after it.
            ByteUtil.writeShort(outStream, (Int16)Length);
            for (int i = 0; i < Length; i++)
            {
                ByteUtil.writeLongString(outStream, this._value[i]);
            }
        }
        protected override void writeEmpty(System.IO.MemoryStream outStream)
        {
            ByteUtil.writeShort(outStream, 0);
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
                    // The null test guards elements that set may have stored, since only the
                    // constructor replaces nulls.
                    h = unchecked(h * 31 + (_value[i] == null ? 0 : _value[i].GetHashCode()));
                }
            }
            return h;
        }
        public override bool Equals(Object obj)
        {
            LONG_STRINGS s = obj as LONG_STRINGS;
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
                // String != compares content, so separate but identical strings count as equal.
                if (_value[i] != s._value[i])
                {
                    return false;
                }
            }
            return true;
        }
        public override void set(Int32 idx, string n)
        {
            _value[idx] = n;
        }

        public static TYPE toObject(MemoryStreamReader reader)
        {
            // The count read here sizes the array directly, and each slot is filled with one
            // ReadLongString call.
            Int32 len = reader.ReadShortAsInt();
            String[] value = new String[len];
            for (Int32 i = 0; i < len; i++)
            {
                value[i] = reader.ReadLongString();
            }
            return new LONG_STRINGS(value);
        }
	}
}
