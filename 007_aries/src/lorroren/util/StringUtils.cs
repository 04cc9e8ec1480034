/*
 * String helpers: trimming one trailing character from a builder, splitting text into trimmed
 * non-empty tokens or into raw pieces, and a substring that takes an end position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using lorroren.@extension;
using lorroren.db;
using lorroren.json;

namespace lorroren.util
{
    public class StringUtils
    {
        public static string TrimChar(StringBuilder sb, char chTrim)
        {
            if (sb == null || sb.Length == 0)
            {
                return "";
            }

            int len = sb.Length - 1;

            // Removes at most one trailing character and mutates the passed builder: "a,," with
            // ',' becomes "a,".
            if (sb[len] == chTrim)
            {
                sb.Remove(len, 1);
            }

            return sb.ToString();
        }

        public static string[] cut(string target, string delimeter)
        {
            if (target == null)
            {
                return new string[0];
            }

            target = target.Trim();

            if (target.Length == 0)
            {
                return new string[0];
            }

            // A null or empty delimiter returns the trimmed text as a single item.
            if (delimeter == null || delimeter.Length == 0)
            {
                return new string[] { target };
            }

            var tok = new StringTokenizer(target, delimeter);
            var col = new ObjectList<string>();

            while (tok.hasMoreTokens())
            {
                string token = tok.nextToken().Trim();
                // Tokens are trimmed and blank ones dropped.
                if (token.Length > 0)
                {
                    col.add(token);
                }
            }

            return col.toArray();
        }

        public static List<string> stringToArray(string text, string delimeter)
        {
            List<string> l = new List<string>();
            string work = text;

            // With no delimiter the text is returned as the only item, even when it is null.
            if (delimeter == null || delimeter.Length == 0)
            {
                l.Add(text);
                return l;
            }

            // A null text with a delimiter yields an empty list. Splitting matches the whole
            // delimiter string and keeps empty pieces: "a,,b" on "," gives "a", "", "b".
            while (work != null)
            {
                int pos = work.IndexOf(delimeter);

                if (pos < 0)
                {
                    l.Add(work);
                    work = null;
                }
                else
                {
                    l.Add(work.Substring(0, pos));
                    work = work.Substring(pos + delimeter.Length);
                }
            }

            return l;
        }

        /// <summary>
        /// 끝 위치(endIndex)를 길이가 아닌 위치로 해석하는 java 방식의 substring.
        /// ex) JavaSubstring("0123456789", 1, 5) = "1234"
        /// ex) "0123456789".Substring(1, 5) = "12345" (.net)
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        public static string JavaSubstring(String text, int startIndex, int endIndex)
        {
            if (text == null || text.Length == 0)
            {
                return "";
            }

            // An empty range, or a start at or past the end, returns an empty string.
            if (startIndex >= endIndex || text.Length <= startIndex)
            {
                return "";
            }

            // The length is endIndex - startIndex: ("abcdef", 2, 4) calls Substring(2, 2) and
            // gives "cd".
            return text.Substring(startIndex, (endIndex - startIndex));
        }
    }
}
