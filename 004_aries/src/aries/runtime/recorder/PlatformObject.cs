/*
 * Every 5 seconds writes two fixed zero values and the BucketManager's old-socket count into the
 * realtime record.
 */
namespace aries.runtime.recorder
{
    public class PlatformObject : IPerformanceRecorder
    {
        public bool prepare()
        {
            return true;
        }

        public void reset()
        {
        }

        public void process(long now, lang.record.RealtimeObjectRecord rtData)
        {
            rtData.set(KEY._413, 0);
            rtData.set(KEY._414, 0);
            rtData.set(KEY._415, BucketManager.GetOldSocketCount());
        }

        public int interval()
        {
            return 5;
        }
    }
}
