namespace aries.runtime
{
	/// <summary>Reads a driver pool's settings into the DBCObject when the pool is first seen.</summary>
	public delegate void PoolInitializeCountFunc(DBCObject dbcObject, object context);

	/// <summary>Reads a driver pool's current size and the connections in use.</summary>
	public delegate void PoolCurrentCountFunc(DBCObject dbcObject, object context, out int maxCount, out int usedCount);
}
