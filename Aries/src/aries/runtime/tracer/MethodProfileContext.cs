using aries.runtime.tracer.impl;

namespace aries.runtime.tracer
{
	/// <summary>
	/// What Profile_Preprocess started for one profiled call, handed back to Profile_Postprocess.
	/// </summary>
	public class MethodProfileContext
	{
		/// <summary>The MethodProfileType bits the profiler passed for the method.</summary>
		public int profileType;

		/// <summary>The transaction the call runs in, or null outside a transaction.</summary>
		public ActiveObject activeObject;

		/// <summary>Method profile entry, when the call is profiled as a method.</summary>
		public ProfileMethodImpl.Stat methodState;

		/// <summary>External call entry, when the call is profiled as an outgoing call.</summary>
		public object txClientState;

		/// <summary>The transaction the call started itself, ended with the call.</summary>
		public ProfileServiceImpl.AsyncNonHttpContext AsyncServerContext;
	}

	/// <summary>
	/// Which message producer is running, so its own messages are not recorded inside it.
	/// </summary>
	public enum ProfileMessageContext
	{
		None,
		LoadXmlReader,
	}

	/// <summary>Per-data-reader counters kept in ActiveObject.Expando.</summary>
	public enum ExpandoEnumKey
	{
		SQL_RS_OPENTIME,
		SQL_RS_FETCH_COUNT,
		SQL_RS_EOF,
		SQL_CONNECTION_POOLED,
	}

	/// <summary>Connection kinds counted open per transaction, for leak warnings.</summary>
	public enum ConnectionEnumKey
	{
		SQL,
		Complus,
		WCF,
	}
}
