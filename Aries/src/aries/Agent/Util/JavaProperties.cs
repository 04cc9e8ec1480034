/*
 * Parses a text file in the key/value properties format into in-memory dictionaries and serves
 * typed lookups over them. The public load opens the file and passes each line to ProcessLine,
 * which joins backslash-continued lines, splits the key from the value, unescapes both with
 * loadConvert and stores the pair. Keys that ConfValue.IsMultiValue accepts collect every
 * occurrence in a list in _multiNameValues. Any other key keeps only its last value in
 * _nameValues. The Get* helpers read those dictionaries and fall back to a caller default when a
 * value is blank or fails to parse.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using aries.control;
using System.Security.Policy;

namespace aries.Agent.Util
{
    [Serializable]
    public class JavaProperties
    {


        /// <summary>
        /// Characters that end a key: the two explicit separators plus whitespace, so 'a b' splits
        /// at the space just as 'a=b' splits at the equals sign.
        /// </summary>
        private const string keyValueSeparators = "=: \t\r\n\f";
        /// <summary>
        /// After the key and any whitespace, at most one of these is skipped, so 'a = b' yields the
        /// value 'b' rather than '= b'.
        /// </summary>
        private const string strictKeyValueSeparators = "=:";
        private const string whiteSpaceChars = " \t\r\n\f";

        public void load(string filePath)
        {
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing; the using block disposes the stream even if parsing a line throws.
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                load(fs);
            }
        }

        /// <summary>
        /// Reads until ReadLine returns null. The same reader goes to ProcessLine, so continuation
        /// lines it consumes are not seen again by this loop.
        /// </summary>
        private void load(Stream inStream)
        {
            var reader = new StreamReader(inStream);

            while (true)
            {
                var line = reader.ReadLine();
                if (line == null)
                    break;

                ProcessLine(line, reader);
            }
        }

        /// <summary>
        /// Parses one logical line into a stored pair. When reader is null, continuation is not
        /// followed.
        /// </summary>
        public void ProcessLine(string line, StreamReader reader)
        {
            // handle comments
            if (0 == line.Length) return;

            var begin = line[0];
            // Only a '#' or '!' in the very first column marks a comment; one preceded by
            // whitespace is parsed as part of a key.
            if (begin == '#' || begin == '!') return;

            // Each pass drops the final backslash and appends the next line with its leading
            // whitespace removed, so 'a=1,' plus a backslash followed by '   2' becomes 'a=1,2'.
            // The loop repeats while the joined line still ends in an odd run of backslashes.
            while (reader != null && continueLine(line))
            {
                var nextLine = reader.ReadLine();
                if (nextLine == null)
                {
                    // At end of input the continuation joins an empty string, so only the trailing
                    // backslash is dropped; an odd run minus one is even, so the loop then stops.
                    nextLine = new StringBuilder("").ToString();
                }
                var loppedLine = line.Substring(0, line.Length - 1);
                // Advance beyond whitespace on new line
                var startIndex = 0;
                for (; startIndex < nextLine.Length; startIndex++)
                    if (whiteSpaceChars.IndexOf(nextLine[startIndex]) == -1)
                        break;

                nextLine = nextLine.Substring(startIndex, nextLine.Length - startIndex);
                line = new StringBuilder(loppedLine + nextLine).ToString();
            }

            int len = line.Length;
            var keyStart = 0;
            // Skips leading whitespace; a line made only of whitespace produces no entry.
            for (; keyStart < len; keyStart++)
            {
                if (whiteSpaceChars.IndexOf(line[keyStart]) == -1)
                    break;
            }

            // empty line?
            if (keyStart == len)
                return;

            var keyEnd = keyStart;
            for (; keyEnd < len; keyEnd++)
            {
                var c = line[keyEnd];

                // A backslash also consumes the next character, so an escaped separator stays
                // inside the key: key text 'a', backslash, '=', 'b' in 'a\=b=c' becomes 'a=b'
                // after unescaping, with value 'c'.
                if (c == '\\')
                    keyEnd++;
                else if (keyValueSeparators.IndexOf(c) != -1)
                    break;
            }
            var valueStart = keyEnd;

            for (; valueStart < len; valueStart++)
            {
                if (whiteSpaceChars.IndexOf(line[valueStart]) == -1)
                    break;
            }

            // Only one '=' or ':' is skipped; in 'a==b' the second one starts the value '=b'.
            if (valueStart < len)
            {
                if (strictKeyValueSeparators.IndexOf(line[valueStart]) != -1)
                {
                    valueStart++;
                }
            }

            for (; valueStart < len; valueStart++)
            {
                if (whiteSpaceChars.IndexOf(line[valueStart]) == -1)
                    break;
            }

            // A line with only a key, such as 'flag', leaves valueStart at len and stores an empty
            // string under 'flag'.
            var key = line.Substring(keyStart, keyEnd - keyStart);
            var value = (valueStart < len) ? line.Substring(valueStart,
                len - valueStart) : "";

            key = loadConvert(key);
            value = loadConvert(value);

            // Every occurrence of a multi-value key is kept in file order, so two 'ignore_url'
            // lines give a two-item list. Such keys never reach _nameValues, so Get returns null
            // for them.
            if (ConfValue.IsMultiValue(key))
            {
                if (_multiNameValues.ContainsKey(key))
                {
                    _multiNameValues[key].Add(value);
                    return;
                }
                else
                {
                    _multiNameValues.Add(key, new List<string>() { value });
                    return;
                }
            }

            // Ordinary keys are overwritten, so a later duplicate line wins.
            _nameValues[key] = value;
        }

        /// <summary>
        /// Counts the run of backslashes at the end of the line; an odd count means the last one is
        /// unescaped and joins the next line. A line ending in two backslashes does not continue;
        /// one ending in three does.
        /// </summary>
        private static bool continueLine(string line)
        {
            var slashCount = 0;
            var index = line.Length - 1;
            while (index >= 0 && line[index--] == '\\')
                slashCount++;
            return (slashCount % 2 == 1);
        }

        /// <summary>
        /// Unescapes a key or value. A backslash plus 'u' and four hex digits becomes that UTF-16
        /// code unit, a backslash before t, r, n or f becomes the matching control character, and a
        /// backslash before any other character yields that character alone. For example the digits
        /// 0041 accumulate as 0, 0, 4, 65 and append 'A'. A non-hex digit throws ArgumentException.
        /// </summary>
        static string loadConvert(string theString)
        {
            char aChar;
            var len = theString.Length;
            var outBuffer = new StringBuilder(len);

            for (var x = 0; x < len;)
            {
                aChar = theString[x++];
                if (aChar == '\\')
                {
                    aChar = theString[x++];
                    if (aChar == 'u')
                    {
                        // Read the xxxx
                        var value = 0;
                        for (var i = 0; i < 4; i++)
                        {
                            aChar = theString[x++];
                            switch (aChar)
                            {
                                case '0':
                                case '1':
                                case '2':
                                case '3':
                                case '4':
                                case '5':
                                case '6':
                                case '7':
                                case '8':
                                case '9':
                                    // Each digit shifts the running value four bits left and adds
                                    // the digit's value; the letter cases below add 10 for a
                                    // through f.
                                    value = (value << 4) + aChar - '0';
                                    break;
                                case 'a':
                                case 'b':
                                case 'c':
                                case 'd':
                                case 'e':
                                case 'f':
                                    value = (value << 4) + 10 + aChar - 'a';
                                    break;
                                case 'A':
                                case 'B':
                                case 'C':
                                case 'D':
                                case 'E':
                                case 'F':
                                    value = (value << 4) + 10 + aChar - 'A';
                                    break;
                                default:
                                    throw new ArgumentException(
                                        "Malformed \\uxxxx encoding.");
                            }
                        }
                        outBuffer.Append((char)value);
                    }
                    else
                    {
                        if (aChar == 't')
                            aChar = '\t';
                        else if (aChar == 'r')
                            aChar = '\r';
                        else if (aChar == 'n')
                            aChar = '\n';
                        else if (aChar == 'f')
                            aChar = '\f';
                        // Other escaped characters, such as a backslash, '=', ':' or a space, are
                        // appended without their backslash.
                        outBuffer.Append(aChar);
                    }
                }
                else
                    outBuffer.Append(aChar);
            }
            return outBuffer.ToString();
        }

        /// <summary>
        /// Returns null for a key never read, which the typed getters turn into an empty string.
        /// </summary>
        private string getProperty(string key)
        {
            return _nameValues.ContainsKey(key) ? _nameValues[key] : null;
        }

        /// <summary>
        /// Absent and empty values both fall back to defaultValue. A whitespace-only value is
        /// returned as is, because only IsNullOrEmpty is checked.
        /// </summary>
        private string getProperty(string key, string defaultValue)
        {
            var val = getProperty(key) ?? "";
            return (!string.IsNullOrEmpty(val)) ? val : defaultValue;
        }

        public string Get(string key)
        {
            return getProperty(key);
        }

        /// <summary>
        /// Returns the stored list itself, so a caller who changes it changes the stored values.
        /// Returns null for a key that was never read or is not multi-value.
        /// </summary>
        public List<string> GetList(string key)
        {
            return _multiNameValues.ContainsKey(key) ? _multiNameValues[key] : null;
        }

        /// <summary>
        /// Parses a single value of the form 'name:value,name:value' into a collection. Items
        /// without exactly one colon are skipped, names and values are trimmed, and the first
        /// occurrence of a name wins, so 'a:1, b:2, a:3, c' yields a=1 and b=2.
        /// </summary>
        internal NameValueCollection GetAsNameValue(string key)
        {
            var nv = new NameValueCollection();
            var val = Get(key) ?? "";

            if (StringExtension.IsNullOrTrimmedEmpty(val))
                return nv;

            string[] items = val.Split(',');
            foreach (var item in items)
            {
                try
                {
                    string[] nameValue = item.Split(':');

                    if (nameValue.Length != 2)
                        continue;

                    string name = nameValue[0].Trim();
                    string value = nameValue[1].Trim();

                    if (nv.Get(name) == null)
                    {
                        nv.Add(name, value);
                    }
                }
                catch { }
            }

            return nv;
        }

        /// <summary>
        /// mainKey is used only if it holds non-blank text. Otherwise auxKey is read, and
        /// defaultValue applies if that is blank or unparsable.
        /// </summary>
        internal bool GetAsBoolean(string mainKey, string auxKey, bool defaultValue)
        {
            if (ContainsValue(mainKey))
                return GetAsBoolean(mainKey, defaultValue);

            return GetAsBoolean(auxKey, defaultValue);
        }

        internal bool GetAsBoolean(string key, bool defaultValue)
        {
            var val = Get(key) ?? "";

            if (StringExtension.IsNullOrTrimmedEmpty(val))
                return defaultValue;
            try
            {
                // bool.Parse accepts 'true' or 'false' in any case; other text such as '1' or
                // 'yes' throws and yields defaultValue.
                return bool.Parse(val.Trim());
            }
            catch { }

            return defaultValue;
        }

        /// <summary>
        /// Flattens every occurrence of a multi-value key through FromPythonList, so lines '[a, b]'
        /// and 'c' give a, b, c. Returns null rather than an empty list when the key has no
        /// entries.
        /// </summary>
        internal List<string> GetAsStringList(string key)
        {
            var val = GetList(key);
            if (val == null || val.Count == 0)
                return null;

            var returnValue = new List<string>();

            foreach (var item in val)
            {
                returnValue.AddRange(FromPythonList(item));
            }

            return returnValue;
        }

        /// <summary>
        /// Splits a bracketed or plain comma list into trimmed, non-empty items. '[' is dropped
        /// wherever it appears, ',' ends an item, and ']' ends an item and stops the scan, so '[ x,
        /// , y ] z' yields x and y. Items cannot contain commas. The iterator is lazy, so scanning
        /// happens only as the caller enumerates.
        /// </summary>
        public IEnumerable<string> FromPythonList(string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                yield break;
            }

            var buffer = new StringBuilder();
            foreach (var ch in item)
            {
                if (ch == '[')
                    continue;

                if (ch == ',' || ch == ']')
                {
                    var val = buffer.ToString().Trim();
                    buffer = new StringBuilder();

                    if (!string.IsNullOrEmpty(val))
                        yield return val;
                }

                if (ch == ']')
                    break;

                if (ch != ',')
                    buffer.Append(ch);
            }

            // Handles a list without a closing ']': for 'a,b' the final 'b' is yielded here.
            if (buffer.Length != 0)
            {
                var val = buffer.ToString().Trim();
                if (!string.IsNullOrEmpty(val))
                    yield return val;
            }

        }

        /// <summary>
        /// Whitespace-only text counts as missing; any other value is returned trimmed.
        /// </summary>
        internal string GetAsString(string key, string defaultValue)
        {
            var val = Get(key) ?? "";

            return (StringExtension.IsNullOrTrimmedEmpty(val)) ? defaultValue : val.Trim();
        }

        /// <summary>
        /// True for a key that is present even with an empty value. ContainsValue also requires
        /// non-whitespace text.
        /// </summary>
        internal bool ContainsKey(string key)
        {
            return (Get(key) != null);
        }

        internal bool ContainsValue(string key)
        {
            return (!StringExtension.IsNullOrTrimmedEmpty(Get(key) ?? ""));
        }

        internal int GetAsInteger(string key, int defaultValue)
        {
            var val = Get(key) ?? "";

            if (StringExtension.IsNullOrTrimmedEmpty(val))
                return defaultValue;
            try
            {
                // Non-numeric or out-of-range text such as '3000000000' throws inside int.Parse
                // and yields defaultValue.
                return int.Parse(val.Trim());
            }
            catch { }

            return defaultValue;
        }

        internal long GetAsLong(string key, long defaultValue)
        {
            var val = Get(key) ?? "";

            if (StringExtension.IsNullOrTrimmedEmpty(val))
                return defaultValue;

            try
            {
                // Same rules as GetAsInteger over the long range.
                return long.Parse(val.Trim());
            }
            catch { }

            return defaultValue;
        }

        internal string Get(string key, string defaultValue)
        {
            return getProperty(key, defaultValue);
        }



        internal class Key
        {
            public const string Enable = "enable";
            public const string AgentPool = "agent_pool";
        }

        /// <summary>
        /// _nameValues holds the last value of each ordinary key; _multiNameValues holds every
        /// value of each multi-value key. No key is stored in both.
        /// </summary>
        private readonly Dictionary<string, string> _nameValues = new Dictionary<string, string>();
        private readonly Dictionary<string, List<string>> _multiNameValues = new Dictionary<string, List<string>>();

        internal Dictionary<string, string>.KeyCollection Keys
        {
            get
            {
                return _nameValues.Keys;
            }
        }

        /// <summary>
        /// Empties only the single-value dictionary; lists in _multiNameValues remain.
        /// </summary>
        internal void Clear()
        {
            _nameValues.Clear();
        }
    }

    public static class StringExtension
    {
        public static bool IsNullOrTrimmedEmpty(string text)
        {
            // Whitespace-only text counts as empty.
            return (text == null || text.Trim().Equals(string.Empty));
        }
    }
}
