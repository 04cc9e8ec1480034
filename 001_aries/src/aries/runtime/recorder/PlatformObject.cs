/*
 * Every five seconds writes the two connection-pool counts as constant 0 and the socket count from
 * BucketManager into the shared realtime record.
 */
using System;
using aries.lang.record;

namespace aries.runtime.recorder
{
    public class PlatformObject : IPerformanceRecorder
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
            rtData.@set(RealtimeRecordType.TOTAL_DBCP_COUNT, 0);
            rtData.@set(RealtimeRecordType.ACTIVE_DBCP_COUNT, 0);
            rtData.@set(RealtimeRecordType.TOTAL_SOCKET_COUNT, BucketManager.GetOldSocketCount());
        }

        public int interval()
        {
            return 5;
        }
    }
}
