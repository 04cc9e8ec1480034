/*
 * Turns the throughput meter's cumulative arrival and serviced counts into per-call differences.
 * The arrival difference goes into the realtime record, and both differences are kept in static
 * fields shared by every instance. Because the previous counts start at 0, the first call reports
 * the full cumulative totals.
 */
using aries.core;
using aries.lang;

namespace aries.runtime.recorder
{
    public class AgentThroughtput : IPerformanceRecorder
    {
        private static long _oldServicedCount = 0;
        private static long _oldArrivalCount = 0;
        private static float _serviceRate = 0;
        public static float ServiceRate { get { return _serviceRate; } }
        private static float _arrivalRate = 0;
        public static float ArrivalRate { get { return _arrivalRate; } }
        public bool prepare()
        {
            return true;
        }

        public void reset()
        {
        }
        public void process(long now, lang.record.RealtimeObjectRecord rtData)
        {
            var arrivalCount = tracer.AgentThroughputMeter.ArrivalCount;
            _arrivalRate = (int)(arrivalCount- _oldArrivalCount);
            rtData.set(KEY._601, _arrivalRate);
            _oldArrivalCount = arrivalCount;
            
            var currCount = tracer.AgentThroughputMeter.ServicedCount;
            // Service rate is exposed only through ServiceRate; it is not written to rtData.
            _serviceRate = (int)(currCount - _oldServicedCount);
            _oldServicedCount = currCount ;
        }

        public int interval()
        {
            return 1;
        }
    }
}
