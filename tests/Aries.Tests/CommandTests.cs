/*
 * Runs the agent end to end. Most tests build an install folder, start a DataServer that sends a
 * fixed command string, and start the ProfilerHost process the agent runs in. They then match the
 * decoded replies, the files the agent writes and its log. A reply is found by its "(command):"
 * prefix, so a test can type more commands later with Server.Type and reach a later reply to a
 * repeated command with a skip count. The upload test also plays the local service on its Unix
 * socket and builds an upgrade zip on the fly, and one test calls CodeBuilder directly.
 */
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using aries.@extension;
using Xunit;

namespace Aries.Tests
{
	/// <summary>
	/// The data server's commands, sent by DataServer to an agent started by ProfilerHost and
	/// answered by the handlers CmdDef.process routes them to; one agent answers a family.
	/// </summary>
	public class CommandTests
	{
		/// <summary>An agent in its own install folder, and the DataServer that sends it commands.</summary>
		private sealed class Agent : IDisposable
		{
			/// <summary>
			/// Root of the install folder; tests read the agent's logs, dumps, uploads and
			/// aries.conf.server under it.
			/// </summary>
			internal readonly string Home;
			/// <summary>
			/// Server is the DataServer run that the tests type commands into and read replies
			/// from; Host is the ProfilerHost run, whose own output the long-job test reads.
			/// </summary>
			internal readonly AgentRun Server, Host;

			/// <summary>
			/// commands is the whitespace-separated command text sent at start, each command
			/// followed by its arguments; config lines are appended after the four default keys, so
			/// a test can add keys such as sql_fetch_warning_count.
			/// </summary>
			internal Agent(string commands, string hostArguments = "30", params string[] config)
			{
				// The port is picked first because it must go both into aries.conf and to the
				// DataServer.
				int port = AgentRun.FreePort();
				Home = AgentRun.InstallFolder(new[] { "server_address = 127.0.0.1", "server_port = " + port, "domain_id = 1", "inst_id = -1" }.Concat(config).ToArray());
				// The DataServer is started before ProfilerHost, so it is already on the port the
				// agent is configured to reach.
				Server = AgentRun.DataServer(port, commands);
				Host = AgentRun.ProfilerHost(Home, hostArguments);
			}

			/// <summary>The decoded reply to the command: the first, or the one after skip others.</summary>
			internal string Reply(string command, int skip = 0) => Server.WaitFor($"({command}):", 30000, skip);

			/// <summary>The agent's log once it holds the text.</summary>
			internal string Log(string text)
			{
				// Polls up to 100 times, 100 ms apart, giving the agent about ten seconds; every
				// file under logs is read each round and joined with newlines, since the entry may
				// land in any of them.
				for (int i = 0; i < 100; i++)
				{
					string log = string.Join("\n", Directory.GetFiles(Path.Combine(Home, "logs")).Select(File.ReadAllText));
					if (log.Contains(text)) return log;
					Thread.Sleep(100);
				}
				// Thrown after the last poll; the message carries the text that was looked for.
				throw new Xunit.Sdk.XunitException("not in the agent's log: " + text);
			}

			public void Dispose()
			{
				Host.Dispose();
				Server.Dispose();
			}
		}

		/// <summary>
		/// Takes everything after the first "): " in a reply, so the value loses its "(command): "
		/// prefix. For "(AgentControl_gc): (empty)" IndexOf gives 16, the value starts at 19 and is
		/// "(empty)".
		/// </summary>
		private static string Value(string reply) => reply.Substring(reply.IndexOf("): ") + 3);

