/*
 * Counts AppDomain unloads in the ARIES_RECYCLED environment variable and lets worker loops sleep
 * while watching for that unload. The static constructor hooks DomainUnload and creates a
 * manual-reset event. The handler bumps the counter first, then signals the event, which
 * ExitOrSleep waits on.
 */
using System;
using System.Security;
using System.Threading;
using IOPath = System.IO.Path;

namespace aries.@extension;

/// <summary>
///     AppDomain 监控。
///     <para>在其中，Recyle 时写入环境变量</para>
/// </summary>
[SecuritySafeCritical]
public class AppDomainMonitor
{
    /// <summary>
    /// Stays null if the static constructor failed, so ExitEvent may return null.
    /// </summary>
    private static readonly EventWaitHandle _ewh;

    /// <summary>
    ///     获取用以通知 AppDomain Unload 的 <see cref="System.Threading.EventWaitHandle" /> 对象。
    /// </summary>
    public static EventWaitHandle ExitEvent => _ewh;

    [SecuritySafeCritical]
    static AppDomainMonitor()
    {
        try
        {
            // 每次 AppDomain Recycle，都会触发 UnloadDomain 事件。
            AppDomain.CurrentDomain.DomainUnload += CurrentDomain_DomainUnload;
            // If this throws, _ewh stays null and ExitOrSleep falls back to plain sleeping.
            _ewh = new EventWaitHandle(false, EventResetMode.ManualReset);
        }
        catch
        {
        } // 宿主可能不允许扩展类访问，故此处使用空捕捉。
    }

    [SecuritySafeCritical]
    private static void CurrentDomain_DomainUnload(object sender, EventArgs e)
    {
        IncrementAppRecycleCount();
        // set() 发生在最后，以不影响 IncrementAppRecyleCount() 运行。后续代码在其它线程运行。
        if (_ewh == null) return;
        _ewh.Set();
    }

    /// <summary>
    ///     执行线程等待通知，或等待指定的间隔时间。
    /// </summary>
    /// <param name="milliseconds">如果＜0，则立即返回 false。</param>
    /// <returns>返回是否收到了 Exit 通知。</returns>
    public static bool ExitOrSleep(int milliseconds)
    {
        if (milliseconds < 0) return false;
        if (_ewh == null)
        {
            Thread.Sleep(milliseconds);
            return false;
        }

        // The event is manual-reset, so once set it stays signaled and every later call returns
        // true at once.
        return _ewh.WaitOne(milliseconds, false);
    }

    private static void IncrementAppRecycleCount()
    {
        var k = "ARIES_RECYCLED";
        var v = EnvironmentIndirect.GetEnvironmentVariable(k);
        if (string.IsNullOrEmpty(v))
        {
            EnvironmentIndirect.SetEnvironmentVariable(k, "1");
        }
        else
        {
            // A value that does not parse as an integer is left unchanged.
            if (int.TryParse(v, out var n)) EnvironmentIndirect.SetEnvironmentVariable(k, (n + 1).ToString());
        }
    }
}
