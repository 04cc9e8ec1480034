/*
 * Computes system and process CPU usage percentages. On Windows it samples cumulative system and
 * process times through native calls and keeps the previous sample. The difference between samples
 * becomes percentages written into the caller's detail array. On other platforms it copies
 * percentages already computed by SystemCoreCpu. The first Windows call only stores a baseline and
 * returns 0, so meaningful values start from the second call. getSystemCPU wraps the computation
 * so any failure reads as 0 usage.
 */
using System;
using System.Runtime.InteropServices;
using aries.@extension;
using aries.Log;
using aries.Base;

namespace aries.runtime.recorder
{
    public sealed partial class ProcStatCpu:IDisposable
    {
        public const int DETAIL_LEN = 4;
        private IntPtr _processHandle;
        long[] _sysOldCpuDetail;
        long _procOldCpuDetail;
        public ProcStatCpu() 
        {
            // The process handle is only opened on Windows; elsewhere it stays zero and is not
            // used.
            if (ProfilerInterop.IsWindowsPlatform)
            {
                this._processHandle = SafeNativeMethod.OpenProcess(ProcessAccessRights.PROCESS_QUERY_INFORMATION, false, InterceptionIndirect.ProcessId);
            }
        }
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
        private float GetSystemTime(float[] detail, out float processUsage)
        {
            processUsage = 0;
            bool gotSystemTime = false, gotProcessTime = false;
            FILETIME idle, kernel, user;
            FILETIME ktime, utime;

            if (ProfilerInterop.IsWindowsPlatform)
            {
                gotSystemTime = SafeNativeMethod.GetSystemTimes(out idle, out kernel, out user);
                FILETIME creation, exit;
                gotProcessTime = SafeNativeMethod.GetProcessTimes(this._processHandle, out creation, out exit, out ktime, out utime);
            }
            else
            {
                float[] cpu_usage_buckets = SystemCoreCpu.CurrentCpuPercent;
                if (cpu_usage_buckets == null) return 0.0F;
                // Copies detail.Length entries, so the source array must be at least that long;
                // the total is system plus user plus nice.
                Array.Copy(cpu_usage_buckets, 0, detail, 0, detail.Length);
                return detail[(int)DETAIL_IDX.A_SYS] + detail[(int)DETAIL_IDX.B_USR] + detail[(int)DETAIL_IDX.C_NIC];
            }

            if (!gotSystemTime || !gotProcessTime) return 0.0F;
            long[] newdetail = new long[DETAIL_LEN];
            // FILETIME counts 100-nanosecond units, so dividing by 10000 gives milliseconds.
            newdetail[(int)DETAIL_IDX.S_IDLE] = (long)Time2Ulong(idle) / 10000;
            newdetail[(int)DETAIL_IDX.A_SYS] = (long)Time2Ulong(kernel) / 10000;
            newdetail[(int)DETAIL_IDX.C_NIC] = 0;
            newdetail[(int)DETAIL_IDX.B_USR] = (long)Time2Ulong(user) / 10000;
            long procCpu = (long)(Time2Ulong(ktime) + Time2Ulong(utime)) / 10000;
            if (newdetail[(int)DETAIL_IDX.A_SYS] < 0) newdetail[(int)DETAIL_IDX.A_SYS] = 0;

            if (this._sysOldCpuDetail == null)
            {
                this._sysOldCpuDetail = newdetail;
                this._procOldCpuDetail = procCpu;
                return 0.0F;
            }
            long[] rel = new long[DETAIL_LEN];
            rel[(int)DETAIL_IDX.S_IDLE] = newdetail[(int)DETAIL_IDX.S_IDLE] - this._sysOldCpuDetail[(int)DETAIL_IDX.S_IDLE];
            rel[(int)DETAIL_IDX.A_SYS] = newdetail[(int)DETAIL_IDX.A_SYS] - this._sysOldCpuDetail[(int)DETAIL_IDX.A_SYS];
            rel[(int)DETAIL_IDX.B_USR] = newdetail[(int)DETAIL_IDX.B_USR] - this._sysOldCpuDetail[(int)DETAIL_IDX.B_USR];
            // Kernel time from GetSystemTimes includes idle time, so subtracting idle leaves busy
            // kernel time.
            rel[(int)DETAIL_IDX.A_SYS] -= rel[(int)DETAIL_IDX.S_IDLE]; // correction
            long procUsg = procCpu - this._procOldCpuDetail;

            this._sysOldCpuDetail = newdetail;
            this._procOldCpuDetail = procCpu;
            // Worked example: idle 600, kernel 800 and user 200 ms since the last sample give
            // system 200 and a total of 1000, so user is 20%, system is 20% and the return value
            // is 40; a process delta of 100 ms gives processUsage 10.
            long busyPatch = rel[(int)DETAIL_IDX.S_IDLE] + rel[(int)DETAIL_IDX.B_USR] + rel[(int)DETAIL_IDX.A_SYS];
            detail[(int)DETAIL_IDX.B_USR] = (float)((rel[(int)DETAIL_IDX.B_USR] * 100.0) / busyPatch);
            detail[(int)DETAIL_IDX.A_SYS] = (float)((rel[(int)DETAIL_IDX.A_SYS] * 100.0) / busyPatch);
            processUsage = (float)((procUsg * 100.0) / busyPatch);
            return detail[(int)DETAIL_IDX.B_USR] + detail[(int)DETAIL_IDX.A_SYS];
        }
        public static ulong Time2Ulong(FILETIME time)
        {
            // Joins the high and low 32-bit halves into the full 64-bit count.
            return unchecked(((ulong)time.dwHighDateTime << 32) + time.dwLowDateTime);
        }
        private bool _disposed;
    }
}
