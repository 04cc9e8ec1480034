using Xunit;

namespace Aries.Tests
{
	/// <summary>
	/// Requests to ProfilerHost's ASP.NET Core application on Kestrel, through the middleware the
	/// start-up hooks put into its pipeline.
	/// </summary>
	public class WebTests
	{
		static (string[] server, string[] host) Requests(string serverArguments, params string[] config)
		{
			int port = AgentRun.FreePort();
			string home = AgentRun.InstallFolder(new[] { "server_address = 127.0.0.1", "server_port = " + port, "domain_id = 1", "inst_id = -1" }.Concat(config).ToArray());
			// The web application needs its own port, apart from the data server's.
			var env = new Dictionary<string, string> { ["ARIES_EXAMPLE_WEB_PORT"] = AgentRun.FreePort().ToString() };
			using (var server = AgentRun.DataServer(port, serverArguments))
			using (var host = AgentRun.ProfilerHost(home, "30 30 web", env))
			{
				// Waits for the fifth /orders?id=8 reply, so the repeated calls have all been
				// made.
				host.WaitFor("web /orders?id=8", 60000, skip: 4);
				// Waits for the eighth transaction so that every request has been sent.
				server.WaitFor("raw TRANSACTION", 20000, skip: 7);
				// A server command is given only in some tests. Its response comes after the
				// transactions.
				if (serverArguments != "")
					server.WaitFor("Response to request", 20000);
				return (server.Lines, host.Lines);
			}
		}

		static string Transaction(string[] lines, string serviceText)
		{
			string service = lines.First(l => l.Contains("text SERVICE") && l.Contains($"\"{serviceText}\""));
			string key = service.Split(new[] { "key=" }, StringSplitOptions.None)[1].Split(' ')[0];
			// The trailing space keeps key 12 from matching "service=123".
			return lines.First(l => l.Contains("raw TRANSACTION") && l.Contains("service=" + key + " "));
		}

		[Fact]
		public void RequestsAreTracedWithHeadersParametersErrorsAndMeasurements()
		{
			var (server, host) = Requests("", "profile_http_header = X-Order-Channel", "profile_http_parameter = id", "enable_valrebex_front = true");
			Assert.Contains("web /fail: 500", host);
			Assert.Contains("web /missing: 404", host);
			// The trailing space keeps type=2 from matching type=20 or more.
			Assert.Contains("type=2 ", Transaction(server, "/orders"));
			Assert.Contains("httpStatus=200", Transaction(server, "/orders"));
			Assert.Contains(server, l => l.Contains("raw PROFILE_LIST") && l.Contains("\"HTTP-HEAD: X-Order-Channel=web\"") && l.Contains("\"HTTP-PARAM: id=7\""));
			Assert.Contains("error=1001", Transaction(server, "/fail"));
			Assert.Contains(server, l => l.Contains("text DETAIL_MSG") && l.Contains("InvalidOperationException: order service is down"));
			Assert.Matches("error=1022 httpStatus=404", Transaction(server, "/missing"));
			Assert.Contains(server, l => l.Contains("raw ARIES_FRONT_MEASURE txid=1234 dom=11 render=12 request=14 response=15 dns=13 app=shop pageLoad=p1"));
		}

		[Fact]
		public void RepetitiveCallsFromOneAddressAreRejectedAndListed()
		{
			// At most 6 calls per 60 seconds from one address. The summary is asked for 12 seconds
			// in, after the rejections.
			var (server, host) = Requests("--after 12000 RepetitiveCallObservation_getSummary", "enable_repetitive_call_observation = true",
				"repetitive_call_limit_count = 6", "repetitive_call_check_second_time = 60", "repetitive_call_reject_message = Too many calls");
			// The same URL answers normally first and then with the reject message, still with
			// status 200.
			Assert.Contains(host, l => l.StartsWith("web /orders?id=8: 200 order 8"));
			Assert.Contains(host, l => l.StartsWith("web /orders?id=8: 200 Too many calls"));
			Assert.Contains(server, l => l.Contains("raw TRANSACTION") && l.Contains("error=1023"));
			Assert.Contains(server, l => l.Contains("text DETAIL_MSG") && l.Contains("\"url=/orders, ip=127.0.0.1\""));
			Assert.Contains(server, l => l.Contains("Response to request") && l.Contains("ipAddress=127.0.0.1") && l.Contains("blockingUrl=/orders"));
		}
	}
}
