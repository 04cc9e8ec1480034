/*
 * Holds configuration parsed from a comma-separated list of key:value pairs, renders it back as
 * text, and compares instances by content. InitializeFromString rebuilds the dictionary and drops
 * the cached text, so the next ToString recomputes it. Equals and GetHashCode read only the
 * dictionary, so two instances with the same pairs in any order are equal and hash alike.
 */
using System;
using System.Collections.Generic;
using System.Text;
using aries.@extension;

namespace aries.config
{
    public class ConfigStringDictionary
    {
        readonly private Dictionary<string, string> _dict = new Dictionary<string, string>();

        private string _text = "";

        #region manipulation
        /// <summary>
        /// Returns null for a null or empty key as well as for a key that isn't stored; Equals
        /// relies on this lookup.
        /// </summary>
        public string GetValue(string key)
        {
            String val;
            if (!String.IsNullOrEmpty(key) && _dict.TryGetValue(key, out val))
            {
                return val;
            }
            return null;
        }

        internal void InitializeFromString(string txt) {
            // Clearing the cached text here is what makes ToString rebuild from the new pairs.
            _text = "";
            _dict.Clear();
            if (!StringExtension.IsNullOrTrimmedEmpty(txt)) {
                try
                {
                    aries.@extension.StringTokenizer tokens = new aries.@extension.StringTokenizer(txt.Trim(), ",");
                    while (tokens.hasMoreTokens())
                    {
                        // Split with a count of 2 keeps later colons in the value, so "k:a:b"
                        // gives key "k" and value "a:b". The whole token is trimmed first but the
                        // key is not trimmed after the split, so "a : 1" gives key "a " with value
                        // "1".
                        string[] kv = tokens.nextToken().Trim().Split(new char[] { ':' }, 2);
                        // A token with no colon makes kv[1] throw, and the empty catch then ends
                        // parsing while keeping the pairs read so far. A repeated key keeps its
                        // last value.
                        _dict[kv[0]] = kv[1].Trim();
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        public override string ToString()
        {
            // The cached text is reused until InitializeFromString clears it. A dictionary with no
            // pairs renders as empty text and so is rebuilt on every call.
            if (!String.IsNullOrEmpty(_text))
            {
                return _text;
            }

            StringBuilder sb = new StringBuilder();
            foreach(KeyValuePair<string, string> kv in _dict)
            {
                sb.Append(kv.Key + ":" + kv.Value + ",");
            }
            // Cached; Equals and GetHashCode both use the dictionary contents, not this text.
            _text = sb.ToString().TrimEnd(',');
            return _text;
        }
        #endregion

        #region compare hash code
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (KeyValuePair<string, string> kv in _dict)
            {
                // Summing per-pair hashes makes the result independent of dictionary enumeration
                // order, which matches Equals ignoring order.
                hash += kv.Key.GetHashCode() ^ (kv.Value == null ? 0 : kv.Value.GetHashCode());
            }
            return hash;
        }

        public override bool Equals(object target) {
            ConfigStringDictionary T = target as ConfigStringDictionary;
            if (T == null) {
                return false;
            }
            int size = _dict.Count;
            if (size != T._dict.Count) {
                return false;
            }
            // Null means the key sets differ. Otherwise each key's values are compared, and string
            // != compares content.
            String[] keys = GetKeysIfSame(this._dict.Keys, T._dict.Keys);
            if (keys == null) {
                return false;
            }

            foreach(string k in keys)
            {
                if (GetValue(k) != T.GetValue(k))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Both key sets are copied into arrays of key1's size; Equals checks the counts first, so
        /// both copies fit.
        /// </summary>
        private static String[] GetKeysIfSame(Dictionary<string, string>.KeyCollection key1, Dictionary<string, string>.KeyCollection key2) {
            int size = key1.Count;
            String[] a1 = new String[size];
            String[] a2 = new String[size];
            key1.CopyTo(a1, 0);
            key2.CopyTo(a2, 0);
            if (ArrayExtension.ArrayEqualsInAnySequence(a1, a2)) {
                return a1;
            } else {
                return null;
            }
        }
        #endregion
    }
}
