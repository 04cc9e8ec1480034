using System;
using System.Runtime.InteropServices;
using System.Security;
using static System.IntPtr;

namespace aries.@extension;

/// <summary>
///     Unicode 字符串的基地址类型。
/// </summary>
public struct UNICODE_STRING
{
    /// <summary>
    ///     按 Byte 计算的长度。
    /// </summary>
    public ushort Length;

    /// <summary>
    ///     按 Byte 计算的最大长度。
    /// </summary>
    public ushort MaximumLength;

    /// <summary>
    ///     指向字符串基地址的指针。
    /// </summary>
    public nint Buffer;

    /// <summary>
    ///     获取字符串。
    /// </summary>
    /// <returns></returns>
    [SecuritySafeCritical]
    public string GetText()
    {
        // A zero MaximumLength is treated as empty even if Length is set.
        if (Buffer == Zero || MaximumLength == 0) return "";
        // Length counts bytes and UTF-16 characters are two bytes each, so 10 bytes read 5
        // characters; an odd byte is dropped.
        return Marshal.PtrToStringUni(Buffer, Length / 2);
    }
}

/// <summary>
///     定义进程的系统句柄返回信息的结构体。
/// </summary>
public struct SYSTEM_HANDLE_INFORMATION_EX
{
    /// <summary>
    ///     返回句柄的数量。
    /// </summary>
    public nint HandleCount;

    /// <summary>
    ///     保留项目备用。
    /// </summary>
    public nint Reserved;

    /// <summary>
    ///     系统句柄信息结构。
    /// </summary>
    public _SYSTEM_HANDLE_TABLE_ENTRY_INFO_EX Handles;

    /// <summary>
    ///     获取句柄数量。
    /// </summary>
    public int NumberOfHandles => ((IntPtr)HandleCount).ToInt32();
}
