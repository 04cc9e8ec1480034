using System.Net;
using aries;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace ProfilerHost
{
	/// <summary>
	/// An ASP.NET Core 2.x application on Kestrel, on loopback. Its Startup methods are the ones the
	/// profiler rewrites to call the start-up hooks, which put the agent's middleware into the
	/// pipeline.
	/// </summary>
	public class WebApp
	{
		public class Startup
		{
			public void ConfigureServices(IServiceCollection services)
			{
				Hooked.Call((ref bool e) => Interception.AspNetCoreConfigureServices2_Preprocess(this, ref e, services),
					(c, ex) => Interception.AspNetCoreConfigureServices2_Postprocess(this, c, ex, null), () => { });
			}

			public void Configure(IApplicationBuilder app)
			{
				Hooked.Call((ref bool e) => Interception.AspNetCoreConfigure2_Preprocess(this, ref e, app),
					(c, ex) => Interception.AspNetCoreConfigure2_Postprocess(this, c, ex), () =>
					{
						app.Run(async context =>
						{
							switch (context.Request.Path.Value)
							{
								case "/orders":
									await context.Response.WriteAsync("order " + context.Request.Query["id"]);
									break;
								case "/fail":
									throw new InvalidOperationException("order service is down");
								default:
									context.Response.StatusCode = 404;
									break;
							}
						});
					});
			}
		}

		public static IWebHost Start(int port)
		{
			IWebHost host = new WebHostBuilder()
				.UseKestrel()
				.UseUrls($"http://127.0.0.1:{port}")
				.UseStartup<Startup>()
				.Build();
			host.Start();
			return host;
		}

		/// <summary>
		/// Requests from this process, as browsers would send them: an order with a header and a
		/// query parameter, a failing page, a missing page, a front-end measurement the page's
		/// script reports, and then the same page five times in a row. Prints each status and body.
		/// </summary>
		public static void Requests(int port)
		{
			Request(port, "/orders?id=7", "X-Order-Channel", "web");
			Request(port, "/fail");
			Request(port, "/missing");
			Request(port, "/orders?txid=1234&dom=11&render=12&dns=13&req=14&resp=15&appId=shop&pageLoadId=p1", "aries-fem-enabled", "true");
			for (int i = 0; i < 5; i++)
				Request(port, "/orders?id=8", "X-Order-Channel", "web");
		}

		static void Request(int port, string path, params string[] header)
		{
			var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{port}{path}");
			if (header.Length == 2)
				request.Headers[header[0]] = header[1];
			try
			{
				using (var response = (HttpWebResponse)request.GetResponse())
				using (var body = new StreamReader(response.GetResponseStream()))
					Console.WriteLine($"web {path}: {(int)response.StatusCode} {body.ReadToEnd()}");
			}
			catch (WebException e) when (e.Response is HttpWebResponse response)
			{
				Console.WriteLine($"web {path}: {(int)response.StatusCode}");
			}
		}
	}
}
