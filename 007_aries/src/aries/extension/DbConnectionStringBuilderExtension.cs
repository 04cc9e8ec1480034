/*
 * Removes the password entry from a database connection string by plain text search, without
 * parsing it. It looks for PASSWORD first and falls back to PWD, both matched case-insensitively.
 * It then cuts from that key through the next semicolon.
 */
using System;
using System.Data.Common;

namespace aries.@extension;

public class DbConnectionStringBuilderExtension
{
    #region Static methods
    private const string Password = "PASSWORD";
    private const string PWD = "PWD";

    /// <summary>
    /// connectionString에서 password 부분을 삭제하여 리턴함.
    /// </summary>
    /// <param name="connectionString">database 연결 문자열</param>
    /// <returns>database 연결 문자열 중 password 부분을 제거한 문자열</returns>
    public static string RemovePassword(string connectionString)
    {
        if (string.IsNullOrEmpty(connectionString))
        {
            return string.Empty;
        }

        string passwordKey = Password;
        // For "Server=a;Password=x;Db=b" the key is found at 9 and the next semicolon at 19, so
        // the result is "Server=a;" + "Db=b".
        int iFirstPosition = connectionString.IndexOf(passwordKey, StringComparison.OrdinalIgnoreCase);

        if (iFirstPosition == -1)
        {
            passwordKey = PWD;
            iFirstPosition = connectionString.IndexOf(passwordKey, StringComparison.OrdinalIgnoreCase);
        }

        if (iFirstPosition == -1)
        {
            return connectionString;
        }

        int iLastPosition = connectionString.IndexOf(';', iFirstPosition + passwordKey.Length);

        // With no semicolon after the key, everything from the key onward is dropped:
        // "Server=a;Pwd=x" becomes "Server=a;".
        if (iLastPosition == -1)
        {
            return connectionString.substring(0, iFirstPosition);
        }
        else
        {
            return connectionString.substring(0, iFirstPosition) + connectionString.substring(iLastPosition + 1);
        }
    }
    #endregion
}
