/*
 * Once per second, asks DBCManager to fill a reused two-slot array with connection counts. It
 * wraps them as an ESSENTIAL_HIGH DB_CONNECTION_COUNT raw record and sends it, without adding
 * anything to the realtime record.
 */
using aries.core;
using aries.lang.record;

namespace aries.runtime.recorder
{
    /// <summary>
    /// DBコネクションの監視
    /// </summary>
    public class DBConnectionRecorder : IPerformanceRecorder
    {
        readonly int[] _stat = new int[2];
        public bool prepare()
        {
            return true;
        }

        public void reset()
        {
        }

        public void process(long now, RealtimeObjectRecord rtData)
        {
            // Zeroing first means any slot DBCManager leaves untouched reports 0 rather than the
            // previous run's value.
            _stat[0] = 0; 
            _stat[1] = 0;
            DBCManager.getConnectionCount(_stat);
            
            RawRecord rawRec = new RawRecord(AgentSendPriority.ESSENTIAL_HIGH, RootRawDataType.DB_CONNECTION_COUNT);
            
            RawRecord listRec = RawRecord.CreateFromDbConnectionInfo(_stat);
            
            rawRec.WriteListRecord(listRec);
            
            NetworkCommand.SendRawRecord(rawRec);
        }

        public int interval()
        {
            return 1;
        }
    }
}
