/*
 * Static lookups into the merged application configuration that hand back a caller-supplied
 * default whenever a key yields no usable value.
 */
using conf = aries.control.AppConfig;

namespace aries.Base
{
    public class ConfigRegister
    {
        private ConfigRegister()
        {
        }

        public static string find(string key)
        {
            return find(key, null);
        }

        /// <summary>
        /// An empty string counts the same as a missing value, so both return defaultValue, which
        /// is null when the one-argument overload is used.
        /// </summary>
        public static string find(string key, string defaultValue)
        {
            string retVal = conf.Merged.GetText(key);
            if (string.IsNullOrEmpty(retVal))
            {
                return defaultValue;
            }
            return retVal;
        }

        public static string[] findList(string key)
        {
            return findList(key, new string[0]);
        }

        /// <summary>
        /// A zero-length result returns defaultValue; the one-argument overload supplies a fresh
        /// empty array.
        /// </summary>
        public static string[] findList(string key, string[] defaultValue)
        {
            string[] retVal = conf.Merged.GetTextArray(key);
            if (retVal.Length == 0)
            {
                return defaultValue;
            }

            return retVal;
        }

    }

}
