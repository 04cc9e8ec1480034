/*
 * Samples physical memory use for the whole machine and the working set of this process every 5
 * seconds. Total and free memory come from GlobalMemoryStatusEx on Windows and from the MemTotal
 * and MemFree lines of /proc/meminfo elsewhere. They are converted to megabytes and turned into a
 * used percentage. The static fields keep the latest values for other recorders; HeapUsage reads
 * PrivateMBytes from here.
 */
using System;
using System.Diagnostics;
using aries.@extension;

namespace aries.runtime.recorder
{
    public class SysMem : IPerformanceRecorder
    {
        private static float _sysmemPhysicalMemory_used = 0;
        public static float SysmemPhysicalMemoryUsed { get { return _sysmemPhysicalMemory_used; } }
        private static float _systemPhysicalMemory = 0;
        public static float SysmemPhysicalMemory { get { return _systemPhysicalMemory; } }
        private MEMORYSTATUSEX _memoryStatus;

        private static long _privateMBytes;
        public static long PrivateMBytes {  get { return _privateMBytes; } } 

        public bool prepare()
        {
            // The status structure is set up once here; later Windows samples reuse it.
            if (ProfilerInterop.IsWindowsPlatform)
            {
                this._memoryStatus.Initialize();
                SafeNativeMethod.GlobalMemoryStatusEx(ref this._memoryStatus);
            }
            return true;
        }


        private void GetWindowsMemoryUsageInfo(out ulong totalMemory, out ulong availableMemory)
        {
            SafeNativeMethod.GlobalMemoryStatusEx(ref this._memoryStatus);
            // On Windows the "free" value is the available physical memory, while Linux uses
            // MemFree.
            availableMemory = this._memoryStatus.ullAvailPhys;
            totalMemory = this._memoryStatus.ullTotalPhys;
        }

        private void GetLinuxMemoryUsageInfo(out ulong totalMemory, out ulong freeMemory)
        {
            totalMemory = freeMemory = (ulong)0L;

            string[] lines = System.IO.File.ReadAllLines("/proc/meminfo");
            foreach (var e in lines)
            {
                // Stops scanning once both values are found; a value that parses as zero keeps the
                // loop going to the end.
                if (totalMemory != 0UL && freeMemory != 0UL) break;
                if (e.StartsWith("MemTotal:"))
                {
                    ParseMemorySize(e, out totalMemory);
                }
                else if (e.StartsWith("MemFree:"))
                {
                    ParseMemorySize(e, out freeMemory);
                }
            }
        }

        private void ParseMemorySize(string line, out ulong memorySize)
        {
            memorySize = 0UL;
            int position = line.IndexOf(':');
            if (position == -1) return;

            // Example: "MemTotal:       16318480 kB" splits into "16318480" and "kB", giving
            // 16318480 times 1024 bytes; a line without exactly one number and one unit gives 0.
            string[] valueWithUnit = line.Substring(position + 1).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (valueWithUnit.Length != 2) return;
            if (ulong.TryParse(valueWithUnit[0], out var parsedNum))
            {
                memorySize = parsedNum * GetUnit(valueWithUnit[1]);
            }
        }

        private ulong GetUnit(string unitText)
        {
            // Unknown units count as bytes.
            switch (unitText.Trim().ToUpper())
            {
                case "KB": return 0x400UL;
                case "MB": return 0x100000UL;
                case "GB": return 0x40000000UL;
                default: break;
            }
            return 1UL;
        }


        public void reset()
        {
        }

        public void process(long now, lang.record.RealtimeObjectRecord rtData)
        {
            ulong totalMemory = 0UL;
            ulong freeMemory = 0UL;
            #region COLLECT INFO.
            if (ProfilerInterop.IsWindowsPlatform)
            {
                GetWindowsMemoryUsageInfo(out totalMemory, out freeMemory);
            }
            else
            {
                GetLinuxMemoryUsageInfo(out totalMemory, out freeMemory);
            }
            #endregion

            #region CALCULATE
            long freeMB;
            float usedPercent;
            {
                freeMB = (long)(freeMemory / 1024 / 1024);
                _systemPhysicalMemory = (float)(totalMemory / 1024 / 1024);
                // Example: 16384 MB total and 4096 MB free give 75 percent.
                usedPercent = (float)(100.0 * (_systemPhysicalMemory - freeMB) / _systemPhysicalMemory);
                if (usedPercent < 0)
                {
                    usedPercent = 0.0F;
                }
                // Used megabytes, truncated to a whole number before storing as float.
                _sysmemPhysicalMemory_used = ((int)(_systemPhysicalMemory - freeMB));
            }
            int workingSetMB = 0;
            using (Process proc = Process.GetCurrentProcess())
            {
                workingSetMB = (int)(proc.WorkingSet64 / 1024 / 1024);
                // Private bytes in whole megabytes, consumed by HeapUsage on its next sample.
                _privateMBytes = proc.PrivateMemorySize64 / 1024 / 1024;
            }
            #endregion
            if (control.ConfValue.s_recorder_SysMemDebug)
                Console.WriteLine(string.Format("[SysMe] {0}, {1}, {2}", usedPercent, _sysmemPhysicalMemory_used, workingSetMB));
            rtData.set(KEY.M_423, usedPercent);  // 423
            rtData.set(KEY.M_422, _sysmemPhysicalMemory_used);   // 422
            rtData.set(KEY.M_424, workingSetMB);  // 424
        }

        public int interval()
        {
            return 5;
        }
    }
}
