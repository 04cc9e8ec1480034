/*
 * Handles commands aimed at one in-flight transaction held by ActiveObjectMeter, named by a thread
 * id and a transaction id. detail writes a property map describing it, and getProfiles writes its
 * pending profile records. threadkill, interrupt, priority_change, suspend and resume act on its
 * Thread. Each handler looks the object up by thread id and compares TxID first. Except in
 * getProfiles, a missing object or a different TxID is logged through WriteInfo and nothing else
 * happens. Failures are logged rather than rethrown, and only detail and getProfiles write to the
 * result stream.
 */
using System;
using System.IO;
using System.Threading;

using aries;
using aries.lang;
using aries.net;
using aries.lang.profile;
using aries.runtime.tracer;
using aries.runtime;

namespace aries.command.handler
{
    public class ActiveService
    {
        /// <summary>
        /// Logged when no tracked object exists for the requested thread id.
        /// </summary>
        public const string THREAD_ENDED = "ActiveService was terminated";
        /// <summary>
        /// Logged when the thread id now belongs to a transaction other than the requested one.
        /// </summary>
        public const string THREAD_REUSED = "Thread was reused";

        /// <summary>
        /// Per-instance lock that makes suspend and resume check and change threadSuspended as one
        /// step.
        /// </summary>
        private object _lockInstance = new object();

        /// <summary>
        /// Writes one property map; optional fields are added only when their source value is set,
        /// so a reader must treat each key as possibly absent.
        /// </summary>
        public void detail(MemoryStream resultStream, InputPacketData packet)
        {
            Base.Logger.info("CM500", "detail - Signaled", false);
            MemoryStreamReader param = packet.GetReadStream();

            // Deserialize runs outside the try below, so a malformed request throws out of detail
            // instead of being logged by its catch.
            ActiveService_detail_input input = Deserialize(param);

            try
            {
                var obj = ActiveObjectMeter.Instance.get(input.thread);
                if (obj == null)
                {
                    WriteInfo(input.thread, "detail", THREAD_ENDED);
                    return;
                }
                // A different TxID means the thread has moved on to another transaction, so the
                // request no longer refers to live work.
                if (obj.TxID != input.txid)
                {
                    WriteInfo(input.thread, "detail", THREAD_REUSED);
                    return;
                }

                StreamTMAP prop = new StreamTMAP();

				string stack;
                // Without a Thread, placeholder thread fields are written and the stack starts
                // empty; it is shown as "(empty)" further down.
                if(obj.Thread != null)
                {
					ThreadMon.ThreadDetail(prop, obj.ContextId, out stack, false);
                }
                else
                {
                	ThreadMon.EmptyThreadInfo(prop);
                    stack = "";
                }
                
                prop.Append("serviceName", obj.ServiceName ?? "");
                prop.Append("elapsed", obj.CurrentPointTime);
                if (obj.browser_info != null)
                    prop.Append("browser", obj.browser_info);
                if (obj.ipaddr != null)
                    prop.AppendTinyBytes("ipaddr", obj.ipaddr);
                if (obj.http_method != null)
                    prop.Append("httpMethod", obj.http_method);
                if (obj.http_query != null)
                    prop.Append("httpQuery", obj.http_query);
                if (obj.login != null)
                    prop.Append("login", obj.login);

                // Written only when sql_hash is nonzero; sqlCurTime is CurrentPointTime minus
                // sql_start_time, so 5000 and 4200 give 800.
                if (obj.sql_hash != 0)
                {
                    prop.Append("sqlHash", obj.sql_hash);
                    prop.Append("sqlCurTime", obj.CurrentPointTime - obj.sql_start_time);
                }

                if (obj.externalCall != null)
                {
                    // Enum.GetName returns null for a value that is not a defined member, so that
                    // case is sent as "(unknown)".
                    string exname = Enum.GetName(typeof(aries.core.RemoteCallTypeDef), obj.ExternalCallType);
                    prop.Append("externalCallType", exname ?? "(unknown)");
                    prop.Append("externalCallHash", obj.externalCall.MethodDescHash);
                    long curTime = obj.CurrentPointTime - obj.externalCall.STime;
                    // Negative elapsed values are clamped to 0 before being sent.
                    prop.Append("externalCallCurTime", curTime < 0 ? 0 : curTime);
                }
                
                if (obj.guid != null)
                    prop.Append("guid", obj.guid);

                if (obj.TxID != 0)
                    prop.Append("txid", obj.TxID);

                if (obj.sql_count != 0)
                {
                    prop.Append("sqlCount", obj.sql_count);
                    prop.Append("sqlTime", obj.sql_time);
                }
                if (obj.externalCallCount != 0)
                {
                    prop.Append("externalCallCount", obj.externalCallCount);
                    prop.Append("externalCallTime", obj.externalCallTime);
                }

                if (obj.fetch_count != 0)
                    prop.Append("fetchCount", obj.fetch_count);

                if (obj.error_type_or_zero != 0)
                    prop.Append("errorCode", obj.error_type_or_zero);

                if (string.IsNullOrEmpty(stack))
                {
                    stack = "(empty)";
                }
                prop.Append("stack", stack);

                // cpuTime stays 0 when there is no Thread; a negative result from getThreadCpuTime
                // leaves the field out, for example -1.
                long cpuTime = 0;
                if(obj.Thread != null)
                {
					cpuTime = obj.getThreadCpuTime();
                }
                if (cpuTime >= 0)
                    prop.Append("cpuTime", cpuTime);

                prop.Append("threadSuspended", obj.threadSuspended);

                prop.Append("agentStartTime", obj.start_time);
                prop.Append("async", obj.IsAsync);

                // The map is written only after every field is appended, so an exception above
                // writes no map from this call.
                prop.WriteBytes(resultStream);

                Base.Logger.info("CM500", "detail - Completed", false);
            }
            catch (Exception e)
            {
                WriteInfo(input.thread, "detail", e.ToString());
            }
        }

