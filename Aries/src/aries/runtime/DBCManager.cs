/*
 * Counts database connections for reporting. It keeps two bounded queues keyed by GetHashCode: one
 * for registered pool objects with their count delegates, and one for non-pooled connections held
 * through weak references. Because entries are keyed by hash code, two objects with the same hash
 * share one entry. getConnectionCount adds the pool counts, the non-pool counts, a global
 * interlocked counter and the interception counters into a caller-supplied array. While counting,
 * it prunes entries whose target has been collected.
 */
using System;

using aries.util;
using aries.core;

namespace aries.runtime
{
    class DBCManager
    {
        static readonly IntKeyHashedBoundQueue _pools;
        static readonly IntKeyHashedBoundQueue _nonPools;
        // Static interlocked value for overall connection count.
        static int _globalConnectionCount = 0;

        static DBCManager()
        {
            try
            {
                _pools = new IntKeyHashedBoundQueue("dbcpools", 1000);
                _nonPools = new IntKeyHashedBoundQueue("nondbcpools", 1000);
            }
            catch (Exception exc)
            {
                aries.Base.LogImpl.TraceOutput("DBCManager cctor: " + exc);
            }
        }

        /// <summary>
        /// connectionState needs at least two slots, with index 0 for total and index 1 for active.
        /// Values are added to what is already there. For example, pools reporting 10 total and 4
        /// in use, 2 non-pooled, a global count of 1 and interception counts of 3 active and 5 free
        /// give 21 and 9.
        /// </summary>
        public static void getConnectionCount(int[] connectionState)
        {
            GetCountFromPool(connectionState);
            GetCountFromNonPool(connectionState);
            connectionState[0] += _globalConnectionCount;
            try
            {
                int dbActiveCount = InterceptionIndirect._dbActiveConnectionCounter;
                int totalConnections = dbActiveCount + InterceptionIndirect._dbFreeConnectionCounter;
                connectionState[0] += totalConnections;
                connectionState[1] += dbActiveCount;
            }
            catch
            {
            }
        }

        static void GetCountFromNonPool(int[] connectionState)
        {
            try
            {
                // Keys are collected first and removed after the walk, so the linked entries are
                // not changed while they are being traversed.
                IntStack removeCandidate = new IntStack();
                int nonPoolCount = 0;
                lock (_nonPools)
                {
                    for (IntKeyHashedBoundQueue.Entry e = _nonPools.First;
                         e != null; e = e.link_next)
                    {
                        DBCObject dbc = (DBCObject)e.value_Renamed;
                        if (dbc == null || dbc.ConnectionRef.Target == null)
                        {
                            removeCandidate.push(e.key);
                        }
                    }

                    while (removeCandidate.size() > 0)
                    {
                        _nonPools.remove(removeCandidate.pop());
                    }
                    nonPoolCount = _nonPools.size();
                }
                connectionState[0] += nonPoolCount;
                // Every live non-pooled connection is counted as both existing and active.
                connectionState[1] += nonPoolCount;
                SelfRtMon.WriteDiagLog("Non-PoolConnection", String.Format("# of non-pooled connections: {0}, active: {1}", nonPoolCount, nonPoolCount));
            }
            catch
            {
            }
        }

        /// <summary>
        /// If the hash is already registered, the first object keeps the slot and this call does
        /// nothing.
        /// </summary>
        public static void increaseNonPoolConnectionCount(object dbConnection)
        {
            int hash = dbConnection.GetHashCode();
            lock (_nonPools)
            {
                DBCObject dbcObject = (DBCObject)_nonPools.get_Renamed(hash);
                if (dbcObject != null)
                {
                    return;
                }

                dbcObject = new DBCObject();
                // The weak reference lets a connection be collected, and the next count then
                // prunes its entry.
                dbcObject.ConnectionRef = new WeakReference(dbConnection);
                _nonPools.put(hash, dbcObject);
            }
        }

        public static void decreaseNonPoolConnectionCount(object dbConnection)
        {
            int hash = dbConnection.GetHashCode();
            lock (_nonPools)
            {
                _nonPools.remove(hash);
            }
        }

        /// <summary>
        /// A null pool updates the global counter. Otherwise only the registered pool's active
        /// count changes. If the lock is not acquired within one second, or the pool is not
        /// registered, the update is skipped.
        /// </summary>
        public static void updateConnectionInPool(object poolObj, bool doIncrement)
        {
            if (poolObj == null)
            {
                // Global connection count has been updated
                if (doIncrement)
                    System.Threading.Interlocked.Increment(ref _globalConnectionCount);
                else
                    System.Threading.Interlocked.Decrement(ref _globalConnectionCount);
            }
            else
            {
                // Pool-level count updates
                DBCObject dbcObject = null;
                try
                {
                    int poolHashcode = poolObj.GetHashCode();
                    if (System.Threading.Monitor.TryEnter(_pools, 1000))
                    {
                        try
                        {
                            dbcObject = (DBCObject)_pools.get_Renamed(poolHashcode);
                        }
                        finally
                        {
                            System.Threading.Monitor.Exit(_pools);
                        }
                    }
                }
                catch
                {
                }
                if (dbcObject != null)
                {
                    dbcObject.IncrementActiveConnection(doIncrement);
                    // A decrement below zero is reset to 0.
                    if (dbcObject.ActiveConnection < 0)
                    {
                        dbcObject.ActiveConnection = 0;
                    }
                }
            }
        }

        public static void updatePoolingConnectionInPool(object poolObj, int step)
        {
            int poolHashcode = poolObj.GetHashCode();
            DBCObject dbcObject = null;
            lock (_pools)
            {
                dbcObject = (DBCObject)_pools.get_Renamed(poolHashcode);
            }
        }

