/*
 * Each second, fills a reused two-slot buffer with database connection counts and sends them as a
 * separate high-priority raw record rather than through the shared realtime record.
 */
using System;
using aries.core;
using aries.lang.record;

namespace aries.runtime.recorder
{
    public class DBConnectionRecorder : IPerformanceRecorder
    {
        public Boolean prepare()
        {
            return true;
        }

        public void reset()
        {
        }

        private readonly int[] _stat = new int[2];

        public void process(long now, RealtimeObjectRecord rtData)
        {
            // Clearing first means a slot the count call leaves unwritten reports 0, not the last
            // tick's value.
            _stat[0] = 0;
            _stat[1] = 0;
            DBCManager.getConnectionCount(_stat);
            var record = new RawRecord(AgentSendPriority.ESSENTIAL_HIGH, RootRawDataType.DB_CONNECTION_COUNT);
            var connRecord = RawRecord.CreateFromDbConnectionInfo(_stat);
            record.WriteListRecord(connRecord);

            NetworkCommand.SendRawRecord(record);
        }

        public int interval()
        {
            return 1;
        }
    }
}