        /// <summary>
        /// Reads the request by hand: a type byte, a pair count, then name and value pairs. Any
        /// type byte other than 0x32 returns a default input without reading further. For each pair
        /// the name is read here and SetValue reads the value from the same reader, so it must
        /// consume exactly that value's bytes. A count of zero or less yields defaults.
        /// </summary>
        private ActiveService_detail_input Deserialize(MemoryStreamReader param)
        {
            ActiveService_detail_input input = new ActiveService_detail_input();

            byte type = param.ReadByte();
            if (type != 0x32) // (char)'2'
            {
                return input;
            }

            int pairCount = param.ReadInt32();
            for(int i = 0; i < pairCount; i++) {
                string fName = param.ReadTinyString();
                input.SetValue(fName, param);
            }
            return input;
        }

        /// <summary>
        /// Aborts the target thread with an instance of HttpApplication's nested
        /// CancelModuleException, built through its non-public constructor with a false argument,
        /// as the abort state. A missing Thread returns silently, and a null instance is logged as
        /// not supported. Any exception, including one from Abort, is logged.
        /// </summary>
        public void threadkill(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader param = packet.GetReadStream();

            int tid = 0;
            try
            {
                var kv = (TMAP)TYPE.next(param);

                tid = kv.intValue("thread");
                long txid = kv.longValue("txid");

                var obj = ActiveObjectMeter.Instance.get(tid);
                if (obj == null)
                {
                    WriteInfo(tid, "threadkill", THREAD_ENDED);
                    return;
                }
                if (txid != obj.TxID)
                {
                    WriteInfo(tid, "threadkill", THREAD_REUSED);
                    return;
                }

                var targetThread = obj.Thread;
                if (targetThread == null)
                {
                    return;
                }

                object cancel = null;

                Type iisType = typeof(System.Web.HttpApplication);

                cancel = iisType.Assembly.CreateInstance(
                    "System.Web.HttpApplication+CancelModuleException", false,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                    null, new object[] { false },
                    System.Globalization.CultureInfo.CurrentCulture, null);

                if (cancel == null)
                {
                    WriteInfo(tid, "threadkill", "Not supported");
                    return;
                }

                var t = targetThread;
                targetThread = null;

                t.Abort(cancel);
            }
            catch (Exception e)
            {
                WriteInfo(tid, "threadkill", e.ToString());
            }
        }




        /// <summary>
        /// Writes the object's remaining profile entries as one RawRecord. Input that is not a map,
        /// a missing object, a TxID mismatch or a null profile array all return silently without
        /// writing.
        /// </summary>
        internal void getProfiles(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader param = packet.GetReadStream();

            int localId = 0;
            try
            {
                TMAP kv = TYPE.next(param) as TMAP;
                if (kv == null)
                {
                    return;
                }

                localId = kv.intValue("thread");
                long txid = kv.longValue("txid");
                
                ActiveObject obj = ActiveObjectMeter.Instance.get(localId);
                if (obj != null && obj.TxID == txid)
                {
                    PiData[] profiles = obj.remain();
                    
                    if (profiles == null)
                        return;

                    // The record takes the whole array by passing its full length as the count.
                    aries.lang.record.RawRecord rr = aries.lang.record.RawRecord.CreateFromRemainedProfile(
                        profiles, profiles.Length);
                    rr.WriteToStream(resultStream);
                }
            }
            catch (Exception e)
            {
                WriteInfo(localId, "getProfiles", e.ToString());
            }
        }

