/*
 * Handles control commands aimed at one tracked running transaction. Each handler reads its
 * parameters from the packet, looks up the ActiveObject in ActiveObjectMeter by thread id, and
 * goes on only if that object's TxID still equals the requested txid. detail decodes its input
 * with its own reader into ActiveService_detail_input and writes a key/value StreamTMAP to the
 * result stream. The other handlers decode a generic TMAP and either write a raw profile record or
 * act on the managed Thread. Mismatches and caught exceptions go to the log through WriteInfo
 * rather than into the result stream, except getProfiles, which returns silently on a mismatch.
 * suspend and resume share one lock and the ActiveObject's threadSuspended flag.
 */
using System;
using System.IO;
using System.Threading;

using lorroren.net;
using lorroren.result;
using lorroren.io;
using lorroren.lang;
using lorroren.lang.profile;
using lorroren.lang.record;
using lorroren.control;
using lorroren.extension;
using lorroren.runtime.tracer;
using lorroren.runtime.tracer.adapter;
using Logger = lorroren.Base.Logger;

namespace lorroren.command.handler
{
    /// <summary>
    /// Parameters of a detail request, filled pair by pair by Deserialize; any field absent from
    /// the packet keeps its default of 0.
    /// </summary>
    public class ActiveService_detail_input {
        public int thread;
        public long txid;
        public int priority;

        public void SetValue(string name, MemoryStreamReader reader)
        {
            // The type tag is consumed and not checked; an unknown name's whole value is skipped.
            if (name != "thread" && name != "txid" && name != "priority") { TYPE.next(reader); return; }
            // For the three known names the type tag is read first, then an Int32 or Int64 value
            // chosen by the name alone, whatever the tag holds.
            ProtocolTYPE protocolTYPE = reader.ReadType();
            if (name == "thread")
            {
                thread = reader.ReadInt32();
            }
            else if (name == "txid")
            {
                txid = reader.ReadInt64();
            }
            else if (name == "priority")
            {
                priority = reader.ReadInt32();
            }
        }
    }

    public class ActiveService
    {
        /// <summary>
        /// Logged when no ActiveObject is registered for the requested thread id.
        /// </summary>
        public const string THREAD_ENDED = "ActiveService was terminated";
        /// <summary>
        /// Logged when the thread id is registered but its current TxID differs from the requested
        /// txid, so the request names an earlier transaction on that thread.
        /// </summary>
        public const string THREAD_REUSED = "Thread was reused";

