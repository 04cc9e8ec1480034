/*
 * Samples .NET memory and GC figures each second into the shared realtime record, and sends
 * accumulated GC count and GC time as raw records. prepare gets a COM runtime host and its 32- or
 * 64-bit GC host interface. process queries that interface for heap sizes and committed memory,
 * and reset releases the COM objects. Non-heap memory is derived from the private bytes that
 * SysMem stores. Finalizer totals arrive through the static SetGCInfo.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using aries.Base;
using aries.control;
using aries.core;
using aries.extension;
using aries.lang;
using aries.lang.record;

namespace aries.runtime.recorder
{
    [SecuritySafeCritical]
    public class HeapUsage : IPerformanceRecorder
    {
        /// <summary>
        /// Megabyte sizes of generation 0, 1, 2 and the large object heap, in that order; a failed
        /// stats query leaves the previous values in place.
        /// </summary>
        private readonly float[] _gcDetailsMB = new float[4];

        private IGCHost _gcHost32;

        private IGCHost64 _gcHost64;

        private ICorRuntimeHost _host;

        private int _oldGcCount;

        private int _oldFinalizerCount;
        /// <summary>
        /// Latest finalizer total from SetGCInfo, never negative; process reports its growth since
        /// _oldFinalizerCount.
        /// </summary>
        private static int _gcFinalizer;

        private static float _heap_total;
        private static float _heap_used;

        public static float HeapTotal
        {
            get { return _heap_total; }
        }
        public static float HeapUsed
        {
            get { return _heap_used; }
        }

        [SecuritySafeCritical]
        public Boolean prepare()
        {
            try
            {
                // The 'as' cast leaves _host null instead of throwing if the created object lacks
                // ICorRuntimeHost; a creation exception is only logged at debug level.
                _host = InteropExtension.CoCreateInstance("{CB2F6723-AB3A-11D2-9C40-00C04FA30A3E}") as ICorRuntimeHost;
                // A 4-byte pointer means a 32-bit process, which uses IGCHost; only one of the two
                // GC host fields gets set.
                if (IntPtr.Size == 4)
                {
                    _gcHost32 = (object) _host as IGCHost;
                }
                else
                {
                    _gcHost64 = (object) _host as IGCHost64;
                }
            }
            catch (Exception ex)
            {
                Logger.debug("PERF001", ex.ToString(), true);
            }
            // Returns true even when no host was obtained, so the recorder stays registered and
            // process falls back to managed-heap figures.
            return true;
        }

        /// <summary>
        /// Returns the host's application domain names, or null with no host; a failure
        /// mid-enumeration is swallowed, and the names gathered so far are returned.
        /// </summary>
        public List<string> GetAppDomainList()
        {
            var newDomains = new List<string>();

            if (_host == null)
                return null;

            var host = IntPtr.Zero;
            try
            {
                _host.EnumDomains(out host);

                object domain = null;
                while (true)
                {
                    _host.NextDomain(host, out domain);
                    if (domain == null)
                        break;

                    var currentDomain = (AppDomain) domain;
                    newDomains.Add(currentDomain.FriendlyName);
                }
            }
            catch
            {
            }
            finally
            {
                if (host != IntPtr.Zero)
                {
                    _host.CloseEnum(host);
                }
            }
            return newDomains;
        }

        [SecuritySafeCritical]
        public void reset()
        {
            if (_gcHost32 != null)
                Marshal.ReleaseComObject(_gcHost32);
            if (_gcHost64 != null)
                Marshal.ReleaseComObject(_gcHost64);
            if (_host != null)
                Marshal.ReleaseComObject(_host);
        }

        [SecuritySafeCritical]
        public void process(long now, RealtimeObjectRecord rtData)
        {
            // Everything here is in megabytes. Private bytes are SysMem's last sample and are 0
            // until it runs. The managed figure uses integer division, so 1.9 MB reads as 1.
            var privateMBytes = SysMem.PrivateMBytes;
            var gcTotalMem = privateMBytes;
            var sysMem = GC.GetTotalMemory(false) / 1024 / 1024;

            if (IntPtr.Size == 4)
            {
                gcTotalMem = GetGCState32(_gcDetailsMB, _gcHost32);
            }
            else
            {
                gcTotalMem = GetGCState64(_gcDetailsMB, _gcHost64);
            }
            if (sysMem <= 0)
            {
                sysMem = GC.GetTotalMemory(false) / 1024 / 1024;
            }
            // Committed memory is raised to at least the managed heap size; with no GC host it was
            // 0, so it becomes the managed size.
            if (sysMem > gcTotalMem)
                gcTotalMem = sysMem;

            // Non-heap is private bytes minus committed, floored at 0: private 300 and committed
            // 120 give 180, and committed above private gives 0.
            float result = Math.Max(0L, privateMBytes - gcTotalMem);
            _heap_total = gcTotalMem;
            _heap_used = sysMem;
            if (ConfValue.s_recorder_HeapUsageDebug)
            {
                
                Console.WriteLine($"[HeapUsage] {result}, {sysMem}, {gcTotalMem}," +
                                  $"{_gcDetailsMB[0]}, {_gcDetailsMB[1]}, {_gcDetailsMB[2]}, {_gcDetailsMB[3]}, {SysMem.PrivateMBytes}");
            }
            rtData.@set(RealtimeRecordType.NON_HEAP_USAGE_MB, result);
            rtData.@set(RealtimeRecordType.HEAP_USAGE_MB, (float) sysMem);
            rtData.@set(RealtimeRecordType.HEAP_COMMITTED_MB, (float) gcTotalMem);
            rtData.@set(RealtimeRecordType.DOTNET_HEAP_DETAILS, new FLOATS(_gcDetailsMB));

            // Sum of collection counts for all three generations; CheckPerfCounter is true only
            // when it differs from the total saved on the previous tick.
            var gcCnt = GC.CollectionCount(0) + GC.CollectionCount(1) + GC.CollectionCount(2);
            ScheduleEventHandler.Instance.CheckPerfCounter = gcCnt - _oldGcCount != 0;
            var record = new RawRecord(AgentSendPriority.ESSENTIAL_HIGH, RootRawDataType.ACCUMULATED_GC_COUNT);
            record.WriteEncodedInt64(gcCnt);
            NetworkCommand.SendRawRecord(record);

            var record2 = new RawRecord(AgentSendPriority.ESSENTIAL_HIGH, RootRawDataType.ACCUMULATED_GC_TIME);
            record2.WriteEncodedInt64(ProfilerInterop.GetGCTime());
            NetworkCommand.SendRawRecord(record2);

            _oldGcCount = gcCnt;

            // Reports only finalizers added since the last tick, e.g. totals 40 then 55 give 15.
            var gcFinalizerCnt = _gcFinalizer - _oldFinalizerCount;
            _oldFinalizerCount = _gcFinalizer;
            rtData.@set(RealtimeRecordType.GC_FINALIZER_COUNT, gcFinalizerCnt);

            int mwt, mit, tcnt;
            ThreadPool.GetMaxThreads(out mwt, out mit);
            ThreadPool.GetAvailableThreads(out tcnt, out mit);

            // Busy workers are the maximum minus the available workers, e.g. 100 and 93 give 7.
            rtData.@set(RealtimeRecordType.DOTNET_BUSY_WORKER_THREAD_COUNT, mwt - tcnt);
        }

        internal static void SetGCInfo(int gcCount, int gcFinalizer)
        {
            if (gcFinalizer < 0)
                gcFinalizer = 0;

            _gcFinalizer = gcFinalizer;
        }

        /// <summary>
        /// Fills _gcDetails with per-generation megabytes and returns committed megabytes by
        /// integer division, e.g. 5120 KB becomes 5. It returns 0 when there is no GC host or
        /// GetStats throws. GetGCState32 below does the same with the 32-bit struct.
        /// </summary>
        private long GetGCState64(float[] _gcDetails, IGCHost64 gcHost)
        {
            var myStats = new _COR_GC_STATS64();
            if (gcHost != null)
            {
                try
                {
                    myStats.Flags = 3;
                    gcHost.GetStats(ref myStats);
                    _gcDetails[0] = (float) myStats.Gen0HeapSizeKBytes/1024;
                    _gcDetails[1] = (float) myStats.Gen1HeapSizeKBytes/1024;
                    _gcDetails[2] = (float) myStats.Gen2HeapSizeKBytes/1024;
                    _gcDetails[3] = (float) myStats.LargeObjectHeapSizeKBytes/1024;

                    return myStats.CommittedKBytes/1024;
                }
                catch
                {
                }
            }
            return 0;
        }

        private long GetGCState32(float[] _gcDetails, IGCHost gcHost)
        {
            var myStats = new _COR_GC_STATS();
            if (gcHost != null)
            {
                try
                {
                    myStats.Flags = 3;
                    gcHost.GetStats(ref myStats);
                    _gcDetails[0] = (float) myStats.Gen0HeapSizeKBytes/1024;
                    _gcDetails[1] = (float) myStats.Gen1HeapSizeKBytes/1024;
                    _gcDetails[2] = (float) myStats.Gen2HeapSizeKBytes/1024;
                    _gcDetails[3] = (float) myStats.LargeObjectHeapSizeKBytes/1024;

                    return myStats.CommittedKBytes/1024;
                }
                catch
                {
                }
            }
            return 0;
        }

        public int interval()
        {
            return 1;
        }
    }
}
