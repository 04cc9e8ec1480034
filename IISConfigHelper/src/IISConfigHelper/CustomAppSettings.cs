/*
 * Reads boolean switches from the application's appSettings, and each property falls back to false
 * when its key is absent or invalid.
 */
using System.Configuration;

namespace IISConfigHelper
{
    public static class CustomAppSettings
    {
        public static bool IsDebug
        {
            get
            {
                return ReadAsBool("IsDebug", false);
            }
        }

        public static bool ShowDialog
        {
            get
            {
                return ReadAsBool("ShowDialog", false);
            }
        }

        public static bool ListAllWebApp
        {
            get
            {
                return ReadAsBool("ListAllWebApp", false);
            }
        }

        /// <summary>
        /// Returns defaultValue when the key is missing, empty or not accepted by bool.TryParse.
        /// For example, "True" or "false" parse in any case, while "1" or "yes" give the default.
        /// </summary>
        public static bool ReadAsBool(string key, bool defaultValue)
        {
            string result = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(result))
            {
                return defaultValue;
            }
            bool returnValue = false;
            if (bool.TryParse(result, out returnValue))
            {
                return returnValue;
            }
            else
            {
                return defaultValue;
            }
        }
    }
}
