using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Diagnostics;
using System.Net.Mail;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Reflection;
using aries.runtime;
using aries.runtime.tracer;
using aries.net;
using aries.control;
using aries.@extension;
using aries.lang.profile;
using aries.runtime.tracer.impl;
using aries.Base;
using aries.runtime.tracer.service;
using aries.util;
using AriesAspNetCoreProxy;
using aries.core;
using static aries.runtime.tracer.impl.ProfileServiceImpl;

namespace aries
{
    #pragma warning disable IDE0060,CS1591
    
	/// <summary>
	/// Every member is static and the class keeps no state of its own; the shared state it reads or
	/// changes lives in InterceptionIndirect (the Oracle managed flag and counters), ConfValue
	/// switches, DBCManager pool records and the ActiveObject of the current call.
	/// </summary>
	public class Interception
	{
	//MANUAL
        public const string _mysql_poolidle_fieldname = "m_leasedSessions";
        /// <summary>
        /// The first two constants are private field names looked up on the MySqlConnector pool's
        /// runtime type; the last two are the CustomFieldInfo keys under which the resolved
        /// FieldInfo objects are cached on the DBCObject, so the count reader finds them without a
        /// second reflection lookup.
        /// </summary>
        public const string _mysql_poolbusy_fieldname = "m_sessions";
        public const string _mysql_poolbusy_key = "MySqlConnectorBusy";
        public const string _mysql_poolidle_key = "MySqlConnectorIdle";

		public static object MySqlConnectorMySqlConnectionOpenAsync1000_Preprocess(object thisObject, ref bool bEndProcess, int? arg1, CancellationToken arg2)
		{
			try{
				// A result that is not a PiDBMessage is treated as no record, and the Postprocess
				// then returns without doing anything.
				PiDBMessage piDBMessage = ProfileSQLImpl.connOpenStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject) as PiDBMessage;
				if (piDBMessage == null) return null;
				// A null or zero arg1 is taken as a synchronous open; any other value is
				// asynchronous. For example arg1 = 1 sets IsSync to false and the Postprocess
				// waits on the returned Task instead of ending the record at once.
				bool isSync = (!arg1.HasValue || (arg1.Value == 0));
				piDBMessage.IsSync = isSync;
				return piDBMessage;
			} catch {
			}
			
            return null;
		}