        #region :
        public void detail(MemoryStream resultStream, InputPacketData packet)
        {
            Logger.info("CM500", "detail - Signaled", false);
            MemoryStreamReader inpacket = packet.GetReadStream();
            // Deserialize runs outside the try, so an exception while decoding reaches the caller
            // instead of the log.
            ActiveService_detail_input param = this.Deserialize(inpacket);
            try
            {
                // Both the lookup and the txid check must pass before any data is gathered; either
                // failure logs and returns with nothing written to resultStream.
                ActiveObject ao = ActiveObjectMeter.Instance.get(param.thread);
                if (ao == null)
                {
                    WriteInfo(param.thread, "detail", THREAD_ENDED);
                    return;
                }
                if (ao.TxID != param.txid)
                {
                    WriteInfo(param.thread, "detail", THREAD_REUSED);
                    return;
                }

                StreamTMAP result = new StreamTMAP();
                string tskStack = "";
                if (ao.Thread != null)
                {
                    // ThreadDetail fills the thread-level entries and returns the stack text
                    // through tskStack; without a managed Thread only placeholder entries are
                    // added and tskStack stays empty.
                    ThreadMon.ThreadDetail(result, ao.ContextId, out tskStack, false);
                }
                else
                {
                    ThreadMon.EmptyThreadInfo(result);
                }

                // Entries are appended in a fixed order; optional ones are left out when their
                // source is null or zero rather than sent as empty values.
                result.Append("serviceName", ao.ServiceName ?? "");
                result.Append("elapsed", ao.CurrentPointTime);

                if (ao.browser_info != null)
                {
                    result.Append("browser", ao.browser_info);
                }

                if (ao.ipaddr != null)
                {
                    result.AppendTinyBytes("ipaddr", ao.ipaddr);
                }

                if (ao.http_method != null)
                {
                    result.Append("httpMethod", ao.http_method);
                }

                if (ao.http_query != null)
                {
                    result.Append("httpQuery", ao.http_query);
                }

                if (ao.login != null)
                {
                    result.Append("login", ao.login);
                }

                if (ao.sql_hash != 0L)
                {
                    result.Append("sqlHash", ao.sql_hash);
                    // Time spent so far in the current SQL call: e.g. CurrentPointTime 5000 and
                    // sql_start_time 4200 give 800.
                    result.Append("sqlCurTime", ao.CurrentPointTime - ao.sql_start_time);
                }
                if (ao.externalCall != null)
                {
                    // Enum.GetName returns null for a value with no named member, and that case is
                    // sent as (unknown).
                    string txcalltype = Enum.GetName(typeof(lorroren.core.RemoteCallTypeDef), ao.ExternalCallType);
                    result.Append("externalCallType", txcalltype ?? "(unknown)");
                    result.Append("externalCallHash", ao.externalCall.MethodDescHash);
                    long curTime = ao.CurrentPointTime - ao.externalCall.STime;
                    // A negative gap, e.g. CurrentPointTime 100 against STime 105, is clamped to
                    // 0.
                    result.Append("externalCallCurTime", curTime < 0L ? 0L : curTime);
                }

				if(ao.guid != null)
				{
					result.Append("guid", ao.guid);
				}
				if(ao.TxID != 0)
				{
					result.Append("txid", ao.TxID);
				}

                if (ao.sql_count != 0)
                {
                    result.Append("sqlCount", ao.sql_count);
                    result.Append("sqlTime", ao.sql_time);
                }

                if (ao.externalCallCount != 0)
                {
                    result.Append("externalCallCount", ao.externalCallCount);
                    result.Append("externalCallTime", ao.externalCallTime);
                }

                if (ao.fetch_count != 0)
                {
                    result.Append("fetchCount", ao.fetch_count);
                }

                if (ao.error_type_or_zero != 0)
                {
                    result.Append("errorCode", ao.error_type_or_zero);
                }

                // An empty stack is replaced by a marker so the stack key is always present; which
                // marker depends only on whether the profiler runs on Windows.
                if (string.IsNullOrEmpty(tskStack))
                {
                    if(ProfilerInterop.IsWindowsPlatform)
                    {
                        tskStack = "(empty)";
                    }
                    else
                    {
                        tskStack = "(not-supported)";
                    }
                }
                result.Append("stack", tskStack);

                // cpuTime stays 0 when there is no managed Thread, so the entry is still sent; a
                // negative value from getThreadCpuTime drops the entry.
                long cpuTime = 0;

                if (ao.Thread != null)
                {
                    cpuTime = ao.getThreadCpuTime();
                }

                if (cpuTime >= 0)
                {
                    result.Append("cpuTime", cpuTime);
                }

                result.Append("threadSuspended", ao.threadSuspended);

                result.Append("agentStartTime", ao.start_time);

                result.Append("async", ao.IsAsync);

                // Serialized only after every entry is appended, so an exception partway through
                // leaves resultStream untouched.
                result.WriteBytes(resultStream);

                Logger.info("CM500", "detail - Completed", false);
            }
            catch (Exception ex)
            {
                WriteInfo(param.thread, "detail", ex.ToString());
            }
        }

        /// <summary>
        /// Reads a one-byte marker, a count, then that many name/value pairs. If the marker is not
        /// 50, an all-default input is returned and detail then looks up thread 0. SetValue skips
        /// unknown names so the loop stays in step with the stream.
        /// </summary>
        private ActiveService_detail_input Deserialize(MemoryStreamReader param)
        {

            ActiveService_detail_input outputValue = new ActiveService_detail_input();

            byte cmd = param.ReadByte();

            if (cmd != 50)
            {
                return outputValue;
            }

            int count = param.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = param.ReadTinyString();
                outputValue.SetValue(name, param);
            }
            return outputValue;
        }
        #endregion

