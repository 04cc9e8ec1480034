using Xunit;

namespace Aries.Tests
{
	/// <summary>
	/// The agent started by ProfilerHost as the profiler would, against the DataServer stand-in.
	/// </summary>
	public class SessionTests
	{
		[Fact]
		public void AgentOpensSessionAndReconnectsAfterServerRestart()
		{
			int port = AgentRun.FreePort();
			string home = AgentRun.InstallFolder("server_address = 127.0.0.1", "server_port = " + port, "domain_id = 1", "inst_id = -1");
			// No using block here, because the server is disposed partway through to stop it while
			// the agent runs.
			var server = AgentRun.DataServer(port, "--id 7");
			using (var agent = AgentRun.ProfilerHost(home, "60"))
			{
				string session = server.WaitFor("session request:");
				foreach (string field in new[] { "name=ProfilerHost", "sid=1", "inst_id=-1", "hostName=" + Environment.MachineName, "os=", "version=", "confFilePath=" + Path.Combine(home, "aries.conf") })
					Assert.Contains(field, session);
				server.WaitFor("session opened, assigned instance id 7");
				agent.WaitFor("session opened");

				server.Dispose();
				// The same port and the same id, so the agent must come back on its own.
				using (var restarted = AgentRun.DataServer(port, "--id 7"))
				{
					restarted.WaitFor("session opened", 30000);
				}
			}
		}
	}
}
