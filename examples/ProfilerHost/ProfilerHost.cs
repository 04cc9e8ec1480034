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
			// ProfilerHost [seconds to stay after the session opened] [seconds to wait for it]
			int wait = args.Length > 1 ? int.Parse(args[1]) : 30;
			bool opened = NetManager.WaitForSession(wait * 1000);
			Console.WriteLine(opened ? "session opened" : "no session");
			if (opened)
			{
				var job = new Job();
				Console.WriteLine("job: " + job.Run(3));
				Console.WriteLine("job: " + job.Run(2));
				// "longjob": a transaction that runs as long as the process stays.
				if (args.Contains("longjob")) LongJob.Start(int.Parse(args[0]));
			}
			// Stays as long as a monitored process would, answering the server, when asked to.
			if (args.Length > 0)
				Thread.Sleep(int.Parse(args[0]) * 1000);
			return opened ? 0 : 1;
		}
	}
}
