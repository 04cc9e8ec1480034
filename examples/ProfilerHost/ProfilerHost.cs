// Plays the part of the native CLR profiler that loads the agent into a monitored process, and no
// more: it tells the agent where the profiler library lies (the agent's install folder is two levels
// above it), touches the agent the way the first rewritten method does, and waits for the session.
using aries.net;

namespace ProfilerHost
{
	public static class Program
	{
		const int RTLD_NOW = 2, RTLD_GLOBAL = 0x100;

		[System.Runtime.InteropServices.DllImport("libdl.so.2")]
		static extern IntPtr dlopen(string file, int mode);

		/// <summary>Load for the performance figures: every core spins, and memory is held, for a while.</summary>
		static void Busy(int milliseconds)
		{
			var held = new List<byte[]>();
			for (int i = 0; i < 200; i++)
				held.Add(new byte[1024 * 1024]);
			var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
			Parallel.For(0, Environment.ProcessorCount, _ =>
			{
				double x = 0;
				while (DateTime.UtcNow < until)
					x += Math.Sqrt(x + 1);
			});
			Console.WriteLine($"busy: held {held.Count} MB");
		}

		public static int Main(string[] args)
		{
			string profiler = Environment.GetEnvironmentVariable("CORECLR_PROFILER_PATH_64");
			if (string.IsNullOrEmpty(profiler))
			{
				profiler = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin", "libAriesProfiler64.so");
				Environment.SetEnvironmentVariable("CORECLR_PROFILER_PATH_64", profiler);
			}
			// The runtime loads the profiler library before any managed code runs; the agent's calls
			// into it then find it loaded.
			if (dlopen(profiler, RTLD_NOW | RTLD_GLOBAL) == IntPtr.Zero)
				Console.WriteLine("profiler library not loaded: " + profiler);
			Console.WriteLine("profiler: " + profiler);
			Console.WriteLine("config: " + Environment.GetEnvironmentVariable("ARIES_CONFIG"));

			NetManager.Initialize();
			// ProfilerHost [seconds to stay after the work] [seconds to wait for the session] [work ...]
			int wait = args.Length > 1 ? int.Parse(args[1]) : 30;
			bool opened = NetManager.WaitForSession(wait * 1000);
			Console.WriteLine(opened ? "session opened" : "no session");
			var job = new Job();
			Microsoft.AspNetCore.Hosting.IWebHost web = null;
			foreach (string work in args.Skip(2))
			{
				switch (work)
				{
					case "job":
						Console.WriteLine("job: " + job.Run(3));
						Console.WriteLine("job: " + job.Run(2));
						break;
					case "sql":
						Console.WriteLine("orders read: " + job.Orders());
						break;
					case "httpcancel":
						job.CancelledCall();
						break;
					case "sqlcancel":
						job.CancelledQuery();
						break;
					case "calls":
						job.Calls();
						break;
					case "busy":
						Busy(4000);
						break;
					case "web":
						int port = int.Parse(Environment.GetEnvironmentVariable("ARIES_EXAMPLE_WEB_PORT") ?? "5080");
						web = web ?? WebApp.Start(port);
						WebApp.Requests(port);
						break;
					case "longjob":
						// A transaction that runs as long as the process stays.
						LongJob.Start(int.Parse(args[0]));
						break;
					case "pause":
						Thread.Sleep(3000);
						break;
					case "batch":
						job.Batch(3);
						break;
					case "notes":
						job.Notes();
						break;
					case "fail":
						try
						{
							job.Fail();
						}
						catch (InvalidOperationException e)
						{
							Console.WriteLine("failed: " + e.Message);
						}
						break;
				}
			}
			// Stays as long as a monitored process would, answering the server, when asked to.
			if (args.Length > 0)
				Thread.Sleep(int.Parse(args[0]) * 1000);
			return opened ? 0 : 1;
		}
	}
}
