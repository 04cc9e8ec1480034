using Xunit;

namespace Aries.Tests
{
	/// <summary>
	/// Work done by ProfilerHost under the agent's hooks, as DataServer receives it decoded.
	/// </summary>
	public class TracingTests
	{
		/// <summary>Runs ProfilerHost's work words against a new DataServer; returns the server's output once done is seen.</summary>
		static string[] Trace(string work, string done, int skip, string serverArguments, IDictionary<string, string> environment, params string[] config)
		{
			int port = AgentRun.FreePort();
			string home = AgentRun.InstallFolder(new[] { "server_address = 127.0.0.1", "server_port = " + port, "domain_id = 1", "inst_id = -1" }.Concat(config).ToArray());
			using (var server = AgentRun.DataServer(port, serverArguments))
			using (AgentRun.ProfilerHost(home, "30 30 " + work, environment))
			{
				// The done text is matched skip times before it counts.
				server.WaitFor(done, 30000, skip);
				// Leaves half a second for records that are sent after the awaited line.
				Thread.Sleep(500);
				return server.Lines;
			}
		}

		/// <summary>
		/// Returns an empty string when nothing matches, so a following Contains fails with a
		/// message instead of a null error.
		/// </summary>
		static string Line(string[] lines, string text) => lines.FirstOrDefault(l => l.Contains(text)) ?? "";

		[Fact]
		public void MethodTransactionsCarryTheirProfilesAndElapsedTime()
		{
			// A skip of 1 waits for the second transaction, and both are checked below.
			string[] lines = Trace("job", "raw TRANSACTION", 1, "", null);
			string service = Line(lines, "text SERVICE");
			Assert.Contains("\"ProfilerHost.Job.Run(System.Int32)System.Int32\"", service);
			// Takes the text after "key=" up to the next space. For example, "key=42 hash" gives
			// "42".
			string key = service.Split(new[] { "key=" }, StringSplitOptions.None)[1].Split(' ')[0];
			string profile = Line(lines, "raw PROFILE_LIST");
			Assert.Contains("service=" + key, profile);
			Assert.Contains("\"(3)\"", profile);
			Assert.Contains("return start=", profile);
			Assert.Contains("\"9\"", profile);
			string[] transactions = lines.Where(l => l.Contains("raw TRANSACTION")).ToArray();
			Assert.Equal(2, transactions.Length);
			// Elapsed time must be at least 1. A zero would mean the end was never timed.
			Assert.All(transactions, t => Assert.Matches("elapsed=[1-9][0-9]*", t));
		}

		[Fact]
		public void SqlOnPostgresAndMariaDbIsTracedWithFetchesAndErrors()
		{
			string[] lines = Trace("sql", "raw TRANSACTION", 0, "", null);
			Assert.Contains(lines, l => l.Contains("text SQL") && l.Contains("\"select id, item, qty from orders where qty >= @MIN order by id\""));
			Assert.Contains(lines, l => l.Contains("text SQL") && l.Contains("\"insert into orders (id, item, qty) values (@ID, @ITEM, @QTY)\""));
			string profile = Line(lines, "raw PROFILE_LIST");
			Assert.Contains("params=[@ID=2, @ITEM=item2, @QTY=20]", profile);
			Assert.Contains("fetch start=", profile);
			Assert.Contains("count=3", profile);
			Assert.Contains("count=2", profile);
			Assert.Contains("Host=127.0.0.1;Username=aries;Database=aries", profile);
			Assert.Contains("Server=127.0.0.1;User ID=aries;Database=aries", profile);
			// Splitting on the text gives one part more than there are matches. Two matches give
			// three parts.
			Assert.Equal(2, profile.Split(new[] { "type=1020" }, StringSplitOptions.None).Length - 1);
			Assert.Contains(lines, l => l.Contains("text DETAIL_MSG") && l.Contains("no_such_table"));
			// fetch=5 equals the counts 3 and 2 above added together.
			Assert.Matches("sql=14/[0-9]+ms external=0/0ms fetch=5/", Line(lines, "raw TRANSACTION"));
		}

		[Fact]
		public void CancelledHttpClientCallIsStillEnded()
		{
			// HTTP client calls are traced only with this setting on.
			string[] lines = Trace("httpcancel", "raw TRANSACTION", 0, "", null, "webrequest_trace = true");
			Assert.Contains("external start=", Line(lines, "raw PROFILE_LIST"));
			Assert.Contains("external=1/", Line(lines, "raw TRANSACTION"));
		}

		[Fact]
		public void CancelledAsyncQueryIsStillEnded()
		{
			string[] lines = Trace("sqlcancel", "raw TRANSACTION", 0, "", null);
			Assert.Contains("sql start=", Line(lines, "raw PROFILE_LIST"));
			Assert.Contains("sql=1/", Line(lines, "raw TRANSACTION"));
		}

