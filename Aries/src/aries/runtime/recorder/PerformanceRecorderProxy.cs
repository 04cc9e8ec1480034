/*
 * Wraps a single recorder and throttles it. process runs the recorder only when at least
 * interval() seconds have passed since the last run, measured in the caller's millisecond
 * timestamps, and swallows the recorder's exceptions.
 */
using aries.Base;
using aries.control;
using aries.lang.record;

namespace aries.runtime.recorder
{
    internal class PerformanceRecorderProxy
    {
        private readonly IPerformanceRecorder recorder;

        public IPerformanceRecorder Recorder
        {
            get { return this.recorder; }
        }
        
        /// <summary>
        /// Starts at 0, so the first call always runs, because epoch milliseconds are far larger
        /// than any interval.
        /// </summary>
        long last_time;

        public PerformanceRecorderProxy(IPerformanceRecorder rec)
        {
            this.recorder = rec;
        }
        
        public void process(long now, RealtimeObjectRecord rtData)
        {
            int interval = this.recorder.interval();
            // A negative interval is treated as 1 second; 0 lets every call through.
            if (interval < 0)
            {
                interval = 1;
            }
            
            if (now - last_time >= interval * 1000)
            {
                // Example with interval 5: after a run at 10000, now = 14999 is skipped and 15000
                // runs. Because last_time is updated before the call, a failing run still waits
                // the full interval.
                last_time = now;
                try
                {
                    this.recorder.process(now, rtData);
                    
                }
                catch
                {
                    ;
                }
            }
        }

        /// <summary>
        /// Only forwards to the recorder; last_time is kept.
        /// </summary>
        internal void Reset()
        {
            this.recorder.reset();
        }
    }
}
