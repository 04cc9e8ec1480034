namespace ProfilerHost
{
	/// <summary>
	/// The shape of a method the profiler rewrote: the Preprocess hook before the body, the
	/// Postprocess hook after it with the context, the exception and the return value.
	/// </summary>
	internal static class Hooked
	{
		internal delegate object Pre(ref bool endProcess);

		internal static T Call<T>(Pre pre, Action<object, Exception, T> post, Func<T> body)
		{
			bool endProcess = false;
			object context = pre(ref endProcess);
			Exception error = null;
			T result = default;
			try
			{
				result = body();
				return result;
			}
			catch (Exception e)
			{
				error = e;
				throw;
			}
			finally
			{
				post(context, error, result);
			}
		}

		internal static void Call(Pre pre, Action<object, Exception> post, Action body)
		{
			Call<int>(pre, (c, e, r) => post(c, e), () => { body(); return 0; });
		}
	}
}