        #region :
        /// <summary>
        /// Validates the target like the other handlers but does not act on the thread: when a
        /// Thread exists, the local methodAbort is null, so the request ends by logging Not
        /// supported.
        /// </summary>
        public void threadkill(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader inpacket = packet.GetReadStream();
            // thread starts at 0, so a failure before the id is read is logged with tid 0.
            int thread = 0;

            try
            {
                // If the decoded value is not a TMAP, param is null and the next line throws; the
                // catch logs it.
                TMAP param = TYPE.next(inpacket) as TMAP;
                thread = param.intValue("thread");
                long txid = param.longValue("txid");

                ActiveObject ao = ActiveObjectMeter.Instance.get(thread);
                if (ao == null)
                {
                    WriteInfo(thread, "threadkill", THREAD_ENDED);
                    return;
                }
                if (txid != ao.TxID)
                {
                    WriteInfo(thread, "threadkill", THREAD_REUSED);
                    return;
                }

                Thread t = ao.Thread;
                if (t == null) return;
                object methodAbort = null;
                if (methodAbort == null)
                {
                    WriteInfo(thread, "threadkill", "Not supported");
                    return;
                }
            }
            catch (Exception ex)
            {
                WriteInfo(thread, "threadkill", ex.ToString());
            }
        }

        /// <summary>
        /// Unlike its neighbours, returns silently on a non-map packet, a missing object, a txid
        /// mismatch or no remaining data; only exceptions are logged.
        /// </summary>
        internal void getProfiles(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader inpacket = packet.GetReadStream();
            int thread = 0;
            try
            {
                TMAP param = TYPE.next(inpacket) as TMAP;
                if (param == null)
                {
                    return;
                }
                thread = param.intValue("thread");
                long txid = param.longValue("txid");
                ActiveObject ao = ActiveObjectMeter.Instance.get(thread);
                if (ao == null)
                {
                    return;
                }
                if (ao.TxID != txid)
                {
                    return;
                }
                PiData[] remainedProfiles = ao.remain();
                if (remainedProfiles == null)
                {
                    return;
                }
                // The remaining profile entries are wrapped into one RawRecord, with the array
                // length as the count, and written straight to resultStream.
                RawRecord remainProfilePacket = RawRecord.CreateFromRemainedProfile(remainedProfiles, remainedProfiles.Length);
                remainProfilePacket.WriteToStream(resultStream);
            }
            catch (Exception ex)
            {
                WriteInfo(thread, "getProfiles", ex.ToString());
            }
        }

        public void interrupt(MemoryStream a, InputPacketData packet)
        {
            MemoryStreamReader inpacket = packet.GetReadStream();
            int thread = 0;
            try
            {
                TMAP param = TYPE.next(inpacket) as TMAP;
                thread = param.intValue("thread");
                long txid = param.longValue("txid");
                ActiveObject ao = ActiveObjectMeter.Instance.get(thread);
                if (ao == null)
                {
                    WriteInfo(thread, "interrupt", THREAD_ENDED);
                    return;
                }
                if (ao.TxID != txid)
                {
                    WriteInfo(thread, "interrupt", THREAD_REUSED);
                    return;
                }
                Thread t = ao.Thread;
                if (t != null)
                {
                    // Thread.Interrupt raises ThreadInterruptedException in the target when it is
                    // blocked in a wait, sleep or join, or at its next such block if it is
                    // running.
                    t.Interrupt();
                }
            }
            catch (Exception ex)
            {
                WriteInfo(thread, "interrupt", ex.ToString());
            }
        }

