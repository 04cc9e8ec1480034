/*
 * Returns the current thread's CPU time from ProfilerInterop.getThreadCpuTime, or 0 without
 * calling it when profileCpu is false.
 */
namespace aries.runtime
{
    /// <summary>
    /// システムレベルを管理する
    /// </summary>
    public class SysPerf
    {
        /// <summary>
        /// スレッドのCPU使用時間を取得する<br/>
        /// Windowsはミリ秒<br/>
        /// <remark>通常はInterceptorで自動取得するが特殊な場合に使用する。</remark>
        /// </summary>
        /// <returns>CPUの使用時間</returns>
        public static long getCurrentThreadCPU(bool profileCpu)
        {
            if (profileCpu == false)
            {
                return 0;
            }
            return aries.extension.ProfilerInterop.getThreadCpuTime(profileCpu, 0);
        }
    }
}
