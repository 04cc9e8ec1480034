using System.Net;
using System.Text.RegularExpressions;
using aries.core;
using Xunit;

namespace Aries.Tests
{
	/// <summary>
	/// The performance figures the agent sends each second once its session is open.
	/// </summary>
	public class RecorderTests
	{
		static string Home(int port, params string[] config) =>
			AgentRun.InstallFolder(new[] { "server_address = 127.0.0.1", "server_port = " + port, "domain_id = 1", "inst_id = -1" }.Concat(config).ToArray());

		/// <summary>The values of one realtime key, in the order the records came.</summary>
		static double[] Values(string[] lines, int key) =>
			lines.Where(l => l.Contains(" realtime "))
				.Select(l => Regex.Match(l, $" {key}=(-?[0-9.]+)"))
				.Where(m => m.Success)
				.Select(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture))
				.ToArray();

		[Fact]
		public void RealtimeAndRawRecordsFollowTheLoad()
		{
			int port = AgentRun.FreePort();
			using (var server = AgentRun.DataServer(port))
			using (var host = AgentRun.ProfilerHost(Home(port), "12 30 pause sql busy"))
			{
				// Records are read once the load is held, so the window covers idle and busy
				// seconds.
				host.WaitFor("busy: held", 60000);
				// Waits through twelve more realtime records, giving each key below time to
				// appear.
				server.WaitFor("realtime", 20000, skip: 12);
				string[] lines = server.Lines;
				foreach (int key in new[] { 401, 402, 406, 408, 409, 410, 411, 412, 413, 414, 415, 416, 422, 423, 424, 426, 601 })
					Assert.NotEmpty(Values(lines, key));
				Assert.Contains(lines, l => l.Contains(" 419={ \"ncpu\" : " + Environment.ProcessorCount));
				double[] heap = Values(lines, MxDef.heap_used);
				// Below 100 MB idle and at least 200 MB under load. The message lists every value
				// when this fails.
				Assert.True(heap.Min() < 100 && heap.Max() >= 200, "heap MB: " + string.Join(",", heap));
				Assert.True(Values(lines, MxDef.proc_cpu).Max() >= 15, "process cpu: " + string.Join(",", Values(lines, MxDef.proc_cpu)));
				Assert.True(Values(lines, MxDef.thread_current).Max() > 5, "threads: " + string.Join(",", Values(lines, MxDef.thread_current)));
				Assert.Contains(lines, l => l.Contains("raw SEPARATED_CPU_TIME ["));
				Assert.Contains(lines, l => l.Contains("raw DISK_OR_PARTITION / total="));
				Assert.Contains(lines, l => l.Contains("raw ACTIVE_SERVICE_LIST 1 running [") && l.Contains("status="));
				Assert.Contains(lines, l => Regex.IsMatch(l, "raw DB_CONNECTION_COUNT default total=[1-9]"));
			}
		}

		/// <summary>The realtime record carries UTC epoch milliseconds, also on a host whose time zone is not UTC.</summary>
		[Fact]
		public void RealtimeRecordTimeIsUtcInAnotherTimeZone()
		{
			int port = AgentRun.FreePort();
			using (var server = AgentRun.DataServer(port))
			using (AgentRun.ProfilerHost(Home(port), "30", new Dictionary<string, string> { ["TZ"] = "Asia/Tokyo" }))
			{
				string line = server.WaitFor(" realtime ", 30000);
				// A local Tokyo time read as UTC would be 9 hours off, which is 32,400,000 ms.
				// That falls far outside the window below.
				long time = long.Parse(Regex.Match(line, @"realtime time=(-?[0-9]+)").Groups[1].Value);
				long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				// Allows a record up to a minute old and a small clock skew ahead.
				Assert.InRange(time, now - 60000, now + 5000);
				// Private memory outside the managed heap is more than nothing.
				server.WaitFor(" realtime ", 20000, skip: 3);
				Assert.True(Values(server.Lines, MxDef.nonheap_used).Max() > 0, "non-heap MB: " + string.Join(",", Values(server.Lines, MxDef.nonheap_used)));
			}
		}

		[Fact]
		public void SelfMonitoringReportsAndDisabledRecordersStaySilent()
		{
			int port = AgentRun.FreePort(), diagPort = AgentRun.FreePort();
			var diag = new HttpListener();
			diag.Prefixes.Add($"http://127.0.0.1:{diagPort}/");
			diag.Start();
			// The wait starts before the agent runs, so its first report cannot go unheard.
			var report = diag.GetContextAsync();
			try
			{
				// These two recorders are turned off. Their raw records and the process cpu value
				// must then be missing.
				string home = Home(port, "enable_selfmon = true", "recorder_DiskOrPartitionCollector = false", "recorder_SystemCpu = false");
				var env = new Dictionary<string, string> { ["ARIES_DIAG"] = "1", ["ARIES_DIAG_SRV"] = $"http://127.0.0.1:{diagPort}/" };
				using (var server = AgentRun.DataServer(port))
				using (AgentRun.ProfilerHost(home, "60", env))
				{
					Assert.True(report.Wait(40000), "no self-monitoring report");
					string body = new StreamReader(report.Result.Request.InputStream).ReadToEnd();
					// Closing the response lets the agent's report request finish.
					report.Result.Response.Close();
					Assert.Contains("SessionState=SessionOpened", body);
					Assert.Matches("Pid=[1-9]", body);
					string[] lines = server.Lines;
					// A recorder still enabled keeps sending, so the missing records are not just
					// a stalled session.
					Assert.Contains(lines, l => l.Contains("raw DB_CONNECTION_COUNT"));
					Assert.DoesNotContain(lines, l => l.Contains("raw DISK_OR_PARTITION") || l.Contains("raw SEPARATED_CPU_TIME"));
					Assert.Empty(Values(lines, MxDef.proc_cpu));
				}
			}
			finally
			{
				// The listener is stopped even when an assertion fails.
				diag.Stop();
			}
		}

		[Fact]
		public void ChangedFileInTheApplicationFolderIsADeployEvent()
		{
			int port = AgentRun.FreePort();
			string home = Home(port);
			string site = Path.Combine(home, "site");
			Directory.CreateDirectory(site);
			// The built ProfilerHost is copied into the folder handed to it as its application
			// folder.
			string built = Path.GetDirectoryName(AgentRun.Program("examples/ProfilerHost", "ProfilerHost.exe"));
			foreach (string file in Directory.GetFiles(built))
				File.Copy(file, Path.Combine(site, Path.GetFileName(file)));
			using (var server = AgentRun.DataServer(port))
			using (AgentRun.ProfilerHost(home, "90", null, site))
			{
				// The write waits for the first deploy event, so it happens after the folder is
				// watched.
				server.WaitFor("raw DEPLOY_EVENT", 30000);
				File.WriteAllText(Path.Combine(site, "web.config"), "<configuration />");
				string resource = server.WaitFor("web.config", 30000);
				Assert.Contains("raw DEPLOY_RESOURCE", resource);
				// "<configuration />" is 17 characters.
				Assert.Contains("contents=17 chars", resource);
			}
		}
	}
}
