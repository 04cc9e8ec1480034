/*
 * Samples managed-heap and process memory figures once per second into the realtime record,
 * alongside GC counters and thread-pool usage. Total heap is taken from SysMem's private-memory
 * figure, which SysMem refreshes on its own 5-second schedule. The managed heap size comes from
 * the GC, and the difference is reported as non-heap memory. Each call also sends two raw records
 * with the cumulative GC count and GC time. Finalizer activity is reported as the change in a
 * static counter fed through SetGCInfo.
 */
using aries.@extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace aries.runtime.recorder
{
    public class HeapUsage : IPerformanceRecorder
    {
        private int _oldGcCount = 0;
        private int _oldFinalizerCount = 0;
        private static int _gcFinalizer;
        private float[] _gcDetailsMB = new float[4];

        private static float _heap_total = 0;
        public static float HeapTotal { get { return _heap_total; } }
        private static float _heap_used = 0;
        public static float HeapUsed { get { return _heap_used; } }

        public bool prepare()
        {
            return true;
        }

        public List<string> GetAppDomainList()
        {
            return new List<string> { AppDomain.CurrentDomain.FriendlyName };
        }

        public void reset()
        {
        }

        public void process(long now, lang.record.RealtimeObjectRecord rtData)
        {
            var sysMemUsed = SysMem.PrivateMBytes;
            long heapTotal = sysMemUsed;
            long heapUsed = System.GC.GetTotalMemory(false) / 1024 / 1024;

            if (ProfilerInterop.IsWindowsPlatform)
            {
                // On Windows the listener fills the four GC detail values; elsewhere they keep
                // their initial zeros.
                ClrEtwEventListener.GetGCStats(_gcDetailsMB);
            }
            #region GC MEMORY CHECK
            if (heapUsed <= 0)
            {
                heapUsed = System.GC.GetTotalMemory(false) / 1024 / 1024;
            }
            // Keeps total at least as large as used, e.g. private 100 MB and heap 120 MB report
            // 120 for both.
            if (heapUsed > heapTotal)
            {
                heapTotal = heapUsed;
            }
            #endregion
            // Example: 500 MB private and 120 MB managed heap give 380 MB non-heap; negative
            // results clamp to 0.
            float nonHeapUsed = Math.Max(0, sysMemUsed - heapUsed);

            _heap_total = heapTotal;
            _heap_used = heapUsed;
            if (control.ConfValue.s_recorder_HeapUsageDebug)
                Console.WriteLine("[HeapUsage] " + nonHeapUsed + ", " + heapUsed + ", " + heapTotal + "," + 
                    _gcDetailsMB[0] + ", " + _gcDetailsMB[1] + ", " + _gcDetailsMB[2] + ", " + _gcDetailsMB[3] + ", " + SysMem.PrivateMBytes);
            
            rtData.set(KEY.M_409, nonHeapUsed);
            rtData.set(KEY.M_406, (float)heapUsed);
            rtData.set(KEY.M_426, (float)heapTotal);
            rtData.set(KEY.M_425, new lang.FLOATS(_gcDetailsMB));
            {
                int gc0 = System.GC.CollectionCount(0);
                int gc1 = System.GC.CollectionCount(1);
                int gc2 = System.GC.CollectionCount(2);

                int gc = gc0 + gc1 + gc2;
                // Sum of the three generation counts; the flag is true only when that sum changed
                // since the last call.
                Base.ScheduleEventHandler.Instance.CheckPerfCounter = (gc - this._oldGcCount != 0); // prev != curr

                lang.record.RawRecord packetG = new lang.record.RawRecord(core.AgentSendPriority.ESSENTIAL_HIGH, core.RootRawDataType.ACCUMULATED_GC_COUNT);
                packetG.WriteEncodedInt64(gc);
                NetworkCommand.SendRawRecord(packetG);

                lang.record.RawRecord packetD = new lang.record.RawRecord(core.AgentSendPriority.ESSENTIAL_HIGH, core.RootRawDataType.ACCUMULATED_GC_TIME);
                packetD.WriteEncodedInt64(ProfilerInterop.GetGCTime());
                NetworkCommand.SendRawRecord(packetD);
                _oldGcCount = gc;

                // Difference from the value seen on the last call; it starts from 0, so the first
                // call reports the whole counter.
                int finalizer = _gcFinalizer - _oldFinalizerCount;
                _oldFinalizerCount = _gcFinalizer;
                rtData.set(KEY.M_408, finalizer);
            }

            {
                ThreadPool.GetMaxThreads(out var max, out var ioThread);
                ThreadPool.GetAvailableThreads(out var available, out ioThread);

                // Busy worker threads, e.g. max 32767 and 32760 available give 7.
                rtData.set(KEY.M_416, max - available);
            }
        }
        internal static void SetGCInfo(int a,int gcFinalizer )
        {
            // Negative counts are stored as 0.
            if(gcFinalizer < 0)
            {
                gcFinalizer = 0;
            }
            _gcFinalizer = gcFinalizer;
        }
        public int interval()
        {
            return 1;
        }
    }
}
