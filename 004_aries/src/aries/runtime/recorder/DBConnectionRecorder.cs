/*
 * Once per second, fills a reused two-slot array with database connection counts from DBCManager
 * and sends them as a DB_CONNECTION_COUNT record.
 */
using aries.core;
using aries.lang;
using aries.lang.record;

namespace aries.runtime.recorder
{
    public class DBConnectionRecorder : IPerformanceRecorder
    {
        public bool prepare()
        {
            return true;
        }

        public void reset()
        {
        }

        private readonly int[] _stat = new int[2];
        public void process(long now, RealtimeObjectRecord rtData)
        {
            // Zeroed first so slots that getConnectionCount leaves untouched are sent as 0 rather
            // than the last call's values.
            _stat[0] = 0;
            _stat[1] = 0;
            DBCManager.getConnectionCount(_stat);

            RawRecord packet = new RawRecord(AgentSendPriority.ESSENTIAL_HIGH, RootRawDataType.DB_CONNECTION_COUNT);
            RawRecord cnt = RawRecord.CreateFromDbConnectionInfo(_stat);
            packet.WriteListRecord(cnt);

            NetworkCommand.SendRawRecord(packet);
        }

        public int interval()
        {
            return 1;
        }
    }
}
