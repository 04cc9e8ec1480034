/*
 * Runs one background thread that drains NetManager's receive queue, passes each packet to
 * CmdDef.process, and queues any result with a nonzero command key on the send queue. The index
 * only goes into the thread name. The thread starts when Start is called, and it exits once the
 * manager or this responder stops running or WaitForQueue returns false.
 */
using System;
using System.Security;
using System.Threading;
using aries.command.handler;
using aries.core;
using aries.Base;

namespace aries.net
{
    [SecuritySafeCritical]
    internal class Responder
    {
        private readonly NetManager _manager;
        private readonly Thread _thread;

        public bool IsAlive
        {
            get { return _thread.IsAlive; }
        }
        /// <summary>
        /// Volatile so that Run sees changes made from other threads. It is checked only before
        /// each wait, so clearing it neither interrupts a wait in progress nor stops a drain.
        /// </summary>
        private volatile bool isRunning = true;

        public Responder(NetManager parent, int index)
        {
            _thread = new Thread(Run)
            {
                IsBackground = true,
                Name = String.Format("{0}NetResponder-{1}", ThreadMon.ThreadNamePrefix, index)
            };

            _manager = parent;
        }

        public bool IsRunning
        {
            set { isRunning = value; }
        }

        /// <summary>
        /// A processing exception is logged under COM012 and only that packet is skipped; any other
        /// exception in the loop, including one from the queues, is swallowed so the thread keeps
        /// looping.
        /// </summary>
        [SecuritySafeCritical]
        private void Run(object state)
        {
            while (_manager.IsRunning && isRunning)
            {
                InputPacketData msg = null;
                try
                {
                    if (_manager.ReceiveQ.WaitForQueue() == false)
                    {
                        break;
                    }

                    while ((msg = _manager.ReceiveQ.Dequeue()) != null)
                    {
                        InputPacketData result = null;
                        try
                        {
                            result = CmdDef.process(msg);
                        }
                        catch (Exception ex)
                        {
                            Logger.info("COM012", ex.ToString(), false);
                        }

                        // A null result or a command key of 0 means no reply is sent.
                        if (result != null && result.Cmdkey != 0)
                        {
                            _manager.SendQ.Enqueue(result);
                        }
                    }
                }
                catch (Exception)
                {
                }
            } // while (_manager.IsRunning && isRunning)
        }
        internal void Start()
        {
            _thread.Start();

        }
    }
}
