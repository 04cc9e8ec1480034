/*
 * Computes CPU usage percentages. On Windows it samples system idle, user and kernel times and
 * this process's own times through native calls, converts them to milliseconds and reports the
 * change since the previous sample. The first Windows call only stores a baseline and returns 0.
 * On other platforms it copies SystemCoreCpu.CurrentCpuPercent into detail, returns the sum of
 * slots 1 to 3 and leaves processUsage at 0. The process handle opened in the constructor is held
 * until Dispose closes it.
 */
using System;
using aries.Base;
using aries.control;
using aries.extension;

namespace aries.runtime.recorder
{
    /// <summary>
    /// CPU使用率
    /// </summary>
    public sealed class ProcStatCpu : IDisposable
    {
        public const int DETAIL_LEN = 4;

        nint _processHandle;
        long[] _sysOldCpuDetail;
        long _procOldCpuDetail = 0;

        bool _disposed = false;

        public ProcStatCpu()
        {
            if (ProfilerInterop.IsWindowsPlatform)
            {
                // The handle is opened only on Windows, with query-information rights; on other
                // platforms it stays zero.
                this._processHandle = SafeNativeMethod.OpenProcess(ProcessAccessRights.PROCESS_QUERY_INFORMATION, false, InterceptionIndirect.ProcessId);
            }
        }

        /// <summary>
        /// Any exception from sampling gives 0 for both the system and process usage.
        /// </summary>
        public float getSystemCPU(float[] detail, out float processUsage)
        {
            try
            {
                return GetSystemTime(detail, out processUsage);
            }
            catch (Exception)
            {
                processUsage = 0;
                return 0;
            }
        }

        float GetSystemTime(float[] detail, out float processUsage)
        {
            processUsage = 0;
            bool infoSuccess = false;
            bool procSuccess = false;

            FILETIME idleTime;
            FILETIME sysKernelTime;
            FILETIME sysUserTime;
            FILETIME createTime;
            FILETIME exitTime;
            FILETIME procKernelTime;
            FILETIME procUserTime;

            if (ProfilerInterop.IsWindowsPlatform)
            {
                infoSuccess = SafeNativeMethod.GetSystemTimes( out idleTime ,out sysKernelTime , out sysUserTime );
                procSuccess = SafeNativeMethod.GetProcessTimes(_processHandle, out createTime, out exitTime, out procKernelTime, out procUserTime);
            }
            else
            {
                float[] cpu = SystemCoreCpu.CurrentCpuPercent;
                if (cpu == null)
                    return 0;

                // Copies detail.Length values, so cpu must be at least that long. Otherwise
                // Array.Copy throws and getSystemCPU returns 0.
                Array.Copy(cpu, 0, detail, 0, detail.Length);

                // ここはシステム全体の値
                return detail[1] + detail[2] + detail[3];
            }

            if (!infoSuccess || !procSuccess)
            {
                return 0.0f;
            }

            long[] cur = new long[4];
            // FILETIME counts 100-ns units, so dividing by 10000 gives milliseconds; for example,
            // 50,000,000 becomes 5000 ms.
            cur[0] = (long) Time2Ulong(idleTime) / 10000;
            cur[2] = (long) Time2Ulong(sysUserTime) / 10000;
            cur[3] = (long) Time2Ulong(sysKernelTime) / 10000;
            long curProc = (long)(Time2Ulong(procUserTime) + Time2Ulong(procKernelTime)) / 10000;
            if (cur[3] < 0)
                cur[3] = 0;
            
            if (this._sysOldCpuDetail == null)
            {
                this._sysOldCpuDetail = cur;
                this._procOldCpuDetail = curProc;
                return 0.0f;
            }

            long[] delta = new long[4];
            
            // 前回の値との差分
            delta[0] = cur[0] - this._sysOldCpuDetail[0];
            delta[2] = cur[2] - this._sysOldCpuDetail[2];
            delta[3] = cur[3] - this._sysOldCpuDetail[3];
            // The kernel time from GetSystemTimes includes idle time, so the idle delta is
            // subtracted to leave busy kernel time.
            delta[3] = delta[3] - delta[0];
            long procDelta = curProc - this._procOldCpuDetail;

            // The current sample becomes the baseline for the next call.
            this._sysOldCpuDetail = cur;
            this._procOldCpuDetail = curProc;


            // Example: idle 600, user 300 and busy kernel 100 give sum2 = 1000, so detail[2] = 30,
            // detail[3] = 10 and the result is 40. A process delta of 50 gives 5. If sum2 is 0,
            // the double division yields NaN or infinity instead of throwing.
            long sum2 = delta[0] + delta[2] + delta[3]; 
            detail[2] = (float)(delta[2] * 100.0 / sum2);
            detail[3] = (float)(delta[3] * 100.0 / sum2);
            processUsage = (float) (procDelta * 100.0 / sum2);
            return detail[2] + detail[3];
        }

        /// <summary>FILETIME構造体をulonthへ変換</summary>
        /// <param name="time">FILETIME構造体</param>
        /// <returns>ulonth本体</returns>
        public static ulong Time2Ulong(FILETIME time)
        {
            // Joins the high and low 32-bit halves into one 64-bit count.
            ulong n = (ulong)time.dwHighDateTime;
            n = n << 32;
            n += (ulong) time.dwLowDateTime;
            return n;
        }

        public void Dispose()
        {
            // Repeated calls do nothing. The handle is closed at most once and then set to zero.
            if (this._disposed)
            {
                return;
            }
            if (this._processHandle != IntPtr.Zero)
            {
                SafeNativeMethod.CloseHandle(this._processHandle);
                this._processHandle = IntPtr.Zero;
            }
            this._disposed = true;
        }
    }
}
