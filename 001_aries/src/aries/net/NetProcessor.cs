/*
 * Runs the agent's network traffic with the server. A background Receiver thread reads packets
 * through PacketUtil and dispatches them by type. Echo packets refresh the keep-alive timestamp,
 * requests go to the manager's ReceiveQ, and responses are matched to the request that produced
 * them. A session response applies server settings and starts the recorder on success, or logs and
 * adjusts the instance id or version on failure. Sender threads drain the shared SendQ and
 * register packets that expect a response before writing them, so Receiver can match the reply by
 * RequestKey.
 */
namespace aries.net
{
	using System.Text;
	using System.Reflection;
	using aries.lang;

	/// <summary>
	/// Manager thread to read packet from server
	/// </summary>
	class Receiver
	{
		private readonly NetManager _manager;
		private readonly System.Threading.Thread _thread;
		/// <summary>
		/// Keep-alive limit in milliseconds; 0 turns the echo check off, and only SessionSuccess
		/// sets it, from the server's "keepAliveTimeout" value.
		/// </summary>
		private int _keepAlivetimeout = 0;

		/// <summary>
		/// Whether the monitor thread is alive
		/// </summary>
		public bool IsAlive
		{
			// Reports false when no thread exists or reading its state throws.
			get
			{
				if (_thread == null)
				{
					return false;
				}

				try
				{
					return _thread.IsAlive;
				}
				catch { }
				return false;
			}
		}

