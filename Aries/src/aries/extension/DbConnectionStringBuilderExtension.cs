/*
 * Removes the password entry from a connection string. It searches case-insensitively for
 * "PASSWORD", and for "PWD" only if that is absent. It then cuts from the key through the next
 * semicolon, so "Server=a;Pwd=x;Db=b" becomes "Server=a;Db=b". Only the first match is removed,
 * and null or empty input gives "".
 */
using System;

namespace aries.@extension
{
	public static class DbConnectionStringBuilderExtension
	{
		public static string RemovePassword(this string connectionString)
		{
			string result;
			if (string.IsNullOrEmpty(connectionString))
			{
				result = string.Empty;
			}
			else
			{
				string text = Password;
				int keyIndex = connectionString.IndexOf(text, StringComparison.OrdinalIgnoreCase);
				if (keyIndex == -1)
				{
					text = PWD;
					keyIndex = connectionString.IndexOf(text, StringComparison.OrdinalIgnoreCase);
				}
				if (keyIndex == -1)
				{
					result = connectionString;
				}
				else
				{
					int endIndex = connectionString.IndexOf(';', keyIndex + text.Length);
					if (endIndex == -1)
					{
						// With no semicolon after the key, everything from the key onward is
						// dropped.
						result = StringExtension.substring(connectionString, 0, keyIndex);
					}
					else
					{
						result = StringExtension.substring(connectionString, 0, keyIndex) + StringExtension.substring(connectionString, endIndex + 1, -1);
					}
				}
			}
			return result;
		}

		private const string Password = "PASSWORD";

		private const string PWD = "PWD";
	}
}
