/*
 * Runs a background connection loop that keeps a single process-wide agent connected to a
 * collector server, and reads and writes framed packets over that socket. The loop calls
 * connect(), which validates configuration, claims an instance id, starts the sender, receiver and
 * responder workers and exchanges the face and session-request handshakes. SetConnectState is the
 * single place where the network state changes; leaving an open session resets configuration and
 * clears the shared send and receive queues. Events and a manual-reset wait handle tell other code
 * when a session opens or drops. Pending request packets wait in a keyed table until a response
 * arrives or their timer expires.
 */
using aries.control;
using System;
using System.Threading;
using System.Collections.Generic;
using aries.lang;
using System.Net.Sockets;
using System.IO;
using System.Text;
using aries.Base;
using aries.extension;
using aries.runtime;
using aries.runtime.recorder;
using aries.command.handler;
using System.Net.NetworkInformation;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace aries.net
{
    /// <summary>
    /// Static helpers that pull one packet off the shared socket and decode its payload, turning
    /// every read or decode failure into null or an empty map.
    /// </summary>
    public static class PacketUtil
    {
        /// <summary>
        /// Read the next packet from the connected socket
        /// </summary>
        /// <param name="incompletePacket">Packets that are not yet complete</param>
        /// <returns></returns>
        public static InputPacketData toObject(Dictionary<int, InputPacketData> incompletePacket)
        {
            int size = 0;

            TcpClientV1? tcpClient = NetManager.SocketClient;
            try
            {
                size = NetworkCommand.ReadPacketSize(tcpClient);
            }
            catch
            {
            }
            if (size == 0)
            {
                return null;
            }

            InputPacketData retValue = null;
            try
            {
                // Any exception during the body read is swallowed and leaves retValue null, so a
                // broken stream looks like "no packet" to the caller.
                retValue = InputPacketData.ReadPacketData(incompletePacket, tcpClient, size);
            }
            catch
            {
            }

            if (retValue == null)
            {
                return null;
            }

            return retValue;
        }

        /// <summary>
        /// Never returns null: an empty packet, a payload whose first value is not a TMAP (the cast
        /// throws) or any read error all produce a new empty TMAP.
        /// </summary>
        public static TMAP getDataAsTMAP(this InputPacketData packet)
        {
            if (isEmpty(packet))
            {
                return new TMAP();
            }

            try
            {
                return (aries.lang.TMAP)TYPE.next(packet.GetReadStream());
            }
            catch (Exception)
            {
            }
            return new TMAP();
        }

        /// <summary>
        /// A packet counts as empty when it is null or reports no data, which lets callers test it
        /// without checking for null first.
        /// </summary>
        public static bool isEmpty(InputPacketData packet)
        {
            return (packet == null || ! packet.HasData);
        }
    }

    public class NetManager
    {
        #region --------------------
        /// <summary>
        /// Assigned only by the static constructor; if that constructor throws, the exception is
        /// swallowed and this stays null for the life of the process.
        /// </summary>
        [AllowNull]
        private static readonly NetManager? _instance = null;
        /// <summary>
        /// Set from the socket's local address on each successful TCP connect and sent to the
        /// server as "addr" in the session map.
        /// </summary>
        private static string? _localAddress = null;

        /// <summary>
        /// Fixed pool of 20 sender slots; initSender fills the first ConfValue.s_send_thread_count
        /// of them and stops the rest.
        /// </summary>
        private readonly Sender?[] _sendT = new Sender[20];
        private readonly Responder?[] _respT = new Responder[20];
        private Receiver? _recvT = null;
        /// <summary>
        /// Milliseconds the Run loop sleeps after a failed connect; a successful connect puts it
        /// back to 4000, the same as the default.
        /// </summary>
        private int _retryConnectionTimeInterval = DefaultRetryConnectionTimeInterval;
        private NetworkCipher? _networkCipher = null;
        /// <summary>
        /// -1 until the first state change, 0 while disconnected and the configured domain id once
        /// a session opens.
        /// </summary>
        private int _currentSessionDomainId = -1;
        private NetworkState _networkState;
        /// <summary>
        /// Records the step at which the last connect() attempt stopped, such as NotEnabled or
        /// FailedFaceCheck.
        /// </summary>
        private ManagerState _managerState;
        private DateTime _lastStateChanged;
        /// <summary>
        /// Holds the global atom that reserves the instance id claimed in connect(); it is released
        /// when the connection is lost.
        /// </summary>
        private readonly AtomAsHandle _atomHandle = new AtomAsHandle();
        /// <summary>
        /// Manual-reset, so once set it stays signalled for every waiter until OnDisconnected
        /// resets it.
        /// </summary>
        private readonly EventWaitHandle _sessionOpenedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// Static flag, so only the first WaitForSession call in the process blocks.
        /// </summary>
        private static bool _batchWaitFirstLock = true;

        public static string? LocalAddress
        {
            get
            {
                return _localAddress;
            }
        }

        public int CurrentSessionDomainId
        {
            get
            {
                return _currentSessionDomainId;
            }
        }

        public NetworkState NetworkState
        {
            get
            {
                return _networkState;
            }
        }

        public DateTime LastStateChanged
        {
            get
            {
                return _lastStateChanged;
            }
        }

        /// <summary>
        /// Creates the singleton, which starts the background Run thread at once, and then
        /// initializes resource history; any exception is swallowed.
        /// </summary>
        static NetManager()
        {
            try
            {
                _instance = new NetManager();
                ResourceHistory.Initialize();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Has an empty body; calling it only forces the static constructor to run.
        /// </summary>
        public static void Initialize()
        {
        }

        /// <summary>
        /// Switches to newState, runs the side effects for the new state and returns the previous
        /// state. A reset happens when the new state is Disconnected, or when a session that was
        /// open moves to any other state: it resets the configuration and tracer text and empties
        /// both packet queues, so packets from the old session are never sent or handled. Moving
        /// from SessionOpened to SessionOpened does not reset, but Disconnected is handled again
        /// each time it is set, which clears the ids and raises Disconnected once more.
        /// </summary>
        public NetworkState SetConnectState(NetworkState newState)
        {
            NetworkState oldState = _networkState;
            if (NetworkState.Disconnected == newState || (oldState == NetworkState.SessionOpened && newState != NetworkState.SessionOpened))
            {
                // Taken before Reset so the log line can show the instance id before and after the
                // reset.
                int oldId = AppConfig.InstanceId;
                AppConfig.Instance.Reset();

                aries.runtime.tracer.AgentText.reset(false);


                _recvQueue.Clear();
                _sendQueue.Clear();

                string cause = string.Format("Session disconnected: old-id = {0}, {1} (StateChange: {2} from {3}", oldId, AppConfig.InstanceId, newState, oldState);
                Logger.debug("COM001", cause, false);

                if (ConfValue.LogTest("Session.Disconnected"))
                {
                    Logger.debug("COM001", "Environment.StackTrace: " + System.Environment.StackTrace, false);
                }

            }

            // Debugger status is refreshed only on a real state change, not when the same state is
            // set again.
            if (_networkState != newState)
            {
                WriteDebuggerInfo();
            }
            _networkState = newState;
            _lastStateChanged = DateTime.UtcNow;

            switch (_networkState)
            {
                case NetworkState.Disconnected:
                    _currentSessionDomainId = 0;
                    AppConfig.InstanceId = 0;
                    OnDisconnected();
                    break;
                case NetworkState.FaceChecked:
                    // Self-monitoring runs on a pool thread so the caller setting the state is not
                    // blocked; any failure to queue it is ignored.
                    try
                    {
                        if (ConfValue.s_enable_selfmon)
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(SelfRtMon.StartDiagFunc), null);
                        }
                    }
                    catch
                    {
                        //do nothing
                    }
                    break;
                case NetworkState.SessionOpened:
                    _currentSessionDomainId = ConfValue.s_domain_id;
                    OnSessionOpened();
                    break;
            }
            return oldState;
        }

        /// <summary>
        /// On non-Windows platforms the working directory can stop being readable, for example if
        /// it is deleted; reading it is the test, the ToLower result is discarded, and if the read
        /// throws the directory is set back to the one recorded at startup.
        /// </summary>
        private void ResetCurrentDirectory()
        {
            if (aries.@extension.ProfilerInterop.IsWindowsPlatform)
            {
                return;
            }
            try
            {
                System.Environment.CurrentDirectory.ToLower();
            }
            catch (Exception )
            {
                System.Environment.CurrentDirectory = aries.@extension.ApplicationConfiguration.InitialCurrentDirectory;
            }
        }

        /// <summary>
        /// Windows only: publishes whether a native debugger is attached through an environment
        /// variable, set to "1" when attached and removed when not, since a null value deletes the
        /// variable.
        /// </summary>
        private void WriteDebuggerInfo()
        {
            if (!aries.@extension.ProfilerInterop.IsWindowsPlatform)
            {
                return;
            }
            bool isAttached = SafeNativeMethod.IsDebuggerPresent();
            string? value = isAttached ? "1" : null;
            Environment.SetEnvironmentVariable("ARIES_DEBUGGER_ISATTACHED", value);

            if (isAttached)
            {
                Logger.info("Diag", "debugger: isAttached", false );
            }
        }
        #endregion

        #region Event

        public event EventHandler? SessionOpened;
        public event EventHandler? Disconnected;

        /// <summary>
        /// The first call in the process blocks for up to timeout milliseconds for a session to
        /// open; every later call only checks the current state with a zero timeout. Returns false
        /// when there is no instance.
        /// </summary>
        public static bool WaitForSession(int timeout)
        {
            // batch は一回だけ待つ
            if (Instance == null || Instance._sessionOpenedEvent == null)
            {
                return false;
            }

            if (_batchWaitFirstLock)
            {
                _batchWaitFirstLock = false;
                return Instance._sessionOpenedEvent.WaitOne(timeout);
            }
            else
            {
                return Instance._sessionOpenedEvent.WaitOne(0);
            }
        }

        /// <summary>
        /// The wait handle is set in finally, so waiters are released even when there are no
        /// subscribers or a handler throws.
        /// </summary>
        protected virtual void OnSessionOpened()
        {
            try
            {
                if (SessionOpened == null)
                {
                    return;
                }
                SessionOpened(this, EventArgs.Empty);
            }
            finally
            {
                _sessionOpenedEvent.Set();
            }
        }

        /// <summary>
        /// The wait handle is reset before handlers run, so any WaitForSession call made from a
        /// handler already sees the session as closed.
        /// </summary>
        protected virtual void OnDisconnected()
        {
            _sessionOpenedEvent.Reset();
            if (Disconnected == null)
            {
                return;
            }
            Disconnected(this, EventArgs.Empty);
        }
        #endregion

        #region ---- Static singletone
        public static NetManager? Instance
        {
            get
            {
                return _instance;
            }
        }
        #endregion

        #region ---------------
        /// <summary>
        /// Builds the process key from a random number bitwise-ORed with the process id, sets up
        /// the response table and starts the Run loop on a background thread, so the thread never
        /// keeps the process alive.
        /// </summary>
        private NetManager()
        {
            _agentProcessKey = (new Random().Next() | InterceptionIndirect.ProcessId).ToString();
            _checkResponsePacket = new Dictionary<int, InputPacketData>();
            // Runs before the static constructor stores _instance; this call does not go through
            // Instance, and the queues used in the reset branch already exist because field
            // initializers run first.
            SetConnectState(NetworkState.Unknown);
            _internalThread = new Thread(Run);
            _internalThread.IsBackground = true;
            _internalThread.Name = ThreadMon.ThreadNamePrefix + "NetManager";
            _internalThread.Start();
        }

        private bool _isRunning = true;
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
        }


        /// <summary>
        /// Makes one connection attempt and returns true only if the session request succeeds. Each
        /// early return stores the reason in _managerState. The order matters: configuration is
        /// refreshed and validated, an instance id is claimed, the worker threads are started, and
        /// only then is the TCP socket opened and the face handshake run. An exception closes the
        /// socket and ends as ExceptionOccurred.
        /// </summary>
        bool connect()
        {
            if (InterceptionIndirect.IsAzureExtension)
            {
                _managerState = ManagerState.NotEnabled;
                return false;
            }

            AppConfig.Instance.refreshConfiguration();

            // An instance id of 0 or a domain id of -1 is treated as configuration that has not
            // been loaded yet.
            if ( false == AppConfig.Instance.IsLoaded
                    || ConfValue.s_inst_id == 0 || ConfValue.s_domain_id == -1)
            {

                if (ConfValue.LogTest("LogFile.Loaded"))
                {
                    Logger.info("COM001", "try to load conf file: " + ConfValue.s_inst_id + ": " + ConfValue.s_domain_id, false);
                }
                _managerState = ManagerState.InvalidConnectInfo;
                return false;
            }

            if (false == ConfValue.s_enable)
            {
                _managerState = ManagerState.NotEnabled;
                return false;
            }

            string host = ConfValue.s_server_address;
            int port = ConfValue.s_server_port;
            int sendBuf = ConfValue.s_tcp_send_buffer_size;
            if (ConfValue.s_enable_selfmon)
            {
                SelfRtMon.IncrementRetryConnection();
                SelfRtMon.WriteDiagLog("Connection: " + AppConfig.Instance.IsLoaded, false);
                SelfRtMon.WriteDiagLog(", " + AppConfig.InstanceId, false);
            }

            // An instance id is claimed only when none is set. If the pool size is 0 or less, only
            // an id of exactly 0 stops the attempt; a negative id goes on. A negative configured
            // base id also skips the claim.
            if (AppConfig.InstanceId <= 0)
            {
                if (ConfValue.s_inst_id_pool <= 0)
                {
                    if (AppConfig.InstanceId == 0)
                    {
                        Logger.info("COM001", "inst_id_pool == 0", false);
                        _managerState = ManagerState.InvalidInstanceId;
                        return false;
                    }
                }
                else
                {


                    short instId = 0;
                    if (ConfValue.s_inst_id >= 0)
                    {
                        if (ConfValue.s_inst_id == 0)
                        {
                            SelfRtMon.WriteDiagLog(", Try-InstanceId[0]: " + ConfValue.s_inst_id, true);
                            _managerState = ManagerState.ZeroInstanceId;
                            return false;
                        }

                        // Takes the first free id in the pool by trying to register each one as a
                        // global atom; for example base 10 and pool 3 tries 10, 11 and 12 and
                        // keeps the first that succeeds. The loop runs on short values while the
                        // limit is computed as int.
                        for (short i = ConfValue.s_inst_id; i < ConfValue.s_inst_id + ConfValue.s_inst_id_pool; i++)
                        {
                            int key = i;
                            if (_atomHandle.GlobalAddAtom(key))
                            {
                                instId = (short)key;
                                AppConfig.SetInstanceId(instId);
                                break;
                            }
                        }

                        // In batch mode the configured base id is used whatever the atom loop
                        // found, so a batch process always reports the same id.
                        if (ProfilerInterop.IsBatchMode())
                        {
                            instId = ConfValue.s_inst_id;
                            AppConfig.SetInstanceId(instId);
                            Logger.info("BATCH1", "BatchProcess: " + instId, false);
                        }

                        if (instId <= 0)
                        {
                            SelfRtMon.WriteDiagLog(", Try-InstanceId[1]: " + instId, true);
                            _managerState = ManagerState.InstanceIdZeroOrMinus;
                            return false;
                        }
                    }
                }
            }

            // Workers start before the socket exists; startAllThread keeps alive threads, so
            // repeated attempts do not pile up duplicates.
            startAllThread();
            if (ConfValue.s_enable_selfmon)
            {
                SelfRtMon.WriteDiagLog(", Try-InstanceId: " + AppConfig.InstanceId, true);
                SelfRtMon.WriteDiagLog("Host: " + host, true);
            }
            try
            {
                TcpClientV1 tcpSocket = new TcpClientV1();
                if (!tcpSocket.Connect(host, port))
                {
                    Logger.info("AN001", "No Connection: " + host + ":" + port, false);
                    _managerState = ManagerState.InvalidServerInfo;
                    return false;
                }

                Logger.writeOnce(LoggerWriteOnceFlag.SplitLog, null, "");
                Logger.writeOnce(LoggerWriteOnceFlag.ConnectTried, "COM001", $"Connected: Local:{tcpSocket.LocalEndpoint}-Remote:{host}:{port}");

                // The handler is attached only after a successful connect, so a lost connection
                // releases the instance-id atom and moves the state to Disconnected.
                tcpSocket.ConnectionLost += tcpSocket_ConnectionLost;
                tcpSocket.SendBufferSize = sendBuf;
                tcpSocket.ReceiveTimeout = tcpSocket.SendTimeout = ConfValue.s_tcp_io_timeout;

                _localAddress = tcpSocket.LocalHostAddress;

                // Reset to Unknown before the face exchange, so the check after it can tell
                // whether the handshake advanced the state.
                NetManager.Instance.SetConnectState(NetworkState.Unknown);
                if (ConfValue.LogTest("Session.Request"))
                {
                    Logger.info("COM001", "[" + NetManager.Instance.NetworkState.ToString() + "] Connected to " + host + ":" + port + ", inst_id " + AppConfig.InstanceId + " " + AppConfig.NetInstanceId, false);
                }


                NetworkCommand.Face(tcpSocket);


                // Face is expected to move the state forward; still Unknown, or Disconnected,
                // means the handshake failed.
                if (NetManager.Instance.NetworkState == NetworkState.Disconnected || NetManager.Instance.NetworkState == NetworkState.Unknown)
                {
                    _managerState = ManagerState.FailedFaceCheck;
                    return false;
                }

                _managerState = ManagerState.IssueSessionRequest;
                return NetworkCommand.SessionRequest();
            }
            catch (ThreadAbortException tae)
            {
                close();

                Logger.debug("COM001", $"NetManager.connect - [{_managerState}] {tae.Message}", true);
            }
            catch (Exception ex)
            {
                close();

                Logger.debug("COM001", $"NetManager.connect - [{_managerState}] {ex.ToString()}", true);
            }
            _managerState = ManagerState.ExceptionOccurred;
            return false;
        }

        /// <summary>
        /// Runs when the socket reports a lost connection. Releasing the atom first frees the
        /// instance id for the next attempt or another process, and a failure there does not stop
        /// the state from going to Disconnected.
        /// </summary>
        private void tcpSocket_ConnectionLost(object arg)
        {
            Logger.debug("COM001", "Socket.Close" + AppConfig.NetInstanceId, false);

            Logger.info("COM001", "[ConnectionLost] Connection State Changed from " + _networkState.ToString()
                + " to " + NetworkState.Disconnected.ToString() + AppConfig.NetInstanceId, false);


            try
            {
                _atomHandle.GlobalDeleteAtom();
            }
            catch
            {
            }

            NetManager.Instance.SetConnectState(NetworkState.Disconnected);
        }

        public int RetryConnectionTimeInterval
        {
            set
            {
                _retryConnectionTimeInterval = value;
            }
        }

        /// <summary>
        /// Any assembly whose simple name starts with "Aries", in any letter case, resolves to the
        /// assembly that contains Interception; returning null for other names leaves them to
        /// normal loading.
        /// </summary>
        private static Assembly NetManager_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            AssemblyName name = new AssemblyName(args.Name);
            if (name.Name.StartsWith("Aries", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(Interception).Assembly;
            }
            return null;
        }

        /// <summary>
        /// Main loop of the background thread. While a socket is connected it does about one second
        /// of upkeep per cycle; otherwise it closes, tries connect() and sleeps the retry interval
        /// after a failure. It stops for good when AppDomainMonitor.ExitOrSleep returns true.
        /// </summary>
        public void Run(object? state)
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(NetManager_AssemblyResolve);

            string config = $"({AppDomain.CurrentDomain.Id}), clr={Environment.Version}, os={OSVERSIONINFOEXW.GetOSVersion()}, {(System.Diagnostics.Debugger.IsAttached ? 1 : 0)}";

            Logger.newLine();
            Logger.info("COM001", $"Init: name={AppDomain.CurrentDomain.FriendlyName}{config}, Aries={VersionText}", false);

            while (_isRunning)
            {
                ResetCurrentDirectory();

                DateTime cycleStart = DateTime.UtcNow;

                if (_tcpSocket != null && _tcpSocket.IsConnected)
                {
                    if (NetworkState.SessionOpened == NetManager.Instance.NetworkState)
                    {
                        PerformanceRecorderManager.Instance.process();
                        ResourceHistory.ChangeTrigger();

                        // A receiver whose echo is no longer valid counts as a dead link: the
                        // socket is closed and the next pass goes straight to reconnecting.
                        if (_recvT != null && !_recvT.IsEchoValid)
                        {
                            close();
                            continue;
                        }
                    }

                    // A session that stays FaceChecked for more than CheckSocketDuration (4000 ms)
                    // without opening is dropped and retried.
                    if (NetworkState.FaceChecked == NetManager.Instance.NetworkState)
                    {
                        if ((DateTime.UtcNow - NetManager.Instance.LastStateChanged).TotalMilliseconds > CheckSocketDuration)
                        {
                            close();
                            continue;
                        }
                    }
                    BucketManager.GC();
                    AppConfig.Instance.refreshConfiguration();

                    // Sleeps only for what is left of a one-second cycle; for example 300 ms of
                    // work gives a 700 ms sleep, and 1500 ms of work gives no sleep.
                    int elapsed = (int )((DateTime.UtcNow - cycleStart).TotalMilliseconds);
                    if (elapsed <= 1000)
                    {
                        elapsed = 1000 - elapsed;
                    }
                    else
                    {
                        elapsed = 0;
                    }

                    if (AppDomainMonitor.ExitOrSleep(elapsed))
                    {
                        _isRunning = false;
                        return;
                    }

                    // ARIES_ENABLE = 0
                    if (EnvironmentIndirect.GetEnvironmentVariable("ARIES_ENABLE") == "0")
                    {
                    }
                    else if (ConfValue.s_enable)
                    {
                        // Only this branch keeps the current connection; if ARIES_ENABLE is "0" or
                        // the agent is disabled, control falls through to close and the reconnect
                        // path.
                        continue;
                    }
                }

                close();
                try
                {
                    // On success the retry interval goes back to 4000 ms and the loop starts again
                    // at once, without the retry sleep.
                    if (connect())
                    {
                        _retryConnectionTimeInterval = 4000;
                        continue;
                    }
                }
                catch (ThreadAbortException tae)
                {
                    Logger.info("COM001", "NetManager.connect() - " + tae.Message, false);
                }
                catch (Exception ex)
                {
                    Logger.writeOnce(LoggerWriteOnceFlag.ConnectError, "COM001", ex.ToString());
                }
                finally
                {
                    // Runs after every attempt, including failures and exceptions, to log the
                    // resulting state through the write-once logger.
                    Logger.writeOnce(LoggerWriteOnceFlag.ConnectTried, "COM001", "state: " + NetManager.Instance.NetworkState.ToString());
                }

                if (AppDomainMonitor.ExitOrSleep(_retryConnectionTimeInterval))
                {
                    _isRunning = false;
                    return;
                }
            }
        }

        #endregion


        #region Internal Thread
        /// <summary>
        /// Sender threads start before the receiver and responders; each step reuses live threads
        /// and replaces only dead or missing ones.
        /// </summary>
        internal void startAllThread()
        {
            initSender(ConfValue.s_send_thread_count);
            startReceiver();
            initResponder(ConfValue.s_resp_thread_count);
        }

        /// <summary>
        /// A receiver is built only when there is none or the last one has stopped, so a live
        /// receiver survives reconnects.
        /// </summary>
        private void startReceiver()
        {
            if ( _recvT == null || ! _recvT.IsAlive)
            {
                _recvT = new Receiver(this);
            }
        }

        /// <summary>
        /// Uses at least one and at most 20 sender threads. Slots below count keep a live thread or
        /// get a new, started one; higher slots have their thread told to stop and are cleared. For
        /// example count 3 runs slots 0 to 2, and count 0 still runs slot 0.
        /// </summary>
        private void initSender(int count)
        {
            for (int i = 0 ; i < 20; i ++)
            {
                if (i < count || i < 1)
                {
                    if (_sendT[i] != null)
                    {
                        if (_sendT[i]!.IsAlive)
                        {
                            continue;
                        }
                    }
                    _sendT[i] = new Sender(this, i);
                    _sendT[i]!.Start();
                }
                else
                {
                    Sender? t = _sendT[i];
                    if (t != null)
                    {
                        t.IsRunning = false;
                    }
                    _sendT[i] = null;
                }
            }
        }

        /// <summary>
        /// Same slot rules as initSender: at least one and at most 20 responder threads, with slots
        /// from count upward stopped and cleared.
        /// </summary>
        private void initResponder(int count)
        {
            for (int i = 0; i < 20; i++)
            {
                if (i < count || i < 1)
                {
                    if (_respT[i] != null)
                    {
                        if (_respT[i]!.IsAlive)
                        {
                            continue;
                        }
                    }
                    _respT[i] = new Responder(this, i);
                    _respT[i]!.Start();
                }
                else
                {
                    Responder? t = _respT[i];
                    if (t != null)
                    {
                        t.IsRunning = false;
                    }
                    _respT[i] = null;
                }
            }
        }


        #endregion


        #region Socket
        /// <summary>
        /// Errors from Close are swallowed and the field is always cleared, so the Run loop sees no
        /// socket on its next pass and reconnects.
        /// </summary>
        public void close()
        {
            try
            {
                if (_tcpSocket != null)
                {
                    _tcpSocket!.Close();
                }
            }
            catch
            {
                //do nothing
            }
            _tcpSocket = null;
        }
        #endregion

        #region InputPacketData process

        /// <summary>
        /// Outgoing and incoming packet queues shared with the worker threads; SetConnectState
        /// empties both when a session ends.
        /// </summary>
        readonly BlockingQueue<InputPacketData?> _sendQueue = new BlockingQueue<InputPacketData?>();
        readonly BlockingQueue<InputPacketData?> _recvQueue = new BlockingQueue<InputPacketData?>();

        internal BlockingQueue<InputPacketData?> SendQ
        {
            get
            {
                return _sendQueue;
            }
        }

        internal BlockingQueue<InputPacketData?> ReceiveQ
        {
            get
            {
                return _recvQueue;
            }
        }


        /// <summary>
        /// Always returns true; the packet is only queued here and written later by a sender
        /// thread.
        /// </summary>
        public static bool queueSend(InputPacketData data)
        {
            Instance._sendQueue.Enqueue(data);
            return true;
        }

        public static bool WaitForEmptySendQueue(int timeout)
        {
            return Instance._sendQueue.WaitForEmpty(timeout);
        }


        /// <summary>
        /// Builds the session-request map describing this process: names, ids, runtime and host
        /// details, Kubernetes fields, version, paths and, when encryption is on, the cipher key.
        /// </summary>
        public static TMAP session()
        {
            TMAP m = new TMAP();
            m.put("name", new STRING(InterceptionIndirect.ProcessName));
            m.put("sid", new SHORT(ConfValue.s_domain_id));


            // A configured instance id of -1 means auto-assignment: the map carries the
            // auto-assigned id, or -1 if none has been assigned yet; any other setting sends the
            // current instance id.
            if (ConfValue.s_inst_id == -1)
            {
                if (AppConfig.AutoAssignedInstanceId == 0)
                {
                    m.put("inst_id", new SHORT(-1));
                }
                else
                {
                    m.put("inst_id", new SHORT(AppConfig.AutoAssignedInstanceId));
                }
            }
            else
            {
                m.put("inst_id", new SHORT(AppConfig.InstanceId));
            }

            StringBuilder desc = new StringBuilder();

            desc.Append("CLR: " + AppConfig.ClrVersion + ", " + "Home: " + AppConfig.AgentInstalledPath + ", " + "TimeZone: " + AppConfig.TimeZone.ToString() + ", " + "Encoding: " + AppConfig.SystemEncoding.EncodingName);
            m.put("desc", new STRING(desc.ToString()));

            string hostName = String.Format("{0}", EnvironmentIndirect.MachineName);
            m.put("hostName", new STRING(hostName));

            string instName = ConfValue.s_inst_name ?? "";
            m.put("inst_name", new aries.lang.LONG_STRING(instName));

            m.put("agentLocalIpAddress", new STRING(SocketClient?.LocalHostAddress));
            m.put("language_type", new BYTE(aries.core.LanguageTypeDef.DOT_NET));
            string? s = EnvironmentIndirect.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            m.put("arch", new STRING(s));
            m.put("os", new STRING(AppConfig.OperatingSystemName));
            m.put("proc", new SHORT((short)ProcStatCoreCpu.CpuCoreCount));



            string versionText = VersionText;
            // A version set through FakeVersion replaces the real assembly version in what the
            // server sees.
            if (!string.IsNullOrEmpty(_fakeVersion))
            {
                versionText = _fakeVersion;
            }

            // Cluster and namespace are sent only when configured, while the three container
            // fields are always sent.
            if (!string.IsNullOrEmpty(ConfValue.s_kubernetes_cluster))
            {
                m.put("k8sCluster", new LONG_STRING(ConfValue.s_kubernetes_cluster));
            }

            if (!string.IsNullOrEmpty(ConfValue.s_kubernetes_namespace))
            {
                m.put("k8sNameSpace", new LONG_STRING(ConfValue.s_kubernetes_namespace));
            }

            m.put("k8sContainerId", new LONG_STRING(InterceptionIndirect.ContainerId));
            m.put("k8sPodUid", new LONG_STRING(InterceptionIndirect.K8sPodUid));
            m.put("k8sContainerName", new LONG_STRING(InterceptionIndirect.K8sContainerName));


            m.put("version", new STRING(versionText));
            m.put("addr", new STRING(LocalAddress));
            m.put("defaultConfigMap", ConfValue.AdavancedDefaultOptions);


            // profiler Mode では、とりあえず Agent の ProcessId を送りたい。
            m.put("agentProcessKey", new STRING(InterceptionIndirect.ProcessId.ToString()));

            if (EnvironmentIndirect.IsIgnoreConfigFile)
            {
                // The text "(null)" is sent in place of a path when configuration files are
                // ignored.
                m.put("confFilePath", new STRING("(null)"));
            }
            else
            {
                m.put("confFilePath", new STRING(AppConfig.getConfigFileName(ConfFileType.Local, 0)));
            }

            m.put("appPath", new STRING(ApplicationConfiguration.SitePath));


            // NETWORK_SECURITY
            if (ConfValue.s_enable_network_encrypt)
            {
                // The cipher is created once and reused across reconnects until DisposeCipher, so
                // each session request carries the same key; the log line never contains the key
                // itself.
                Instance.InitializeCipher();
                if (Instance._networkCipher != null)
                {
                    if (ConfValue.s_dump_packet_index.Length > 0)
                    {
                        Logger.info("Key: (hidden)");
                    }
                    m.put("networkSecurityKey", new LONG_STRING(Instance._networkCipher.Key));
                }
            }
            return m;
        }

        /// <summary>
        /// Creates a cipher only if none exists, so calling it again keeps the current key.
        /// </summary>
        private void InitializeCipher()
        {
            if (_networkCipher == null)
            {
                _networkCipher = new NetworkCipher();
            }
        }

        /// <summary>
        /// Disposes and clears the cipher; afterwards IsSecuredNetwork is false and Cipher passes
        /// packets through unchanged.
        /// </summary>
        public void DisposeCipher()
        {
            if (_networkCipher != null)
            {
                _networkCipher.Dispose();
                _networkCipher = null;
            }
        }

        public static bool IsSecuredNetwork
        {
            get
            {
                return Instance._networkCipher != null;
            }
        }

        /// <summary>
        /// Returns the same stream untouched when no cipher is set, otherwise the stream returned
        /// by Encrypt.
        /// </summary>
        internal MemoryStream Cipher(MemoryStream packet)
        {
            if (_networkCipher == null)
            {
                return packet;
            }

            return _networkCipher.Encrypt(packet);
        }


        
        private static string? _fakeVersion = null;
        internal static string FakeVersion
        {
            set
            {
                _fakeVersion = value;
            }
        }

        
        static string? _versionText = null;

        public static string VersionText
        {
            get
            {
                // dont use Version Class. "5.0.0.0d" is invalid for "=< .NET Framework 4.2"
                if (string.IsNullOrEmpty(_versionText))
                {
                    object[] ca = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                    if (ca != null && ca.Length > 0)
                    {
                        AssemblyFileVersionAttribute? vs = ca[0] as AssemblyFileVersionAttribute;
                        if (vs != null)
                        {
                            _versionText = vs.Version.ToString();
                        }
                    }
                }

                return _versionText ?? "0.0.0.0";
            }
        }
        #endregion

        #region Check Response

        private readonly Dictionary<int, InputPacketData> _checkResponsePacket;
        /// <summary>
        /// Keeps a request packet until its response is picked up or p.Timeout milliseconds pass.
        /// Dictionary.Add throws if the same RequestKey is already waiting. The one-shot timer
        /// removes the entry and disposes itself; it is kept in p.Tag so the callback can reach it.
        /// </summary>
        internal void AddResponsePacket(InputPacketData p)
        {
            lock (_checkResponsePacket)
            {
                _checkResponsePacket.Add(p.RequestKey, p);
            }

            Timer timer = new Timer(delegate (object? arg1)
            {
                lock (_checkResponsePacket)
                {
                    _checkResponsePacket.Remove(p.RequestKey);
                }

                (p.Tag as Timer)?.Dispose();
            });
            p.Tag = timer;
            timer.Change(p.Timeout, Timeout.Infinite);
        }

        /// <summary>
        /// Returns the waiting packet for reqKey and removes it, so each response is matched at
        /// most once; returns null if it was never added or has already expired.
        /// </summary>
        internal InputPacketData? GetResponsePacket(int reqKey)
        {
            lock (_checkResponsePacket)
            {
                InputPacketData? p;
                if (_checkResponsePacket.TryGetValue(reqKey, out p))
                {
                    _checkResponsePacket.Remove(reqKey);
                }
                return p;
            }
        }
        #endregion

        /// <summary>
        /// Milliseconds a connection may stay FaceChecked before Run drops it.
        /// </summary>
        const int CheckSocketDuration = 1000 * 4;

        private readonly Thread _internalThread;
        private TcpClientV1? _tcpSocket = null;
        /// <summary>
        /// Reads null when the singleton was never created; the setter assumes the singleton
        /// exists.
        /// </summary>
        public static TcpClientV1? SocketClient
        {
            get
            {
                if (_instance == null)
                    return null;
                else
                    return _instance._tcpSocket;
            }
            set
            {

                _instance!._tcpSocket = value;

            }
        }

        /// <summary>
        /// Relies on the order of NetworkState values: SessionOpened or any later state with a
        /// socket present counts as open.
        /// </summary>
        public static bool IsSessionOpened
        {
            get
            {
                if (_instance!._tcpSocket == null)
                    return false;
                else
                    if (NetworkState.SessionOpened > Instance._networkState)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Sending is allowed from FaceChecked onward, before the session request completes, so
        /// handshake packets can go out.
        /// </summary>
        public static bool IsReadyToSendData
        {
            get
            {
                if (_instance!._tcpSocket == null
                  || NetworkState.FaceChecked > _instance!._networkState)
                    return false;
                else
                    return true;
            }
        }


        /// <summary>
        /// Uses the same rule as IsReadyToSendData: a socket must exist and the state must be
        /// FaceChecked or later.
        /// </summary>
        public static bool IsReadyToReceiveData
        {
            get
            {
                if (_instance!._tcpSocket == null
                  || NetworkState.FaceChecked > NetManager.Instance!._networkState)
                    return false;
                else
                    return true;
            }
        }
        public const int DefaultRetryConnectionTimeInterval = 1000 * 4;




        [AllowNull]
        private static string? _agentProcessKey;

        /// <summary>
        /// Returns 0 without writing when the connection is not ready or the socket is gone;
        /// otherwise it returns whatever the socket's Write returns.
        /// </summary>
        public static int Write(byte[] buffer)
        {
            if (!IsReadyToSendData)
            {
                return 0;
            }
            if (_instance!._tcpSocket == null)
            {
                return 0;
            }
            return _instance!._tcpSocket.Write(buffer);
        }
    }
}