		/// <summary>
		/// Whether echo response has not returned too long
		/// </summary>
		public bool IsEchoValid
		{
			// Example: with a timeout of 30000 and the last echo 31 seconds ago, the elapsed time
			// exceeds the limit and this returns false.
			get
			{
				if (_keepAlivetimeout == 0)
				{ // keepAlive 기능이 꺼져 있으면 항상 true
					return true;
				}

				if ((System.DateTime.Now - _lastEcho).TotalMilliseconds > _keepAlivetimeout)
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Starts at MinValue, so SessionSuccess must reset it before enabling the timeout or the
		/// very first check would fail.
		/// </summary>
		private System.DateTime _lastEcho = System.DateTime.MinValue;
		/// <summary>
		/// The same dictionary is handed to InputPacketData.ReadPacketData on every read, so
		/// whatever it holds persists between loop iterations.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<int, InputPacketData> _incompletePacket = new System.Collections.Generic.Dictionary<int, InputPacketData>();

		public Receiver(NetManager parent)
		{
			_manager = parent;
			// The thread starts inside the constructor; as a background thread it does not keep
			// the process alive.
			_thread = new System.Threading.Thread(Run)
			{
				IsBackground = true,
				Name = aries.command.handler.ThreadMon.ThreadNamePrefix + "NetReceiver"
			};
			_thread.Start();
		}

		public void Run()
		{
			while (this._manager.IsRunning)
			{
				bool isReady = NetManager.IsReadyToReceiveData;
				if (!isReady)
				{ // 데이타 읽기 준비가 안되어 있다면, 1초 휴식
					// A true result means the host is shutting down, which ends the thread; false
					// means the one-second wait elapsed, so readiness is checked again.
					if (global::aries.extension.AppDomainMonitor.ExitOrSleep(1000))
					{ // WAS 종료 이벤트이면 끝내고, 타이머이면 계속함
						return;
					}
					continue;
				}

				try
				{
					// Null means no size could be read or the packet body failed to decode;
					// nothing is dispatched then.
					InputPacketData reqInfo = PacketUtil.toObject(this._incompletePacket);
					if (reqInfo == null)
					{ // NOTE: timeout 발생외에는 나오는 경우 없음(NetworkCommand.readPacket 참조)
						continue;
					}

					switch (reqInfo.Type)
					{
						case PacketType.Echo: // receive echo response
							_lastEcho = System.DateTime.Now;
							break;

						case PacketType.Request: // receive request from server
							// 현재로서는 수신할 명령이 없음
							this._manager.ReceiveQ.Enqueue(reqInfo);
							break;

						case PacketType.Response: // receive response to Async request
							// Sender registered this request through AddResponsePacket before
							// writing it; a response with no registered request is dropped.
							InputPacketData request = this._manager.GetResponsePacket(reqInfo.RequestKey);
							if (request != null)
							{
								// DataServer로 보낸 Session 요청의 응답
								if ((request.Cmdkey == (byte)DataSvrCmdKeys.Common) && (request.Subkey == (byte)CommonCmdSubKeys.Session))
								{
									OnSessionResponse(reqInfo);
								}
							}
							break;

						default:
							break;
					}
				}
				catch (System.Exception)
				{
					// 로컬에서 catch해서 접속 종료를 계속 재시도 함

					// 서버 접속이 끊어졌다면, 커넥션을 다시 맺음
					this._manager.close();
				}
			}
		}

		/// <summary>
		/// An empty map, which getDataAsTMAP also returns when decoding fails, ends processing; a
		/// map without "result" is handled as a failure.
		/// </summary>
		private void OnSessionResponse(InputPacketData reqInfo)
		{
			// 아래는 session에서 추가로 변경된 정보를 보내기 위한 처리
			TMAP tmap = PacketUtil.getDataAsTMAP(reqInfo);
			if (tmap.Count == 0)
			{
				return;
			}

			string result;
			string dataServerVersion = null;
			TYPE assignedId = null;
			bool saveSessionSucceed = false;

			TYPE tPac_ret = tmap.get("result");
			if (tPac_ret != null)
			{
				result = tPac_ret.ToString();
				dataServerVersion = tmap.get("dataServerVersionOrEmpty").ToString();
				assignedId = tmap.get("assignedInstanceId");
				// Only an exact, case-sensitive "SUCCESS" counts as success.
				saveSessionSucceed = "SUCCESS".Equals(result);
			}

			if (saveSessionSucceed)
			{
				SessionSuccess(tmap, assignedId, dataServerVersion);
			}
			else
			{
				SessionFailed(tmap, assignedId, dataServerVersion);
			}
		}

		private void SessionSuccess(TMAP tmap, TYPE assignedId, string dataServerVersion)
		{
			if (aries.control.ConfValue.LogTest("Session.Connected"))
			{
				aries.Base.Logger.info("COM007", "[Session-Success] " + aries.control.AppConfig.NetInstanceId, false);
			}

			// Stays 0 when the server sent no assigned id.
			short serverAssignedInstanceId = 0;
			if (assignedId != null)
			{
				serverAssignedInstanceId = (short)assignedId.NumberValue; // 서버가 할당해 준 값
			}

			// 세션 연결 성공 후 서버에 있는 설정 값을 수신한다
			TYPE tVal = tmap.get("keepAliveTimeout"); // keepAlive

			// The server flag is applied first; the environment check after it can force true but
			// never resets it to false.
			if (tmap.containsKey("ignoreAgentConfigFile"))
			{
				TYPE tCfg = tmap.get("ignoreAgentConfigFile");
				aries.control.AppConfig.IgnoreConfigFile = tCfg.ToBool(false);
			}

			// config file read skip: trust server settings
			if (aries.extension.EnvironmentIndirect.IsIgnoreConfigFile)
			{
				aries.control.AppConfig.IgnoreConfigFile = true;
			}

			// SetInstanceId runs only when the ids differ, and the id is persisted only if that
			// call reports a change.
			if ((aries.control.AppConfig.InstanceId != serverAssignedInstanceId) && aries.control.AppConfig.SetInstanceId(serverAssignedInstanceId))
			{
				aries.Base.Logger.info("Diag", "[NewInstanceIdFromServer]", false);
				aries.Base.Logger.info("COM007", "(assign) local = " + aries.control.AppConfig.InstanceId + ", server = " + serverAssignedInstanceId, false);
				SaveAutoInstanceId(serverAssignedInstanceId);
			}

			// The timestamp is reset before the timeout is stored, so IsEchoValid measures from
			// session start until the first echo arrives.
			this._lastEcho = System.DateTime.Now;
			this._keepAlivetimeout = (int)tVal.NumberValue;

			NetManager.Instance.SetConnectState(NetworkState.SessionOpened);

			string httpAppDomain;
			string httpRuntime_pid;
			string logMessage;

			httpAppDomain = "";
			httpAppDomain = System.Web.HttpRuntime.AppDomainAppId;
			httpRuntime_pid = httpAppDomain;
			logMessage = string.Format("[Session - Established] AgentVer = {0} / {1}, InstId = {2}, [{3}, appDomainInfo = {4}, httpRuntimeId = {5}, dataServerVersion = {6}, k8sid = {7}]",
				NetManager.VersionText, aries.extension.ProfilerInterop.GetBuildTime(), serverAssignedInstanceId, InterceptionIndirect.ProcessName, aries.control.AppConfig.NetInstanceId, httpRuntime_pid?.Length, dataServerVersion,
				InterceptionIndirect.ContainerId);

			// BN004 작업의 일환으로 body_config.rest에서 app_path로 매핑하기위해, 프로세스 환경변수 값으로 저장해 두기
			// [참고] body_config.rest 자체의 수정/롤백이 있을 경우 IIS 재기동 필요
			System.Environment.SetEnvironmentVariable("ARIES_SITE_PATH", aries.extension.ApplicationConfiguration.SitePath);
			aries.Base.Logger.info("Diag", "[ARIES_SITE_PATH] " + System.Environment.MachineName + ", " + aries.extension.ApplicationConfiguration.SitePath, false);
			aries.Base.Logger.info("Diag", "[ResoucreHistory] " + ((aries.extension.ApplicationConfiguration.IsComplusApplication == true) ? "false" : "true"), false);
			aries.Base.Logger.info("COM007", logMessage, false);

			// 통계 스레드 시작
			startRecorder();	// 네트웍 요청/응답 쌍으로 되는 NetIDLE에 대한 대기(Enqueue/Dequeue)로 인해, 스레드가 실행되지 않는 문제 수정

			// 수집 실패한 TX 로그를 서버로 재전송
			aries.runtime.tracer.AgentText.Resend();
		}

		/// <summary>
		/// Start SessionStart Recorder Thread
		/// </summary>
		[System.Security.SecuritySafeCritical]
		private void startRecorder()
		{
			// The seed mixes the current time, a fresh object's hash and the agent id with XOR,
			// and the first generated value is then discarded.
			aries.util.IdGen.initSeed(aries.extension.TimeUtil.currentJavaUtcTimeMillis() ^ (new System.Object()).GetHashCode() ^ aries.control.AppConfig.AgentId);
			aries.util.IdGen.nextLong();

			// 프로파일 정보 갱신 & 전송
			if (aries.Base.ScheduleEventHandler.Instance != null)
			{
				aries.Base.ScheduleEventHandler.Instance.addDelayEvent(
				   new aries.Base.ScheduleProcedure(aries.runtime.tracer.adapter.ProfileAdapter.Refresh), 5);
			}

			// 통계 스레드 시작
			aries.runtime.recorder.PerformanceRecorderManager.Instance.Register();

			// SessionStart Recorder Thread를 시작했을 경우에만, 로그를 출력
			aries.Base.Logger.debug("COM008", string.Format("Aries Runtime Module initialized at {0}", System.DateTime.UtcNow), true);
		}

		/// <summary>
		/// A server-assigned id is adopted here without being written to the persisted
		/// auto_assigned_id list; the fake-version override is tried only when no id came back.
		/// </summary>
		private void SessionFailed(TMAP tmap, TYPE assignedId, string dataServerVersion)
		{
			TYPE tReason = tmap.get("reason");
			string logMessage;
			if (tReason != null)
			{
				string reason = tReason.ToString();
				if (assignedId != null)
				{
					short updatedServerAssignedInstanceId = (short)assignedId.NumberValue;
					aries.control.AppConfig.SetInstanceId(updatedServerAssignedInstanceId);
					aries.control.AppConfig.AutoAssignedInstanceId = updatedServerAssignedInstanceId;
					logMessage = string.Format("{0} - assignedId({1}) {2}), dataServerVersion = {3}", reason, updatedServerAssignedInstanceId, aries.control.AppConfig.NetInstanceId, dataServerVersion);
				}
				else
				{
					logMessage = string.Format("{0} - assignedId(null) {1}, dataServerVersion = {2}", reason, aries.control.AppConfig.NetInstanceId, dataServerVersion);
					if (!string.IsNullOrEmpty(dataServerVersion))
					{
						OverrideFakeVersion(dataServerVersion);
					}
				}
			}
			else
			{
				logMessage = "SessionFailed with no reason";
			}
			
			aries.Base.Logger.error("AN006", logMessage, false);
		}

		/// <summary>
		/// 서버와 에이전트 버전 차이에 의해 정상적인 요청인데도 비정상 처리 되는 현상을 간단하게 우회할 수 있도록 하기 위한 기능
		/// </summary>
		/// <param name="serverVersion"></param>
		private void OverrideFakeVersion(string serverVersion)
		{
			// System.Version throws on a malformed string, and such an exception reaches Run's
			// catch, which closes the connection. Example: server "1.2", agent "1.5", configured
			// fake "1.2" gives FakeVersion "1.2".
			System.Version sVersion = new System.Version(serverVersion);
			System.Version myVersion = new System.Version(NetManager.VersionText);
			if (sVersion < myVersion && !string.IsNullOrEmpty(aries.control.ConfValue.s_fake_version))
			{
				System.Version fakeVersion = new System.Version(aries.control.ConfValue.s_fake_version);
				if (sVersion == fakeVersion)
				{
					NetManager.FakeVersion = aries.control.ConfValue.s_fake_version;
				}
			}
		}

		/// <summary>
		/// Keeps one "domain,id,id" entry per app domain. Example: known ["AppA,5,5","AppB,7,7"],
		/// domain AppA, id 9 gives ["AppB,7,7","AppA,9,9"]; entries that do not split into three
		/// parts are dropped.
		/// </summary>
		private void SaveAutoInstanceId(short autoAssignedInstanceId)
		{
			string httpAppDomain = null;
			// The HTTP runtime's app id takes precedence over the AppDomain friendly name when it
			// is non-empty.
			httpAppDomain = System.Web.HttpRuntime.AppDomainAppId;

			string appDomain = System.AppDomain.CurrentDomain.FriendlyName;
			if (!string.IsNullOrEmpty(httpAppDomain))
			{
				appDomain = httpAppDomain; // HTTP request process인 경우
			}

			aries.control.AppConfig.AutoAssignedInstanceId = autoAssignedInstanceId; // 네트워크 요청에서 사용할 것
			string newId = string.Format("{0},{1},{1}", appDomain, aries.control.AppConfig.AutoAssignedInstanceId);
			aries.control.ConfValue localConfig = aries.control.AppConfig.Server;
			System.Collections.Generic.List<string> newAutoIds = new System.Collections.Generic.List<string>();

			string[] knownIds = localConfig.auto_assigned_id;
			if (knownIds != null)
			{
				foreach (string s in knownIds)
				{
					string[] kv = s.Split(',');

					if (kv.Length == 3)
					{
						if (kv[0] == appDomain)
						{
							continue; // skip old one
						}
						newAutoIds.Add(s);
					}
				}
			}

			newAutoIds.Add(newId);
			localConfig.SetValueAsObject("auto_assigned_id", newAutoIds.ToArray());
			// Marks the configuration as changed so the new list can be saved.
			localConfig.IsDirty = true;
		}
	}

	class Sender
	{
		private readonly NetManager _manager;
		private readonly System.Threading.Thread _thread;

		public bool IsAlive
		{
			get
			{
				return _thread.IsAlive;
			}
		}

		public void Start()
		{
			_thread.Start();
		}

		/// <summary>
		/// Volatile because IsRunning is set from another thread while Run reads the flag in its
		/// loop.
		/// </summary>
		private volatile bool isRunning = true;
		public Sender(NetManager parent, int index)
		{
			// Unlike Receiver, the thread is created but not started; Start must be called.
			_thread = new System.Threading.Thread(Run)
			{
				IsBackground = true,
				Name = string.Format("{0}NetSender-{1}", aries.command.handler.ThreadMon.ThreadNamePrefix, index)
			};
			_manager = parent;
		}

		public bool IsRunning
		{
			set
			{
				isRunning = value;
			}
		}

		private void Run(object state)
		{
			while (_manager.IsRunning && this.isRunning)
			{
				InputPacketData packet = null;

				// A false result from the queue wait ends the thread.
				if (!_manager.SendQ.WaitForQueue())
				{
					break;
				}

				try
				{
					// Drains every queued packet before waiting again.
					while ((packet = this._manager.SendQ.Dequeue()) != null)
					{
						// Reset for each packet so a packet split into several contents is
						// registered for a response only once.
						bool needResponseCheck = true;
						if (aries.control.ConfValue.s_enable_network_encrypt)
						{
							// Encryption happens before the dump, so logged packets show the
							// encrypted bytes, and only for command keys listed in
							// s_dump_packet_index.
							packet.EcnryptData();

							int package_key = aries.core.CmdDef.GetCommandKey(packet);
							int i_dump_enc_packet = System.Array.IndexOf(aries.control.ConfValue.s_dump_packet_index, package_key);
							if (i_dump_enc_packet != -1 && packet.HasData)
							{
								string packetDump = packet.GetDataDump();
								string sCmdName = aries.core.CmdDef.GetCommandName(packet.Cmdkey, packet.Subkey);
								aries.Base.Logger.info("Diag", string.Format("[encPacket: {0}, {1}] {2}", sCmdName, packet.RequestKey, packetDump), false);
							}
						}

						foreach (byte[] content in packet.GetPacketContents())
						{
							if (packet.NeedResponseCheck)
							{ // LoginRequest, SessionRequest 등
								if (needResponseCheck)
								{
									needResponseCheck = false;
									// Registration precedes the first write, so a fast reply can
									// already be matched by Receiver.
									_manager.AddResponsePacket(packet);
								}
							}
							NetManager.Write(content);
						}
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Hex mode gives dash-separated pairs such as "41-20-5F"; otherwise bytes 0x41 0x20 0x5F
		/// become "A._", since space is neither letter, digit nor symbol and '_' needs its own
		/// check.
		/// </summary>
		public static string GetRawDataAsString(byte[] packet, bool asHexBytes = false)
		{
			StringBuilder sb = new StringBuilder();
			if (asHexBytes)
			{
				sb.Append(System.BitConverter.ToString(packet));
			}
			else
			{
				for (int idx = 0; idx < packet.Length; idx++)
				{
					char c = (char)packet[idx];
					if (char.IsLetterOrDigit(c) || char.IsSymbol(c) || (c == '_'))
					{
						sb.Append((char)packet[idx]);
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

	/// <summary>
	/// Packet Converter for aries rev.2 protocol
	/// </summary>
	public class PacketUtil
	{
		/// <summary>
		/// Any exception while reading the size or body is swallowed; a size of 0 or a failed read
		/// returns null.
		/// </summary>
		public static InputPacketData toObject(System.Collections.Generic.Dictionary<int, InputPacketData> incompletePacket)
		{
			int size = 0;
			aries.extension.TcpClientV1 socketClient = NetManager.SocketClient;
			try
			{
				size = aries.runtime.NetworkCommand.ReadPacketSize(socketClient);
			}
			catch { }
			if (size == 0)
			{
				return null;
			}

			InputPacketData reqInfo = null;

			try
			{
				reqInfo = InputPacketData.ReadPacketData(incompletePacket, socketClient, size);
			}
			catch { }

			if (reqInfo == null)
			{
				return null;
			}

			return reqInfo;
		}

		/// <summary>
		/// The cast sits inside the try, so a non-map value, like any decode error, yields an empty
		/// TMAP instead of throwing.
		/// </summary>
		public static TMAP getDataAsTMAP(InputPacketData packet)
		{
			if (isEmpty(packet))
			{
				return new TMAP();
			}
			try
			{
				return (TMAP)TYPE.next(packet.GetReadStream());
			}
			catch (System.Exception /* not use e */)
			{
			}
			return new TMAP();
		}

		/// <summary>
		/// True for a null packet or one without data.
		/// </summary>
		public static bool isEmpty(InputPacketData packet)
		{
			return (packet == null) || !packet.HasData;
		}
	}
}
