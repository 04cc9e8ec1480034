/*
 * Holds the enabled performance recorders and drives them. Register rebuilds the list from
 * configuration flags. Each process call runs the recorders through their proxies into one
 * realtime record, which is sent only if something was written. The list is swapped as a whole,
 * never edited, so process works on whichever list it read first.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using aries.Base;
using aries.control;
using aries.extension;
using aries.lang.record;
using aries.net;

namespace aries.runtime.recorder
{
    [SecuritySafeCritical]
    public class PerformanceRecorderManager
    {
        private static readonly PerformanceRecorderManager _instance;
        public static PerformanceRecorderManager Instance
        {
            get
            {
                return _instance;
            }
        }
        /// <summary>
        /// A constructor failure is swallowed, leaving Instance null.
        /// </summary>
        static PerformanceRecorderManager()
        {
            try
            {
                _instance = new PerformanceRecorderManager();
            }
            catch (Exception)
            {
                //ignored
            }
        }

        private List<PerformanceRecorderProxy> _metrics = new List<PerformanceRecorderProxy>();

        protected PerformanceRecorderManager()
        {
        }

        /// <summary>
        /// Returns the first registered HeapUsage recorder, or null when it is disabled or failed
        /// to prepare.
        /// </summary>
        public static HeapUsage GetHeapUsageInstance()
        {
            var metrics = _instance._metrics;
            foreach (var item in metrics)
            {
                var recorder = item.Recorder as HeapUsage;
                if (recorder != null)
                {
                    return recorder;
                }
            }
            return null;
        }

        public static String GetAppDomainList()
        {
            var buffer = new StringBuilder();

            var heapUsage = GetHeapUsageInstance();
            if (heapUsage == null)
                return null;

            var newDomains = heapUsage.GetAppDomainList();
            if (newDomains != null && newDomains.Count != 0)
            {
                foreach (var item in newDomains)
                {
                    buffer.Append(item + ", ");
                }
            }
            // Each name gets a trailing ', ' that the trim removes, so A and B become 'A, B'. No
            // names gives an empty string; null comes only when HeapUsage is absent.
            return buffer.ToString().Trim(',', ' ');
        }

        public void Register()
        {
            // Old recorders are reset before replacements are built, releasing resources such as
            // HeapUsage's COM objects; a failed reset is logged and does not stop the rest.
            Reset(_metrics);
            var newList = new List<PerformanceRecorderProxy>();

            // The order of these calls is the order recorders run each tick; every enabled
            // recorder is a fresh instance.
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

            var oldList = _metrics;
            _metrics = newList;

            Logger.info("PERF000", "# of Recorders: Old - " + oldList.Count + ", New - " + newList.Count, false);
        }


        private void Reset(List<PerformanceRecorderProxy> metrics)
        {
            foreach (var item in metrics)
            {
                try
                {
                    item.Reset();
                }
                catch (Exception ex)
                {
                    Logger.info(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Disabled recorders are never constructed. An enabled one joins the list only if prepare
        /// returns true. An exception from construction or prepare is logged, and that recorder is
        /// left out.
        /// </summary>
        private void InsertInstance(List<PerformanceRecorderProxy> newList, bool activate, Func<IPerformanceRecorder> createRecordObjectFunc)
        {
            if (!activate)
                return;
            try
            {
                IPerformanceRecorder rec = createRecordObjectFunc();
                if (rec.prepare())
                    newList.Add(new PerformanceRecorderProxy(rec));
            } catch(Exception e)
            {
                Logger.error("PERF000", e.ToString(), true);
            }
        }

        public void process()
        {
			try
			{
			    // Nothing is sampled while the network is not ready, so the proxies' timers do not
			    // advance either.
			    if (!NetManager.IsReadyToSendData) return;
			    // A local reference keeps this pass on one list even if Register swaps _metrics
			    // meanwhile.
			    var metrics = _metrics;

			    // One record is shared by all recorders; each proxy decides from its interval
			    // whether its recorder writes to it this time.
			    var rtData = new RealtimeObjectRecord(AppConfig.AgentId);
			    var now = TimeUtil.currentJavaUtcTimeMillis();
			    for (var idx = 0; idx < metrics.Count; idx++)
			    {
			        try
			        {
			            var metric = metrics[idx];
			            // 각 init, process 메소드에서 exception 처리를 수행한다.
			            metric.process(now, rtData);
			        }
			        catch (Exception)
			        {
			            //ignored
			        }
			    }
			    // check record count
			    if (rtData.Count > 0)
			    {
			        NetworkCommand.SendRealtimeRecord(rtData);
			    }
			}
		    catch
		    {
				//ignore exception
		    }
        }
    }
}
