using System;

namespace aries.@extension
{
	public static class DbConnectionStringBuilderExtension
	{
		/// <summary>
		/// Cuts from the first case-insensitive "PASSWORD", or "PWD" if that is absent, through the
		/// next ';'. For example, "Server=a;Pwd=x;Db=b" gives "Server=a;Db=b". With no ';' after
		/// the key, everything from the key onward is dropped. Null or empty input gives an empty
		/// string.
		/// </summary>
		public static string RemovePassword(this string connectionString)
		{
			string result;
			if (string.IsNullOrEmpty(connectionString))
			{
				result = string.Empty;
			}
			else
			{
				string text = "PASSWORD";
				int num = connectionString.IndexOf(text, StringComparison.OrdinalIgnoreCase);
				if (num == -1)
				{
					text = "PWD";
					num = connectionString.IndexOf(text, StringComparison.OrdinalIgnoreCase);
				}
				if (num == -1)
				{
					result = connectionString;
				}
				else
				{
					int num2 = connectionString.IndexOf(';', num + text.Length);
					if (num2 == -1)
					{
						result = StringExtension.substring(connectionString, 0, num);
					}
					else
					{
						result = StringExtension.substring(connectionString, 0, num) + StringExtension.substring(connectionString, num2 + 1, -1);
					}
				}
			}
			return result;
		}

		private const string Password = "PASSWORD";

		private const string PWD = "PWD";
	}
}
