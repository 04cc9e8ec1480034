/*
 * String helpers that drop one trailing character from a builder, split text either into trimmed
 * non-empty tokens or into raw pieces around an exact delimiter, and take a substring by start and
 * end index.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace aries.util
{
    /// <summary>
    /// vm/util/String.cs
    /// </summary>
    public class StringUtils
    {
        public static string TrimChar(StringBuilder sb, char chTrim) {
            if (sb == null || sb.Length == 0)
            {
                return "";
            }

            int pos = sb.Length - 1;
            // remove last char
            if (sb[pos] == chTrim)
            {
                // Removes a single trailing occurrence and changes the builder itself: "a,b,,"
                // becomes "a,b,".
                sb.Remove(pos, 1);
            }
            return sb.ToString();
        }

        public static String[] cut(string target, string delimeter)
        {

            if (target == null)
            {
                return new String[0];
            }
            target = target.Trim();
            if (target.Length == 0)
            {
                return new String[0];
            }

            if (delimeter == null || delimeter.Length == 0)
            {
                return new String[] { target };
            }
            // Tokens are trimmed and empty ones dropped before the results are copied into a plain
            // array.
            aries.extension.StringTokenizer tokens = new aries.extension.StringTokenizer(target, delimeter);
            ObjectList<String> results = new ObjectList<String>();
            while (tokens.hasMoreTokens())
            {
                string token = tokens.nextToken().Trim();
                if (token.Length > 0)
                {
                    results.add(token);
                }
            }
            return results.toArray();
        }


        #region stringToArray
        public static List<string> stringToArray(string text, string delimeter)
        {
            var array = new List<string>();
            string leftText = text;
            // With no delimiter, the whole text, even null, becomes the only element.
            if (delimeter == null || delimeter.Length == 0)
            {
                array.Add(text);
                return array;
            }

            // A null text with a delimiter yields an empty list.
            while (leftText != null)
            {
                int pos = leftText.IndexOf(delimeter);
                if (pos < 0)
                {
                    array.Add(leftText);
                    leftText = null;
                    continue;
                }
                // Empty pieces are kept: "a,,b" split on "," gives "a", "", "b", and a trailing
                // delimiter adds a final "".
                array.Add(leftText.Substring(0, pos));
                leftText = leftText.Substring(pos + delimeter.Length);
            }

            return array;
        }
        #endregion


        public static string JavaSubstring(string text, int startIndex, int endIndex)
        {
            if (text == null || text.Length == 0)
            {
                return "";
            }

            // The end index is exclusive, so ("abcdef", 1, 4) gives "bcd". An end past the text
            // length or a negative start makes Substring throw ArgumentOutOfRangeException.
            if (startIndex >= endIndex || text.Length <= startIndex)
            {
                return "";
            }
            return text.Substring(startIndex, endIndex - startIndex);
        }
    }
}