		/// <summary>
		/// The IsSync flag set by the Preprocess picks the path: a synchronous open ends
		/// immediately with the MySQL topology parser, while an asynchronous one goes to the Npgsql
		/// async handler, which needs a Task return value and ends the record in a continuation
		/// that uses the Npgsql topology parser.
		/// </summary>
		public static void MySqlConnectorMySqlConnectionOpenAsync1000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			PiDBMessage piDBMessage = context as PiDBMessage;
            if (piDBMessage == null) return;
			if (piDBMessage.IsSync) 
				ProfileSQLImpl.connOpenEnd(context, exception as Exception, processMySqlConnectorConnectionTopologyInfo);
			else
				NpgsqlConnectionOpenAsync2000_Postprocess(thisObject, context, exception, returnValue);
		}

		/// <summary>
		/// Same sync/async split as the open hook, but here only arg2 == 0 counts as synchronous
		/// and arg1 is not read; any exception from connCloseStart is swallowed and yields null.
		/// </summary>
		public static object MySqlConnectorCloseAsync1000_Preprocess(object thisObject, ref bool bEndProcess, bool arg1, int arg2)
		{
			try{
				bool isSync = (arg2 == 0);
				PiDBMessage piDBMessage = ProfileSQLImpl.connCloseStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject) as PiDBMessage;
				if (piDBMessage != null) {
					piDBMessage.IsSync = isSync;
					return piDBMessage;
				}
			} catch {
			}
			return null;
		}

		public static void MySqlConnectorCloseAsync1000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			try {
				PiDBMessage piDBMessage = context as PiDBMessage;
				if (piDBMessage == null) return;
				// Synchronous closes end at once through the SQL Server close handler;
				// asynchronous ones go to the Npgsql async close handler, which ends the record
				// when the returned Task completes.
				if (piDBMessage.IsSync)  
					SqlConnectionClose2000_Postprocess(thisObject, context, exception);
				else
					NpgsqlConnectionCloseAsync2000_Postprocess(thisObject, context, exception, returnValue);
			} catch {
			}
		}

		public static object MySqlConnectorExecuteNonQuery1000_Preprocess(object thisObject, ref bool bEndProcess)
		{
			try{
				// Starts a query record tagged as MySql; casting to PiSql turns any other result
				// into null so the matching Postprocess skips it. The async ExecuteNonQuery
				// Preprocess reuses this method unchanged.
				return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.MySql, thisObject) as PiSql;
			} catch {
			}
			return null;
		}

		public static void MySqlConnectorExecuteNonQuery1000_Postprocess(object thisObject, object context, object exception, int returnValue)
		{
			try{
				if (context as PiSql == null) return;
				// Ends through the SQL Server handler and passes 0 as the row count, a value that
				// handler does not forward to queryEnd.
				MssqlExecuteNonQuery2000_Postprocess(thisObject, context, exception, 0);
			} catch{
			}
		}

		public static object MySqlConnectorExecuteNonQueryAsync1000_Preprocess(object thisObject, ref bool bEndProcess, CancellationToken arg1)
        {
			// The cancellation token does not affect the record; the start is identical to the
			// synchronous call.
			return MySqlConnectorExecuteNonQuery1000_Preprocess(thisObject, ref bEndProcess);
        }

		public static void MySqlConnectorExecuteNonQueryAsync1000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			try{
                if (context as PiSql == null) return;
				// The SQL Server async handler expects a Task<int>; it records the row count, or
				// the task's exception, once the task finishes.
				MssqlExecuteNonQueryAsync2000_Postprocess(thisObject, context, exception, returnValue);
			} catch {
			}
		}

		public static object MySqlConnectorExecuteScalar1000_Preprocess(object thisObject, ref bool bEndProcess)
		{
			try{
				// Same start as ExecuteNonQuery: a MySql-tagged PiSql record or null.
				return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.MySql, thisObject) as PiSql;
			} catch {
			}
			return null;
		}

		public static void MySqlConnectorExecuteScalar1000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			try{
				if (context as PiSql == null) return;
				// Ends at once as ExecuteScalar; the scalar result is not passed on, 0 stands in
				// the last argument.
				MssqlExecuteScalar2000_Postprocess(thisObject, context, exception, 0);
			} catch{
			}
		}

		public static object MySqlConnectorExecuteScalarAsync1000_Preprocess(object thisObject, ref bool bEndProcess, CancellationToken arg1)
		{
			// Shares the synchronous scalar start; the token is not used.
			return MySqlConnectorExecuteScalar1000_Preprocess(thisObject, ref bEndProcess);
		}

		public static void MySqlConnectorExecuteScalarAsync1000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			try{
                if (context as PiSql == null) return;
				// The SQL Server async scalar handler expects a Task<object> and records its
				// result when the task completes.
				MssqlExecuteScalarAsync2000_Postprocess(thisObject, context, exception, returnValue);
			} catch {
			}
		}

		public static object MySqlConnectorExecuteReader1000_Preprocess(object thisObject, ref bool bEndProcess)
		{
			try{
				// Reader calls start the same MySql-tagged record as the other command hooks; the
				// CommandBehavior and async overloads below forward here.
				return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.MySql, thisObject) as PiSql;
			} catch {
			}
			return null;
		}

		public static void MySqlConnectorExecuteReader1000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			try{
                if (context as PiSql == null) return;
				// Ends as ExecuteReader and hands the returned reader to queryEnd, unlike the
				// NonQuery and Scalar ends which pass no result object.
				ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
			} catch {
			}
		}

		public static object MySqlConnectorExecuteReader1000Arg1_Preprocess(object thisObject, ref bool bEndProcess, CommandBehavior arg1)
        {
			// The CommandBehavior argument does not change what is recorded.
			return MySqlConnectorExecuteReader1000_Preprocess(thisObject, ref bEndProcess);
        }

        public static void MySqlConnectorExecuteReader1000Arg1_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
			// Forwards unchanged to the parameterless reader end.
			MySqlConnectorExecuteReader1000_Postprocess(thisObject, context, exception, returnValue);
        }

        public static object MySqlConnectorExecuteReaderAsync1000_Preprocess(object thisObject, ref bool bEndProcess, CancellationToken arg1)
		{
			// Async reader start is identical to the synchronous one.
			return MySqlConnectorExecuteReader1000_Preprocess(thisObject, ref bEndProcess);
		}

		public static void MySqlConnectorExecuteReaderAsync1000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			try{
                if (context as PiSql == null) return;
				// Completion handling is left to the Microsoft.Data.SqlClient async reader
				// handler, which passes the task to TaskTypeCache for the continuation.
				MicrosoftDataSqlClientExecuteReaderAsync2000_Postprocess(thisObject, context, exception, returnValue);
			} catch {
			}
		}

        public static object MySqlConnectorExecuteReaderAsync1000Arg1_Preprocess(object thisObject, ref bool bEndProcess, CommandBehavior arg1, CancellationToken arg2)
        {
            // The behavior and token arguments are ignored; the start is the shared MySql reader
            // start.
            return MySqlConnectorExecuteReader1000_Preprocess(thisObject, ref bEndProcess);
        }

        public static void MySqlConnectorExecuteReaderAsync1000Arg1_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            // Forwards to the async reader end, which waits for the task before ending the record.
            MySqlConnectorExecuteReaderAsync1000_Postprocess(thisObject, context, exception, returnValue);
        }

        public static object MySqlConnectorReaderNextResultAsync1000_Preprocess(object thisObject, ref bool bEndProcess, int arg1, CancellationToken arg2)
		{
			// No record starts here; all work for NextResultAsync happens in the Postprocess.
			return null;
		}

		public static void MySqlConnectorReaderNextResultAsync1000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			try {
				ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance();
				if (activeObject == null) return;
				// Result-set tracking for this reader is cleared only when an active object exists
				// and its status equals 20; any other status leaves it unchanged.
				if (activeObject.status != 20) return;
                ProfileSQLImpl.ClearResultSet(activeObject, thisObject);
			} catch {
			}
		}

		public static object MySqlConnectorReaderValueTaskDisposeAsync1000_Preprocess(object thisObject, ref bool bEndProcess, int arg1, CancellationToken arg2)
		{
			// Records the reader close before disposal runs by calling the SqlClient close
			// Postprocess directly with null context and exception; that handler looks up the
			// active object itself and returns when there is none.
			SqlReaderClose2000_Postprocess(thisObject, null, null);
			return null;
		}

		public static object MySqlConnectorConnectionPoolGet2000_Preprocess(object thisObject, ref bool bEndProcess, string arg1, object arg2, bool arg3)
		{
			// No record is needed before the pool lookup; only the returned pool matters.
			return null;
		}
		
		public static void MySqlConnectorConnectionPoolGet2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			// A null pool or a thrown lookup registers nothing, so DBCManager only learns of pools
			// that were actually returned.
			if (returnValue == null)  return;
			if (exception != null) return;
			try {
				// Registers the returned pool under the MySQL provider with the two callbacks
				// below: one caches field metadata, the other reads current counts when DBCManager
				// asks.
				DBCManager.increasePool(returnValue, DatabaseProviderDef.MYSQL, MySqlConnectorInitializeCountFunc, MySqlConnectorGetCurrentCountFunc);
			} catch {
			}
		}

		public static object MySqlConnectorConnectionPoolGet1000_Preprocess(object thisObject, ref bool bEndProcess, string arg1)
		{
			// Same no-op start as the three-argument overload.
			return null;
		}

		public static void MySqlConnectorConnectionPoolGet1000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			// Same registration as the three-argument overload; both lookups can feed DBCManager.
			if (returnValue == null)  return;
			if (exception != null) return;
			try {
				DBCManager.increasePool(returnValue, DatabaseProviderDef.MYSQL, MySqlConnectorInitializeCountFunc, MySqlConnectorGetCurrentCountFunc);
			} catch {
			}
		}

        /// <summary>
        /// Resolves the two private instance fields named by the constants on the pool's runtime
        /// type and caches both FieldInfo objects; if either field is missing nothing is cached,
        /// and the count reader then reports zeros.
        /// </summary>
        private static void MySqlConnectorInitializeCountFunc(aries.runtime.DBCObject dbcObject, Object context)
        {
			try{
                Type pcType = context.GetType();
                FieldInfo piPoolIdle = pcType.GetField(_mysql_poolidle_fieldname, BindingFlags.NonPublic | BindingFlags.Instance);
				if (piPoolIdle == null) return;
                FieldInfo piPoolBusy = pcType.GetField(_mysql_poolbusy_fieldname, BindingFlags.NonPublic | BindingFlags.Instance);
                if (piPoolBusy == null) return;
                dbcObject.CustomFieldInfo[_mysql_poolidle_key] = piPoolIdle;
                dbcObject.CustomFieldInfo[_mysql_poolbusy_key] = piPoolBusy;
			} catch {			}
        }

        /// <summary>
        /// Reads both cached fields from the pool that ConnectionRef.Target refers to and counts
        /// each value through GetCount. maxCount is the sum of the two counts and usedCount is the
        /// count read through _mysql_poolidle_fieldname; with counts 4 and 6, where 4 came from
        /// that field, the result is maxCount 10 and usedCount 4. Any failure, such as a missing
        /// key, a null value or a non-int Count, leaves both outputs at 0.
        /// </summary>
        private static void MySqlConnectorGetCurrentCountFunc(aries.runtime.DBCObject dbcObject, Object context, out int maxCount, out int usedCount)
        {
            // Zero is the default reported for every early return and for the catch.
            maxCount = 0; usedCount = 0;

			try{
                FieldInfo piPoolBusy;
                if (!dbcObject.CustomFieldInfo.TryGetValue(_mysql_poolbusy_key, out piPoolBusy)) return;
                FieldInfo piPoolIdle;
                if (!dbcObject.CustomFieldInfo.TryGetValue(_mysql_poolidle_key, out piPoolIdle)) return;
                object objPoolIdle = piPoolIdle.GetValue(dbcObject.ConnectionRef.Target);
                object objPoolBusy = piPoolBusy.GetValue(dbcObject.ConnectionRef.Target);
				if (objPoolIdle == null || objPoolBusy == null) return;
                int used = GetCount(objPoolIdle);
                int idle = GetCount(objPoolBusy);
                maxCount = idle + used;
                usedCount = used;
			} catch{			}
        }

        /// <summary>
        /// Reads a public instance Count property by reflection so the collection type need not be
        /// known at compile time; a type without Count gives 0. The unboxing cast requires Count to
        /// be an int, and a mismatch throws into the caller's catch.
        /// </summary>
        private static int GetCount(Object target)
        {
            PropertyInfo piCount = target.GetType().GetProperty("Count", BindingFlags.Instance | BindingFlags.Public);
            if (piCount == null) return 0;
            return (int)piCount.GetValue(target);
        }

		/// <summary>
		/// Derives the MySQL server endpoint from the connection string and stores it on the
		/// ActiveObject for this connection. "Server=db1;Port=3307;Uid=app" gives db1:3307; without
		/// a port key the default 3306 is used, and without a host key the endpoint is the local
		/// machine name.
		/// </summary>
		public static void processMySqlConnectorConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection){
			try{
                OutgoingRemoteCallInfo rci = o.GetDBConnectionEndpointInfo(dbConnection);
				string host = null;
				int port = 3306;
				// An endpoint already stored for this connection is kept, so the string is parsed
				// only once per connection.
				if (rci != null) return;
				string[] cprop = dbConnection.ConnectionString.Split(';');
				int pcount = 0;
				foreach(string cp in cprop){
					string[] kv = cp.Split('=');
					// Parts that do not split into exactly two pieces are skipped, so a value
					// containing '=' or a bare flag contributes nothing.
					if (kv.Length != 2) continue;
					string key = kv[0].Trim().ToLower();
					string val = kv[1].Trim();
					// pcount collects bit 1 for a host key (server, host or data source) and bit 2
					// for a port key; once both are seen (pcount == 3) the loop stops and later
					// duplicates are not read. A port that does not parse keeps 3306 but still
					// sets bit 2.
					if (key == "server" || key == "host" || key == "data source") {
						host = val; pcount |= 1;
					} else if (key == "port"){
						int intPort;
						if (int.TryParse(val, out intPort)) port = intPort;
						pcount |= 2;
					}
					if (pcount == 3) break;
				}
				// The endpoint starts as the local machine name with the parsed or default port;
				// only a non-empty host replaces the address.
				IpPort ipPort = new IpPort(EnvironmentIndirect.MachineName, port);
				if (String.IsNullOrEmpty(host)){
					rci = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.MYSQL, ipPort);
					o.SetDBConnectionEndpointInfo(dbConnection, rci);
					return;
				}
				ipPort.ipAddress = host;
				rci = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.MYSQL, ipPort);
				o.SetDBConnectionEndpointInfo(dbConnection, rci);
			} catch {
			}
		}
	//MANUAL

	//MANUAL
		public static object MicrosoftAspNetCoreBuilderMvcApplicationBuilderExtensionsUseMvc2_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2)
		{
			// Initializes the exception proxy from the first argument before UseMvc runs; the
			// Postprocess has nothing to finish.
			AspNetCoreExceptionProxy.Initialize(arg1);
			return null;
		}

		public static void MicrosoftAspNetCoreBuilderMvcApplicationBuilderExtensionsUseMvc2_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
		}

		public static object AspNetCoreConfigureServices2_Preprocess(object thisObject, ref bool bEndProcess, object arg1)
        {
            // Initializes the context-service proxy before ConfigureServices runs and returns the
            // same argument so the Postprocess can initialize it again once the intercepted method
            // has registered its own services.
            AspNetCoreContextServiceProxy.Initialize(arg1);
            return arg1;
        }

        public static void AspNetCoreConfigureServices2_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            // The context is the argument the Preprocess returned.
            CheckHttpContextAccessor(context);
        }

		/// <summary>
		/// A null context means there is no argument to re-initialize with, so nothing happens.
		/// </summary>
		private static void CheckHttpContextAccessor(object context)
		{
			if (context == null) return;
			AspNetCoreContextServiceProxy.Initialize(context);
		}
		
		
		public static object AspNetCoreConfigure2_Preprocess(object thisObject, ref bool bEndProcess, object arg1)
		{
			// Both the exception proxy and the main ASP.NET Core proxy are initialized from the
			// same argument before Configure runs; the Postprocess does nothing.
			AspNetCoreExceptionProxy.Initialize(arg1);
			AspNetCoreProxy.Initialize(arg1);
			return null;
		}

		public static void AspNetCoreConfigure2_Postprocess(object thisObject, object context, object exception)
		{
		}

		public static object RouterMiddlewareInvoke_Preprocess(object thisObject, ref bool bEndProcess, object arg1)
		{
			// Placeholder pair: no record starts and the Postprocess is empty.
			return null;
		}

		public static void RouterMiddlewareInvoke_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
		}
	//MANUAL

	//MANUAL
		public static Object NpgsqlConnectionOpenAsync2000_Preprocess(Object thisObject, ref Boolean bEndProcess, CancellationToken arg1)
        {
			try{
                // Starts a connection-open record; an exception from connOpenStart is swallowed
                // and yields null, which the Postprocess treats as nothing to finish.
                return ProfileSQLImpl.connOpenStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
			} catch {
			}
            return null;
        }

		public static void NpgsqlConnectionOpenAsync2000_Postprocess(Object thisObject, Object objContext, Object exception, Object returnValue)
        {
			// The open record is finished when the returned Task completes rather than now; a
			// non-Task return value or a missing context leaves it unfinished.
			if(returnValue as Task==null) return;
			if(objContext==null) return;
            try
            {
                Exception ex = exception as Exception;
                Task task=returnValue as Task;
                // ExecuteSynchronously runs the continuation on the thread that completes the
                // task, or inline if it already has. A faulted task's AggregateException replaces
                // the synchronous exception, and the Npgsql topology parser supplies the endpoint.
                task.ContinueWith((connObj) =>
                {
                    try{
                        if (task.IsFaulted)  ex = task.Exception;
                        ProfileSQLImpl.connOpenEnd(objContext, ex, processNpgsqlConnectionTopologyInfo);
                    } catch{
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);
            }
            catch
            {
            }
        }
		
		public static Object NpgsqlConnectionCloseAsync2000_Preprocess(Object thisObject, ref Boolean bEndProcess)
        {
			try{
                // Starts a connection-close record, or null if starting it throws.
                return ProfileSQLImpl.connCloseStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
			} catch {
			}
            return null;
        }

		public static void NpgsqlConnectionCloseAsync2000_Postprocess(Object thisObject, Object objContext, Object exception, Object returnValue)
        {
			if(returnValue as Task==null) return;
			if(objContext==null) return;
            try
            {
                Exception ex = exception as Exception;
                Task task=returnValue as Task;
                // The close record ends in a continuation once the returned Task completes;
                // connCloseEnd receives the connection object but no exception.
                task.ContinueWith((connObj) =>
                {
                    try{
                        if (task.IsFaulted)  ex = task.Exception;
                        ProfileSQLImpl.connCloseEnd(objContext, thisObject);
                    } catch{
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);
            }
            catch
            {
            }
        }

		public static Object NpgsqlExecuteNonQueryAsync2000_Preprocess(Object thisObject, ref Boolean bEndProcess, CancellationToken arg1){
			try{
				// Npgsql async commands start the same record as other providers, tagged Npgsql;
				// their ends reuse the SQL Server async handlers.
				return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Npgsql, thisObject);
			} catch {
			}
			return null;
		}
		
		public static void NpgsqlExecuteNonQueryAsync2000_Postprocess(Object thisObject, Object context, Object exception, Object returnValue){
			// Expects a Task<int>; the row count is recorded when the task completes.
			MssqlExecuteNonQueryAsync2000_Postprocess(thisObject, context, exception, returnValue);
		}
		
		public static Object NpgsqlExecuteScalarAsync2000_Preprocess(Object thisObject, ref Boolean bEndProcess, CancellationToken arg1){
			try{
				// Same Npgsql-tagged start as ExecuteNonQueryAsync.
				return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Npgsql, thisObject);
			} catch {
			}
			return null;
		}
		public static void NpgsqlExecuteScalarAsync2000_Postprocess(Object thisObject, Object context, Object exception, Object returnValue){
			// Expects a Task<object>; the scalar result is recorded when the task completes.
			MssqlExecuteScalarAsync2000_Postprocess(thisObject, context, exception, returnValue);
		}
		
		public static Object NpgsqlExecuteReaderAsync2000_Preprocess(Object thisObject, ref Boolean bEndProcess, CommandBehavior arg1, CancellationToken arg2){
			try{
				// Same Npgsql-tagged start; the behavior and token arguments are not used.
				return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Npgsql, thisObject);
			} catch {
			}
			return null;
		}
		
		public static void NpgsqlExecuteReaderAsync2000_Postprocess(Object thisObject, Object context, Object exception, Object returnValue){
			// Completion is handled by the Microsoft.Data.SqlClient async reader handler through
			// TaskTypeCache.
			MicrosoftDataSqlClientExecuteReaderAsync2000_Postprocess(thisObject, context, exception, returnValue);
		}
		
	//MANUAL

	//MANUAL
        public static object EventCallbackWorkItemInvokeAsync_Preprocess(object thisObject, ref bool bEndProcess, MulticastDelegate arg1, object arg2)
        {
            try
            {
                // Starts an asynchronous CUSTOM service for each event callback, named
                // "target.method" from the delegate: a target rendering as "App.Pages.Counter"
                // with method IncrementCount gives "App.Pages.Counter.IncrementCount", whose CRC32
                // hash is the service key. Fallback strings cover a null delegate, target or
                // method name.
                string targetObjectName = arg1?.Target?.ToString() ?? "(unknown_target)";
				string targetMethodName = (arg1?.Method?.Name ?? "(unnamed_method)");
				string funcParam = targetObjectName + "." + targetMethodName;
                AsyncNonHttpContext serverContext = ProfileServiceProxy.ServiceImpl.startAsyncService(
                    RemoteCallTypeDef.CUSTOM, InterceptionIndirect.blazorServiceHandlerCodeHash, 
                    "Microsoft.AspNetCore.Components.EventCallbackWorkItem.InvokeAsync<T>(System.MulticastDelegate, T)System.Threading.Tasks.Task", 
                    AriesCRC32.hash(funcParam), 
                    funcParam, 
                    null, 
                    processBlazorTierCall, 
                    targetMethodName) as AsyncNonHttpContext;
                // Without a started context the callback runs untraced and the Postprocess
                // receives null.
                if(serverContext == null) return null;
                // A new HttpContextAccessor still reads the ambient request, because ASP.NET Core
                // keeps the current HttpContext in a static AsyncLocal. The service context goes
                // into the request's Items when a request is reachable, otherwise into
                // AsyncNonHttpContextAccessor.
                HttpContextAccessor httpCtx = new HttpContextAccessor();
                if (httpCtx.HttpContext != null && httpCtx.HttpContext.Items != null) {
                    httpCtx.HttpContext.Items["j_aspnetcore_context"] = serverContext;
                } else {
                    AsyncNonHttpContextAccessor.SetContext(serverContext);
                }
                return serverContext;
            }
			catch 
			{ }
			return null;
        }

        /// <summary>
        /// Passed to startAsyncService as the tier callback for Blazor services; it adds nothing to
        /// the ActiveObject.
        /// </summary>
        public static void processBlazorTierCall(ActiveObject o, Object serviceSpecificContext) {
        }

        public static void EventCallbackWorkItemInvokeAsync_Postprocess_Task(Object objContext, Exception ex, Object returnValue) 
        {
            // Ends the service with the return value and exception, then clears the context from
            // the request Items or the non-HTTP accessor, using the same test on HttpContext as
            // the Preprocess.
            ProfileServiceProxy.ServiceImpl.endService(returnValue, objContext, ex, AsyncNonHttpServiceTrace.Instance.endTrace);
            HttpContextAccessor httpCtx = new HttpContextAccessor();
            if (httpCtx.HttpContext != null && httpCtx.HttpContext.Items != null) {
                httpCtx.HttpContext.Items["j_aspnetcore_context"] = null;
            } else {
                AsyncNonHttpContextAccessor.RemoveContext();
            }
        }

        /// <summary>
        /// A non-Task return ends the service at once, even without a context. For a Task, the end
        /// waits for a continuation; the exception is taken from the task only if it has already
        /// faulted when this runs. ObjectDisposedException ends the service immediately with no
        /// return value.
        /// </summary>
        public static void EventCallbackWorkItemInvokeAsync_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            Task task = null;
            Exception ex = exception as Exception;
            try 
            {
                task = returnValue as Task;
                if (task == null) {
                    EventCallbackWorkItemInvokeAsync_Postprocess_Task(objContext, ex, returnValue);
                    return;
                }
                if (objContext == null) return;
                try {
                    try {
                        if (task.IsFaulted) ex = task.Exception;
                    } catch {}
                    task.ContinueWith((connObj) => {
                        EventCallbackWorkItemInvokeAsync_Postprocess_Task(objContext, ex, returnValue);
                    }, 
                    TaskContinuationOptions.ExecuteSynchronously);
                } catch {}
            } 
            catch(ObjectDisposedException) 
            {
                EventCallbackWorkItemInvokeAsync_Postprocess_Task(objContext, ex, null);
            }
        }
    //MANUAL

	//MANUAL
		public static object AspNetCoreConfigureServicesBuilderInvokeCore3_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2)
		{
			// Uses the second argument, returns it so the Postprocess can initialize the
			// context-service proxy again after the builder has invoked the configure-services
			// delegate.
			AspNetCoreContextServiceProxy.Initialize(arg2);
            return arg2;
		}

		public static void AspNetCoreConfigureServicesBuilderInvokeCore3_Postprocess(object _, object context, object _0, object _1)
        {
            // Re-initializes the proxy with the argument the Preprocess returned; null skips it.
            CheckHttpContextAccessor(context);
        }
		
		public static object AspNetCoreConfigureBuilderInvoke3_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2)
		{
			// Initializes only AspNetCoreProxy from the second argument before the configure
			// delegate runs; the exception proxy is not touched here, unlike
			// AspNetCoreConfigure2_Preprocess.
			AspNetCoreProxy.Initialize(arg2);
			return null;
		}

		public static void AspNetCoreConfigureBuilderInvoke3_Postprocess(object _, object _0, object _1)
        {

        }
	//MANUAL

	//MANUAL
		public static object Profile_Preprocess(object thisObject, string serviceNameWithParamInfo, int profileType, long reserved, object[] args)
        {
			// Generic method-profile entry. serviceNameWithParamInfo holds a name and, after the
			// first '|', a parameter spec: "Shop.Order.Place(int)|uid=0|tsn=1" gives serviceName
			// "Shop.Order.Place(int)" and paramInfo "uid=0|tsn=1". profileType is a bit set in
			// which bit 0 accompanies every feature bit, so each test masks both. With bits 0 and
			// 10 set it starts or renames a service and returns the context; otherwise it needs an
			// existing active object and may rename it, set user, guid or ip, start an external
			// call or a method record.
			try{
                string serviceName = serviceNameWithParamInfo;
                string paramInfo = null;
                if (serviceNameWithParamInfo != null)
                {
                    int indexOfKey = serviceNameWithParamInfo.IndexOf('|');
                    if (indexOfKey != -1)
                    {
                        serviceName = serviceNameWithParamInfo.Substring(0, indexOfKey);
                        paramInfo = serviceNameWithParamInfo.Substring(indexOfKey + 1);
                    }
                }

                // The context keeps the profile type and the active object found at entry; the
                // service branch later swaps in the newly started ActiveObject so
                // Profile_Postprocess ends the right one.
                MethodProfileContext context = new MethodProfileContext() { profileType = profileType, activeObject = InterceptionIndirect.GetActiveObjectInstance() };
                ActiveObject activeObject = context.activeObject;
                // 1025 is bits 0 and 10: the method starts or renames a service instead of being
                // recorded inside one.
                if ((profileType & 1025) == 1025 && serviceName != null)
                {
                    // In batch mode a session must be available within 5000 ms; otherwise nothing
                    // is profiled and null is returned.
                    bool isBatchMode = ProfilerInterop.IsBatchMode();
                    if (isBatchMode && !NetManager.WaitForSession(5000)) {
                        Logger.info("BATCH1", "Can't get Session for Batch process", false);
                        return null;
                    }
                    // The method name is registered under its CRC32 hash before any naming rule
                    // changes the displayed service name.
                    int serviceKey = AriesCRC32.hash(serviceName);
                    AgentText.addMethod(serviceKey, serviceName);
                    string serviceNameToApply = null;
                    int serviceKeyToApply = 0;
                    // A new service is named from the method name in the configured ntype form; an
                    // existing service keeps its current name as the base for renaming by
                    // arguments.
                    if (activeObject == null) {
                        serviceNameToApply = ApplyNtypeOption(ConfValue.s_profile_service_ntype, serviceName);
                    } else {
                        serviceNameToApply = activeObject.ServiceName;
                    }
                    // A non-empty tsn= or tsa= result from the arguments overrides the base name;
                    // an empty result keeps it.
                    string newServiceName = ApplyServiceNameParamChange(serviceNameToApply, args, profileType, paramInfo);
                    if (!string.IsNullOrEmpty(newServiceName))
                        serviceNameToApply = newServiceName;

                    if (!String.IsNullOrEmpty(serviceNameToApply))
                    {
                        if (activeObject == null)
                        {
                            Parameter.FromArgObjectList(thisObject, args);
                            ServiceContext serverContext = null;
                            // The new service is keyed by the hash of the raw method name and
                            // carries the derived display name; serviceKeyToApply is still 0 at
                            // this point.
                            AsyncNonHttpContext newActiveObjectServerContext = ProfileServiceProxy.ServiceImpl.startAsyncService(RemoteCallTypeDef.CUSTOM, serviceKey, serviceName, serviceKeyToApply, serviceNameToApply, null, null, null) as AsyncNonHttpContext;
                            if (newActiveObjectServerContext != null){
                                serverContext = newActiveObjectServerContext;
                                context.AsyncServerContext = newActiveObjectServerContext;
                                // The new context is published through AsyncNonHttpContextAccessor
                                // and AsyncLocalFacade is initialized before the profiled method
                                // body runs.
                                AsyncNonHttpContextAccessor.SetContext(newActiveObjectServerContext);
                                AsyncLocalFacade.InitializeAsyncLocal();
                            }
                            if (serverContext != null)
                            {
                                // User, guid and client-ip values from the arguments are applied
                                // to the new ActiveObject, which then replaces the context's
                                // active object.
                                ApplyServiceUserGuidClientIpParam(serverContext.activeObject, args, profileType, paramInfo);
                                context.activeObject = serverContext.activeObject;
                                // Batch processes also register the context with Batch and log the
                                // command line, through AddBatchContext.
                                if (isBatchMode) AddBatchContext(context, serverContext);
                            }
                        }
                        else
                        {
                            // With an existing service only its name changes, and the new name is
                            // registered under its own hash.
                            serviceKeyToApply = AriesCRC32.hash(serviceNameToApply);
                            activeObject.ServiceName = serviceNameToApply;
                            AgentText.addServiceName(serviceKeyToApply, serviceNameToApply);
                        }
                    }
                    // The context is returned even when no name resolved and no service started,
                    // so the Postprocess still runs its return-value rules.
                    return context;
                }

                // From here on the method is recorded inside a request already in progress;
                // without one there is nothing to attach to.
                if (activeObject == null)
                    return null;

                string newServiceName2 = "";
                // With s_service_append_naming_use_first_execute on, argument renaming runs only
                // until the name has changed once. The method-append rule below is applied
                // regardless and wins whenever it produces a name.
                if (!ConfValue.s_service_append_naming_use_first_execute || !activeObject.service_name_changed)
                    newServiceName2 = ApplyServiceNameParamChange(activeObject.ServiceName, args, profileType, paramInfo) ?? "";
                string serviceName2 = ApplyServiceAppendName(activeObject.ServiceName, serviceName, profileType);
                if (!String.IsNullOrEmpty(serviceName2))
                    newServiceName2 = serviceName2;
                if (!String.IsNullOrEmpty(newServiceName2))
					activeObject.ServiceName = newServiceName2;
				// The service name is re-registered under the active object's ServiceHash whether
				// or not it changed.
				AgentText.addServiceName(activeObject.ServiceHash, activeObject.ServiceName);

				ApplyServiceUserGuidClientIpParam(activeObject, args, profileType, paramInfo);
                
                bool isMethodExternalCallProfileStarted = false;
                // 1048577 is bits 0 and 20, which request an external call; 2097153 adds bit 21 to
                // take its name from the tcn= argument spec.
                if ((profileType & 1048577) == 1048577)
                {
                    string txName = null;
                    if (args != null && ((profileType & 2097153) == 2097153))
                        txName = GetText(args, "tcn=", "", paramInfo, false, ConfValue.s_profile_method_parameter_value_length);
                    if (!string.IsNullOrEmpty(txName))
                        activeObject.ExternalCallName = txName;
                    // If an external call is already open and nesting is disabled, no new one
                    // starts; the flag is then set only when bits 0 and 22 ask for the external
                    // call to be named from the return value. Otherwise a method external call
                    // starts, named from the method name in the external-call ntype form.
                    if (activeObject.externalCallStarted && (!ConfValue.s_profile_externalcall_nested))
                        isMethodExternalCallProfileStarted = ((profileType & 4194305) == 4194305);
                    else if(serviceName != null)
                    {
                        int txKey = AriesCRC32.hash(serviceName);
                        txName = ApplyNtypeOption(ConfValue.s_profile_externalcall_ntype, serviceName);
                        int txNameKey = AriesCRC32.hash(txName);
                        context.txClientState = ProfileExternalCallImpl.startMethodExternalCall(activeObject, txKey, serviceName, txNameKey, txName, null) as PiExternalCall;
                        if (context.txClientState != null) isMethodExternalCallProfileStarted = true;
                    }
                }

                // Mask 5 is bits 0 and 2, which start a method record keyed by the method-name
                // hash. When arguments exist, the txm= spec renders them comma-separated in
                // brackets, each capped at s_profile_method_parameter_value_length, and stores
                // them as a PiMethodParameter.
                if (serviceName != null && ((profileType & 5) == 5))
                {
                    int methodKey = AriesCRC32.hash(serviceName);
                    AgentText.addMethod(methodKey, serviceName);
                    context.methodState = ProfileMethodImpl.Instance.startMethod(activeObject, methodKey) as ProfileMethodImpl.Stat;
                    if (context.methodState != null)
                    {
                        if (args != null)
                        {
                            PiMethodParameter param = new PiMethodParameter(activeObject) { key = methodKey };
                            string txm = GetText(args, "txm=", ",", paramInfo, true, ConfValue.s_profile_method_parameter_value_length);
                            param.param = txm;
                            activeObject.addProfile(param);
                        }
                        isMethodExternalCallProfileStarted = true;
                    }
                }

                // Without a started method or external call, the context is returned only when the
                // masked profile type exceeds 1; otherwise null tells the Postprocess there is
                // nothing to do.
                bool hasUserGuidClientIpProfile = ((profileType & -1438576555) > 1);
                if(!isMethodExternalCallProfileStarted && !hasUserGuidClientIpProfile) return null;

                return context;
			}catch{			
			}
			return null;
        }

        /// <summary>
        /// Adds the method context to Batch and logs the process command line as a message on the
        /// new ActiveObject; Profile_Postprocess removes the batch context when the async service
        /// ends.
        /// </summary>
        private static void AddBatchContext(MethodProfileContext context, ProfileServiceImpl.ServiceContext ctx) {
            ActiveObject o = context.activeObject;
            if (o == null) return;
            Batch.AddContext(context);
            ProfileMessageImpl.addMessage(o, "[CMD: " + Environment.CommandLine + "]");
        }
        
        /// <summary>
        /// Drops the parameter list from the last '(' onward: "A.B.Run(int)" becomes "A.B.Run"; a
        /// name without '(' is returned unchanged.
        /// </summary>
        private static string GetNtypeFullName(string methodName) {
            int lastIndex = methodName.LastIndexOf('(');
            if(lastIndex==-1) return methodName;
            return methodName.Substring(0, lastIndex);
        }
        
        /// <summary>
        /// Shapes a full method name by ntype after the parameter list is removed. For
        /// "A.B.Svc.Run(int)": 'F' returns it untouched, 'M' gives "Run", 'C' gives "Svc", and any
        /// other character gives "Svc.Run". A name with no '.' is returned without its parameters
        /// whatever the ntype.
        /// </summary>
        private static string ApplyNtypeOption(char ntype, string fullName) {
            
            if (ntype == 'F') return fullName;
            string typeAndMethodFullName = GetNtypeFullName(fullName);
            int classDivIndex = typeAndMethodFullName.LastIndexOf('.');
            if (classDivIndex != -1)
            {
                if (ntype == 'M') return typeAndMethodFullName.Substring(classDivIndex + 1);
                int namespaceDivIndex = typeAndMethodFullName.LastIndexOf('.', classDivIndex - 1);
                // With no second '.', the class starts at index 0; otherwise it starts just after
                // that dot.
                if (namespaceDivIndex == -1) namespaceDivIndex = 0;
				else namespaceDivIndex++;
                if (ntype == 'C') return typeAndMethodFullName.Substring(namespaceDivIndex, classDivIndex - namespaceDivIndex);
                return typeAndMethodFullName.Substring(namespaceDivIndex);
            }
            return typeAndMethodFullName;
        }

        /// <summary>
        /// Sets login, guid and client ip from the arguments named by uid=, gid= and cip=. The
        /// masks are bit 0 with bit 28, 30 and 15 respectively. Values are not length-capped, and
        /// an empty result leaves the existing field unchanged.
        /// </summary>
        private static void ApplyServiceUserGuidClientIpParam(ActiveObject o, object[] args, int profileType, string paramInfo)
        {
            if (o == null) return;
            if ((profileType & 268435457) == 268435457)
            {
                string user = GetText(args, "uid=", "", paramInfo, true);
                if(!String.IsNullOrEmpty(user)) o.login = user;
            }
            if ((profileType & 1073741825) == 1073741825)
            {
                string guid = GetText(args, "gid=", "", paramInfo, true);
                if (!String.IsNullOrEmpty(guid)) o.guid = guid;
            }
            if ((profileType & 32769) == 32769)
            {
                string clientIp = GetText(args, "cip=", "", paramInfo);
                if (!String.IsNullOrEmpty(clientIp)) o.ipaddr = IpUtil.toBytes(clientIp);
            }
        }
		
        /// <summary>
        /// Returns the new service name from the arguments, or "" when no rule applies. Bits 0 and
        /// 11 (mask 2049) replace the name with the tsn= arguments; bits 0 and 5 (mask 33) append
        /// the tsa= arguments after '+', so "Svc" with a tsa value of "7" becomes "Svc+7". The tsn
        /// rule is checked first and wins when it produces text.
        /// </summary>
        private static string ApplyServiceNameParamChange(string orgName, object[] args, int profileType, string paramInfo) 
        {
            if (args != null)
            {
                if ((profileType & 2049) == 2049)
                {
                    string newName = GetText(args, "tsn=", "", paramInfo, false, ConfValue.s_profile_method_parameter_value_length);
                    if (!String.IsNullOrEmpty(newName)) return newName;
                }
                if ((profileType & 33) == 33)
                {
					string newName = orgName + "+" + GetText(args, "tsa=", "", paramInfo, false, ConfValue.s_profile_method_parameter_value_length);
                    if (!String.IsNullOrEmpty(newName)) return newName;
                }
            }
            return "";
        }

        /// <summary>
        /// With bits 0 and 7 (mask 129) appends the method name in the
        /// s_service_append_naming_ntype form: service "Checkout" with method "A.B.Cart.Add(int)"
        /// and ntype 'M' gives "Checkout+Add". Returns "" when the flag is off or no method text
        /// results.
        /// </summary>
        private static string ApplyServiceAppendName(string serviceName, string methodName, int profileType)
        {
            if ((profileType & 129) == 129){
                string methodInfo = ApplyNtypeOption(ConfValue.s_service_append_naming_ntype, methodName ?? "");
                if (!String.IsNullOrEmpty(methodInfo)) return String.Format(serviceName + "+" + methodInfo);
            }
            return "";
        }

        /// <summary>
        /// Renders the arguments picked by one prefix of paramInfo. For paramInfo "uid=2|txm=0,1",
        /// prefix "txm=", separator ",", brackets on and args ["bob", 42], the index list "0,1"
        /// yields "(bob,42)". The list ends at the next '|' or at the end of paramInfo. Empty args,
        /// empty paramInfo or a missing prefix give "".
        /// </summary>
        private static string GetText(object[] args, string prefix, string separator, string paramInfo, bool includeBracket = false, int maxLengthPerEach = -1)
        {
			if(args==null || args.Length==0) return "";
            if (String.IsNullOrEmpty(paramInfo)) return "";
            int prefixStart = paramInfo.IndexOf(prefix);
            if (prefixStart == -1) return "";
            prefixStart += prefix.Length;
            int prefixEnd = paramInfo.IndexOf('|', prefixStart);
            if (prefixEnd == -1) prefixEnd = paramInfo.Length;
            string arguments = paramInfo.Substring(prefixStart, (prefixEnd - prefixStart));
            bool isValidArgIndexes = false;
            // The value "a" selects every argument in order.
            if (arguments == "a") return ArgToString(args, separator, includeBracket, maxLengthPerEach);
			string[] parsedArgsString = arguments.Split(',');
            int[] parsedArgs = new int[parsedArgsString.Length];
            for(int i = 0, cnt = parsedArgsString.Length; i < cnt; i++) {
				int arg;
				// Entries that are not integers become -1 and are skipped; if none parses, the
				// result is "" rather than an empty bracket pair.
				if(int.TryParse(parsedArgsString[i], out arg)){             
                    parsedArgs[i] = arg;
                    isValidArgIndexes = true;
				} else parsedArgs[i] = -1;
            }
            if (!isValidArgIndexes) return "";

            StringBuilder sb = new StringBuilder();
            bool isFirst = true;
            if(includeBracket) sb.Append("(");
            for(int i = 0; i < parsedArgs.Length; i++) {
                if (parsedArgs[i] != -1) {
                    if (!isFirst) sb.Append(separator); else isFirst=false;
                    object objValue = args[parsedArgs[i]];
                    AppendArg(sb, objValue, maxLengthPerEach);
                }
            }
            if(includeBracket) sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Null arguments print as "null". A maxLength of -1 appends the value unchanged; otherwise
        /// longer text is shortened with truncateWithEllipsis to that length.
        /// </summary>
        private static void AppendArg(StringBuilder sb, object objValue, int maxLength)
        {
            if(objValue==null){
                sb.Append("null");
                return;
            }
            if(maxLength == -1){
                sb.Append(objValue);
                return;
            }
            string strValue = (objValue.ToString() ?? "");
            if(strValue.Length>maxLength) strValue=strValue.truncateWithEllipsis(maxLength);
            sb.Append(strValue);
        }

        /// <summary>
        /// Joins every argument with the separator, optionally bracketed, applying the same
        /// per-argument rendering and cap as GetText.
        /// </summary>
        private static string ArgToString(object[] args, string separator, bool includeBracket, int maxLengthPerEach)
        {
            StringBuilder sb = new StringBuilder();
            bool isFirst = true;
            if(includeBracket) sb.Append("(");
            for(int i = 0; i < args.Length; i++) {
                if (!isFirst) sb.Append(separator); else isFirst=false;
                object objValue = args[i];
                AppendArg(sb, objValue, maxLengthPerEach);
            }
            if(includeBracket) sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Closes what Profile_Preprocess opened. Return-value naming and user, guid or ip rules
        /// run first, then either the async service ends or the method record and external call
        /// end, in that order. A context that is not a MethodProfileContext, or one without an
        /// active object, does nothing.
        /// </summary>
        public static void Profile_Postprocess(object context, object exception, object returnValue)
        {
            try
            {
                MethodProfileContext objContext = context as MethodProfileContext;
                if (objContext == null) return;
				ActiveObject activeObject = objContext.activeObject;
                if (activeObject == null) return;

				if (returnValue != null){
                    // The return text is cut to s_profile_method_return_value_length for every
                    // naming rule below.
                    string returnValueStr = (returnValue.ToString() ?? "").truncate(ConfValue.s_profile_method_return_value_length);
					// Bits 0 and 12 (mask 4097) replace the service name with the return text;
					// bits 0 and 6 (mask 65) append it after '+', under the same first-execute
					// rule as the Preprocess.
					if ((objContext.profileType & 4097) == 4097)
						activeObject.ServiceName = returnValueStr;
                    else if ((objContext.profileType & 65) == 65) {
						if (!ConfValue.s_service_append_naming_use_first_execute || !activeObject.service_name_changed)
							activeObject.ServiceName = String.Format("{0}+{1}", activeObject.ServiceName, returnValueStr);
					}
                    // Bits 0 with 29, 31 and 16 take login, guid and client ip from the return
                    // value.
                    ApplyServiceUserGuidClientIpReturn(activeObject, returnValue, objContext.profileType);
                }

                // A service started by Profile_Preprocess ends here, after a returned Task
                // completes if there is one; its batch context is removed and the method and
                // external-call steps are skipped.
                if(objContext.AsyncServerContext != null){
                    MethodProfile_AsyncPostprocess(objContext, exception as Exception, returnValue);
                    Batch.RemoveContext();
                    return;
                }

				if(objContext.methodState != null){
					// Bits 0, 2 and 4 (mask 21) record the return value, "(null)" for null. When
					// an external call was also started, the exception is handed only to
					// endExternalCall and the method ends without it.
					if ((objContext.profileType & 21) == 21){
                        PiMethodReturn ret = new PiMethodReturn(activeObject) { key = objContext.methodState.hash, ret = returnValue == null ? "(null)" : returnValue.ToString().truncateWithEllipsis(ConfValue.s_profile_method_return_value_length)};
						activeObject.addProfile(ret);
					}
					ProfileMethodImpl.Instance.endMethod(objContext.methodState, objContext.txClientState != null ? null : exception as Exception);
				}

                // Bits 0 and 22 name the current external call after the return text, "(null)"
                // when there is no return value.
                if ((objContext.profileType & 4194305) == 4194305)
                {
                    String extCallName = returnValue == null ? "(null)" : returnValue.ToString().truncate(ConfValue.s_profile_method_return_value_length);
                    int extCallKey = AriesCRC32.hash(extCallName);
                    activeObject.ExternalCallName = extCallName;
                }

                if (objContext.txClientState != null) ProfileExternalCallImpl.endExternalCall(objContext.txClientState, exception);
            }catch{			
			}
		}
		
        /// <summary>
        /// Ends the async service started by Profile_Preprocess. A non-Task return ends it
        /// immediately; a Task ends it in a continuation, using the task's exception only if it had
        /// already faulted when this ran. ObjectDisposedException ends it at once with no return
        /// value.
        /// </summary>
        [SecuritySafeCritical]
        public static void MethodProfile_AsyncPostprocess(MethodProfileContext objContext, Exception exception, Object returnValue)
        {
            Task task = null;
            Exception ex = exception;
            try 
            {
                task = returnValue as Task;
                if (task == null) {
                    MethodProfile_AsyncPostprocess_Task(objContext, ex, returnValue);
                    return;
                }
                if (objContext == null) return;
                try {
                    try {
                        if (task.IsFaulted) ex = task.Exception;
                    } catch {}
                    task.ContinueWith((connObj) => {
                        MethodProfile_AsyncPostprocess_Task(objContext, ex, returnValue);
                    }, 
                    TaskContinuationOptions.ExecuteSynchronously);
                } catch {}
            } 
            catch(ObjectDisposedException) 
            {
                MethodProfile_AsyncPostprocess_Task(objContext, ex, null);
            }
        }

        [SecuritySafeCritical]
        private static void MethodProfile_AsyncPostprocess_Task(MethodProfileContext objContext, Exception ex, Object returnValue) 
        {
            // Ends the service held in AsyncServerContext and removes the non-HTTP context
            // published by Profile_Preprocess.
            ProfileServiceProxy.ServiceImpl.endService(returnValue, objContext.AsyncServerContext, ex, AsyncNonHttpServiceTrace.Instance.endTrace);
            AsyncNonHttpContextAccessor.RemoveContext();
        }

        /// <summary>
        /// Applies return-value rules to login, guid and client ip; a null return changes nothing.
        /// The masks are bit 0 with bit 29, bit 31 and bit 16; -2147483647 is bits 31 and 0 in
        /// two's complement.
        /// </summary>
        private static void ApplyServiceUserGuidClientIpReturn(ActiveObject o, object returnValue, int profileType)
        {
            if (o == null || returnValue == null) return;
            string value = returnValue.ToString() ?? "";
            if ((profileType & 536870913) == 536870913)
                o.login = value;
            if ((profileType & -2147483647) == -2147483647)
                o.guid = value;
            if ((profileType & 65537) == 65537)
                o.ipaddr = IpUtil.toBytes(value);
        }
		
		/// <summary>
		/// Builds a SQL Server, Oracle or unknown-database endpoint from a connection string; null
		/// or empty input gives null. "Data Source=tcp:db01\SQLEXPRESS,1444" is traced as: drop
		/// "tcp:" at the ':', split "db01\SQLEXPRESS" from port 1444 at the ',', then drop the
		/// instance after '\', giving db01:1444. "." becomes the local machine name, and a missing
		/// server keeps the machine name with the provider's default port.
		/// </summary>
		public static OutgoingRemoteCallInfo parseConnectionString(string connectionString)
		{
	        try {
				if (string.IsNullOrEmpty(connectionString)) return null;
                IpPort targetIp = null;
				int port = 1433;
				string server = null;
                RemoteCallTypeDef callTypeDef = RemoteCallTypeDef.MSSQL;
	            string[] cprop = connectionString.Split(';');
	            int parsedConnStr = 0;
	            foreach (string cp in cprop)
	            {
	                string[] kv  = cp.Split('=');
	                if(kv.Length != 2) continue;
	                string key = kv[0].Trim().ToLower();
	                // The value is not trimmed, unlike the key, so spaces around the server name
	                // stay part of it.
	                string val = kv[1];
	                // parsedConnStr collects bit 1 for a server key and bit 2 for a provider key;
	                // once both are seen the loop stops, so later duplicates are not read.
	                if (key == "server" || key == "data source") {
	                    server = val; parsedConnStr |= 1;
	                } else if (key == "provider") {
						string provider = val.ToLower();
						// A Jet OLE DB provider is a file database: the type becomes
						// UNKNOWN_SQL_DATABASE, any server already read is dropped and scanning
						// stops, so the endpoint is the local machine.
						if (provider.IndexOf("microsoft.jet.oledb.") != -1)
						{
							callTypeDef = RemoteCallTypeDef.UNKNOWN_SQL_DATABASE;
							server = null; break;
						}
	                    else if (provider == "msdaora")
	                    {
	                        // The msdaora provider switches to Oracle with default port 1521; any
	                        // other provider keeps SQL Server with 1433.
	                        callTypeDef = RemoteCallTypeDef.ORACLE; port = 1521;
	                    } else
	                    {
							port = 1433; callTypeDef = RemoteCallTypeDef.MSSQL;
	                    }
	                    parsedConnStr |= 2;
	                }
	                if (parsedConnStr == 3) break;
	            }
	            targetIp = new IpPort(EnvironmentIndirect.MachineName, port);
				if (String.IsNullOrEmpty(server))
				{
                    OutgoingRemoteCallInfo outgoingRemoteCallInfo = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(callTypeDef, targetIp);
                    return outgoingRemoteCallInfo;
				}
				// Only a two-part split at ':' is treated as a protocol prefix; the part after the
				// colon is kept.
				string[] svrIpPortConnStr = server.Split(':');
				if (svrIpPortConnStr.Length == 2) server = svrIpPortConnStr[1];
				svrIpPortConnStr = server.Split(',');
				string svrIpConnStr = server; int svrPortConnStr = 1433;
				// A port after ',' overrides the default only when it parses as an integer;
				// otherwise the provider default stays.
				if (svrIpPortConnStr.Length == 2)
				{
					svrIpConnStr = svrIpPortConnStr[0];
					if (int.TryParse(svrIpPortConnStr[1], out svrPortConnStr)) targetIp.port = svrPortConnStr;
				}
				// A named instance after '\' is removed so only the host remains.
				svrIpPortConnStr = svrIpConnStr.Split(new[] {'\\'});
				if (svrIpPortConnStr.Length == 2) svrIpConnStr = svrIpPortConnStr[0];
				if (svrIpConnStr != ".") targetIp.ipAddress = svrIpConnStr; else targetIp.ipAddress = EnvironmentIndirect.MachineName;
                
				OutgoingRemoteCallInfo rci = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(callTypeDef, targetIp);
				return rci;
            } catch{
	        }
	        return null;
		}

        internal static object startDnsMethodCall(ActiveObject o, string argParam1)
        {
            // Starts a method record under the fixed DNS code hash; a null result means nothing is
            // recorded and null is returned.
            object context = ProfileMethodImpl.Instance.startMethod(o, InterceptionIndirect.dnsInternalGetHostByAddressCodeHash);
            if (context != null)
            {
                // The queried host name or address is stored as the method's parameter when given.
                if (argParam1 != null) {
					PiMethodParameter param = new PiMethodParameter(o) { key = InterceptionIndirect.dnsInternalGetHostByAddressCodeHash, param = argParam1 };
					o.addProfile(param);
                }
                return context;
            }
            return null;
        }
		
		internal static void endDnsMethodCall(object context, object exception)
		{
		    // Ends the DNS method record with the exception, if any.
		    ProfileMethodImpl.Instance.endMethod(context, exception as Exception);
		}
    //MANUAL

	//MANUAL
        public static string GetReferencePath(string moduleName, out int versionId, out System.Reflection.Assembly targetAssembly)
        {
            versionId = 0;
            targetAssembly = null;
            Assembly[] myAssembly = System.AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in myAssembly) {
                AssemblyName name = a.GetName();
                if(name != null && name.Name != null && name.Name.Equals(moduleName, StringComparison.OrdinalIgnoreCase))
                {
                    Version version = name.Version;
                    if(version != null){
                        versionId = (version.Major << 24 | version.Minor << 16 | version.Revision << 8 | version.Build);
                        targetAssembly = a;
                        return a.Location;
                    }
                }
            }
            return null;
        }
	//MANUAL

	//MANUAL
		public static Object IBMDB2ConnectionOpen2000_Preprocess(Object thisObject, ref Boolean bEndProcess)
        {
			// DB2 opens use the shared connection-open record; there is no try block here.
			return ProfileSQLImpl.connOpenStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }

		public static void IBMDB2ConnectionOpen2000_Postprocess(Object thisObject, Object context, Object exception)
        {
			// Ends the open record and takes the endpoint from the DB2 topology parser.
			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processIbmDataDb2ConnectionTopologyInfo);
        }

        /// <summary>
        /// Derives the DB2 endpoint from the first server or host key.
        /// "Server=db2host:50001;Database=X" gives db2host:50001; a host without ':' keeps the
        /// default 50000, and with no host key the endpoint is the local machine name. A stored
        /// endpoint for this connection is kept as is.
        /// </summary>
        public static void processIbmDataDb2ConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection){
            try {
                OutgoingRemoteCallInfo rci = o.GetDBConnectionEndpointInfo(dbConnection);
                string host = null; int port = 50000;
                if (rci != null) return;
                string[] cprop = dbConnection.ConnectionString.Split(';');
                foreach (string cp in cprop)
                {
                    string[] kv = cp.Split('=');
                    if (kv.Length != 2) continue;
                    string key = kv[0].Trim().ToLower();
                    string val = kv[1].Trim();
                    // Scanning stops at the first server or host key whether or not it carries a
                    // port, so a later Port key is not read.
                    if (key == "server" || key == "host") { host = val;
                        int portIndex = host.IndexOf(':');
                        if (portIndex == -1) break;
                        val = host.Substring(portIndex + 1);
                        int intPort;
                        if (int.TryParse(val, out intPort)) port = intPort;
                        host = host.Substring(0, portIndex);
                        break;
                    }
                }
                IpPort ipPort = new IpPort(EnvironmentIndirect.MachineName, port);

                if (String.IsNullOrEmpty(host)) {
                    rci = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.DB2, ipPort);
                    o.SetDBConnectionEndpointInfo(dbConnection, rci);
                    return;
                }
                ipPort.ipAddress = host;
                rci = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.DB2, ipPort);
                o.SetDBConnectionEndpointInfo(dbConnection, rci);
            } catch {
            }
        }

        public static object IbmDataDb2ReaderDispose2000_Preprocess(object a, ref bool _0)
        {
            // No record starts before the reader is disposed.
            return null;
        }
        
        public static void IbmDataDb2ReaderDispose2000_Postprocess(object thisObject, object a, object _0)
        {
			try{
                // Closes the tracked result set of this reader after Dispose.
                ProfileSQLImpl.rsCloseEnd(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
			} catch {				
			}
        }
        
        public static object IbmDataDb2ExecuteNonQuery2000_Preprocess(object thisObject, ref bool _0)
        {
            // DB2 commands are tagged DataProviderType.Unknown; the NonQuery, Scalar and Reader
            // hooks differ only in the QueryType their Postprocess passes.
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }
        
		public static void IbmDataDb2ExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int a)
        {
			// Ends as ExecuteNonQuery; the row count argument is not recorded.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
        }

        public static object IbmDataDb2ExecuteScalar2000_Preprocess(object thisObject, ref bool _0)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }
        
        public static void IbmDataDb2ExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object a)
        {
			// Ends as ExecuteScalar without the scalar value.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
        }

        public static object IbmDataDb2ExecuteReader2000_Preprocess(object thisObject, ref bool _0, CommandBehavior _1)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }

        public static void IbmDataDb2ExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
			// Ends as ExecuteReader and passes the returned reader on.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }

	/// <summary>
	/// Private field names read on the DB2 pool object and the CustomFieldInfo keys they are cached
	/// under.
	/// </summary>
	public const string _db2_pooltotal_fieldname = "_iPoolConns";
	public const string _db2_poolfree_fieldname = "_iFreeConns";
	public const string _db2_pooltotal_key = "PoolTotal";
	public const string _db2_poolfree_key = "PoolFree";

        public static object IBMDB2ConnectionResetPool2000_Preprocess(object _, ref bool _0)
        {
            return null;
        }

        public static void IBMDB2ConnectionResetPool2000_Postprocess(object _, object _0, object _1)
        {
			try{
                // A pool reset drops every DB2 pool registered with DBCManager, not only the one
                // being reset.
                DBCManager.removeAllPoolsByProviderType(DatabaseProviderDef.DB2);
            } catch {
			}
        }

        public static object IBMDB2SetEServerType2000_Preprocess(object _, ref bool _0)
        {
            return null;
        }
        
        public static void IBMDB2SetEServerType2000_Postprocess(object thisObject, object _, object exception)
        {
			// Registers the intercepted object as a DB2 pool only when the call did not throw.
			if(exception==null){
				try{
		            DBCManager.increasePool(thisObject, DatabaseProviderDef.DB2, IbmDb2InitializeCountFunc, IbmDb2GetCurrentCountFunc);
				} catch {}
			}
        }

        /// <summary>
        /// Caches both FieldInfo lookups, even null ones; the count reader checks each for null
        /// before use.
        /// </summary>
        private static void IbmDb2InitializeCountFunc(aries.runtime.DBCObject dbcObject, Object context)
        {
			try{
                Type pcType = context.GetType();
				dbcObject.CustomFieldInfo[_db2_pooltotal_key] = pcType.GetField(_db2_pooltotal_fieldname, BindingFlags.NonPublic | BindingFlags.Instance);
		        dbcObject.CustomFieldInfo[_db2_poolfree_key] = pcType.GetField(_db2_poolfree_fieldname, BindingFlags.NonPublic | BindingFlags.Instance);
			} catch {			}
        }
        
        /// <summary>
        /// Reads the total and free counts from the pool and reports usedCount as total minus free:
        /// 10 total and 4 free give maxCount 10 and usedCount 6. A missing key, null field or null
        /// value leaves zeros; a failure after the total is read keeps maxCount at 0 only if the
        /// free count step returns early first.
        /// </summary>
        private static void IbmDb2GetCurrentCountFunc(aries.runtime.DBCObject dbcObject, Object context, out int maxCount, out int usedCount)
        {
            maxCount = usedCount = 0;
			try{
                FieldInfo piPoolConns;
				if (!dbcObject.CustomFieldInfo.TryGetValue(_db2_pooltotal_key, out piPoolConns)) return;
				object valPoolConns = piPoolConns != null ? piPoolConns.GetValue(dbcObject.ConnectionRef.Target) : null;
				if(valPoolConns==null) return; int tValPoolConns = (int)valPoolConns;
                FieldInfo piPoolFree;
                if (!dbcObject.CustomFieldInfo.TryGetValue(_db2_poolfree_key, out piPoolFree)) return;
				valPoolConns = piPoolFree != null ? piPoolFree.GetValue(dbcObject.ConnectionRef.Target) : null;
                if (valPoolConns == null) return; int tValPoolFree = (int)valPoolConns;
				maxCount = tValPoolConns;
				usedCount = maxCount - tValPoolFree;
			} catch {			}
        }
        
	//MANUAL

	//MANUAL
		public static Object log4net_Preprocess(string title, object arg1)
		{
			// Starts a timed message titled like "log4net.info - <message>", with the message
			// capped at s_profile_method_parameter_value_length. Only string messages contribute
			// text, since arg1 is read through an 'as string' cast.
			string strArg1 = (arg1 as string).truncateWithEllipsis(ConfValue.s_profile_method_parameter_value_length);
			return ProfileMessageImpl.startTimeMessage(InterceptionIndirect.GetActiveObjectInstance(), title + " - " + strArg1);
		}
		
		public static Object log4netWithException_Preprocess(string title, object arg1, Exception arg2)
		{
			string strArg1 = (arg1 as string).truncateWithEllipsis(ConfValue.s_profile_method_parameter_value_length);
			// The exception's Message, when there is one, is added in parentheses: "log4net.error
			// - failed(Timeout)".
			return ProfileMessageImpl.startTimeMessage(InterceptionIndirect.GetActiveObjectInstance(), title + " - " + strArg1 + "(" + arg2?.Message + ")");
		}
		
		public static void log4net_Postprocess(object msg, object ex)
		{
			// Ends the timed message and passes s_logtrace_threshold along; a context that is not
			// a PiMessage arrives as null.
			ProfileMessageImpl.endTimeMessage(msg as PiMessage, ex as Exception, ConfValue.s_logtrace_threshold);
		}

		public static Object log4netInfo2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1)
		{
			// Each log level has a plain pair and a with-exception pair that differ only in the
			// title passed on; all their Postprocesses share log4net_Postprocess.
			return log4net_Preprocess("log4net.info", arg1);
		}

		public static void log4netInfo2000_Postprocess(Object thisObject, Object context, Object exception)
		{
			log4net_Postprocess(context, exception);
		}
		
		public static Object log4netInfoWithException2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1, Exception arg2)
		{
			return log4netWithException_Preprocess("log4net.info", arg1, arg2);
		}

		public static void log4netInfoWithException2000_Postprocess(Object thisObject, Object context, Object exception)
		{
			log4net_Postprocess(context, exception);
		}
		
		public static Object log4netError2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1)
		{
			return log4net_Preprocess("log4net.error", arg1);
		}

		public static void log4netError2000_Postprocess(Object thisObject, Object context, Object exception)
		{
			log4net_Postprocess(context, exception);
		}

		public static Object log4netErrorWithException2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1, Exception arg2)
		{
			return log4netWithException_Preprocess("log4net.error", arg1, arg2);
		}

		public static void log4netErrorWithException2000_Postprocess(Object thisObject, Object context, Object exception)
		{
			log4net_Postprocess(context, exception);
		}
		
		public static Object log4netDebug2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1)
		{
			return log4net_Preprocess("log4net.debug", arg1);
		}

		public static void log4netDebug2000_Postprocess(Object thisObject, Object context, Object exception)
		{
			log4net_Postprocess(context, exception);
		}
		
		public static Object log4netDebugWithException2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1, Exception arg2)
		{
			return log4netWithException_Preprocess("log4net.debug", arg1, arg2);
		}

		public static void log4netDebugWithException2000_Postprocess(Object thisObject, Object context, Object exception)
		{
			log4net_Postprocess(context, exception);
		}
		
		public static Object log4netWarn2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1)
		{
			return log4net_Preprocess("log4net.warn", arg1);
		}

		public static void log4netWarn2000_Postprocess(Object thisObject, Object context, Object exception)
		{
			log4net_Postprocess(context, exception);
		}
		
		public static Object log4netWarnWithException2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1, Exception arg2)
		{
			return log4netWithException_Preprocess("log4net.warn", arg1, arg2);
		}

		public static void log4netWarnWithException2000_Postprocess(Object thisObject, Object context, Object exception)
		{
			log4net_Postprocess(context, exception);
		}
		
		public static Object log4netFatal2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1)
		{
			return log4net_Preprocess("log4net.fatal", arg1);
		}

		public static void log4netFatal2000_Postprocess(Object thisObject, Object context, Object exception)
		{
			log4net_Postprocess(context, exception);
		}
		
		public static Object log4netFatalWithException2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1, Exception arg2)
		{
			return log4netWithException_Preprocess("log4net.fatal", arg1, arg2);
		}

		public static void log4netFatalWithException2000_Postprocess(Object thisObject, Object context, Object exception)
		{
			log4net_Postprocess(context, exception);
        }
    //MANUAL

	//MANUAL
		public static Object MicrosoftDataSqlClientExecuteReaderAsync2000_Preprocess(Object thisObject, ref Boolean bEndProcess, CommandBehavior _0, CancellationToken _1)
        {
			try{
                // Starts a Microsoft SQL query record; an exception from queryStart yields null.
                return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.MicrosoftSql, thisObject);
			} catch {				
			}
        	return null;
        }

        public static void MicrosoftDataSqlClientExecuteReaderAsync2000_Postprocess(Object thisObject, Object objContext, Object exception, Object returnValue)
        {
			// A null task or missing context records nothing; otherwise TaskTypeCache attaches the
			// continuation that ends the record. The MySqlConnector and Npgsql async reader hooks
			// route through here as well.
			if(returnValue==null || objContext==null) return;
            try {
                TaskTypeCache.SqlClientTypeCallContinueWith(thisObject, objContext, exception, returnValue);
            } catch {
            }
        }
	//MANUAL

	//MANUAL
		public static Object MongoCollectionBaseInsertOne2000_Preprocess<TDocument>(Object thisObject, ref Boolean a, TDocument _1, object _2, object _3)
		{
            // The inserted document is passed as the query detail; the Many, Delete and Update
            // hooks pass null instead.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERT", _1);
		}

		public static void MongoCollectionBaseInsertOne2000_Postprocess(Object _, Object context, Object ex)
		{
			// Every Mongo write operation ends as ExecuteScalar.
			ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, ex);
		}
		
		public static Object MongoCollectionBaseInsertMany2000_Preprocess<TDocument>(Object thisObject, ref Boolean bEndProcess, IEnumerable<TDocument> _1, object _2, object _3)
		{
            // InsertMany records no document detail, only the operation name.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERTMANY", null);
		}

		public static void MongoCollectionBaseInsertMany2000_Postprocess(Object thisObject, Object context, Object ex)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, ex);
		}
		
		public static Object MongoCollectionBaseDeleteOne2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object _1, object _2, object _3)
		{
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETE", null);
		}

		public static void MongoCollectionBaseDeleteOne2000_Postprocess(Object thisObject, Object context, Object ex, Object returnValue)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, ex);
		}

		public static Object MongoCollectionBaseDeleteMany2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1, object arg2, object arg3)
		{
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETEMANY", null);
		}

		public static void MongoCollectionBaseDeleteMany2000_Postprocess(Object thisObject, Object context, Object ex, Object returnValue)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, ex);
		}		

		public static Object MongoCollectionBaseUpdateOne2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1, object arg2, object arg3, object arg4)
		{
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATE", null);
		}

		public static void MongoCollectionBaseUpdateOne2000_Postprocess(Object thisObject, Object context, Object ex, Object returnValue)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, ex);
		}
		
		public static Object MongoCollectionBaseUpdateMany2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1, object arg2, object arg3, object arg4)
		{
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATEMANY", null);
		}

		public static void MongoCollectionBaseUpdateMany2000_Postprocess(Object thisObject, Object context, Object ex, Object returnValue)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, ex);
		}				

		public static Object MongoCollectionBaseReplaceOne2000_Preprocess<TDocument>(Object thisObject, ref Boolean bEndProcess, object _1, TDocument _2, object _3, object _4)
		{
            // ReplaceOne records the replacement document as its detail.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "REPLACE", _2);
		}

		public static void MongoCollectionBaseReplaceOne2000_Postprocess(Object thisObject, Object context, Object ex, Object returnValue)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, ex);
		}

		public static Object MongoCollectionExecuteReadOperation2000_Preprocess(Object thisObject, ref Boolean bEndProcess, object arg1, object _2, object _3, CancellationToken _4)
		{
			// The filter extracted from the second argument becomes the detail of a READ query.
			string filter = ProfileDocumentDbImpl.GetMongoDBFilter(_2);
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "READ", filter);
		}
		public static void MongoCollectionExecuteReadOperation2000_Postprocess(Object thisObject, Object context, Object ex, Object returnValue)
		{
			// Reads end as ExecuteReader with the returned cursor, unlike the writes.
			ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteReader, ex, returnValue);
		}

		public static object MongoDBAsyncCursorMoveNext2000_Preprocess(object thisObject, ref bool bEndProcess, CancellationToken arg1)
		{
			// No record starts; cursor progress is reported after MoveNext returns.
			return null;
		}
		
		public static void MongoDBAsyncCursorMoveNext2000_Postprocess(object thisObject, object context, object exception, bool returnValue)
		{
			// Reports MoveNext's boolean result for this cursor to rsDocumentRead.
			ProfileDocumentDbImpl.rsDocumentRead(InterceptionIndirect.GetActiveObjectInstance(), thisObject, exception as Exception, returnValue);
		}

		public static object MongoDBAsyncCursorDispose2000_Preprocess(object thisObject, ref bool bEndProcess, bool arg1)
		{
			return null;
		}
		
		public static void MongoDBAsyncCursorDispose2000_Postprocess(object thisObject, object context, object exception)
		{
			// Dispose is reported as a final read that returned false.
			ProfileDocumentDbImpl.rsDocumentRead(InterceptionIndirect.GetActiveObjectInstance(), thisObject, exception as Exception, false);
		}
	//MANUAL

	//MANUAL
        public const string _mongodb_driver_poolidle_propname = "DormantCount";
        /// <summary>
        /// Public property names read on the MongoDB driver pool and the CustomPropertyInfo keys
        /// they are cached under.
        /// </summary>
        public const string _mongodb_driver_poolbusy_propname = "UsedCount";
        public const string _mongodb_driver_poolidle_key = "MongodbDriverIdle";
        public const string _mongodb_driver_poolbusy_key = "MongodbDriverBusy";

        /// <summary>
        /// Resolves the two public properties on the pool's runtime type; if either is missing
        /// nothing is cached and counts stay zero.
        /// </summary>
        static void MongoDbDriverlInitializeCountFunc(DBCObject dbcObject, Object context)
        {
            try{
            Type t = context.GetType();
            PropertyInfo p = t.GetProperty(_mongodb_driver_poolidle_propname);
            if(p == null) return;
            PropertyInfo pCnt = t.GetProperty(_mongodb_driver_poolbusy_propname);
            if(pCnt == null) return;
			dbcObject.CustomPropertyInfo[_mongodb_driver_poolidle_key] = p;
            dbcObject.CustomPropertyInfo[_mongodb_driver_poolbusy_key] = pCnt;
            } catch {}
        }

        /// <summary>
        /// Reads both properties from the pool that ConnectionRef.Target refers to: DormantCount 3
        /// and UsedCount 5 give maxCount 8 and usedCount 5. A collected target, a missing key or a
        /// failed read leaves zeros.
        /// </summary>
        static void MongoDbDriverGetCurrentCountFunc(DBCObject dbcObject, Object context, out int maxCount, out int usedCount)
        {
            maxCount = usedCount = 0;
            try
            {
                PropertyInfo piIdle;
                if (!dbcObject.CustomPropertyInfo.TryGetValue(_mongodb_driver_poolidle_key, out piIdle)) return;
                PropertyInfo piUsed;
                if (!dbcObject.CustomPropertyInfo.TryGetValue(_mongodb_driver_poolbusy_key, out piUsed)) return;
                Object target = dbcObject.ConnectionRef.Target;
                if (target == null) return;
                int value = (int)piIdle.GetValue(target, null);
                int valuePv = (int)piUsed.GetValue(target, null);
                maxCount = value + valuePv;
                usedCount = valuePv;
            } catch {}
        }

		public static object MongoDBExclusiveConnectionPoolInitialize2000_Preprocess(object thisObject, ref bool bEndProcess)
		{
			return null;
		}
		
		public static void MongoDBExclusiveConnectionPoolInitialize2000_Postprocess(object thisObject, object context, object exception)
		{
			// Registers the pool only after Initialize succeeded; the Dispose hook below removes
			// it through decreasePool.
			if(exception!=null) return;
            try
            {
                DBCManager.increasePool(thisObject, DatabaseProviderDef.MONGODB, MongoDbDriverlInitializeCountFunc, MongoDbDriverGetCurrentCountFunc);
            }
			catch {
            }
		}

		public static object MongoDBExclusiveConnectionPoolDispose2000_Preprocess(object thisObject, ref bool bEndProcess)
		{
			return null;
		}
		
		public static void MongoDBExclusiveConnectionPoolDispose2000_Postprocess(object thisObject, object context, object exception)
		{
			// A pool is removed only when Dispose completed without an exception.
			if(exception!=null) return;
            try
            {
				DBCManager.decreasePool(thisObject);
            } catch {
            }

		}
		
		public static object MongoDBConnectionHelperAcquireConnection2000_Preprocess(object thisObject, ref bool bEndProcess, CancellationToken arg1)
		{
			// Placeholder pair; AcquireConnection is not recorded.
			return null;
		}
		
		public static void MongoDBConnectionHelperAcquireConnection2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
		}

		// C# Driver
		public static object MongoCollectionBaseInsertOneAsync2000_Preprocess<TDocument>(object thisObject, ref bool bEndProcess, TDocument arg1, object arg2, object arg3)
		{
            // Same INSERT start as the synchronous hook, with the document as detail.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERT", arg1);
		}

		public static void MongoCollectionBaseInsertOneAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
            // A null return value or missing context leaves the record unfinished; otherwise it
            // ends when the Task completes.
            if (returnValue == null || context == null) return; 
            try {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
		    } catch {}
		}

        /// <summary>
        /// Ends a Mongo query when its Task completes, tagged ExecuteScalar | Async. The Result
        /// property is found by reflection on the completed task because its result type differs
        /// between operations; a faulted task supplies its AggregateException as the error. A
        /// return value that is not a Task records nothing.
        /// </summary>
        public static void MongoDBTypeCallQueryEndContinueWith(object thisObject, object objContext, object exception, object returnValue)
        {
            if (objContext == null) return;
            Exception ex = exception as Exception;
            object recordResult = null;
            Task task = returnValue as Task;
            if (task != null) {
                task.ContinueWith((cmdObj) => {
                    try {
                        if (task.IsFaulted)  ex = task.Exception;
                        PropertyInfo resultProp = cmdObj.GetType().GetProperty("Result");
						if (resultProp != null) recordResult = resultProp.GetValue(cmdObj);
                        ProfileDocumentDbImpl.MongoDBQueryEnd(objContext, QueryType.ExecuteScalar  | QueryType.Async, ex, recordResult);
                    } catch{}
                }, TaskContinuationOptions.ExecuteSynchronously);
                return;
            }
        }
		
		public static object MongoCollectionBaseDeleteOneAsync2000_Preprocess(object thisObject, ref bool bEndProcess, object _1, object _2, object _3)
		{
            // Same DELETE start as the synchronous hook.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETE", null);
		}

		public static void MongoCollectionBaseDeleteOneAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
            if (returnValue == null || context == null) return; 
            try {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
		    } catch {}
		}

		public static object MongoCollectionBaseUpdateOneAsync2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3, object arg4)
		{
            // Same UPDATE start as the synchronous hook.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATE", null);
		}

		public static void MongoCollectionBaseUpdateOneAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
            if (returnValue == null || context == null) return; 
            try {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
		    } catch {}
		}

		public static object MongoCollectionBaseReplaceOneAsync2000_Preprocess<TDocument>(object thisObject, ref bool bEndProcess, object arg1, TDocument arg2, object arg3, object arg4)
		{
            // Same REPLACE start, with the replacement document as detail.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "REPLACE", arg2);
		}

		public static void MongoCollectionBaseReplaceOneAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
            if (returnValue == null || context == null) return; 
            try {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
		    } catch {}
		}

		public static object MongoCollectionBaseInsertManyAsync2000_Preprocess<TDocument>(object thisObject, ref bool bEndProcess, IEnumerable<TDocument> arg1, object arg2, object arg3)
		{
            // Same INSERTMANY start without document detail.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERTMANY", null);
		}

		public static void MongoCollectionBaseInsertManyAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
            if (returnValue == null || context == null) return; 
            try {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
		    } catch {}
		}

		public static object MongoCollectionBaseDeleteManyAsync2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3)
		{
            // Same DELETEMANY start.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETEMANY", null);
		}

		public static void MongoCollectionBaseDeleteManyAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
            if (returnValue == null || context == null) return; 
            try {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
		    } catch {}
		}		

		public static object MongoCollectionBaseUpdateManyAsync2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3, object arg4)
		{
            // Same UPDATEMANY start.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATEMANY", null);
		}

		public static void MongoCollectionBaseUpdateManyAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
            if (returnValue == null || context == null) return; 
            try {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
		    } catch {}
		}	

		public static object MongoCollectionExecuteReadOperationAsync2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3, CancellationToken arg4)
		{
			// Same READ start with the extracted filter as detail.
			string filter = ProfileDocumentDbImpl.GetMongoDBFilter(arg2);
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "READ", filter);
		}
		public static void MongoCollectionExecuteReadOperationAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
            // Unlike the synchronous read, the async read ends through the shared continuation as
            // ExecuteScalar | Async, with the task's Result as the result object.
            if (returnValue == null || context == null) return; 
            try {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
		    } catch {}
		}	

		public static object MongoDBAsyncCursorMoveNextAsync2000_Preprocess(object thisObject, ref bool bEndProcess, CancellationToken arg1)
		{
			// No record starts; the read result is reported when the task completes.
			return null;
		}
		
		public static void MongoDBAsyncCursorMoveNextAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			// The active object is captured before the continuation is attached, so the read is
			// reported against the call that started it. Faulted tasks report nothing; otherwise
			// the boolean result is reported with the synchronous exception, if any.
			ActiveObject ao = InterceptionIndirect.GetActiveObjectInstance();
			Task<bool> task = returnValue as Task<bool>;
			if(task==null) return;
			task.ContinueWith(
				(resultTask) => {
					if(resultTask.IsFaulted) {
						Exception ex = resultTask.Exception;
						return;
					}
					ProfileDocumentDbImpl.rsDocumentRead(ao, thisObject, exception as Exception, resultTask.Result);
				}
			);
		}
	//MANUAL

	//MANUAL
	public static object OOMExceptionCtor_Preprocess(object _, ref bool _0)
        {
            // Placeholder pair; the constructor is not recorded.
            return null;
        }
        
        public static void OOMExceptionCtor_Postprocess(object _, object _0, object _1)
        {
        }
		
		public static object TaskInnerInvoke1000_Preprocess(object thisObject, ref bool bEndProcess)
		{
			// Task bodies are recorded as a method under the fixed Task.Run code hash only when
			// s_async_task_trace is on.
			if(!ConfValue.s_async_task_trace) return null;
			try{
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileMethodImpl.Instance.startMethod(o, InterceptionIndirect.privateCoreLibTaskRunCodeHash);
			}catch{
			}
			return null;
		}
		
		public static void TaskInnerInvoke1000_Postprocess(object thisObject, object context, Object exception)
		{
			// Ends the method record with the exception from the task body, if any.
			ProfileMethodImpl.Instance.endMethod(context, exception as Exception);
		}

		public static object TaskDelay1000_Preprocess(object thisObject, ref bool bEndProcess, int arg1, CancellationToken arg2)
		{
			// Task.Delay calls are recorded as a method under the fixed Task.Delay code hash, with
			// no configuration switch.
			try{
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileMethodImpl.Instance.startMethod(o, InterceptionIndirect.privateCoreLibTaskDelayCodeHash);
			}catch{
			}
			return null;
		}
		
		/// <summary>
		/// The method record ends only when the delay task completes, so the recorded time covers
		/// the wait rather than the call that scheduled it.
		/// </summary>
		public static void TaskDelay1000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
		{
			Task task=returnValue as Task;
			if(task==null) return;
			if(objContext==null) return;
            Exception ex = exception as Exception;
			try {
				task.ContinueWith((notUsed) => {
					try{
						if (task.IsFaulted)  ex = task.Exception;
						ProfileMethodImpl.Instance.endMethod(objContext, ex);
					} catch{
					}
				}, TaskContinuationOptions.ExecuteSynchronously);
			} catch{
			}
		}

        public static object NpgsqlConnectionOpen2000_Preprocess(object thisObject, ref bool _0)
        {
			// Synchronous Npgsql opens use the shared open record; there is no try block here.
			return ProfileSQLImpl.connOpenStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }

        public static void NpgsqlConnectionOpen2000_Postprocess(object thisObject, object context, object exception)
        {
			// Ends the open record with the Npgsql topology parser.
			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processNpgsqlConnectionTopologyInfo);
        }

        public static object NpgsqlPoolManagerGetOrAdd2000_Preprocess(object _, ref bool _0, string _1, object _2)
        {
            return null;
        }

        public static void NpgsqlPoolManagerGetOrAdd2000_Postprocess(object _, object _0, object exception, object returnValue)
        {
            // Registers the pool returned by the pool manager under PostgreSQL only when the
            // lookup returned a pool without throwing.
            if (returnValue == null) return; if (exception != null) return; 
            try {
                DBCManager.increasePool(returnValue, DatabaseProviderDef.POSTGRESQL, NpgsqlInitializeCountFunc, NpgsqlGetCurrentCountFunc);
            }  catch {
                  }
        }

        /// <summary>
        /// Names of the private State field on the Npgsql pool and the Idle and Busy fields of its
        /// nested state type, with the CustomFieldInfo keys they are cached under.
        /// </summary>
        public const string _npgsql_poolstate_fieldname = "State";
        public const string _npgsql_poolidle_fieldname = "Idle";
        public const string _npgsql_poolbusy_fieldname = "Busy";
        public const string _npgsql_poolstate_key = "NpgsqlState";
        
        public const string _npgsql_poolidle_key = "NpgsqlIdle";
        public const string _npgsql_poolbusy_key = "NpgsqlBusy";
        
        /// <summary>
        /// Looks up State on the pool and Idle and Busy on Npgsql.ConnectorPool+PoolState from the
        /// same assembly; all three are cached only when each is found.
        /// </summary>
        private static void NpgsqlInitializeCountFunc(aries.runtime.DBCObject dbcObject, Object context)
        {
            try{
            Type cpType = context.GetType();
            FieldInfo piPoolState = cpType.GetField(_npgsql_poolstate_fieldname, BindingFlags.NonPublic | BindingFlags.Instance);
            if (piPoolState == null) return;
            Type psType = cpType.Assembly.GetType("Npgsql.ConnectorPool+PoolState");
            FieldInfo piIdle = psType.GetField(_npgsql_poolidle_fieldname, BindingFlags.NonPublic | BindingFlags.Instance);
            if (piIdle == null) return;
            FieldInfo piBusy = psType.GetField(_npgsql_poolbusy_fieldname, BindingFlags.NonPublic | BindingFlags.Instance);
            if (piBusy == null) return;
            dbcObject.CustomFieldInfo[_npgsql_poolstate_key] = piPoolState;
            dbcObject.CustomFieldInfo[_npgsql_poolidle_key] = piIdle;
            dbcObject.CustomFieldInfo[_npgsql_poolbusy_key] = piBusy;
            }  catch {
                      }
        }
        
        /// <summary>
        /// Reads the State value from the pool, then Idle and Busy from that value: Idle 3 and Busy
        /// 2 give maxCount 5 and usedCount 2. The casts require both fields to be short; any
        /// mismatch or missing piece leaves zeros.
        /// </summary>
        private static void NpgsqlGetCurrentCountFunc(aries.runtime.DBCObject dbcObject, Object context, out int maxCount, out int usedCount)
        {
            maxCount = usedCount = 0;

            try
            {
            FieldInfo piPoolState;
            if (!dbcObject.CustomFieldInfo.TryGetValue(_npgsql_poolstate_key, out piPoolState)) return;

            FieldInfo piIdle;
            if (!dbcObject.CustomFieldInfo.TryGetValue(_npgsql_poolidle_key, out piIdle)) return;

            FieldInfo piBusy;
            if (!dbcObject.CustomFieldInfo.TryGetValue(_npgsql_poolbusy_key, out piBusy)) return;

            object valPoolState = piPoolState != null ? piPoolState.GetValue(dbcObject.ConnectionRef.Target) : null;
            if(valPoolState == null) return;

			short valIdle = ((short)piIdle.GetValue(valPoolState)),
				  valBusy = ((short)piBusy.GetValue(valPoolState));
			maxCount = valIdle + valBusy; usedCount = valBusy;
            }  catch {}
        }

		/// <summary>
		/// Derives the PostgreSQL endpoint from server or host and port keys with default 5432:
		/// "Host=pg1;Port=5433" gives pg1:5433, and a missing host gives the local machine name. A
		/// stored endpoint for this connection is kept, and the loop stops once both keys are seen.
		/// </summary>
		public static void processNpgsqlConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection){
            try {
                OutgoingRemoteCallInfo rci = o.GetDBConnectionEndpointInfo(dbConnection);
                string host = null; int port = 5432;
                if (rci != null) return;
                string[] cprop = dbConnection.ConnectionString.Split(';');
                int pcount = 0;
                foreach (string cp in cprop)
                {
                    string[] kv = cp.Split('=');
                    if (kv.Length != 2) continue;
                    string key = kv[0].Trim().ToLower();
                    string val = kv[1].Trim();
                    if (key == "server" || key == "host") {
                        host = val; pcount |= 1;
                    } else if (key == "port"){
                        int intPort;
                        if (int.TryParse(val, out intPort)) port = intPort;
                        pcount |= 2;
                    }
                    if (pcount == 3) break;
                }
                IpPort ipPort = new IpPort(EnvironmentIndirect.MachineName, port);
                if (String.IsNullOrEmpty(host)) {
                    rci = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.POSTGRESQL, ipPort);
                    o.SetDBConnectionEndpointInfo(dbConnection, rci);
                    return;
                }
                ipPort.ipAddress = host;
                rci = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.POSTGRESQL, ipPort);
                o.SetDBConnectionEndpointInfo(dbConnection, rci);
            } catch {
            }
        }

        public static object NpgsqlDataReaderDispose2000_Preprocess(object _, ref bool _0, bool _1)
        {
            return null;
        }
        
        public static void NpgsqlDataReaderDispose2000_Postprocess(object thisObject, object _, object _0)
        {
            // Closes the tracked result set of this reader after Dispose.
            ProfileSQLImpl.rsCloseEnd(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }
        
        
        public static object PostgreExecuteNonQuery2000_Preprocess(object thisObject, ref bool _0)
        {
            // Synchronous Npgsql commands are tagged DataProviderType.Unknown, unlike the async
            // hooks which use DataProviderType.Npgsql.
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }
        
		public static void PostgreExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int a)
        {
			// Ends as ExecuteNonQuery without the row count.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
        }

        public static object PostgreExecuteScalar2000_Preprocess(object thisObject, ref bool _0)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }
        
        public static void PostgreExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object a)
        {
			// Ends as ExecuteScalar without the scalar value.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
        }        
        
        public static object PostgreExecuteReader2000_Preprocess(object thisObject, ref bool _0, CommandBehavior _1)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }

        public static void PostgreExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
			// Ends as ExecuteReader and passes the reader on.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }
        
	//MANUAL

	//MANUAL
		public static Object OracleConnectionOpen2000_Preprocess(Object thisObject, ref Boolean _0)
        {
			// The cast turns any result that is not a PiDBMessage into null so the Postprocess
			// returns early.
			return ProfileSQLImpl.connOpenStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject) as PiDBMessage;
        }

		public static void OracleConnectionOpen2000_Postprocess(Object thisObject, Object context, Object exception)
        {
			PiDBMessage piDBMessage = context as PiDBMessage;
			if (piDBMessage == null) return;
			// After the open ends, the connection counts as non-pooled unless the pool hook has
			// flagged this ActiveObject with SQL_CONNECTION_POOLED.
			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processOracleConnectionTopologyInfo);
			ActiveObject activeObject = piDBMessage.activeObject;
			if (activeObject == null) return;
			if(activeObject.ExpandoFlags.ContainsKey(ExpandoEnumKey.SQL_CONNECTION_POOLED)) return;
			DBCManager.increaseNonPoolConnectionCount(thisObject);
        }

        public static object OracleConnectionPoolGetConnection2000_Preprocess(object _, ref bool _0, object _1)
        {
            return null;
        }
        
        public static void OracleConnectionPoolGetConnection2000_Postprocess(object _, object _0, object exception, int _1)
        {
            if (exception == null){
                // A successful pool fetch flags the current ActiveObject as using a pooled
                // connection; nothing in this class clears the flag, so later opens and closes on
                // the same ActiveObject also skip the non-pooled count.
                ActiveObject o = ActiveObjectMeter.CurrentActiveObject; if(o==null) return;
                o.ExpandoFlags[ExpandoEnumKey.SQL_CONNECTION_POOLED] = 1;
            }
        }
        
        public static object OracleConnectionClose2000_Preprocess(object thisObject, ref bool _0)
        {
            return ProfileSQLImpl.connCloseStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }

        public static void OracleConnectionClose2000_Postprocess(object thisObject, object context, object _)
        {
            PiDBMessage piDBMessage = context as PiDBMessage;
            if (piDBMessage == null) return;
            ActiveObject activeObject = piDBMessage.activeObject;
			// Uses the same flag test as the open hook to decide whether to decrement the
			// non-pooled count, before the close record ends.
			if(activeObject != null && !activeObject.ExpandoFlags.ContainsKey(ExpandoEnumKey.SQL_CONNECTION_POOLED)) 
				DBCManager.decreaseNonPoolConnectionCount(thisObject);
            ProfileSQLImpl.connCloseEnd(context, thisObject);
        }
        
        public static object OracleExecuteReader2111620_Preprocess(object thisObject, ref bool _0, bool _1, bool _2, CommandBehavior _3)
        {
            // Oracle reader execution starts a query record tagged Oracle.
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Oracle, thisObject);
        }

        public static void OracleExecuteReader2111620_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
			// Ends as ExecuteReader and passes the reader on.
			ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }

        public static object OracleDataReaderRead2111620_Preprocess(object _, ref bool _0)
        {
            return null;
        }
        
        public static void OracleDataReaderRead2111620_Postprocess(object thisObject, object _, object _0, bool returnValue)
        {
            // Each Read reports its boolean result for this reader; no exception is passed.
            ProfileSQLImpl.rsNextRead(InterceptionIndirect.GetActiveObjectInstance(), thisObject, null, returnValue);
        }

        public static object OracleDataReaderDispose2111620_Preprocess(object _, ref bool _0, bool _1)
        {
            return null;
        }
        
        public static void OracleDataReaderDispose2111620_Postprocess(object thisObject, object _, object _1)
        {
            // Closes the tracked result set after Dispose.
            ProfileSQLImpl.rsCloseEnd(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }
        
        public static object OracleConnectionPoolCtor2000_Preprocess(object _, ref bool _0, object _1, object _2)
        {
            return null;
        }
        
        public static void OracleConnectionPoolCtor2000_Postprocess(object thisObject, object _, object exception)
        {
            // Registers the pool after its constructor completes without an exception.
            if (exception == null) {
                DBCManager.increasePool(thisObject, DatabaseProviderDef.ORACLE, ODPInitializeCountFunc, ODPGetCurrentCountFunc);
            }
        }
        
        /// <summary>
        /// Reads the public m_counter field of the pool, then resolves total and totalAvailable on
        /// the counter's runtime type. The counter value must be non-null at this point, or the
        /// lookup throws and nothing is cached.
        /// </summary>
        private static void ODPInitializeCountFunc(aries.runtime.DBCObject dbcObject, Object context)
        {
            try
            {
            FieldInfo piCounter = context.GetType().GetField("m_counter", BindingFlags.Public | BindingFlags.Instance);
            if (piCounter == null) return;
            Type type = piCounter.GetValue(context).GetType();
            FieldInfo piTotal = type.GetField("total", BindingFlags.Public | BindingFlags.Instance);
            if (piTotal == null) return;
            FieldInfo piTotalAvailable = type.GetField("totalAvailable", BindingFlags.Public | BindingFlags.Instance);
            if (piTotalAvailable == null) return;
            dbcObject.CustomFieldInfo["Counter"] = piCounter;
            dbcObject.CustomFieldInfo["totalField"] = piTotal;
            dbcObject.CustomFieldInfo["usedField"] = piTotalAvailable;
            } catch{}
        }
        
        /// <summary>
        /// Reads the counter from the pool and reports usedCount as total minus totalAvailable:
        /// total 20 and totalAvailable 15 give maxCount 20 and usedCount 5. The key "usedField"
        /// holds the totalAvailable field.
        /// </summary>
        private static void ODPGetCurrentCountFunc(aries.runtime.DBCObject dbcObject, object _, out int maxCount, out int usedCount)
        {
            maxCount = usedCount = 0;
            try
            {
            FieldInfo piCounter;
            if (!dbcObject.CustomFieldInfo.TryGetValue("Counter", out piCounter)) return;
            FieldInfo piTotal;
            if (!dbcObject.CustomFieldInfo.TryGetValue("totalField", out piTotal)) return;
            FieldInfo piTotalAvailable;
            if (!dbcObject.CustomFieldInfo.TryGetValue("usedField", out piTotalAvailable)) return;
            
            object valCounter = piCounter.GetValue(dbcObject.ConnectionRef.Target);
            if (valCounter == null) return;
            maxCount = (int)piTotal.GetValue(valCounter);
            int valTotalAvailable = (int)piTotalAvailable.GetValue(valCounter);
            usedCount = maxCount -  valTotalAvailable;
            } catch {}
        }
        
        public static object OracleConnectionPoolDispose2000_Preprocess(object _, ref bool _0)
        {
            return null;
        }
        
        public static void OracleConnectionPoolDispose2000_Postprocess(object thisObject, object _, object _0)
        {
            DBCManager.decreasePool(thisObject);
        }
        
        public static object OracleConnectionPoolUpdateTotalCount2000_Preprocess(object thisObject, ref bool _0, int arg1, bool _2)
        {
            // Hands arg1 to DBCManager as the pool's pooled connection count before the
            // intercepted update runs.
            DBCManager.updatePoolingConnectionInPool(thisObject, arg1);
            return null;
        }
        
        public static void OracleConnectionPoolUpdateTotalCount2000_Postprocess(object _, object _0, object _1)
        {
        }
	//MANUAL

	//MANUAL
		public static object OracleManagedConnectionOpen4000_Preprocess(object thisObject, ref bool _0)
		{
            ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// On the first open with s_enable_oracle_managed_perf_counter set, turns on the
			// driver's performance counters. The flag is set before the call, so a failing
			// initialization is not tried again.
			if(ConfValue.s_enable_oracle_managed_perf_counter && !InterceptionIndirect._oracleManagedInitialized){
				InterceptionIndirect._oracleManagedInitialized = true;
				ODPManagedInitializeCountFunc(thisObject);
			}
			// The cast turns a result that is not a PiDBMessage into null.
			return ProfileSQLImpl.connOpenStart(o, thisObject) as PiDBMessage;
		}

		public static void OracleManagedConnectionOpen4000_Postprocess(object thisObject, object context, object exception)
		{
			// Ends the open record with the Oracle topology parser; unlike the unmanaged hook, no
			// non-pooled count is kept here.
			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processOracleConnectionTopologyInfo);
		}

        public static object OracleManagedExecuteReader412120_Preprocess(object thisObject, ref bool _0, bool _1, bool _2, CommandBehavior _3)
        {
            // Managed Oracle reader execution is tagged Oracle like the unmanaged driver.
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Oracle, thisObject);
        }

        public static void OracleManagedExecuteReader412120_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
			ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }

        public static object OracleManagedDataReaderRead412120_Preprocess(object _, ref bool _0)
        {
            return null;
        }
        
        public static void OracleManagedDataReaderRead412120_Postprocess(object thisObject, object _, object _0, bool returnValue)
        {
            // Each Read reports its boolean result for this reader.
            ProfileSQLImpl.rsNextRead(InterceptionIndirect.GetActiveObjectInstance(), thisObject, null, returnValue);
        }

        public static object OracleManagedDataReaderDispose412120_Preprocess(object _, ref bool _0, bool _1)
        {
            return null;
        }
        
        public static void OracleManagedDataReaderDispose412120_Postprocess(object thisObject, object _, object _0)
        {
            // Closes the tracked result set after Dispose.
            ProfileSQLImpl.rsCloseEnd(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }

        /// <summary>
        /// Reads the static PerformanceCounters property of OracleConfiguration in the driver's
        /// assembly and ORs a fixed mask into it, keeping bits already set. When the performance
        /// counter type cannot be found it logs PERF002 and changes nothing.
        /// </summary>
        private static void ODPManagedInitializeCountFunc(Object connectionObject)
        {
            try
            {
                Assembly asm = connectionObject.GetType().Assembly;
                if (!IsAvailablePerformanceCounter(asm)) {
					Logger.error("PERF002", "OracleManaged: Failed to load " + _performanceCounterTypeName, false);
                    return;
                }
                Type type = asm.GetType("Oracle.ManagedDataAccess.Client.OracleConfiguration");
                if (type == null) return;
                PropertyInfo piPerfCounter = type.GetProperty("PerformanceCounters", BindingFlags.Public | BindingFlags.Static);
                if (piPerfCounter != null) {
                    long longValue = 0;
                    object intValue = piPerfCounter.GetValue(null);
                    if(intValue != null) longValue = (long)(intValue);
                    long LongValue2 = 0x2c0;
                    piPerfCounter.SetValue(null, longValue | LongValue2, null);
                }
            }
            catch{
            }
        }

        private const string _performanceCounterTypeName = "System.Diagnostics.PerformanceCounter";
        
        /// <summary>
        /// Scans the driver's referenced assemblies and decides on the first one named "System" or
        /// the counter type name: it returns whether that assembly loads and exposes
        /// System.Diagnostics.PerformanceCounter, and false when the load throws. No matching
        /// reference gives false.
        /// </summary>
        public static bool IsAvailablePerformanceCounter(Assembly oracleAssembly)
        {
            try
            {
                AssemblyName[] asmNames = oracleAssembly.GetReferencedAssemblies();
                foreach (AssemblyName asmName in asmNames)
                {
                    if (asmName.Name != "System" && asmName.Name != _performanceCounterTypeName) continue;
                    Assembly refAsm = null;
                    try
                    {
                        refAsm = Assembly.Load(asmName.FullName);
                        if (refAsm != null) {
                            Type type = refAsm.GetType(_performanceCounterTypeName, false, false);
                            return type != null;
                        }
                    }
                    catch {}
                    return refAsm != null;
                }
            }
            catch {}
            return false;
        }
        
        public static object OracleManagedOraclePoolPerformanceCounterIncrement4000_Preprocess(object _, ref bool _0, int arg1, object _2, object _3)
        {
            // Know valid counter index: HardConnectsPerSecond = 0, HardDisconnectsPerSecond = 1, SoftConnectsPerSecond = 2, SoftDisconnectsPerSecond = 3,
            //                           NumberOfActiveConnectionPools = 4, NumberOfActiveConnections = 5, NumberOfFreeConnections = 6, NumberOfInactiveConnectionPools = 7,
            //                           NumberOfNonPooledConnections = 8, NumberOfPooledConnections = 9, NumberOfReclaimedConnections = 10, NumberOfStasisConnections = 11
            switch(arg1){
                // Only indexes 5 and 6 are mirrored into InterceptionIndirect; Interlocked keeps
                // updates from concurrent threads from being lost.
                case 5: Interlocked.Increment(ref InterceptionIndirect._dbActiveConnectionCounter); break;
                case 6: Interlocked.Increment(ref InterceptionIndirect._dbFreeConnectionCounter); break;
            }
            return null;
        }
        
        public static void OracleManagedOraclePoolPerformanceCounterIncrement4000_Postprocess(object _, object _0, object _1)
        {
        }

        public static object OracleManagedOraclePoolPerformanceCounterDecrement4000_Preprocess(object _, ref bool _0, int arg1, object _1, object _2)
        {
            // Decrements mirror the increment hook for the same two indexes; other indexes are
            // ignored.
            switch(arg1){
                case 5: Interlocked.Decrement(ref InterceptionIndirect._dbActiveConnectionCounter); break;
                case 6: Interlocked.Decrement(ref InterceptionIndirect._dbFreeConnectionCounter); break;
            }
            return null;
        }
        
        public static void OracleManagedOraclePoolPerformanceCounterDecrement4000_Postprocess(object _, object _0, object _1)
        {
        }
 	//MANUAL

	//MANUAL
		public static object SAPMiddlewareConnectorRfcFunctionInvoke4000_Preprocess(object thisObject, ref bool bEndProcess, object arg1)
		{
			// Placeholder pair; RFC function calls are not recorded.
			return null;
		}

		public static void SAPMiddlewareConnectorRfcFunctionInvoke4000_Postprocess(object thisObject, object context, object exception)
		{
		}
	//MANUAL

	//MANUAL
		public static object TraceInternalWriteObject2000_Preprocess(object a, ref bool _0, object arg1)
		{
			// Trace output is copied as a message onto the current ActiveObject only when
			// s_dump_diagnostics_trace_output is on; a null object is skipped.
			if(ConfValue.s_dump_diagnostics_trace_output && (arg1 != null))
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), arg1.ToString() ?? "");
			return null;
		}
		
		public static void TraceInternalWriteObject2000_Postprocess(object _, object _0, object _1)
        {
        }

		public static object TraceInternalWriteString2000_Preprocess(object a, ref bool _0, string arg1)
		{
			// String overloads pass the text through without a null check.
			if(ConfValue.s_dump_diagnostics_trace_output)
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), arg1);
			return null;
		}
		
		public static void TraceInternalWriteString2000_Postprocess(object _, object _0, object _1)
        {
        }

		public static object TraceInternalWriteObjectString2000_Preprocess(object a, ref bool _0, object arg1, string arg2)
		{
			if(ConfValue.s_dump_diagnostics_trace_output){
                // The format prints the first argument then the second: arg1 "done" and arg2
                // "Init" give "done: Init".
                string concatMsg = String.Format("{1}: {0}", arg2, arg1);
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), concatMsg);
            }
			return null;
		}
		
		public static void TraceInternalWriteObjectString2000_Postprocess(object _, object _0, object _1)
        {
        }
			
		public static object TraceInternalWriteStringString2000_Preprocess(object a, ref bool _0, string arg1, string arg2)
		{
			if(ConfValue.s_dump_diagnostics_trace_output){
                // Same "arg1: arg2" layout as the object-and-string overload.
                string concatMsg = String.Format("{1}: {0}", arg2, arg1);
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), concatMsg);
            }
			return null;
		}
		
		public static void TraceInternalWriteStringString2000_Postprocess(object _, object _0, object _1)
        {
        }

		public static object TraceInternalWriteLineObject2000_Preprocess(object a, ref bool _0, object arg1)
		{
			// WriteLine overloads record the same messages as Write; no line break is added.
			if(ConfValue.s_dump_diagnostics_trace_output && (arg1 != null))
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), arg1.ToString() ?? "");
			return null;
		}
		
		public static void TraceInternalWriteLineObject2000_Postprocess(object _, object _0, object _1)
        {
        }

		public static object TraceInternalWriteLineString2000_Preprocess(object a, ref bool _0, string arg1)
		{
			if(ConfValue.s_dump_diagnostics_trace_output)
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), arg1);
			return null;
		}
		
		public static void TraceInternalWriteLineString2000_Postprocess(object _, object _0, object _1)
        {
        }

		public static object TraceInternalWriteLineObjectString2000_Preprocess(object a, ref bool _0, object arg1, string arg2)
		{
			if(ConfValue.s_dump_diagnostics_trace_output){
                // Same "arg1: arg2" layout as the Write overloads.
                string concatMsg = String.Format("{1}: {0}", arg2, arg1);
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), concatMsg);
            }
			return null;
		}
		
		public static void TraceInternalWriteLineObjectString2000_Postprocess(object _, object _0, object _1)
        {
        }
			
		public static object TraceInternalWriteLineStringString2000_Preprocess(object a, ref bool _0, string arg1, string arg2)
		{
			if(ConfValue.s_dump_diagnostics_trace_output){
                string concatMsg = String.Format("{1}: {0}", arg2, arg1);
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), concatMsg);
            }
			return null;
		}
		
		public static void TraceInternalWriteLineStringString2000_Postprocess(object _, object _0, object _1)
        {
        }
	//MANUAL

        public static Object SocketReceive2000_Preprocess(Object a, ref Boolean _1, Byte[] arg1, Int32 arg2, Int32 arg3, SocketFlags arg4, ref SocketError arg5) 
        {
            // Socket receives start no record.
            return null ;
        }
	//MANUAL
		public static object DnsInternalGetHostByName_Preprocess(Object thisObject, ref Boolean bEndProcess, string arg1, bool arg2)
        {
            // DNS lookups are recorded only inside a current ActiveObject and with a non-null host
            // name.
            ActiveObject o = InterceptionIndirect.GetActiveObjectInstance() ; if(o==null) return null;
            if(arg1==null) return null;
            return startDnsMethodCall(o, arg1);
        }
		
        public static void DnsInternalGetHostByName_Postprocess(Object thisObject, Object context, Object exception, Object returnValue)
        {
            // Ends the DNS method record; a null context comes from a skipped start.
            endDnsMethodCall(context, exception);
        }

		public static object DnsInternalGetHostByAddress_Preprocess(Object _, ref Boolean _0, IPAddress arg1, bool _2)
        {
            ActiveObject o = InterceptionIndirect.GetActiveObjectInstance() ; if(o==null) return null;
            if(arg1==null) return null;
            // The address is recorded in its string form.
            return startDnsMethodCall(o, arg1.ToString());
        }
		
        public static void DnsInternalGetHostByAddress_Postprocess(Object a, Object context, Object exception, Object _0)
        {
            endDnsMethodCall(context, exception);
        }
		
		public static object DnsInternalGetHostByAddress2_Preprocess(Object a, ref Boolean _0, object arg1)
        {
            ActiveObject o = InterceptionIndirect.GetActiveObjectInstance() ; if(o==null) return null;
            if(arg1==null) return null;
            // The object argument is recorded through ToString, with "" for a null string result.
            return startDnsMethodCall(o, arg1.ToString() ?? "");
        }
		
        public static void DnsInternalGetHostByAddress2_Postprocess(Object a, Object context, Object exception, Object _0)
        {
            endDnsMethodCall(context, exception);
        }
    //MANUAL

	//MANUAL
        public static object SystemNetMailSmtpClientSend_Preprocess(Object thisObject, ref Boolean bEndProcess, MailMessage arg1)
        {
			try{
				// Sending is recorded as an external call only with a message, s_smtp_send_trace
				// on and a current ActiveObject. The call is named "[SMTP.Call] " plus the
				// recipient list capped at s_profile_method_return_value_length, or "SmtpClient"
				// when To is null.
				if (arg1 == null) return null;
                if (!ConfValue.s_smtp_send_trace) return null;
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				if (o == null) return null;
				string funcParam = (arg1.To == null) ? "SmtpClient" : "[SMTP.Call] " + arg1.To.ToString().truncateWithEllipsis(ConfValue.s_profile_method_return_value_length);
				return ProfileExternalCallImpl.startSystemNetMailSmtpClientSendTxCall(o, funcParam);
			} catch {
			}
			return null;
        }

		public static void SystemNetMailSmtpClientSend_Postprocess(Object thisObject, Object context, Object exception)
		{
			// Ends the SMTP external call with the exception, if any.
			ProfileExternalCallImpl.endSystemNetMailSmtpClientSendTxCall(thisObject, context, exception as Exception);
		}
    //MANUAL

	//MANUAL
		public static object StartWithCreateProcess4000_Preprocess(object thisObject, ref bool bEndProcess, global::System.Diagnostics.ProcessStartInfo arg1)
		{
            // Returns the start info as context so the Postprocess can report what was started.
            return arg1;
		}

		public static void StartWithCreateProcess4000_Postprocess(object thisObject, object context, object exception, bool returnValue)
		{
			// Logs the child process with arguments capped at
			// s_profile_method_parameter_value_length, for example "CHILD-PROC[name=cmd.exe,
			// arg=/c dir, result=True]"; nothing is logged without start info or a current
			// ActiveObject.
			ProcessStartInfo startInfo = context as ProcessStartInfo;
			if(startInfo==null) return;
            ActiveObject o = InterceptionIndirect.GetActiveObjectInstance(); if(o==null) return;
			string args = startInfo.Arguments.truncateWithEllipsis(ConfValue.s_profile_method_parameter_value_length);
            string msg = string.Format("CHILD-PROC[name={0}, arg={1}, result={2}]", startInfo.FileName, args, returnValue);
            ProfileMessageImpl.addMessage(o, msg);
		}
    //MANUAL

	//MANUAL
        public static Object SqlConnectionOpen2000_Preprocess(Object thisObject, ref Boolean _0)
        {
			// SqlClient opens use the shared open record without a try block.
			return ProfileSQLImpl.connOpenStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }

		public static void SqlConnectionOpen2000_Postprocess(Object thisObject, Object objContext, Object exception)
        {
			// Ends the open record with the SQL Server topology parser.
			ProfileSQLImpl.connOpenEnd(objContext, exception as Exception, processMssqlConnectionTopologyInfo);
        }

		
		/// <summary>
		/// Shared by the SqlClient, OleDb and ODBC open hooks. Parsing is left to
		/// parseConnectionString; a null result stores nothing, so the next open of the connection
		/// parses again, while a stored endpoint stops any further parsing.
		/// </summary>
		public static void processMssqlConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection)
		{
            try{
				if (dbConnection == null) return;
                OutgoingRemoteCallInfo rci = o.GetDBConnectionEndpointInfo(dbConnection);
                if (rci != null) return;
				rci = aries.Interception.parseConnectionString(dbConnection.ConnectionString);
				if (rci == null) return;
                o.SetDBConnectionEndpointInfo(dbConnection, rci);
            } catch {
            }
		}

        public static Object SqlConnectionClose2000_Preprocess(Object thisObject, ref Boolean _0)
        {
			// Starts a connection-close record.
			return ProfileSQLImpl.connCloseStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }

		public static void SqlConnectionClose2000_Postprocess(Object thisObject, Object objContext, Object _)
        {		
			// Ends the close record with the connection object.
			ProfileSQLImpl.connCloseEnd(objContext, thisObject);
        }
        
        public static object MssqlExecuteNonQuery2000_Preprocess(object thisObject, ref bool _0)
        {
            // SqlClient commands are tagged MicrosoftSql; the MySqlConnector sync hooks reuse the
            // matching ends.
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.MicrosoftSql, thisObject);
        }
        
		public static void MssqlExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int a)
        {
			// Ends as ExecuteNonQuery; the row count argument is not recorded.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
        }

        public static object MssqlExecuteScalar2000_Preprocess(object thisObject, ref bool _0)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.MicrosoftSql, thisObject);
        }
        
        public static void MssqlExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object a)
        {
			// Ends as ExecuteScalar without the scalar value.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
        }        
        
        public static object CoreSqlExecuteReader2000_Preprocess(object thisObject, ref bool _0, CommandBehavior _1)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.MicrosoftSql, thisObject);
        }

        public static void CoreSqlExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
			// Ends as ExecuteReader and passes the reader on.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }
        
        public static object SqlCeExecuteNonQuery2000_Preprocess(object thisObject, ref bool _0)
        {
            // SQL CE commands are tagged DataProviderType.Unknown.
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }
        
		public static void SqlCeExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int a)
        {
			// Ends as ExecuteNonQuery without the row count.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
        }

        public static object SqlCeExecuteScalar2000_Preprocess(object thisObject, ref bool _0)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }
        
        public static void SqlCeExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object a)
        {
			// Ends as ExecuteScalar without the scalar value.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
        }
        
        public static object SqlCeExecuteReader2000_Preprocess(object thisObject, ref bool _0, CommandBehavior _1)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }

        public static void SqlCeExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
			// Ends as ExecuteReader and passes the reader on.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }

        public static object SqlReaderRead2000_Preprocess(object _, ref bool _0)
        {
            return null;
        }
        
        public static void SqlReaderRead2000_Postprocess(object thisObject, object _, object _0, bool returnValue)
        {
            // Each Read reports its boolean result for this reader; no exception is passed.
            ProfileSQLImpl.rsNextRead(InterceptionIndirect.GetActiveObjectInstance(), thisObject, null, returnValue);
        }

        public static object SqlReaderClose2000_Preprocess(object _, ref bool _0)
        {
            return null;
        }

        public static object SqlReaderNextResult2000_Preprocess(object thisObject, ref bool _)
        {
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
            if (o == null) return null;
            // Clears result-set tracking before the reader moves to its next result, unlike the
            // MySqlConnector hook which does so afterwards.
            ProfileSQLImpl.ClearResultSet(o, thisObject);
			return null;
        }

        public static void SqlReaderNextResult2000_Postprocess(object _, object _0, object _1, bool _2)
        {
			
        }
        
        public static void SqlReaderClose2000_Postprocess(object thisObject, object _, object _0)
        {
            // Closes the tracked result set, but only within a current ActiveObject; the
            // MySqlConnector dispose hook calls this method directly.
            ActiveObject o = InterceptionIndirect.GetActiveObjectInstance(); if (o == null) return;
            ProfileSQLImpl.rsCloseEnd(o, thisObject);
        }
        
        public static object OleDbConnectionOpen2000_Preprocess(object thisObject, ref bool _0)
        {
            // OleDb opens share the open record.
            return ProfileSQLImpl.connOpenStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }

        public static void OleDbConnectionOpen2000_Postprocess(object thisObject, object objContext, object exception)
        {
            // OleDb uses the SQL Server topology parser, so its Provider key decides between SQL
            // Server, Oracle and unknown file databases.
            ProfileSQLImpl.connOpenEnd(objContext, exception as Exception, processMssqlConnectionTopologyInfo);
        }

        public static object OleDbConnectionClose2000_Preprocess(object thisObject, ref bool _0)
        {
            return ProfileSQLImpl.connCloseStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }

        public static void OleDbConnectionClose2000_Postprocess(object thisObject, object objContext, object _)
        {		
            // Ends the close record with the connection object.
            ProfileSQLImpl.connCloseEnd(objContext, thisObject);
        }

		public static object OledbExecuteNonQuery2000_Preprocess(object thisObject, ref bool _0)
        {
            // OleDb commands are tagged DataProviderType.Unknown.
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }
        
		public static void OledbExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int a)
        {
			// Ends as ExecuteNonQuery without the row count.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
        }

        public static object OledbExecuteScalar2000_Preprocess(object thisObject, ref bool _0)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }
        
        public static void OledbExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object _)
        {
			// Ends as ExecuteScalar without the scalar value.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
        }        
        
        public static object OledbExecuteReader2000_Preprocess(object thisObject, ref bool _0, CommandBehavior _1)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }

        public static void OledbExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
			// Ends as ExecuteReader and passes the reader on.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }
        
        public static object OdbcConnectionOpen2000_Preprocess(object thisObject, ref bool _0)
        {
            // ODBC opens share the open record.
            return ProfileSQLImpl.connOpenStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }

        public static void OdbcConnectionOpen2000_Postprocess(object thisObject, object objContext, object exception)
        {
            // ODBC also goes through the SQL Server connection-string parser.
            ProfileSQLImpl.connOpenEnd(objContext, exception as Exception, processMssqlConnectionTopologyInfo);
        }

        public static object OdbcConnectionClose2000_Preprocess(object thisObject, ref bool _0)
        {
            return ProfileSQLImpl.connCloseStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }

        public static void OdbcConnectionClose2000_Postprocess(object thisObject, object objContext, object _)
        {
            // Ends the close record with the connection object.
            ProfileSQLImpl.connCloseEnd(objContext, thisObject);
        }
        
        public static object SqlReaderClose2000_Preprocess(object _, ref bool _0, bool _1)
        {
            // Overload for a Close that takes a bool; it starts no record either.
            return null;
        }
        
		public static object OdbcExecuteNonQuery2000_Preprocess(object thisObject, ref bool _0)
        {
            // ODBC commands are tagged DataProviderType.Unknown.
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }
        
		public static void OdbcExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int a)
        {
			// Ends as ExecuteNonQuery without the row count.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
        }

        public static object OdbcExecuteScalar2000_Preprocess(object thisObject, ref bool _0)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }
        
        public static void OdbcExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object _)
        {
			// Ends as ExecuteScalar without the scalar value.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
        }        
        
        public static object OdbcExecuteReader2000_Preprocess(object thisObject, ref bool _0, CommandBehavior _1)
        {
            return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.Unknown, thisObject);
        }

        public static void OdbcExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
			// Ends as ExecuteReader and passes the reader on.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }
    //MANUAL

	public static object DbConnectionPoolStartup2000_Preprocess(object thisObject, ref bool _0)
        {
			// The pool is registered before Startup runs, with s_enable_db_pool_trace on; the
			// Postprocess removes it again if Startup threw.
			if(!ConfValue.s_enable_db_pool_trace) return null;
            DBCManager.increasePool(thisObject, DatabaseProviderDef.SystemData, SqlInitializeCountFunc, SqlGetCurrentCountFunc);
            return null;
		}
		
        public static void DbConnectionPoolStartup2000_Postprocess(object thisObject, object _, object exception)
        {
			if(ConfValue.s_enable_db_pool_trace && exception!=null) DBCManager.decreasePool(thisObject);
		}
        /// <summary>
        /// Caches the private _totalObjects field; a null lookup is stored and handled by the count
        /// reader.
        /// </summary>
        private static void SqlInitializeCountFunc(aries.runtime.DBCObject dbcObject, Object context)
        {
            try{
            Type type = context.GetType();
            dbcObject.CustomFieldInfo["TotalField"] = type.GetField("_totalObjects", BindingFlags.NonPublic | BindingFlags.Instance);
            } catch{}
        }
        
        /// <summary>
        /// maxCount comes from _totalObjects by reflection, 0 when the field or value is missing;
        /// usedCount comes from the DBCObject's ActiveConnection, not from the pool object.
        /// </summary>
        private static void SqlGetCurrentCountFunc(aries.runtime.DBCObject dbcObject, Object _, out int maxCount, out int usedCount)
        {
            maxCount = usedCount = 0;
            try
            {
            FieldInfo field;
            if (!dbcObject.CustomFieldInfo.TryGetValue("TotalField", out field)) return;
            object val = field != null ? field.GetValue(dbcObject.ConnectionRef.Target) : null;
            maxCount = 0; if (val != null) maxCount = (int)val;
            usedCount = dbcObject.ActiveConnection;
            } catch {}
        }

		public static Object DbConnectionPoolShutdown2000_Preprocess(Object _, ref Boolean _0)
		{
			return null;
		}

		public static void DbConnectionPoolShutdown2000_Postprocess(Object thisObject, Object _, Object _0)
		{
			// Shutdown removes the pool from DBCManager when pool tracing is on.
			if(ConfValue.s_enable_db_pool_trace) DBCManager.decreasePool(thisObject);			
		}
		
		public static Object DbConnectionPoolTryGetConnection4000_Preprocess(Object _, ref Boolean _0, Object _1, UInt32 _2, Boolean _3, Boolean _4, Object _5, ref Object _6)
		{
			return null;
		}

		public static void DbConnectionPoolTryGetConnection4000_Postprocess(Object thisObject, Object _, Object exception, Boolean _0)
		{
			// Each successful connection fetch is reported to DBCManager as taken from the pool,
			// with pool tracing on.
			if(ConfValue.s_enable_db_pool_trace && exception==null) DBCManager.updateConnectionInPool(thisObject, true);			
		}

		public static Object DbConnectionPoolGetConnection2000_Preprocess(Object _, ref Boolean _0, DbConnection _1)
		{
			return null;
		}

		public static void DbConnectionPoolGetConnection2000_Postprocess(Object thisObject, Object _, Object exception, Object _0)
		{
			// Same report as TryGetConnection for the other fetch path.
			if(ConfValue.s_enable_db_pool_trace && exception==null) DBCManager.updateConnectionInPool(thisObject, true);			
		}

		public static Object DbConnectionPoolDeactivateObject2000_Preprocess(Object _, ref Boolean _0, Object _1)
		{
			return null;
		}

		public static void DbConnectionPoolDeactivateObject2000_Postprocess(Object thisObject, Object _, Object _0)
		{
			// Deactivation reports a connection going back, the false counterpart of the fetch
			// reports.
			if(ConfValue.s_enable_db_pool_trace) DBCManager.updateConnectionInPool(thisObject, false);			
		}
		
        public static object DbConnectionInternalMakeNonPooledObject2000_Preprocess(object _, ref bool _0, object _1)
        {
            // One of two overloads for differing argument counts; neither starts a record.
            return null;
        }
		
		public static Object DbConnectionInternalMakeNonPooledObject2000_Preprocess(Object _, ref Boolean _0, Object _1, Object _2)
		{
			return null;
		}

		public static void DbConnectionInternalMakeNonPooledObject2000_Postprocess(Object thisObject, Object _, Object exception)
		{
			// A non-pooled connection that was created without an exception increases the
			// non-pooled count; the Dispose hook below decreases it.
			if(ConfValue.s_enable_db_pool_trace && exception==null) DBCManager.increaseNonPoolConnectionCount(thisObject);			
		}
		
		public static Object DbConnectionInternalDispose2000_Preprocess(Object _, ref Boolean _0)
		{
			return null;
		}

		public static void DbConnectionInternalDispose2000_Postprocess(Object thisObject, Object _, Object _0)
		{
			// Disposal decreases the non-pooled count whenever pool tracing is on.
			if(ConfValue.s_enable_db_pool_trace) DBCManager.decreaseNonPoolConnectionCount(thisObject);			
		}

		//SqlClient Async Task Interception
        public static Object SqlConnectionOpenAsync2000_Preprocess(Object thisObject, ref Boolean _0, CancellationToken _1)
        {
			try{
                // Starts the open record for OpenAsync; an exception here yields null.
                return ProfileSQLImpl.connOpenStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
			} catch {
			}
            return null;
        }

        public static void SqlConnectionOpenAsync2000_Postprocess(Object thisObject, Object objContext, Object exception, Object returnValue)
        {
			// The open record ends in a continuation when the returned Task completes, using a
			// fault's AggregateException and the SQL Server topology parser; a missing task or
			// context records nothing.
			Task task = returnValue as Task;
            if (task == null) return;
            if (objContext == null) return;
            try
            {
                Exception ex = exception as Exception;
                task.ContinueWith((connObj) => {
                    try{
                        if (task.IsFaulted)  ex = task.Exception;
                        ProfileSQLImpl.connOpenEnd(objContext, ex, processMssqlConnectionTopologyInfo);
                    } catch{
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);
            }
            catch
            {
            }
        }
        
		public static object MssqlExecuteNonQueryAsync2000_Preprocess(object thisObject, ref bool a, CancellationToken _1)
        {
			try{
                // Starts a MicrosoftSql query record for the async call; the MySqlConnector and
                // Npgsql async Postprocesses also rely on the matching end below.
                return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.MicrosoftSql, thisObject);
			} catch {
			}
			return null;
        }
        
		public static void MssqlExecuteNonQueryAsync2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
			// Expects a Task<int>: when it completes, a fault supplies the exception, otherwise
			// the row count is taken from Result, and the record ends tagged ExecuteNonQuery |
			// Async. A task that finishes with 3 rows passes queryResult 3.
			Task<int> task = returnValue as Task<int>;
            if (task == null) return;
            if (objContext == null) return;
            try
            {
                Exception ex = exception as Exception;
                int queryResult = 0;
                task.ContinueWith((cmdObj) => {
                    try{
                        if (task.IsFaulted)  ex = task.Exception;
                        else queryResult = cmdObj.Result;
						ProfileSQLImpl.queryEnd(objContext, thisObject, ex, QueryType.ExecuteNonQuery | QueryType.Async, queryResult);
                    } catch{
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);
            }
            catch
            {
            }
        }
        
        public static object MssqlExecuteScalarAsync2000_Preprocess(object thisObject, ref bool _0, CancellationToken _1)
        {
			try{
                // Starts a MicrosoftSql query record for ExecuteScalarAsync.
                return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), DataProviderType.MicrosoftSql, thisObject);
			} catch {
			}
			return null;
        }
        
        public static void MssqlExecuteScalarAsync2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
			// Expects a Task<object>: a fault supplies the exception, otherwise the scalar from
			// Result is passed to queryEnd, tagged ExecuteScalar | Async.
			Task<object> task = returnValue as Task<object>;
            if (task == null) return;
            if (objContext == null) return;
            Exception ex = exception as Exception;
            object scalarResult = null;
            try
            {
                task.ContinueWith((cmdObj) => {
                    try{
                        if (task.IsFaulted)  ex = task.Exception;
                        else scalarResult = cmdObj.Result;
						ProfileSQLImpl.queryEnd(objContext, thisObject, ex, QueryType.ExecuteScalar | QueryType.Async, scalarResult);
                    } catch{
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);
            }
            catch
            {
            }
        }      

		public static object SqlReaderReadAsync2000_Preprocess(object _, ref bool _0, CancellationToken _1)
        {
            // No record starts; the read result is reported when the task completes.
            return null;
        }
        
        public static void SqlReaderReadAsync2000_Postprocess(object thisObject, object _, object exception, object returnValue)
        {
			// A Task<bool> is reported through rsNextRead on completion with its Result, or the
			// fault's exception and false. The ActiveObject is looked up inside the continuation,
			// on whichever thread completes the task.
			Task<bool> task = returnValue as Task<bool>;
            if (task == null) return;
            Exception ex = exception as Exception;
			bool readResult = false;
			try{
                task.ContinueWith((readerArg) => {
                    try{
                        if (task.IsFaulted)  ex = task.Exception;
                       else readResult = readerArg.Result;
                       ProfileSQLImpl.rsNextRead(InterceptionIndirect.GetActiveObjectInstance(), thisObject, ex, readResult);
                    } catch{
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);
           } catch {
           }
		}
	//MANUAL

	//MANUAL
		public static object OracleClientOracleConnectionOpen2000_Preprocess(object thisObject, ref bool _0)
		{
			// System.Data.OracleClient opens use the shared open record.
			return ProfileSQLImpl.connOpenStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
		}

		public static void OracleClientOracleConnectionOpen2000_Postprocess(object thisObject, object context, object exception)
		{
			PiDBMessage dbMsg = context as PiDBMessage;
			if (dbMsg == null) return;
			// Every open that produced a PiDBMessage increases the non-pooled count, with no pool
			// flag check; the close hook below decreases it under the same PiDBMessage test.
			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processOracleConnectionTopologyInfo);
            DBCManager.increaseNonPoolConnectionCount(thisObject);
		}

		/// <summary>
		/// Parses Oracle connection strings, including descriptor form. Each ';' part is split at
		/// '(' and values are trimmed of spaces and ')': "Data
		/// Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=ora1)(PORT=1522)))" yields "HOST=ora1)"
		/// and "PORT=1522)))", giving ora1:1522. The default port is 1521, a missing host gives the
		/// local machine name, and a stored endpoint is kept.
		/// </summary>
		public static void processOracleConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection){
            OutgoingRemoteCallInfo rci = o.GetDBConnectionEndpointInfo(dbConnection);
            int port = 1521;
            if (rci != null) return;
            string[] cprop = dbConnection.ConnectionString.Split(';');
            string host = null; char[] trimChars = {' ', ')'}; 
            int flag = 0;
            foreach(string cpc in cprop){
                foreach(string cp in cpc.Split('(')){
                    string[] kv = cp.Split('=');
                    // Fewer than two pieces are skipped; with more, only the text between the
                    // first and second '=' is used.
                    if (kv.Length < 2) continue;
                    string key = kv[0].Trim().ToLower();
                    string val = kv[1].Trim(trimChars);
                    if (key == "host") {
                        host = val; flag |= 1;
                    } else if (key == "port"){
                        int intPort;
                        if (int.TryParse(val, out intPort)) port = intPort;
                        flag |= 2;
                    }
                    if (flag == 3) break;
                }
            }
            IpPort ipPort = new IpPort(EnvironmentIndirect.MachineName, port);
			if (String.IsNullOrEmpty(host)){
				rci = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.ORACLE, ipPort);
				o.SetDBConnectionEndpointInfo(dbConnection, rci);
				return;
			}
			ipPort.ipAddress = host;
			rci = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.ORACLE, ipPort);
			o.SetDBConnectionEndpointInfo(dbConnection, rci);
		}

		public static Object OracleClientOracleConnectionClose2000_Preprocess(Object thisObject, ref Boolean _0)
        {
            return ProfileSQLImpl.connCloseStart(InterceptionIndirect.GetActiveObjectInstance(), thisObject);
        }

        public static void OracleClientOracleConnectionClose2000_Postprocess(Object thisObject, Object objContext, Object _)
        {		
			// Only a PiDBMessage context decreases the non-pooled count and ends the close record.
			if(!(objContext is PiDBMessage)) return;
            DBCManager.decreaseNonPoolConnectionCount(thisObject);
            ProfileSQLImpl.connCloseEnd(objContext, thisObject);
        }
        
		public static object OracleExecuteNonQuery2000_Preprocess(object thisObject, ref bool _0)
		{
			// The same hooks serve several command types; only an exact
			// System.Data.OracleClient.OracleCommand is tagged Oracle, all others Unknown.
			DataProviderType dataProviderType = thisObject.GetType().FullName == "System.Data.OracleClient.OracleCommand" 
                ? DataProviderType.Oracle : DataProviderType.Unknown;
			return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), dataProviderType, thisObject);
		}
		
		public static void OracleExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int a)
		{
			// Ends as ExecuteNonQuery without the row count.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery);
		}

		public static object OracleExecuteScalar2000_Preprocess(object thisObject, ref bool _0)
		{
			// Same provider test as ExecuteNonQuery.
			DataProviderType dataProviderType = thisObject.GetType().FullName == "System.Data.OracleClient.OracleCommand" 
				? DataProviderType.Oracle : DataProviderType.Unknown;
			return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), dataProviderType, thisObject);
		}
		
		public static void OracleExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object a)
		{
			// Ends as ExecuteScalar without the scalar value.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar);
		}        
		
		public static object OracleExecuteReader2000_Preprocess(object thisObject, ref bool _0, CommandBehavior _1)
		{
			// Same provider test as ExecuteNonQuery.
			DataProviderType dataProviderType = thisObject.GetType().FullName == "System.Data.OracleClient.OracleCommand" 
				? DataProviderType.Oracle : DataProviderType.Unknown;
			return ProfileSQLImpl.queryStart(InterceptionIndirect.GetActiveObjectInstance(), dataProviderType, thisObject);
		}

		public static void OracleExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
		{
			// Ends as ExecuteReader and passes the reader on.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
		}
	//MANUAL

	//MANUAL
		[SecuritySafeCritical]
        public static object HttpClientHandlerSendAsync4000_Preprocess(object thisObject, ref Boolean bEndProcess, object arg1, CancellationToken arg2)
        {
			// HttpClient requests are recorded only with s_webrequest_trace on; the request and
			// the current ActiveObject go to Net45Proxy, which builds the context.
			if(!ConfValue.s_webrequest_trace) return null;
            ActiveObject o = InterceptionIndirect.GetActiveObjectInstance(); 
            return Net45Proxy.HttpClientHandlerSendAsync4000_Preprocess(o, arg1);
        }
        
		[SecuritySafeCritical]
        public static void HttpClientHandlerSendAsync4000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
			// Without a context from the Preprocess nothing is finished; otherwise Net45Proxy
			// handles the response or task.
			if (objContext == null) return;
			Net45Proxy.HttpClientHandlerSendAsync4000_Postprocess(thisObject, objContext, exception, returnValue);		
        }
	//MANUAL

	//MANUAL
		public static object SystemXmlXmlDocumentLoadXml2000_Preprocess(object _, ref bool _0, string arg1)
        {
			// With s_xmldoc_trace on and a current ActiveObject, sets the LoadXmlReader message
			// context and logs the document. Whether full content is logged depends on the content
			// switches, the length setting and the URL patterns; otherwise only the length is
			// logged.
			if(!ConfValue.s_xmldoc_trace) return null;
            ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
            if (o == null) return null;
            ProfileMessageImpl.SetContext(o, ProfileMessageContext.LoadXmlReader);
            if(ConfValue.s_xmldoc_trace_content && !String.IsNullOrEmpty(arg1)){
                if (ConfValue.s_xmldoc_trace_content_max_length < arg1.Length){
                    bool accepted = false;
                    if(ConfValue.s_xmldoc_trace_content_url_patterns != null){
                        // The service name must match one of the configured star patterns; with no
                        // patterns configured every service is accepted.
                        foreach(StarPatternMatch spm in ConfValue.s_xmldoc_trace_content_url_patterns){
                            if(spm.match(o.ServiceName)) {
                                accepted = true;
                                break;
                            }
                        }
                    } else accepted = true;
                    if(accepted) ProfileMessageImpl.addMessage(o, String.Format("LoadXml [Length {0}] {1}", arg1.Length, arg1));
                }
            } else {
                ProfileMessageImpl.addMessage(o, String.Format("LoadXml [Length = {0}]", arg1.Length));
            }
			// Returns the ActiveObject so the Postprocess can clear the LoadXmlReader context that
			// was set here.
			return o;
		}
		
		public static void SystemXmlXmlDocumentLoadXml2000_Postprocess(object _, object context, object _1)
        {
            if (context == null) return;
            // Clears the message context set by the Preprocess; null means none was set.
            ProfileMessageImpl.ClearContext(context as ActiveObject);
        }
        
        public static object SystemXmlXmlDocumentLoadFromFile2000_Preprocess(object _, ref bool _0, string arg1)
        {
			if(!ConfValue.s_xmldoc_trace) return null;
            if (!String.IsNullOrEmpty(arg1)){
                // Sets the LoadXmlReader context and logs the file name; an empty path sets no
                // context and returns null.
                ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
                ProfileMessageImpl.SetContext(o, ProfileMessageContext.LoadXmlReader);
                ProfileMessageImpl.addMessage(o, "LoadXml [File = " + arg1 + "]");
                return o;
			}
			return null;
		}

		public static void SystemXmlXmlDocumentLoadFromFile2000_Postprocess(object _, object context, object _1)
        {
            if (context == null) return;
            // Clears the context set for a file load.
            ProfileMessageImpl.ClearContext(context as ActiveObject);
        }

        public static object SystemXmlXmlDocumentLoadFromXmlReader2000_Preprocess(object _, ref bool _0, XmlReader arg1)
        {
			if(!ConfValue.s_xmldoc_trace) return null;
            // XmlReader loads add one message tagged with the LoadXmlReader context, without
            // setting a context to clear later.
            if (arg1 != null)
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), ProfileMessageContext.LoadXmlReader, "LoadXml [XmlReader]");
			return null;
		}

		public static void SystemXmlXmlDocumentLoadFromXmlReader2000_Postprocess(object _, object _0, object _1)
        {
        }

        public static object SystemXmlXmlDocumentSaveToFile2000_Preprocess(object _, ref bool _0, string arg1)
        {
			if(!ConfValue.s_xmldoc_trace) return null;
            // Saves to a file log the path; an empty path logs nothing.
            if (!String.IsNullOrEmpty(arg1))
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), "SaveTo [File = " + arg1 + "]");
			return null;
		}

		public static void SystemXmlXmlDocumentSaveToFile2000_Postprocess(object _, object _0, object _1)
        {
        }

        public static object SystemXmlXmlDocumentSaveToStream2000_Preprocess(object _, ref bool _0, Stream arg1)
        {
			if(!ConfValue.s_xmldoc_trace) return null;
            // Stream saves log only that a stream was the target.
            if (arg1 != null)
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), "SaveTo [Stream]");
			return null;
		}

		public static void SystemXmlXmlDocumentSaveToStream2000_Postprocess(object _, object _0, object _1)
        {
        }
		
        public static object SystemXmlXmlDocumentSaveToXmlWriter2000_Preprocess(object _, ref bool _0, XmlWriter arg1)
        {
			if(!ConfValue.s_xmldoc_trace) return null;
            // XmlWriter saves log only that a writer was the target.
            if (arg1 != null)
                ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), "SaveTo [XmlWriter]");
			return null;
		}

		public static void SystemXmlXmlDocumentSaveToXmlWriter2000_Postprocess(object _, object _0, object _1)
        {
        }
	//MANUAL

        internal enum CounterIndex : int
        {
            /// <summary>
            /// Index values with the same numbering as the Oracle managed counter hooks, which act
            /// only on 5 and 6.
            /// </summary>
            HardConnectsPerSecond = 0,
            HardDisconnectsPerSecond = 1,
            SoftConnectsPerSecond = 2,
            SoftDisconnectsPerSecond = 3,
            NumberOfActiveConnectionPools = 4,
            NumberOfActiveConnections = 5,
            NumberOfFreeConnections = 6,
            NumberOfInactiveConnectionPools = 7,
            NumberOfNonPooledConnections = 8,
            NumberOfPooledConnections = 9,
            NumberOfReclaimedConnections = 10,
            NumberOfStasisConnections = 11,
        }

        /// <summary>
        /// Has the same signature as the process…ConnectionTopologyInfo methods that the open hooks
        /// pass to connOpenEnd.
        /// </summary>
        public delegate void ProcessConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection);
} }
