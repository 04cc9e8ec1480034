/*
 * Every 60 seconds, sends a DISK_OR_PARTITION record built from the current drive information;
 * nothing is added to the shared realtime record.
 */
using aries.core;
using aries.lang;
using aries.lang.record;

namespace aries.runtime.recorder
{
    public class DiskOrPartitionCollector : IPerformanceRecorder
    {
        /// <summary>
        /// Interval is in seconds, so the proxy in PerformanceRecorderManager runs this at most
        /// once per minute.
        /// </summary>
        public int interval()
        {
            return 60;
        }

        public bool prepare()
        {
            return true;
        }

        public void process(long now, RealtimeObjectRecord rtData)
        {
            RawRecord packet = new RawRecord(AgentSendPriority.ESSENTIAL_HIGH, RootRawDataType.DISK_OR_PARTITION);
            RawRecord cnt = RawRecord.CreateFromDriveInfo();
            packet.WriteListRecord(cnt);

            NetworkCommand.SendRawRecord(packet);
        }

        public void reset()
        {
        }
    }
}
