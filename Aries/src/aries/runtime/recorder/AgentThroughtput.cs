/*
 * Turns the cumulative arrival and serviced counts from AgentThroughputMeter into per-run deltas
 * kept in static fields. Only the arrival rate is written into the realtime record. SelfRtMon's
 * diagnostics read the service rate. An interval of 1 makes each delta roughly a per-second rate,
 * but the first run reports everything counted since start, because the previous counts begin at
 * 0.
 */
using aries.lang.record;
using aries.runtime.tracer;

namespace aries.runtime.recorder
{
    /// <summary>
    /// リクエスト単位
    /// </summary>
    public class AgentThroughtput : IPerformanceRecorder
    {
        private static long _oldServicedCount = 0;
        private static long _oldArrivalCount = 0;

        private static float _serviceRate = 0;
        private static float _arrivalRate = 0;

        public static float ArrivalRate
        {
            get
            {
                return _arrivalRate;
            }
        }
        
        public static float ServiceRate
        {
            get
            {
                return _serviceRate;
            }
        }

        public bool prepare()
        {
            return true;
        }

        public void reset()
        {
        }

        public void process(long now, RealtimeObjectRecord rtData)
        {
            long arrivalCount = AgentThroughputMeter.ArrivalCount;
            // Example: a previous count of 1200 and a current count of 1250 give a rate of 50. The
            // delta is cast to int before it is stored as a float.
            _arrivalRate = (int) (arrivalCount - _oldArrivalCount);
            rtData.set(core.MxDef.agent_arrival_rate, _arrivalRate);
            _oldArrivalCount = arrivalCount;
            
            long servicedCount = AgentThroughputMeter.ServicedCount;
            // Stored only for ServiceRate readers and not placed in rtData.
            _serviceRate = (int) (servicedCount - _oldServicedCount);
           _oldServicedCount = servicedCount;
        }

        public int interval()
        {
            return 1;
        }
    }
}
