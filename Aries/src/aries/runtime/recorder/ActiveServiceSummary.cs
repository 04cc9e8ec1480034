/*
 * Once per second, walks the active objects from ActiveObjectMeter, serializes each into a list
 * record and sends the list as an ACTIVE_SERVICE_LIST raw record. While walking, it can queue
 * automatic stack dumps whose callbacks send STACK_TRACE records. Before the walk it compares the
 * ASP.NET Core active count with the meter's count and packs the two into SelfRtMon when they
 * disagree. After sending, it counts consecutive runs whose service count exceeds a configured
 * limit and triggers a service dump after a configured number of such runs.
 */
using System;
using System.Collections;
using aries.Base;
using aries.control;
using aries.core;
using aries.extension;
using aries.lang.record;
using aries.runtime.handler;
using aries.runtime.tracer;
using AriesAspNetCoreProxy;


namespace aries.runtime.recorder
{
    /// <summary>
    /// 稼働中のリアルタイム監視
    /// </summary>
    public class ActiveServiceSummary : IPerformanceRecorder
    {
        /// <summary>
        /// Counts consecutive over-limit runs. reset() zeroes it, and so does any run at or below
        /// the limit.
        /// </summary>
        int dump_active_service_over_count = 0;
        
        public bool prepare()
        {
            return true;
        }

        public void reset()
        {
            dump_active_service_over_count = 0;
        }

        public void process(long now, RealtimeObjectRecord rtData)
        {
            ActiveObjectMeter meter = ActiveObjectMeter.Instance;
            int ActiveObjectCount = meter.getActiveObjectCount();
            
            // Asp.Net Core (NetCore)
            var asp = AspNetCoreServiceTrace.Instance;
            int nActiveAsp = asp.NumberOfActiveService;

            if (nActiveAsp < 0 || nActiveAsp > ActiveObjectCount)
            {
                // Example: 3 active objects and an ASP.NET count of 5 give (3<<32)|5 =
                // 0x0000000300000005. A count of -1 is masked to 0xFFFFFFFF in the low half.
                SelfRtMon.InvalidActiveServiceCount = (((long)ActiveObjectCount)<<32) | (nActiveAsp&0xFFFFFFFF);
            }
            
            RawRecord rawRec = new RawRecord(AgentSendPriority.LOSABLE_HIGH, RootRawDataType.ACTIVE_SERVICE_LIST);
            int serviceCount = 0;

            // Per-item failures are only counted while the loop runs, and just the last message is
            // kept. A single summary line is logged afterwards instead of one line per item.
            string lastExceptionString = string.Empty;
            int exceptionCount = 0;
            try
            {
                IEnumerator serviceItr = meter.elements();
                RawRecord listRec = new RawRecord();
                // A fresh timestamp is taken for the stack-trace check, while each serialized
                // record uses the now passed in by the manager.
                long now2 = TimeUtil.currentJavaUtcTimeMillis();
                while (serviceItr.MoveNext())
                {
                    // Counted before any checks, so null entries and entries that fail still add
                    // to serviceCount and to the dump threshold.
                    serviceCount++;
                    try
                    {
                        ActiveObject s = (ActiveObject) serviceItr.Current;
                        if (s == null)
                            continue;
                        if (ConfValue.s_enable_auto_stack_trace && s.NeedStackTrace(now2) && s.Thread!=null) {
                            // The callback writes the transaction id, the service hash and the
                            // line count, then one AgentText stack-trace id per call-stack line,
                            // and sends the result as a low-priority STACK_TRACE record.
                            var ti = extension.ThreadDumpInfo.CreateAutoStackInfo(s, (_ti, text) => {
                                RawRecord rawRec2 = new RawRecord(AgentSendPriority.LOSABLE_LOW, RootRawDataType.STACK_TRACE);
                                RawRecord listRec2 = new RawRecord();

                                listRec2.WriteInt64(_ti.ActiveObject.TxID);
                                listRec2.WriteEncodedInt32(_ti.ActiveObject.ServiceHash);
                                var lines = extension.ThreadDumper.CallStackAsLines(text);
                                listRec2.WriteInt32(lines.Length);

                                var ids = new int[lines.Length];
                                for (int i=0; i < lines.Length; i++) {
                                    ids[i] = AgentText.addStackTrace(lines[i]);
                                    listRec2.WriteEncodedInt32(ids[i]);
                                }
                                rawRec2.WriteListRecord(listRec2);
                                NetworkCommand.SendRawRecord(rawRec2);
                            });
                            aries.extension.ThreadDumper.Instance.EnqueueAutoStack(ti);
                        }
                        
                        RawRecord d = RawRecord.CreateFromActiveObject(s, now);
                        listRec.WriteRecord(d, false);
                    }
                    catch (Exception e)
                    {
                        exceptionCount++;
                        lastExceptionString = e.ToString();
                    }
                }
                
                rawRec.WriteListRecord(listRec);
            }
            catch (Exception e)
            {
                // A failure outside the per-item handler logs the error and returns. Nothing is
                // sent, and the over-limit counter is left unchanged.
                Logger.info("COM011",  e.ToString(), false);
                return;
            }
            
            if (exceptionCount != 0)
            {
                // Example prefix: "[2 / 10] " means 2 of 10 enumerated entries failed.
                string s = string.Format("[{0} / {1}] ", exceptionCount, serviceCount);
                Logger.info("COM011",  s+lastExceptionString, false);
            }
            NetworkCommand.SendRawRecord(rawRec);

            // Example: with a limit of 100 and an over-count of 3, the third consecutive run above
            // 100 calls dump() and restarts the count.
            if (serviceCount > ConfValue.s_dump_active_service)
            {
                dump_active_service_over_count++;
                if (dump_active_service_over_count >= ConfValue.s_dump_active_service_over_count)
                {
                    dump_active_service_over_count = 0;
                    ServiceDumpWorker.Instance.dump();
                }
            }
            else
            {
                dump_active_service_over_count = 0;
            }
        }

        public int interval()
        {
            return 1;
        }
    }
}
