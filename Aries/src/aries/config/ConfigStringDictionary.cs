/*
 * Parses text such as "a:1, b:2" into string pairs and serves lookups by key. Keys are matched
 * with the comparer passed to the constructor. ToString rebuilds the text from the pairs and
 * caches it until the next InitializeFromString. Equals and GetHashCode compare by content
 * regardless of order, so two instances built from the same pairs listed differently are equal and
 * hash alike.
 */
using System;
using System.Collections.Generic;
using System.Text;
using aries.@extension;

namespace aries.config
{
    public class ConfigStringDictionary
    {
        public ConfigStringDictionary()
        {
        }

        /// <summary>
        /// Keys are compared with the given comparer; the pairs are parsed from text.
        /// </summary>
        public ConfigStringDictionary(IEqualityComparer<string> comparer, string text)
        {
            _dict = new Dictionary<string, string>(comparer);
            InitializeFromString(text);
        }

        internal void InitializeFromString(string txt)
        {
            // The cached text is cleared along with the pairs, so the next ToString rebuilds it
            // from what this call parses.
            _text = "";
            _dict.Clear();

            if (!txt.IsNullOrTrimmedEmpty())
            {
                try
                {
                    var stk = new StringTokenizer(txt.Trim(), ",");
                    while (stk.hasMoreTokens())
                    {
                        string[] kvp = stk.nextToken().Trim().Split(new[] { ':' }, 2);
                        _dict[kvp[0]] = kvp[1].Trim();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public string GetValue(string key)
        {
            if (!string.IsNullOrEmpty(key) && _dict.TryGetValue(key, out string v))
            {
                return v;
            }
            return null;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(_text))
            {
                return _text;
            }

            var sb = new StringBuilder();
            foreach (KeyValuePair<string, string> item in _dict)
            {
                sb.Append($"{item.Key}:{item.Value},");
            }

            // Once built, _text is returned as is on later calls. It stays until
            // InitializeFromString resets it.
            _text = sb.ToString().TrimEnd(',');

            return _text;
        }

        /// <summary>
        /// Terms are summed, so the order of enumeration has no effect. For example, pairs
        /// (a,1),(b,2) hash the same in either order. unchecked lets the sum wrap on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (KeyValuePair<string, string> item in _dict)
            {
                hash = unchecked(hash + item.Key.GetHashCode() * 31 + item.Value.GetHashCode());
            }
            return hash;
        }

        public override bool Equals(object target)
        {
            var obj = target as ConfigStringDictionary;
            if (obj == null)
            {
                return false;
            }

            var count1 = _dict.Count;
            var count2 = obj._dict.Count;

            if (count1 != count2)
            {
                return false;
            }

            // After the counts match, GetKeysIfSame returns null unless ArrayEqualsInAnySequence
            // accepts both key sets. The values are then compared key by key with ordinal string
            // inequality.
            var keys = GetKeysIfSame(_dict.Keys, obj._dict.Keys);
            if (keys == null) return false;

            foreach (var k1 in keys)
            {
                if (GetValue(k1) != obj.GetValue(k1))
                {
                    return false;
                }
            }

            return true;
        }

        private readonly Dictionary<string, string> _dict = new Dictionary<string, string>();
        private string _text = "";

        /// <summary>
        /// The callers check first that both collections have the same count, which sizes both
        /// arrays. The second CopyTo would throw if key2 were larger.
        /// </summary>
        private static string[] GetKeysIfSame(Dictionary<string, string>.KeyCollection key1, Dictionary<string, string>.KeyCollection key2)
        {
            var count = key1.Count;
            var keyArray1 = new string[count];
            var keyArray2 = new string[count];
            key1.CopyTo(keyArray1, 0);
            key2.CopyTo(keyArray2, 0);
            if (keyArray1.ArrayEqualsInAnySequence(keyArray2))
            {
                return keyArray1;
            }
            return null;
        }
    }
}