        /// <summary>
        /// Thread.Interrupt raises ThreadInterruptedException in the target the next time it waits,
        /// sleeps or joins, or at once if it is already blocked.
        /// </summary>
        public void interrupt(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader param = packet.GetReadStream();

            int tid = 0;
            try
            {
                TMAP kv = (TMAP)TYPE.next(param);

                tid = kv.intValue("thread");
                long txid = kv.longValue("txid");

                var obj = ActiveObjectMeter.Instance.get(tid);
                if (obj == null)
                {
                    WriteInfo(tid, "interrupt", THREAD_ENDED);
                    return;
                }
                if (txid != obj.TxID)
                {
                    WriteInfo(tid, "interrupt", THREAD_REUSED);
                    return;
                }

                Thread t = obj.Thread;
                if (t != null)
                {
                    t.Interrupt();
                }
            }
            catch (Exception e)
            {
                WriteInfo(tid, "interrupt", e.ToString());
            }
        }

        /// <summary>
        /// The priority integer is cast straight to ThreadPriority; a value the setter rejects
        /// throws, and that exception is logged.
        /// </summary>
        public void priority_change(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader param = packet.GetReadStream();

            int tid = 0;
            try
            {
                TMAP kv = (TMAP)TYPE.next(param);

                tid = kv.intValue("thread");
                long txid = kv.longValue("txid");
                int priority = kv.intValue("priority");

                var obj = ActiveObjectMeter.Instance.get(tid);
                if (obj == null)
                {
                    WriteInfo(tid, "priority_change", THREAD_ENDED);
                    return;
                }
                if (txid != obj.TxID)
                {
                    WriteInfo(tid, "priority_change", THREAD_REUSED);
                    return;
                }

                Thread t = obj.Thread;
                if (t != null)
                {
                    t.Priority = (ThreadPriority)priority;
                }
            }
            catch (Exception e)
            {
                WriteInfo(tid, "priority_change", e.ToString());
            }
        }

        /// <summary>
        /// Suspends the thread only when threadSuspended is false, then sets the flag. A repeated
        /// suspend is therefore a no-op and cannot stack suspensions that a single resume would not
        /// undo.
        /// </summary>
        public void suspend(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader param = packet.GetReadStream();

            int tid = 0;
            try
            {
                TMAP kv = (TMAP)TYPE.next(param);

                tid = kv.intValue("thread");
                long txid = kv.longValue("txid");

                var obj = ActiveObjectMeter.Instance.get(tid);
                if (obj == null)
                {
                    WriteInfo(tid, "suspend", THREAD_ENDED);
                    return;
                }
                if (txid != obj.TxID)
                {
                    WriteInfo(tid, "suspend", THREAD_REUSED);
                    return;
                }

                Thread t = obj.Thread;
                if (t != null)
                {
                    lock (_lockInstance)
                    {
                        if (!obj.threadSuspended)
                        {
                            t.Suspend();
                        }

                        // Reached only if Suspend did not throw, so the flag matches a call that
                        // was actually made.
                        obj.threadSuspended = true;
                    }
                }
            }
            catch (Exception e)
            {
                WriteInfo(tid, "suspend", e.ToString());
            }
        }

        /// <summary>
        /// Resumes only when threadSuspended is set, then clears it. Any exception from Resume is
        /// swallowed, so the flag is cleared even if the call failed.
        /// </summary>
        public void resume(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader param = packet.GetReadStream();

            int tid = 0;
            try
            {
                TMAP kv = (TMAP)TYPE.next(param);

                tid = kv.intValue("thread");
                long txid = kv.longValue("txid");

                var obj = ActiveObjectMeter.Instance.get(tid);
                if (obj == null)
                {
                    WriteInfo(tid, "resume", THREAD_ENDED);
                    return;
                }
                if (txid != obj.TxID)
                {
                    WriteInfo(tid, "resume", THREAD_REUSED);
                    return;
                }

                var t = obj.Thread;

                if (t != null)
                {
                    lock (_lockInstance)
                    {
                        if (obj.threadSuspended)
                        {
                            // Resume runs in a finally block because a thread abort is held off
                            // until a finally block completes.
                            try
                            {
                            }
                            finally
                            {
                                try { t.Resume(); }
                                catch { }
                            }

                            obj.threadSuspended = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteInfo(tid, "resume", e.ToString());
            }
        }

        /// <summary>
        /// Logs at info level with the command name and thread id; it writes nothing to the result
        /// stream.
        /// </summary>
        private void WriteInfo(int tid, string funcName, string msg)
        {
            Base.Logger.info("CM500", funcName + "[tid: " + tid + "] " + msg, false);
        }
    }
}
