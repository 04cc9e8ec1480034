/*
 * Owns the single list of active recorders and drives them. A static constructor creates the
 * instance. Register builds a new list from configuration flags, constructing and preparing each
 * enabled recorder and wrapping it in a proxy. It resets the old recorders and then swaps the list
 * reference. process does nothing until the network is ready. When it runs, it gives every proxy
 * the same timestamp and a shared realtime record, lets each proxy decide by interval whether its
 * recorder runs, and sends the record only if something was set. The manager also finds the
 * HeapUsage recorder to build the app domain list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using aries.Base;
using aries.control;
using aries.extension;
using aries.lang.record;
using aries.net;

namespace aries.runtime.recorder
{
    /// <summary>
    /// 定期的なデータ収集を管理する
    /// </summary>
    public class PerformanceRecorderManager
    {
        readonly static PerformanceRecorderManager _instance;

        public static PerformanceRecorderManager Instance
        {
            get {
                return _instance;
            }
        }
        
        /// <summary>
        /// If construction throws, the error is traced and Instance stays null.
        /// </summary>
        static PerformanceRecorderManager()
        {
            try
            {
                _instance = new PerformanceRecorderManager();
            }
            catch (Exception e)
            {
                LogImpl.TraceOutput(" cctor: " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the first HeapUsage in the current list, or null when that recorder is disabled
        /// or failed to prepare.
        /// </summary>
        public static HeapUsage GetHeapUsageInstance()
        {
            List<PerformanceRecorderProxy> metrics = _instance._metrics;
            foreach (PerformanceRecorderProxy pr in metrics) {
                if (pr.Recorder is HeapUsage) {
                    return pr.Recorder as HeapUsage;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Example: names "A" and "B" become "A, B, ", and trimming gives "A, B". Returns null
        /// without a HeapUsage recorder and "" for an empty list.
        /// </summary>
        public static string GetAppDomainList()
        {
            StringBuilder r = new StringBuilder();
            HeapUsage heapUsage = GetHeapUsageInstance();
            if (heapUsage == null)
                return null;
            List<string> list = heapUsage.GetAppDomainList();
            if (list != null && list.Count != 0) {
                foreach (string appDomainName in list) {
                    r.Append(appDomainName+", ");
                }
            }
            return r.ToString().Trim(new char[]{',', ' '});
        }

        List<PerformanceRecorderProxy> _metrics = new List<PerformanceRecorderProxy>();

        protected PerformanceRecorderManager()
        {
        }

        public void Register()
        {
            // The old recorders are reset before the new list is built. A failing reset is logged
            // and the rest continue.
            Reset(_metrics);

            List<PerformanceRecorderProxy> newList = new List<PerformanceRecorderProxy>();

            // Insertion order is the order in which process() runs the recorders.
            InsertInstance(newList, ConfValue.s_recorder_ActiveServiceSummary, () => new ActiveServiceSummary());

            InsertInstance(newList, ConfValue.s_recorder_AgentThroughtput, () => new AgentThroughtput());
            
            InsertInstance(newList, ConfValue.s_recorder_SystemCpu, () => new SystemCpu());

            InsertInstance(newList, ConfValue.s_recorder_SystemCoreCpu, () => new SystemCoreCpu());

            InsertInstance(newList, ConfValue.s_recorder_DBConnectionRecorder, () => new DBConnectionRecorder());

            InsertInstance(newList, ConfValue.s_recorder_HeapUsage, () => new HeapUsage());

            InsertInstance(newList, ConfValue.s_recorder_SysMem, () => new SysMem());

            InsertInstance(newList, ConfValue.s_recorder_PlatformObject, () => new PlatformObject());

            InsertInstance(newList, ConfValue.s_recorder_ThreadCount, () => new ThreadCount());

            InsertInstance(newList, ConfValue.s_recorder_DiskOrPartitionCollector, () => new DiskOrPartitionCollector());

            List<PerformanceRecorderProxy> oldMetrics = _metrics;
            // The list is replaced as a whole. process() copies the reference into a local, so a
            // pass already under way finishes on the old list.
            _metrics = newList;

            Logger.info("PERF000", "# of Recorders: Old - " + oldMetrics.Count + ", New - " + newList.Count, false);
        }

        void Reset(List<PerformanceRecorderProxy> metrics)
        {
            foreach (PerformanceRecorderProxy rec in metrics) {
                try
                {
                    rec.Reset();
                }
                catch(Exception ex)
                {
                    Logger.info(ex.ToString());
                }
            }
        }

        /// <summary>
        /// When the flag is off, nothing is constructed. A recorder whose prepare() returns false
        /// is dropped without a log entry, and a constructor or prepare exception is logged as an
        /// error and skipped.
        /// </summary>
        void InsertInstance(List<PerformanceRecorderProxy> newList, bool activate, Func<IPerformanceRecorder> createRecordObjectFunc)
        {
            if (!activate)
                return;
            
            try
            {
                IPerformanceRecorder obj = createRecordObjectFunc();

                if (obj.prepare())
                {
                    newList.Add(new PerformanceRecorderProxy(obj));
                }
            }
            catch (Exception ex)
            {
                Logger.error("PERF000", ex.ToString(), true);
            }
        }

        public void process()
        {
            try
            {
                // When the network is not ready, no recorder runs, and their last-run times are
                // not advanced.
                if (!NetManager.IsReadyToSendData)
                    return;
                
                List<PerformanceRecorderProxy> newList = _metrics;
                RealtimeObjectRecord rtData = new RealtimeObjectRecord(AppConfig.AgentId);
                // One timestamp is shared across the pass, so every recorder sees the same now.
                long now = TimeUtil.currentJavaUtcTimeMillis();
                for (int i = 0; i < newList.Count; i++)
                {
                    try
                    {
                        PerformanceRecorderProxy rec = newList[i];
                        // An exception from one recorder is swallowed, so the recorders after it
                        // still run.
                        rec.process(now, rtData);
                    }
                    catch (Exception)
                    {
                    }
                }
                // The realtime record is sent only if at least one recorder set a value.
                if (rtData.Count > 0)
                {
                    NetworkCommand.SendRealtimeRecord(rtData);
                }
            }
            catch
            {
                ;
            }
        }
    }
}
