/*
 * Runs a background loop that takes call-stack snapshots of threads waiting in a shared queue and
 * puts each one back until it has been captured a set number of times. Every pass works through
 * the queue under its lock, captures the stack, runs an optional callback and signals the entry.
 * The wait between passes is shortened by the time the last pass took.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using aries.control;

namespace aries.extension
{
    public class AutoCallStackThread : CallStackThread
    {
        public AutoCallStackThread(ThreadDumper dumper, string threadName)
            : base(dumper, threadName)
        {

        }

        protected override void stackTraceThreadFunc(Action action)
        {
            Int32 totalTime = 0;
            try
            {
                while (true)
                {
                    // The time the last pass took is subtracted from the interval, so passes start
                    // at a steady rate. For example, an interval of 1000 after a 300 ms pass gives
                    // a 700 ms sleep. A pass longer than the interval gives a negative value,
                    // which is clamped to 0.
                    Int32 sleepTime = ConfValue.s_auto_stack_trace_interval - totalTime;
                    if (sleepTime < 0)
                    {
                        sleepTime = 0;
                    }

                    if (AppDomainMonitor.ExitOrSleep(sleepTime))
                    {
                        break;
                    }

                    Int32 ticks = System.Environment.TickCount;
                    dumpRepeatCallStack();
                    totalTime = System.Environment.TickCount - ticks;
                }
            }
            catch
            {

            }
        }

        void dumpRepeatCallStack()
        {
            ThreadDumpInfo dumpLast = null;

            while (true)
            {
                ThreadDumpInfo dump = null;

                lock (_state.Queue)
                {
                    if (_state.Queue.Count == 0)
                    {
                        break;
                    }

                    dump = _state.Queue.Peek();

                    // The first entry seen in this pass is remembered. When it reaches the head
                    // again, every entry has been handled once, so the pass ends instead of
                    // looping forever.
                    if (dumpLast == null)
                    {
                        dumpLast = dump;
                    }
                    else if (Object.ReferenceEquals(dumpLast, dump))
                    {
                        break;
                    }

                    dump = _state.Queue.Dequeue();
                }

                var ao = dump.ActiveObject;
                // Entries whose transaction has ended leave the queue without a capture, a
                // callback or a signal.
                if (isEndedTransaction(ao))
                {
                    continue;
                }

                try
                {
                    dump.CallStackDumped = _dumper.GetCallStack(ao.Thread);
                }
                catch
                {

                }

                dump.DumpCount++;

                try
                {
                    if (dump.AfterDumpProc != null)
                    {
                        dump.AfterDumpProc(dump, dump.CallStackDumped);
                    }

                    dump.Set();
                }
                catch
                {

                }

                // Suspended threads, and entries that already reached the collect count, are not
                // put back; every other entry goes to the tail for the next pass.
                if (_dumper.IsSuspendedThread(dump.ThreadToDump))
                {
                    continue;
                }

                if (dump.DumpCount >= ConfValue.s_auto_stack_trace_collect_count)
                {
                    continue;
                }

                lock (_state.Queue)
                {
                    _state.Queue.Enqueue(dump);
                }
            }
        }
    }
}
