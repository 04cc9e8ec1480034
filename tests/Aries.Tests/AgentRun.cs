using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Aries.Tests
{
	/// <summary>
	/// A program of this repository run under Mono, its output collected line by line.
	/// </summary>
	internal sealed class AgentRun : IDisposable
	{
		private readonly Process _process;
		private readonly List<string> _lines = new List<string>();

		private AgentRun(string exe, string arguments, string workingDirectory, IDictionary<string, string> environment)
		{
			var info = new ProcessStartInfo("mono", "--debug \"" + exe + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				RedirectStandardInput = true,
				WorkingDirectory = workingDirectory,
			};
			if (environment != null)
				foreach (var pair in environment)
					info.EnvironmentVariables[pair.Key] = pair.Value;
			_process = new Process { StartInfo = info };
			_process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
			_process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
			_process.Start();
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
		}

		/// <summary>The folder holding the built program, next to this test's own build.</summary>
		internal static string Program(string project, string name)
		{
			string testBin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
			string configuration = Path.GetFileName(Path.GetDirectoryName(testBin));
			string repo = Path.GetFullPath(Path.Combine(testBin, "..", "..", "..", "..", ".."));
			return Path.Combine(repo, project, "bin", configuration, "net48", name);
		}

		internal static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		internal static AgentRun DataServer(int port, string arguments = "")
		{
			string exe = Program("stubs/DataServer", "DataServer.exe");
			var run = new AgentRun(exe, port + " " + arguments, Path.GetDirectoryName(exe), null);
			run.WaitFor("listening on");
			return run;
		}

		/// <summary>
		/// ProfilerHost in an install folder of its own (the profiler library lies in its bin), with
		/// the agent configuration file written there.
		/// </summary>
		internal static AgentRun ProfilerHost(string installFolder, string arguments, IDictionary<string, string> environment = null, string programFolder = null)
		{
			var env = new Dictionary<string, string>
			{
				["CORECLR_PROFILER_PATH_64"] = Path.Combine(installFolder, "bin", "libAriesProfiler64.so"),
				["ARIES_CONFIG"] = Path.Combine(installFolder, "aries.conf"),
			};
			if (environment != null)
				foreach (var pair in environment) env[pair.Key] = pair.Value;
			string exe = programFolder == null ? Program("examples/ProfilerHost", "ProfilerHost.exe") : Path.Combine(programFolder, "ProfilerHost.exe");
			return new AgentRun(exe, arguments, installFolder, env);
		}

		/// <summary>A new install folder with the profiler library in place and the given configuration.</summary>
		internal static string InstallFolder(params string[] configLines)
		{
			string folder = Path.Combine(Path.GetTempPath(), "aries-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "bin"));
			string library = Program("examples/ProfilerHost", Path.Combine("bin", "libAriesProfiler64.so"));
			string target = Path.Combine(folder, "bin", "libAriesProfiler64.so");
			File.Copy(library, target);
			File.WriteAllLines(Path.Combine(folder, "aries.conf"), configLines);
			return folder;
		}

		internal string[] Lines
		{
			get { lock (_lines) return _lines.ToArray(); }
		}

		/// <summary>The first line that holds the text, waiting for it; fails the test if it does not come.</summary>
		internal string WaitFor(string text, int timeoutMs = 20000, int skip = 0)
		{
			var watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < timeoutMs)
			{
				string line = Lines.Where(l => l.Contains(text)).Skip(skip).FirstOrDefault();
				if (line != null) return line;
				Thread.Sleep(100);
			}
			throw new Xunit.Sdk.XunitException($"no \"{text}\" within {timeoutMs} ms; output:\n" + string.Join("\n", Lines));
		}

		internal bool Has(string text) => Lines.Any(l => l.Contains(text));

		/// <summary>A line typed on the program's standard input.</summary>
		internal void Type(string line)
		{
			_process.StandardInput.WriteLine(line);
			_process.StandardInput.Flush();
		}

		public void Dispose()
		{
			try
			{
				if (!_process.HasExited) _process.Kill();
				_process.WaitForExit(5000);
			}
			catch (InvalidOperationException)
			{
			}
		}
	}
}
