using System.Collections.Generic;
using static System.Text.Encoding;

namespace aries.@extension;

/// <summary>
///     String 标记生成器。由于 StringTokenizer 被微软废弃，这里实现一个替代。
/// </summary>
public class StringTokenizer
{
    /// <summary>
    /// Holds only non-empty tokens, so runs of delimiters never produce empty tokens.
    /// </summary>
    private readonly string[] parts;
    private int i;

    /// <summary>
    ///     返回目标字符串的字符串标记。
    /// </summary>
    /// <param name="str"></param>
    public StringTokenizer(string str) : this(str, " ")
    {
    }

    /// <summary>
    ///     返回使用指定定界符的目标字符串的字符串标记生成器。
    /// </summary>
    /// <param name="str">需要标记的目标字符</param>
    /// <param name="delimiters">分隔符</param>
    public StringTokenizer(string str, string delimiters)
    {
        // Each character of delimiters is a separate separator, not one multi-character delimiter.
        var charSeparators = UTF8.GetChars(UTF8.GetBytes(delimiters));
        // Null str throws here.
        var arrParts = str.Split(charSeparators);
        var list = new List<string>();
        for (var i = 0; i < arrParts.Length; i++)
            if (arrParts[i] != "")
                list.Add(arrParts[i]);
        parts = list.ToArray();
    }

    /// <summary>
    ///     返回一个值，该值指示是否有更多可用于字符串标记生成器的标记。
    /// </summary>
    /// <returns></returns>
    public bool hasMoreTokens()
    {
        return i < parts.Length;
    }

    /// <summary>
    ///     返回字符串标记生成器的下一个标记。
    /// </summary>
    /// <returns></returns>
    public string nextToken()
    {
        // Throws IndexOutOfRangeException once hasMoreTokens() returns false; there is no reset.
        return parts[i++];
    }
}
