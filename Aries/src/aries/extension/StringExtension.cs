using System.Text;
using static System.Text.Encoding;

namespace aries.@extension;

/// <summary>
///     字符串扩展。
/// </summary>
public static class StringExtension
{
    /// <summary>
    ///     <list type="list">
    ///         <listheader>
    ///             <term> 从头移除字符串</term>
    ///             <description>例如：输入("../api/test.jpg","../api/")，将返回"test.jpg"。</description>
    ///         </listheader>
    ///     </list>
    /// </summary>
    /// <param name="txt">原始字符串</param>
    /// <param name="trim">需要移除的字符串</param>
    /// <returns></returns>
    public static string TrimStartText(string txt, string trim)
    {
        // Null or empty input and a trim longer than the text come back unchanged, so null passes
        // through as null.
        if (string.IsNullOrEmpty(txt) || string.IsNullOrEmpty(trim) || txt.Length < trim.Length)
            return txt;
        // IndexOf scans the whole string with culture-sensitive comparison; only a match at
        // position 0 counts, so ("a../x","../") returns the input.
        var index = txt.IndexOf(trim);
        if (index != 0) return txt;
        return txt.Substring(index + trim.Length);
    }

    /// <summary>
    ///     从原始字符串中移除其结尾的所有字符串。
    /// </summary>
    /// <param name="txt">原始字符串。</param>
    /// <param name="trim">要移除的字符串。</param>
    /// <returns>如果原始字符串的结尾包含该字符串则返回移除后的字符串，否则返回原字符串。</returns>
    public static string TrimEndText(string txt, string trim)
    {
        if (string.IsNullOrEmpty(txt) || string.IsNullOrEmpty(trim) || txt.Length < trim.Length)
            return txt;
        // Only the last occurrence can sit at the end; ("a.jpg.jpg",".jpg") yields "a.jpg",
        // removing one copy.
        var index = txt.LastIndexOf(trim);
        if (index == -1 || index + trim.Length != txt.Length)
            return txt;

        return txt.Substring(0, index);
    }


    /// <summary>
    ///     指定从零开始的一个索引或一个起始索引和子串的长度。
    /// </summary>
    /// <param name="txt">目标字符串</param>
    /// <param name="startIndex">开始索引</param>
    /// <param name="length">子字符串的长度。</param>
    /// <returns></returns>
    public static string substring(this string txt, int startIndex, int length = -1)
    {
        // startIndex equal to the length is allowed and yields an empty result; beyond it returns
        // "" instead of throwing.
        if (string.IsNullOrEmpty(txt) || startIndex > txt.Length) return "";

        if (startIndex < 0) startIndex = 0;
        // The default -1 means "to the end"; any other negative length returns "".
        if (length == -1) length = txt.Length - startIndex;
        if (length < 0) return "";

        var len = txt.Length - startIndex;
        // A length running past the end is clipped, so ("abc",1,10) gives "bc".
        if (len < length)
            return txt.Substring(startIndex);
        return txt.Substring(startIndex, length);
    }


    /// <summary>
    ///     如果 maxChar 大于等于 text 的长度，返回原字符串。
    ///     如果 maxChar 小于 texgt 的长度，返回字子串 maxChar 长度。
    /// </summary>
    /// <param name="text"></param>
    /// <param name="maxChar"></param>
    /// <returns></returns>
    public static string truncate(this string text, int maxChar)
    {
        if (string.IsNullOrEmpty(text)) return "";
        // A negative maxChar makes Substring throw here.
        if (text.Length > maxChar) return text.Substring(0, maxChar);

        return text;
    }

    /// <summary>
    ///     如果 maxChar 小于 text 的长度，返回字子串 maxChar 长度;否则，返回原字符串;
    /// </summary>
    /// <param name="text"></param>
    /// <param name="maxChar"></param>
    /// <returns></returns>
    public static string truncateWithEllipsis(this string text, int maxChar)
    {
        if (string.IsNullOrEmpty(text)) return "";
        // The suffix carries the original length, so ("abcdef",3) gives "abc...(6)" and the result
        // is longer than maxChar.
        if (text.Length > maxChar) return text.Substring(0, maxChar) + $"...({text.Length})";

        return text;
    }

    /// <summary>
    ///     指示 指定的字符串是是 Null、空还是 当 Trim() 后是空字符串。
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static bool IsNullOrTrimmedEmpty(this string text)
    {
        return text == null || text.Trim() == string.Empty;
    }

    /// <summary>
    ///     将规范的数值字符串表示形式转换为与其等效的 32 位有符号整数。
    /// </summary>
    /// <param name="txt"></param>
    /// <returns></returns>
    public static int ToInt32(this string txt)
    {
        // Null, unparsable and out-of-range text all map to 0, so 0 cannot tell failure from a
        // real zero.
        if (txt == null) return 0;
        if (int.TryParse(txt, out var i))
            return i;
        return 0;
    }

    /// <summary>
    ///     获取对象数组的字符串表示。如 { 1, 2, 3 } 的字符串表示为 "{ 1,2,3, }"。
    /// </summary>
    /// <param name="arr"></param>
    /// <returns></returns>
    public static string ArrayToString(object[] arr)
    {
        var result = new StringBuilder();
        result.Append("{ ");
        // Every element, the last included, gets a trailing comma; null elements append nothing,
        // giving "{ ,, }" for two nulls.
        if (arr != null)
            foreach (var o in arr)
                result.Append(o).Append(",");
        else
            result.Append("null");

        result.Append(" }");
        return result.ToString();
    }
}
