/*
 * Keeps .NET heap totals and a finalizer count in static fields, so any code can read them without
 * a recorder instance, and registers as one of the recorders that PerformanceRecorderManager
 * drives. The manager looks this recorder up to build the app domain list sent with diagnostics,
 * and that list holds only the current domain's friendly name. An interval of 1 lets the proxy run
 * it at most once per second.
 */
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using aries.lang.record;

namespace aries.runtime.recorder
{
    /// <summary>
    /// .NETのメモリ
    /// </summary>
    public partial class HeapUsage : IPerformanceRecorder
    {
        readonly float[] _gcDetailsMB = new float[4];

        int _oldGcCount = 0;
        int _oldFinalizerCount = 0;

        /// <summary>
        /// GCとFinalizerの数（実数）
        /// </summary>
        private static int _gcFinalizer = 0;
        
        /// <summary>
        /// Heap全体
        /// </summary>
        private static float _heap_total = 0;
        /// <summary>
        /// Heapの使用量
        /// </summary>
        private static float _heap_used = 0;

        /// <summary>
        /// Heap全体
        /// </summary>
        public static float HeapTotal
        {
            get
            {
                return _heap_total;
            }
        }

        /// <summary>
        /// Heapの使用量
        /// </summary>
        public static float HeapUsed
        {
            get
            {
                return _heap_used;
            }
        }

        /// <summary>
        /// Always succeeds, so InsertInstance adds this recorder whenever its configuration flag is
        /// on.
        /// </summary>
        public bool prepare()
        {
            return true;
        }

        /// <summary>
        /// AppDomainの情報をリストで取得する
        /// </summary>
        /// <returns>AppDomainのリスト</returns>
        public List<string> GetAppDomainList()
        {
            // A new list is built on every call, so callers may change it freely;
            // PerformanceRecorderManager.GetAppDomainList joins it into a single name.
            List<string> appDomains = new List<string> {System.AppDomain.CurrentDomain.FriendlyName};
            return appDomains;
        }

        public void reset()
        {
        }
        
        internal static void SetGCInfo(int gcCount, int gcFinalizer)
        {
            // A negative finalizer count is stored as zero, so the static value never drops below
            // zero.
            if (gcFinalizer < 0)
                gcFinalizer = 0;
            _gcFinalizer = gcFinalizer;
        }

        /// <summary>
        /// PerformanceRecorderProxy multiplies this value by 1000 and compares it with epoch
        /// milliseconds, so 1 means one run per second at most.
        /// </summary>
        public int interval()
        {
            return 1;
        }
    }
}
