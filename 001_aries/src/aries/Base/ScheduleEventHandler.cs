/*
 * Runs queued callbacks on one background thread. addEvent puts an IScheduleEventHandler or
 * ScheduleProcedure into a locked EventQueue and signals a named auto-reset event. addDelayEvent
 * keeps a per-procedure countdown that PromoteDelayEvent lowers on each loop pass and moves into
 * the queue once it reaches zero. Run waits up to a second per pass, runs daily log cleanup,
 * promotes delayed events, optionally fetches GC data from an external service, then drains the
 * queue. The static constructor creates the singleton, whose constructor starts the thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;
using aries.util;
using aries.command.handler;
using aries.runtime;
using aries.extension;
using aries.runtime.recorder;
using comval = aries.control.ConfValue;
using conf = aries.control.AppConfig;
using System.Security;

namespace aries.Base
{
    [SecuritySafeCritical]
    public class ScheduleEventHandler
    {
        /// <summary>
        /// EventQueue locks internally, so enqueues from any thread and dequeues on the worker need
        /// no extra locking here.
        /// </summary>
        private readonly EventQueue _exeQueue = new EventQueue(1024);
        /// <summary>
        /// Maps each delayed procedure to its remaining passes; adding the same procedure again
        /// replaces its countdown rather than queuing it twice.
        /// </summary>
        private readonly Dictionary<ScheduleProcedure, int> _lazyQueue = new Dictionary<ScheduleProcedure, int>(1024);
        /// <summary>
        /// Time of the last log cleanup; MinValue makes the first check run it.
        /// </summary>
        private DateTime _dailyTimer = DateTime.MinValue;

        private readonly Thread _thread;
        private readonly EventWaitHandle _waitEvent;

        private static readonly ScheduleEventHandler _instance;
        public static ScheduleEventHandler Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The worker clears this flag and then makes one GC query per time it is set.
        /// </summary>
        private bool _checkPerfCounter = false;
        public bool CheckPerfCounter
        {
            set { _checkPerfCounter = value; }
        }

        /// <summary>
        /// The event grants everyone full control but denies changing its permissions, and its name
        /// includes the instance name. createdNew is not checked, so an event that already exists
        /// under that name is opened.
        /// </summary>
        [SecuritySafeCritical]
        protected ScheduleEventHandler()
        {
            SecurityIdentifier worldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            security.AddAccessRule(new EventWaitHandleAccessRule(worldSid,        
                EventWaitHandleRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new EventWaitHandleAccessRule(worldSid,
                EventWaitHandleRights.ChangePermissions, AccessControlType.Deny));
            string eventHandlerKernelObjectName = string.Format(
                "{0}", string.Format(conf.AriesEventHandlerKernelObjectName,
                        ApplicationConfiguration.GetInstanceName()));
            bool createdNew;
            _waitEvent = new EventWaitHandle(false, EventResetMode.AutoReset, eventHandlerKernelObjectName, out createdNew, security);

            _thread = new Thread(new ThreadStart(Run))
            {
                IsBackground = true,
                Name= ThreadMon.ThreadNamePrefix+"EventHandler",
            };
            _thread.Start();
        }

        /// <summary>
        /// Exceptions are swallowed, leaving Instance null, for example when the named event cannot
        /// be created.
        /// </summary>
        static ScheduleEventHandler()
        {
            try
            {
                _instance = new ScheduleEventHandler();
            }
            catch (Exception)
            {

            }
        }

        public void addEvent(IScheduleEventHandler objParam)
        {
            _exeQueue.enqueue(objParam);
            _waitEvent.Set();
        }

        public void addEvent(ScheduleProcedure objParam)
        {
            _exeQueue.enqueue(objParam);
            _waitEvent.Set();
        }

        /// <summary>
        /// Example: delaySeconds 3 stores 2, and the procedure is queued on the third loop pass,
        /// about three seconds if nothing else wakes the loop. Values of 1 or less are queued on
        /// the next pass.
        /// </summary>
        public void addDelayEvent(ScheduleProcedure objParam, int delaySeconds)
        {
            lock (_lazyQueue)
            {
                _lazyQueue[objParam] = delaySeconds - 1;
            }
        }

        /// <summary>
        /// Count is read before the lock only as a quick exit. Keys are collected first because the
        /// dictionary cannot be changed while it is being enumerated.
        /// </summary>
        internal void PromoteDelayEvent()
        {
            if (_lazyQueue.Count == 0)
            {
                return;
            }

            List<ScheduleProcedure> executableEvent = new List<ScheduleProcedure>();
            List<ScheduleProcedure> subtractEventKeys = new List<ScheduleProcedure>();

            lock (_lazyQueue)
            {
                foreach(var kv in _lazyQueue)
                {
                    if (kv.Value <= 0)
                    {
                        executableEvent.Add(kv.Key);
                    }
                    else
                    {
                        subtractEventKeys.Add(kv.Key);
                    }
                }
                if (subtractEventKeys.Count != 0)
                {
                    foreach (var delayEvent in subtractEventKeys)
                    {
                        _lazyQueue[delayEvent] -= 1;
                    }
                }
                if(executableEvent.Count != 0)
                {
                    foreach (var delayEvent in executableEvent)
                    {
                        _lazyQueue.Remove(delayEvent);
                        _exeQueue.enqueue(delayEvent);
                    }
                    // Run skips draining after a timeout, so setting the event makes the next
                    // WaitAny return at once and the promoted events run without another second's
                    // wait.
                    _waitEvent.Set();
                }
            }
        }

        [SecuritySafeCritical]
        public void Run()
        {
            // Cleanup runs once before the loop, and after that whenever a day has passed.
            CleanMaxAgedLogFiles();
            WaitHandle[] waitHandles = null;

            // Index 1 exists only when an exit event is provided, and WaitAny returning 1 then
            // ends the loop.
            if (AppDomainMonitor.ExitEvent == null)
            {
                waitHandles = new WaitHandle[] { _waitEvent };
            }
            else
            {
                waitHandles = new WaitHandle[] { _waitEvent, AppDomainMonitor.ExitEvent };
            }

            try
            {
                // Asserting FullTrust stops permission demands from callbacks walking further up
                // the stack; if the assert fails, the loop runs without it.
                NamedPermissionSet ps = new NamedPermissionSet("FullTrust");
                ps.Assert();
            }
            catch { }

            while (true)
            {
                try
                {
                    // Returns on a signal, on the exit event, or after 1000 ms.
                    int errorIndex = WaitHandle.WaitAny(waitHandles, 1000, false);
                    if (errorIndex == 1)
                    {
                        // break on exit.
                        break;
                    }
                    CleanMaxAgedLogFiles();
                    PromoteDelayEvent();
                    if (_checkPerfCounter)
                    {
                        _checkPerfCounter = false;
                        HeapDataFromExternalService();
                    }

                    // A timeout goes back to waiting without draining. A signal, or an exception
                    // logged above, falls through to the drain loop.
                    if (errorIndex == WaitHandle.WaitTimeout)
                    {
                        continue;
                    }
                }
                catch (ThreadAbortException e)
                {
                    Logger.error("AN012", "WaitAny - " + e.Message, false);
                }
                catch (Exception e)
                {
                    string msg = string.Format("WaitCount: {0}, {1}", waitHandles.Length, e.ToString());
                    Logger.error("AN012", msg, false);
                }
                // Drains until empty; a callback that throws is logged and the next item is
                // processed.
                while (_exeQueue.size() > 0)
                {
                    try
                    {
                        object strParam = _exeQueue.dequeue();
                        if (strParam == null)
                        {
                            break;
                        }
                        // An IScheduleEventHandler receives itself as the argument of its own
                        // ThreadFunc.
                        IScheduleEventHandler iStrParam = strParam as IScheduleEventHandler;
                        if (iStrParam != null)
                        {
                            iStrParam.ThreadFunc.Invoke(strParam);
                        }
                        else
                        {
                            ScheduleProcedure objParam = strParam as ScheduleProcedure;
                            if (objParam != null)
                            {
                                objParam.Invoke();
                            }
                        }
                        // Counted only for items that ran without throwing.
                        if (comval.s_enable_selfmon)
                            SelfRtMon.EventInstanceCount++;
                    }
                    catch (ThreadAbortException e)
                    {
                        Logger.error("AN012", "dequeue - " + e.Message, false);
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("WaitCount: {0}, {1}", waitHandles.Length, e.ToString());
                        Logger.error("AN012", msg, false);
                    }
                }
            }
        }

        /// <summary>
        /// Sends "get_perf:&lt;pid&gt;" over either a Unix domain socket path or the configured
        /// service port, with a 2 s receive and 1 s send timeout. An empty or missing reply stores
        /// GC info (0, 0). A three-field reply such as "True:…:512" stores (0, 512), while a first
        /// field of False stores nothing. Unparsable fields throw, and Run logs the exception.
        /// </summary>
        private void HeapDataFromExternalService()
        {
            int receiveTimeout = 2000;
            int sendTimeout = 1000;
            String readLine = null;
            bool isUnixDomainSocket;

            using (var sockCli = SocketExtension.CreateClientSocket(out isUnixDomainSocket))
            {
                if (sockCli == null)
                    return;
                var service = SocketExtension.CreateServiceEndPoint(isUnixDomainSocket ? aries.extension.ProfilerInterop.UnixDomainSocketFilePath : null, comval.s_aries_service_port);
                if (service == null)
                    return;
                sockCli.ReceiveTimeout = receiveTimeout;
                sockCli.SendTimeout = sendTimeout;

                try
                {

                    sockCli.Connect(service);
                }
                catch
                {
                    Logger.info("COM013", "service-pipe == (null)", false);
                    return;
                }
                sockCli.WriteString("get_perf:" + InterceptionIndirect.ProcessId);
                readLine = sockCli.ReadString();
            }

            if (String.IsNullOrEmpty(readLine))
            {
                HeapUsage.SetGCInfo(0, 0);
                return;
            }
            string[] data = readLine.Split(':');
            if (data.Length == 3)
            {
                bool ret = Boolean.Parse(data[0]);
                int hr = 0;
                Int32 total_mem = Int32.Parse(data[2]);
                if (ret)
                {
                    HeapUsage.SetGCInfo(hr, total_mem);
                }
            }
        }

        /// <summary>
        /// Cleanup runs at most once per 24 hours, on the first loop pass after that period ends.
        /// </summary>
        internal void CleanMaxAgedLogFiles()
        {
            if ((DateTime.Now - _dailyTimer).TotalDays < 1)
            {
                return;
            }
            _dailyTimer = DateTime.Now;
            CleanLogFiles.Clean();
        }
    }
}
