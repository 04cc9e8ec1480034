/*
 * Batch keeps one static method profile context. On process exit it appends the exit code and
 * closes that profile, then waits up to five seconds each for throughput work and the network send
 * queue. CallStackThread runs a background loop that waits on its own work event, set by Enqueue,
 * and a shared exit event that ends the loop. It drains queued ThreadDumpInfo requests one at a
 * time, fills each with a captured call stack and signals it. CallStackThreadState holds the
 * handles and the queue, which the producer and the loop share under a lock on the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections;

#pragma warning disable 618

namespace aries.extension 
{
	using System.Threading;

	using aries.net;
	using aries.runtime;
	using aries.runtime.tracer;
	using aries.runtime.tracer.impl;
	using aries.core;
	using aries.Base;


	public class Batch 
    {
        static MethodProfileContext _context;
        static bool _isBatch;

        /// <summary>
        /// Registers the exit handler when the type is first used.
        /// </summary>
        static Batch()
        {
            Initialize();
        }

        public static void Initialize()
        {
            try
            {
                _context = null;
                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
            }
            catch 
            { }
        }

        static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            try
            {
                // Only a process that has had a context added counts as a batch; RemoveContext
                // clears the context but leaves this flag set.
                if(_isBatch == false)
                    return;

                if (_context != null)
                {
                    // The async server context decides between the synchronous and asynchronous
                    // post-process paths; both record the exit code first.
                    if (_context.AsyncServerContext == null)
                    {
                        ProfileMessageImpl.addMessage(_context.activeObject, 
                                    string.Format("[ExitCode: {0}]", Environment.ExitCode));

                        Interception.Profile_Postprocess(_context, null, null);
                    }
                    else
                    {
                        ProfileMessageImpl.addMessage(_context.activeObject,
                                    string.Format("[ExitCode: {0}]", Environment.ExitCode));

                        Interception.MethodProfile_AsyncPostprocess(_context, null, null);
                    }
                }

                // Each wait is capped at 5000 ms, so shutdown is not held up for long.
                AgentThroughputMeter.WaitForAllServiced(5000);

                NetManager.WaitForEmptySendQueue(5000);
            }
            catch { }
        }

        internal static void AddContext(MethodProfileContext context)
        {
            _context = context;

            _isBatch = _context != null;
        }

        internal static void RemoveContext()
        {
            _context = null;
        }

        internal static ActiveObject GetContext()
        {
            if(_context == null)
                return null;

            return _context.activeObject;
        }
	}

    public class CallStackThread
    {
        protected Thread _thread;
        protected string _threadName;
        protected ThreadDumper _dumper;

		public CallStackThreadState State
		{
			get { return _state;  }
		}

		protected CallStackThreadState _state = new CallStackThreadState();


        //constructor 
        public CallStackThread(ThreadDumper dumper, string threadName)
        {
            _threadName = threadName;
            _dumper = dumper;
            var manualEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

            // Index 0 is the work signal and index 1 is the exit event; the loop relies on this
            // order.
            _state.WaitsSignal = new EventWaitHandle[] { manualEvent, AppDomainMonitor.ExitEvent };

            _thread = CreateLoop(threadName, stackTraceThreadProcEntry);
        }

        protected Thread CreateLoop(string threadName, ParameterizedThreadStart threadFunc)
        {
            var thread = new Thread(threadFunc);
            thread.IsBackground = true;
            thread.Name = threadName;
            
            thread.Start(null);

            return thread;
        }

        protected void stackTraceThreadProcEntry(object obj)
        {
            try
            {
                stackTraceThreadFunc(ProcessInstantStackTrace);
            }
            catch
            {
            }
        }

        protected virtual void stackTraceThreadFunc(Action action)
        {
            EventWaitHandle[] waits = _state.WaitsSignal;
            while (true)
            {
                var w = WaitHandle.WaitAny(waits);
                // WaitAny returns the index of the signalled handle; index 1 is the exit event,
                // which ends the loop.
                if (w == 1)
                    break;

                // The event is manual-reset, so it is cleared before the drain; an Enqueue during
                // the drain sets it again and wakes the loop once more.
                waits[0].Reset();

                try
                {
                    action();
                }
                catch
                {
                }
            }
        }

        public bool Enqueue(ThreadDumpInfo ti, int maxQueue)
        {
            lock (_state.Queue)
            {
                // Requests beyond maxQueue are logged and refused, and the caller gets false.
                if (_state.Queue.Count >= maxQueue)
                {
                    Logger.info("COM014", string.Format("max-queue-dropped: {0}", maxQueue), false);
                    return false;
                }
                _state.Queue.Enqueue(ti);
            }

            _state.WaitsSignal[0].Set();

            return true;
        }

        public bool isEndedTransaction(ActiveObject o)
        {
            if (o == null)
                return true;

            //푸는 이유: 비동기 처리로 offset에 따라 endTransaction에서 처리될지 여부가 결정되어지는데
            //적어도 transaction이 끝이 났다면 endTransactino에서 처리되게 하려고
            var xo = ActiveObjectMeter.Instance.get(o.ContextId);
            // If the context has no entry, or its entry now holds a different transaction id, the
            // watched transaction has ended.
            if (xo == null || xo.TxID != o.TxID)
                return true;

            return false;
        }

        void ProcessInstantStackTrace()
        {
            // The count is read without the lock as a quick check and read again under the lock
            // before each dequeue.
            while (_state.Queue.Count > 0)
            {
                ThreadDumpInfo ti = null;
                lock (_state.Queue)
                {
                    if (_state.Queue.Count == 0)
                        break;

                    ti = _state.Queue.Dequeue();
                }

                if (ti != null)
                {
                    try
                    {
                        ti.CallStackDumped = _dumper.GetCallStack(ti.ThreadToDump);
                        ti.Set();
                    }
                    catch { }
                }
            }
        }
    }

	public class CallStackThreadState
	{
		public EventWaitHandle[] WaitsSignal { get; set; }

		public Queue<ThreadDumpInfo> Queue
		{
			get { return _queue; }
		}

		readonly Queue<ThreadDumpInfo> _queue;

		public CallStackThreadState()
		{
			_queue = new Queue<ThreadDumpInfo>();
		}
	}
}
