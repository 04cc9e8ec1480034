/*
 * Holds the tracking record for one pool or one non-pooled connection. It keeps the provider type,
 * an interlocked active-connection counter, the last consistent total and in-use counts, a weak
 * reference to the tracked object, and that object's connection string captured when the reference
 * is set. It also holds per-object reflection caches and the delegate that reads current pool
 * counts.
 */
using System;

namespace aries.runtime
{
    public class DBCObject
    {
        aries.core.DatabaseProviderDef _dbType;
        int _activeConnection;
        int _totalCountForPool;
        int _totalUseForPool;

        string _connectionString;

        public aries.core.DatabaseProviderDef DatabaseType
        {
            get { return _dbType; }
            set { _dbType = value; }
        }

        public int ActiveConnection
        {
            get { return _activeConnection; }
            set { _activeConnection = value; }
        }

        /// <summary>
        /// Uses interlocked operations because the counter is changed from many threads without the
        /// manager's lock.
        /// </summary>
        internal void IncrementActiveConnection(bool doIncrement)
        {
            if (doIncrement)
                System.Threading.Interlocked.Increment(ref _activeConnection);
            else
                System.Threading.Interlocked.Decrement(ref _activeConnection);
        }

        public int TotalCountForPool
        {
            get { return _totalCountForPool; }
            set { _totalCountForPool = value; }
        }

        public int TotalUseForPool
        {
            get { return _totalUseForPool; }
            set { _totalUseForPool = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            private set { _connectionString = value; }
        }

        WeakReference _connRef;

        public WeakReference ConnectionRef
        {
            get { return _connRef; }
            // The value must not be null. The connection string is copied only when the target is
            // an IDbConnection; otherwise it keeps its earlier value.
            set
            {
                _connRef = value;
                System.Data.IDbConnection connection = value.Target as System.Data.IDbConnection;
                if (connection != null)
                {
                    ConnectionString = connection.ConnectionString;
                }
            }
        }

        /// <summary>
        /// Each record starts with its own empty caches, and nothing in this class fills them.
        /// </summary>
        System.Collections.Generic.Dictionary<string, System.Reflection.FieldInfo> _customFieldInfo = new System.Collections.Generic.Dictionary<string, System.Reflection.FieldInfo>();

        public System.Collections.Generic.Dictionary<string, System.Reflection.FieldInfo> CustomFieldInfo
        {
            get { return _customFieldInfo; }
        }

        System.Collections.Generic.Dictionary<string, System.Reflection.PropertyInfo> _customPropertyInfo = new System.Collections.Generic.Dictionary<string, System.Reflection.PropertyInfo>();

        public System.Collections.Generic.Dictionary<string, System.Reflection.PropertyInfo> CustomPropertyInfo
        {
            get { return _customPropertyInfo; }
        }

        System.Collections.Generic.Dictionary<string, System.Reflection.MethodInfo> _customMethodInfo = new System.Collections.Generic.Dictionary<string, System.Reflection.MethodInfo>();

        public System.Collections.Generic.Dictionary<string, System.Reflection.MethodInfo> CustomMethodInfo
        {
            get { return _customMethodInfo; }
        }

        PoolCurrentCountFunc _getCurrentFunc;

        public PoolCurrentCountFunc GetCurrentFunc
        {
            get { return _getCurrentFunc; }
            set { _getCurrentFunc = value; }
        }
    }
}
