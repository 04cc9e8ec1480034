/*
 * Owns the set of active performance recorders and drives them. Register builds a fresh list from
 * configuration flags, and each process call runs every recorder through a proxy that enforces its
 * interval, collecting their values into one shared realtime record. Recorders write scalar values
 * into that record and may also send their own raw records directly. The list is replaced as a
 * whole rather than edited, so a process call already holding the old list finishes on it.
 * Register must run before process does anything, since the list starts empty.
 */
using aries.Base;
using aries.control;
using aries.lang;
using System;
using System.Collections.Generic;
using System.Text;

namespace aries.runtime.recorder
{
    public class PerformanceRecorderManager
    {
        private static readonly PerformanceRecorderManager _instance;
        public static PerformanceRecorderManager Instance { get { return _instance; } }

        /// <summary>
        /// If construction fails the error is only traced and Instance stays null.
        /// </summary>
        static PerformanceRecorderManager()
        {
            try
            {
                _instance = new PerformanceRecorderManager();
            }
            catch(Exception e)
            {
                LogImpl.TraceOutput(" cctor: " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the first registered HeapUsage recorder, or null when that recorder is disabled
        /// or was not prepared.
        /// </summary>
        public static HeapUsage GetHeapUsageInstance()
        {
            foreach (var e in _instance._metrics)
            {
                if (e.Recorder is HeapUsage a) 
                {
                    return a;
                }
            }
            return null;
        }

        public static string GetAppDomainList ()
        {
            StringBuilder builder = new StringBuilder();
            var instance = GetHeapUsageInstance();
            if (instance == null) return null;
            var list = instance.GetAppDomainList();
            if (list != null && list.Count != 0)
            {
                foreach (string e in list)
                {
                    builder.Append(e + ", ");
                }
            }
            // Trimming removes the trailing ", " left by the loop; an empty list yields an empty
            // string, while a missing HeapUsage yields null.
            return builder.ToString().Trim(new char[] { ',', ' ' });
        }

        private List<PerformanceRecorderProxy> _metrics = new List<PerformanceRecorderProxy>();
        protected PerformanceRecorderManager()
        {

        }

        public void Register()
        {
            // Old recorders are reset before new instances are created; the new instances start
            // with fresh state.
            Reset(this._metrics);
            List<PerformanceRecorderProxy> newList = new List<PerformanceRecorderProxy>();

            // Order here is the per-tick processing order; HeapUsage runs before SysMem, so it
            // reads SysMem's values from an earlier tick.
            InsertInstance(newList, ConfValue.s_recorder_ActiveServiceSummary, () => { return new ActiveServiceSummary(); });

            InsertInstance(newList, ConfValue.s_recorder_AgentThroughtput, () => { return new AgentThroughtput(); });

            InsertInstance(newList, ConfValue.s_recorder_SystemCpu, () => { return new SystemCpu(); });

            InsertInstance(newList, ConfValue.s_recorder_SystemCoreCpu, () => { return new SystemCoreCpu(); });

            InsertInstance(newList, ConfValue.s_recorder_DBConnectionRecorder, () => { return new DBConnectionRecorder(); });

            InsertInstance(newList, ConfValue.s_recorder_HeapUsage, () => { return new HeapUsage(); });

            InsertInstance(newList, ConfValue.s_recorder_SysMem, () => { return new SysMem(); });
            InsertInstance(newList, ConfValue.s_recorder_PlatformObject, () => { return new PlatformObject(); });
            InsertInstance(newList, ConfValue.s_recorder_ThreadCount, () => { return new ThreadCount(); });
            InsertInstance(newList, ConfValue.s_recorder_DiskOrPartitionCollector, () => { return new DiskOrPartitionCollector(); });

            var oldList = this._metrics;
            // Swapping the reference in one assignment means readers see either the complete old
            // list or the complete new one.
            this._metrics = newList;
            Logger.info("PERF000", "# of Recorders: Old - " +
                oldList.Count.ToString() + ", New - " +
                this._metrics.Count.ToString());
        }

        private void Reset(List<PerformanceRecorderProxy> metrics)
        {
            foreach (var e in metrics)
            {
                try
                {
                    e.Reset();
                }
                catch (Exception ex)
                {
                    Logger.info(ex.ToString());
                }
            }
        }
        private void InsertInstance(List<PerformanceRecorderProxy> newList, bool activate, Func<IPerformanceRecorder> createRecordObjectFunc)
        {
            // Disabled recorders are never constructed; a recorder whose prepare returns false or
            // whose creation throws is left out of the list.
            if (!activate) return;
            try
            {
                var a = createRecordObjectFunc();
                if (a.prepare())
                {
                    newList.Add(new PerformanceRecorderProxy(a));
                }
            }
            catch (Exception e)
            {
                Logger.error("PERF000", e.ToString());
            }
        }
        public void process()
        {
            try
            {
                // While the network layer is not ready no recorder runs and none of their last-run
                // times move.
                if (!net.NetManager.IsReadyToSendData) return;

                // Local copy keeps this loop on one list even if Register swaps it meanwhile.
                var snapshot = this._metrics;
                lang.record.RealtimeObjectRecord records = new lang.record.RealtimeObjectRecord(control.AppConfig.AgentId);
                long now = extension.TimeUtil.currentJavaUtcTimeMillis();
                for (int i = 0; i < snapshot.Count; i++)
                {
                    try
                    {
                        snapshot[i].process(now, records);
                    }
                    catch (Exception) { }
                }
                // The record is sent only if at least one recorder set a value this tick.
                if (records.Count > 0)
                {
                    NetworkCommand.SendRealtimeRecord(records);
                }
            }
            catch { }
        }
    }

    class PerformanceRecorderProxy
    {
        private readonly IPerformanceRecorder recorder;
        public IPerformanceRecorder Recorder { get { return this.recorder; } }
        public PerformanceRecorderProxy(IPerformanceRecorder rec)
        {
            this.recorder = rec;
        }
        /// <summary>
        /// Starts at 0, so the first call with a current timestamp runs immediately.
        /// </summary>
        private long last_time = 0;
        public void process(long now, lang.record.RealtimeObjectRecord rtData)
        {
            int inter = this.recorder.interval();
            // Interval is in seconds; a negative value is treated as 1, while 0 lets the recorder
            // run on every call.
            if (inter < 0) inter = 1;
            // Example: interval 5 with the last run at 10000 ms skips at 14999 and runs at 15000.
            if (now - this.last_time >= (inter * 1000))
            {
                // Updated before calling the recorder, so a recorder that throws still waits a
                // full interval before its next attempt.
                this.last_time = now;
                try
                {
                    this.recorder.process(now, rtData);
                }
                catch
                { }
            }
        }

        internal void Reset()
        {
            this.recorder.reset();
        }
    }
}
