using System;
using aries.core;
using aries.runtime;

namespace aries.extension
{
	/// <summary>
	/// Connection pool figures of the managed Oracle driver (Oracle.ManagedDataAccess).
	/// </summary>
	public static class OracleManagedHelper
	{
		const string ManagedDriverAssemblyName = "Oracle.ManagedDataAccess";

		/// <summary>
		/// Reads the Oracle pools the agent has registered with DBCManager whose pool object belongs
		/// to the managed driver: pools is their number and connections the connections they hold.
		/// Returns false, with both 0, when no such pool is registered or the pools cannot be read.
		/// </summary>
		public static bool GetPoolInfo(out int pools, out int connections)
		{
			pools = 0;
			connections = 0;
			try
			{
				DBCManager.getPoolCount(IsManagedOraclePool, out pools, out connections);
			}
			catch (Exception)
			{
				pools = 0;
				connections = 0;
				return false;
			}
			return pools > 0;
		}

		static bool IsManagedOraclePool(DBCObject dbcObject, object pool)
		{
			if (dbcObject.DatabaseType != DatabaseProviderDef.ORACLE && dbcObject.DatabaseType != DatabaseProviderDef.ORACLEManaged)
			{
				return false;
			}
			return string.Equals(pool.GetType().Assembly.GetName().Name, ManagedDriverAssemblyName, StringComparison.Ordinal);
		}
	}
}