        public void priority_change(MemoryStream a, InputPacketData packet)
        {
            MemoryStreamReader inpacket = packet.GetReadStream();
            int thread = 0;
            try
            {
                TMAP param = TYPE.next(inpacket) as TMAP;
                thread = param.intValue("thread");
                long txid = param.longValue("txid");
                int priority = param.intValue("priority");

                ActiveObject ao = ActiveObjectMeter.Instance.get(thread);
                if (ao == null)
                {
                    WriteInfo(thread, "priority_change", THREAD_ENDED);
                    return;
                }
                if (ao.TxID != txid)
                {
                    WriteInfo(thread, "priority_change", THREAD_REUSED);
                    return;
                }
                Thread t = ao.Thread;
                if (t != null)
                {
                    // The raw int is cast to ThreadPriority (0 Lowest to 4 Highest, e.g. 2 is
                    // Normal); a value outside that range makes the setter throw, and the catch
                    // logs it.
                    t.Priority = (ThreadPriority)priority;
                }
            }
            catch (Exception ex)
            {
                WriteInfo(thread, "priority_change", ex.ToString());
            }
        }
        #endregion

        #region :
        /// <summary>
        /// Held by suspend and resume of this instance, so reading and changing threadSuspended and
        /// the Suspend or Resume call happen as one step.
        /// </summary>
        private object _lockInstance = new object();

        public void suspend(MemoryStream a, InputPacketData packet)
        {
            MemoryStreamReader inpacket = packet.GetReadStream();
            int thread = 0;

            try
            {
                TMAP param = TYPE.next(inpacket) as TMAP;
                thread = param.intValue("thread");
                long txid = param.longValue("txid");
                ActiveObject ao = ActiveObjectMeter.Instance.get(thread);
                if (ao == null)
                {
                    WriteInfo(thread, "suspend", THREAD_ENDED);
                    return;
                }
                if (ao.TxID != txid)
                {
                    WriteInfo(thread, "suspend", THREAD_REUSED);
                    return;
                }
                Thread t = ao.Thread;
                if (t != null)
                {
                    lock (_lockInstance)
                    {
                        // The flag makes a repeated suspend request a no-op and records the state
                        // that detail reports as threadSuspended.
                        if (!ao.threadSuspended)
                        {
                            t.Suspend();
                        }
                        ao.threadSuspended = true;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteInfo(thread, "suspend", ex.ToString());
            }
        }

        public void resume(MemoryStream a, InputPacketData packet)
        {
            MemoryStreamReader inpacket = packet.GetReadStream();
            int thread = 0;

            try
            {
                TMAP param = TYPE.next(inpacket) as TMAP;
                thread = param.intValue("thread");
                long txid = param.longValue("txid");

                ActiveObject ao = ActiveObjectMeter.Instance.get(thread);
                if (ao == null)
                {
                    WriteInfo(thread, "resume", THREAD_ENDED);
                    return;
                }
                if (ao.TxID != txid)
                {
                    WriteInfo(thread, "resume", THREAD_REUSED);
                    return;
                }
                Thread t = ao.Thread;
                if (t != null)
                {

                    lock (_lockInstance)
                    {

                        // Only a thread marked suspended is resumed, so resume on a running thread
                        // does nothing.
                        if (ao.threadSuspended)
                        {
                            // Resume runs inside a finally block, where the runtime defers a
                            // thread abort until the block ends, so the call is not cut off
                            // partway.
                            try
                            {
                            }
                            finally
                            {
                                try
                                {
                                    t.Resume();
                                }
                                catch
                                {
                                }
                            }
                            // Exceptions from Resume are swallowed above, so the flag is cleared
                            // even if the call failed.
                            ao.threadSuspended = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteInfo(thread, "resume", ex.ToString());
            }
        }
        #endregion

        #region :
        /// <summary>
        /// Writes one info line such as detail[tid: 12] ActiveService was terminated.
        /// </summary>
        void WriteInfo(int tid, string funcName, string msg)
        {
            lorroren.Base.Logger.info("CM500", funcName + "[tid: " + tid.ToString() + "] " + msg, false);
        }
        #endregion
    }
}
