using System;
using System.Diagnostics;
using System.Security;

namespace aries.@extension;

/// <summary>
///     异常扩展。
/// </summary>
internal static class ExceptionExtension
{
    /// <summary>
    ///     异常打印。
    /// </summary>
    /// <param name="ex"></param>
    [Conditional("DEBUG")]
    internal static void PrintInterceptException(Exception ex)
    {
    }
}