        /// <summary>
        /// The first registration for a hash wins. The initializer delegate runs while the lock is
        /// held. Any exception, including one from a delegate, is swallowed and leaves the pool
        /// unregistered.
        /// </summary>
        public static void increasePool(object poolObj, DatabaseProviderDef dbType, PoolInitializeCountFunc initializeConutFunc, PoolCurrentCountFunc getCurrentCountFunc)
        {
            try
            {
                int poolHashcode = poolObj.GetHashCode();
                lock (_pools)
                {
                    DBCObject dbcObject = (DBCObject)_pools.get_Renamed(poolHashcode);

                    if (dbcObject != null)
                    {
                        return;
                    }

                    dbcObject = new DBCObject();
                    dbcObject.DatabaseType = dbType;
                    initializeConutFunc(dbcObject, poolObj);
                    // The second argument asks the weak reference to track resurrection.
                    dbcObject.ConnectionRef = new WeakReference(poolObj, true);
                    dbcObject.GetCurrentFunc = getCurrentCountFunc;
                    _pools.put(poolHashcode, dbcObject);
                }
            }
            catch
            {
            }
        }

        public static void decreasePool(object poolObj)
        {
            try
            {
                int poolHashcode = poolObj.GetHashCode();
                lock (_pools)
                {
                    _pools.remove(poolHashcode);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes every pool of the given provider type, together with any entry whose pool has
        /// been collected.
        /// </summary>
        internal static void removeAllPoolsByProviderType(DatabaseProviderDef providerType)
        {
            try
            {
                lock (_pools)
                {
                    IntStack removeCandidate = new IntStack();
                    for (IntKeyHashedBoundQueue.Entry e = _pools.First;
                         e != null; e = e.link_next)
                    {
                        DBCObject dbc = (DBCObject)e.value_Renamed;
                        // This will not happen, but defensive programming is considered since this is thread critical.
                        if (dbc == null || dbc.ConnectionRef.Target == null)
                        {
                            removeCandidate.push(e.key);
                        }
                        else if (dbc.DatabaseType == providerType)
                        {
                            removeCandidate.push(e.key);
                        }
                    }
                    while (removeCandidate.size() > 0)
                    {
                        _pools.remove(removeCandidate.pop());
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Counts the live registered pools that match and the connections they hold, read
        /// through each pool's count delegate as GetCountFromPool does. A reading with more in use
        /// than the total falls back to the pool's last good total.
        /// </summary>
        internal static void getPoolCount(Func<DBCObject, object, bool> match, out int poolCount, out int connectionCount)
        {
            poolCount = 0;
            connectionCount = 0;
            lock (_pools)
            {
                for (IntKeyHashedBoundQueue.Entry e = _pools.First;
                     e != null; e = e.link_next)
                {
                    DBCObject dbc = (DBCObject)e.value_Renamed;
                    object pool = (dbc == null) ? null : dbc.ConnectionRef.Target;
                    if (pool == null || !match(dbc, pool))
                    {
                        continue;
                    }
                    poolCount++;
                    if (dbc.GetCurrentFunc != null)
                    {
                        int totalCountForPool;
                        int totalUseForPool;
                        dbc.GetCurrentFunc(dbc, pool, out totalCountForPool, out totalUseForPool);
                        // For example, a reading of 8 total and 10 in use adds the stored
                        // TotalCountForPool instead, which is 0 if no consistent reading was ever
                        // stored. This method neither prunes entries nor updates the stored
                        // totals, and a delegate's exception reaches the caller.
                        connectionCount += (totalCountForPool >= totalUseForPool) ? totalCountForPool : dbc.TotalCountForPool;
                    }
                }
            }
        }

        static void GetCountFromPool(int[] connectionState)
        {
            try
            {
                int connectionCount = 0;
                int busyConnectionCount = 0;
                lock (_pools)
                {
                    IntStack removeCandidate = new IntStack();
                    for (IntKeyHashedBoundQueue.Entry e = _pools.First;
                         e != null; e = e.link_next)
                    {
                        DBCObject dbc = (DBCObject)e.value_Renamed;
                        // This will not happen, but defensive programming is considered since this is thread critical.
                        if (dbc == null || dbc.ConnectionRef.Target == null)
                        {
                            removeCandidate.push(e.key);
                        }
                        else if (dbc.GetCurrentFunc != null)
                        {
                            int totalCountForPool;
                            int totalUseForPool;
                            dbc.GetCurrentFunc(dbc, dbc.ConnectionRef.Target, out totalCountForPool, out totalUseForPool);
                            // Only a reading with the total at least equal to the in-use count is
                            // stored and counted. A reading of 8 total and 10 in use adds nothing
                            // here, unlike getPoolCount.
                            if (totalCountForPool >= totalUseForPool)
                            {
                                dbc.TotalCountForPool = totalCountForPool;
                                dbc.TotalUseForPool = totalUseForPool;
                                connectionCount += totalCountForPool;
                                busyConnectionCount += totalUseForPool;
                            }
                        }
                    }
                    while (removeCandidate.size() > 0)
                    {
                        _pools.remove(removeCandidate.pop());
                    }
                }
                connectionState[0] += connectionCount;
                connectionState[1] += busyConnectionCount;

                SelfRtMon.WriteDiagLog("PoolConnection", String.Format("# of pooled connections: total: {0}, active: {1}", connectionCount, busyConnectionCount));
            }
            catch
            {
            }
        }
    }
}
