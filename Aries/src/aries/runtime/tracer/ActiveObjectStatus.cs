using aries.core;

namespace aries.runtime.tracer
{
	/// <summary>
	/// What a transaction is doing now (ActiveObject.status), shown in the active service list.
	/// </summary>
	public static class ActiveObjectStatus
	{
		public const int CG_SERVICE = ActiveServiceStatusCodeDef.RUN;
		public const int PROFILER_CONN_OPEN = ActiveServiceStatusCodeDef.SQL_CONNECTING;
		public const int PROFILER_DB_QUERY = ActiveServiceStatusCodeDef.SQL_EXECUTING;
		public const int PROFILER_DATA_READING = ActiveServiceStatusCodeDef.SQL_RS_OPEN;
	}
}
