/*
 * Every five seconds samples machine physical memory through GlobalMemoryStatusEx, plus this
 * process's working set and private bytes, and writes usage figures into the shared realtime
 * record. Totals and private bytes are also kept in static fields that other recorders read,
 * HeapUsage among them. Those fields are 0 until the first process call.
 */
using System;
using System.Diagnostics;
using System.Security;
using aries.Base;
using aries.control;
using aries.extension;
using aries.lang.record;

namespace aries.runtime.recorder
{
    [SecuritySafeCritical]
    public class SysMem : IPerformanceRecorder
    {
        private static float _sysmemPhysicalMemory_used;
        private static float _systemPhysicalMemory;
        /// <summary>
        /// Reused status buffer, initialized in prepare and refreshed by every
        /// GetWindowsMemoryUsageInfo call.
        /// </summary>
        private MEMORYSTATUSEX _memoryStatus;
        private static long _privateMBytes;
        public static float SysmemPhysicalMemoryUsed
        {
            get { return _sysmemPhysicalMemory_used; }
        }
        public static float SysmemPhysicalMemory
        {
            get { return _systemPhysicalMemory; }
        }
        public static long PrivateMBytes
        {
            get { return _privateMBytes; }
        }
        [SecuritySafeCritical]
        public Boolean prepare()
        {
            _memoryStatus.Initialize();
            SafeNativeMethod.GlobalMemoryStatusEx(ref _memoryStatus);
            return true;
        }

        private void GetWindowsMemoryUsageInfo(out UInt64 totalMemory, out UInt64 availableMemory)
        {
            SafeNativeMethod.GlobalMemoryStatusEx(ref _memoryStatus);

            availableMemory = _memoryStatus.ullAvailPhys;
            totalMemory = _memoryStatus.ullTotalPhys;
        }

        public void reset()
        {
        }
        [SecuritySafeCritical]
        public void process(long now, RealtimeObjectRecord rtData)
        {
            ulong availableMemory;
            ulong totalMemory;
            GetWindowsMemoryUsageInfo(out totalMemory, out availableMemory);

            // Bytes become whole megabytes by integer division before any float cast.
            var freePhysicalMBytes = (long) (availableMemory / 1024 / 1024);
            _systemPhysicalMemory = (float)(totalMemory / 1048576);
            // Percent used: 16384 MB total with 4096 MB free gives 75; negative results are raised
            // to 0.
            var physical_used = (float) (100d * (_systemPhysicalMemory - freePhysicalMBytes) / _systemPhysicalMemory);
            if (physical_used < 0)
            {
                physical_used = 0;
            }
            // Used megabytes, truncated to an integer and stored as a float: 12288 in the same
            // example.
            _sysmemPhysicalMemory_used = (int)(_systemPhysicalMemory - freePhysicalMBytes);

            var workingSet = 0;
            // The Process object is disposed once both sizes are read.
            using (var process = Process.GetCurrentProcess())
            {
                workingSet = (int) (process.WorkingSet64/1048576);
                _privateMBytes = process.PrivateMemorySize64/1048576 ;
            }
            if (ConfValue.s_recorder_SysMemDebug)
            {
                Console.WriteLine($"[SysMe] {physical_used}, {_sysmemPhysicalMemory_used}, {workingSet}");
            }
            rtData.@set(RealtimeRecordType.SYSMEM_PHYSICAL_MEMORY_USED_PCT, physical_used );
            rtData.@set(RealtimeRecordType.SYSMEM_PHYSICAL_MEMORY_USED, _sysmemPhysicalMemory_used);
            rtData.@set(RealtimeRecordType.WORKING_SET_SIZE_MB, workingSet);
        }

        public int interval()
        {
            return 5;
        }
    }
}
