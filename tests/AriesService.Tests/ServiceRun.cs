using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using aries.@extension;
using aries.control;
using Microsoft.Win32;

namespace AriesService.Tests
{
	/// <summary>
	/// One AriesService installed in a temp folder (app/bin holds the build, app/config the confs,
	/// app/logs the logs) and started with mono-service as README says: the profiler's CLSID key in
	/// Mono's file registry points at app/bin, the event log goes to files, IIS's layout to a file.
	/// </summary>
	internal sealed class ServiceRun : IDisposable
	{
		private static readonly string RegistryDir = Path.Combine(Path.GetTempPath(), "aries-svc-registry");
		private readonly StringBuilder _output = new StringBuilder();
		private readonly string _clsid = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
		private Process _process;

		public string Dir { get; } = Path.Combine(Path.GetTempPath(), "aries-svc-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		public string AppDir => Path.Combine(Dir, "app");
		public string BinDir => Path.Combine(AppDir, "bin");
		public string ConfigDir => Path.Combine(AppDir, "config");
		public string LogsDir => Path.Combine(AppDir, "logs");
		public string IisLayoutFile => Path.Combine(Dir, "iis.txt");
		public string Output { get { lock (_output) return _output.ToString(); } }

		static ServiceRun()
		{
			// Mono reads the registry folder on first use, so this process and the service share it.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryDir);
		}

		public ServiceRun()
		{
			Directory.CreateDirectory(BinDir);
			Directory.CreateDirectory(ConfigDir);
			Directory.CreateDirectory(Path.Combine(LogsDir, "profiler"));
			string build = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string file in Directory.GetFiles(build, "*.dll").Concat(Directory.GetFiles(build, "AriesService.exe*")))
				File.Copy(file, Path.Combine(BinDir, Path.GetFileName(file)));
		}

		public void Start()
		{
			using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + _clsid + @"\InprocServer32"))
				key.SetValue(string.Empty, Path.Combine(BinDir, "AriesProfiler64.dll"));

			var info = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(Dir, "svc.lock") + " AriesService.exe")
			{
				WorkingDirectory = BinDir,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			info.EnvironmentVariables["COR_PROFILER"] = _clsid;
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryDir;
			info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Dir, "evlog");
			info.EnvironmentVariables["IIS_LAYOUT_FILE"] = IisLayoutFile;
			// Any value turns on the service's trace output; only "1" would also drop the warm-up cookie.
			info.EnvironmentVariables["ARIES_SVC_DEBUG"] = "0";
			info.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Error";
			_process = new Process { StartInfo = info };
			_process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
			_process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
			_process.Start();
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
		}

		public bool WaitForSocket()
		{
			return WaitFor(() => { using (Socket socket = Connect()) return socket != null; }, 20);
		}

		/// <summary>True once an event-log entry of the service holds the text.</summary>
		public bool Logged(string text)
		{
			string dir = Path.Combine(Dir, "evlog", "AriesAgent");
			return Directory.Exists(dir) && Directory.GetFiles(dir, "*.log").Any(file => File.ReadAllText(file).Contains(text));
		}

		/// <summary>The endpoint the agent's own calls use, with the agent's default settings.</summary>
		private static Socket Connect()
		{
			Socket socket = SocketExtension.CreateClientSocket(out bool unixSocket);
			try
			{
				var endPoint = SocketExtension.CreateServiceEndPoint(unixSocket ? ProfilerInterop.UnixDomainSocketFilePath : null, ConfValue.s_aries_service_port);
				socket.ReceiveTimeout = 5000;
				socket.Connect(endPoint);
				return socket;
			}
			catch
			{
				socket.Close();
				return null;
			}
		}

		/// <summary>One request and its reply, framed as the agent frames them.</summary>
		public static string Ask(string request)
		{
			using (Socket socket = Connect())
			{
				socket.WriteString(request);
				return socket.ReadString();
			}
		}

		/// <summary>Compiles a stand-in Installer.exe that writes its arguments to installer.args.</summary>
		public static void WriteInstaller(string path)
		{
			const string source = "class P { static void Main(string[] a) { System.IO.File.WriteAllText(\"installer.args\", string.Join(\" \", a)); } }";
			var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = path };
			CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
			if (results.Errors.HasErrors)
				throw new InvalidOperationException(results.Errors[0].ToString());
		}

		public static bool WaitFor(Func<bool> condition, int seconds)
		{
			var watch = Stopwatch.StartNew();
			while (watch.Elapsed.TotalSeconds < seconds)
			{
				if (condition())
					return true;
				Thread.Sleep(200);
			}
			return condition();
		}

		public void Dispose()
		{
			if (_process != null)
			{
				// SIGTERM makes mono-service call OnStop.
				Process.Start("kill", _process.Id.ToString()).WaitForExit();
				if (!_process.WaitForExit(10000))
					_process.Kill();
			}
			Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + _clsid, false);
			try { Directory.Delete(Dir, true); } catch { }
		}
	}
}
