/*
 * Provides a worker thread that drains the manager's receive queue, runs each request through
 * CmdDef.process, and puts responses onto the send queue for the sender threads. The constructor
 * does not start the thread, so Start must be called. The loop ends when the manager stops, when
 * IsRunning is set to false, or when WaitForQueue returns false.
 */
using System;
using aries.core;
using aries.net;
using aries.extension;
using System.Threading;
using aries.Base;
using aries.command.handler;

namespace aries.net
{
	class Responder
	{
		readonly NetManager _manager;
		readonly Thread _thread;
		
		public bool IsAlive
		{
	        get { return _thread.IsAlive; }
		}
	
		public Responder(NetManager parent, int index)
		{
			_thread = new Thread(Run);
			_thread.IsBackground = true;
			_thread.Name = ThreadMon.ThreadNamePrefix + "NetResponder-" + index;
			_manager = parent;
		}
		
		private volatile bool isRunning = true;
		public bool IsRunning {
			set { this.isRunning = value;}
		}
		
		private void Run(object state)
		{
			while (_manager.IsRunning && this.isRunning) 
			{
                InputPacketData reqInfo = null;
				try 
			    {
                    if (!_manager.ReceiveQ.WaitForQueue())
						break;
					
					while ((reqInfo = _manager.ReceiveQ.Dequeue()) != null)
    				{
    					InputPacketData resInfo = null;
    					
                        try
    					{
    						// If a command throws, the exception is logged and that request gets
    						// no response. Draining then goes on with the next request.
    						resInfo = CmdDef.process(reqInfo);
    					}
    					catch(Exception exc)
    					{
                            Logger.info("COM012", exc.ToString());
    					}
    
    					// Null responses and responses with command key 0 are never sent.
    					if(resInfo != null && resInfo.Cmdkey != 0)
					    {
    					    _manager.SendQ.Enqueue(resInfo);
					    }
    				}
				} 
				catch (Exception) 
				{}
			}
		}
		
		internal void Start ()
		{
			_thread.Start();
		}
	}
}
