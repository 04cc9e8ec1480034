using aries;
using aries.@extension;
using aries.lang.@record;

namespace aries.runtime.recorder
{
    /// <summary>
    /// Records thread counts from the profiler every ten seconds; it keeps no state, so prepare and
    /// reset do nothing.
    /// </summary>
    public class ThreadCount : IPerformanceRecorder
    {
        public bool prepare()
        {
            return true;
        }

        public void reset()
        {
        }

        public void process(long now, RealtimeObjectRecord rtData)
        {
            int startedThreadCount;
            int startedThreadPoolThreadCount;

            ProfilerInterop.GetStartedThreadCount(out startedThreadCount, out startedThreadPoolThreadCount);

            // The daemon field is always written as 0, and the started field takes the thread-pool
            // count returned by the profiler.
            rtData.set(core.MxDef.thread_daemon, 0);
            rtData.set(core.MxDef.thread_current, startedThreadCount);
            rtData.set(core.MxDef.thread_started, startedThreadPoolThreadCount);
        }

        public int interval()
        {
            return 10; /* 10초 간격*/
        }
    }
}
