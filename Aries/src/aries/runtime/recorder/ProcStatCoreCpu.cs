/*
 * Reads per-core CPU time counters. On Windows the counters come from NtQuerySystemInformation,
 * written straight into an array that stays pinned for the object's lifetime so the native call
 * can use its address. On Linux they come from parsing /proc/stat. The core counts are read once
 * per process in the static constructor, and Dispose releases the pinned array.
 */
using aries.Base;
using aries.@extension;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace aries.runtime.recorder
{
    public sealed class ProcStatCoreCpu : IDisposable
    {
        GCHandle _pinnedCpuCoreInfo;
        private readonly IntPtr _pCpuCoreInfo;
        readonly int _coreInfoStructLength;
        readonly int _sizeOfCpuCoreInfo;
        private static readonly int _cpuCoreCount;
        private static readonly int _htCoreCount;
        public static int CpuCoreCount { get { return _cpuCoreCount; } }
        public static int HTCoreCount { get { return _htCoreCount; } }
        private readonly SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION[] _cpuCoreInfo;
        public SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION[] CpuCoreInfo { get { return _cpuCoreInfo; } }
        static ProcStatCoreCpu()
        {
            try
            {
                // If this throws, both counts remain 0 and instances get an empty buffer.
                CpuInfo.GetCoreCount(out _, out _cpuCoreCount, out _htCoreCount);
            }
            catch (Exception e)
            {
                LogImpl.TraceOutput("ProcStatCpu cctor: " + e.ToString());
            }
        }
        public ProcStatCoreCpu()
        {
            this._coreInfoStructLength = Marshal.SizeOf(typeof(SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION));
            this._sizeOfCpuCoreInfo = this._coreInfoStructLength * _htCoreCount;
            this._cpuCoreInfo = new SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION[_htCoreCount];

            // Pinning keeps the array from moving so the stored address stays valid until Dispose
            // frees the handle.
            this._pinnedCpuCoreInfo = GCHandle.Alloc(this._cpuCoreInfo, GCHandleType.Pinned);
            this._pCpuCoreInfo = this._pinnedCpuCoreInfo.AddrOfPinnedObject();
        }
        public CpuUsageInfo[] GetLinuxCoreCpuUsageInfo()
        {
            // One extra slot because /proc/stat starts with the aggregate cpu line before the
            // per-core lines.
            var coreCount = Environment.ProcessorCount + 1;
			var cpuUsages = new CpuUsageInfo[coreCount];
            int index = 0;
            string[] lines = File.ReadAllLines("/proc/stat");
            foreach (var e in lines)
            {
                if (index >= coreCount) break;
                if (CpuUsageInfo.TryParse(e, out var info))
                {
                    cpuUsages[index] = info;
                }
                // The index advances on every line, so a line that fails to parse leaves its slot
                // null.
                ++index;
            }
			return cpuUsages;
		}
        public SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION[] GetWindowsCoreCpuUsageInfo()
        {
            NT_STATUS result = NT_STATUS.STATUS_UNSUCCESSFUL;
            int returnLength;

            if (ProfilerInterop.IsWindowsPlatform)
            {
                result = SafeNativeMethod.NtQuerySystemInformation(
                    SYSTEM_INFORMATION_CLASS.SystemProcessorPerformanceInformation,
                    this._pCpuCoreInfo, this._sizeOfCpuCoreInfo, out returnLength);
            }
            else
            {
                result = NT_STATUS.STATUS_UNSUCCESSFUL;
                return null;
            }

            // Returns the same array on every success, overwritten by each call; a partial struct
            // length or a nonzero status yields null.
            if (returnLength % _coreInfoStructLength != 0) return null;
            if (result != 0) return null;
            return this._cpuCoreInfo;
        }

		private bool _disposed;
        public void Dispose()
        {
            // Repeated calls do nothing; the handle is freed at most once.
            if (this._disposed) return;
            if (this._pinnedCpuCoreInfo.IsAllocated)
            {
                this._pinnedCpuCoreInfo.Free();
            }
            this._disposed = true;
        }
    }
}
