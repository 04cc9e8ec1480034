/*
 * Runs a background thread that reads packets from the network connection and routes them by type.
 * Echo packets refresh a keep-alive timestamp, requests go onto the manager's receive queue for
 * the responder threads, and responses are matched to the request the sender registered under the
 * same request key. A reply to a session-open request is parsed as a map. On success the code
 * applies the server-assigned instance id, the config-file flags and the keep-alive timeout, marks
 * the session opened and starts the recorder. On failure it logs the reason. IsEchoValid later
 * compares the last echo time with that timeout.
 */
using System;
using System.Threading;
using aries.Base;
using aries.extension;
using aries.net;
using aries.control;
using aries.lang;
using System.Collections.Generic;
using aries.command.handler;

namespace aries.net
{
    class Receiver
    {
        readonly NetManager _manager;
        readonly Thread _thread;
        DateTime _lastEcho = DateTime.MinValue;
        /// <summary>
        /// Handed to PacketUtil.toObject on every pass of the loop, so whatever that call keeps
        /// here persists between reads. Only the receiver thread touches it.
        /// </summary>
        Dictionary<int, InputPacketData> _incompletePacket = new Dictionary<int, InputPacketData>();
        /// <summary>
        /// Keep-alive limit in milliseconds. It stays zero until a session succeeds, and zero makes
        /// IsEchoValid report true.
        /// </summary>
        private int _keepAlivetimeout;

        public Receiver(NetManager parent)
        {
            _manager = parent;
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Name = ThreadMon.ThreadNamePrefix + "NetReceiver";
            // The thread starts inside the constructor, so Run begins as soon as the object
            // exists. _manager is assigned first because Run reads it immediately.
            _thread.Start();
        }

        public bool IsAlive
        {
            // A missing thread, or an exception while reading its state, counts as not alive.
            get { 
				if ( _thread == null )
				{
					return false;
				}
				
				try{
					return _thread.IsAlive;
				}catch{
				}
				return false;
			}
        }

        public bool IsEchoValid
        {
            get
            {
                if (_keepAlivetimeout == 0)
                    return true;

                // For example, with a 30000 ms timeout and the last echo 31 seconds ago, this
                // returns false.
                if ((DateTime.Now - _lastEcho).TotalMilliseconds > _keepAlivetimeout)
                    return false;

                return true;
            }
        }

