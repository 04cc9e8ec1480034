/*
 * Records per-core CPU usage as a JSON string each second by diffing the current cumulative CPU
 * times against those kept from the previous call. prepare creates the platform reader and takes
 * the first baseline, and process must come after it. Windows readings are computed here from
 * kernel, idle and user times. Linux readings are handed to CpuUsageInfo.ToJsonText. reset
 * disposes the reader.
 */
using System;
using System.Text;
using aries.@extension;
using aries.lang.@record;

namespace aries.runtime.recorder
{
    /// <summary>
    /// 시스템의 Cpu사용율을 Core별로 조사하여 Json 문자열로 만들어낸다
    /// </summary>
    public class SystemCoreCpu : IPerformanceRecorder
    {
        private ProcStatCoreCpu _impl;
        /// <summary>
        /// Set only on the Linux path; readers get the array from the latest call, or null before
        /// the first one.
        /// </summary>
        private static float[] _currentCpuPercent;

        public static float[] CurrentCpuPercent
        {
            get { return SystemCoreCpu._currentCpuPercent; }
        }
        /// <summary>
        /// Holds one slot more than the core count; on Windows slot i+1 holds core i and slot 0 is
        /// not filled.
        /// </summary>
        private CpuUsageInfo[] _oldInfo;
        private int _cpuHTCoreCount;      

        public bool prepare()
        {
            _impl = new ProcStatCoreCpu();            
            _cpuHTCoreCount = ProcStatCoreCpu.HTCoreCount;

            _oldInfo = new CpuUsageInfo[_cpuHTCoreCount + 1];

            if (ProfilerInterop.IsWindowsPlatform)
                return prepareWindowsOldInfo();
            else
                return prepareLinuxOldInfo();
        }

        private bool prepareLinuxOldInfo()
        {
            if (_impl == null)
                return false;

            _oldInfo = _impl.GetLinuxCoreCpuUsageInfo();

            // Succeeds only if the reader returned exactly one entry per core plus one.
            return (_oldInfo != null && _oldInfo.Length == _cpuHTCoreCount + 1);
        }

        private bool prepareWindowsOldInfo()
        {
            if (_oldInfo == null || _impl == null)
                return false;

            SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION[] cpuUseInfo = _impl.GetWindowsCoreCpuUsageInfo();  

            for (int i = 0; i < _cpuHTCoreCount; i++)
            {
                _oldInfo[i + 1] = CpuUsageInfo.Create(cpuUseInfo[i]);
            }
            
            return (_oldInfo != null && _oldInfo.Length == _cpuHTCoreCount + 1);
        }


        /// <summary>
        /// 종료시 자원정리하는 용도로 쓰임
        /// </summary>
        public void reset()
        {
            if (_impl != null)
                _impl.Dispose();
        }

        /// <summary>
        /// Core별 Cpu사용율을 조사하고, json문자열을 만들어 rtData에 기록한다.
        /// </summary>
        public void process(long now, RealtimeObjectRecord rtData)
        {                        
            if (_impl != null)
            {                
                string json = null;
                if (ProfilerInterop.IsWindowsPlatform)
                	json = GetWindowsCpuUsageAsJson();
                else
                	json = GetLinuxCpuUsageAsJson();

                if (string.IsNullOrEmpty(json))
                    return;

                if (aries.control.ConfValue.s_recorder_SystemCoreCpuDebug)
                    Console.WriteLine("[CoreCpu] " + json );
                    
                rtData.set(core.MxDef.sys_cpu_core_detail, new aries.lang.STRING(json));               
            }
        }
        
		/// <summary>
		/// Each call replaces the baseline with the current reading, so the next call measures only
		/// the interval in between.
		/// </summary>
		public string GetLinuxCpuUsageAsJson()
        {
            if (_oldInfo == null || _impl == null)
                return "";

            CpuUsageInfo[] current = _impl.GetLinuxCoreCpuUsageInfo();
            
            // Filled by ToJsonText and then published through CurrentCpuPercent.
            float[] currentCpuPercent = new float[4];
            string json = CpuUsageInfo.ToJsonText(current, _oldInfo, currentCpuPercent);
            _currentCpuPercent = currentCpuPercent;
            _oldInfo = current;
            return json;
        }

        /// <summary>
        /// Produces {"ncpu": n, "cpu": [user, system, 0, 0, idle], "c0": [...], ...}, with integer
        /// percentages for the whole machine followed by one entry per core.
        /// </summary>
        public string GetWindowsCpuUsageAsJson()
        {
            if (_impl == null)
                return "";

            StringBuilder sb = new StringBuilder();

            SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION[] cpuUseInfo = _impl.GetWindowsCoreCpuUsageInfo();

            if (_oldInfo == null || cpuUseInfo == null)
                return "";

            long idle, system, user, use;
            long idlePercent = 0, userPercent = 0;
            long systemPercent;
            long totalIdle = 0, totalUser = 0, totalTotal = 0;
            

            for (int hCore = 0; hCore < _cpuHTCoreCount; hCore++)
            {
                SYSTEM_PROCESSOR_PERFORMANCE_INFORMATION info = cpuUseInfo[hCore];

                // Kernel time includes idle time, so idle is subtracted to leave only system time.
                long tmp = (info.KernelTime - info.IdleTime);

                idle =  info.IdleTime - _oldInfo[hCore + 1].Idle;
                system =  tmp       - _oldInfo[hCore + 1].System;                          
                user =  info.UserTime - _oldInfo[hCore + 1].User;
                // The baseline for this core is replaced right after taking the deltas, so the
                // next call diffs against this reading.
                _oldInfo[hCore + 1] = CpuUsageInfo.Create(info);      
                
                use  = idle + system + user;
                
                // When use is zero the previous core's percentages carry over, because idlePercent
                // and userPercent are not reset per core.
                if (use != 0)
                {
                    // Integer division truncates and system takes the remainder; for example idle
                    // 1, user 1, system 1 gives idle 33, user 33, system 34.
                    idlePercent = idle * 100 / use;
                    userPercent = user * 100 / use;
                }
                
                systemPercent     = 100 - idlePercent - userPercent;
                
                totalIdle          += idle;
                totalUser          += user;
                totalTotal         += use;

                sb.AppendFormat("\"c{0}\" : [ {1}, {2}, 0, 0, {3} ] ", hCore, userPercent, systemPercent, idlePercent);
                if (hCore != (_cpuHTCoreCount - 1))
                {
                    sb.Append(", ");
                }
                sb.AppendLine();
            }

            StringBuilder sbResult = new StringBuilder();
            sbResult.AppendLine("{");
            
            long totalIdlePercent = 0, totalUserPercent = 0;
            
            // The totals are weighted by each core's elapsed ticks, not averaged per core; with no
            // elapsed ticks at all, the result reports 100% system.
            if (totalTotal != 0)
            {
                totalIdlePercent = totalIdle * 100 / totalTotal;
                totalUserPercent = totalUser * 100 / totalTotal;
            }
            
            long totalSystemPercent = 100 - totalIdlePercent - totalUserPercent;
            sbResult.AppendFormat("\"ncpu\" : {0}, ", _cpuHTCoreCount);
            sbResult.AppendFormat("\"cpu\" : [ {0}, {1}, 0, 0, {2} ], ", totalUserPercent, totalSystemPercent, totalIdlePercent);
            sbResult.Append(sb.ToString());
            sbResult.AppendLine("}");

            return sbResult.ToString();
        }


        /// <summary>
        /// 수집 인터벌을 리턴함
        /// </summary>
        public int interval()
        {
            // Sampled every second.
            return 1;
        }
    }
}