		[Fact]
		public void AgentControlCollectsGarbageAndWritesListsGetsAndDeletesDumps()
		{
			// Only these four commands are sent at start; the list, get and delete commands are
			// typed later, once the dump files exist, because the list must name them.
			using (var agent = new Agent("AgentControl_gc AgentControl_servicedump AgentControl_createMemoryDump AgentPendingConfig_applyPendingAdvancedAgentOptions"))
			{
				Assert.Equal("(empty)", Value(agent.Reply("AgentControl_gc")));
				Assert.Equal("(empty)", Value(agent.Reply("AgentControl_servicedump")));
				Assert.Equal("(empty)", Value(agent.Reply("AgentControl_createMemoryDump")));
				Assert.Equal("1", Value(agent.Reply("AgentPendingConfig_applyPendingAdvancedAgentOptions")));
				// The service dump is written by the agent's scheduler, within its next second.
				for (int i = 0; i < 50 && !Directory.GetFiles(Path.Combine(agent.Home, "service_dump"), "service_dump_*").Any(); i++)
					Thread.Sleep(100);
				// Typed once a service_dump_* file is there, or after five seconds of polling, so
				// the list can include the service dump.
				agent.Server.Type("AgentControl_servicedump_list");
				string list = agent.Reply("AgentControl_servicedump_list");
				Assert.Contains("['fileName','size','lastModified']", list);
				// Both names carry 1 and a date and time stamp; the service dump name ends in one
				// more number, the memory dump info file's does not.
				string dump = Regex.Match(list, @"service_dump_1_\d{8}_\d{6}_\d+\.txt").Value;
				string memory = Regex.Match(list, @"memory_dump_1_\d{8}_\d{6}\.txt").Value;
				Assert.NotEmpty(dump);
				Assert.NotEmpty(memory);
				// Mono has no createdump: the info file tells of the attempt, no dump follows it.
				Assert.DoesNotContain(".dmp", list);

				// Three gets on one line: the service dump, the memory dump info file, and a name
				// that climbs out of service_dump to aries.conf.
				agent.Server.Type($"AgentControl_servicedump_get fileName={dump} AgentControl_servicedump_get fileName={memory} AgentControl_servicedump_get fileName=../aries.conf");
				string text = agent.Reply("AgentControl_servicedump_get");
				Assert.Contains("[Current Active List]", text);
				Assert.Contains("Process Id: ", text);
				// skip 1 reaches the second get reply, the memory dump info file, which records
				// the dump path it tried under service_dump.
				Assert.Contains("Creating... at " + Path.Combine(agent.Home, "service_dump", "ProfilerHost_1_"), agent.Reply("AgentControl_servicedump_get", 1));
				// The third get, whose name leaves service_dump, answers empty instead of
				// aries.conf's text.
				Assert.Equal("(empty)", Value(agent.Reply("AgentControl_servicedump_get", 2)));

				agent.Server.Type($"AgentControl_servicedump_delete fileName={dump} AgentControl_servicedump_list");
				Assert.Equal("1", Value(agent.Reply("AgentControl_servicedump_delete")));
				// skip 1 because the first list reply, matched above, still comes before this one
				// in the server's output.
				list = agent.Reply("AgentControl_servicedump_list", 1);
				Assert.DoesNotContain(dump, list);
				Assert.Contains(memory, list);
				// The delete removes the file on disk, not only its list entry, while the memory
				// dump info file stays.
				Assert.False(File.Exists(Path.Combine(agent.Home, "service_dump", dump)));
			}
		}

