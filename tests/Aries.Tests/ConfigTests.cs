using Xunit;

namespace Aries.Tests
{
	/// <summary>
	/// Where the agent's settings come from: its file, the server's files, the environment and the
	/// defaults, as the applied configuration the agent reports shows them.
	/// </summary>
	public class ConfigTests
	{
		[Fact]
		public void EnvironmentWinsOverFileAndServerFilesFillTheRest()
		{
			// The last two lines are malformed. Only the one without "=" is checked in the log.
			int port = AgentRun.FreePort();
			string home = AgentRun.InstallFolder("server_address = 127.0.0.1", "server_port = 1", "domain_id = 1", "inst_id = -1",
				"sql_fetch_warning_count = 500", "profile_max_size = 100", "no separator here", " = no key");
			// Inside the "# [7.start]" and "# [7.end]" markers, the values apply to instance 7,
			// the id the server hands out. The test expects 300 here, not the 1 above the markers.
			File.WriteAllLines(Path.Combine(home, "aries.conf.server"), new[] { "logtrace_threshold = 1", "# [7.start]", "logtrace_threshold = 300", "profile_max_size = 50", "# [7.end]" });
			// The per-instance server file adds a key that no other source sets.
			File.WriteAllText(Path.Combine(home, "aries.conf.7.server"), "min_sql_time_to_collect = 9");
			using (var server = AgentRun.DataServer(port, "--id 7 AgentConfig_getAppliedConfig"))
			using (AgentRun.ProfilerHost(home, "30", new Dictionary<string, string> { ["ARIES_SERVER_PORT"] = port.ToString(), ["ARIES_PROFILE_MAX_SIZE"] = "200" }))
			{
				string applied = server.WaitFor("Response to request");
				Assert.Contains("server_port=" + port, applied);
				// The environment's 200 beats both the agent file's 100 and the server section's
				// 50.
				Assert.Contains("profile_max_size=200", applied);
				Assert.Contains("sql_fetch_warning_count=500", applied);
				Assert.Contains("logtrace_threshold=300", applied);
				Assert.Contains("min_sql_time_to_collect=9", applied);
				// Defaults are not part of the applied set.
				Assert.DoesNotContain("tcp_io_timeout", applied);
				string log = string.Join("\n", Directory.GetFiles(Path.Combine(home, "logs")).Select(File.ReadAllText));
				Assert.Contains("INVALID SET Conf-key: no separator here", log);
			}
		}

		[Fact]
		public void ChangedServerPortInFileMakesAgentReconnect()
		{
			int first = AgentRun.FreePort(), second = AgentRun.FreePort();
			string home = AgentRun.InstallFolder("server_address = 127.0.0.1", "server_port = " + first, "domain_id = 1", "inst_id = -1");
			using (var one = AgentRun.DataServer(first))
			using (var two = AgentRun.DataServer(second))
			using (AgentRun.ProfilerHost(home, "60"))
			{
				one.WaitFor("session opened");
				File.WriteAllLines(Path.Combine(home, "aries.conf"), new[] { "server_address = 127.0.0.1", "server_port = " + second, "domain_id = 1", "inst_id = -1" });
				// The write time is moved forward so it differs from the one the agent read at
				// start.
				File.SetLastWriteTimeUtc(Path.Combine(home, "aries.conf"), DateTime.UtcNow.AddSeconds(5));
				two.WaitFor("session opened", 30000);
				// The agent leaves the first server only after it has reached the second.
				one.WaitFor("agent disconnected");
			}
		}

		/// <summary>enable = false and an instance id of 0 both keep the agent from connecting.</summary>
		[Theory]
		[InlineData("enable = false", "inst_id = -1")]
		[InlineData("enable = true", "inst_id = 0")]
		public void AgentThatMayNotConnectStaysAway(string enable, string instance)
		{
			int port = AgentRun.FreePort();
			string home = AgentRun.InstallFolder("server_address = 127.0.0.1", "server_port = " + port, "domain_id = 1", enable, instance);
			using (var server = AgentRun.DataServer(port))
			using (var agent = AgentRun.ProfilerHost(home, "0 6"))
			{
				// The agent's own log shows it gave up, so the server's silence is not just a slow
				// start.
				agent.WaitFor("no session", 30000);
				Assert.False(server.Has("agent connected"));
			}
		}
	}
}
