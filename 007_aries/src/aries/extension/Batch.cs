/*
 * Holds the single profiling context of a batch run and closes it out when the process exits. The
 * handler adds the process exit code as a message to the context's active object, runs the
 * synchronous or asynchronous postprocess, then waits up to 5000 ms each for throughput servicing
 * and the network send queue to drain. None of this runs unless AddContext was first called with a
 * non-null context.
 */
using System;
using aries.runtime.tracer;
using aries.runtime.tracer.impl;

namespace aries.extension
{
    public class Batch
    {
        private static MethodProfileContext _context;
        /// <summary>
        /// Set by AddContext and not cleared by RemoveContext, so after a removal the exit handler
        /// still waits for both queues.
        /// </summary>
        private static bool _isBatch;

        static Batch()
        {
            Initialize();
        }

        public static void Initialize() 
        {
            try
            {
                _context = null;

                AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
            }
            catch
            {
            }
        }

        static void CurrentDomain_ProcessExit(object a, EventArgs e)
        {
            try
            {
                if (_isBatch != true) return;

                if (_context != null)
                {
                    // The postprocess is chosen by whether the context was recorded for an
                    // asynchronous server call.
                    if (_context.AsyncServerContext == null)
                    {
                        ProfileMessageImpl.addMessage(_context.activeObject, string.Format("[ExitCode: {0}]", Environment.ExitCode));
                        Interception.Profile_Postprocess(_context, null, null);
                    }
                    else
                    {
                        ProfileMessageImpl.addMessage(_context.activeObject, string.Format("[ExitCode: {0}]", Environment.ExitCode));
                        Interception.MethodProfile_AsyncPostprocess(_context, null, null);
                    }
                }

                AgentThroughputMeter.WaitForAllServiced(5000);
                aries.net.NetManager.WaitForEmptySendQueue(5000);
            }
            catch
            {
            }
        }

        internal static void AddContext(MethodProfileContext context)
        {
            _context = context;
            _isBatch = (_context != null);
        }

        internal static void RemoveContext()
        {
            _context = null;
        }

        internal static ActiveObject GetContext()
        {
            return (_context == null) ? null : _context.activeObject;
        }
    }
}
