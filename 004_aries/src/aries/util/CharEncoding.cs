/*
 * Converts between strings and bytes with UTF-8. getBytes returns ByteOrder.EmptyBytes for null or
 * empty input, and both getString overloads return null for a null array.
 */
using System.Text;

namespace aries.util
{
    using aries.lang;
    public class CharEncoding
    {
        /// <summary>
        /// One shared encoding instance serves every call.
        /// </summary>
        private static readonly Encoding _defaultEncoding = Encoding.UTF8;

        #region Encoding from string to bytes

        public static byte[] getBytes(string s)
        {
            if (string.IsNullOrEmpty(s))
                return ByteOrder.EmptyBytes;

            return _defaultEncoding.GetBytes(s);
        }

        #endregion

        #region Encoding from bytes to string

        public static string getString(byte[] bytes, int offset, int len)
        {
            if (bytes == null)
                return null;

            return _defaultEncoding.GetString(bytes, offset, len);
        }

        public static string getString(byte[] bytes)
        {
            if (bytes == null)
                return null;

            return _defaultEncoding.GetString(bytes);
        }

        #endregion
    }
}
