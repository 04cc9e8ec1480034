using aries;

namespace ProfilerHost
{
	/// <summary>
	/// A unit of work whose methods call the agent's hooks at their start and end, as the profiler
	/// rewrites them: Preprocess gets this and the arguments, Postprocess the context, the exception
	/// and the return value.
	/// </summary>
	public class Job
	{
		const int TxServer = (int)MethodProfileType.MPT_TxServer;
		const int MethodParameter = (int)MethodProfileType.MPT_MethodParameter;
		const int MethodReturn = (int)MethodProfileType.MPT_MethodReturn;

		/// <summary>A method-defined transaction: one call is one transaction.</summary>
		public int Run(int steps)
		{
			object context = Interception.Profile_Preprocess(this, "ProfilerHost.Job.Run(System.Int32)System.Int32", TxServer, 0, new object[] { steps });
			Exception error = null;
			int result = 0;
			try
			{
				for (int i = 1; i <= steps; i++)
					result += Step(i);
				return result;
			}
			catch (Exception e)
			{
				error = e;
				throw;
			}
			finally
			{
				Interception.Profile_Postprocess(context, error, result);
			}
		}

		/// <summary>A profiled method: its parameter and its return value are recorded.</summary>
		public int Step(int n)
		{
			object context = Interception.Profile_Preprocess(this, "ProfilerHost.Job.Step(System.Int32)System.Int32|txm=a", MethodParameter | MethodReturn, 0, new object[] { n });
			Exception error = null;
			int result = 0;
			try
			{
				Thread.Sleep(10);
				result = n * n;
				return result;
			}
			catch (Exception e)
			{
				error = e;
				throw;
			}
			finally
			{
				Interception.Profile_Postprocess(context, error, result);
			}
		}
	}
}
