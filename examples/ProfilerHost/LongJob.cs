using aries;
using aries.runtime.tracer;

namespace ProfilerHost
{
	/// <summary>
	/// A method-defined transaction that keeps running, one profiled step after another, so that the
	/// server's commands on running transactions find it. It prints the transaction's thread key and
	/// id, the values the server addresses it by.
	/// </summary>
	public class LongJob
	{
		const int TxServer = (int)MethodProfileType.MPT_TxServer;

		public static void Start(int seconds)
		{
			new Thread(() => new LongJob().Run(seconds)) { IsBackground = true, Name = "LongJob" }.Start();
		}

		public void Run(int seconds)
		{
			object context = Interception.Profile_Preprocess(this, "ProfilerHost.LongJob.Run(System.Int32)System.Void", TxServer, 0, new object[] { seconds });
			ActiveObject transaction = (context as MethodProfileContext)?.activeObject;
			if (transaction != null)
				Console.WriteLine($"long job: thread={transaction.ContextId} txid={transaction.TxID}");
			var job = new Job();
			var until = DateTime.Now.AddSeconds(seconds);
			for (int i = 1; DateTime.Now < until; i++)
				job.Step(i);
			Interception.Profile_Postprocess(context, null, null);
		}
	}
}
