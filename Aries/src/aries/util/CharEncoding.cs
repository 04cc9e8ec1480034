/*
 * Converts between strings and bytes with a fixed UTF-8 encoding. Null or empty strings map to the
 * shared ByteOrder.EmptyBytes, and a null byte array maps to a null string.
 */
using System.Text;

namespace aries.util
{
    public class CharEncoding
	{
        private static readonly Encoding _defaultEncoding = Encoding.UTF8;

        public static byte[] getBytes(string s)
		{
            if (string.IsNullOrEmpty(s)) return aries.lang.ByteOrder.EmptyBytes;
            else return _defaultEncoding.GetBytes(s);
		}
		
		public static string getString(byte[] bytes, int offset, int len)
		{
			if (bytes == null) return null;
			else return _defaultEncoding.GetString(bytes, offset, len);
		}

		public static string getString(byte[] bytes)
		{
			if (bytes == null) return null;
			else return _defaultEncoding.GetString(bytes);
		}
	}
}
