using aries.core;
using aries.control;

using aries.Base;

namespace aries.Base
{
	/// <summary>
	/// アプリケーションの実行途中から注入されたデータを参照可能とするために作成された実体。
	/// </summary>
	public class ConfigRegister
	{
		/// <summary>
		/// Only static lookups; no instances.
		/// </summary>
		private ConfigRegister()
		{
		}

		/// <summary>
		/// Retrieve value of the key, or null if not found
		/// </summary>
		/// <param name="key">Setting key</param>
		/// <returns>setting value or null</returns>
		public static string find(string key)
		{
			return find(key, null);
		}

		/// <summary>
		/// Retrieve value of the key, or defaultValue if not found
		/// </summary>
		/// <param name="key">Setting key</param>
		/// <param name="defaultValue">value to return in case that the no setting value found</param>
		/// <returns>setting value or defaultValue</returns>
		public static string find(string key, string defaultValue)
		{
			// An empty string counts as missing, so a key set to "" always yields defaultValue.
			string value = aries.control.AppConfig.Merged.GetText(key);
			if (string.IsNullOrEmpty(value))
			  return defaultValue;

			return value;
		}

		/// <summary>
		/// Retrieve the setting values in an array. return empty list if missing
		/// </summary>
		/// <param name="key">the setting key</param>
		/// <returns>setting values in an array or empty array</returns>
		public static string[] findList(string key)
		{
			return findList(key, new string[] {});
		}

	    public static string[] findList(string key, string[] defaultValue)
	    {
			string[] list = aries.control.AppConfig.Merged.GetTextArray(key);
			// An empty array yields defaultValue; the one-argument overload passes a new empty
			// array on each call.
			if (list.Length == 0)
			  return defaultValue;

	      return list;
	    }

	}
}