		[Fact]
		public void AgentConfigReportsAndTakesSettingsAndExtractionLists()
		{
			// run and step name two ProfilerHost methods as type.method(parameter types)return
			// type; the extraction lists point at them.
			const string run = "fullMethodDescription=ProfilerHost.Job.Run(System.Int32)System.Int32";
			const string step = "fullMethodDescription=ProfilerHost.Job.Step(System.Int32)System.Int32";
			// Each argument value carries a prefix such as T:, B: or N:, and a [ ... ] block holds
			// entries separated by " , "; only the apply-pending guid list has two entries, and
			// its run entry names parameter indices 0,1.
			string commands = "AgentConfig_getAgentOwnConfig AgentConfig_setAdvancedConfig netremoting_trace=true profile_max_size=123 repetitive_call_blocked_ip_address=T:10.1.1.1"
				+ " AgentConfig_getAppliedConfig RepetitiveCallObservation_getSummary"
				+ " AgentInfo_isPendingAdvancedAgentOptions AgentConfig_setPendingAdvancedAgentOptions logtrace_threshold=77 AgentConfig_getAppliedConfig"
				+ $" AgentConfig_setTargetGuidExtractionSetting [ languageType=B:2 {run} useReturnForExtraction=B:0 parameterIndexForExtraction=N:0 ]"
				+ $" AgentConfig_setTargetUserIdExtractionSetting [ languageType=B:2 {step} useReturnForExtraction=B:1 parameterIndexForExtraction=N:0 ]"
				+ $" AgentConfig_setApplyPendingTargetGuidExtractionSetting [ languageType=B:2 {run} useReturnForExtraction=B:0 parameterIndexForExtraction=N:0,1"
				+ $" , languageType=B:2 {step} useReturnForExtraction=B:1 parameterIndexForExtraction=N:0 ]"
				+ $" AgentConfig_setApplyPendingTargetUserIdExtractionSetting [ languageType=B:1 {step} useReturnForExtraction=B:1 parameterIndexForExtraction=N:0 ]";
			// sql_fetch_warning_count is set in aries.conf itself, so the own-config reply can
			// show a value from the file.
			using (var agent = new Agent(commands, "30", "sql_fetch_warning_count = 500"))
			{
				Assert.Contains("sql_fetch_warning_count=500", agent.Reply("AgentConfig_getAgentOwnConfig"));
				// The own config is asked before setAdvancedConfig runs, so it lacks
				// profile_max_size, which only the applied config shows afterwards.
				Assert.DoesNotContain("profile_max_size", agent.Reply("AgentConfig_getAgentOwnConfig"));
				// Without re-instrumentation a changed restart key needs a restart; the other takes effect.
				Assert.Equal("[netremoting_trace]", Value(agent.Reply("AgentConfig_setAdvancedConfig")));
				Assert.Contains("profile_max_size=123", agent.Reply("AgentConfig_getAppliedConfig"));
				// The address sent with T: in setAdvancedConfig shows up in the repetitive call
				// summary.
				Assert.Contains("ipAddress=10.1.1.1", agent.Reply("RepetitiveCallObservation_getSummary"));
				Assert.Equal("1", Value(agent.Reply("AgentInfo_isPendingAdvancedAgentOptions")));
				// The pending setter answers an empty key list and 1; skip 1 below reaches the
				// applied config that is read after it.
				Assert.Equal("[] 1", Value(agent.Reply("AgentConfig_setPendingAdvancedAgentOptions")));
				Assert.Contains("logtrace_threshold=77", agent.Reply("AgentConfig_getAppliedConfig", 1));
				// All four extraction setters answer 1, the apply-pending ones included.
				foreach (string list in new[] { "TargetGuid", "TargetUserId", "ApplyPendingTargetGuid", "ApplyPendingTargetUserId" })
					Assert.Equal("1", Value(agent.Reply($"AgentConfig_set{list}ExtractionSetting")));

				// aries.conf.server is where the agent writes the settings it took from commands,
				// apart from aries.conf.
				string server = File.ReadAllText(Path.Combine(agent.Home, "aries.conf.server"));
				Assert.Contains("netremoting_trace = True", server);
				// This line comes from the apply-pending guid list, not the earlier one: indices
				// N:0,1 are written one higher as {1,2}, and a space splits class from method.
				Assert.Contains("service_guid_param = ProfilerHost.Job Run(System.Int32)System.Int32 {1,2}", server);
				// Step's entry has useReturnForExtraction=B:1, so it is filed under
				// service_guid_return, here with {1} for index 0.
				Assert.Contains("service_guid_return = ProfilerHost.Job Step(System.Int32)System.Int32 {1}", server);
				// The last user-id list holds no method of this language, and empties both user keys.
				Assert.DoesNotContain("service_user_", server);
			}
		}

		/// <summary>
		/// The Unix socket path of the local service; the upload test binds it itself.
		/// </summary>
		private const string ServiceSocket = "/var/run/valrebex_aries/ariesd.sock";

