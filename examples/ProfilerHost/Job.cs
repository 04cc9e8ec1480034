using aries;

namespace ProfilerHost
{
	/// <summary>
	/// Units of work whose methods call the agent's hooks at their start and end, as the profiler
	/// rewrites them: Preprocess gets this and the arguments, Postprocess the context, the exception
	/// and the return value. Each public method is a method-defined transaction.
	/// </summary>
	public class Job
	{
		const int TxServer = (int)MethodProfileType.MPT_TxServer;
		const int MethodParameter = (int)MethodProfileType.MPT_MethodParameter;
		const int MethodReturn = (int)MethodProfileType.MPT_MethodReturn;

		T Transaction<T>(string signature, object[] args, Func<T> body)
		{
			return Hooked.Call((ref bool e) => Interception.Profile_Preprocess(this, signature, TxServer, 0, args),
				(c, ex, r) => Interception.Profile_Postprocess(c, ex, r), body);
		}

		public int Run(int steps)
		{
			return Transaction("ProfilerHost.Job.Run(System.Int32)System.Int32", new object[] { steps }, () =>
			{
				int result = 0;
				for (int i = 1; i <= steps; i++)
					result += Step(i);
				return result;
			});
		}

		/// <summary>A profiled method: its parameter and its return value are recorded.</summary>
		public int Step(int n)
		{
			return Hooked.Call((ref bool e) => Interception.Profile_Preprocess(this, "ProfilerHost.Job.Step(System.Int32)System.Int32|txm=a", MethodParameter | MethodReturn, 0, new object[] { n }),
				(c, ex, r) => Interception.Profile_Postprocess(c, ex, r), () =>
				{
					Thread.Sleep(10);
					return n * n;
				});
		}

		/// <summary>SQL on both databases in one transaction.</summary>
		public int Orders()
		{
			var database = new Database();
			return Transaction("ProfilerHost.Job.Orders()System.Int32", new object[0], () => database.Postgres() + database.MariaDb());
		}

		/// <summary>Outgoing HTTP, SMTP and DNS calls in one transaction.</summary>
		public int Calls()
		{
			var outgoing = new Outgoing();
			return Transaction("ProfilerHost.Job.Calls()System.Int32", new object[0], () =>
			{
				outgoing.Http();
				outgoing.Mail();
				outgoing.Dns();
				return 3;
			});
		}

		/// <summary>An HttpClient request that ends cancelled, in one transaction.</summary>
		public int CancelledCall()
		{
			return Transaction("ProfilerHost.Job.CancelledCall()System.Int32", new object[0], () =>
			{
				new Outgoing().HttpCancelled();
				return 1;
			});
		}

		/// <summary>An async reader query that ends cancelled, in one transaction.</summary>
		public int CancelledQuery()
		{
			return Transaction("ProfilerHost.Job.CancelledQuery()System.Int32", new object[0], () =>
			{
				var command = new Npgsql.NpgsqlCommand("select pg_sleep(10)", new Npgsql.NpgsqlConnection("Host=127.0.0.1;Username=aries;Database=aries"));
				var read = new TaskCompletionSource<System.Data.Common.DbDataReader>();
				Hooked.Call((ref bool e) => Interception.MicrosoftDataSqlClientExecuteReaderAsync2000_Preprocess(command, ref e, System.Data.CommandBehavior.Default, CancellationToken.None),
					(c, ex, r) => Interception.MicrosoftDataSqlClientExecuteReaderAsync2000_Postprocess(command, c, ex, r), () => read.Task);
				read.SetCanceled();
				return 1;
			});
		}

		/// <summary>Messages recorded in one transaction.</summary>
		public int Notes()
		{
			var messages = new Messages();
			return Transaction("ProfilerHost.Job.Notes()System.Int32", new object[0], () =>
			{
				messages.Logging();
				messages.Xml();
				messages.ChildProcess();
				messages.Tasks();
				return 4;
			});
		}

		/// <summary>
		/// A batch program's main work: its transaction is still open when the program exits, and
		/// the agent ends it as the process leaves.
		/// </summary>
		public void Batch(int exitCode)
		{
			Interception.Profile_Preprocess(this, "ProfilerHost.Job.Batch(System.Int32)System.Void", TxServer, 0, new object[] { exitCode });
			Step(1);
			Step(2);
			Environment.Exit(exitCode);
		}

		/// <summary>A transaction that fails: its exception is recorded as its error.</summary>
		public int Fail()
		{
			return Transaction<int>("ProfilerHost.Job.Fail()System.Int32", new object[0], () => throw new InvalidOperationException("payment declined"));
		}
	}
}
