/*
 * Runs agent jobs one at a time on a single background thread, owned by a singleton built in the
 * static constructor. Producers call addEvent, which enqueues into an EventQueue and signals an
 * auto-reset event. Run wakes on that signal or every second. Each pass does the daily log
 * cleanup, moves delayed jobs whose countdown has reached zero into the queue, and fetches GC data
 * from an external service when asked. It then drains the queue and invokes each job. Delayed jobs
 * are keyed by procedure, so adding one again replaces its delay. The loop ends when
 * AppDomainMonitor.ExitEvent is signalled.
 */
using aries.command.handler;
using aries.control;
using aries.@extension;
using aries.runtime;
using aries.runtime.recorder;
using aries.util;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace aries.Base
{
    /// <summary>
    /// Timer handler for performance-dumping, agent-dump executions
    /// </summary>
    public class ScheduleEventHandler
    {
        /// <summary>
        /// Null if the constructor threw, in which case Instance returns null.
        /// </summary>
        private static readonly ScheduleEventHandler _instance;

        private readonly EventQueue _exeQueue = new EventQueue(1024);

        /// <summary>
        /// Maps each delayed procedure to the ticks it has left, and is guarded by locking the
        /// dictionary itself.
        /// </summary>
        private readonly Dictionary<ScheduleProcedure, int> _lazyQueue = new Dictionary<ScheduleProcedure, int>(1024);

        private readonly Thread _thread;

        private readonly EventWaitHandle _waitEvent;

        /// <summary>
        /// Set through CheckPerfCounter and consumed by the next pass of Run.
        /// </summary>
        private bool _checkPerfCounter;

        /// <summary>
        /// Starting at MinValue makes the first CleanMaxAgedLogFiles call clean at once.
        /// </summary>
        private DateTime _dailyTimer = DateTime.MinValue;

        public static ScheduleEventHandler Instance
        {
            get
            {
                return _instance;
            }
        }

        public bool CheckPerfCounter
        {
            set
            {
                _checkPerfCounter = value;
            }
        }

        static ScheduleEventHandler()
        {
            try { _instance = new ScheduleEventHandler(); }
            catch (Exception e)
            {
                LogImpl.TraceOutput("ScheduleEventHandler cctor: " + e.ToString());
            }
        }

        protected ScheduleEventHandler()
        {
            string name = string.Format(
                AppConfig.AriesEventHandlerKernelObjectName,
                ApplicationConfiguration.GetInstanceName()
                );

            // On Windows the event is a named kernel object, so anything opening the same name
            // shares it. Elsewhere it is unnamed and local to this object.
            if (ProfilerInterop.IsWindowsPlatform)
            {
                bool result;
                this._waitEvent = new EventWaitHandle(
                    false,
                    EventResetMode.AutoReset,
                    name,
                    out result
                    );
            }
            else
            {
                this._waitEvent = new EventWaitHandle(false, EventResetMode.AutoReset); // one-shot event mode
            }

            // A background thread does not keep the process alive. It starts inside the
            // constructor, so Run begins before the static constructor has finished.
            _thread = new Thread(Run)
            {
                IsBackground = true,
                Name = ThreadMon.ThreadNamePrefix + "EventHandler",
            };

            _thread.Start();
        }

        public void addEvent(IScheduleEventHandler objParam)
        {
            // Enqueue comes before Set, so the thread woken by the signal finds the item.
            this._exeQueue.enqueue(objParam);
            this._waitEvent.Set();
        }

        public void addEvent(ScheduleProcedure objParam)
        {
            this._exeQueue.enqueue(objParam);
            this._waitEvent.Set();
        }

        /// <summary>
        /// Stored as delaySeconds - 1 because promotion runs the job once the count reaches 0. With
        /// ticks about one second apart, delay 3 runs on about the third tick. A delay of 0 or less
        /// runs on the next tick.
        /// </summary>
        public void addDelayEvent(ScheduleProcedure objParam, int delaySeconds)
        {
            lock (this._lazyQueue)
            {
                _lazyQueue[objParam] = delaySeconds - 1;
            }
        }

        internal void PromoteDelayEvent()
        {
            // Count is read without the lock as a quick exit. An entry added at the same moment is
            // picked up on the next pass.
            if (_lazyQueue.Count == 0)
                return;

            List<ScheduleProcedure> procList = new List<ScheduleProcedure>();
            List<ScheduleProcedure> decreaseProcList = new List<ScheduleProcedure>();

            lock (this._lazyQueue)
            {
                // Keys are collected first because a Dictionary cannot be changed while it is
                // being enumerated.
                foreach (KeyValuePair<ScheduleProcedure, int> keyValuePair in _lazyQueue)
                {
                    if (keyValuePair.Value <= 0)
                    {
                        procList.Add(keyValuePair.Key);
                    }
                    else
                    {
                        decreaseProcList.Add(keyValuePair.Key);
                    }
                }

                if (decreaseProcList.Count != 0)
                {
                    foreach (var key in decreaseProcList)
                    {
                        // The countdown drops once for every pass of Run, and a signal from
                        // addEvent also causes a pass. Delays therefore run short while events
                        // keep arriving.
                        _lazyQueue[key]--;
                    }
                }

                if (procList.Count != 0)
                {
                    foreach (var key in procList)
                    {
                        _lazyQueue.Remove(key);
                        this._exeQueue.enqueue(key);
                    }

                    // One Set for the whole batch. The auto-reset event wakes WaitAny immediately,
                    // so promoted jobs are drained on the next pass.
                    this._waitEvent.Set();
                }
            }
        }

        public void Run()
        {
            CleanMaxAgedLogFiles();

            WaitHandle[] scheduledWaitHandles;

            if (AppDomainMonitor.ExitEvent == null)
            {
                // Index 1 can only come back when the exit event exists, so without it the loop
                // never ends.
                scheduledWaitHandles = new WaitHandle[] { _waitEvent };
            }
            else
            {
                scheduledWaitHandles = new WaitHandle[] { _waitEvent, AppDomainMonitor.ExitEvent };
            }

            while (true)
            {
                try
                {
                    // Returns 0 when signalled, 1 on exit, or WaitHandle.WaitTimeout after one
                    // second, which is the tick that drives cleanup and delay countdowns.
                    int index = WaitHandle.WaitAny(scheduledWaitHandles, 1000, false); // 1(second)

                    if (index == 1)
                    {
                        break;
                    }

                    CleanMaxAgedLogFiles();
                    PromoteDelayEvent();

                    // One-shot: the flag is cleared before each check, also when the check throws,
                    // so it must be set again for another poll.
                    if (this._checkPerfCounter)
                    {
                        this._checkPerfCounter = false;
                        HeapDataFromExternalService();
                    }

                    // A pass that ended by timeout skips draining. Items still arrive, because
                    // every enqueue here or in promotion also sets the event.
                    if (index == WaitHandle.WaitTimeout)
                    {
                        continue;
                    }
                }
                catch (ThreadAbortException e)
                {
                    Logger.error(AgentLogCodeDef.EventHandlerRunError, "WaitAny - " + e.Message, false);
                }
                catch (Exception e)
                {
                    string msg = string.Format("WaitCount: {0}, {1}", scheduledWaitHandles.Length, e.ToString());
                    Logger.error(AgentLogCodeDef.EventHandlerRunError, msg, false);
                }

                // Each job's exception is logged and the loop moves on, so one failing job does
                // not block the ones behind it.
                while (this._exeQueue.size() > 0)
                {
                    try
                    {
                        object obj = this._exeQueue.dequeue();
                        if (obj == null) break; // spurious wake

                        IScheduleEventHandler handler = obj as IScheduleEventHandler;
                        if (handler != null)
                        {
                            // The handler object is passed to its own ThreadFunc as the argument.
                            handler.ThreadFunc.Invoke(obj);
                        }
                        else
                        {
                            ScheduleProcedure proc = obj as ScheduleProcedure;
                            if (proc != null)
                            {
                                proc.Invoke();
                            }
                        }

                        // Counts every dequeued item, including ones that are neither handler nor
                        // procedure.
                        if (ConfValue.s_enable_selfmon)
                        {
                            SelfRtMon.EventInstanceCount++;
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                        Logger.error(AgentLogCodeDef.EventHandlerRunError, "dequeue - " + e.Message, false);
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("WaitCount: {0}, {1}", scheduledWaitHandles.Length, e.ToString());
                        Logger.error(AgentLogCodeDef.EventHandlerRunError, msg, false);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a client socket (Unix domain or TCP, as SocketExtension chooses) to the configured
        /// service port and sends "get_perf:" followed by the process id. The reply gives the GC
        /// count. Sends time out after 1 second and receives after 2 seconds.
        /// </summary>
        private void HeapDataFromExternalService()
        {
            int send_recv_timeout_msec = 1000; // 1 seconds
            int send_recv_timeout_msec_for_heap = 2000; // 2 seconds

            string heapInfoText = null;

            EndPoint ep;
            bool isUnixDomainSocket;
            using (Socket pipe = SocketExtension.CreateClientSocket(out isUnixDomainSocket))
            {
                if (pipe == null)
                    return;

                ep = SocketExtension.CreateServiceEndPoint(
                    (isUnixDomainSocket) ? ProfilerInterop.UnixDomainSocketFilePath : null,
                    ConfValue.s_aries_service_port
                    );

                if (ep == null)
                    return;

                pipe.ReceiveTimeout = send_recv_timeout_msec_for_heap;
                pipe.SendTimeout = send_recv_timeout_msec;
                try
                {
                    pipe.Connect(ep);
                }
                catch
                {
                    // The literal equals AgentLogCodeDef.Comp_Scheduler. Going through info means
                    // repeats of this line are throttled.
                    Logger.info("COM013", "service-pipe == (null)", false);
                    return;
                }

                SocketExtension.WriteString(pipe, "get_perf:" + InterceptionIndirect.ProcessId);

                heapInfoText = SocketExtension.ReadString(pipe);
            }

            // No reply, or an empty one, resets the GC info to zero.
            if (string.IsNullOrEmpty(heapInfoText))
            {
                HeapUsage.SetGCInfo(0, 0);
                return;
            }

            // Expects three fields separated by ':'. "True:5:12" gives active = true and a GC
            // count of 12, and the middle field is ignored. Any other field count leaves the GC
            // info unchanged, and a field that fails to parse throws into Run's handler, where it
            // is logged.
            string[] tmp = heapInfoText.Split(':');
            if (tmp.Length == 3)
            {
                bool bActive = bool.Parse(tmp[0]);
                int nGcCount = int.Parse(tmp[2]);

                if (bActive)
                {
                    HeapUsage.SetGCInfo(0, nGcCount);
                }
            }
        }

        internal void CleanMaxAgedLogFiles()
        {
            // Runs at most once every 24 hours, counted from the last cleanup rather than from
            // midnight.
            if ((DateTime.Now - this._dailyTimer).TotalDays >= 1.0) // 86400 sec
            {
                this._dailyTimer = DateTime.Now;

                CleanLogFiles.Clean();
            }
        }
    }
}
