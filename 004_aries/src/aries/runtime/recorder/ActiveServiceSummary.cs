/*
 * Runs once per second to publish the list of active services. It checks the active-object meter
 * against the ASP.NET Core service count, then serializes every active object into an
 * ACTIVE_SERVICE_LIST record. For objects that qualify, it queues an automatic stack dump whose
 * callback later sends a STACK_TRACE record. Failures on single objects are counted and logged
 * after the loop, while a failure of the whole iteration drops the record. A counter kept across
 * calls triggers a full service dump after the active count stays above a configured limit for
 * enough consecutive calls.
 */
using aries.Base;
using aries.core;
using aries.lang;
using aries.lang.record;
using aries.runtime.tracer;
using System;

namespace aries.runtime.recorder
{
    public class ActiveServiceSummary : IPerformanceRecorder
    {
        /// <summary>
        /// Number of consecutive calls in which the active count exceeded the dump threshold;
        /// reset() and any call at or below the threshold set it back to 0.
        /// </summary>
        private int dump_active_service_over_count = 0;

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
            tracer.ActiveObjectMeter meter = tracer.ActiveObjectMeter.
                Instance;
            int count = meter.getActiveObjectCount();
            int countAspNetCore = AriesAspNetCoreProxy.AspNetCoreServiceTrace.Instance.NumberOfActiveService;

            // A negative or larger-than-meter ASP.NET Core count is recorded by packing both
            // values into one long: meter count in the high 32 bits, ASP.NET Core count in the low
            // 32 bits, e.g. count 3 and 5 give (3 << 32) | 5.
            if (countAspNetCore < 0)
            {
                // Masking to 32 bits keeps a negative count's sign extension from overwriting the
                // high half.
                ulong ac = ((ulong)countAspNetCore & 0xFFFFFFFF);
                ulong ic = ((ulong)count << 32);

                SelfRtMon.InvalidActiveServiceCount = unchecked((long)(ic | ac));
            }
            else if (countAspNetCore > count) 
            {
                ulong ac = ((ulong)countAspNetCore & 0xFFFFFFFF);
                ulong ic = ((ulong)count << 32);

                SelfRtMon.InvalidActiveServiceCount = unchecked((long)(ic | ac));
            }

            RawRecord raw = new RawRecord(core.AgentSendPriority.LOSABLE_HIGH, core.RootRawDataType.ACTIVE_SERVICE_LIST);

            int x = 0;
            string strEx = string.Empty;
            int xexCount = 0;
            try
            {
                var itr = meter.elements();
                RawRecord recordList = new RawRecord();
                long ct = extension.TimeUtil.currentJavaUtcTimeMillis();
                while (itr.MoveNext())
                {
                    // Counts every element visited, including nulls and ones that throw, so the
                    // threshold check below uses this total.
                    x++;
                    try
                    {
                        var ao = (ActiveObject)itr.Current;
                        if(ao == null)
                        {
                            continue;
                        }
                        if (control.ConfValue.s_enable_auto_stack_trace && ao.NeedStackTrace(ct) && ao.Thread != null)
                        {
                            // The callback runs when the dumper processes the queued request; it
                            // sends the transaction id, service hash, line count and one
                            // registered text hash per stack line.
                            extension.ThreadDumpInfo ti = extension.ThreadDumpInfo.CreateAutoStackInfo(ao, (dump, text) => {
                                RawRecord record = new RawRecord(AgentSendPriority.LOSABLE_LOW, RootRawDataType.STACK_TRACE);
                                RawRecord raw1 = new RawRecord();
                                raw1.WriteInt64(dump.ActiveObject.TxID);
                                raw1.WriteEncodedInt32(dump.ActiveObject.ServiceHash);
                                string[] stacks = extension.ThreadDumper.CallStackAsLines(text);
                                raw1.WriteInt32(stacks.Length);
                                int[] hash = new int[stacks.Length];
                                for (int i = 0; i < stacks.Length; i++)
                                {
                                    hash[i] = AgentText.addStackTrace(stacks[i]);
                                    raw1.WriteEncodedInt32(hash[i]);
                                }
                                record.WriteListRecord(raw1);
                                NetworkCommand.SendRawRecord(record);
                            });
                            extension.ThreadDumper.Instance.EnqueueAutoStack(ti);
                        }
                        var r = RawRecord.CreateFromActiveObject(ao, now);
                        recordList.WriteRecord(r);
                    }
                    catch (Exception e)
                    {
                        xexCount++;
                        // Only the last exception text is kept; the log line prefixes it with
                        // failures over elements visited, e.g. "[2 / 40] ".
                        strEx = e.ToString();
                    }
                }
                raw.WriteListRecord(recordList);
            }
            catch (Exception e)
            {
                Logger.info("COM011", e.ToString());
                // Returning here skips both sending and the threshold bookkeeping for this call.
                return;
            }
            if(xexCount > 0)
            {
                string str = string.Format("[{0} / {1}] ", xexCount, x);
                Logger.info("COM011", str + strEx);
            }
            NetworkCommand.SendRawRecord(raw);
            if (x > control.ConfValue.s_dump_active_service)
            {
                this.dump_active_service_over_count++;
                // Example: with a threshold of 100 and an over-count of 3, three consecutive calls
                // with more than 100 elements trigger one dump and restart the count.
                if (this.dump_active_service_over_count >= control.ConfValue.s_dump_active_service_over_count)
                {
                    this.dump_active_service_over_count = 0;
                    runtime.handler.ServiceDumpWorker.Instance.dump();
                }
            }
            else
            {
                this.dump_active_service_over_count = 0;
            }
        }

        public int interval()
        {
            return 1;
        }
    }
}