        public void Run()
        {
            while (_manager.IsRunning)
            {
                // Until the manager is ready, the thread only sleeps in one-second steps and
                // rechecks, unless ExitOrSleep signals that it should end.
                if ( NetManager.IsReadyToReceiveData == false )
                {
                    if ( AppDomainMonitor.ExitOrSleep(1000) )
                        return;
                    continue;
                }

                try
                {
                    // A null result means there is no complete packet to route on this pass.
                    InputPacketData packet = PacketUtil.toObject(_incompletePacket);
                    if (packet != null)
                    {
                        switch (packet.Type)
                        {
                            case PacketType.Echo:
                                _lastEcho = DateTime.Now;
                                break;
                            case PacketType.Request:
                                _manager.ReceiveQ.Enqueue(packet);
                                break;
                            case PacketType.Response:
                                // Looks up the request that Sender stored with AddResponsePacket.
                                // Only a session-open reply is acted on, and any other matched or
                                // unmatched response is dropped.
                                InputPacketData reqInfo = _manager.GetResponsePacket(packet.RequestKey);
                                if (reqInfo != null)
                                {
                                    //Session
                                    if (reqInfo.Cmdkey == (short)CommandKey.Session)
                                    {
                                        if (reqInfo.Subkey == (byte)CommandKey.SessionOpen)
                                        {
                                            OnSessionResponse(packet);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogImpl.TraceOutput("Receiver: " + exc);
                    // Any failure while reading or routing closes the manager's connection. The
                    // loop still continues for as long as the manager reports it is running.
                    _manager.close();
                }
            }
        }

        private void OnSessionResponse(InputPacketData packet)
        {
            // An empty map ends processing here, so neither the success nor the failure path runs
            // or logs.
            TMAP tmap = PacketUtil.getDataAsTMAP(packet);
            if (tmap.Count == 0)
                return;

            TYPE result = tmap.get("result");

            TYPE assignedInstanceId = null;
            string serverVersion = null;

            bool bResult = false;
            if (result != null)
            {
                string resultText = result.ToString();
                serverVersion = tmap.get("dataServerVersionOrEmpty").ToString();

                assignedInstanceId = tmap.get("assignedInstanceId");
                // Only the exact text "SUCCESS" counts as success. A missing result sends the map
                // to SessionFailed with a null id and a null version.
                bResult = (resultText == "SUCCESS");
            }

            if (bResult)
            {
                SessionSuccess(tmap, assignedInstanceId, serverVersion);
            }
            else
            {
                SessionFailed(tmap, assignedInstanceId, serverVersion);
            }
        }

        private void SessionSuccess(TMAP tmap, TYPE assignedId, string dataServerVersion)
        {
            if (ConfValue.LogTest("Session.Connected"))
            {
                Logger.info("COM007", "[Session-Success] " + AppConfig.NetInstanceId);
            }

            // A missing assigned id becomes 0, and the comparison below then tries to set the
            // instance id to 0.
            short autoAssignedId = 0;
            if (assignedId != null)
            {
                autoAssignedId = (short)assignedId.NumberValue;
            }

            TYPE keepAliveTimeout = tmap.get("keepAliveTimeout");

            if ( tmap.containsKey("ignoreAgentConfigFile") )
            {
            	var ignoreAgentConfigFile = tmap.get("ignoreAgentConfigFile");
            	AppConfig.IgnoreConfigFile = ignoreAgentConfigFile.ToBool(false);
            }
            
            // The environment setting is applied after the server's flag, so it can only force
            // IgnoreConfigFile to true, never clear it.
            if ( EnvironmentIndirect.IsIgnoreConfigFile )
            {
            	AppConfig.IgnoreConfigFile = true;
            }

            if (AppConfig.InstanceId != autoAssignedId)
            {
                // The id is saved to the settings only when SetInstanceId reports that it accepted
                // the new value.
                if (AppConfig.SetInstanceId(autoAssignedId))
                {
                    Logger.info("Diag", "[NewInstanceIdFromServer]");
                    Logger.info("COM007", "(assign) local = " + AppConfig.InstanceId + ", server = " + autoAssignedId);

                    SaveAutoInstanceId(autoAssignedId);
                }
            }

            // The echo time is reset together with the new timeout. Otherwise IsEchoValid would
            // compare against DateTime.MinValue and report the session expired at once.
            _lastEcho = DateTime.Now;
            _keepAlivetimeout = (int)keepAliveTimeout.NumberValue;

            NetManager.Instance.SetConnectState(NetworkState.SessionOpened);

            string k8s_container_id = "";
            string openMsg = String.Format("[Session - Established] AgentVer = {0} / {1}, InstId = {2}, [{3}, appDomainInfo = {4}, httpRuntimeId = {5}, dataServerVersion = {6}, k8sid = {7}]",
                NetManager.VersionText,
                ProfilerInterop.GetBuildTime(),
                autoAssignedId,
                InterceptionIndirect.ProcessName,
                AppConfig.NetInstanceId,
                k8s_container_id != null ? k8s_container_id.Length : 0,
                dataServerVersion,
                InterceptionIndirect.ContainerId);

            Environment.SetEnvironmentVariable("ARIES_SITE_PATH", ApplicationConfiguration.SitePath);
            Logger.info("Diag", "[ARIES_SITE_PATH] " + Environment.MachineName + ", " + ApplicationConfiguration.SitePath);
            Logger.info("Diag", "[ResoucreHistory] " + (ApplicationConfiguration.IsComplusApplication?"false":"true"));
            Logger.info("COM007", openMsg);
            startRecorder();
            
#pragma warning disable 612, 618
            runtime.tracer.AgentText.Resend();
#pragma warning restore 612, 618
        }

        /// <summary>
        /// Seeds IdGen from the current time XOR an object hash XOR the agent id, and draws one
        /// value. It then schedules a ProfileAdapter refresh with a delay of 5, if the scheduler
        /// exists, and registers the performance recorder.
        /// </summary>
        private void startRecorder()
        {
            LogImpl.TraceOutput("AriesRuntime initializing...");
            aries.util.IdGen.initSeed(TimeUtil.currentJavaUtcTimeMillis() ^
                (new object().GetHashCode() ^ AppConfig.AgentId));
            aries.util.IdGen.nextLong();
            
            if ( ScheduleEventHandler.Instance != null ) {
            	ScheduleEventHandler.Instance.addDelayEvent(runtime.tracer.adapter.ProfileAdapter.Refresh, 5);
			}
            runtime.recorder.PerformanceRecorderManager.Instance.Register();
            Logger.debug("COM008", "Aries Runtime Module initialized at " + DateTime.UtcNow, true);
        }

        /// <summary>
        /// A failed session still applies a server-assigned id when one is given. Without an id, a
        /// non-empty server version may set the fake version. Every path ends in one error log.
        /// </summary>
        private void SessionFailed(TMAP tmap, TYPE assignedId, string dataServerVersion)
        {            
            TYPE reason = tmap.get("reason");
            string reasonText;
            if (reason != null)
            {
                reasonText = reason.ToString();

                if (assignedId != null)
                {
                    short autoAssignedId = (short)assignedId.NumberValue;

                    AppConfig.SetInstanceId(autoAssignedId);
                    AppConfig.AutoAssignedInstanceId = autoAssignedId;
                    
                    reasonText = string.Format("{0} - assignedId({1}) {2}), dataServerVersion = {3}", reasonText, autoAssignedId, AppConfig.NetInstanceId, dataServerVersion);
                }
                else
                {
                    reasonText = string.Format("{0} - assignedId(null) {1}, dataServerVersion = {2}", reasonText, AppConfig.NetInstanceId, dataServerVersion);
                    
                    if ( !string.IsNullOrEmpty(dataServerVersion) ) {
                    	OverrideFakeVersion(dataServerVersion);
                    }
                }
            }
            else
            {
            	reasonText = "SessionFailed with no reason";
            }

            Logger.error("AN006", reasonText);
        }
        
        /// <summary>
        /// Sets NetManager.FakeVersion only when the server's version is older than the agent's and
        /// equals the configured fake version. For example, server "1.2", agent "1.5" and
        /// configured "1.2" gives a FakeVersion of "1.2". A malformed version string makes the
        /// Version constructor throw, and that exception reaches Run's handler.
        /// </summary>
        private void OverrideFakeVersion(string serverVersion)
        {
        	var dataVersion = new Version(serverVersion);
        	var agentVersion = new Version(NetManager.VersionText);
        	if ( dataVersion < agentVersion && !string.IsNullOrEmpty(ConfValue.s_fake_version) ) {
        		var fakeVersion = new Version(ConfValue.s_fake_version);
        		
        		if ( dataVersion == fakeVersion ) {
        			NetManager.FakeVersion = ConfValue.s_fake_version;
        		}
        	}
        }

        /// <summary>
        /// Stores the id as a line of the form "name,id,id". For example, application name "app"
        /// with id 7 gives "app,7,7". Older lines for the same name, and lines that do not have
        /// exactly three fields, are dropped. The rest are kept in order, the new line is appended
        /// last, and the configuration is flagged as changed.
        /// </summary>
        private void SaveAutoInstanceId(short autoAssignedInstanceId)
        {
            string applicationName = null;
            applicationName = AppDomain.CurrentDomain.FriendlyName;
            string settingsPath = null;
            if ( !String.IsNullOrEmpty(settingsPath) )
            {
            	applicationName = settingsPath;
            }

            AppConfig.AutoAssignedInstanceId = autoAssignedInstanceId;

            string autoAssignedIdLine = string.Format("{0},{1},{1}", applicationName, AppConfig.AutoAssignedInstanceId);

            ConfValue conf = AppConfig.Server;
            var values = new List<string>();

            string[] oldAssignedId = conf.auto_assigned_id;
            if (oldAssignedId != null)
            {
                foreach (string line in oldAssignedId)
                {
                    string[] splitedLine = line.Split(',');
                    if (splitedLine.Length != 3) continue;
                    if (splitedLine[0] == applicationName) continue;
                    values.Add(line);
                }
            }
            values.Add(autoAssignedIdLine);
            conf.SetValueAsObject("auto_assigned_id", values.ToArray());
            conf.IsDirty = true;
        }
    }
}
