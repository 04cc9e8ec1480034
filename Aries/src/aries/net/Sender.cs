/*
 * Provides a worker thread that drains the manager's send queue and writes each request to the
 * connection as one or more byte chunks from GetPacketContents. When network encryption is on, the
 * data is encrypted first, and the command keys listed in s_dump_packet_index have their encrypted
 * data logged. A request that expects a reply is registered with the manager before its first
 * chunk is written, so the receiver can match the response by request key. As with the responder,
 * the constructor does not start the thread.
 */
using System;
using aries.extension;
using aries.net;
using System.Threading;
using aries.core;
using aries.control;
using System.Collections.Generic;
using aries.runtime;
using System.Text;
using aries.util;
using aries.Base;
using aries.command.handler;
using aries.lang.profile;

namespace aries.net
{
	class Sender
	{
		readonly NetManager _manager;
		readonly Thread _thread;
		
		public bool IsAlive
		{
	        get { return _thread.IsAlive; }
		}

        public void Start()
        {
            _thread.Start();
        }
		
		private volatile bool isRunning = true;
		public bool IsRunning {
			set { this.isRunning = value;}
		}
	
		public Sender(NetManager parent, int index)
		{
			_thread = new Thread(Run);
			_thread.IsBackground = true;
			_thread.Name = ThreadMon.ThreadNamePrefix + "NetSender-" + index;
			_manager = parent;
		}
		
		private void Run(object state)
		{
			while (_manager.IsRunning && this.isRunning) 
			{
                InputPacketData reqInfo = null;
                if (!_manager.SendQ.WaitForQueue())
					break;

                try
                {
                    while ((reqInfo = _manager.SendQ.Dequeue()) != null)
                    {
                        bool isFirst = true;

                        if (ConfValue.s_enable_network_encrypt)
                        {
                            reqInfo.EncryptData();

                            int key = CmdDef.GetCommandKey(reqInfo);
                            // Only requests whose command key appears in the configured dump list
                            // and that carry data are logged.
                            int index = Array.IndexOf(ConfValue.s_dump_packet_index, key);
                            if (index != -1 && reqInfo.HasData)
                            {
                                string reqData = reqInfo.GetDataDump();
                                string commandName = CmdDef.GetCommandName(reqInfo.Cmdkey, reqInfo.Subkey);
                                Logger.info("Diag", String.Format("[encPacket: {0}, {1}] {2}", commandName, reqInfo.RequestKey, reqData));
                            }
                        }

                        IEnumerable<byte[]> packetEnumerator = reqInfo.GetPacketContents();

                        foreach (byte[] packet in packetEnumerator)
                        {
                            if (reqInfo.NeedResponseCheck)
                            {
                                if (isFirst)
                                {
                                    isFirst = false;
                                    // Registration happens once per request and before the first
                                    // Write, so a fast reply always finds its request.
                                    _manager.AddResponsePacket(reqInfo);
                                }
                            }
                                
                            NetManager.Write(packet);
                        }
                    }
                }
                catch
                { //ignore 
                }
			}

			LogImpl.TraceOutput("STOP SEND THREAD " );
		}

        /// <summary>
        /// Renders bytes for logging. For example, bytes 0x41, 0x0A, 0x5F become "A._" in text mode
        /// and "41-0A-5F" in hex mode.
        /// </summary>
        public static string GetRawDataAsString(byte[] packet, bool asHexBytes = false)
        {
            StringBuilder sb = new StringBuilder();
            if (asHexBytes)
            {
                sb.Append(BitConverter.ToString(packet));
            }
            else
            {
                for (int rawPos = 0; rawPos < packet.Length; rawPos++)
                {
                    char ch = (char)packet[rawPos];
                    if (Char.IsLetterOrDigit(ch) || Char.IsSymbol(ch) || ch == '_')
                    {
                        sb.Append((char)packet[rawPos]);
                    }
                    else
                    {
                        sb.Append(".");
                    }
                }
            }
            return sb.ToString();
        }
	}
}
