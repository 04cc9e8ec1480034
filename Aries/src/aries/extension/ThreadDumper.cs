/*
 * Captures the managed call stack of another thread by suspending it, taking a StackTrace and
 * resuming it. ThreadDumper is a process-wide singleton whose constructor creates an instant and
 * an auto CallStackThread worker and starts a background monitor thread. Requests are queued as
 * ThreadDumpInfo objects, and instant requests carry a wait handle that GetInstantCallStack blocks
 * on. While a thread is suspended it is listed in a shared table, and the monitor resumes any
 * entry that has been listed for two seconds or more. Helpers trim the product's own frames from
 * the text and split it into frame lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;
using aries.command.handler;
using aries.control;
using aries.Base;
using aries.runtime.tracer;

namespace aries.extension
{
    public class ThreadDumper
    {
    

        private readonly Thread _monitorThread;
        private readonly CallStackThread _instantCallStackThread;
        private readonly CallStackThread _autoCallStackThread;

        /// <summary>
        /// Full name of the Interception type. RemoveProductCallstack drops stack text up to and
        /// including the last line that contains it. The field stays null if the static
        /// constructor's lookup throws.
        /// </summary>
        private static readonly string ProductCallstackMark;

        public const string At = "   at ";
        private static readonly object _lockCallstack = new object();

        private static readonly ThreadDumper _instance = new ThreadDumper();
        private static DateTime _lastDumpTime;

        static ThreadDumper()
        {
            try
            {
                ProductCallstackMark = typeof(Interception).FullName;
            }
            catch (Exception)
            {
            }
        }

        public static DateTime LastDumpTime
        {
            get { return _lastDumpTime; }
        }

        public static ThreadDumper Instance
        {
            get { return _instance; }
        }


        /// <summary>
        /// Suspended threads mapped to the UTC time they were registered, guarded by _lockResume.
        /// _cleanedThreads is scratch space used while ClearResumeThreads removes entries.
        /// </summary>
        private static readonly Dictionary<Thread, DateTime> _suspendedThreads = new Dictionary<Thread, DateTime>(100);
        private static readonly List<Thread> _cleanedThreads = new List<Thread>(100);
        private static readonly object _lockResume = new object();

        public void RegisterSuspendThread(Thread thread)
        {
            lock (_lockResume)
            {
                // Registering a thread that is already listed refreshes its timestamp instead of
                // adding a duplicate.
                _suspendedThreads[thread] = DateTime.UtcNow;
            }
        }

        public bool IsSuspendedThread(Thread thread)
        {
            lock (_lockResume)
            {
                return _suspendedThreads.ContainsKey(thread);
            }
        }

        public void UnregisterSuspendThread(Thread thread)
        {
            lock (_lockResume)
            {
                try
                {
                    _suspendedThreads.Remove(thread);

                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Returns how many threads were resumed in this pass.
        /// </summary>
        public int ClearResumeThreads()
        {
            DateTime now = DateTime.UtcNow;
            int count = 0;
            lock (_lockResume)
            {
                try
                {
                }
                finally
                {
                    // Example: a thread registered at second 0 is skipped by a pass at second 1.5
                    // and resumed by the pass at 2.5. If Resume throws, the thread stays listed
                    // and is retried on the next pass.
                    foreach (var pair in _suspendedThreads)
                    {
                        if ((now - pair.Value).TotalSeconds >= 2)
                        {
                            try
                            {
                                pair.Key.Resume();
                                _cleanedThreads.Add(pair.Key);
                            }
                            catch
                            {

                            }
                        }
                    }

                }
                // Removal waits until after the loop because a Dictionary cannot be modified while
                // it is being enumerated.
                count = _cleanedThreads.Count;
                foreach (var t in _cleanedThreads)
                {
                    _suspendedThreads.Remove(t);
                }
                _cleanedThreads.Clear();
            }

            return count;
        }

        private ThreadDumper()
        {
            _instantCallStackThread = new CallStackThread(this, ThreadMon.ThreadNamePrefix + "ThreadDumper-inst");
            _autoCallStackThread = new AutoCallStackThread(this, ThreadMon.ThreadNamePrefix + "ThreadDumper-auto");
            _monitorThread = new Thread(monitorFunc) { IsBackground = true, Name = ThreadMon.ThreadNamePrefix + "ThreadDumper-monitor", };
            _monitorThread.Start();
        }


        public void EnqueueAutoStack(ThreadDumpInfo ti)
        {
            _autoCallStackThread.Enqueue(ti, ConfValue.s_callstack_max_auto_queue);
        }

        public bool EnqueueInstantStack(ThreadDumpInfo ti)
        {
            return _instantCallStackThread.Enqueue(ti, ConfValue.s_callstack_max_instant_queue);
        }

        private void monitorFunc()
        {
            try
            {
                while (true)
                {
                    // Each pass waits through ExitOrSleep(1000) and ends the thread once that
                    // returns true. Otherwise it resumes stale suspensions and logs the count when
                    // it is nonzero.
                    bool reached_term = AppDomainMonitor.ExitOrSleep(1000);
                    if (reached_term)
                        break;

                    int r = ClearResumeThreads();
                    if (r != 0)
                    {
                        Logger.info("COM014", string.Format("ResumeLockThreads = {0}", r), false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [SecuritySafeCritical]
        public string GetCallStack(Thread targetThread)
        {
            string content = "";
            if (targetThread == null)
            {
                return content;
            }

            if (SafeNativeMethod.IsDebuggerPresent())
            {
                return "Can not get callstack because there is a debugger being attached to this process";
            }

            // The lock lets only one dump through this method run at a time. _lastDumpTime is in
            // local time, unlike the UTC stamps in the suspension table.
            lock (_lockCallstack)
            {
                _lastDumpTime = DateTime.Now;
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                try
                {
                    if (!targetThread.IsAlive)
                        return "";
                    // After the suspend, registration, capture and resume all run inside the
                    // finally of an empty try, which a thread abort does not interrupt midway.
                    targetThread.Suspend();

                    try
                    {

                    }
                    finally
                    {
                        // While registered, the target is resumed by the monitor thread if it is
                        // still suspended two or more seconds later, for example when capturing
                        // the trace takes that long.
                        this.RegisterSuspendThread(targetThread);

                        try
                        {
                            // The second argument selects whether file and line information is
                            // captured. If capture fails, the failure is swallowed and content
                            // stays empty.
                            StackTrace trace = new StackTrace(targetThread, ConfValue.s_callstack_sourceinfo);
                            content = trace.ToString();
                        }
                        catch
                        { }

                        try
                        {
                            try
                            {
                                targetThread.Resume();
                            }
                            catch
                            { }
                        }
                        finally
                        {
                            // The thread leaves the table here whether or not Resume succeeded.
                            this.UnregisterSuspendThread(targetThread);
                        }
                    }
                }
                catch
                {
                    //exception thrown, the thread may have died
                }
            }


            return content;
        }

        /// <summary>
        /// Hands the request to the instant worker and waits up to ConfValue.s_callstack_timeout
        /// milliseconds. An empty string means the thread was null or the queue refused the
        /// request. On timeout a marker such as "(callstack-timeout: 3000)" is returned instead.
        /// The using block closes the wait handle, and any later Set on the request then does
        /// nothing.
        /// </summary>
        public string GetInstantCallStack(Thread thread)
        {
            if (thread == null)
            {
                return "";
            }

            using (ThreadDumpInfo stackInfo = ThreadDumpInfo.CreateInstantStackInfo(thread))
            {
                if (!EnqueueInstantStack(stackInfo))
                {
                    return "";
                }

                if (stackInfo.WaitForDump(ConfValue.s_callstack_timeout))
                {
                    return stackInfo.CallStackDumped;
                }
                else
                {
                    return string.Format("(callstack-timeout: {0})", ConfValue.s_callstack_timeout);
                }
            }
        }

        /// <summary>
        /// Returns the text that follows the line holding the last occurrence of
        /// ProductCallstackMark. For lines A, an Interception frame and B, the result is line B.
        /// Text without the mark comes back unchanged, and a mark on the final line with no newline
        /// after it yields an empty string.
        /// </summary>
        internal static string RemoveProductCallstack(string parameter)
        {
            if (parameter == null || string.IsNullOrEmpty(parameter))
            {
                return "";
            }

            int idx = parameter.LastIndexOf(ProductCallstackMark);
            if (idx == -1)
            {
                return parameter;
            }

            //remainning
            int idx2 = parameter.IndexOf(Environment.NewLine, idx); // skip this line containning this 
            if (idx2 == -1)
            {
                return "";
            }

            return parameter.Substring(idx2 + Environment.NewLine.Length);
        }

        public static string[] CallStackAsLines(string text)
        {
            var content = RemoveProductCallstack(text);
            StringReader sr = new StringReader(content);
            List<string> lines = new List<string>();
            while (true)
            {
                var line = sr.ReadLine();
                if (line == null)
                {
                    break;
                }

                // Everything up to and including "   at " is dropped, so "   at Foo.Bar()" becomes
                // "Foo.Bar()". Lines left shorter than 3 characters, such as blank ones, are
                // skipped.
                int idx = line.IndexOf(ThreadDumper.At);
                if (idx != -1)
                {
                    line = line.Substring(ThreadDumper.At.Length + idx);
                }

                if (line.Length < 3)
                {
                    continue;
                }

                lines.Add(line);
            }

            return lines.ToArray();
        }



    }

    /// <summary>
    /// Describes one dump request. Instant requests own a manual-reset wait handle that the
    /// requester blocks on. Auto requests carry an ActiveObject whose Thread is dumped, a callback
    /// and a DumpCount starting at 1. Auto requests have no wait handle, so for them WaitForDump
    /// returns false at once and Set does nothing.
    /// </summary>
    public class ThreadDumpInfo : IDisposable
    {
        readonly Thread _threadToDump;     //dump线程
        readonly ActiveObject _o;
        readonly Action<ThreadDumpInfo, string> _afterDumpProc;

        EventWaitHandle _wait;

        public Thread ThreadToDump
        {
            get { return _threadToDump; }
        }

        public ActiveObject ActiveObject
        {
            get { return _o; }
        }

        public Action<ThreadDumpInfo, string> AfterDumpProc
        {
            get { return _afterDumpProc; }
        }

        public string CallStackDumped
        {
            get;
            set;
        }

        public int DumpCount
        {
            get;
            set;
        }

        private ThreadDumpInfo(Thread threadToDump)
        {
            _threadToDump = threadToDump;
            _wait = new EventWaitHandle(false, EventResetMode.ManualReset);
        }

        private ThreadDumpInfo(ActiveObject o, Action<ThreadDumpInfo, string> afterDumpProc)
        {
            _o = o;
            _threadToDump = _o.Thread;
            _afterDumpProc = afterDumpProc;
            DumpCount = 1;
        }

        public static ThreadDumpInfo CreateInstantStackInfo(Thread threadToDump)
        {
            return new ThreadDumpInfo(threadToDump);
        }

        public static ThreadDumpInfo CreateAutoStackInfo(ActiveObject o, Action<ThreadDumpInfo, string> afterDumpProc)
        {
            return new ThreadDumpInfo(o, afterDumpProc);
        }

        public void Set()
        {
            if (_wait != null)
            {
                _wait.Set();
            }
        }

        /// <summary>
        /// Returns false on timeout, for auto requests, and after Dispose.
        /// </summary>
        public bool WaitForDump(int milliseconds)
        {
            return _wait != null && _wait.WaitOne(milliseconds);
        }

        public void Dispose()
        {
            if (_wait != null)
            {
                _wait.Close();
                _wait = null;
            }
        }
    }
}
