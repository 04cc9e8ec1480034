/*
 * Wraps a recorder and runs it only once its interval in seconds has passed since its last run,
 * swallowing its exceptions.
 */
using aries.lang.record;
using System.Security;

namespace aries.runtime.recorder
{
    internal class PerformanceRecorderProxy
    {
        private readonly IPerformanceRecorder recorder;

        public IPerformanceRecorder Recorder
        {
            get { return recorder; }
        }

        private long last_time;

        public PerformanceRecorderProxy(IPerformanceRecorder rec)
        {
            recorder = rec;
        }

        public void process(long now, RealtimeObjectRecord rtData)
        {
            int interval = recorder.interval();

            if (interval < 0)
                interval = 1;

            // last_time starts at 0, so the first call runs. With interval 5 and a last run at
            // 10000, now 14999 skips and 15000 runs. The time is stored before process, so a
            // throwing recorder still waits a full interval.
            if (now - last_time >= (interval * 1000))
            {
                last_time = now;
                try
                {
                    recorder.process(now, rtData);
                }
                catch
                {
                }
            }
        }

        internal void Reset()
        {
            recorder.reset();
        }
    }
}
