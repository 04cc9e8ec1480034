/*
 * Pairs of Preprocess and Postprocess methods bracket ADO.NET provider calls for SQL Server, SQL
 * CE, OLE DB, ODBC and Oracle. A Preprocess method looks up the current ActiveObject and opens a
 * query or connection record through ProfileSQLImpl, returning that record. The matching
 * Postprocess closes the record given as objContext, passing the exception and, for readers, the
 * returned reader. Data reader methods report row reads, result-set switches and closes.
 * Connection-pool methods adjust DBCManager counts only while ConfValue.s_enable_db_pool_trace is
 * true. Async methods defer the closing call to a continuation on the returned Task.
 */
using System;
using System.Web;
using aries.lang.profile;
using aries.control;
using aries.core;
using aries.runtime.tracer;
using aries.runtime.tracer.impl;
using aries.runtime;
using aries.extension;

namespace aries
{
    public partial class Interception
    {
        /// <summary>
        /// Fetches the ActiveObject through a TrackerEventCallback delegate and opens a query
        /// record tagged MicrosoftSql; whatever queryStart returns is this method's result. Unlike
        /// the async variants, no try/catch surrounds the lookup, so an exception here propagates
        /// to the caller.
        /// </summary>
        public static object MssqlExecuteNonQuery2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            // Assigning the method group to the delegate and invoking it is the same as calling
            // GetActiveObjectInstance directly, as the reader methods do.
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();

            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.MicrosoftSql, thisObject);
        }

        /// <summary>
        /// Closes the record passed as objContext. The 'as' cast turns an exception value that is
        /// not an Exception into null. The int row count in result is not forwarded.
        /// </summary>
        public static void MssqlExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int result)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
        }

        /// <summary>
        /// Identical to the ExecuteNonQuery preprocess because no command kind is passed to
        /// queryStart; the Postprocess supplies it as QueryType.ExecuteScalar.
        /// </summary>
        public static object MssqlExecuteScalar2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();

            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.MicrosoftSql, thisObject);

        }

        /// <summary>
        /// The scalar value in result is dropped; only the exception and QueryType.ExecuteScalar
        /// reach queryEnd.
        /// </summary>
        public static void MssqlExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object result)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
        }

        /// <summary>
        /// behavior and method are not read; the record is opened exactly as for the other SQL
        /// Server commands.
        /// </summary>
        public static object MssqlExecuteReader2000_Preprocess(object thisObject, ref bool bEndProcess, System.Data.CommandBehavior behavior, string method)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.MicrosoftSql, thisObject);
        }

        /// <summary>
        /// Unlike the non-query and scalar methods, hands returnValue, the object the command
        /// returned, to queryEnd as an extra argument.
        /// </summary>
        public static void MssqlExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }

        /// <summary>
        /// SQL CE commands are tagged DataProviderType.Unknown rather than MicrosoftSql; otherwise
        /// the flow matches the SQL Server methods.
        /// </summary>
        public static object SqlCeExecuteNonQuery2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
        }
       

        public static void SqlCeExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int result)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
        }

        public static object SqlCeExecuteScalar2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
        }

        public static void SqlCeExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object result)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
        }

        public static object SqlCeExecuteReader2000_Preprocess(object thisObject, ref bool bEndProcess, System.Data.CommandBehavior behavior)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
        }

        /// <summary>
        /// Forwards returnValue to queryEnd, as the SQL Server reader method does.
        /// </summary>
        public static void SqlCeExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }

        /// <summary>
        /// Returns null because a row read needs no opening record; its Postprocess reports the
        /// outcome directly.
        /// </summary>
        public static object SqlReaderRead2000_Preprocess (object thisObject, ref bool bEndProcess)
        {
            return null;
        } 

        /// <summary>
        /// Reports each Read outcome through rsNextRead. The exception argument is not used; null
        /// is passed in its place.
        /// </summary>
        public static void SqlReaderRead2000_Postprocess(object thisObject, object objContext, object exception, bool returnValue)
        {
            ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
            ProfileSQLImpl.rsNextRead(o, thisObject, null, returnValue);           
        }

        /// <summary>
        /// Nothing is opened before a close; the work happens in SqlReaderClose2000_Postprocess.
        /// </summary>
        public static object SqlReaderClose2000_Preprocess (object thisObject, ref bool bEndProcess)
        {                        
            return null;
        }

        /// <summary>
        /// Clears the result-set state held for thisObject. Because this runs in Preprocess, the
        /// clear happens before the provider advances, even if NextResult then throws. Without an
        /// active object the call is skipped.
        /// </summary>
        public static object SqlReaderNextResult2000_Preprocess (object thisObject, ref bool bEndProcess)
        {            
            ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
            if (o == null)
            {
                return null;
            }

            ProfileSQLImpl.ClearResultSet(o, thisObject);

            return null;
        }

        /// <summary>
        /// Empty, since all NextResult handling happens before the call.
        /// </summary>
        public static void SqlReaderNextResult2000_Postprocess(object thisObject, object objContext, object exception, bool returnValue)
        {            
        }

        /// <summary>
        /// Ends result-set tracking for this reader through rsCloseEnd after the close; with no
        /// active object there is nothing to end.
        /// </summary>
        public static void SqlReaderClose2000_Postprocess(object thisObject, object objContext,  object exception)
        {            
            ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
            if (o == null)
            {
                return;
            }
            ProfileSQLImpl.rsCloseEnd(o, thisObject);
        }

        /// <summary>
        /// Opens a connection record for an OLE DB connection; the Postprocess completes it.
        /// </summary>
        public static object OleDbConnectionOpen2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.connOpenStart(activeObject, thisObject);
        }

        /// <summary>
        /// connOpenEnd is given processMssqlConnectionTopologyInfo as its callback, the same one
        /// used for ODBC and SqlConnection.OpenAsync, while Oracle connections use
        /// processOracleConnectionTopologyInfo.
        /// </summary>
        public static void OleDbConnectionOpen2000_Postprocess(object thisObject, object objContext, object exception)
        {
            ProfileSQLImpl.connOpenEnd(objContext, exception as Exception, processMssqlConnectionTopologyInfo);
        }

        public static object OleDbConnectionClose2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();

            return ProfileSQLImpl.connCloseStart(activeObject, thisObject);
        }

        /// <summary>
        /// The exception argument is not passed on; connCloseEnd receives only the record and the
        /// connection.
        /// </summary>
        public static void OleDbConnectionClose2000_Postprocess(object thisObject, object objContext, object exception)
        {
            ProfileSQLImpl.connCloseEnd(objContext, thisObject);
        }

        /// <summary>
        /// OLE DB commands, like SQL CE and ODBC ones, are tagged Unknown.
        /// </summary>
        public static object OledbExecuteNonQuery2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
        }

        public static void OledbExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int result)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
        }

        public static object OledbExecuteScalar2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();

            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
        }

        public static void OledbExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object result)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
        }

        public static object OledbExecuteReader2000_Preprocess(object thisObject, ref bool bEndProcess, System.Data.CommandBehavior behavior)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
        }

        public static void OledbExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }

        public static object OdbcConnectionOpen2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.connOpenStart(activeObject, thisObject);
        }

        /// <summary>
        /// ODBC opens are also completed with processMssqlConnectionTopologyInfo.
        /// </summary>
        public static void OdbcConnectionOpen2000_Postprocess(object thisObject, object objContext, object exception)
        {
            ProfileSQLImpl.connOpenEnd(objContext, exception as Exception, processMssqlConnectionTopologyInfo);
        }

        public static object OdbcConnectionClose2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();

            return ProfileSQLImpl.connCloseStart(activeObject, thisObject);
        }

        public static void OdbcConnectionClose2000_Postprocess(object thisObject, object objContext, object exception)
        {
            ProfileSQLImpl.connCloseEnd(objContext, thisObject);
        }

        /// <summary>
        /// A second SqlReaderClose2000_Preprocess overload that takes a bool; like the first, it
        /// does nothing and returns null.
        /// </summary>
        public static object SqlReaderClose2000_Preprocess(object thisObject, ref bool bEndProcess, bool arg1)
        {
            return null;
        }

        public static object OdbcExecuteNonQuery2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
        }

        public static void OdbcExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int result)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
        }

        public static object OdbcExecuteScalar2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
        }

        public static void OdbcExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object result)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
        }

        /// <summary>
        /// ODBC readers follow the same Unknown tagging and reader forwarding as OLE DB.
        /// </summary>
        public static object OdbcExecuteReader2000_Preprocess(object thisObject, ref bool bEndProcess, System.Data.CommandBehavior behavior)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
        }

        public static void OdbcExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }

        /// <summary>
        /// When pool tracing is on, registers the pool object with DBCManager under SystemData
        /// before startup runs, handing it SqlInitializeCountFunc and SqlGetCurrentCountFunc.
        /// Always returns null.
        /// </summary>
        public static object DbConnectionPoolStartup2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            if(ConfValue.s_enable_db_pool_trace == false)
            {
                return null;
            }
            DBCManager.increasePool(thisObject, DatabaseProviderDef.SystemData, SqlInitializeCountFunc, SqlGetCurrentCountFunc);
            return null;
        }

        /// <summary>
        /// Registration happened before startup, so a startup that throws is rolled back here by
        /// decreasePool. A successful startup leaves the pool registered until the shutdown
        /// Postprocess removes it.
        /// </summary>
        public static void DbConnectionPoolStartup2000_Postprocess(object thisObject, object objContext, object exception)
        {
            if (ConfValue.s_enable_db_pool_trace == false)
            {
                return;
            }
            if (exception != null)
            {
                DBCManager.decreasePool(thisObject);
            }
        }

        /// <summary>
        /// Looks up the non-public instance field _totalObjects on the runtime type of context and
        /// stores its FieldInfo under the key TotalField. If the type has no such field, null is
        /// stored. Any exception, including one from a null context, is swallowed and leaves the
        /// entry unset.
        /// </summary>
        private static void SqlInitializeCountFunc(DBCObject dbcObject, object context)
        {
            try
            {
                Type pool = context.GetType();
                System.Reflection.FieldInfo field = pool.GetField("_totalObjects", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                dbcObject.CustomFieldInfo["TotalField"] = field;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports maxCount from the cached _totalObjects field, read on
        /// dbcObject.ConnectionRef.Target, and usedCount from dbcObject.ActiveConnection. Both
        /// outputs start at zero and stay zero when SqlInitializeCountFunc stored nothing. Any
        /// failure leaves zero in each output not yet assigned. Example: a field holding 10 with
        /// ActiveConnection 3 yields maxCount 10 and usedCount 3.
        /// </summary>
        private static void SqlGetCurrentCountFunc(DBCObject dbcObject, object context, out int maxCount, out int usedCount)
        {
            maxCount = usedCount = 0;
            try
            {                
                System.Reflection.FieldInfo field;

                if (dbcObject.CustomFieldInfo.TryGetValue("TotalField", out field) == false)
                {
                    return;
                }

                // A stored null FieldInfo gives a null value, which leaves maxCount at zero.
                object totalObject = field != null ? field.GetValue(dbcObject.ConnectionRef.Target) : null;

                maxCount = 0;
                if (totalObject != null)
                    maxCount = (int)totalObject;
                usedCount = dbcObject.ActiveConnection;
            }
            catch 
            { 

            }
        }

        public static object DbConnectionPoolShutdown2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            return null;
        }

        /// <summary>
        /// Removes the pool from DBCManager after shutdown; exception is not checked, so this runs
        /// even when shutdown threw.
        /// </summary>
        public static void DbConnectionPoolShutdown2000_Postprocess(object thisObject, object objContext, object exception)
        {
            if (ConfValue.s_enable_db_pool_trace == false)
            {
                return;
            }
            DBCManager.decreasePool(thisObject);
        }

        /// <summary>
        /// The arguments are not read; all the work is in the Postprocess.
        /// </summary>
        public static object DbConnectionPoolTryGetConnection4000_Preprocess(object thisObject, ref bool bEndProcess, object owningObject, uint waitForMultipleObjectsTimeout, bool allowCreate, bool onlyOneCheckConnection, object oConnection, ref object connection)
        {
            return null;
        }

        /// <summary>
        /// Marks a connection as taken in the pool whenever the call did not throw. returnValue is
        /// not read.
        /// </summary>
        public static void DbConnectionPoolTryGetConnection4000_Postprocess(object thisObject, object objContext, object exception, bool returnValue)
        {
            if (ConfValue.s_enable_db_pool_trace == false)
            {
                return;
            }            

            if (exception == null)
            {
                DBCManager.updateConnectionInPool(thisObject, true);
            }
        }

        public static object DbConnectionPoolGetConnection2000_Preprocess(object thisObject, ref bool bEndProcess, System.Data.Common.DbConnection owningObject)
        {            
            return null;
        }

        /// <summary>
        /// Uses the same accounting as TryGetConnection: any call that did not throw marks a
        /// connection as in use.
        /// </summary>
        public static void DbConnectionPoolGetConnection2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            if (ConfValue.s_enable_db_pool_trace == false)
            {
                return;
            }

            if (exception == null)
            {
                DBCManager.updateConnectionInPool(thisObject, true);
            }
        }

        public static object DbConnectionPoolDeactivateObject2000_Preprocess(object thisObject, ref bool bEndProcess, object internalConnection)
        {
            return null;
        }

        /// <summary>
        /// Marks a connection as returned (false) after deactivation; unlike the get methods, this
        /// runs even when the call threw.
        /// </summary>
        public static void DbConnectionPoolDeactivateObject2000_Postprocess(object thisObject, object objContext, object exception)
        {
            if (ConfValue.s_enable_db_pool_trace == false)
            {
                return;
            }
            DBCManager.updateConnectionInPool(thisObject, false);
        }

        /// <summary>
        /// Two overloads cover both parameter lists; both return null and share one Postprocess.
        /// </summary>
        public static object DbConnectionInternalMakeNonPooledObject2000_Preprocess(object thisObject, ref bool bEndProcess, object owningObject)
        {
            return null;
        }

        public static object DbConnectionInternalMakeNonPooledObject2000_Preprocess(object thisObject, ref bool bEndProcess, object owningObject, object poolGroupProviderInfo)
        {
            return null;
        }

        /// <summary>
        /// Counts a non-pooled connection only when creation did not throw.
        /// </summary>
        public static void DbConnectionInternalMakeNonPooledObject2000_Postprocess(object thisObject, object objContext, object exception)
        {
            if (ConfValue.s_enable_db_pool_trace == false)
            {
                return;
            }
            if (exception == null)
            {
                DBCManager.increaseNonPoolConnectionCount(thisObject);
            }
        }

        public static object DbConnectionInternalDispose2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            return null;
        }

        /// <summary>
        /// Decrements the non-pooled count after every dispose, whether or not it threw.
        /// </summary>
        public static void DbConnectionInternalDispose2000_Postprocess(object thisObject, object objContext, object exception)
        {
            if (ConfValue.s_enable_db_pool_trace == false)
            {
                return;
            }
            DBCManager.decreaseNonPoolConnectionCount(thisObject);
        }

        /// <summary>
        /// Unlike the synchronous methods, wraps the lookup and connOpenStart in try/catch and
        /// returns null on failure. A null objContext makes the Postprocess return early.
        /// </summary>
        public static object SqlConnectionOpenAsync2000_Preprocess(object thisObject, ref bool bEndProcess, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();

                return ProfileSQLImpl.connOpenStart(activeObject, thisObject);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// OpenAsync may return before the open finishes, so connOpenEnd is deferred to a
        /// continuation on the returned Task. ExecuteSynchronously runs it on the thread that
        /// completes the Task. If returnValue is not a Task, including null, or objContext is null,
        /// nothing is ended.
        /// </summary>
        public static void SqlConnectionOpenAsync2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            if (!(returnValue is System.Threading.Tasks.Task))
            {
                return;
            }
            if (objContext == null)
            {
                return;
            }

            try
            {
                Exception methodException = exception as Exception;

                System.Threading.Tasks.Task connectionResult = (System.Threading.Tasks.Task)returnValue;
                connectionResult.ContinueWith((connObj) =>
                {
                    try
                    {
                        // A canceled Task is not faulted, so it is ended with the synchronous
                        // exception, normally null.
                        if (connectionResult.IsFaulted)
                        {
                            // The captured methodException is replaced by the Task's
                            // AggregateException, which wraps the provider's error.
                            methodException = connectionResult.Exception;
                        }
                        ProfileSQLImpl.connOpenEnd(objContext, methodException, processMssqlConnectionTopologyInfo);
                    }
                    catch
                    {

                    }
                }, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the same guarded start as OpenAsync, tagged MicrosoftSql; arg3 is not read.
        /// </summary>
        public static object MssqlExecuteNonQueryAsync2000_Preprocess(object thisObject, ref bool bEndProcess, System.Threading.CancellationToken arg3)
        {
            try
            {
                ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();

                return ProfileSQLImpl.queryStart(activeObject, DataProviderType.MicrosoftSql, thisObject);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Defers queryEnd until the Task&lt;int&gt; completes, passing ExecuteNonQuery combined
        /// with Async plus the affected-row count. Only a Task&lt;int&gt; returnValue is handled.
        /// </summary>
        public static void MssqlExecuteNonQueryAsync2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            if (!(returnValue is System.Threading.Tasks.Task<int>))
            {
                return;
            }
            if (objContext == null)
            {
                return;
            }

            try
            {
                Exception methodException = exception as Exception;
                // queryResult stays 0 when the task faults, so queryEnd receives 0 rather than a
                // row count.
                int queryResult = 0;
                
                System.Threading.Tasks.Task<int> queryTask = (System.Threading.Tasks.Task<int>)returnValue;
                queryTask.ContinueWith((cmdObj) =>
                {
                    try
                    {
                        // A canceled task is not faulted, so reading Result throws; the empty
                        // catch then skips queryEnd for that query.
                        if (queryTask.IsFaulted)
                        {
                            methodException = queryTask.Exception;
                        }
                        else
                        {
                            queryResult = cmdObj.Result;
                        }

                        ProfileSQLImpl.queryEnd(objContext, thisObject, methodException, QueryType.ExecuteNonQuery | QueryType.Async, queryResult);
                    }
                    catch
                    { 

                    }
                }, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);

            }
            catch
            {

            }

        }

        public static object MssqlExecuteScalarAsync2000_Preprocess(object thisObject, ref bool bEndProcess, System.Threading.CancellationToken arg3)
        {
            try
            {
                ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();

                return ProfileSQLImpl.queryStart(activeObject, DataProviderType.MicrosoftSql, thisObject);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Works like the async non-query method, but for Task&lt;object&gt; and ExecuteScalar
        /// combined with Async. It passes the scalar, or null on fault.
        /// </summary>
        public static void MssqlExecuteScalarAsync2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            if (!(returnValue is System.Threading.Tasks.Task<object>))
            {
                return;
            }
            if (objContext == null)
            {
                return;
            }
            
            Exception methodException = exception as Exception;
            object queryResult = null;

            try
            {
                System.Threading.Tasks.Task<object> scalarResultTask = (System.Threading.Tasks.Task<object>)returnValue;
                scalarResultTask.ContinueWith((cmdObj) =>
                {                               
                    try
                    {
                        if (scalarResultTask.IsFaulted)
                        {
                            methodException = scalarResultTask.Exception;
                        }
                        else
                        {
                            queryResult = cmdObj.Result;
                        }

                        ProfileSQLImpl.queryEnd(objContext, thisObject, methodException, QueryType.ExecuteScalar | QueryType.Async, queryResult);
                    }
                    catch
                    { 

                    }
                }, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);

            }
            catch
            {

            }
        }



        /// <summary>
        /// Returns null because ReadAsync needs no opening record.
        /// </summary>
        public static object SqlReaderReadAsync2000_Preprocess(object thisObject, ref bool bEndProcess, System.Threading.CancellationToken cancellationToken)
        {
            return null;
        }

        /// <summary>
        /// Reports the ReadAsync outcome once the Task&lt;bool&gt; completes, with no objContext
        /// check. The active object is looked up inside the continuation, so it is resolved on the
        /// thread running the continuation, which need not be the caller's.
        /// </summary>
        public static void SqlReaderReadAsync2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            if (!(returnValue is System.Threading.Tasks.Task<bool>))
            {
                return;
            }

            Exception methodException = exception as Exception;
            bool readResult = false;

            try
            {
                System.Threading.Tasks.Task<bool> readerResultTask = (System.Threading.Tasks.Task<bool>)returnValue;
                readerResultTask.ContinueWith((readerArg) =>
                {
                    try
                    {
                        if (readerResultTask.IsFaulted)
                        {
                            methodException = readerResultTask.Exception;
                        }
                        else
                        {
                            readResult = readerArg.Result;
                        }

                        ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
                        ProfileSQLImpl.rsNextRead(o, thisObject, methodException, readResult);
                    }
                    catch
                    { 

                    }
                    
                }, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);            
            
            }
            catch
            {

            }        
        }

        public static object MssqlExecuteReaderAsync2000_Preprocess(object thisObject, ref bool bEndProcess, System.Data.CommandBehavior behavior, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();

                return ProfileSQLImpl.queryStart(activeObject, DataProviderType.MicrosoftSql, thisObject);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Only a Task&lt;SqlDataReader&gt; is handled; a returned Task of any other type is
        /// ignored. The reader from Result reaches queryEnd, as in the synchronous reader method;
        /// on fault it stays null.
        /// </summary>
        public static void MssqlExecuteReaderAsync2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            if (!(returnValue is System.Threading.Tasks.Task<System.Data.SqlClient.SqlDataReader>))
            {
                return;
            }
            if (objContext == null)
            {
                return;
            }
            Exception methodException = exception as Exception;
            System.Data.SqlClient.SqlDataReader dataReader = null;

            try
            {
                System.Threading.Tasks.Task<System.Data.SqlClient.SqlDataReader> asyncReaderTask = (System.Threading.Tasks.Task<System.Data.SqlClient.SqlDataReader>)returnValue;
                asyncReaderTask.ContinueWith((readerArg) =>
                {
                    try
                    {
                        if (asyncReaderTask.IsFaulted)
                        {
                            methodException = asyncReaderTask.Exception;
                        }
                        else
                        {
                            dataReader = readerArg.Result;
                        }

                        ProfileSQLImpl.queryEnd(objContext, thisObject, methodException, QueryType.ExecuteReader | QueryType.Async, dataReader);
                    }
                    catch
                    { 

                    }
                   
                }, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);

            }
            catch
            {

            }        
        }

        /// <summary>
        /// Opens a connection record for an Oracle connection, the same way as for the other
        /// providers.
        /// </summary>
        public static object OracleClientOracleConnectionOpen2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.connOpenStart(activeObject, thisObject);
        }

        /// <summary>
        /// Only a PiDBMessage context is finished, so a null or foreign context skips both steps.
        /// The non-pooled count is then raised whether or not the open threw, and without checking
        /// s_enable_db_pool_trace.
        /// </summary>
        public static void OracleClientOracleConnectionOpen2000_Postprocess(object thisObject, object context, object exception)
        {
            if (!(context is PiDBMessage))
            {
                return;
            }
            ProfileSQLImpl.connOpenEnd(context, exception as Exception, processOracleConnectionTopologyInfo);

            DBCManager.increaseNonPoolConnectionCount(thisObject);
        }

        /// <summary>
        /// Records an Oracle endpoint for dbConnection by parsing HOST and PORT out of the
        /// connection string. It falls back to port 1521, the usual Oracle listener port, and to
        /// the local machine name when no host is found.
        /// </summary>
        public static void processOracleConnectionTopologyInfo(ActiveObject o, System.Data.IDbConnection dbConnection)
        {
            OutgoingRemoteCallInfo remoteCallInfo = o.GetDBConnectionEndpointInfo(dbConnection);

            int defaultPort = 1521;

            #region Ip port prior to oracle specific parsing.
                // An endpoint already stored for this connection stops the parse.
                if (remoteCallInfo != null)
                {
                    return;
                }
                string connectionString = dbConnection.ConnectionString;
                // Segments split on ';' are split again on '(' so that descriptor syntax yields
                // key=value pieces. Example: 'Data
                // Source=(DESCRIPTION=(ADDRESS=(HOST=db1)(PORT=1522)))' gives pieces including
                // 'HOST=db1)' and 'PORT=1522)))'. Trimming spaces and ')' leaves host db1 and port
                // 1522.
                string[] splitToken = connectionString.Split(new char[] { ';' });
                int parsedFlag = 0;
                string host = null;

                char[] spaceParenthesisChar = new char[] {' ', ')'};
                foreach (string kvString in splitToken)
                {
                    string[] kvArray = kvString.Split(new char[] { '(' });
                    foreach (string subStr in kvArray)
                    {
                        // Only the text between the first and second '=' is used as the value;
                        // pieces without '=' are skipped.
                        string[] kvStr = subStr.Split('=');
                        if (kvStr.Length < 2)
                        {
                            continue;
                        }

                        // Keys are compared lower-cased, so HOST and host both match; values keep
                        // their case.
                        string key = kvStr[0].Trim().ToLower();
                        string value = kvStr[1].Trim(spaceParenthesisChar);

                        if (key == "host")
                        {
                            host = value;
                            // Bit 0x1 marks a host seen and 0x2 a port seen. A non-numeric port
                            // still sets 0x2 but keeps the previous port.
                            parsedFlag |= 0x1;
                        }
                        else if (key == "port")
                        {
                            int port;
                            if (int.TryParse(value, out port))
                            {
                                defaultPort = port;
                            }
                            parsedFlag |= 0x2;
                        }

                        // break leaves only the inner loop. Because the flag stays 0x3, each later
                        // ';' segment stops after its first piece containing '=', and a host or
                        // port key there still overwrites the earlier value.
                        if (parsedFlag == 0x3)
                        {
                            break;
                        }
                    }
                }

                 // The endpoint starts as the local machine name with the parsed or default port.
                 // With no host, or an empty one, it is stored like that.
                 IpPort ipPort = new IpPort(EnvironmentIndirect.MachineName, defaultPort);
                if (string.IsNullOrEmpty(host))
                {
                    remoteCallInfo = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.ORACLE, ipPort);
                    o.SetDBConnectionEndpointInfo(dbConnection, remoteCallInfo);
                    return;
                }
                
                // Otherwise the parsed host replaces the address, kept as written, whether a name
                // or an IP.
                ipPort.ipAddress = host;
                remoteCallInfo = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.ORACLE, ipPort);
                o.SetDBConnectionEndpointInfo(dbConnection, remoteCallInfo);
            #endregion
        }

        public static object OracleClientOracleConnectionClose2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();

            return ProfileSQLImpl.connCloseStart(activeObject, thisObject);
        }

        /// <summary>
        /// Only a PiDBMessage context is closed. The non-pooled count is decreased before
        /// connCloseEnd, matching the raise in the open Postprocess.
        /// </summary>
        public static void OracleClientOracleConnectionClose2000_Postprocess(object thisObject, object objContext, object exception)
        {
            if (!(objContext is PiDBMessage))
            {
                return;
            }

            DBCManager.decreaseNonPoolConnectionCount(thisObject);
            ProfileSQLImpl.connCloseEnd(objContext, thisObject);
        }

        /// <summary>
        /// Chooses the provider tag by exact type name. Only System.Data.OracleClient.OracleCommand
        /// gets SystemDataOracleClient; every other command type reaching this method, subclasses
        /// included, is tagged OdpDotNetOracle.
        /// </summary>
        public static object OracleExecuteNonQuery2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            DataProviderType providerType = thisObject.GetType().FullName == "System.Data.OracleClient.OracleCommand" ? DataProviderType.SystemDataOracleClient : DataProviderType.OdpDotNetOracle;
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();
            
            return ProfileSQLImpl.queryStart(activeObject, providerType, thisObject);
        }

        public static void OracleExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int result)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
        }

        /// <summary>
        /// Uses the same provider choice as the Oracle non-query method.
        /// </summary>
        public static object OracleExecuteScalar2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            DataProviderType providerType = thisObject.GetType().FullName == "System.Data.OracleClient.OracleCommand" ? DataProviderType.SystemDataOracleClient : DataProviderType.OdpDotNetOracle;
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();

            return ProfileSQLImpl.queryStart(activeObject, providerType, thisObject);
        }

        public static void OracleExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object result)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
        }


        public static object OracleExecuteReader2000_Preprocess(object thisObject, ref bool bEndProcess, System.Data.CommandBehavior behavior)
        {
            DataProviderType providerType = thisObject.GetType().FullName == "System.Data.OracleClient.OracleCommand" ? DataProviderType.SystemDataOracleClient : DataProviderType.OdpDotNetOracle;
            TrackerEventCallback callback = InterceptionIndirect.GetActiveObjectInstance;
            ActiveObject activeObject = callback();


            return ProfileSQLImpl.queryStart(activeObject, providerType, thisObject);
        }

        /// <summary>
        /// Passes the returned reader on to queryEnd, as the other reader methods do.
        /// </summary>
        public static void OracleExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);

        }
    }
}
