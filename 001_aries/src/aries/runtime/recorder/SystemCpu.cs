/*
 * Every two seconds reads machine and process CPU from a ProcStatCpu helper, created in prepare
 * and disposed in reset. The system figure and detail array reach the static fields and the
 * realtime record only when the helper returns a non-negative value. Process CPU and a raw record
 * of the four-part breakdown are sent on every tick.
 */
using System;
using System.Security;
using System.Diagnostics;
using aries.control;
using aries.core;
using aries.lang.record;

namespace aries.runtime.recorder
{
    [SecuritySafeCritical]
    public class SystemCpu : IPerformanceRecorder
    {
        private static float _proc_cpu;

        private static float _sys_cpu;
        private static float[] _sys_cpu_detail;
        public static float ProcCpu
        {
            get { return _proc_cpu; }
        }
        public static float SysCpu
        {
            get { return _sys_cpu; }
        }
        public static float[] SysCpuDetail
        {
            get { return _sys_cpu_detail; }
        }
        ProcStatCpu _cpuImpl;
        DateTime _systemOldTime;
        TimeSpan _processOldTime;

        TimeSpan ProcessCurrentTime
        {
            get
            {
                using (var process = Process.GetCurrentProcess())
                {
                    return process.TotalProcessorTime;
                }
            }
        }

        float ProcessCpuUsage
        {
            get
            {
                var newSystemTime = DateTime.UtcNow;
                var newProcessTime = ProcessCurrentTime;

                var systemDiff = (newSystemTime - _systemOldTime).TotalMilliseconds;
                var processDiff = (newProcessTime - _processOldTime).TotalMilliseconds;

                _systemOldTime = newSystemTime;
                _processOldTime = newProcessTime;

                var cpuUsage = (float) (100 * processDiff / (Environment.ProcessorCount * systemDiff));
                return cpuUsage;
            }
        }

        public Boolean prepare()
        {
            _cpuImpl = new ProcStatCpu();
            _systemOldTime = DateTime.UtcNow;
           
            return true;
        }

        public void reset()
        {
            _cpuImpl?.Dispose();
        }
        [SecuritySafeCritical]
        public void process(long now, RealtimeObjectRecord rtData)
        {
            if (_cpuImpl == null) return;
            // A fresh array each tick, since the static detail field may still hold the previous
            // one.
            var sysCpu = new float[4];
            var procCpu = 0f;
            // The local _sys_cpu shadows the static field, hence the SystemCpu._sys_cpu
            // qualification below. A negative return leaves the statics and SYS_CPU untouched.
            var _sys_cpu = _cpuImpl.getSystemCPU(sysCpu, out procCpu);
            if (_sys_cpu >= 0)
            {
                SystemCpu._sys_cpu = _sys_cpu;
                // The static detail field keeps this same array, so the division below also
                // changes what SysCpuDetail returns: 25 becomes 0.25.
                SystemCpu._sys_cpu_detail = sysCpu;
                rtData.@set((short) RealtimeRecordType.SYS_CPU, SystemCpu._sys_cpu);

                // The raw record carries these divided values on success, and the array exactly as
                // the helper filled it otherwise.
                sysCpu[0] /= 100f;
                sysCpu[1] /= 100f;
                sysCpu[2] /= 100f;
                sysCpu[3] /= 100f;
            }
            SystemCpu._proc_cpu = procCpu;
            if (ConfValue.s_recorder_SystemCpuDebug)
            {
                Console.WriteLine($"[CoreCpu] {sysCpu[0]}, {sysCpu[1]}, {sysCpu[2]}, {sysCpu[3]}, proc_cpu: {_proc_cpu}, sys_cpu: {SystemCpu._sys_cpu}");
            }
            rtData.@set((short)RealtimeRecordType.PROC_CPU, _proc_cpu);
            var record = new RawRecord(AgentSendPriority.ESSENTIAL_HIGH, RootRawDataType.SEPARATED_CPU_TIME);
            record.WriteFloats32(sysCpu);
            NetworkCommand.SendRawRecord(record);
        }
        public int interval()
        {
            return 2;
        }
    }
}
