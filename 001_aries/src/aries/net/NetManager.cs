/*
 * Keeps the agent's single connection to a remote server alive and tracks its session state. The
 * private constructor starts a background thread in Run, which loops: while a socket is open it
 * checks session health about once per second, and otherwise it closes, calls connect and sleeps
 * for the retry interval after a failure. connect checks the configuration, claims an instance id,
 * starts the sender, receiver and responder workers, then connects, runs the face check and sends
 * the session request. SetConnectState records each state change, clears both packet queues when a
 * session ends, raises the SessionOpened and Disconnected events and sets or resets the wait
 * handle that WaitForSession polls. Replies that are awaited are kept in a locked dictionary keyed
 * by request key, and each entry is removed by its own timer.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using aries.command.handler;
using aries.control;
using aries.runtime;
using aries.Base;
using aries.runtime.recorder;
using aries.extension;
using aries.lang;
using System.IO;
using System.Collections.Generic;
using aries;
using System.Security;
using System.Reflection;
using aries.net;
using aries.runtime.tracer;

namespace aries.net
{
    /// <summary>
    /// Process-wide singleton reached through Instance; all work runs on the thread created in the
    /// private constructor, and the public static members read that one instance.
    /// </summary>
    [SecuritySafeCritical]
    public class NetManager
    {
        /// <summary>
        /// In milliseconds. Run closes the socket when the state has stayed FaceChecked longer than
        /// this since the last state change, which forces a new connect attempt.
        /// </summary>
        private const int CheckSocketDuration = 4 * 1000;
        /// <summary>
        /// In milliseconds. Run restores this value after each successful connect, so a changed
        /// interval only lasts until the next success.
        /// </summary>
        public const int DefaultRetryConnectionTimeInterval = 4 * 1000;
        
        /// <summary>
        /// Created in the static constructor. It stays null if construction throws, because that
        /// exception is caught and dropped.
        /// </summary>
        private static readonly NetManager _instance = null;
        /// <summary>
        /// Replaced with the socket's local host address on every successful TCP connect, and sent
        /// as "addr" in the session body.
        /// </summary>
        private static string _localAddress = null;
        /// <summary>
        /// Twenty slots. initSender keeps the first count slots running, and always at least slot
        /// 0, and stops the rest; Responder slots in _respT work the same way.
        /// </summary>
        private readonly Sender[] _sendT = new Sender[20];
        private readonly Responder[] _respT = new Responder[20];
        /// <summary>
        /// Both queues are shared with the workers through SendQ and ReceiveQ and are cleared by
        /// SetConnectState whenever a session ends.
        /// </summary>
        private readonly BlockingQueue<InputPacketData> _sendQueue = new BlockingQueue<InputPacketData>();
        private readonly BlockingQueue<InputPacketData> _recvQueue = new BlockingQueue<InputPacketData>();
        
        /// <summary>
        /// Created again by startReceiver when missing or dead; Run checks its IsEchoValid while
        /// the session is open.
        /// </summary>
        private Receiver _recvT;
        /// <summary>
        /// Created lazily by session() only when network encryption is enabled; while it is null,
        /// Cipher returns packets unchanged.
        /// </summary>
        private NetworkCipher _networkCipher;
        public static string LocalAddress
        {
            get { return _localAddress; }
        }

        private NetworkState _networkState;
        private ManagerState _managerState;
        private DateTime _lastStateChanged;

        // remote agent session domain-id
        private int _currentSessionDomainId = -1;
        /// <summary>
        /// Starts at -1. It becomes 0 on Disconnected and ConfValue.s_domain_id on SessionOpened.
        /// </summary>
        public int CurrentSessionDomainId
        {
            get { return _currentSessionDomainId; }
        }

        public NetworkState NetworkState
        {
            get { return _networkState; }
        }

        public DateTime LastStateChanged
        {
            get { return _lastStateChanged; }
        }

        /// <summary>
        /// Holds the global atom that claims an instance id from the pool; tcpSocket_ConnectionLost
        /// deletes it so the id can be claimed again.
        /// </summary>
        private readonly AtomAsHandle _atomHandle = new AtomAsHandle();

        /// <summary>
        /// Building the instance starts the network thread at once. ResourceHistory.Initialize runs
        /// only if the constructor did not throw, and any exception leaves Instance null.
        /// </summary>
        static NetManager()
        {
        	try {
	            _instance = new NetManager();
	            ResourceHistory.Initialize();
        	} catch (Exception) {
        	}
        }

        public static void Initialize()
        {
        }

        /// <summary>
        /// The only place _networkState changes. It returns the previous state. Cleanup runs when
        /// moving to Disconnected, or when leaving SessionOpened for any other state. For example,
        /// SessionOpened to FaceChecked resets the configuration and clears both queues, while
        /// Unknown to FaceChecked does neither.
        /// </summary>
        public NetworkState SetConnectState(NetworkState newState)
        {
            var previous = _networkState;

            if (newState == NetworkState.Disconnected || (_networkState == NetworkState.SessionOpened && newState != NetworkState.SessionOpened))
            {
                // The id is read before Reset so the log line can show both the old and the new
                // instance id.
                var oldId = AppConfig.InstanceId;
                AppConfig.Instance.Reset();
                AgentText.reset(false);
                _recvQueue.Clear();
                _sendQueue.Clear();
                var message = string.Format("Session disconnected: old-id = {0}, {1} (StateChange: {2} from {3}", 
                    oldId, AppConfig.InstanceId, newState, previous);
                Logger.debug("COM001", message, false);
                if (ConfValue.LogTest("Session.Disconnected")) {
                    Logger.debug("COM001", "Environment.StackTrace: " + Environment.StackTrace, false);
                }
            }

            // The debugger environment variable is refreshed only on a real change, not on
            // repeated calls with the same state.
            if (_networkState != newState)
            {
                WriteDebuggerInfo();
            }

            _networkState = newState;
            // Run's FaceChecked timeout measures from this timestamp.
            _lastStateChanged = DateTime.UtcNow;

            switch (_networkState)
            {
                case NetworkState.Disconnected:
                    // Both ids go to zero before OnDisconnected, so Disconnected handlers already
                    // see the cleared ids.
                    _currentSessionDomainId = 0;
                    AppConfig.InstanceId = 0;
                    OnDisconnected();
                    break;

                case NetworkState.FaceChecked:
                    // Self-monitor diagnostics start on the thread pool; any exception is ignored
                    // so the state change still completes.
                    try {
                        if (ConfValue.s_enable_selfmon) {
                            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback (SelfRtMon.StartDiagFunc));
                        }
                    } catch {}
                    break;

                case NetworkState.SessionOpened:
                    // The domain id is stored before OnSessionOpened, so SessionOpened handlers
                    // and released waiters read the new value.
                    _currentSessionDomainId = ConfValue.s_domain_id;
                    OnSessionOpened();
                    break;

                case NetworkState.Unknown:
                default:
                    break;
            }

            return previous;
        }

        private void ResetCurrentDirectory()
        {
        }

        /// <summary>
        /// Setting the variable to null removes it from the process environment, so the variable
        /// exists with value "1" only while a debugger is attached.
        /// </summary>
        private void WriteDebuggerInfo() {
            bool isAttachedDebugger = SafeNativeMethod.IsDebuggerPresent ();
            string env_debuggerIsAttached = isAttachedDebugger ? "1" : null;
            Environment.SetEnvironmentVariable("ARIES_DEBUGGER_ISATTACHED", env_debuggerIsAttached);
            if (isAttachedDebugger) {
                Logger.info ("Diag", "debugger: isAttached", false);
            }
        }
        
        /// <summary>
        /// Only the first call in the process blocks, for up to timeout milliseconds; the shared
        /// static flag then turns every later call into a non-blocking check. Returns true when the
        /// session-opened handle is signaled, and false when there is no instance.
        /// </summary>
        public static bool WaitForSession(int timeout)
        {
            if (Instance == null || Instance._sessionOpenedEvent == null)
                return false;

            if (_batchWaitFirstLock) {
                _batchWaitFirstLock = false;
                return Instance._sessionOpenedEvent.WaitOne(timeout);
            }

            return Instance._sessionOpenedEvent.WaitOne(0);
        }

        public event EventHandler SessionOpened;

        public event EventHandler Disconnected;
        
        /// <summary>
        /// Manual reset: it stays signaled for the whole session, so every waiter and later check
        /// sees true until OnDisconnected resets it.
        /// </summary>
        readonly EventWaitHandle _sessionOpenedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// The handle is set in finally, so waiters are released even if a SessionOpened handler
        /// throws.
        /// </summary>
        protected virtual void OnSessionOpened()
        {
            try
            {
                if (SessionOpened != null)
                    SessionOpened(this, EventArgs.Empty);
            }
            finally
            {
                _sessionOpenedEvent.Set();
            }
        }

        /// <summary>
        /// The handle is reset before the event is raised, so during Disconnected handlers
        /// WaitForSession already reports that no session is open.
        /// </summary>
        protected virtual void OnDisconnected()
        {
            _sessionOpenedEvent.Reset();
            if (Disconnected != null)
                Disconnected(this, EventArgs.Empty);
        }
        public static NetManager Instance
        {
            get { return _instance; }
        }
        private bool _isRunning = true;
        public bool IsRunning
        {
        	get { return _isRunning; }
        }
        
        /// <summary>
        /// The getter returns null when there is no singleton. The setter replaces the socket that
        /// Run, Write and the readiness checks use.
        /// </summary>
        public static TcpClientV1 SocketClient
        {
        	get { if (_instance == null) return null; return _instance._tcpSocket; }
            set { _instance._tcpSocket = value; }
        }

        internal BlockingQueue<InputPacketData> SendQ
        {
        	get { return _sendQueue; }
        }

        internal BlockingQueue<InputPacketData> ReceiveQ
        {
        	get { return _recvQueue; }
        }

        /// <summary>
        /// The process key mixes a random number with the process id by bitwise OR. The worker
        /// thread is a background thread, so it does not keep the process alive, and it starts at
        /// the end of the constructor once the dictionary and initial state are ready.
        /// </summary>
        private NetManager()
        {
            _agentProcessKey = (new Random().Next() | InterceptionIndirect.ProcessId).ToString();
            _checkResponsePacket = new Dictionary<int, InputPacketData>();
            SetConnectState(NetworkState.Unknown);
            _internalThread = new Thread(new ParameterizedThreadStart(Run));
            _internalThread.IsBackground = true;
            _internalThread.Name = ThreadMon.ThreadNamePrefix + "NetManager";
            _internalThread.Start();
        }
        
        /// <summary>
        /// Relies on the declaration order of NetworkState: any state ordered at or after
        /// SessionOpened counts as open, provided a socket exists.
        /// </summary>
        public static bool IsSessionOpened
        {
        	get 
        	{ 
        		if (_instance._tcpSocket == null) 
        		    return false;
        		if (Instance._networkState < NetworkState.SessionOpened)
                    return false;
        		return true;
        	}
        }
        
        /// <summary>
        /// Sending is allowed from FaceChecked onward, so the session request can go out before the
        /// session is open.
        /// </summary>
        public static bool IsReadyToSendData
        {
        	get {
        		if (_instance._tcpSocket == null)
        		    return false;

        		if (Instance._networkState < NetworkState.FaceChecked)
                    return false;

                return true;
        	}
        }
        /// <summary>
        /// Socket Stream으로 직접 내보냄
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns>0=Skip, 1=Sent, 2=Queued</returns>
        public static int Write(byte[] buffer)
        {
            // Returns 0 when there is no socket or the face check has not passed; otherwise
            // returns whatever the socket's Write reports.
            if (!IsReadyToSendData)
                return 0;

	        if (_instance._tcpSocket == null)
	            return 0;

	        return _instance._tcpSocket.Write(buffer);
        }
        /// <summary>
        /// Same test as IsReadyToSendData: a socket exists and the state is at or after
        /// FaceChecked.
        /// </summary>
        public static bool IsReadyToReceiveData
        {
        	get {
                if (_instance._tcpSocket == null)
                    return false;

                if (Instance._networkState < NetworkState.FaceChecked)
        		    return false;

                return true;
        	}
        }
        
        private int _retryConnectionTimeInterval = DefaultRetryConnectionTimeInterval;
        
        /// <summary>
        /// The steps run in a fixed order: Azure extension check, configuration refresh and
        /// validation, enable flag, instance id claim, worker start, TCP connect, face check and
        /// session request. Each failure records a ManagerState and returns false, so Run sleeps
        /// and tries again.
        /// </summary>
        private bool connect()
        {
        	if (InterceptionIndirect.IsAzureExtension) {
        		_managerState = ManagerState.NotEnabled;
        		return false;
        	}

            AppConfig.Instance.refreshConfiguration();
            // Fails when the configuration did not load, the instance id is 0 or the domain id is
            // still -1.
            if (!AppConfig.Instance.IsLoaded || ConfValue.s_inst_id == 0 || ConfValue.s_domain_id == -1)
            {
            	if (ConfValue.LogTest("LogFile.Loaded")) {
		            Logger.info("COM001", "try to load conf file: " + ConfValue.s_inst_id + ": " + ConfValue.s_domain_id, false);
            	}
        		_managerState = ManagerState.InvalidConnectInfo;
                return false;
            }
            if (!ConfValue.s_enable)
            {
                _managerState = ManagerState.NotEnabled;
                return false;
            }

            string agentServerHost = ConfValue.s_server_address;
            int agentServerPort = ConfValue.s_server_port;
            int socketSendBufferSize = ConfValue.s_tcp_send_buffer_size;

            if (ConfValue.s_enable_selfmon) {
            	SelfRtMon.IncrementRetryConnection();
            	SelfRtMon.WriteDiagLog(string.Format("Connection: {0}", AppConfig.Instance.IsLoaded), false);
            	SelfRtMon.WriteDiagLog(string.Format(", {0}", AppConfig.InstanceId), false);
            }

            // Try to create connection
	        if (AppConfig.InstanceId <= 0) {
	        	// If the pool size is 0 or less, an instance id of exactly 0 fails. A negative id
	        	// skips claiming and goes on to connect.
	        	if (ConfValue.s_inst_id_pool <= 0) {
	        		if (AppConfig.InstanceId == 0) {
                        Logger.info("COM001", "inst_id_pool == 0", false);
        				_managerState = ManagerState.InvalidInstanceId;
        				return false;
	        		}
	        	} else {
	        		short instanceId = 0;
                    // A negative configured id skips the pool search and proceeds with the current
                    // instance id.
                    if (ConfValue.s_inst_id >= 0) {
                        if (ConfValue.s_inst_id == 0) {
                            SelfRtMon.WriteDiagLog(", Try-InstanceId[0]: " + ConfValue.s_inst_id, true);
                            _managerState = ManagerState.ZeroInstanceId;
                            return false;
                        }
        			    // Tries ids from s_inst_id up to s_inst_id + pool - 1; with 100 and a pool
        			    // of 3 it tries 100, 101 and 102. The first id whose atom is added wins
        			    // and is cast to short.
        			    for (int tryNumber = ConfValue.s_inst_id; tryNumber < ConfValue.s_inst_id + ConfValue.s_inst_id_pool; ++tryNumber) {
			        		int number = tryNumber;
			                if (_atomHandle.GlobalAddAtom(number)) {
			                    instanceId = (short)number;
			                    AppConfig.SetInstanceId(instanceId);
			                    break;
			                }
			            }
			            // In batch mode the configured id replaces whatever the pool search chose,
			            // even when no atom was claimed.
			            if (ProfilerInterop.IsBatchMode()) {
			                instanceId = ConfValue.s_inst_id;
			                AppConfig.SetInstanceId(instanceId);
                            Logger.info("BATCH1", "BatchProcess: " + instanceId, false);
			            }
			            // Reached when no id in the pool could be claimed and batch mode did not
			            // supply one.
			            if (instanceId <= 0) {
				            SelfRtMon.WriteDiagLog(string.Format(", Try-InstanceId[1]: {0}", instanceId), true);
				        	_managerState = ManagerState.InstanceIdZeroOrMinus;
				        	return false;
			        	}
			        }
	        	}
	        }

            // The workers start before any socket exists. Their start methods reuse live workers,
            // so repeated attempts do not add threads.
            startAllThread();

            if (ConfValue.s_enable_selfmon) {
                SelfRtMon.WriteDiagLog(string.Format(", Try-InstanceId: {0}", AppConfig.InstanceId), true);
                SelfRtMon.WriteDiagLog("Host: " + agentServerHost, true);
            }

            try
            {
                TcpClientV1 tcpSocket = new TcpClientV1();
                if (!tcpSocket.Connect(agentServerHost, agentServerPort))
                {
                    Logger.info("AN001", "No Connection: " + agentServerHost + ":" + agentServerPort, false);
                    _managerState = ManagerState.InvalidServerInfo;
                    return false;
                }

                Logger.writeOnce(LoggerWriteOnceFlag.SplitLog, null, "");
                Logger.writeOnce(LoggerWriteOnceFlag.ConnectTried, "COM001", string.Format("Connected: Local:{0}-Remote:{1}:{2}", tcpSocket.LocalEndpoint, agentServerHost, agentServerPort));
                // The handler is attached to each new socket, so a lost connection moves the state
                // to Disconnected and releases the atom.
                tcpSocket.ConnectionLost += new Action<object>(tcpSocket_ConnectionLost);
                tcpSocket.SendBufferSize = socketSendBufferSize;

                tcpSocket.ReceiveTimeout = tcpSocket.SendTimeout = ConfValue.s_tcp_io_timeout;
                _localAddress = tcpSocket.LocalHostAddress;
                // Resets to Unknown before the face check. If Face does not move the state past
                // Unknown or Disconnected, the attempt counts as a failed face check.
                Instance.SetConnectState(NetworkState.Unknown);
                if (ConfValue.LogTest("Session.Request")) {
                	Logger.info("COM001", "[" + Instance.NetworkState + "] Connected to " + agentServerHost + ":" + agentServerPort + ", inst_id " + AppConfig.InstanceId + " " + AppConfig.NetInstanceId, false);
                }

                NetworkCommand.Face(tcpSocket);

                if (Instance.NetworkState == NetworkState.Disconnected || Instance.NetworkState == NetworkState.Unknown) {
                	_managerState = ManagerState.FailedFaceCheck;
                    return false;
                }

                _managerState = ManagerState.IssueSessionRequest;
                // connect's result is the result of the session request; the session-opened state
                // itself is set elsewhere through SetConnectState.
                return NetworkCommand.SessionRequest();
            }
            catch (ThreadAbortException abortEx)
            {
            	// On an exception the socket is closed and the error is logged; control then falls
            	// through to ExceptionOccurred.
            	close();
                Logger.debug("COM001", string.Format("NetManager.connect - [{0}] {1}", _managerState, abortEx.Message), true);
            }
            catch (Exception ex)
            {
                close();
                Logger.debug("COM001", string.Format("NetManager.connect - [{0}] {1}", _managerState, ex.ToString()), true);
            }

            _managerState = ManagerState.ExceptionOccurred;
            return false;
        }

        /// <summary>
        /// Releases the claimed atom first, ignoring any error, and then changes the state to
        /// Disconnected, which clears the queues and resets the wait handle.
        /// </summary>
        private void tcpSocket_ConnectionLost(object arg)
        {
            Logger.debug("COM001", "Socket.Close" + AppConfig.NetInstanceId, false);
            Logger.info("COM001", "[ConnectionLost] Connection State Changed from " + _networkState + " to " + NetworkState.Disconnected + AppConfig.NetInstanceId, false);
            try {
                _atomHandle.GlobalDeleteAtom();
            } catch {}

            this.SetConnectState(NetworkState.Disconnected);
        }
        
        /// <summary>
        /// Write-only. Run puts back the default after the next successful connect.
        /// </summary>
        public int RetryConnectionTimeInterval
        {
        	set { _retryConnectionTimeInterval = value; }
        }

        private TcpClientV1 _tcpSocket = null;
        private readonly Thread _internalThread;
        /// <summary>
        /// Packets awaiting a reply, keyed by RequestKey; both accessors lock on this dictionary.
        /// </summary>
        private readonly Dictionary<int, InputPacketData> _checkResponsePacket;
        
        /// <summary>
        /// Shared by every caller of WaitForSession; only the first call finds it true.
        /// </summary>
        private static bool _batchWaitFirstLock = true;

        /// <summary>
        /// Resolves any requested assembly whose simple name starts with "Aries", ignoring case, to
        /// the assembly that defines Interception. Returning null lets the runtime go on with its
        /// normal resolution or failure.
        /// </summary>
        [SecuritySafeCritical]
        static System.Reflection.Assembly NetManager_AssemblyResolve (object sender, ResolveEventArgs args)
        {
            AssemblyName asmName = new AssemblyName (args.Name);

            if (asmName.Name.StartsWith ("Aries", StringComparison.OrdinalIgnoreCase)) {
                return typeof (Interception).Assembly;
            }
            return null;
        }

        [SecuritySafeCritical]
        public void Run(object state)
        {
            AppDomain.CurrentDomain.AssemblyResolve += NetManager_AssemblyResolve;
            InterceptionNetSpecifics.SupportOwinMiddleware ();
            ScheduleEventHandler.Instance.addDelayEvent (new ScheduleProcedure(InterceptionNetSpecifics.InitializeModulePerNetFramework), 5);

            int isDebuggerIsAttached = System.Diagnostics.Debugger.IsAttached ? 1 : 0;
            string clrInformation = string.Format("({0}), clr={1}, os={2}, {3}", AppDomain.CurrentDomain.Id, System.Environment.Version, OSVERSIONINFOEXW.GetOSVersion(), isDebuggerIsAttached);

            Logger.newLine();
            Logger.info("COM001", "Init: id=" + System.Web.HttpRuntime.AppDomainAppId +
                ", name=" + System.AppDomain.CurrentDomain.FriendlyName + clrInformation + 
                ", Aries=" + VersionText, false);

            while (_isRunning)
            {            		
            	// 명시적으로 재설정
            	ResetCurrentDirectory();

            	DateTime loopStart = DateTime.UtcNow;

                // This branch handles a live socket: it checks session health, runs housekeeping
                // and sleeps out the rest of the second.
                if (_tcpSocket != null && _tcpSocket.IsConnected)
                {
                    if (NetworkState.SessionOpened == Instance.NetworkState)
                    {
                    	PerformanceRecorderManager.Instance.process();
                        ResourceHistory.ChangeTrigger();

                        // A failed echo check closes the socket; the continue makes the next pass
                        // find no socket and reconnect.
                        if (_recvT != null) {
	                        if (!_recvT.IsEchoValid) {
	                        	close();
	                        	continue;
	                        }
                        }
                    }

                    if (NetworkState.FaceChecked == Instance.NetworkState)
                    {
                    	// The session must open within CheckSocketDuration after the face check,
                    	// or the connection is dropped and retried.
                    	if ((DateTime.UtcNow - Instance.LastStateChanged).TotalMilliseconds > CheckSocketDuration) {
                    		close();
                    		continue;
                    	}
                    }
                    
                    BucketManager.GC();
                    AppConfig.Instance.refreshConfiguration();
                    
                    // Paces the loop to about one second. Work that took 300 ms leaves a 700 ms
                    // sleep; work over 1000 ms leaves none.
                    int remain_time = (int) (DateTime.UtcNow - loopStart).TotalMilliseconds; // in millisecond
                    if (remain_time > 1000) remain_time = 0;
                    else remain_time = 1000 - remain_time;
                    
                    // A true result means the application domain is exiting, so the thread stops
                    // for good.
                    if (AppDomainMonitor.ExitOrSleep(remain_time))
                        {
                            _isRunning = false;
                            return;
                        }

                    // While enabled, the continue keeps the current connection. When disabled by
                    // the environment variable or the configuration, control falls through to
                    // close and a fresh connect attempt.
                    if (EnvironmentIndirect.GetEnvironmentVariable("ARIES_ENABLE") != "0" && ConfValue.s_enable)
                    {
                        continue;
                    }

                    // Agent is disabled
                }

                // Closes any stale socket before reconnecting; it does not change the network
                // state itself.
                close();
                
                try
                {
                    if (connect())
                    {
                        // After a success the loop continues with no sleep, and the next pass
                        // takes the live-socket branch.
                        _retryConnectionTimeInterval = DefaultRetryConnectionTimeInterval;
                        continue;
                    }
                }
                catch (ThreadAbortException ex)
                {
                	Logger.info("COM001", "NetManager.connect() - " + ex.Message, false);
                }
                catch (Exception e)
                {
                	Logger.writeOnce(LoggerWriteOnceFlag.ConnectError, "COM001", e.ToString());
                }
                finally
                {
                	Logger.writeOnce(LoggerWriteOnceFlag.ConnectTried, "COM001", "state: " + Instance.NetworkState);
                }

                // A failed attempt waits for the retry interval; a true result from ExitOrSleep
                // ends the loop.
                if (AppDomainMonitor.ExitOrSleep(_retryConnectionTimeInterval))
                {
                    _isRunning = false;
                }
            }
        }

        /// <summary>
        /// Starts the senders, then the receiver, then the responders. Each step reuses workers
        /// that are still alive.
        /// </summary>
        internal void startAllThread()
        {
            initSender(ConfValue.s_send_thread_count);
            startReceiver();
            initResponder(ConfValue.s_resp_thread_count);
        }

        private void startReceiver()
        {
            if (_recvT == null || !_recvT.IsAlive)
            	_recvT = new Receiver(this);
        }
        
        /// <summary>
        /// For a count of 3, slots 0 to 2 are started unless already alive, and slots 3 to 19 are
        /// told to stop and cleared. A count of 0 or less still keeps slot 0; a count above 20 is
        /// capped at 20.
        /// </summary>
        private void initSender(int count)
        {
            for (int i = 0; i < 20; i++)
            {
                if (i < count || i < 1)
                {
                    if (_sendT[i] != null && _sendT[i].IsAlive)
                        continue;
                    _sendT[i] = new Sender(this, i);
                    _sendT[i].Start();
                }
                else
                {
                	Sender t = _sendT[i];
                	if (t != null)
                	    t.IsRunning = false;
                    _sendT[i] = null;
                }
            }
        }

        /// <summary>
        /// Follows the same slot rules as initSender, using the responder count.
        /// </summary>
        private void initResponder(int count)
        {
            for (int i = 0; i < 20; i++)
            {
                if (i < count || i < 1)
                {
                    if (_respT[i] != null && _respT[i].IsAlive)
                        continue;
                    _respT[i] = new Responder(this, i);
                    _respT[i].Start();
                }
                else
                {
                	Responder respT = _respT[i];
                	if (respT != null)
                	    respT.IsRunning = false;
                    _respT[i] = null;
                }
            }
        }
        
        /// <summary>
        /// Close errors are ignored and the field is always cleared, so Run treats the connection
        /// as gone on its next pass.
        /// </summary>
        public void close()
        {
        	try {
	            if (_tcpSocket != null) {
	            	_tcpSocket.Close();
	            }
        	} catch {}

            _tcpSocket = null;
        }
        
        // 패킷을 SendThread에 넘길때 사용
        //
        public static bool queueSend(InputPacketData data)
        {
            Instance._sendQueue.Enqueue(data);
            return true;
        }

        public static bool WaitForEmptySendQueue (int timeout)
        {
            return Instance._sendQueue.WaitForEmpty (timeout);
        }

        /// <summary>
        /// Builds the session request body. inst_id depends on configuration: with a configured id
        /// of -1 it sends the auto-assigned id, or -1 when none was assigned, and otherwise the
        /// current InstanceId.
        /// </summary>
        public static TMAP session()
        {
            TMAP body = new TMAP();
            body.put("name", new STRING(InterceptionIndirect.ProcessName));
            body.put("sid", new SHORT(ConfValue.s_domain_id));

            if (ConfValue.s_inst_id == -1)
            {
                if (AppConfig.AutoAssignedInstanceId == 0)
                    body.put("inst_id", new SHORT((short) -1));
                else
                    body.put("inst_id", new SHORT(AppConfig.AutoAssignedInstanceId));
            }
            else
            {
                body.put("inst_id", new SHORT(AppConfig.InstanceId));
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("CLR: " + AppConfig.ClrVersion);
            sb.Append(", Home: " + AppConfig.AgentInstalledPath);
            sb.Append(", TimeZone: " + AppConfig.TimeZone.ToString());
            sb.Append(", Encoding: " + AppConfig.SystemEncoding.EncodingName);
            
            body.put("desc", new STRING(sb.ToString()));
            string hostName = string.Format("{0}", EnvironmentIndirect.MachineName);
            body.put("hostName", new STRING(hostName));
            string instName = (ConfValue.s_inst_name ?? "");
            body.put("inst_name", new LONG_STRING(instName));
            body.put("agentLocalIpAddress", new STRING(SocketClient?.LocalHostAddress));
            body.put("language_type", new BYTE((byte) 2));
            body.put("arch", new STRING(EnvironmentIndirect.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE")));
            body.put("os", new STRING(AppConfig.OperatingSystemName));
            body.put("proc", new SHORT((short) ProcStatCoreCpu.CpuCoreCount));
            // A non-empty fake version replaces the real file version in the reported "version".
            string versionText = VersionText;
            if (!string.IsNullOrEmpty(_fakeVersion))
            	versionText = _fakeVersion;
            
            // Cluster and namespace are sent only when set, while the three container fields are
            // always sent.
            if (!string.IsNullOrEmpty(ConfValue.s_kubernetes_cluster))
                body.put("k8sCluster", new LONG_STRING(ConfValue.s_kubernetes_cluster));
            
            if (!string.IsNullOrEmpty(ConfValue.s_kubernetes_namespace))
                body.put("k8sNameSpace", new LONG_STRING(ConfValue.s_kubernetes_namespace));
        
            body.put("k8sContainerId", new LONG_STRING(InterceptionIndirect.ContainerId));
            body.put("k8sPodUid", new LONG_STRING(InterceptionIndirect.K8sPodUid));
            body.put("k8sContainerName", new LONG_STRING(InterceptionIndirect.K8sContainerName));

            body.put("version", new STRING(versionText));
            body.put("addr", new STRING(NetManager.LocalAddress));
            body.put("defaultConfigMap", ConfValue.AdavancedDefaultOptions);
            body.put("agentProcessKey", new STRING(InterceptionIndirect.ProcessId.ToString()));
            if (EnvironmentIndirect.IsIgnoreConfigFile) {
            	body.put("confFilePath", new STRING("(null)"));
            } else {
            	body.put("confFilePath", new STRING(AppConfig.getConfigFileName(ConfFileType.Local, 0)));
            }
            body.put("appPath", new STRING(ApplicationConfiguration.SitePath));

            // With encryption enabled, the cipher is created on first use and its key is placed in
            // the body, so the server receives the key in the session request.
            if (ConfValue.s_enable_network_encrypt) {
                Instance.InitializerCipher ();
                if (Instance._networkCipher != null) {
                    if (ConfValue.s_dump_packet_index.Length > 0)
                        Logger.info ("Key: <hidden>");
	                body.put("networkSecurityKey", new LONG_STRING (Instance._networkCipher.Key));
	            }
            }

            return body;
        }
        
        /// <summary>
        /// Keeps an existing cipher, so repeated session requests reuse the same key.
        /// </summary>
        private void InitializerCipher() {
            if (_networkCipher == null) {
                _networkCipher = new NetworkCipher ();
            }
        }

        /// <summary>
        /// After disposal Cipher passes packets through unchanged and IsSecuredNetwork reports
        /// false.
        /// </summary>
        public void DisposeCipher() {
            if (_networkCipher != null) {
                _networkCipher.Dispose ();
                _networkCipher = null;
            }
        }

        public static bool IsSecuredNetwork {
            get { return Instance._networkCipher != null; }
        }

        /// <summary>
        /// Returns the same stream when there is no cipher, otherwise the encrypted result.
        /// </summary>
        internal MemoryStream Cipher (MemoryStream packet)
        {
            if (_networkCipher == null)
                return packet;
            return _networkCipher.Encrypt (packet);
        }

        private static string _versionText = null;
        private static string _fakeVersion = null;
        private static string _agentProcessKey = null;

        internal static string FakeVersion {
            set { _fakeVersion = value; }
        }

        public static string VersionText {
            get {
                if (string.IsNullOrEmpty (_versionText)) {
                    System.Type t = typeof (AssemblyFileVersionAttribute);
                    object[] o = Assembly.GetCallingAssembly().GetCustomAttributes(t, false);
                    if (o != null && o.Length > 0) {
                        AssemblyFileVersionAttribute attr =  o[0] as AssemblyFileVersionAttribute;
                        if (attr != null) {
                            string version = attr.Version;
                            _versionText = version;
                        }
                    }
                }
                return _versionText ?? "0.0.0.0";
            }
        }

        /// <summary>
        /// Registers a packet under its RequestKey; Dictionary.Add throws on a key that is already
        /// registered. The timer fires once after p.Timeout milliseconds, because a period of -1
        /// disables repeats. It then removes the entry and disposes itself through p.Tag, which is
        /// set before Change starts the timer.
        /// </summary>
        internal void AddResponsePacket(InputPacketData p)
        {
            lock (_checkResponsePacket)
            {
                _checkResponsePacket.Add(p.RequestKey, p);
            }

            Timer onTimer = new Timer(arg1 => {
                lock (_checkResponsePacket) {
                    _checkResponsePacket.Remove(p.RequestKey);
                }
                Timer respTimeoutWatcher = p.Tag as Timer;
                respTimeoutWatcher?.Dispose();
            });
            p.Tag = onTimer;
            onTimer.Change(p.Timeout, -1);
        }

        /// <summary>
        /// Removes and returns the pending packet for the key. It returns null when the key was
        /// never added, has already been taken or expired.
        /// </summary>
        internal InputPacketData GetResponsePacket(int reqKey)
        {
            lock (_checkResponsePacket)
            {
                bool removed = false;
                InputPacketData response;
                if (_checkResponsePacket.TryGetValue(reqKey, out response))
                    removed = _checkResponsePacket.Remove(reqKey);
                return response;
            }
        }
    }
}
