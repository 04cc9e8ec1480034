using System.Diagnostics;
using System.Xml;
using aries;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace ProfilerHost
{
	/// <summary>
	/// Work that the agent records as messages: log4net calls, diagnostics Trace output, an XML
	/// document loaded, a child process started, tasks run and delayed; each framework call hooked as
	/// the profiler rewrites it.
	/// </summary>
	public class Messages
	{
		/// <summary>
		/// log4net is configured once, the first time Messages is used.
		/// </summary>
		static readonly ILog Log = CreateLog();

		static ILog CreateLog()
		{
			var appender = new ConsoleAppender { Layout = new PatternLayout("log4net %level %message%newline") };
			appender.ActivateOptions();
			BasicConfigurator.Configure(appender);
			return LogManager.GetLogger(typeof(Messages));
		}

		public void Logging()
		{
			Hooked.Call((ref bool e) => Interception.log4netInfo2000_Preprocess(Log, ref e, "order accepted"),
				(c, ex) => Interception.log4netInfo2000_Postprocess(Log, c, ex), () => Log.Info("order accepted"));
			var failure = new InvalidOperationException("stock is empty");
			Hooked.Call((ref bool e) => Interception.log4netErrorWithException2000_Preprocess(Log, ref e, "order rejected", failure),
				(c, ex) => Interception.log4netErrorWithException2000_Postprocess(Log, c, ex), () => Log.Error("order rejected", failure));
			// Trace.WriteLine is static, so the hooks receive no instance.
			Hooked.Call((ref bool e) => Interception.TraceInternalWriteLineString2000_Preprocess(null, ref e, "trace: order shipped"),
				(c, ex) => Interception.TraceInternalWriteLineString2000_Postprocess(null, c, ex), () => Trace.WriteLine("trace: order shipped"));
		}

		public void Xml()
		{
			var document = new XmlDocument();
			string xml = "<order id=\"1\"><item qty=\"3\">book</item></order>";
			Hooked.Call((ref bool e) => Interception.SystemXmlXmlDocumentLoadXml2000_Preprocess(document, ref e, xml),
				(c, ex) => Interception.SystemXmlXmlDocumentLoadXml2000_Postprocess(document, c, ex), () => document.LoadXml(xml));
		}

		public void ChildProcess()
		{
			// Reading StandardOutput needs the redirection. Without a uname program to start,
			// Start throws, and the exception reaches the Postprocess hook and then the caller.
			var process = new Process { StartInfo = new ProcessStartInfo("uname", "-s") { UseShellExecute = false, RedirectStandardOutput = true } };
			bool started = Hooked.Call((ref bool e) => Interception.StartWithCreateProcess4000_Preprocess(process, ref e, process.StartInfo),
				(c, ex, r) => Interception.StartWithCreateProcess4000_Postprocess(process, c, ex, r), process.Start);
			if (started)
			{
				// The output is read to the end before waiting, so a full pipe cannot hold up the
				// child.
				Console.WriteLine("child process: " + process.StandardOutput.ReadToEnd().Trim());
				process.WaitForExit();
			}
		}

		public void Tasks()
		{
			// These hooks run on a thread-pool thread, not on the caller's thread.
			Task work = Task.Run(() =>
				Hooked.Call((ref bool e) => Interception.TaskInnerInvoke1000_Preprocess(null, ref e),
					(c, ex) => Interception.TaskInnerInvoke1000_Postprocess(null, c, ex), () => Thread.Sleep(20)));
			work.Wait();
			// The hooks receive the task before it completes, and the wait happens afterwards.
			Task delay = Hooked.Call((ref bool e) => Interception.TaskDelay1000_Preprocess(null, ref e, 30, CancellationToken.None),
				(c, ex, r) => Interception.TaskDelay1000_Postprocess(null, c, ex, r), () => Task.Delay(30));
			delay.Wait();
		}
	}
}