		[Fact]
		public void OutgoingCallsAreExternalCallsWithTheTopologyHeader()
		{
			int port = AgentRun.FreePort();
			string home = AgentRun.InstallFolder("server_address = 127.0.0.1", "server_port = " + port, "domain_id = 1", "inst_id = -1");
			using (var server = AgentRun.DataServer(port))
			using (var host = AgentRun.ProfilerHost(home, "30 30 calls"))
			{
				server.WaitFor("raw TRANSACTION", 30000);
				// The header must reach the listener, not just be recorded by the agent.
				Assert.Matches("http listener got header X-J_HTTP_TUID_: -?[0-9]+", host.WaitFor("X-J_HTTP_TUID_"));
				string[] lines = server.Lines;
				Assert.Contains(lines, l => l.Contains("text EXTERNALCALL") && l.Contains("\"WebReq.http://127.0.0.1:"));
				Assert.Contains(lines, l => l.Contains("text EXTERNALCALL") && l.Contains("\"[SMTP.Call] ops@localhost\""));
				string profile = Line(lines, "raw PROFILE_LIST");
				// Exactly two external calls: the HTTP one and the SMTP one.
				Assert.Equal(2, profile.Split(new[] { "external start=" }, StringSplitOptions.None).Length - 1);
				Assert.Contains("\"localhost\"", profile);
				Assert.Contains("external=2/", Line(lines, "raw TRANSACTION"));
			}
		}

		[Fact]
		public void ErrorsAndMessagesAreRecordedInTheirTransactions()
		{
			// A threshold of 0 keeps every log message. The run ends on the failing transaction's
			// error code.
			string[] lines = Trace("notes fail", "error=1001", 0, "", null, "xmldoc_trace = true", "async_task_trace = true", "logtrace_threshold = 0");
			string notes = Line(lines, "raw PROFILE_LIST");
			Assert.Contains("\"log4net.info - order accepted\"", notes);
			Assert.Contains("\"log4net.error - order rejected(stock is empty)\"", notes);
			Assert.Contains("\"trace: order shipped\"", notes);
			Assert.Contains("\"LoadXml [Length = 47]\"", notes);
			Assert.Contains("\"CHILD-PROC[name=uname, arg=-s, result=True]\"", notes);
			Assert.Equal(2, notes.Split(new[] { "| #" }, StringSplitOptions.None).Count(e => e.Contains(" method start=") && !e.Contains("<-1")));
			Assert.Contains(lines, l => l.Contains("text DETAIL_MSG") && l.Contains("System.InvalidOperationException: payment declined"));
		}

		[Fact]
		public void LogMessagesFasterThanTheThresholdAreDropped()
		{
			// A threshold of 60000 drops the log4net messages, but the trace message stays.
			string[] lines = Trace("notes", "raw TRANSACTION", 0, "", null, "logtrace_threshold = 60000");
			string notes = Line(lines, "raw PROFILE_LIST");
			Assert.DoesNotContain("log4net.", notes);
			Assert.Contains("\"trace: order shipped\"", notes);
		}

		[Fact]
		public void TextsGoOncePerHashAndAgainAfterReset()
		{
			int port = AgentRun.FreePort();
			string home = AgentRun.InstallFolder("server_address = 127.0.0.1", "server_port = " + port, "domain_id = 1", "inst_id = -1");
			// The server resets the agent's texts 1500 ms in. "job pause job" runs the job once
			// before the reset and once after it.
			using (var server = AgentRun.DataServer(port, "--after 1500 AgentTextControl_reset"))
			using (AgentRun.ProfilerHost(home, "30 30 job pause job"))
			{
				// Waits for the fourth transaction, so the second job has been sent.
				server.WaitFor("raw TRANSACTION", 30000, skip: 3);
				string[] all = server.Lines;
				// The reset's response splits the lines. Step's text must be sent once on each
				// side.
				int reset = Array.FindIndex(all, l => l.Contains("Response to request"));
				Func<string, bool> step = l => l.Contains("text METHOD") && l.Contains("ProfilerHost.Job.Step");
				Assert.Equal(1, all.Take(reset).Count(step));
				Assert.Equal(1, all.Skip(reset).Count(step));
			}
		}

		[Fact]
		public void OpenBatchTransactionIsSentWhenTheProcessExits()
		{
			int port = AgentRun.FreePort();
			string home = AgentRun.InstallFolder("server_address = 127.0.0.1", "server_port = " + port, "domain_id = 1", "inst_id = -1");
			string exeFolder = Path.GetDirectoryName(AgentRun.Program("examples/ProfilerHost", "ProfilerHost.exe"));
			using (var server = AgentRun.DataServer(port))
			using (AgentRun.ProfilerHost(home, "30 30 batch", new Dictionary<string, string> { ["DEFAULT_BATCH_EXE_DIR"] = exeFolder }))
			{
				string profile = server.WaitFor("raw PROFILE_LIST", 30000);
				// The exit code is recorded in the transaction left open until the process ended.
				Assert.Contains("\"[ExitCode: 3]\"", profile);
				server.WaitFor("raw TRANSACTION");
				server.WaitFor("agent disconnected");
			}
		}
	}
}
