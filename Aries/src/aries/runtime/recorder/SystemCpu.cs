/*
 * Samples system-wide and process CPU usage every two seconds and records both. It also publishes
 * them as static values that other code reads, such as the service dump. prepare sets the first
 * time baseline for the process measurement; each process call measures against the previous call
 * and moves the baseline. The four-value CPU detail is also sent to the server as a raw record.
 */
using System;
using System.Diagnostics;
using aries.@extension;
using aries.lang.@record;

namespace aries.runtime.recorder
{
    /// <summary>
    /// 시스템과 프로세스의 Cpu사용율을 조사하여 기록한다
    /// </summary>
    public class SystemCpu : IPerformanceRecorder
    {
        private ProcStatCpu     _cpuImpl;

        /// <summary>
        /// Static so that readers without a recorder instance can get the latest sample; they hold
        /// 0 or null until the first process call.
        /// </summary>
        private static float    _proc_cpu;
        private static float    _sys_cpu;
        private static float[]  _sys_cpu_detail;

        public static float ProcCpu
        {
            get { return SystemCpu._proc_cpu;}
        }
        
        public static float SysCpu
        {
            get { return SystemCpu._sys_cpu;}
        }
        
        public static float[] SysCpuDetail
        {
            get { return SystemCpu._sys_cpu_detail;}
        }

        private DateTime _systemOldTime;
        private TimeSpan _processOldTime;

        /// <summary>
        /// Returns the total processor time used by the Current Process.
        /// </summary>        
        private TimeSpan ProcessCurrentTime
        {
            get
            {
                // The Process object is disposed each time because only its processor time is
                // needed.
                using (var process = Process.GetCurrentProcess())
                {
                    return process.TotalProcessorTime;
                }
            }
        }

        /// <summary>
        /// Returns CPU usage in % for the Current Process since the last call of this function.
        /// </summary>        
        private float ProcessCpuUsage
        {
            get
            {

                var systemCurrentTime = DateTime.UtcNow;
                var processCurrentTime = ProcessCurrentTime;

                // Wall-clock and processor time are measured over the same interval since the
                // previous call.
                var systemTotalMilisec = (systemCurrentTime - _systemOldTime).TotalMilliseconds;
                var processTotalMilisec = (processCurrentTime - _processOldTime).TotalMilliseconds;

                _systemOldTime   = systemCurrentTime;
                _processOldTime  = processCurrentTime;

                // The value is divided across all logical processors; for example 1000 ms of
                // process time over 2000 ms on 4 processors gives 100*1000/(4*2000) = 12.5%.
                var cpuUsage = (float)(100.0 * processTotalMilisec / (Environment.ProcessorCount * systemTotalMilisec));

                return cpuUsage;
            }
        }


        public bool prepare()
        {
            _cpuImpl = new ProcStatCpu();
            _systemOldTime = DateTime.UtcNow;
            // Without this baseline, the first ProcessCpuUsage would measure from the default
            // DateTime and TimeSpan values.
            _processOldTime = ProcessCurrentTime;
            return true;
        }

        /// <summary>
        /// 종료시 자원정리하는 용도로 쓰임
        /// </summary>
        public void reset()
        {
            if (_cpuImpl != null)
                _cpuImpl.Dispose();
        }

        /// <summary>
        /// 시스템과 프로세스의 Cpu사용율을 조사하여 rtData에 기록하고,
        /// 상세 Cpu시간을 서버로 전송한다.
        /// </summary>
        public void process(long now, RealtimeObjectRecord rtData)
        {            
            if (_cpuImpl == null)
                return;     

            float[] detail = new float[4];
            // A negative result leaves the static system values from the previous sample in place.
            float cpu = _cpuImpl.getSystemCPU(detail, out _);

            // 시스템 CPU Total Summary
            if (cpu >= 0)
            {
                _sys_cpu        = cpu;                
                // The same array is stored, so the division below also changes what SysCpuDetail
                // returns, leaving fractions of 1 in it.
                _sys_cpu_detail = detail;

                rtData.set(core.MxDef.sys_cpu, _sys_cpu);

                detail[0] /= 100;
                detail[1] /= 100;
                detail[2] /= 100;
                detail[3] /= 100;
            }

            // 프로세스 CPU Summary
            _proc_cpu       = ProcessCpuUsage;            

            if (aries.control.ConfValue.s_recorder_SystemCpuDebug)
                Console.WriteLine(string.Format("[CoreCpu] {0}, {1}, {2}, {3}, proc_cpu: {4}, sys_cpu: {5}"
                        , detail[0]
                        , detail[1]
                        , detail[2]
                        , detail[3]
                        , _proc_cpu
                        , _sys_cpu));

            rtData.set(core.MxDef.proc_cpu, _proc_cpu);

            // The four detail values are sent as 32-bit floats at essential-high priority, apart
            // from the realtime record.
            RawRecord raw = new RawRecord(aries.core.AgentSendPriority.ESSENTIAL_HIGH, aries.core.RootRawDataType.SEPARATED_CPU_TIME);
            raw.WriteFloats32(detail);
            NetworkCommand.SendRawRecord(raw);
        }        


        /// <summary>
        /// 수집 인터벌을 리턴함
        /// </summary>
        public int interval()
        {
            return 2 /* 2초 간격*/;
        }
    }
}
