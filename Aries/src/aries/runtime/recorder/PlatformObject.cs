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
            // Slots 413 and 414 are always written as 0.
            rtData.set((short)413, 0);
            rtData.set((short)414, 0);

        rtData.set((short)415, BucketManager.GetOldSocketCount());
        }

        public int interval()
        {
            return 5;
        }
    }
}
