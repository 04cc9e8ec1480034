/*
 * Every ten seconds reports started user and internal thread counts from the profiler, with the
 * general thread count fixed at 0.
 */
using System;
using aries.extension;
using aries.lang.record;

namespace aries.runtime.recorder
{
    public class ThreadCount : IPerformanceRecorder
    {
        public Boolean prepare()
        {
            return true;
        }

        public void reset()
        {
        }

        public void process(long now, RealtimeObjectRecord rtData)
        {
            int user, internalCount;

            ProfilerInterop.GetStartedThreadCount(out user, out internalCount);
            // Publishes the last thread dump time as a process environment variable on each tick,
            // separately from the realtime record.
            Environment.SetEnvironmentVariable("ARIES_THREADDUMPTIME", ThreadDumper.LastDumpTime.ToString());
            rtData.@set(RealtimeRecordType.THREAD_COUNT, 0);

            rtData.@set(RealtimeRecordType.USER_THREAD_COUNT, user);
            rtData.@set(RealtimeRecordType.INTERNAL_THREAD_COUNT, internalCount);
        }

        public int interval()
        {
            return 10;
        }
    }
}
