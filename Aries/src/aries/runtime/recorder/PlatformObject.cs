/*
 * Every 5 seconds, writes a collection count and a file count, both fixed at 0, and the socket
 * count from BucketManager.GetOldSocketCount into the shared realtime record.
 */
using aries.lang.record;

namespace aries.runtime.recorder
{
    /// <summary>
    /// 様々な状態を監視する  
    /// </summary>
    public class PlatformObject : IPerformanceRecorder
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
            rtData.set(core.MxDef.collection_count, 0);
            rtData.set(core.MxDef.file_count, 0);

        rtData.set(core.MxDef.socket_count, BucketManager.GetOldSocketCount());
        }

        public int interval()
        {
            return 5;
        }
    }
}