		/// <summary>
		/// Plays the local service on its socket for one request, once no other service holds the
		/// socket; answers it as the service does on success and hands the request back.
		/// </summary>
		private static Task<string> PlayService(out Socket listener)
		{
			// The folder is created if it is absent, so Bind can make the socket file in it.
			Directory.CreateDirectory(Path.GetDirectoryName(ServiceSocket));
			// A socket file that still accepts a connection has a live listener, so the loop waits
			// 500 ms and probes again, at most 60 times (about 30 seconds); a refused connect
			// throws SocketException and ends the wait.
			for (int i = 0; i < 60 && File.Exists(ServiceSocket); i++)
			{
				try
				{
					using (var probe = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP))
						probe.Connect(new UnixEndPoint(ServiceSocket));
					Thread.Sleep(500);
				}
				catch (SocketException)
				{
					break;
				}
			}
			// Bind needs a path that does not exist yet, so the leftover file is removed; after 60
			// successful probes it is taken over too.
			File.Delete(ServiceSocket);
			// The socket is handed out through out, so the caller can close it in finally even
			// when no client ever connects.
			var socket = listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
			socket.Bind(new UnixEndPoint(ServiceSocket));
			socket.Listen(1);
			return Task.Run(() =>
			{
				using (Socket client = socket.Accept())
				{
					string request = client.ReadString();
					client.WriteString("True:");
					return request;
				}
			});
		}

