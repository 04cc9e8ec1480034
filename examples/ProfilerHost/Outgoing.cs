using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using aries;

namespace ProfilerHost
{
	/// <summary>
	/// Outgoing calls to listeners on loopback, each hooked as the profiler rewrites the framework
	/// method: an HTTP request, a mail sent over SMTP, and a host name looked up.
	/// </summary>
	public class Outgoing
	{
		/// <summary>
		/// HttpListener cannot take port 0 in its prefix, so FreePort picks a port first. The
		/// listener task answers exactly one request, so only one request may be made here.
		/// </summary>
		public void Http()
		{
			var listener = new HttpListener();
			int port = FreePort();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			var served = Task.Run(() =>
			{
				HttpListenerContext context = listener.GetContext();
				foreach (string header in context.Request.Headers.AllKeys)
					Console.WriteLine($"http listener got header {header}: {context.Request.Headers[header]}");
				byte[] body = System.Text.Encoding.UTF8.GetBytes("pong");
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			});
			var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{port}/ping");
			// The hooks receive the same request object whose GetResponse is the hooked body. The
			// using disposes the response once its status is printed.
			using (var response = Hooked.Call((ref bool e) => Interception.HttpWebRequestGetResponse2000_Preprocess(request, ref e),
				(c, ex, r) => Interception.HttpWebRequestGetResponse2000_Postprocess(request, c, ex, r), () => request.GetResponse()))
			{
				Console.WriteLine("http: " + ((HttpWebResponse)response).StatusCode);
			}
			// The wait is capped at 5 seconds. If the task is still blocked in GetContext, Stop
			// makes that call throw inside the task, not here.
			served.Wait(5000);
			listener.Stop();
		}

		/// <summary>HttpClientHandler.SendAsync hooked, its task ending cancelled (a timeout).</summary>
		public void HttpCancelled()
		{
			var handler = new System.Net.Http.HttpClientHandler();
			var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, "http://127.0.0.1:9/slow");
			var sent = new TaskCompletionSource<System.Net.Http.HttpResponseMessage>();
			// No request goes out. The hooked body only hands back a task, and that task is
			// cancelled after Hooked.Call has returned. So it ends cancelled later, as a timed-out
			// send would.
			Hooked.Call((ref bool e) => Interception.HttpClientHandlerSendAsync4000_Preprocess(handler, ref e, request, CancellationToken.None),
				(c, ex, r) => Interception.HttpClientHandlerSendAsync4000_Postprocess(handler, c, ex, r), () => sent.Task);
			sent.SetCanceled();
		}

		public void Mail()
		{
			// Port 0 lets the system choose a port. LocalEndpoint gives the chosen port only after
			// Start.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// Only one connection is accepted, so only one Send may be made against this listener.
			var served = Task.Run(() => ServeSmtp(listener.AcceptTcpClient()));
			var client = new SmtpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
			var message = new MailMessage("host@localhost", "ops@localhost", "report", "all done");
			Hooked.Call((ref bool e) => Interception.SystemNetMailSmtpClientSend_Preprocess(client, ref e, message),
				(c, ex) => Interception.SystemNetMailSmtpClientSend_Postprocess(client, c, ex), () => client.Send(message));
			served.Wait(5000);
			listener.Stop();
		}

		public void Dns()
		{
			IPHostEntry entry = Hooked.Call((ref bool e) => Interception.DnsInternalGetHostByName_Preprocess(null, ref e, "localhost", false),
				(c, ex, r) => Interception.DnsInternalGetHostByName_Postprocess(null, c, ex, r), () => System.Net.Dns.GetHostEntry("localhost"));
			Console.WriteLine("dns: localhost is " + string.Join(", ", entry.AddressList.Select(a => a.ToString())));
		}

		/// <summary>A mail server that takes one message and prints its envelope.</summary>
		static void ServeSmtp(TcpClient client)
		{
			using (client)
			using (var reader = new StreamReader(client.GetStream()))
			using (var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
			{
				writer.WriteLine("220 localhost");
				string line;
				// A null line means the client closed without QUIT, which also ends the method.
				while ((line = reader.ReadLine()) != null)
				{
					// Lines shorter than four characters are compared whole, so an empty line gets
					// "250 ok".
					string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
					if (verb == "DATA")
					{
						writer.WriteLine("354 end with .");
						// The message lines are read and dropped up to the lone "." that ends
						// them.
						while ((line = reader.ReadLine()) != null && line != ".") { }
						writer.WriteLine("250 queued");
						Console.WriteLine("smtp listener got a message");
					}
					else if (verb == "QUIT")
					{
						writer.WriteLine("221 bye");
						return;
					}
					else
					{
						if (verb == "MAIL" || verb == "RCPT") Console.WriteLine("smtp listener got " + line);
						writer.WriteLine("250 ok");
					}
				}
			}
		}

		/// <summary>
		/// Binds port 0 so the system picks a free port, then releases it for the caller to bind.
		/// </summary>
		static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}
	}
}
