using System.Collections.Concurrent;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using aries.command.handler;
using aries.control;
using Xunit;

// Every service binds the one socket path the agent connects to, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AriesService.Tests
{
	/// <summary>
	/// The jobs of AriesService, each run in a service started with mono-service.
	/// </summary>
	public class ServiceTests
	{
		[Fact]
		public void SocketServerAnswersTheAgentsCommands()
		{
			using (var run = new ServiceRun())
			{
				// The installer goes in the app folder, one level above bin.
				ServiceRun.WriteInstaller(Path.Combine(run.AppDir, "Installer.exe"));
				string locked = Path.Combine(run.AppDir, "Aries.dll");
				File.WriteAllText(locked, "old");
				run.Start();
				Assert.True(run.WaitForSocket(), run.Output);

				// The agent's own call, as AgentModule makes it when an upgrade finds a file in use.
				var rename = typeof(AgentModule).GetMethod("RenameFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				// RenameFile is a non-public instance method, reached by reflection.
				Assert.True((bool)rename.Invoke(new AgentModule(), new object[] { locked }), run.Output);
				Assert.False(File.Exists(locked));
				// The renamed file carries eight digits, an underscore and six digits.
				Assert.Matches(@"^Aries\.\d{8}_\d{6}\.dll$", Path.GetFileName(Assert.Single(Directory.GetFiles(run.AppDir, "Aries.*.dll"))));

				// Mono has no performance counters, so a pid is only ever registered.
				Assert.Equal("True:-1:-1", ServiceRun.Ask("get_perf:" + System.Diagnostics.Process.GetCurrentProcess().Id));
				// A pid that is not a number still answers True, with zeros.
				Assert.Equal("True:0:0", ServiceRun.Ask("get_perf:abc"));
				// An unknown command answers False with nothing after the colon.
				Assert.Equal("False:", ServiceRun.Ask("unknown:x"));
				// With no colon the service sends no reply, so the read hits the end of the
				// stream.
				Assert.Throws<EndOfStreamException>(() => ServiceRun.Ask("no_colon"));

				// The stamp in the log name is the same one passed as /upgrade= below.
				Match reply = Regex.Match(ServiceRun.Ask("install:1.0.0.0"), @"^True:Installer\.exe\.(\d{8}_\d{6})_upgrade\.log$");
				Assert.True(reply.Success, run.Output);
				string args = Path.Combine(run.AppDir, "installer.args");
				// The installer runs after the reply, so its file is waited for.
				Assert.True(ServiceRun.WaitFor(() => File.Exists(args), 10));
				Assert.True(ServiceRun.WaitFor(() => File.ReadAllText(args) == "/upgrade=" + reply.Groups[1].Value, 5), File.ReadAllText(args));
			}
		}

		[Fact]
		public void ShippedConfigUsesThePortTheAgentConnectsTo()
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AriesService.exe");
			var section = (ClientSettingsSection)ConfigurationManager.OpenExeConfiguration(exe).GetSection("applicationSettings/AriesService.Properties.Settings");
			// The port in the shipped settings must equal the agent's constant, or the two never
			// meet.
			Assert.Equal(ConfValue.s_aries_service_port.ToString(), section.Settings.Get("port").Value.ValueXml.InnerText);
		}

		[Fact]
		public void WarmUpCallsStartupUrlsCleansOldLogsAndFollowsConfChanges()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var requests = new ConcurrentQueue<(DateTime Time, string Path, string Agent, string Cookie)>();
			// A background thread does not keep the test process alive.
			new Thread(() => Serve(listener, requests)) { IsBackground = true }.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";

			using (var run = new ServiceRun())
			{
				string conf = Path.Combine(run.ConfigDir, "web", "web1.conf");
				Directory.CreateDirectory(Path.GetDirectoryName(conf));
				// inst_id_pool = 1 pairs with the ".1.server" file, which sets a concurrency of 2.
				File.WriteAllText(conf, "inst_id_pool = 1\nstartup_url = " + url + "a\nstartup_duration = 2\n");
				File.WriteAllText(conf + ".1.server", "startup_concurrent = 2\n");
				string[] old = { Path.Combine(run.LogsDir, "old.log"), Path.Combine(run.LogsDir, "profiler", "old.log") };
				string recent = Path.Combine(run.LogsDir, "recent.log");
				foreach (string file in old.Concat(new[] { recent }))
					File.WriteAllText(file, "log");
				foreach (string file in old)
					File.SetLastWriteTime(file, DateTime.Now.AddDays(-6));
				run.Start();

				// Three rounds of two; the first round is late by the runtime's first web request.
				Assert.True(ServiceRun.WaitFor(() => requests.Count >= 6, 20), run.Output);
				var first = requests.Take(6).ToArray();
				// Each concurrent caller adds its index to the User-Agent. They are sorted because
				// arrival order varies.
				Assert.Equal(new[] { "Mozilla (" + url + "a.0)", "Mozilla (" + url + "a.1)" }, first.Take(2).Select(r => r.Agent).OrderBy(a => a));
				Assert.All(first, r => Assert.Equal("/a", r.Path));
				Assert.All(first, r => Assert.Equal("IGNORE_REQUEST=1", r.Cookie));
				// With two per round, requests 3 and 4 fall in different rounds. 1.5 s leaves
				// slack on the 2-second duration.
				Assert.True(first[4].Time - first[3].Time >= TimeSpan.FromSeconds(1.5));

				Assert.True(ServiceRun.WaitFor(() => !old.Any(File.Exists), 5));
				Assert.True(File.Exists(recent));

				// A second startup_url added while the service runs must be picked up.
				File.AppendAllText(conf, "startup_url = " + url + "b\n");
				Assert.True(ServiceRun.WaitFor(() => requests.Any(r => r.Path == "/b"), 10), run.Output);
			}
			listener.Stop();
		}

		/// <summary>Answers every GET with 200 and keeps its path and headers.</summary>
		private static void Serve(TcpListener listener, ConcurrentQueue<(DateTime, string, string, string)> requests)
		{
			try
			{
				while (true)
				{
					using (TcpClient client = listener.AcceptTcpClient())
					{
						var reader = new StreamReader(client.GetStream());
						// From "GET /a HTTP/1.1" this takes "/a".
						string path = reader.ReadLine()?.Split(' ')[1];
						var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						// Headers end at the blank line. A null from a closed stream ends the loop
						// too.
						for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
							headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
						headers.TryGetValue("User-Agent", out string agent);
						headers.TryGetValue("Cookie", out string cookie);
						requests.Enqueue((DateTime.Now, path, agent, cookie));
						// Content-Length 2 matches "ok". The client is disposed right after.
						byte[] response = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
						client.GetStream().Write(response, 0, response.Length);
					}
				}
			}
			catch (SocketException)
			{
				// the listener was stopped
			}
		}

		[Fact]
		public void LayoutChangeRewritesFirstAppOnlyConf()
		{
			using (var run = new ServiceRun())
			{
				// Each line is site id, site name, application path and pool.
				File.WriteAllText(run.IisLayoutFile, "1|Default|/|DefaultAppPool\n1|Default|/app1|pool1\n2|Shop|/|shop\n2|Shop|/v1|shop\n");
				string conf = Path.Combine(run.ConfigDir, "rule.conf");
				// The first line has leading spaces, and the second has no spaces around "=". The
				// rewrite writes both as "key = value".
				File.WriteAllText(conf, "custom_id_ruleset = firstAppOnly\n  appList_webApp = /LM/W3SVC/1/ROOT/app1,10,11\nappList_webApp=/LM/W3SVC/2/ROOT/v1,12\n");
				run.Start();
				// The rule thread compares with the layout taken at start; let that snapshot be taken first.
				Assert.True(ServiceRun.WaitFor(() => run.Logged("[custom rule] " + run.ConfigDir), 20), run.Output);
				// One second more, so the snapshot is surely taken before the layout changes.
				Thread.Sleep(1000);

				File.AppendAllText(run.IisLayoutFile, "1|Default|/app2|pool2\n");
				// Site 1's entry now names app2, the new application of that site.
				string expected = "custom_id_ruleset = firstAppOnly\nappList_webApp = /LM/W3SVC/1/ROOT/app2,10,11\nappList_webApp = /LM/W3SVC/2/ROOT/v1,12,12\n";
				Assert.True(ServiceRun.WaitFor(() => File.ReadAllText(conf) == expected, 20), File.ReadAllText(conf) + run.Output);
			}
		}

		[Fact]
		public void InstallUtilRunsTheServiceInstaller()
		{
			using (var run = new ServiceRun())
			{
				// installutil.exe is taken from the runtime's own folder, beside mscorlib.
				var info = new System.Diagnostics.ProcessStartInfo("mono", Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "installutil.exe") + " AriesService.exe")
				{
					WorkingDirectory = run.BinDir,
					UseShellExecute = false,
					RedirectStandardOutput = true
				};
				using (var installUtil = System.Diagnostics.Process.Start(info))
				{
					// Output is read to the end before WaitForExit, so a full pipe cannot stall
					// the child.
					string output = installUtil.StandardOutput.ReadToEnd();
					installUtil.WaitForExit();
					Assert.Equal(0, installUtil.ExitCode);
					Assert.Contains("OnAfterInstall", output);
				}
			}

			// What it registers is the service that mono-service or the service manager then runs.
			var installer = Assert.Single(new MainServiceInstaller().Installers.OfType<ServiceInstaller>());
			Assert.Equal(new MainService().ServiceName, installer.ServiceName);
		}

		[Fact]
		public void ServerConfOverridesWarmUpUrlsAndConcurrency()
		{
			string dir = Path.Combine(Path.GetTempPath(), "aries-conf-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(dir);
			try
			{
				string conf = Path.Combine(dir, "a.conf");
				File.WriteAllText(conf, "inst_id_pool = 2\nstartup_url = http://h/c1\nstartup_url = http://h/c2\nstartup_duration = 30\n");
				// The server file's bracket list replaces both conf URLs. The concurrency comes
				// from it, and the duration from the conf.
				File.WriteAllText(conf + ".7.server", "startup_url = [http://h/s1, http://h/s2]\nstartup_concurrent = 3\n");

				CallUrlItem item = new MainService().GetCallUrl(conf, conf + ".7.server");
				Assert.Equal(new[] { "http://h/s1", "http://h/s2" }, item.Urls);
				Assert.Equal(3, item.Count);
				Assert.Equal(30, item.Duration);

				// A plain ".server" file setting the duration to 0 leaves no item to call, so the
				// result is null.
				File.WriteAllText(conf + ".server", "startup_duration = 0\n");
				Assert.Null(new MainService().GetCallUrl(conf, conf + ".7.server"));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