		/// <summary>An upgrade package: a zip holding an Installer.exe of the given version.</summary>
		private static string Package(string version)
		{
			// Each call gets a fresh folder, so packages never share an Installer.exe.
			string folder = Path.Combine(Path.GetTempPath(), "aries-pkg-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			// AssemblyBuilderAccess.Save lets the assembly be written to that folder; the version
			// given here is what the upgrade later reports.
			var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Installer") { Version = new Version(version) }, AssemblyBuilderAccess.Save, folder);
			// Adds a Win32 version resource built from the assembly's name and attributes, so the
			// version can be read from the file.
			assembly.DefineVersionInfoResource();
			assembly.DefineDynamicModule("Installer", "Installer.exe");
			assembly.Save("Installer.exe");
			string zip = Path.Combine(folder, "upgrade.zip");
			using (var archive = new Ionic.Zip.ZipFile())
			{
				// Installer.exe goes at the zip's root and notes.txt under docs, so extraction
				// must also create a folder.
				archive.AddFile(Path.Combine(folder, "Installer.exe"), "");
				File.WriteAllText(Path.Combine(folder, "notes.txt"), "x");
				archive.AddFile(Path.Combine(folder, "notes.txt"), "docs");
				archive.Save(zip);
			}
			return zip;
		}

		[Fact]
		public async Task AgentModuleUploadLandsInInstallFolderAndAsksServiceToInstall()
		{
			string zip = Package("9.1.2.3");
			// The fake service listens before the agent starts, so the install request sent after
			// the upload reaches it.
			Task<string> service = PlayService(out Socket listener);
			try
			{
				// F: sends the bytes of the local zip, as the byte comparison below shows; the
				// second upload sends the same zip under a name with ../.
				using (var agent = new Agent($"AgentModule_upload fileName=upgrade.zip data=F:{zip} AgentInfo_getPendingUpgradeInfo AgentModule_upload fileName=../outside.zip data=F:{zip}"))
				{
					Assert.Equal("1", Value(agent.Reply("AgentModule_upload")));
					// The zip is stored under its own name in the install folder, and its entries
					// are extracted there as well.
					Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(Path.Combine(agent.Home, "upgrade.zip")));
					Assert.True(File.Exists(Path.Combine(agent.Home, "Installer.exe")));
					// An entry in a folder the install folder does not have yet lands too.
					Assert.True(File.Exists(Path.Combine(agent.Home, "docs", "notes.txt")));
					// Waits at most ten seconds for the service task; Same fails if the delay
					// finished first, rather than awaiting a request that never comes.
					Assert.Same(service, await Task.WhenAny(service, Task.Delay(10000)));
					Assert.Equal("install:9.1.2.3", await service);
					// The pending upgrade info, asked after the install request, carries the
					// package's version.
					string pending = agent.Reply("AgentInfo_getPendingUpgradeInfo");
					Assert.Contains("version=9.1.2.3", pending);
					Assert.Contains("agentResultCodeOrZero=2", pending);
					// A name outside the install folder is refused.
					Assert.Equal("0", Value(agent.Reply("AgentModule_upload", 1)));
					// Nothing was written to the install folder's parent, where ../outside.zip
					// would land.
					Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(agent.Home), "outside.zip")));
				}
			}
			finally
			{
				// Closing the listener and deleting the file frees the socket path for the next
				// run.
				listener.Close();
				File.Delete(ServiceSocket);
			}
		}

		[Fact]
		public void AgentCheckFindsAssembliesAndReportsEnvironment()
		{
			// Looks up the assembly of a loaded type, then a type no assembly has, then the
			// environment table.
			using (var agent = new Agent("AgentCheck_jar class=ProfilerHost.Job AgentCheck_jar class=No.Such.Type AgentCheck_env"))
			{
				// The reply ends with the path of the host's executable, the assembly that holds
				// ProfilerHost.Job.
				Assert.EndsWith(Path.Combine("ProfilerHost", "bin", "Debug", "net48", "ProfilerHost.exe"), agent.Reply("AgentCheck_jar"));
				Assert.Equal("(empty)", Value(agent.Reply("AgentCheck_jar", 1)));
				string env = agent.Reply("AgentCheck_env");
				// The environment reply is a table whose header row names key, type and value;
				// each row follows as [key,type,value].
				Assert.StartsWith("{['key','type','value'] [", Value(env));
				// The config path shows twice: as an environment variable of type system, and as
				// an entry of type .NET.
				Assert.Contains($"[ARIES_CONFIG,system,{agent.Home}/aries.conf]", env);
				Assert.Contains($"[aries.conf.path,.NET,{agent.Home}/aries.conf]", env);
				Assert.Contains($"[aries.current.directory,.NET,{agent.Home}", env);
				Assert.Contains("[process.name,.NET,", env);
				Assert.Contains("[clr.home,.NET,/", env);
				Assert.Contains("[DataProvider: Npgsql,.NET,None]", env);
			}
		}

		[Fact]
		public void AgentNowStatListsOpenFilesSocketsAndClasses()
		{
			// LongJob is the type whose members, IL and downloaded text are asked for.
			const string job = "clazz=ProfilerHost.LongJob";
			using (var agent = new Agent($"AgentNowStat_files AgentNowStat_sockets AgentNowStat_sockets_single key=L:1 AgentNowStat_sockets_newStack keys=L:1 AgentNowStat_sockets_stackClear"
				+ $" AgentNowStat_class_types {job} AgentNowStat_disassembled_class {job} AgentNowStat_download_class {job}"
				+ " AgentNowStat_disassembled_class clazz=aries.command.handler.AgentCheck AgentNowStat_invalid_resource_modification_check_directories"))
			{
				string files = agent.Reply("AgentNowStat_files");
				Assert.Contains("['key','time','name','mode','size','clazz']", files);
				// The agent's own log is among the open files, opened WR, with a key that may be
				// negative, a time and a size.
				Assert.Matches($@"\[-?\d+,\d+,{Regex.Escape(agent.Home)}/logs/agent_\d{{8}}_1_1\.log,WR,\d+,Native\]", files);
				Assert.StartsWith("{['key','time','host','port','localport','mode','bytes','stack','newstack']", Value(agent.Reply("AgentNowStat_sockets")));
				Assert.StartsWith("{['key','time','host'", Value(agent.Reply("AgentNowStat_sockets_single")));
				Assert.Equal("1", Value(agent.Reply("AgentNowStat_sockets_newStack")));
				Assert.Equal("(empty)", Value(agent.Reply("AgentNowStat_sockets_stackClear")));

				string types = agent.Reply("AgentNowStat_class_types");
				Assert.Contains("public class LongJob : Object {", types);
				Assert.Contains("public static Void Start(Int32 seconds);", types);
				// LongJob's disassembly holds a call into aries.Interception.Profile_Preprocess.
				Assert.Contains("call STAT  aries.Interception.Profile_Preprocess [Aries]", agent.Reply("AgentNowStat_disassembled_class"));
				// The downloaded class text lists ProfilerHost.Job.Step with an INST tag.
				Assert.Contains("INST  ProfilerHost.Job.Step [ProfilerHost]", agent.Reply("AgentNowStat_download_class"));
				// The second disassembly, of the AgentCheck handler, prints exception regions as
				// .try ranges with four-character labels.
				Assert.Matches(@"\.try L_\w{4} to L_\w{4} catch System.Exception handler L_\w{4} to L_\w{4} ", agent.Reply("AgentNowStat_disassembled_class", 1));
				Assert.Equal("[]", Value(agent.Reply("AgentNowStat_invalid_resource_modification_check_directories")));
			}
		}

		[Fact]
		public void AgentInfoReadsLogsSearchesClassesAndFilesAndReportsDisksAndConfig()
		{
			// Milliseconds since the Unix epoch; stime and etime below span 600000 ms, ten
			// minutes, on each side of now, which covers files written while the agent started.
			long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
			using (var agent = new Agent("AgentInfo_getPendingUpgradeInfo AgentInfo_getLogList AgentInfo_getLogListByPeriod"
				+ " AgentInfo_searchLoadedClassAsList searchType=B:1 countLimit=I:10 onlyProfilable=B:0 keyword=ProfilerHost.Job"
				+ " AgentInfo_searchChildLoadedClassNodes treePath=T:ProfilerHost onlyProfilable=B:0"
				+ " AgentInfo_searchClassFromDirectoryOrFile searchType=B:2 countLimit=I:10 directoryOrFileName=ProfilerHost.exe"
				+ $" AgentInfo_searchModifiedFile stime=L:{now - 600000} etime=L:{now + 600000} countLimit=I:10 directoryName=/"
				+ " AgentInfo_getDiskUsageByFileSystem AgentInfo_getConfigFileList AgentInfo_getConfigFile fileName=aries.conf"))
			{
				Assert.Equal("{}", Value(agent.Reply("AgentInfo_getPendingUpgradeInfo")));
				string logs = agent.Reply("AgentInfo_getLogList");
				// The log's name is taken from the list and used to fetch that log below.
				string log = Regex.Match(logs, @"agent_\d{8}_1_1\.log").Value;
				Assert.Contains($"[{agent.Home}/logs/{log},{log},", logs);
				// Asked without a period, the period list answers empty.
				Assert.Equal("(empty)", Value(agent.Reply("AgentInfo_getLogListByPeriod")));

				string loaded = agent.Reply("AgentInfo_searchLoadedClassAsList");
				Assert.Contains("className=ProfilerHost.Job}", loaded);
				// Each loaded class entry carries its super class, here System.Object.
				Assert.Contains("super={searchable=1, className=System.Object}", loaded);
				Assert.Contains("key=Job, hasChild=1, simpleClassName=Job", agent.Reply("AgentInfo_searchChildLoadedClassNodes"));
				Assert.Matches(@"jarFileName=ProfilerHost\.exe, directory=/\S+, used=1, lastModified=\d+, className=ProfilerHost\.Job}", agent.Reply("AgentInfo_searchClassFromDirectoryOrFile"));
				// The root is not searched (result code 4).
				Assert.Contains("{searchModifiedFileResultCode=4, limitedList=[], count=0}", agent.Reply("AgentInfo_searchModifiedFile"));
				// Each file system is keyed by its mount point and kind and carries three numbers;
				// the root shows as / (Fixed).
				Assert.Matches(@"\{/ \(Fixed\)=\{\d+,\d+,\d+\}", agent.Reply("AgentInfo_getDiskUsageByFileSystem"));
				Assert.Contains($"name=aries.conf, length=", agent.Reply("AgentInfo_getConfigFileList"));
				Assert.Contains("server_address = 127.0.0.1", agent.Reply("AgentInfo_getConfigFile"));

				// A folder holding an assembly the process has not loaded.
				string folder = Directory.CreateDirectory(Path.Combine(agent.Home, "probe")).FullName;
				// The assembly is only saved to disk, never loaded, so a directory search can find
				// it while the loaded-class search cannot.
				var probe = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Probe"), AssemblyBuilderAccess.Save, folder);
				probe.DefineDynamicModule("Probe", "Probe.dll").DefineType("Probe.Unloaded", TypeAttributes.Public).CreateType();
				probe.Save("Probe.dll");
				// Typed only after Probe.dll exists, because the directory search must see it.
				agent.Server.Type($"AgentInfo_getLog fileName={log} AgentInfo_getLog fileName=../aries.conf"
					+ $" AgentInfo_searchModifiedFile stime=L:{now - 600000} etime=L:{now + 600000} countLimit=I:10 directoryName={agent.Home}"
					+ $" AgentInfo_searchClassFromDirectoryOrFile searchType=B:0 countLimit=I:10 directoryOrFileName={folder}"
					+ " AgentInfo_searchLoadedClassAsList searchType=B:1 countLimit=I:10 onlyProfilable=B:1 keyword=aries.extension.LoadedClass");
				// The session text shows that getLog returned the log file's content.
				Assert.Contains("[Session - Established]", agent.Reply("AgentInfo_getLog"));
				// A name that leaves the logs folder gets an empty reply.
				Assert.Equal("(empty)", Value(agent.Reply("AgentInfo_getLog", 1)));
				// The second modified-file search, over the install folder instead of /, does list
				// files, aries.conf among them.
				string modified = agent.Reply("AgentInfo_searchModifiedFile", 1);
				Assert.Contains($"directory={agent.Home}, size=", modified);
				Assert.Contains("fileName=aries.conf", modified);
				// searchType B:0 with a folder finds the types of the assemblies in it, whether
				// loaded or not.
				Assert.Matches(@"jarFileName=Probe\.dll, directory=\S+/probe, used=\d, lastModified=\d+, className=Probe\.Unloaded}", agent.Reply("AgentInfo_searchClassFromDirectoryOrFile", 1));
				// The agent's own types are not profilable.
				Assert.Equal("{limitedList=[], count=0}", Value(agent.Reply("AgentInfo_searchLoadedClassAsList", 1)));
			}
		}

		[Fact]
		public void ActiveServiceDetailsAndControlsRunningTransaction()
		{
			// Nothing is sent at start: the commands need the thread and transaction ids of the
			// long job, which the host prints once it runs.
			using (var agent = new Agent("", "30 30 longjob"))
			{
				// Both ids may be negative, hence -?; they come from the host's own output, not
				// from the agent.
				Match job = Regex.Match(agent.Host.WaitFor("long job: "), @"thread=(-?\d+) txid=(-?\d+)");
				string at = $"thread=I:{job.Groups[1].Value} txid=L:{job.Groups[2].Value}";
				// The first detail has from=console between its arguments; the last two lookups
				// pair the thread with txid 1, which the running transaction does not have.
				agent.Server.Type($"ActiveService_detail thread=I:{job.Groups[1].Value} from=console txid=L:{job.Groups[2].Value} ActiveService_getProfiles {at} ActiveService_interrupt {at} ActiveService_priority_change {at} priority=I:3"
					+ $" ActiveService_suspend {at} ActiveService_resume {at} ActiveService_threadkill {at} ActiveService_detail {at}"
					+ $" ActiveService_detail thread=I:{job.Groups[1].Value} txid=L:1 ActiveService_getProfiles thread=I:1 txid=L:1");
				string detail = agent.Reply("ActiveService_detail");
				Assert.Contains($"txid={job.Groups[2].Value}", detail);
				Assert.Contains("serviceName=ProfilerHost.LongJob.Run(System.Int32)System.Void", detail);
				Assert.Contains("async=1", detail);
				// The transaction runs on context ids, not a thread of its own: no thread to show or control.
				Assert.Contains("threadName=(null)", detail);
				string profiles = agent.Reply("ActiveService_getProfiles");
				// The profile reply holds a param entry with start, cpu and key that shows the
				// argument as "(1)", and a return entry.
				Assert.Matches(@"profiles\(\d+\) \| #\d+<\d+ param start=\d+ cpu=\d+ key=-?\d+ ""\(1\)""", profiles);
				Assert.Contains("return start=", profiles);
				foreach (string control in new[] { "interrupt", "priority_change", "suspend", "resume", "threadkill" })
					Assert.Equal("(empty)", Value(agent.Reply("ActiveService_" + control)));
				// After suspend and resume, the second detail shows the thread as not suspended.
				Assert.Contains("threadSuspended=0", agent.Reply("ActiveService_detail", 1));
				// A txid that does not match the thread's transaction gets an empty detail.
				Assert.Equal("(empty)", Value(agent.Reply("ActiveService_detail", 2)));
				Assert.Equal("(empty)", Value(agent.Reply("ActiveService_getProfiles", 1)));
				// Log waits for the entry about the mismatched lookup and fails the test if it
				// never shows up.
				agent.Log($"detail[tid: {job.Groups[1].Value}] Thread was reused");
			}
		}

		[Fact]
		public void TextResetRepetitiveCallSummaryAndThreads()
		{
			// The text record the agent sends for HttpWebRequest.GetResponse, once on connect and
			// again after the reset.
			const string resent = "text METHOD key=1436327303 \"System.Net.HttpWebRequest.GetResponse()System.Net.WebResponse\"";
			using (var agent = new Agent("AgentTextControl_reset RepetitiveCallObservation_getSummary AgentThread_detail id=L:1 AgentThread_list", "30",
				"repetitive_call_blocked_ip_address = 10.9.8.7"))
			{
				Assert.Equal("1", Value(agent.Reply("AgentTextControl_reset")));
				// skip 1 waits for the second copy, which only the reset sends.
				agent.Server.WaitFor(resent, 10000, 1);
				string summary = agent.Reply("RepetitiveCallObservation_getSummary");
				// The blocked address came from aries.conf, and the summary also carries a
				// blockingUrl field.
				foreach (string field in new[] { "ipAddress=10.9.8.7", "createdByConfig=1", "blockingUrl=" })
					Assert.Contains(field, summary);
				// An unknown thread id gets an empty map.
				Assert.Equal("{}", Value(agent.Reply("AgentThread_detail")));
				// Mono's Process.Threads holds no ProcessThread objects on Linux: the list fails and is not answered.
				Assert.Contains("at aries.command.handler.ThreadMon.enumerateThreadList", agent.Log("[COM012] System.NullReferenceException"));
			}
		}

		[Fact]
		public void UnknownCommandAndMissingArgumentsGetTheHandlersReplies()
		{
			// Each command lacks what its handler needs: 999/9 names no command, and the others
			// lack or misname their arguments.
			using (var agent = new Agent("999/9 ActiveService_list AgentCheck_jar other=x AgentNowStat_class_types AgentInfo_searchLoadedClassAsList keyword=x"
				+ " AgentModule_upload fileName=a.zip AgentControl_servicedump_get AgentThread_detail AgentInfo_getLog"))
			{
				Assert.Equal("(empty)", Value(agent.Reply("999/9")));
				Assert.Equal("(empty)", Value(agent.Reply("ActiveService_list")));
				Assert.Equal("(empty)", Value(agent.Reply("AgentCheck_jar")));
				Assert.Equal("(empty)", Value(agent.Reply("AgentNowStat_class_types")));
				// A search missing its other arguments answers an empty map, not an empty reply.
				Assert.Equal("{}", Value(agent.Reply("AgentInfo_searchLoadedClassAsList")));
				// An upload without data fails with 0.
				Assert.Equal("0", Value(agent.Reply("AgentModule_upload")));
				Assert.Equal("(empty)", Value(agent.Reply("AgentControl_servicedump_get")));
				Assert.Equal("{}", Value(agent.Reply("AgentThread_detail")));
				// getLog reads its file name outside any guard: without one it throws and is not answered.
				Assert.Contains("at aries.command.handler.AgentInfo.getLog", agent.Log("[COM012] System."));
			}
		}

		/// <summary>
		/// A property whose getter is private protected and whose setter is private, both narrower
		/// than public.
		/// </summary>
		private class NarrowProperty
		{
			private protected int Count { get; private set; }
		}

		[Fact]
		public void CodeBuilderWritesPropertyWithPrivateAndPrivateProtectedAccessors()
		{
			// CodeBuilder still writes the property's type and name for these accessors.
			Assert.Contains("Int32 Count", new CodeBuilder(typeof(NarrowProperty)).Build(false, 0, false));
		}
	}
}
