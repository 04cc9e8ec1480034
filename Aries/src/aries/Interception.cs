/*
 * Static hook bodies that run around methods of database drivers, ASP.NET Core startup, log4net,
 * XmlDocument, sockets, DNS, HttpWebRequest, SMTP, process start, the Mongo driver and Task, plus
 * the generic Profile_Preprocess/Profile_Postprocess pair for configured methods. Hooks come in
 * _Preprocess/_Postprocess pairs: the object a preprocess returns is the context its postprocess
 * receives, together with the exception and return value, and a null context means there is
 * nothing to finish. Most bodies forward to ProfileSQLImpl, ProfileMessageImpl, ProfileMethodImpl,
 * ProfileExternalCallImpl or ProfileDocumentDbImpl, and async methods end their trace from a Task
 * continuation. Pool hooks register pool objects with DBCManager together with an initialize
 * function that caches reflected members on the DBCObject and a count function that reads them
 * later. Shared state lives in InterceptionIndirect counters and flags and in the lazily compiled
 * socket-state field accessors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Text;
using aries.command.handler;
using aries.core;
using aries.Annotations;
using aries.@extension;
using aries.lang.profile;
using aries.runtime;
using aries.runtime.tracer;
using aries.runtime.tracer.impl;
using aries.runtime.tracer.service;
using aries.net;
using aries.util;
using aries.Base;
using aries.control;
using System.Threading.Tasks;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using System.Reflection;
using System.Reflection.Emit;

namespace aries
{
	public class Interception
	{
		/// <summary>
		/// Non-public instance field names that MySqlConnectorInitializeCountFunc looks up on the
		/// pool object. The matching _key constants are the CustomFieldInfo keys under which the
		/// found FieldInfo objects are stored and from which MySqlConnectorGetCurrentCountFunc
		/// reads them back, so changing a key on one side only makes every later count read return
		/// 0.
		/// </summary>
		public const String _mysql_poolidle_fieldname = "m_leasedSessions";
		public const String _mysql_poolbusy_fieldname = "m_sessions";
		public const String _mysql_poolbusy_key = "MySqlConnectorBusy";
		public const String _mysql_poolidle_key = "MySqlConnectorIdle";
		
		/// <summary>
		/// DB2 pool field names and their CustomFieldInfo keys; IbmDb2GetCurrentCountFunc unboxes
		/// both fields as int and reports total minus free as the used count.
		/// </summary>
		public const String _db2_pooltotal_fieldname = "_iPoolConns";
		public const String _db2_poolfree_fieldname = "_iFreeConns";
		public const String _db2_pooltotal_key = "PoolTotal";
		public const String _db2_poolfree_key = "PoolFree";

		/// <summary>
		/// Npgsql names: State is a field on the pool object, while Idle and Busy are fields of the
		/// nested pool state type that NpgsqlInitializeCountFunc resolves by name; the three keys
		/// hold those FieldInfo objects.
		/// </summary>
		public const String _npgsql_poolstate_fieldname = "State";
		public const String _npgsql_poolidle_fieldname = "Idle";
		public const String _npgsql_poolbusy_fieldname = "Busy";
		public const String _npgsql_poolstate_key = "NpgsqlState";
		public const String _npgsql_poolidle_key = "NpgsqlIdle";
		public const String _npgsql_poolbusy_key = "NpgsqlBusy";

		/// <summary>
		/// The integer passed to the Oracle managed counter hooks is compared with these ordinals,
		/// so order matters: NumberOfActiveConnections is 5 and NumberOfFreeConnections is 6.
		/// Inserting or reordering members changes which calls move the shared counters.
		/// </summary>
		internal enum CounterIndex
		{
			HardConnectsPerSecond,
			HardDisconnectsPerSecond,
			SoftConnectsPerSecond,
			SoftDisconnectsPerSecond,
			NumberOfActiveConnectionPools,
			NumberOfActiveConnections,
			NumberOfFreeConnections,
			NumberOfInactiveConnectionPools,
			NumberOfNonPooledConnections,
			NumberOfPooledConnections,
			NumberOfReclaimedConnections,
			NumberOfStasisConnections
		};

		/// <summary>
		/// Searched by IsAvailablePerformanceCounter both as a referenced assembly name and as the
		/// type to find inside it.
		/// </summary>
		private const String _performanceCounterTypeName = "System.Diagnostics.PerformanceCounter";
        /// <summary>
        /// Name of the public instance field on System.Net.Sockets.Socket that the compiled
        /// accessors read and write; when Socket has no public field of this name the accessor
        /// builders return null.
        /// </summary>
        public const String socketStateField8neg1neg1neg1="_____socketState";
		/// <summary>
		/// Delegate shapes that GetPropertyExtensionCallback and SetPropertyExtensionCallback
		/// compile for the socket state field; the private statics cache the compiled delegates and
		/// stay null until the lazy properties further down build them.
		/// </summary>
		internal delegate object GetSystemNetSocketsSocketsocketStateCallbackDelegate8neg1neg1neg1(object thisObject);
		private static GetSystemNetSocketsSocketsocketStateCallbackDelegate8neg1neg1neg1 _getSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1;
		internal delegate void SetSystemNetSocketsSocketsocketStateCallbackDelegate8neg1neg1neg1(object thisObject, object value);
		private static SetSystemNetSocketsSocketsocketStateCallbackDelegate8neg1neg1neg1 _setSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1;
		/// <summary>
		/// Public property names read on the Mongo driver pool object, and the CustomPropertyInfo
		/// keys that hold the found PropertyInfo objects.
		/// </summary>
		public const String _mongodb_driver_poolidle_propname = "DormantCount";
		public const String _mongodb_driver_poolbusy_propname = "UsedCount";
		public const String _mongodb_driver_poolidle_key = "MongodbDriverIdle";
		public const String _mongodb_driver_poolbusy_key = "MongodbDriverBusy";

#region auto_generated_functions

		/// <summary>
		/// Passes the IApplicationBuilder to AspNetCoreProxy before ConfigureApp runs; the null
		/// return leaves the empty postprocess with no context.
		/// </summary>
		public static object WebApplicationBuilderConfigureApp6_Preprocess([Annotations.NotNull]object thisObject,ref bool bEndProcess, WebHostBuilderContext arg1, IApplicationBuilder arg2){
			AriesAspNetCoreProxy.AspNetCoreProxy.Initialize(arg2);
			return null;
		}

		public static void WebApplicationBuilderConfigureApp6_Postprocess([Annotations.NotNull]object thisObject, Object context, Object exception) {}

		public static object WebApplicationBuilderBuild6_Preprocess([Annotations.NotNull]object thisObject,ref bool bEndProcess){
			// The as-cast lets any other builder type pass through untouched; for a
			// WebApplicationBuilder the service collection reaches the context service proxy
			// before Build runs, while services can still be added.
			var _app = thisObject as WebApplicationBuilder;
			if (_app != null)
			{
				AriesAspNetCoreProxy.AspNetCoreContextServiceProxy.Initialize(_app.Services);
			}
			return null;
		}

		public static void WebApplicationBuilderBuild6_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue) {}

		public static object IfxDbConnectionInternalOpenConnection2000_Preprocess([Annotations.NotNull]object thisObject,ref bool bEndProcess, System.Data.Common.DbConnection arg1, object arg2)
		{
			// The connection arrives as arg1 rather than as thisObject, so arg1 is what
			// connOpenStart records; its result becomes the postprocess context.
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connOpenStart(o, arg1);
		}

		public static void IfxDbConnectionInternalOpenConnection2000_Postprocess(object thisObject, Object context, Object exception)
		{
			// connOpenEnd receives processIfxConnectionTopologyInfo as the delegate that fills in
			// the connection's endpoint.
			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processIfxConnectionTopologyInfo);
		}
		/// <summary>
		/// Signature shared by the process*ConnectionTopologyInfo methods in this class, so any of
		/// them can be handed to connOpenEnd.
		/// </summary>
		public delegate void ProcessConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection);
		/// <summary>
		/// Derives the Informix endpoint from the connection string, default port 1526. Example:
		/// "Server=ifxhost:9088;Database=d" gives host ifxhost and port 9088, "Server=ifxhost"
		/// keeps 1526, and a string with no server key falls back to the machine name. Any
		/// exception is swallowed, leaving the endpoint unset.
		/// </summary>
		public static void processIfxConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection){
			try {
				var remoteCall=o.GetDBConnectionEndpointInfo(dbConnection);
				String ip=null;
				int port=1526;
				// An endpoint already stored for this connection on this active object means the
				// string was parsed earlier, so nothing is redone.
				if(remoteCall!=null){
					return;
				}
				String connStr=dbConnection.ConnectionString;
				// Only exact key=value tokens are used, so a value that itself contains '=' is
				// skipped; keys are trimmed and lowercased before comparison.
				var tokens=connStr.Split(';');
				foreach(var token in tokens){
					var value=token.Split('=');
					if(value.Length==2){
						var k=value[0].Trim().ToLower();
						var v=value[1].Trim();
						if(k=="server"){
							ip=v;
							int portSepIndex=ip.IndexOf(':');
							// With no ':' the whole value is the host and the loop ends with the
							// default port still set.
							if(portSepIndex==-1){
								break;
							}
							v=ip.Substring(portSepIndex+1);
							int _port;
							// A non-numeric port keeps 1526, but the host is still cut at the ':'
							// below.
							if(Int32.TryParse(v,out _port)){
								port=_port;
							}
							ip=ip.Substring(0,portSepIndex);
							break;
						}
					}
				}
				// IpPort starts with the machine name as its address; that stays when no host was
				// found and is replaced by the parsed host otherwise.
				var ipPort=new IpPort(EnvironmentIndirect.MachineName,port);
				if(String.IsNullOrEmpty(ip)){
					remoteCall=OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.DB2,ipPort);
					o.SetDBConnectionEndpointInfo(dbConnection,remoteCall);
					return;
				}
				ipPort.ipAddress=ip;
				remoteCall=OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.DB2,ipPort);
				o.SetDBConnectionEndpointInfo(dbConnection,remoteCall);
			} catch {}
		}

		/// <summary>
		/// The Informix reader is recorded with DataProviderType.Unknown; thisObject is the
		/// command.
		/// </summary>
		public static object IfxSqlExecuteReader2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Data.CommandBehavior arg1)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void IfxSqlExecuteReader2000_Postprocess(object thisObject, Object context, Object exception, Object returnValue)
		{
			ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception,
			                        QueryType.ExecuteReader, returnValue);
		}

		public static object IfxConnectionHandleConnect1000_Preprocess([Annotations.NotNull]object thisObject,ref bool bEndProcess, String arg1)
		{
			return null;
		}

		public static void IfxConnectionHandleConnect1000_Postprocess([Annotations.NotNull]object thisObject, Object context, Object exception, System.Int16 returnValue)
		{
			// The connect and disconnect hooks start nothing; a zero Int16 return counts as
			// success and increments the shared active connection counter, and Interlocked keeps
			// it consistent when several threads connect at once.
			if(returnValue == 0) {
				Interlocked.Increment(ref InterceptionIndirect._dbActiveConnectionCounter);
			}
		}

		public static object IfxConnectionHandleDisconnect1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess)
		{
			return null;
		}

		public static void IfxConnectionHandleDisconnect1000_Postprocess([Annotations.NotNull]object thisObject, Object context, Object exception, System.Int16 returnValue)
		{
			// Mirrors the connect hook: a zero return decrements the same counter.
			if(returnValue == 0) {
				Interlocked.Decrement(ref InterceptionIndirect._dbActiveConnectionCounter);
			}
		}

		public static object IfxConnectionHandleReleaseHandle1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess)
		{
			return null;
		}

		public static void IfxConnectionHandleReleaseHandle1000_Postprocess([Annotations.NotNull]object thisObject, Object context, Object exception, System.Boolean returnValue)
		{
			// Only a true return from releasing the handle decrements the shared counter.
			if(returnValue) {
				Interlocked.Decrement(ref InterceptionIndirect._dbActiveConnectionCounter);
			}
		}


		public static object MySqlConnectorMySqlConnectionOpenAsync1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Nullable<System.Int32> arg1, System.Threading.CancellationToken arg2)
		{
			// Starts the open trace and marks whether the call runs synchronously; any failure
			// returns null, which makes the postprocess return early.
			try {
				var o=InterceptionIndirect.GetActiveObjectInstance();
				var ctx=ProfileSQLImpl.connOpenStart(o,thisObject) as PiDBMessage;
				if(ctx==null){
					return null;
				}
				// arg1 null or 0 counts as synchronous; for example arg1 = 1 sets IsSync false,
				// and the postprocess then waits on the returned Task.
				bool isSync=!arg1.HasValue || arg1.Value==0;
				ctx.IsSync=isSync;
				return ctx;
			} catch{}
			return null;
		}
		
		
		/// <summary>
		/// The synchronous path ends at once. The async path waits for the returned task.
		/// </summary>
		public static void MySqlConnectorMySqlConnectionOpenAsync1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			// A null context covers both a failed preprocess and a context of another type.
			var objContext=context as PiDBMessage;
			if(objContext==null) {
				return;
			}
			if(objContext.IsSync) {
				ProfileSQLImpl.connOpenEnd(context, exception as Exception, processMySqlConnectorConnectionTopologyInfo);
			} else {
				// Without a Task to wait on, nothing is ended on the async path.
				Task task=returnValue as Task;
				if(task==null){
					return;
				}
				try {
					Exception activeException=exception as Exception;
					// The continuation captures activeException and replaces it with the task's
					// AggregateException when the open faulted; ExecuteSynchronously runs it on
					// the thread that completes the task instead of queuing it separately.
					task.ContinueWith(delegate(Task connObj) {
						try {
							if(task.IsFaulted) {
								activeException=task.Exception;
							}
							ProfileSQLImpl.connOpenEnd(context,activeException,processMySqlConnectorConnectionTopologyInfo);
						} catch {}
					},TaskContinuationOptions.ExecuteSynchronously);
				} catch {}
			}
		}

		public static object MySqlConnectorCloseAsync1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Boolean arg1, System.Int32 arg2)
		{
			try {
				// arg2 equal to 0 is taken as a synchronous close; the flag travels to the
				// postprocess inside the context.
				bool isSync=(arg2==0);
				var o=InterceptionIndirect.GetActiveObjectInstance();
				var ctx=ProfileSQLImpl.connCloseStart(o,thisObject) as PiDBMessage;
				if(ctx!=null){
					ctx.IsSync=isSync;
					return ctx;
				}
			} catch{}
			return null;
		}
		
		
		public static void MySqlConnectorCloseAsync1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			try {
				var objContext=context as PiDBMessage;
				if(objContext==null) {
					return;
				}
				// Both branches reuse shared helpers: the synchronous one ends the close at once
				// through SqlConnectionClose2000_Postprocess, the async one hands off to
				// NpgsqlConnectionCloseAsync2000_Postprocess, which ends it when the returned Task
				// completes and does nothing when returnValue is not a Task.
				if(objContext.IsSync) {
					SqlConnectionClose2000_Postprocess(thisObject,context,exception);
				}else{
					NpgsqlConnectionCloseAsync2000_Postprocess(thisObject,context,exception,returnValue);
				}
			} catch{}
		}
		
		public static object MySqlConnectorExecuteNonQuery1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess)
		{
			try {
				var o=InterceptionIndirect.GetActiveObjectInstance();
				// The as PiSql cast turns any other context type into null, and the postprocess
				// tests for the same type.
				return ProfileSQLImpl.queryStart(o, DataProviderType.MySql, thisObject) as PiSql;
			} catch{}
			return null;
		}

		public static void MySqlConnectorExecuteNonQuery1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, System.Int32 returnValue)
		{
			try {
				var objContext=context as PiSql;
				if(objContext==null) {
					return;
				}
				// Forwards to the SQL Server NonQuery postprocess; the Int32 result is not
				// recorded, so 0 is passed.
				MssqlExecuteNonQuery2000_Postprocess(thisObject,context,exception,0);
			} catch{}
		}

		public static object MySqlConnectorExecuteNonQueryAsync1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Threading.CancellationToken arg1)
		{
			// The async variant starts exactly like the synchronous one; the CancellationToken
			// plays no part.
			return MySqlConnectorExecuteNonQuery1000_Preprocess(thisObject, ref bEndProcess);
		}

		public static void MySqlConnectorExecuteNonQueryAsync1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			try {
				var objContext=context as PiSql;
				if(objContext==null) {
					return;
				}
				// The shared helper proceeds only when returnValue is a Task<int>; any other task
				// type ends nothing.
				MssqlExecuteNonQueryAsync2000_Postprocess(thisObject,context,exception,returnValue);
			} catch{}
		}
		
		public static object MySqlConnectorExecuteScalar1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess)
		{
			try {
				var o=InterceptionIndirect.GetActiveObjectInstance();
				return ProfileSQLImpl.queryStart(o, DataProviderType.MySql, thisObject) as PiSql;
			} catch{}
			return null;

		}

		public static void MySqlConnectorExecuteScalar1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, System.Object returnValue)
		{
			try {
				var objContext=context as PiSql;
				if(objContext==null) {
					return;
				}
				// As with NonQuery, the scalar is not forwarded; 0 is passed and the helper
				// records null as the result.
				MssqlExecuteScalar2000_Postprocess(thisObject,context,exception,0);
			} catch{}
		}

		public static object MySqlConnectorExecuteScalarAsync1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Threading.CancellationToken arg1)
		{
			return MySqlConnectorExecuteScalar1000_Preprocess(thisObject,ref bEndProcess);
		}

		public static void MySqlConnectorExecuteScalarAsync1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			try {
				var objContext=context as PiSql;
				if(objContext==null) {
					return;
				}
				// MssqlExecuteScalarAsync2000_Postprocess needs a Task<object> and reads the
				// scalar from it once it completes.
				MssqlExecuteScalarAsync2000_Postprocess(thisObject,context,exception,returnValue);
			} catch{}
		}
		
		public static object MySqlConnectorExecuteReader1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess)
		{
			try {
				var o=InterceptionIndirect.GetActiveObjectInstance();
				return ProfileSQLImpl.queryStart(o, DataProviderType.MySql, thisObject) as PiSql;
			} catch{}
			return null;
		}

		public static void MySqlConnectorExecuteReader1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, System.Object returnValue)
		{
			try {
				var objContext=context as PiSql;
				if(objContext==null) {
					return;
				}
				// Unlike NonQuery and Scalar, the returned reader is passed on to queryEnd.
				ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception,
				                        QueryType.ExecuteReader, returnValue);
			} catch{}
		}

		public static object MySqlConnectorExecuteReader1000Arg1_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Data.CommandBehavior arg1)
		{
			// The CommandBehavior overloads share the plain preprocess and postprocess; the
			// behavior value is not recorded.
			return MySqlConnectorExecuteReader1000_Preprocess(thisObject,ref bEndProcess);
		}

		public static void MySqlConnectorExecuteReader1000Arg1_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, System.Object returnValue)
		{
			MySqlConnectorExecuteReader1000_Postprocess(thisObject,context,exception,returnValue);
		}

		public static object MySqlConnectorExecuteReaderAsync1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Threading.CancellationToken arg1)
		{
			return MySqlConnectorExecuteReader1000_Preprocess(thisObject,ref bEndProcess);
		}

		public static void MySqlConnectorExecuteReaderAsync1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			try {
				var objContext=context as PiSql;
				if(objContext==null) {
					return;
				}
				// Async readers go through the Microsoft.Data.SqlClient helper, which needs a
				// non-null returnValue and hands the task to TaskTypeCache.
				MicrosoftDataSqlClientExecuteReaderAsync2000_Postprocess(thisObject,context,exception,returnValue);
			} catch{}
		}
		
		public static object MySqlConnectorExecuteReaderAsync1000Arg1_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Data.CommandBehavior arg1, System.Threading.CancellationToken arg2)
		{
			return MySqlConnectorExecuteReader1000_Preprocess(thisObject,ref bEndProcess);
		}

		public static void MySqlConnectorExecuteReaderAsync1000Arg1_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			MySqlConnectorExecuteReaderAsync1000_Postprocess(thisObject,context,exception,returnValue);
		}

		public static object MySqlConnectorReaderNextResultAsync1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Int32 arg1, System.Threading.CancellationToken arg2)
		{
			// Nothing is started for NextResultAsync; the postprocess does the work.
			return null;
		}

		public static void MySqlConnectorReaderNextResultAsync1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			// Clears the tracked result set of this reader, but only for an active object in
			// CG_SERVICE status; a missing active object or any failure skips it.
			try {
				var o=InterceptionIndirect.GetActiveObjectInstance();
				if(o==null) {
					return;
				}
				if(o.status!=ActiveObjectStatus.CG_SERVICE) {
					return;
				}
				ProfileSQLImpl.ClearResultSet(o,thisObject);
			} catch{}
		}

		
		public static object MySqlConnectorReaderValueTaskDisposeAsync1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Int32 arg1, System.Threading.CancellationToken arg2)
		{
			// The reader's result set is closed in the trace before the dispose body runs, by
			// calling SqlReaderClose2000_Postprocess with no context; the postprocess is empty.
			SqlReaderClose2000_Postprocess(thisObject,null,null);
			return null;
		}

		public static void MySqlConnectorReaderValueTaskDisposeAsync1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, System.Threading.Tasks.ValueTask returnValue) {}

		public static object MySqlConnectorConnectionPoolGet2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, String arg1, Object arg2, System.Boolean arg3)
		{
			return null;
		}


		public static void MySqlConnectorConnectionPoolGet2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, System.Object returnValue)
		{
			// The pool object is the return value; a null pool or a thrown exception registers
			// nothing. Both Get overloads register the same way.
			if(returnValue==null || exception!=null){
				return;
			}
			try {
				// DBCManager receives the pool with an initialize function that caches reflected
				// fields and a count function that reads them later.
				DBCManager.increasePool(returnValue,DatabaseProviderDef.MYSQL,
				                        MySqlConnectorInitializeCountFunc, MySqlConnectorGetCurrentCountFunc);
			} catch {}
		}
		public static object MySqlConnectorConnectionPoolGet1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, String arg1)
		{
			return null;
		}

		public static void MySqlConnectorConnectionPoolGet1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, System.Object returnValue)
		{
			if(returnValue==null || exception!=null){
				return;
			}
			try {
				DBCManager.increasePool(returnValue,DatabaseProviderDef.MYSQL,
				                        MySqlConnectorInitializeCountFunc, MySqlConnectorGetCurrentCountFunc);
			} catch {}
		}

		/// <summary>
		/// Looks up both pool fields on the pool's runtime type and stores them only when both
		/// exist; if either is missing nothing is cached and the count function reports zeros.
		/// </summary>
		private static void MySqlConnectorInitializeCountFunc(DBCObject dbcObject, Object  context)
		{
			try {
				Type classType=context.GetType();
				FieldInfo idleField=classType.GetField(_mysql_poolidle_fieldname,
				                                       BindingFlags.Instance|BindingFlags.NonPublic);
				if(idleField==null){
					return;
				}
				
				FieldInfo busyField=classType.GetField(_mysql_poolbusy_fieldname,
				                                       BindingFlags.Instance|BindingFlags.NonPublic);
				if(busyField==null){
					return;
				}
				dbcObject.CustomFieldInfo[_mysql_poolidle_key]=idleField;
				dbcObject.CustomFieldInfo[_mysql_poolbusy_key]=busyField;
			} catch {}
		}

		/// <summary>
		/// Both outputs start at 0 and stay there when a cached field is missing, a field value is
		/// null or any call throws. Values are read from dbcObject.ConnectionRef.Target, and
		/// maxCount is the sum of both collections' Count, e.g. 3 and 5 give 8.
		/// </summary>
		private static void MySqlConnectorGetCurrentCountFunc(DBCObject dbcObject, Object  context,
		                                                      out int   maxCount, out int   usedCount)
		{
			maxCount=0;
			usedCount=0;
			try {
				FieldInfo busyField;
				if(dbcObject.CustomFieldInfo.TryGetValue(_mysql_poolbusy_key,out busyField)==false){
					return;
				}
				FieldInfo idleField;
				if(dbcObject.CustomFieldInfo.TryGetValue(_mysql_poolidle_key,out idleField)==false){
					return;
				}
				var idlePool=idleField.GetValue(dbcObject.ConnectionRef.Target);
				var busyPool=busyField.GetValue(dbcObject.ConnectionRef.Target);
				if(idlePool==null || busyPool==null){
					return;
				}
				int idleCount=GetCount(idlePool);
				int busyCount=GetCount(busyPool);
				maxCount=busyCount+idleCount;
				usedCount=idleCount;
			} catch {}
		}
		
		
		/// <summary>
		/// Reads the public Count property by reflection and returns 0 when the type has none; a
		/// Count that is not an int makes the unboxing cast throw, which the calling count function
		/// catches.
		/// </summary>
		private static int GetCount(object target){
			Type classType=target.GetType();
			PropertyInfo countProperty=classType.GetProperty("Count",BindingFlags.Instance|BindingFlags.Public);
			if(countProperty==null){
				return 0;
			}
			return (int)countProperty.GetValue(target);
		}
		
		/// <summary>
		/// Derives the MySQL endpoint: server, host or data source set the host and a port key sets
		/// the port, default 3306. Example: "Server=db1;Port=3307;Uid=u" sets bit 1 then bit 2,
		/// fieldFound reaches 3 and the loop stops with db1:3307. A non-numeric port keeps 3306 but
		/// still counts as found.
		/// </summary>
		public static void processMySqlConnectorConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection){
			try {
				var remoteCall=o.GetDBConnectionEndpointInfo(dbConnection);
				String ip=null;
				int port=3306;
				if(remoteCall!=null){
					return;
				}
				String connStr=dbConnection.ConnectionString;
				var tokens=connStr.Split(';');
				int fieldFound=0;
				foreach(var token in tokens){
					var value=token.Split('=');
					if(value.Length==2){
						var k=value[0].Trim().ToLower();
						var v=value[1].Trim();
						if(k=="server" || k=="host" || k=="data source"){
							ip=v;
							fieldFound|=1;
						}else if(k=="port"){
							int _port;
							if(Int32.TryParse(v,out _port)){
								port=_port;
							}
							fieldFound|=2;
						}
						if(fieldFound==3){
							break;
						}
					}
				}
				// With no host the endpoint is the machine name plus the port.
				var ipPort=new IpPort(EnvironmentIndirect.MachineName,port);
				if(String.IsNullOrEmpty(ip)){
					remoteCall=OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.MYSQL,ipPort);
					o.SetDBConnectionEndpointInfo(dbConnection,remoteCall);
					return;
				}
				ipPort.ipAddress=ip;
				remoteCall=OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.MYSQL,ipPort);
				o.SetDBConnectionEndpointInfo(dbConnection,remoteCall);
			} catch {}
		}

		public static object MicrosoftAspNetCoreBuilderMvcApplicationBuilderExtensionsUseMvc2_Preprocess([Annotations.NotNull]object thisObject,ref bool bEndProcess,Object arg1,Object arg2){
			// arg1 is handed to the exception proxy before UseMvc runs.
			AriesAspNetCoreProxy.AspNetCoreExceptionProxy.Initialize(arg1);
			return null;
		}
		
		public static void MicrosoftAspNetCoreBuilderMvcApplicationBuilderExtensionsUseMvc2_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, [Annotations.CanBeNull] Object exception, [Annotations.CanBeNull] Object returnValue){}

		public static object AspNetCoreConfigureServices2_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1){
			// Initializes the context service proxy with arg1 before ConfigureServices runs and
			// returns the same object as context, so the postprocess initializes again with it
			// after the method has run.
			AriesAspNetCoreProxy.AspNetCoreContextServiceProxy.Initialize(arg1);
			return arg1;
		}
		public static void AspNetCoreConfigureServices2_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, [Annotations.CanBeNull] Object exception, [Annotations.CanBeNull] Object returnValue){
			CheckHttpContextAccessor(context);
		}
		/// <summary>
		/// Shared with the ConfigureServicesBuilder hook: a null context, meaning the preprocess
		/// returned nothing, skips the second initialization.
		/// </summary>
		private static void CheckHttpContextAccessor(object context)
		{
			if(context == null)
			{
				return;
			}
			AriesAspNetCoreProxy.AspNetCoreContextServiceProxy.Initialize(context);
		}

		public static object AspNetCoreConfigure2_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1){
			// Configure hands the same arg1 to both the request proxy and the exception proxy.
			AriesAspNetCoreProxy.AspNetCoreProxy.Initialize(arg1);
			AriesAspNetCoreProxy.AspNetCoreExceptionProxy.Initialize(arg1);
			return null;
		}
		public static void AspNetCoreConfigure2_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, [Annotations.CanBeNull] Object exception){}

		/// <summary>
		/// RouterMiddleware Invoke is hooked, but neither body does any work.
		/// </summary>
		public static object RouterMiddlewareInvoke_Preprocess([Annotations.NotNull] Object thisObject, ref bool bEndProcess, [CanBeNull] Object arg1)
		{
			return null;
		}
		public static void RouterMiddlewareInvoke_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, [Annotations.CanBeNull] Object exception, [Annotations.NotNull] Object returnValue){}

		public static object NpgsqlConnectionOpenAsync2000_Preprocess([Annotations.NotNull]object thisObject,ref bool bEndProcess, System.Threading.CancellationToken arg1)
		{
			try {
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				// A failure while starting the trace yields null, and the postprocess then returns
				// early.
				return ProfileSQLImpl.connOpenStart(o, thisObject);
			} catch {}
			return null;
		}

		public static void NpgsqlConnectionOpenAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object objContext, Object exception, Object returnValue)
		{
			// The open ends only after the Task completes; no Task or no context means nothing is
			// ended.
			Task task=returnValue as Task;
			if(task==null){
				return;
			}
			if(objContext==null) {
				return;
			}
			try {
				Exception activeException=exception as Exception;
				task.ContinueWith(delegate(Task connObj) {
					try {
						if(task.IsFaulted) {
							activeException=task.Exception;
						}
						// The endpoint is filled by the Npgsql parser once the open completes.
						ProfileSQLImpl.connOpenEnd(objContext,activeException,processNpgsqlConnectionTopologyInfo);
					} catch {}
				},TaskContinuationOptions.ExecuteSynchronously);
			} catch {}
		}

		public static object NpgsqlConnectionCloseAsync2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess)
		{
			try {
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileSQLImpl.connCloseStart(o, thisObject);
			} catch {}
			return null;
		}

		/// <summary>
		/// Shared by Npgsql and the async MySqlConnector close: connCloseEnd runs in a continuation
		/// when the Task completes, with the context and the connection; a non-Task returnValue or
		/// a null context ends nothing.
		/// </summary>
		public static void NpgsqlConnectionCloseAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object objContext, Object exception, Object returnValue)
		{
			Task task=returnValue as Task;
			if(task==null){
				return;
			}
			if(objContext==null) {
				return;
			}
			try {
				Exception activeException=exception as Exception;
				task.ContinueWith(delegate(Task connObj) {
					try {
						if(task.IsFaulted) {
							activeException=task.Exception;
						}
						ProfileSQLImpl.connCloseEnd(objContext, thisObject);
					} catch {}
				},TaskContinuationOptions.ExecuteSynchronously);
			} catch {}
		}
		public static object NpgsqlExecuteNonQueryAsync2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Threading.CancellationToken arg1)
		{
			try {
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				// Npgsql async commands record DataProviderType.Npgsql and reuse the SQL Server
				// async postprocess helpers, which need a Task<int>, a Task<object> or a non-null
				// reader task respectively.
				return ProfileSQLImpl.queryStart(o, DataProviderType.Npgsql, thisObject);
			} catch {}
			return null;
		}

		public static void NpgsqlExecuteNonQueryAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue) {
			MssqlExecuteNonQueryAsync2000_Postprocess(thisObject, context, exception, returnValue);
		}

		public static object NpgsqlExecuteScalarAsync2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Threading.CancellationToken arg1)
		{
			try {
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileSQLImpl.queryStart(o, DataProviderType.Npgsql, thisObject);
			} catch {}
			return null;
		}

		public static void NpgsqlExecuteScalarAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue) {
			MssqlExecuteScalarAsync2000_Postprocess(thisObject, context, exception, returnValue);
		}

		public static object NpgsqlExecuteReaderAsync2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Data.CommandBehavior arg1, System.Threading.CancellationToken arg2)
		{
			try {
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileSQLImpl.queryStart(o, DataProviderType.Npgsql, thisObject);
			} catch {}
			return null;
		}

		public static void NpgsqlExecuteReaderAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue) {
			MicrosoftDataSqlClientExecuteReaderAsync2000_Postprocess(thisObject, context, exception, returnValue);
		}

		/// <summary>
		/// IBM DB2 open: thisObject is the connection handed to connOpenStart.
		/// </summary>
		public static object IBMDB2ConnectionOpen2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connOpenStart(o, thisObject);
		}

		public static void IBMDB2ConnectionOpen2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, Object exception)
		{
			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processIbmDataDb2ConnectionTopologyInfo);
		}

		/// <summary>
		/// Derives the DB2 endpoint, default port 50000, from a server or host key in host:port
		/// form. Example: "Server=db2host:50001;Database=x" gives db2host:50001, while
		/// "Host=db2host" keeps 50000. Parsing stops at the first server or host key.
		/// </summary>
		public static void processIbmDataDb2ConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection){
			try {
				var remoteCall=o.GetDBConnectionEndpointInfo(dbConnection);
				String ip=null;
				int port=50000;
				if(remoteCall!=null){
					return;
				}
				String connStr=dbConnection.ConnectionString;
				var tokens=connStr.Split(';');
				foreach(var token in tokens){
					var value=token.Split('=');
					if(value.Length==2){
						var k=value[0].Trim().ToLower();
						var v=value[1].Trim();
						if(k=="server" || k=="host"){
							ip=v;
							int portSepIndex=ip.IndexOf(':');
							if(portSepIndex==-1){
								break;
							}
							v=ip.Substring(portSepIndex+1);
							int _port;
							if(Int32.TryParse(v,out _port)){
								port=_port;
							}
							ip=ip.Substring(0,portSepIndex);
							break;
						}
					}
				}
				var ipPort=new IpPort(EnvironmentIndirect.MachineName,port);
				if(String.IsNullOrEmpty(ip)){
					remoteCall=OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.DB2,ipPort);
					o.SetDBConnectionEndpointInfo(dbConnection,remoteCall);
					return;
				}
				ipPort.ipAddress=ip;
				remoteCall=OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.DB2,ipPort);
				o.SetDBConnectionEndpointInfo(dbConnection,remoteCall);
			} catch {}
		}

		public static object IbmDataDb2ReaderDispose2000_Preprocess([Annotations.NotNull] object a, ref bool _)
		{
			return null;
		}

		/// <summary>
		/// After the DB2 reader is disposed its result set is closed in the trace; failures are
		/// swallowed.
		/// </summary>
		public static void IbmDataDb2ReaderDispose2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, Object _)
		{
			try {
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				ProfileSQLImpl.rsCloseEnd(o, thisObject);
			} catch {}
		}

		public static object IbmDataDb2ExecuteNonQuery2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// DB2 commands record DataProviderType.Unknown.
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void IbmDataDb2ExecuteNonQuery2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, System.Int32 a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception,
			                        QueryType.ExecuteNonQuery, null);
		}
		
		public static object IbmDataDb2ExecuteScalar2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}
		
		public static void IbmDataDb2ExecuteScalar2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull]Object objContext, Object exception, Object a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteScalar, null);
		}
		
		public static object IbmDataDb2ExecuteReader2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _ ,CommandBehavior _1)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void IbmDataDb2ExecuteReader2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object returnValue)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,QueryType.ExecuteReader, returnValue);
		}
		
		
		

		public static object IBMDB2ConnectionResetPool2000_Preprocess([Annotations.NotNull] object a, ref bool _)
		{
			return null;
		}

		public static void IBMDB2ConnectionResetPool2000_Postprocess([Annotations.NotNull] object a, Object _ , Object _1)
		{
			try {
				// Resetting the DB2 pool drops every DB2 pool registered in DBCManager.
				DBCManager.removeAllPoolsByProviderType(DatabaseProviderDef.DB2);
			} catch {}
		}

		public static object IBMDB2SetEServerType2000_Preprocess([Annotations.NotNull] object a, ref bool _)
		{
			return null;
		}

		public static void IBMDB2SetEServerType2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull]Object a, Object exception)
		{
			// After a successful call the connection object itself is registered as a DB2 pool
			// entry.
			if(exception==null) {
				try {
					DBCManager.increasePool(thisObject,DatabaseProviderDef.DB2,
					                        IbmDb2InitializeCountFunc, IbmDb2GetCurrentCountFunc);
				} catch {}
			}
		}

		/// <summary>
		/// Stores both FieldInfo lookups even when GetField returns null; the count function's
		/// null-conditional read then yields null and it reports zeros.
		/// </summary>
		private static void IbmDb2InitializeCountFunc(DBCObject dbcObject, Object  context)
		{
			try {
				Type classType=context.GetType();
				dbcObject.CustomFieldInfo[_db2_pooltotal_key]=classType.GetField(_db2_pooltotal_fieldname,
				                                                                 BindingFlags.Instance|BindingFlags.NonPublic);
				dbcObject.CustomFieldInfo[_db2_poolfree_key]=classType.GetField(_db2_poolfree_fieldname,
				                                                                BindingFlags.Instance|BindingFlags.NonPublic);
			} catch {}
		}

		/// <summary>
		/// Reports maxCount as the total field and usedCount as total minus free. Example: total 10
		/// and free 3 give maxCount 10 and usedCount 7. A missing key, a null value or a failed int
		/// unboxing leaves both 0.
		/// </summary>
		private static void IbmDb2GetCurrentCountFunc(DBCObject dbcObject, Object context, out int maxCount, out int usedCount)
		{
			maxCount=usedCount=0;
			try {
				FieldInfo totalField;
				if(dbcObject.CustomFieldInfo.TryGetValue(_db2_pooltotal_key,out totalField)==false){
					return;
				}
				var totalObject=totalField?.GetValue(dbcObject.ConnectionRef.Target);
				if(totalObject==null) {
					return;
				}
				int total=(int)totalObject;
				
				FieldInfo freeField;
				if(dbcObject.CustomFieldInfo.TryGetValue(_db2_poolfree_key,out freeField)==false){
					return;
				}
				var freeObject=freeField?.GetValue(dbcObject.ConnectionRef.Target);
				if(freeObject==null) {
					return;
				}
				int free=(int)freeObject;
				maxCount=total;
				usedCount=maxCount-free;
			} catch {}
		}

		public static object log4net_Preprocess(String title, [CanBeNull] object arg1)
		{
			// arg1 as string gives null for non-string messages; the text is cut to
			// s_profile_method_parameter_value_length and joined to the title, e.g. "log4net.info
			// - started".
			string msg = StringExtension.truncateWithEllipsis(arg1 as string, ConfValue.s_profile_method_parameter_value_length);
			return ProfileMessageImpl.startTimeMessage(InterceptionIndirect.GetActiveObjectInstance(),title+" - "+msg);
		}
		
		public static object log4netWithException_Preprocess(String title, [CanBeNull] object arg1, Exception arg2)
		{
			string msg = StringExtension.truncateWithEllipsis(arg1 as string, ConfValue.s_profile_method_parameter_value_length);
			var activeObject = InterceptionIndirect.GetActiveObjectInstance();
			// Adds the exception message in parentheses, e.g. "log4net.error - save failed(Access
			// denied)"; a null exception leaves empty parentheses.
			return ProfileMessageImpl.startTimeMessage(activeObject,$"{title} - {msg}({arg2?.Message})");
		}

		public static void log4net_Postprocess([Annotations.NotNull] Object msg, Object ex) {
			// Ends the timed message started by either preprocess, passing the exception and the
			// s_logtrace_threshold setting.
			ProfileMessageImpl.endTimeMessage(msg as PiMessage, ex as Exception, ConfValue.s_logtrace_threshold);
		}

		public static object log4netInfo2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1) {
			// The level pairs differ only in the title string passed to the shared log4net
			// helpers.
			return Interception.log4net_Preprocess("log4net.info", arg1);
		}
		
		public static void log4netInfo2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]object context, Object exception) {
			Interception.log4net_Postprocess(context, exception);
		}

		public static object log4netInfoWithException2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1, Exception arg2) {
			return Interception.log4netWithException_Preprocess("log4net.info", arg1, arg2);
		}
		
		public static void log4netInfoWithException2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]object context, Object exception) {
			Interception.log4net_Postprocess(context, exception);
		}
		
		public static object log4netError2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1) {
			return Interception.log4net_Preprocess("log4net.error", arg1);
		}
		
		public static void log4netError2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]object context, Object exception) {
			Interception.log4net_Postprocess(context, exception);
		}

		public static object log4netErrorWithException2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1, Exception arg2) {
			return Interception.log4netWithException_Preprocess("log4net.error", arg1, arg2);
		}

		public static void log4netErrorWithException2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]object context, Object exception) {
			Interception.log4net_Postprocess(context, exception);
		}
		
		public static object log4netDebug2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1) {
			return Interception.log4net_Preprocess("log4net.debug", arg1);
		}
		
		public static void log4netDebug2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]object context, Object exception) {
			Interception.log4net_Postprocess(context, exception);
		}
		
		public static object log4netDebugWithException2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1, Exception arg2) {
			return Interception.log4netWithException_Preprocess("log4net.debug", arg1, arg2);
		}
		
		public static void log4netDebugWithException2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]object context, Object exception) {
			Interception.log4net_Postprocess(context, exception);
		}
		
		public static object log4netWarn2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1) {
			return Interception.log4net_Preprocess("log4net.warn", arg1);
		}
		
		public static void log4netWarn2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]object context, Object exception) {
			Interception.log4net_Postprocess(context, exception);
		}
		
		public static object log4netWarnWithException2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1, Exception arg2) {
			return Interception.log4netWithException_Preprocess("log4net.warn", arg1, arg2);
		}
		
		public static void log4netWarnWithException2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]object context, Object exception) {
			Interception.log4net_Postprocess(context, exception);
		}
		
		public static object log4netFatal2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1) {
			return Interception.log4net_Preprocess("log4net.fatal", arg1);
		}
		
		public static void log4netFatal2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]object context, Object exception) {
			Interception.log4net_Postprocess(context, exception);
		}
		
		public static object log4netFatalWithException2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, object arg1, Exception arg2) {
			return Interception.log4netWithException_Preprocess("log4net.fatal", arg1, arg2);
		}
		
		public static void log4netFatalWithException2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]object context, Object exception) {
			Interception.log4net_Postprocess(context, exception);
		}

		public static object NpgsqlConnectionOpen2000_Preprocess([Annotations.NotNull]object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
            // Synchronous Npgsql open; the postprocess fills the endpoint through
            // processNpgsqlConnectionTopologyInfo.
            return ProfileSQLImpl.connOpenStart(o, thisObject);
		}

		public static void NpgsqlConnectionOpen2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception)
		{
			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processNpgsqlConnectionTopologyInfo);
		}

		public static object NpgsqlPoolManagerGetOrAdd2000_Preprocess([Annotations.NotNull] object a, ref bool _, String _1, Object _2)
		{
			return null;
		}

		public static void NpgsqlPoolManagerGetOrAdd2000_Postprocess([Annotations.NotNull] object a, Object _, Object exception, Object returnValue)
		{
			// GetOrAdd returns the pool; it is registered as a POSTGRESQL pool unless it is null
			// or the call threw.
			if(returnValue==null || exception!=null){
				return;
			}
			try {
				DBCManager.increasePool(returnValue,DatabaseProviderDef.POSTGRESQL,
				                        NpgsqlInitializeCountFunc, NpgsqlGetCurrentCountFunc);
			} catch {}
		}

		/// <summary>
		/// Caches the pool's State field and the Idle and Busy fields of the nested state type,
		/// resolved by name from the pool's assembly. If that type is absent, GetType returns null,
		/// the next GetField throws and the catch leaves nothing cached; all three entries are
		/// written only after all are found.
		/// </summary>
		private static void NpgsqlInitializeCountFunc(DBCObject dbcObject, Object context)
		{
			try {
				Type classType=context.GetType();
				FieldInfo stateField=classType.GetField(_npgsql_poolstate_fieldname,
				                                        BindingFlags.Instance|BindingFlags.NonPublic);
				if(stateField==null){
					return;
				}
				Type poolStateType=classType.Assembly.GetType("Npgsql.ConnectorPool+PoolState");
				FieldInfo idleField=poolStateType.GetField(_npgsql_poolidle_fieldname,
				                                           BindingFlags.Instance|BindingFlags.NonPublic);
				if(idleField==null){
					return;
				}
				
				FieldInfo busyField=poolStateType.GetField(_npgsql_poolbusy_fieldname,
				                                           BindingFlags.Instance|BindingFlags.NonPublic);
				if(busyField==null){
					return;
				}
				dbcObject.CustomFieldInfo[_npgsql_poolstate_key]=stateField;
				dbcObject.CustomFieldInfo[_npgsql_poolidle_key]=idleField;
				dbcObject.CustomFieldInfo[_npgsql_poolbusy_key]=busyField;
			} catch {}
		}

		/// <summary>
		/// Reads the state object from the pool, then Idle and Busy from it as short, so a field of
		/// any other type fails the unboxing and leaves zeros. Example: Idle 2 and Busy 4 give
		/// maxCount 6 and usedCount 4.
		/// </summary>
		private static void NpgsqlGetCurrentCountFunc(DBCObject dbcObject, Object context,
		                                              out int maxCount, out int usedCount)
		{
			maxCount=usedCount=0;
			try {
				FieldInfo stateField;
				if(dbcObject.CustomFieldInfo.TryGetValue(_npgsql_poolstate_key,out stateField)==false){
					return;
				}
				FieldInfo idleField;
				if(dbcObject.CustomFieldInfo.TryGetValue(_npgsql_poolidle_key,out idleField)==false){
					return;
				}
				FieldInfo busyField;
				if(dbcObject.CustomFieldInfo.TryGetValue(_npgsql_poolbusy_key,out busyField)==false){
					return;
				}
				var stateObject=stateField?.GetValue(dbcObject.ConnectionRef.Target);
				if(stateObject==null) {
					return;
				}
				short totalCount=(short)idleField.GetValue(stateObject);
				short busyCount=(short)busyField.GetValue(stateObject);

				maxCount=totalCount+busyCount;
				usedCount=busyCount;
			} catch {}
		}

		/// <summary>
		/// Derives the PostgreSQL endpoint from server or host plus port, default 5432. Example:
		/// "Host=pg1;Port=5433;Database=d" gives pg1:5433, and the loop stops once both bits of
		/// fieldFound are set.
		/// </summary>
		public static void processNpgsqlConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection){
			try {
				var remoteCall=o.GetDBConnectionEndpointInfo(dbConnection);
				String ip=null;
				int port=5432;
				if(remoteCall!=null){
					return;
				}
				String connStr=dbConnection.ConnectionString;
				var tokens=connStr.Split(';');
				int fieldFound=0;
				foreach(var token in tokens){
					var value=token.Split('=');
					if(value.Length==2){
						var k=value[0].Trim().ToLower();
						var v=value[1].Trim();
						if(k=="server" || k=="host"){
							ip=v;
							fieldFound|=1;
						}else if(k=="port"){
							int _port;
							if(Int32.TryParse(v,out _port)){
								port=_port;
							}
							fieldFound|=2;
						}
						if(fieldFound==3){
							break;
						}
					}
				}
				var ipPort=new IpPort(EnvironmentIndirect.MachineName,port);
				if(String.IsNullOrEmpty(ip)){
					remoteCall=OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.POSTGRESQL,ipPort);
					o.SetDBConnectionEndpointInfo(dbConnection,remoteCall);
					return;
				}
				ipPort.ipAddress=ip;
				remoteCall=OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.POSTGRESQL,ipPort);
				o.SetDBConnectionEndpointInfo(dbConnection,remoteCall);
			} catch {}
		}

		public static object NpgsqlDataReaderDispose2000_Preprocess([Annotations.NotNull] object a, ref bool _, System.Boolean _1)
		{
			return null;
		}

		public static void NpgsqlDataReaderDispose2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, object _)
		{
			// Closes the reader's result set after the reader is disposed.
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			ProfileSQLImpl.rsCloseEnd(o, thisObject);
		}

		public static object PostgreExecuteNonQuery2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// Npgsql synchronous commands record DataProviderType.Unknown.
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void PostgreExecuteNonQuery2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, System.Int32 a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception,
			                        QueryType.ExecuteNonQuery, null);
		}

		public static object PostgreExecuteScalar2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void PostgreExecuteScalar2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteScalar, null);
		}

		public static object PostgreExecuteReader2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _,CommandBehavior _1)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void PostgreExecuteReader2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object returnValue)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteReader,returnValue);
		}
		
		public static object OracleConnectionOpen2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// The context is cast to PiDBMessage, so any other type reaching the postprocess is
			// ignored there.
			return ProfileSQLImpl.connOpenStart(o, thisObject) as PiDBMessage;
		}

		public static void OracleConnectionOpen2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, Object exception)
		{
			var piMessage = context as PiDBMessage;
			if(piMessage != null)
			{
				// The open is ended first; then the connection is counted as non-pooled only when
				// the active object has no SQL_CONNECTION_POOLED flag.
				// OracleConnectionPoolGetConnection2000_Postprocess sets that flag on the current
				// active object, so the check depends on that hook having run earlier on the same
				// active object.
				ProfileSQLImpl.connOpenEnd(context, exception as Exception, processOracleConnectionTopologyInfo);
				var ao = piMessage.activeObject;
				if (ao != null)
				{
					if (ao.ExpandoFlags.ContainsKey(ExpandoEnumKey.SQL_CONNECTION_POOLED) == false)
					{
						//only uses non-pool connection count
						DBCManager.increaseNonPoolConnectionCount(thisObject);
					}	
				}
			}
		}

		public static object OracleConnectionPoolGetConnection2000_Preprocess([Annotations.NotNull] object a, ref bool _, Object _1)
		{
			return null;
		}

		public static void OracleConnectionPoolGetConnection2000_Postprocess([Annotations.NotNull] object a, Object _, Object exception, System.Int32 _1)
		{
			if(exception == null)
			{
				// A successful pool get marks the current active object as pooled; the Oracle open
				// and close hooks read this flag to decide whether to touch the non-pool count.
				var activeObject = ActiveObjectMeter.CurrentActiveObject;
				if (activeObject != null)
					activeObject.ExpandoFlags[ExpandoEnumKey.SQL_CONNECTION_POOLED] = 1;
			}
		}

		public static object OracleConnectionClose2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connCloseStart(o, thisObject);
		}

		public static void OracleConnectionClose2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, System.Object a)
		{
			var piMessage = context as PiDBMessage;
			if(piMessage == null)
			{
				return;
			}
			// Decrements the non-pool count under the same flag test as the open, so pooled
			// connections are neither added nor removed, then ends the close.
			ActiveObject activeObject = piMessage.activeObject;
			if (activeObject != null)
			{
				if (activeObject.ExpandoFlags.ContainsKey(ExpandoEnumKey.SQL_CONNECTION_POOLED) == false)
				{
					DBCManager.decreaseNonPoolConnectionCount(thisObject);
				}
			}
			ProfileSQLImpl.connCloseEnd(context, thisObject);
		}
		
		public static object OracleExecuteReader2111620_Preprocess([Annotations.NotNull] object thisObject, ref bool _, System.Boolean _1, System.Boolean _2, System.Data.CommandBehavior _3)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// Oracle reader, recorded with DataProviderType.Oracle.
			return ProfileSQLImpl.queryStart(o, DataProviderType.Oracle, thisObject);
		}

		public static void OracleExecuteReader2111620_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, Object exception, System.Object returnValue)
		{
			ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception,
			                        QueryType.ExecuteReader, returnValue);
		}

		public static object OracleDataReaderRead2111620_Preprocess([Annotations.NotNull] object a, ref bool _)
		{
			return null;
		}

		public static void OracleDataReaderRead2111620_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, object _, System.Boolean returnValue)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// Each Read result is passed on; a false result marks the end of the rows.
			ProfileSQLImpl.rsNextRead(o, thisObject, null, returnValue);
		}

		public static object OracleDataReaderDispose2111620_Preprocess([Annotations.NotNull] object a, ref bool _, System.Boolean _1)
		{
			return null;
		}

		public static void OracleDataReaderDispose2111620_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, object _1)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			ProfileSQLImpl.rsCloseEnd(o, thisObject);
		}
		
		public static object OracleConnectionPoolCtor2000_Preprocess([Annotations.NotNull] object a, ref bool _, object _1, object _2)
		{
			return null;
		}

		public static void OracleConnectionPoolCtor2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, Object exception)
		{
			// A pool constructed without an exception is registered as ORACLE with the ODP count
			// functions.
			if(exception==null){
				DBCManager.increasePool(thisObject,DatabaseProviderDef.ORACLE,ODPInitializeCountFunc,ODPGetCurrentCountFunc);
			}
		}

		/// <summary>
		/// Reads the public m_counter field of the pool, then finds public total and totalAvailable
		/// fields on the counter object's type; the three FieldInfo objects are cached only when
		/// every lookup succeeds. totalAvailable is stored under the key usedField.
		/// </summary>
		private static void ODPInitializeCountFunc(DBCObject dbcObject, object context)
		{
			try {
				var t = context.GetType();
				var counter = t.GetField("m_counter", BindingFlags.Instance | BindingFlags.Public);
				if(counter == null)
				{
					return;
				}

				var o = counter.GetValue(context);
				var c = o.GetType();

				var total = c.GetField("total", BindingFlags.Instance | BindingFlags.Public);
				if(total == null)
				{
					return;
				}

				var totalAvailable = c.GetField("totalAvailable", BindingFlags.Instance | BindingFlags.Public);
				if(totalAvailable==null)
				{
					return;
				}

				dbcObject.CustomFieldInfo["Counter"] = counter;
				dbcObject.CustomFieldInfo["totalField"] = total;
				dbcObject.CustomFieldInfo["usedField"] = totalAvailable;
			} catch{}
		}

		/// <summary>
		/// Reads the counter object from the pool, then maxCount from total and usedCount as total
		/// minus totalAvailable. Example: total 20 and available 15 give maxCount 20 and usedCount
		/// 5. A missing key, a null counter or a failed unboxing leaves both 0.
		/// </summary>
		private static void ODPGetCurrentCountFunc(DBCObject dbcObject, object a, out int maxCount, out int usedCount)
		{
			maxCount=usedCount=0;
			try {
				FieldInfo counterField;
				if (!dbcObject.CustomFieldInfo.TryGetValue("Counter",out counterField))
				{
					return;
				}
				FieldInfo totalField;
				if (!dbcObject.CustomFieldInfo.TryGetValue("totalField", out totalField))
				{
					return;
				}
				FieldInfo availableField;
				if (!dbcObject.CustomFieldInfo.TryGetValue("usedField", out availableField))
				{
					return;
				}

				object o = counterField.GetValue(dbcObject.ConnectionRef.Target);
				if(o == null)
				{
					return;
				}

				maxCount = (int)totalField.GetValue(o);
				var availableCount = (int)availableField.GetValue(o);
				usedCount = maxCount - availableCount;
			} catch {}
		}

		public static object OracleConnectionPoolDispose2000_Preprocess([Annotations.NotNull] object a, ref bool _)
		{
			return null;
		}

		public static void OracleConnectionPoolDispose2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, Object _)
		{
			// Pool dispose removes the pool from DBCManager.
			DBCManager.decreasePool(thisObject);
		}

		public static object OracleConnectionPoolUpdateTotalCount2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _, System.Int32 arg1, System.Boolean _2)
		{
			// The new total arg1 is recorded before UpdateTotalCount runs; the postprocess does
			// nothing.
			DBCManager.updatePoolingConnectionInPool(thisObject,arg1);
			return null;
		}

		public static void OracleConnectionPoolUpdateTotalCount2000_Postprocess([Annotations.NotNull] object a, Object _, Object _1)
		{
		}

		public static object OracleManagedConnectionOpen4000_Preprocess([Annotations.NotNull] Object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// Runs only when s_enable_oracle_managed_perf_counter is on. The InterceptionIndirect
			// flag is set before ODPManagedInitializeCountFunc runs, so later opens skip the setup
			// even when it failed.
			if(ConfValue.s_enable_oracle_managed_perf_counter && !InterceptionIndirect._oracleManagedInitialized){
				InterceptionIndirect._oracleManagedInitialized=true;
				ODPManagedInitializeCountFunc(thisObject);
			}
			return ProfileSQLImpl.connOpenStart(o, thisObject) as PiDBMessage;
		}

		public static void OracleManagedConnectionOpen4000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, Object exception)
		{
			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processOracleConnectionTopologyInfo);
		}


		/// <summary>
		/// The managed Oracle reader, Read and Dispose hooks follow the unmanaged ones: the reader
		/// is recorded as DataProviderType.Oracle, each Read result is reported and dispose closes
		/// the result set.
		/// </summary>
		public static object OracleManagedExecuteReader412120_Preprocess([Annotations.NotNull] object thisObject, ref bool _, System.Boolean _1, System.Boolean _2, System.Data.CommandBehavior _3)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Oracle, thisObject);
		}

		public static void OracleManagedExecuteReader412120_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, Object exception, System.Object returnValue)
		{
			ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception,
			                        QueryType.ExecuteReader, returnValue);
		}

		public static object OracleManagedDataReaderRead412120_Preprocess([Annotations.NotNull] object a, ref bool _)
		{
			return null;
		}

		public static void OracleManagedDataReaderRead412120_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, object _, System.Boolean returnValue)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			ProfileSQLImpl.rsNextRead(o, thisObject, null, returnValue);
		}

		public static object OracleManagedDataReaderDispose412120_Preprocess([Annotations.NotNull] object a, ref bool _, System.Boolean _1)
		{
			return null;
		}

		public static void OracleManagedDataReaderDispose412120_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, object _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			ProfileSQLImpl.rsCloseEnd(o, thisObject);
		}


		/// <summary>
		/// Sets extra bits in the managed provider's static OracleConfiguration.PerformanceCounters
		/// setting. It first checks that the performance counter type can be loaded, logging
		/// PERF002 and stopping if not; then it reads the current long value (null counts as 0),
		/// ORs in a fixed value so existing bits stay set and writes it back. A missing type or
		/// property skips the change, and exceptions are swallowed.
		/// </summary>
		private static void ODPManagedInitializeCountFunc(object connectionObject)
		{
			try {
				var odpmAssembly=connectionObject.GetType().Assembly;
				if(IsAvailablePerformanceCounter(odpmAssembly)==false){
					Logger.error("PERF002", "OracleManaged: Failed to load System.Diagnostics.PerformanceCounter",false);
					return;
				}
				
				var configType=odpmAssembly.GetType("Oracle.ManagedDataAccess.Client.OracleConfiguration");
				if(configType==null){
					return;
				}
				PropertyInfo perfProperty=configType.GetProperty("PerformanceCounters", BindingFlags.Static | BindingFlags.Public);
				if(perfProperty!=null){
					long currentValue=0;
					var me = perfProperty.GetValue(null);
					if (me != null)
					{
						currentValue = (long) me;
					}

					long added = 704L;
					perfProperty.SetValue(null, currentValue|added, null);
				}
			} catch {}
		}

		/// <summary>
		/// Scans the provider's referenced assemblies; the first one named System or
		/// System.Diagnostics.PerformanceCounter decides the result: true when it loads and
		/// contains the counter type, false when loading throws or the type is absent. No such
		/// reference also gives false.
		/// </summary>
		public static Boolean IsAvailablePerformanceCounter(Assembly oracleAssembly)
		{
			try {
				var references=oracleAssembly.GetReferencedAssemblies();
				//find System.Diagnostics.PerformanceCounter's full name
				foreach(AssemblyName reference in references){
					if(reference.Name=="System" || reference.Name==_performanceCounterTypeName){
						Assembly performanceCounterAssembly=null;
						try {
							performanceCounterAssembly=Assembly.Load(reference.FullName);
							if(performanceCounterAssembly!=null){
								return performanceCounterAssembly.GetType(_performanceCounterTypeName,false,false)!=null;
							}
						} catch {}
						return performanceCounterAssembly!=null;
					}
				}
				return false;
			} catch {}
			return false;
		}


		public static object OracleManagedOraclePoolPerformanceCounterIncrement4000_Preprocess([Annotations.NotNull] object a, ref bool _, System.Int32 arg1 , Object _2, Object _3)
		{
			// arg1 is matched against CounterIndex ordinals: 6 moves the free counter and 5 the
			// active counter, and any other index is ignored. The decrement hook below mirrors
			// this with Interlocked.Decrement.
			switch(arg1)
			{
				case (int)CounterIndex.NumberOfFreeConnections:
					Interlocked.Increment(ref InterceptionIndirect._dbFreeConnectionCounter);
					break;
				case (int)CounterIndex.NumberOfActiveConnections:
					Interlocked.Increment(ref InterceptionIndirect._dbActiveConnectionCounter);
					break;
			}
			return null;
		}

		public static void OracleManagedOraclePoolPerformanceCounterIncrement4000_Postprocess([Annotations.NotNull] object a, object _, object _1)
		{
		}

		public static object OracleManagedOraclePoolPerformanceCounterDecrement4000_Preprocess([Annotations.NotNull] object a, ref bool _, System.Int32 arg1, Object _2, Object _3)
		{
			switch (arg1)
			{
				case (int) CounterIndex.NumberOfFreeConnections:
					Interlocked.Decrement(ref InterceptionIndirect._dbFreeConnectionCounter);
					break;
				case (int) CounterIndex.NumberOfActiveConnections:
					Interlocked.Decrement(ref InterceptionIndirect._dbActiveConnectionCounter);
					break;
			}
			return null;
		}

		public static void OracleManagedOraclePoolPerformanceCounterDecrement4000_Postprocess([Annotations.NotNull] object a, object _, object _1)
		{
		}

		/// <summary>
		/// SAP RFC Invoke is hooked with bodies that do no work.
		/// </summary>
		public static object SAPMiddlewareConnectorRfcFunctionInvoke4000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, Object arg1) {
			return null;
		}

		public static void SAPMiddlewareConnectorRfcFunctionInvoke4000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception) {
		}

		public static object SqlConnectionOpen2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connOpenStart(o, thisObject);
		}

		public static void SqlConnectionOpen2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception)
		{
			// SQL Server endpoints come from processMssqlConnectionTopologyInfo, which relies on
			// parseConnectionString.
			ProfileSQLImpl.connOpenEnd(objContext, exception as Exception, processMssqlConnectionTopologyInfo);
		}

		/// <summary>
		/// Skips a null connection and a connection whose endpoint is already stored on this active
		/// object; a null parse result leaves the endpoint unset and any exception is swallowed.
		/// </summary>
		public static void processMssqlConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection)
	    {
		    try {
		        if(dbConnection==null) {
		            return;
		        }
		        var remoteCall = o.GetDBConnectionEndpointInfo(dbConnection);
		        if(remoteCall != null)
		        {
		            return;
		        }

		        remoteCall = Interception.parseConnectionString(dbConnection.ConnectionString);
		        if (remoteCall == null)
		        {
		            return;
		        }
		        o.SetDBConnectionEndpointInfo(dbConnection, remoteCall);
		    }catch{}
	    }

		public static object SqlConnectionClose2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connCloseStart(o, thisObject);
		}

		public static void SqlConnectionClose2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, System.Object a)
		{
			ProfileSQLImpl.connCloseEnd(objContext, thisObject);
		}

		public static object MssqlExecuteNonQuery2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// System.Data.SqlClient commands record DataProviderType.MicrosoftSql; the NonQuery
			// and Scalar postprocesses pass null as the result, the reader postprocess passes the
			// reader.
			return ProfileSQLImpl.queryStart(o, DataProviderType.MicrosoftSql, thisObject);
		}

		public static void MssqlExecuteNonQuery2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, System.Int32 a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception,
			                        QueryType.ExecuteNonQuery, null);
		}

		public static object MssqlExecuteScalar2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.MicrosoftSql, thisObject);
		}

		public static void MssqlExecuteScalar2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteScalar, null);
		}

		public static object CoreSqlExecuteReader2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _,CommandBehavior _1)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.MicrosoftSql, thisObject);
		}

		public static void CoreSqlExecuteReader2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object returnValue)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteReader, returnValue);
		}

		public static object SqlCeExecuteNonQuery2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// SQL Server Compact commands record DataProviderType.Unknown.
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void SqlCeExecuteNonQuery2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, System.Int32 a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteNonQuery, null);
		}

		public static object SqlCeExecuteScalar2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void SqlCeExecuteScalar2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteScalar, null);
		}

		public static object SqlCeExecuteReader2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _,CommandBehavior _1)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void SqlCeExecuteReader2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object returnValue)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
		}

		public static object SqlReaderRead2000_Preprocess([Annotations.NotNull] Object a, ref bool _)
		{
			return null;
		}

		public static void SqlReaderRead2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, object _, System.Boolean returnValue) {
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// Every Read result goes to rsNextRead; false marks the end of the result set.
			ProfileSQLImpl.rsNextRead(o, thisObject, null, returnValue);
		}
		
		public static object SqlReaderClose2000_Preprocess([Annotations.NotNull] Object a, ref bool _)
		{
			return null;
		}
		
		public static Object SqlReaderNextResult2000_Preprocess([Annotations.NotNull] Object thisObject, ref bool a)
		{
			// Before the reader moves to its next result set the tracked result set is cleared; a
			// missing active object skips it.
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			if(o==null) {
				return null;
			}
			
			ProfileSQLImpl.ClearResultSet(o,thisObject);

			return null;
		}
		
		public static void SqlReaderNextResult2000_Postprocess(Object a, Object _, Object _1, Boolean _2) {}

		public static void SqlReaderClose2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, System.Object _)
		{
			// Closing the reader closes its result set in the trace; without an active object
			// nothing is recorded.
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			if(o==null) {
				return;
			}
			ProfileSQLImpl.rsCloseEnd(o, thisObject);
		}
		
		

		public static object OleDbConnectionOpen2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connOpenStart(o, thisObject);
		}

		public static void OleDbConnectionOpen2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception)
		{
			// OleDb connections reuse the SQL Server endpoint parser, which also reads the
			// Provider key.
			ProfileSQLImpl.connOpenEnd(objContext, exception as Exception, processMssqlConnectionTopologyInfo);
		}

		public static object OleDbConnectionClose2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connCloseStart(o, thisObject);
		}

		public static void OleDbConnectionClose2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, System.Object a)
		{
			ProfileSQLImpl.connCloseEnd(objContext, thisObject);
		}

		public static object OledbExecuteNonQuery2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void OledbExecuteNonQuery2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, System.Int32 a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception,
			                        QueryType.ExecuteNonQuery, null);
		}

		public static object OledbExecuteScalar2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void OledbExecuteScalar2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteScalar, null);
		}

		public static object OledbExecuteReader2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _,CommandBehavior _1)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void OledbExecuteReader2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object returnValue)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteReader, returnValue);
		}

		public static object OdbcConnectionOpen2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connOpenStart(o, thisObject);
		}

		public static void OdbcConnectionOpen2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception)
		{
			// ODBC connections also go through the SQL Server endpoint parser.
			ProfileSQLImpl.connOpenEnd(objContext, exception as Exception, processMssqlConnectionTopologyInfo);
		}

		public static object OdbcConnectionClose2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connCloseStart(o, thisObject);
		}

		public static void OdbcConnectionClose2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, System.Object a)
		{
			ProfileSQLImpl.connCloseEnd(objContext, thisObject);
		}

		/// <summary>
		/// Overload of the reader close preprocess with a bool argument; it starts nothing.
		/// </summary>
		public static object SqlReaderClose2000_Preprocess([Annotations.NotNull] Object a, ref bool _, System.Boolean _1)
		{
			return null;
		}

		public static object OdbcExecuteNonQuery2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void OdbcExecuteNonQuery2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, System.Int32 a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception,
			                        QueryType.ExecuteNonQuery, null);
		}

		public static object OdbcExecuteScalar2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void OdbcExecuteScalar2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteScalar, null);
		}

		public static object OdbcExecuteReader2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _,CommandBehavior _1)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void OdbcExecuteReader2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object returnValue)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteReader, returnValue);
		}

		public static object DbConnectionPoolStartup2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			// With pool tracing off nothing is registered. The pool is registered before Startup
			// runs, and the postprocess removes it again if Startup threw, so a pool that failed
			// to start does not stay registered.
			if(ConfValue.s_enable_db_pool_trace==false){
				return null;
			}
			DBCManager.increasePool(thisObject,DatabaseProviderDef.SystemData,
			                        SqlInitializeCountFunc, SqlGetCurrentCountFunc);
			return null;
		}

		public static void DbConnectionPoolStartup2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, Object exception)
		{
			if(ConfValue.s_enable_db_pool_trace && exception!=null) {
				DBCManager.decreasePool(thisObject);
			}
		}

		/// <summary>
		/// Caches only the non-public _totalObjects field; if it is absent the stored value is null
		/// and the count function reports maxCount 0.
		/// </summary>
		private static void SqlInitializeCountFunc(DBCObject dbcObject, Object context)
		{
			try {
				Type classType=context.GetType();
				dbcObject.CustomFieldInfo["TotalField"]=classType.GetField("_totalObjects",
				                                                           BindingFlags.Instance|BindingFlags.NonPublic);
			} catch {}
		}

		/// <summary>
		/// maxCount comes from _totalObjects on the pool, 0 when that value is null, while
		/// usedCount is taken from dbcObject.ActiveConnection rather than from the pool.
		/// </summary>
		private static void SqlGetCurrentCountFunc(DBCObject dbcObject, Object context,
		                                           out int maxCount, out int usedCount)
		{
			maxCount=usedCount=0;
			try {
				FieldInfo totalField;
				if(dbcObject.CustomFieldInfo.TryGetValue("TotalField",out totalField)==false){
					return;
				}
				var totalObject=totalField?.GetValue(dbcObject.ConnectionRef.Target);
				maxCount=0;
				if(totalObject!=null) {
					maxCount=(int)totalObject;	
				}
				usedCount=dbcObject.ActiveConnection;
			} catch {}
		}

		public static object DbConnectionPoolShutdown2000_Preprocess([Annotations.NotNull] object a, ref bool _)
		{
			return null;
		}

		public static void DbConnectionPoolShutdown2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, System.Object _)
		{
			if (ConfValue.s_enable_db_pool_trace)
				DBCManager.decreasePool(thisObject);
		}

		public static object DbConnectionPoolTryGetConnection4000_Preprocess([Annotations.NotNull] object a, ref bool _, Object _1, System.UInt32 _2, System.Boolean _3, System.Boolean _4, Object _5, ref Object _6)
		{
			return null;
		}

		public static void DbConnectionPoolTryGetConnection4000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, Object exception, System.Boolean _)
		{
			// The bool return says whether a connection was obtained; only a true result without
			// exception marks the pool as in use.
			if (ConfValue.s_enable_db_pool_trace && exception == null && _)
				DBCManager.updateConnectionInPool(thisObject,true);
		}

		public static object DbConnectionPoolGetConnection2000_Preprocess([Annotations.NotNull] object a, ref bool _, System.Data.Common.DbConnection _1)
		{
			return null;
		}

		public static void DbConnectionPoolGetConnection2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, Object exception, Object _)
		{
			if (ConfValue.s_enable_db_pool_trace && exception == null)
				DBCManager.updateConnectionInPool(thisObject,true);
		}

		public static object DbConnectionPoolDeactivateObject2000_Preprocess([Annotations.NotNull] object a, ref bool _, Object _1)
		{
			return null;
		}

		public static void DbConnectionPoolDeactivateObject2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, Object _)
		{
			// Deactivating a pooled connection updates the pool with false, the counterpart of the
			// get hooks.
			if (ConfValue.s_enable_db_pool_trace)
				DBCManager.updateConnectionInPool(thisObject,false);
		}
		
		/// <summary>
		/// Two preprocess overloads match the two signatures; both leave the work to the shared
		/// postprocess, which counts a non-pooled connection when tracing is on and no exception
		/// occurred.
		/// </summary>
		public static object DbConnectionInternalMakeNonPooledObject2000_Preprocess([Annotations.NotNull] object a, ref bool _, Object _1) {
			return null;
		}

		public static object DbConnectionInternalMakeNonPooledObject2000_Preprocess([Annotations.NotNull] object a, ref bool _, Object _1, Object _2) {
			return null;
		}

		public static void DbConnectionInternalMakeNonPooledObject2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, Object exception) {
			if (ConfValue.s_enable_db_pool_trace && exception == null)
				DBCManager.increaseNonPoolConnectionCount(thisObject);
		}

		public static object DbConnectionInternalDispose2000_Preprocess([Annotations.NotNull] object a, ref bool _) {
			return null;
		}
		
		public static void DbConnectionInternalDispose2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, Object _) {
			// Disposing the internal connection decrements the non-pool count, paired with
			// MakeNonPooledObject.
			if (ConfValue.s_enable_db_pool_trace)
				DBCManager.decreaseNonPoolConnectionCount(thisObject);
		}

		public static object SqlConnectionOpenAsync2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _, System.Threading.CancellationToken _1)
		{
			try {
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileSQLImpl.connOpenStart(o, thisObject);
			} catch {}
			return null;
		}

		/// <summary>
		/// Ends the open once the Task completes and fills the SQL Server endpoint; a non-Task
		/// return or a null context ends nothing.
		/// </summary>
		public static void SqlConnectionOpenAsync2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull]Object objContext, Object exception, Object returnValue)
		{
			Task task=returnValue as Task;
			if(task==null){
				return;
			}
			if(objContext==null) {
				return;
			}
			try {
				Exception activeException=exception as Exception;
				task.ContinueWith(delegate(Task connObj) {
					try {
						if(task.IsFaulted) {
							activeException=task.Exception;
						}
						ProfileSQLImpl.connOpenEnd(objContext,activeException,processMssqlConnectionTopologyInfo);
					} catch {}
				},TaskContinuationOptions.ExecuteSynchronously);
			} catch {}
		}
		
		
		public static object MssqlExecuteNonQueryAsync2000_Preprocess( [Annotations.NotNull] Object thisObject, ref Boolean a, System.Threading.CancellationToken _1)
		{
			try {
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileSQLImpl.queryStart(o, DataProviderType.MicrosoftSql, thisObject);
			} catch {}
			return null;
		}
		
		/// <summary>
		/// Shared by SQL Server, Npgsql and MySqlConnector async NonQuery. The continuation reads
		/// Result only when the task neither faulted nor was canceled, since Result throws in those
		/// states; queryResult stays 0 otherwise. QueryType.Async is OR-ed into the flags.
		/// </summary>
		public static void MssqlExecuteNonQueryAsync2000_Postprocess(Object thisObject, Object objContext, Object exception, Object returnValue)
		{
			Task<int> task=returnValue as Task<int>;
			if(task==null){
				return;
			}
			if(objContext==null) {
				return;
			}
			
			try {
				Exception activeException=exception as Exception;
				int queryResult=0;
				task.ContinueWith(delegate(Task<int> cmdObj) {
					try {
						if(task.IsFaulted) {
							activeException=task.Exception;
						} else if(!task.IsCanceled) {
							queryResult=cmdObj.Result;
						}
						ProfileSQLImpl.queryEnd(objContext, thisObject, activeException,
						                        QueryType.ExecuteNonQuery | QueryType.Async, queryResult);
					} catch {}
				},TaskContinuationOptions.ExecuteSynchronously);
			} catch {}
		}
		
		public static object MssqlExecuteScalarAsync2000_Preprocess([Annotations.NotNull] Object thisObject, ref bool _, System.Threading.CancellationToken _1)
		{
			try {
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileSQLImpl.queryStart(o, DataProviderType.MicrosoftSql, thisObject);
			} catch {}
			return null;
		}

		/// <summary>
		/// Same pattern for ExecuteScalarAsync with Task&lt;object&gt;; a faulted or canceled task
		/// leaves scalarResult null.
		/// </summary>
		public static void MssqlExecuteScalarAsync2000_Postprocess(Object thisObject, Object objContext, Object exception, Object returnValue)
		{
			Task<object> task=returnValue as Task<object>;
			if(task==null){
				return;
			}
			if(objContext==null) {
				return;
			}
			
			Exception activeException=exception as Exception;
			Object scalarResult=null;
			try {
				task.ContinueWith(delegate(Task<object> cmdObj) {
					try {
						if(task.IsFaulted) {
							activeException=task.Exception;
						} else if(!task.IsCanceled) {
							scalarResult=cmdObj.Result;
						}
						ProfileSQLImpl.queryEnd(objContext, thisObject, activeException,
						                        QueryType.ExecuteScalar | QueryType.Async, scalarResult);
					} catch {}
				},TaskContinuationOptions.ExecuteSynchronously);
			} catch {}
		}

		public static object SqlReaderReadAsync2000_Preprocess([Annotations.NotNull] Object a, ref bool _, System.Threading.CancellationToken _1)
		{
			return null;
		}

		/// <summary>
		/// ReadAsync needs no start context: the continuation reads the bool result, or takes the
		/// task's exception when it faulted, then fetches the active object on the completing
		/// thread and reports the read.
		/// </summary>
		public static void SqlReaderReadAsync2000_Postprocess([Annotations.NotNull] Object thisObject, [Annotations.NotNull] Object a, Object exception, Object returnValue)
		{
			Task<bool> task=returnValue as Task<bool>;
			if(task==null){
				return;
			}
			
			Exception activeException=exception as Exception;
			bool readResult=false;
			try {
				task.ContinueWith(delegate(Task<bool> readerArg) {
					try {
						if(task.IsFaulted) {
							activeException=task.Exception;
						} else {
							readResult=readerArg.Result;
						}
						
						ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
						ProfileSQLImpl.rsNextRead(o, thisObject, activeException, readResult);
					} catch {}
				},TaskContinuationOptions.ExecuteSynchronously);
			} catch {}
		}

		public static object OracleClientOracleConnectionOpen2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connOpenStart(o, thisObject);
		}

		public static void OracleClientOracleConnectionOpen2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, Object exception)
		{
			// Only a PiDBMessage context is ended; after the endpoint is filled the connection is
			// counted as non-pooled, and the close hook below decrements it under the same test.
			if (!(context is PiDBMessage))
			{
				return;
			}

			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processOracleConnectionTopologyInfo);

			DBCManager.increaseNonPoolConnectionCount(thisObject);
		}

		/// <summary>
		/// Parses Oracle descriptor strings by splitting on ';', then '(', then '=', trimming
		/// spaces and ')' from values; default port 1521. Example: "Data
		/// Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=orahost)(PORT=1522)))" yields the
		/// pieces "HOST=orahost)" and "PORT=1522)))", giving orahost:1522. This method has no
		/// try/catch, so exceptions reach its caller.
		/// </summary>
		public static void processOracleConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection)
		{
			var remoteCall=o.GetDBConnectionEndpointInfo(dbConnection);
			var port = 1521;
			if(remoteCall != null)
			{
				return;
			}

			var connStr = dbConnection.ConnectionString;
			var tokens = connStr.Split(';');
			string ip = null;
			var delim = new char[] { ' ', ')' };
			int found = 0;
			foreach (var outerToken in tokens)
			{
				var innerTokens = outerToken.Split('(');
				foreach (var token in innerTokens)
				{
					var value = token.Split('=');
					// Pieces without '=' are skipped; only the text between the first and second
					// '=' is used as the value.
					if (value.Length < 2)
					{
						continue;
					}
					var k = value[0].Trim().ToLower();
					var v = value[1].Trim(delim);
					if (k == "host")
					{
						ip = v;
						found |= 1;
					}
					else if (k == "port")
					{
						int _port;
						if(Int32.TryParse(v,out _port))
						{
							port = _port;
						}
						found |= 2;
					}

					// The break leaves only the inner loop, so later ';' tokens are still scanned
					// and a later HOST or PORT replaces the earlier value.
					if (found == 3)
					{
						break;
					}
				}
			}

			var ipPort = new IpPort(EnvironmentIndirect.MachineName,port);
			if (String.IsNullOrEmpty(ip))
			{
				remoteCall = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.ORACLE, ipPort);
				o.SetDBConnectionEndpointInfo(dbConnection, remoteCall);
				return;
			}
			ipPort.ipAddress = ip;
			remoteCall = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.ORACLE, ipPort);

			o.SetDBConnectionEndpointInfo(dbConnection, remoteCall);
		}

		public static object OracleClientOracleConnectionClose2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connCloseStart(o, thisObject);
		}

		public static void OracleClientOracleConnectionClose2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, System.Object a)
		{
			if (!(objContext is PiDBMessage))
			{
				return;
			}
			DBCManager.decreaseNonPoolConnectionCount(thisObject);

			ProfileSQLImpl.connCloseEnd(objContext, thisObject);
		}

		public static object OracleExecuteNonQuery2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			// The provider type is Oracle only for the exact type
			// System.Data.OracleClient.OracleCommand; other command types sharing this hook record
			// OtherUnknownOracleDriver.
			var dataProviderType = thisObject.GetType().FullName == "System.Data.OracleClient.OracleCommand" ? DataProviderType.Oracle : DataProviderType.OtherUnknownOracleDriver;
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, dataProviderType, thisObject);
		}

		public static void OracleExecuteNonQuery2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, System.Int32 a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception,
			                        QueryType.ExecuteNonQuery, null);
		}

		public static object OracleExecuteScalar2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			var dataProviderType = thisObject.GetType().FullName == "System.Data.OracleClient.OracleCommand" ? DataProviderType.Oracle : DataProviderType.OtherUnknownOracleDriver;
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, dataProviderType, thisObject);
		}

		public static void OracleExecuteScalar2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object a)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteScalar, null);
		}

		public static object OracleExecuteReader2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _,CommandBehavior _1)
		{
			var dataProviderType = thisObject.GetType().FullName == "System.Data.OracleClient.OracleCommand" ? DataProviderType.Oracle : DataProviderType.OtherUnknownOracleDriver;
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, dataProviderType, thisObject);
		}

		public static void OracleExecuteReader2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object returnValue)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject,exception as Exception,
			                        QueryType.ExecuteReader, returnValue);
		}

		[System.Security.SecuritySafeCritical]
		public static object HttpClientHandlerSendAsync4000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, Object arg1, System.Threading.CancellationToken arg2) {
			// HttpClientHandler.SendAsync is traced only when s_webrequest_trace is on; the work
			// is in Net45Proxy, and a null context makes the postprocess skip it.
			if(!ConfValue.s_webrequest_trace)
				return null;

			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return Net45Proxy.HttpClientHandlerSendAsync4000_Preprocess(o, arg1);
		}
		
		[System.Security.SecuritySafeCritical]
		public static void HttpClientHandlerSendAsync4000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object objContext, Object exception, Object returnValue) {
			if(objContext == null)
				return;
			
			Net45Proxy.HttpClientHandlerSendAsync4000_Postprocess(thisObject,objContext,exception,returnValue);
		}

		public static object SystemXmlXmlDocumentLoadXml2000_Preprocess([Annotations.NotNull] object a, ref bool _, String arg1)
		{
			// Records XmlDocument.LoadXml: sets the LoadXmlReader context on the active object and
			// adds a message. With content tracing on and a non-empty string no longer than
			// s_xmldoc_trace_content_max_length, the full text is added when the service name
			// matches one of the URL patterns, or whenever no pattern list is set; a longer string
			// adds nothing. Otherwise only the length is added.
			if(!ConfValue.s_xmldoc_trace)
				return null;

			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			if(o==null){
				return null;
			}
			ProfileMessageImpl.SetContext(o, ProfileMessageContext.LoadXmlReader);
			if(ConfValue.s_xmldoc_trace_content && (!String.IsNullOrEmpty(arg1))) {
				if (arg1.Length <= ConfValue.s_xmldoc_trace_content_max_length)
				{
					Boolean isMatch = false;
					if(ConfValue.s_xmldoc_trace_content_url_patterns != null)
					{
						foreach (var sp in ConfValue.s_xmldoc_trace_content_url_patterns)
						{
							if (sp.match(o.ServiceName))
							{
								isMatch = true;
								break;
							}
						}
					}
					else
					{
						isMatch = true;
					}
					if(isMatch)
						ProfileMessageImpl.addMessage(o,"LoadXml [Length "+arg1.Length+"] "+arg1);
				}
			} else {
				ProfileMessageImpl.addMessage(o,"LoadXml [Length = "+arg1.Length+"]");
			}
			
			// The active object is returned so the postprocess can clear the context set here.
			return o;
		}
		
		public static void SystemXmlXmlDocumentLoadXml2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object context, Object _)
		{
			if(context==null) {
				return;
			}
			ActiveObject o=context as ActiveObject;
			// Clears the context set by the preprocess.
			ProfileMessageImpl.ClearContext(o);
		}


		public static object SystemXmlXmlDocumentLoadFromFile2000_Preprocess([Annotations.NotNull] object a, ref bool _, String arg1)
		{
			if(!ConfValue.s_xmldoc_trace)
				return null;
			
			// A non-empty file name sets the LoadXmlReader context and records the path, and the
			// active object is returned so the postprocess clears the context; an empty name
			// records nothing.
			if(!String.IsNullOrEmpty(arg1)) {
				ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
				ProfileMessageImpl.SetContext(o, ProfileMessageContext.LoadXmlReader);
				ProfileMessageImpl.addMessage(o,"LoadXml [File = "+arg1+"]");
				return o;
			}
			return null;
		}

		public static void SystemXmlXmlDocumentLoadFromFile2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object context, Object _)
		{
			if(context==null) {
				return;
			}
			ActiveObject o=context as ActiveObject;
			ProfileMessageImpl.ClearContext(o);
		}

		public static object SystemXmlXmlDocumentLoadFromXmlReader2000_Preprocess([Annotations.NotNull] object a, ref bool _, System.Xml.XmlReader arg1)
		{
			if(!ConfValue.s_xmldoc_trace)
				return null;

			if(arg1!=null) {
				// This load passes the context straight to addMessage instead of setting it, so
				// there is nothing for the postprocess to clear.
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(),ProfileMessageContext.LoadXmlReader,
				                              "LoadXml [XmlReader]");
			}
			return null;
		}

		public static void SystemXmlXmlDocumentLoadFromXmlReader2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, System.Object _1)
		{
		}

		public static object SystemXmlXmlDocumentSaveToFile2000_Preprocess([Annotations.NotNull] object a, ref bool _, String arg1)
		{
			if(!ConfValue.s_xmldoc_trace)
				return null;

			// The save hooks record only the target kind (file path, stream or writer) and return
			// no context.
			if(!String.IsNullOrEmpty(arg1)) {
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(),"SaveTo [File = "+arg1+"]");
			}

			return null;
		}

		public static void SystemXmlXmlDocumentSaveToFile2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, System.Object _1)
		{
		}

		public static object SystemXmlXmlDocumentSaveToStream2000_Preprocess([Annotations.NotNull] object a, ref bool _, System.IO.Stream arg1)
		{
			if(!ConfValue.s_xmldoc_trace)
				return null;

			if(arg1!=null) {
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(),"SaveTo [Stream]");
			}
			return null;
		}

		public static void SystemXmlXmlDocumentSaveToStream2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, System.Object _1)
		{
		}

		public static object SystemXmlXmlDocumentSaveToXmlWriter2000_Preprocess([Annotations.NotNull] object a, ref bool _, System.Xml.XmlWriter arg1)
		{
			if(!ConfValue.s_xmldoc_trace)
				return null;

			if(arg1!=null) {
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(),"SaveTo [XmlWriter]");
			}
			return null;
		}

		public static void SystemXmlXmlDocumentSaveToXmlWriter2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, System.Object _1)
		{
		}

		/// <summary>
		/// Builds the getter for the socket state field on first use with double-checked locking:
		/// the outer null test skips the lock once built, the inner test stops two threads from
		/// both building it. It finds the loaded System.Net.Sockets assembly and resolves Socket
		/// from it; if that assembly is not loaded or the field is absent the cache stays null and
		/// the search repeats on the next access.
		/// </summary>
		internal static GetSystemNetSocketsSocketsocketStateCallbackDelegate8neg1neg1neg1 GetSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1{
			get{
				if(_getSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1==null){
					lock(InterceptionIndirect._lock_getSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1){
						if(_getSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1==null){
							Assembly assembly=null;
							foreach(var a in  AppDomain.CurrentDomain.GetAssemblies()){
								if(a.GetName().Name== "System.Net.Sockets"){
									assembly=a;
									break;
								}
							}
							if(assembly!=null){
								// The assembly-qualified name ties Type.GetType to the assembly
								// found above rather than to whatever a bare type name would
								// resolve to.
								var fullName=Assembly.CreateQualifiedName(assembly.FullName,"System.Net.Sockets.Socket");
								Type classType=Type.GetType(fullName);
								_getSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1=GetPropertyExtensionCallback<GetSystemNetSocketsSocketsocketStateCallbackDelegate8neg1neg1neg1>(classType, socketStateField8neg1neg1neg1, typeof(object)) as GetSystemNetSocketsSocketsocketStateCallbackDelegate8neg1neg1neg1;
							}
						}
					}
				}
				return _getSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1;
			}
		}

		/// <summary>
		/// Setter counterpart, built the same way under its own lock object.
		/// </summary>
		internal static SetSystemNetSocketsSocketsocketStateCallbackDelegate8neg1neg1neg1 SetSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1{
			get{
				if(_setSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1==null){
					lock(InterceptionIndirect._lock_setSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1){
						if(_setSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1==null){
							Assembly assembly=null;
							foreach(var a in  AppDomain.CurrentDomain.GetAssemblies()){
								if(a.GetName().Name== "System.Net.Sockets"){
									assembly=a;
									break;
								}
							}
							if(assembly!=null){
								var fullName=Assembly.CreateQualifiedName(assembly.FullName,"System.Net.Sockets.Socket");
								Type classType=Type.GetType(fullName);
								_setSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1=SetPropertyExtensionCallback<SetSystemNetSocketsSocketsocketStateCallbackDelegate8neg1neg1neg1>(classType, socketStateField8neg1neg1neg1, typeof(object)) as SetSystemNetSocketsSocketsocketStateCallbackDelegate8neg1neg1neg1;
							}
						}
					}
				}
				return _setSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1;
			}
		}

		/// <summary>
		/// Compiles a DynamicMethod that reads a public instance field through an object parameter:
		/// the argument is tested with isinst, the field is loaded, kept in a local and returned.
		/// Returns null when thisType has no public instance field of that name. An argument of
		/// another type becomes null after isinst, so ldfld then throws NullReferenceException.
		/// </summary>
		public static Delegate GetPropertyExtensionCallback<DelegateType>(Type thisType, String fieldName, Type propertyType){
			var field=thisType.GetField(fieldName,BindingFlags.Instance|BindingFlags.Public);
			if(field==null){
				return null;
			}
			// Its return type and single object parameter must fit the delegate type passed as
			// DelegateType, otherwise CreateDelegate throws.
			var method=new DynamicMethod("Get"+fieldName+"Property",propertyType,new Type[] {typeof(Object)},typeof(Interception));
			var ilGen=method.GetILGenerator();
			var returnValue=ilGen.DeclareLocal(propertyType);
			ilGen.Emit(OpCodes.Ldarg_0);
			ilGen.Emit(OpCodes.Isinst,thisType);
			ilGen.Emit(OpCodes.Ldfld,field);
			ilGen.Emit(OpCodes.Stloc_0);
			ilGen.Emit(OpCodes.Ldloc_0);
			ilGen.Emit(OpCodes.Ret);
			return method.CreateDelegate(typeof(DelegateType));
		}
		/// <summary>
		/// Setter version: loads the object as thisType, loads the value and stores it with stfld;
		/// returns null when the field is absent.
		/// </summary>
		public static Delegate SetPropertyExtensionCallback<DelegateType>(Type thisType, String fieldName, Type propertyType){
			var field=thisType.GetField(fieldName,BindingFlags.Instance|BindingFlags.Public);
			if(field==null){
				return null;
			}
			var method=new DynamicMethod("Set"+fieldName+"Property",typeof(void),new Type[] {typeof(Object),propertyType},typeof(Interception));
			var ilGen=method.GetILGenerator();
			ilGen.Emit(OpCodes.Ldarg_0);
			ilGen.Emit(OpCodes.Isinst,thisType);
			ilGen.Emit(OpCodes.Ldarg_1);
			ilGen.Emit(OpCodes.Stfld,field);
			ilGen.Emit(OpCodes.Ret);
			return method.CreateDelegate(typeof(DelegateType));
		}

		/// <summary>
		/// Generic hook for configured methods. profileType is a bit set, and each test
		/// (profileType &amp; mask) == mask needs every bit of the mask. The method either starts a
		/// task, which becomes a new async service or renames the current one, or decorates the
		/// current service and starts an external call and/or a method trace. The returned
		/// MethodProfileContext carries what Profile_Postprocess must finish; null means nothing
		/// was started.
		/// </summary>
		public static object Profile_Preprocess(Object thisObject, String serviceNameWithParamInfo, System.Int32 profileType, Int64 reserved, System.Object[] args)
		{
			try {
				string methodSignatureText=serviceNameWithParamInfo;
				string paramInfo=null;
				if(serviceNameWithParamInfo!=null) {
					// Parameter rules may follow the first '|'. Example:
					// "Ns.Svc.Run(System.String)|tsn=0" gives methodSignatureText
					// "Ns.Svc.Run(System.String)" and paramInfo "tsn=0".
					int paramSep=serviceNameWithParamInfo.IndexOf('|');
					if(paramSep!=-1) {
						methodSignatureText=serviceNameWithParamInfo.Substring(0,paramSep);
						paramInfo=serviceNameWithParamInfo.Substring(paramSep+1);
					}
				}
				
				// A fresh context per call; its activeObject may later be replaced by the active
				// object of a newly started service.
				MethodProfileContext context=new MethodProfileContext();
				context.profileType=profileType;
				context.activeObject=InterceptionIndirect.GetActiveObjectInstance();
				ActiveObject tracingObject=context.activeObject;
				// taskname -> tsn+xxx
				// spanname -> tsa+xxx
				var taskProfileType=1025;
				// Task path. In batch mode a session must become available within 5000 ms,
				// otherwise BATCH1 is logged and the call is not traced.
				if((profileType&taskProfileType)==taskProfileType && methodSignatureText!=null) {
					bool batchStarted=ProfilerInterop.IsBatchMode();
					if(batchStarted && (NetManager.WaitForSession(5000) == false)) {
						Logger.info("BATCH1","Can't get Session for Batch process",false);
						return null;
					}
					// The signature text is registered under its CRC32 hash.
					int methodSignatureHash=AriesCRC32.hash(methodSignatureText);
					AgentText.addMethod(methodSignatureHash,methodSignatureText);
					
					String ntypeApplied=null;
					int ntypeAppliedHash=0;
					// With no current active object, the name is derived from the signature by the
					// s_profile_service_ntype option of ApplyNtypeOption; otherwise the current
					// service name is kept. A tsn or tsa parameter value then replaces it.
					if(tracingObject == null)
					{
						ntypeApplied =
							ApplyNtypeOption(ConfValue.s_profile_service_ntype, methodSignatureText);
					}
					else
					{
						ntypeApplied = tracingObject.ServiceName;
					}
					String taskParamNaming=ApplyServiceNameParamChange(ntypeApplied,args,profileType,paramInfo);
					if(!String.IsNullOrEmpty(taskParamNaming)) {
						ntypeApplied=taskParamNaming;
					}

					if(String.IsNullOrEmpty(ntypeApplied)==false)
					{
						// No current active object: a CUSTOM async service is started and stored
						// in the context and in AsyncNonHttpContextAccessor, and the AsyncLocal
						// state is set up. The context then points at the service's active object,
						// which also receives login, guid and client IP values and, in batch mode,
						// a batch context.
						if(tracingObject == null)
						{
							ProfileServiceImpl.ServiceContext _controlContext = null;
							ProfileServiceImpl.AsyncNonHttpContext asyncContext = ProfileServiceProxy.ServiceImpl
								.startAsyncService(RemoteCallTypeDef.CUSTOM, methodSignatureHash, methodSignatureText, ntypeAppliedHash, ntypeApplied, null, null, null) as
								ProfileServiceImpl.AsyncNonHttpContext;
							if (asyncContext!=null)
							{
								_controlContext = asyncContext;
								context.AsyncServerContext = asyncContext;
								AsyncNonHttpContextAccessor.SetContext(asyncContext);
								AsyncLocalFacade.InitializeAsyncLocal();
							}	
							if (_controlContext != null)
							{
								ApplyServiceUserGuidClientIpParam(_controlContext.activeObject, args, profileType, paramInfo);
								context.activeObject = _controlContext.activeObject;
								if (batchStarted)
								{
									AddBatchContext(context,_controlContext);
								}
							}
						}
						else
						{
							// With an active object present, the task only renames the current
							// service and registers the new name under its hash.
							ntypeAppliedHash = AriesCRC32.hash(ntypeApplied);
							tracingObject.ServiceName = ntypeApplied;
							AgentText.addServiceName(ntypeAppliedHash, ntypeApplied);
						}
					}
					// The task path returns its context even when no name was produced.
					return context;
				}
				// Outside the task path a current active object is required.
				if (tracingObject == null)
				{
					return null;
				}

				StringBuilder dashedServiceName=new StringBuilder();
				// The parameter-based rename is applied unless
				// s_service_append_naming_use_first_execute is on and the service name has already
				// changed; an append name from ApplyServiceAppendName replaces it, and the service
				// name changes only when the result is non-empty.
				if(ConfValue.s_service_append_naming_use_first_execute==false || tracingObject.service_name_changed == false)
				{
					dashedServiceName.Append(ApplyServiceNameParamChange(tracingObject.ServiceName, args, profileType, paramInfo) ?? "");
				}
				String serviceAppendNaming=ApplyServiceAppendName(tracingObject.ServiceName,methodSignatureText,profileType);
				if(!String.IsNullOrEmpty(serviceAppendNaming)) {
					dashedServiceName=new StringBuilder();
					dashedServiceName.Append(serviceAppendNaming);
				}
				if(dashedServiceName.Length > 0)
				{
					tracingObject.ServiceName = dashedServiceName.ToString();
				}

				AgentText.addServiceName(tracingObject.ServiceHash, tracingObject.ServiceName);

				// Login, guid and client IP may be copied from the arguments on every call of this
				// path.
				ApplyServiceUserGuidClientIpParam(tracingObject, args, profileType, paramInfo);
				
				bool profileStarted=false;
				
				if((profileType&1048577)==1048577) {
					String externalCallName=null;
					if(args!=null){
						var externalCallProfileType=2097153;
						if((profileType&externalCallProfileType)==externalCallProfileType){
                            externalCallName = GetText(args, "tcn=", "", paramInfo, false,
                                                       ConfValue.s_profile_method_parameter_value_length);	
						}
					}
					if(!String.IsNullOrEmpty(externalCallName)){
						tracingObject.ExternalCallName=externalCallName;
					}
					if(tracingObject.externalCallStarted && (!ConfValue.s_profile_externalcall_nested)) {
						profileStarted=((profileType&4194305)==4194305);
					} else if(methodSignatureText!=null) {
						int methodSignatureHash=AriesCRC32.hash(methodSignatureText);
						externalCallName=ApplyNtypeOption(ConfValue.s_profile_externalcall_ntype,methodSignatureText);
						int externalCallNameHash=AriesCRC32.hash(externalCallName);
						// Otherwise a method external call starts, named from the signature by the
						// s_profile_externalcall_ntype option; its state goes into the context for
						// Profile_Postprocess to end.
						context.txClientState=ProfileExternalCallImpl.startMethodExternalCall(tracingObject,
						                                                                      methodSignatureHash, methodSignatureText,
						                                                                      externalCallNameHash, externalCallName, null) as PiExternalCall;
						if(context.txClientState!=null) {
							profileStarted=true;
						}
					}
				}
				
				if(methodSignatureText!=null) {
					// Method path: profileType 7 passes the mask 5 test (7 & 5 = 5) while 4 fails
					// it. The method starts under the signature hash, and when args exist the txm
					// rule selects arguments that are stored as bracketed, comma-separated
					// parameter text.
					if((profileType&5)==5) {
						int methodSignatureHash=AriesCRC32.hash(methodSignatureText);
						AgentText.addMethod(methodSignatureHash,methodSignatureText);
						context.methodState=ProfileMethodImpl.Instance.startMethod(tracingObject,methodSignatureHash) as ProfileMethodImpl.Stat;
						if(context.methodState!=null) {
							if(args!=null) {
								PiMethodParameter arg=new PiMethodParameter(tracingObject);
								arg.key=methodSignatureHash;
								String argText=GetText(args,"txm=",",", paramInfo,true,
								                       ConfValue.s_profile_method_parameter_value_length);
								arg.param=argText;
								tracingObject.addProfile(arg);
							}
							profileStarted=true;
						}
					}
				}
				
				// With no trace started, the context is still returned when infoTextNeeded,
				// computed from other bits of profileType, is true.
				bool infoTextNeeded=(profileType&-1438576555&~1)!=0;
				if(!profileStarted && (!infoTextNeeded)) 
				{
					return null;
				}

				return context;
				
			} catch {}
			return null;
		}

		/// <summary>
		/// In batch mode the context is added to Batch and the process command line is recorded as
		/// a message; Profile_Postprocess removes it on the async path.
		/// </summary>
		private static void AddBatchContext(MethodProfileContext context,
		                                    ProfileServiceImpl.ServiceContext ctx)
		{
			ActiveObject a=context.activeObject;
			if(a==null) {
				return;
			}
			Batch.AddContext(context);
			ProfileMessageImpl.addMessage(a,"[CMD: "+Environment.CommandLine+"]");
		}

		/// <summary>
		/// Strips the parameter list from the last '(' onward: "A.B.M(int)" becomes "A.B.M"; a name
		/// without '(' is returned unchanged.
		/// </summary>
		private static String GetNtypeFullName(String methodName)
		{
			int bracketIndex=methodName.LastIndexOf('(');
			if(bracketIndex==-1){
				return methodName;
			}
			return methodName.Substring(0,bracketIndex);
		}
		
		/// <summary>
		/// Shortens a method name by the ntype letter. For "A.B.C.M(int)": 'F' returns it
		/// unchanged, 'M' gives "M", 'C' gives "C" and any other letter gives "C.M". A name without
		/// '.' comes back without its parameter list.
		/// </summary>
		private static String ApplyNtypeOption(char ntype,String fullName)
		{
			if(ntype=='F') {
				return fullName;
			}
			String methodDeclType=GetNtypeFullName(fullName);
			int periodIndex=methodDeclType.LastIndexOf('.');
			if(periodIndex!=-1) {
				if(ntype=='M') {
					return methodDeclType.Substring(periodIndex+1);
				}
				// prevPeriodIndex ends up at the start of the class segment; with a single '.', as
				// in "C.M", it is 0.
				int prevPeriodIndex=methodDeclType.LastIndexOf('.',periodIndex-1);
				if(prevPeriodIndex==-1) {
					prevPeriodIndex=0;
				} else {
					prevPeriodIndex++;
				}
				if(ntype=='C') {
					return methodDeclType.Substring(prevPeriodIndex,periodIndex-prevPeriodIndex);
				}
				return methodDeclType.Substring(prevPeriodIndex);
			}
			return methodDeclType;
		}

		/// <summary>
		/// Copies login (uid), guid (gid) and client IP (cip) from the arguments selected by
		/// paramInfo when the matching mask is set and the text is non-empty; the IP text goes
		/// through IpUtil.toBytes. uid and gid are built with includeBracket true, so a single
		/// argument u1 becomes "(u1)", while cip has no brackets; no length limit applies (-1).
		/// </summary>
		private static void ApplyServiceUserGuidClientIpParam(ActiveObject o, object[] args, int profileType, String paramInfo)
		{
			if (o == null)
				return;

			var taskUseradded=268435457;
			if((profileType&taskUseradded)==taskUseradded) {
				String loginIdText=GetText(args,"uid=","",paramInfo,true,-1);
				if(!String.IsNullOrEmpty(loginIdText)) {
					o.login=loginIdText;
				}
			}
			
			var taskGuidadded=1073741825;
			if((profileType&taskGuidadded)==taskGuidadded) {
				String guidText=GetText(args,"gid=","",paramInfo,true,-1);
				if(!String.IsNullOrEmpty(guidText)) {
					o.guid=guidText;
				}
			}
			
			var taskIpadded=32769;
			if((profileType&taskIpadded)==taskIpadded) {
				String ipText=GetText(args,"cip=","",paramInfo,false,-1);
				if(!String.IsNullOrEmpty(ipText)) {
					o.ipaddr=IpUtil.toBytes(ipText);
				}
			}
		}
		
		/// <summary>
		/// Returns a replacement service name or "". A tsn rule returns the selected argument text
		/// itself, e.g. "orders"; otherwise a tsa rule appends to the original name, so orgName
		/// "svc" and argument "x" give "svc+x".
		/// </summary>
		private static String ApplyServiceNameParamChange(String orgName,object[] args,int profileType,String paramInfo)
		{
			if (args != null) {
				var taskParamNaming=2049;
				if ((profileType & taskParamNaming) == taskParamNaming)
				{
					String tsn = GetText(args, "tsn=", "", paramInfo, false,
					                     ConfValue.s_profile_method_parameter_value_length);
					if(!String.IsNullOrEmpty(tsn)) {
						return tsn;
					}									
				}
				
				var spanParamNaming=33;
				if ((profileType & spanParamNaming) == spanParamNaming)
				{
					String tsa = orgName + "+" + GetText(args, "tsa=", "", paramInfo, false,
					                                             ConfValue.s_profile_method_parameter_value_length);
					if (!String.IsNullOrEmpty(tsa))
					{
						return tsa;
					}																
				}
			}
			return "";
		}
		
		/// <summary>
		/// Appends the method name shortened by s_service_append_naming_ntype: service "svc" and
		/// method "A.B.C.M()" with ntype 'M' give "svc+M"; without the mask the result is "".
		/// </summary>
		private static String ApplyServiceAppendName(String serviceName,String methodName	,int profileType)
		{
			var applyServiceAppendName=129;
			if ((profileType & applyServiceAppendName) == applyServiceAppendName) {
				var serviceNaming=ApplyNtypeOption(ConfValue.s_service_append_naming_ntype,methodName??"");
				if(!String.IsNullOrEmpty(serviceNaming)) {
					return serviceName+"+"+serviceNaming;
				}
			}
			return "";
		}
		
		/// <summary>
		/// Builds text from the arguments named after prefix in paramInfo, up to the next '|'. "a"
		/// selects all arguments, otherwise a comma list of indexes. Example: paramInfo
		/// "tsn=0|txm=0,2" with prefix "txm=" gives "0,2", so args[0] and args[2] are joined by
		/// separator, bracketed when includeBracket. Non-numeric entries are skipped, "" results
		/// when none parse, and an index past the end of args throws.
		/// </summary>
		private static String GetText(object[] args,String prefix,String separator,String paramInfo,bool includeBracket,int maxLengthPerEach)
		{
			if(args == null || args.Length == 0)
			{
				return "";
			}
			if(String.IsNullOrEmpty(paramInfo)) {
				return "";
			}
			// IndexOf takes the first occurrence of prefix anywhere in paramInfo.
			int idIndex=paramInfo.IndexOf(prefix);
			if(idIndex==-1) {
				return "";
			}
			idIndex+=prefix.Length;
			int paramInfoEnd=paramInfo.IndexOf('|',idIndex);
			if(paramInfoEnd==-1) {
				paramInfoEnd=paramInfo.Length;
			}
			
			String parsableText=paramInfo.Substring(idIndex,paramInfoEnd-idIndex);
			bool indexParsed=false;
			if(parsableText=="a") {
				return ArgToString(args, separator,includeBracket,maxLengthPerEach);
			} else {
				var indexes=parsableText.Split(',');
				int toParseLength=indexes.Length;
				int[] parsed=new int[toParseLength];
				for(int i=0;i<toParseLength;i++) {
					int value;
					if(Int32.TryParse(indexes[i],out value)) {
						parsed[i]=value;
						indexParsed=true;
					} else {
						parsed[i]=-1;
					}
				}
				if(!indexParsed) {
					return "";
				}
				StringBuilder sb=new StringBuilder();
				bool isFirst=true;
				if(includeBracket) {
					sb.Append("(");
				}
				for(int i=0;i<parsed.Length;i++) {
					if(parsed[i]!=-1)
					{
						if(isFirst==false)
						{
							sb.Append(separator);
						}
						else
						{
							isFirst=false;
						}
						Object argValue=args[parsed[i]];
						AppendArg(sb, argValue, maxLengthPerEach);
					}
				}
				if(includeBracket) {
					sb.Append(")");
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Appends one argument: null as "null", the whole value when maxLength is -1, otherwise
		/// its ToString cut with an ellipsis when longer than maxLength.
		/// </summary>
		private static void AppendArg(StringBuilder sb, object objValue, int maxLength)
		{
			if (objValue == null)
			{
				sb.Append("null");
				return;
			}
			if (maxLength == -1)
			{
				sb.Append(objValue);
				return;
			}

			var primitiveAsStr = (objValue.ToString() ?? "");
			if (primitiveAsStr.Length > maxLength)
			{
				primitiveAsStr = StringExtension.truncateWithEllipsis(primitiveAsStr, maxLength);
			}
			sb.Append(primitiveAsStr);
		}

		/// <summary>
		/// Joins every argument with separator, bracketed on request; each value goes through
		/// AppendArg.
		/// </summary>
		private static String ArgToString(Object[] args,String separator,bool includeBracket,int maxLengthPerEach)
		{
			StringBuilder sb=new StringBuilder();
			bool isFirst=true;
			if(includeBracket) {
				sb.Append("(");
			}
			for(int i=0;i<args.Length;i++) {
				if(isFirst==false)
				{
					sb.Append(separator);
				}
				else
				{
					isFirst=false;
				}
				Object obj=args[i];
				AppendArg(sb, obj, maxLengthPerEach);
			}
			if(includeBracket) {
				sb.Append(")");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Finishes what Profile_Preprocess started. A non-null return value, cut to
		/// s_profile_method_return_value_length, can replace the service name or be appended with
		/// '+', and can set login, guid or IP. An async service context ends the service and
		/// removes the batch context, then returns before the method and external call steps below.
		/// </summary>
		public static void Profile_Postprocess(Object context, Object exception, Object returnValue)
		{
			try {
				MethodProfileContext objContext=context as MethodProfileContext;
				if(objContext==null) {
					return;
				}
				ActiveObject o=objContext.activeObject;
				if(o==null) {
					return;
				}
				if(returnValue!=null)
				{
					String s=StringExtension.truncate(returnValue.ToString()??"",ConfValue.s_profile_method_return_value_length);
					// Example: service "svc" returning 42 under the append mask becomes "svc+42";
					// the append is skipped when first-execute naming is on and the name has
					// already changed.
					if((objContext.profileType&4097)==4097) {
						o.ServiceName=s;
					} else if((objContext.profileType&65)==65) {
						if (!ConfValue.s_service_append_naming_use_first_execute || o.service_name_changed == false)
						{
							o.ServiceName = string.Format("{0}+{1}",o.ServiceName, s);
						}
					}
					
					ApplyServiceUserGuidClientIpReturn(o, returnValue, objContext.profileType);
				}
				
				if (objContext.AsyncServerContext != null) {
					MethodProfile_AsyncPostprocess(objContext, exception as Exception, returnValue);
					Batch.RemoveContext();
					return;
				}
				
				// A method trace gets a return-value record when its mask is set, then ends. The
				// exception goes to the method only when no external call is open; otherwise the
				// external call receives it below.
				if(objContext.methodState!=null) {
					if((objContext.profileType&21)==21) {
						PiMethodReturn ret=new PiMethodReturn(o);
						ret.key=objContext.methodState.hash;
						ret.ret=returnValue==null?"(null)":StringExtension.
						    truncateWithEllipsis(returnValue.ToString(),ConfValue.s_profile_method_return_value_length);
						o.addProfile(ret);
					}
					ProfileMethodImpl.Instance.endMethod(objContext.methodState, (objContext.txClientState != null) ? null : exception as Exception);
				}

				// The return value text names the external call, with "(null)" for a null return.
				if((objContext.profileType&4194305)==4194305) {
					String returnValueText=returnValue==null?"(null)":StringExtension.truncate(returnValue.ToString(),ConfValue.s_profile_method_return_value_length);
					int returnValueHash=AriesCRC32.hash(returnValueText);
					o.ExternalCallName=returnValueText;
				}
				
				if(objContext.txClientState!=null) {
					ProfileExternalCallImpl.endExternalCall(objContext.txClientState,exception);
				}
			} catch {}
		}

		/// <summary>
		/// Ends an async service. A non-Task return ends it at once with the value; a Task ends it
		/// from a continuation with the task's exception when it faulted, else the exception seen
		/// earlier. An ObjectDisposedException while inspecting the task ends the service with no
		/// return value.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		public static void MethodProfile_AsyncPostprocess(MethodProfileContext objContext, Exception exception, Object returnValue) {
			Task task = null;
			Exception ex = exception;
			try {
				task=returnValue as Task;
				if(task==null){
					MethodProfile_AsyncPostprocess_Task(objContext,ex,returnValue);
					return;
				}
				if(objContext==null) {
					return;
				}
				try {
					try
					{
						if (task.IsFaulted)
						{
							ex = task.Exception;
						}
					}catch{}
					task.ContinueWith(delegate(Task connObj) {
						MethodProfile_AsyncPostprocess_Task(objContext, connObj.IsFaulted ? connObj.Exception : ex, returnValue);
					},TaskContinuationOptions.ExecuteSynchronously);
				} catch{}
			} catch(ObjectDisposedException) {
				MethodProfile_AsyncPostprocess_Task(objContext, ex, null);
			}
		}

		/// <summary>
		/// Ends the service with the async trace's endTrace and removes the context that
		/// Profile_Preprocess stored in AsyncNonHttpContextAccessor.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		private static void MethodProfile_AsyncPostprocess_Task(MethodProfileContext objContext,Exception ex, Object returnValue) {
			ProfileServiceProxy.ServiceImpl.endService(returnValue, objContext.AsyncServerContext, ex,
			                                           AsyncNonHttpServiceTrace.Instance.endTrace);
			AsyncNonHttpContextAccessor.RemoveContext();
		}

		/// <summary>
		/// Copies the return value's text into login, guid or client IP for each mask that is set;
		/// the IP text is converted by IpUtil.toBytes.
		/// </summary>
		private static void ApplyServiceUserGuidClientIpReturn(ActiveObject o, object returnValue, int profileType)
		{
			if (o == null || returnValue == null)
				return;

			string s = returnValue.ToString() ?? "";
			
			var taskUseradded=536870913;
			if((profileType&taskUseradded)==taskUseradded) {
				o.login=s;
			}
			
			var taskGuidadded=-2147483647;
			if((profileType&taskGuidadded)==taskGuidadded) {
				o.guid=s;
			}

			var taskIpadded = 65537;
			if((profileType&taskIpadded)==taskIpadded) {
				o.ipaddr=IpUtil.toBytes(s);
			}
		}
		
		/// <summary>
		/// Builds a SQL Server style endpoint, default port 1433. Example: "Data
		/// Source=tcp:sqlhost\inst,1444;Initial Catalog=d" gives server "tcp:sqlhost\inst,1444";
		/// the ':' split drops "tcp", the ',' split sets port 1444 and the '\' split drops the
		/// instance, leaving sqlhost:1444. A Provider key can switch the call type. Null or empty
		/// input and any exception return null.
		/// </summary>
		public static OutgoingRemoteCallInfo parseConnectionString(String connectionString)
		{
			try {
				if(String.IsNullOrEmpty(connectionString))
				{
					return null;
				}
				IpPort ep = null;
				int port = 1433;
				String serverField = null;
				RemoteCallTypeDef remoteCallType = RemoteCallTypeDef.MSSQL;
				var tokens=connectionString.Split(';');
				int found=0;
			
				foreach (var token in tokens)
				{
					var keyValuePair = token.Split('=');
					if (keyValuePair.Length != 2)
					{
						continue;
					}
				    var k = keyValuePair[0].Trim().ToLower();
				    var v = keyValuePair[1];
				    if (k == "server"  || k=="data source")
				    {
				        serverField = v;
				        found |= 1;
				    }
				    else if (k == "provider")
					{
						// A Jet OLE DB provider sets UNKNOWN_SQL_DATABASE, drops the server and
						// stops parsing, giving an endpoint on the local machine name.
						String providerValue = v.ToLower();
						if(providerValue.IndexOf("microsoft.jet.oledb.")!=-1)
						{
							remoteCallType = RemoteCallTypeDef.UNKNOWN_SQL_DATABASE;
							serverField = null;
							break;
						}
				        // MSDAORA switches to the Oracle type and port 1521; any other provider
				        // resets to SQL Server and 1433.
				        if (providerValue == "msdaora")
				        {
				            remoteCallType = RemoteCallTypeDef.ORACLE;
				            port = 1521;
				        }
				        else
				        {
				            port = 1433;
				            remoteCallType = RemoteCallTypeDef.MSSQL;
				        }

				        found |= 2;
				    }

				    if (found == 3) {
				        break;
				    }
				}
				// The endpoint starts with the machine name, which stays when no server was found.
				ep = new IpPort(EnvironmentIndirect.MachineName,port);
				if(String.IsNullOrEmpty(serverField)) {
					return OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(remoteCallType,ep);
				}			
				
				var tokens1=serverField.Split(':');
				if(tokens1.Length==2) {
					serverField=tokens1[1];
				}
			    var tokens2 = serverField.Split(',');
			    var ipAddr = serverField;
			    var _port = 1433;
			    if (tokens2.Length == 2)
			    {
			        ipAddr = tokens2[0];
			        if (Int32.TryParse(tokens2[1], out _port))
			        {
			            ep.port = _port;
			        }
			    }

			    var tokens3=ipAddr.Split('\\');
				if(tokens3.Length==2) {
					ipAddr=tokens3[0];
				}
				// "." names the local server and is replaced by the machine name.
				if(ipAddr!=".") {
					ep.ipAddress=ipAddr;
				}else{
					ep.ipAddress=EnvironmentIndirect.MachineName;
				}
				
				return OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(remoteCallType,ep);
			} catch{}
			return null;
		}
		
		/// <summary>
		/// Starts a method trace for a DNS lookup under dnsInternalGetHostByAddressCodeHash, the
		/// hash every DNS hook here uses, and records the name or address as its parameter. Returns
		/// the method context, or null when no trace started.
		/// </summary>
		internal static object startDnsMethodCall(ActiveObject o,String argParam1)
		{
			var context=ProfileMethodImpl.Instance.startMethod(o,InterceptionIndirect.dnsInternalGetHostByAddressCodeHash);
			if(context!=null) {
				if(argParam1!=null) {
					PiMethodParameter arg=new PiMethodParameter(o);
					arg.key=InterceptionIndirect.dnsInternalGetHostByAddressCodeHash;
					arg.param=argParam1;
					o.addProfile(arg);
				}
				return context;
			}
			return null;
		}
		
		internal static void endDnsMethodCall(object context,Object exception)
		{
			ProfileMethodImpl.Instance.endMethod(context,exception as Exception);
		}

		public static String GetReferencePath(String moduleName, out int versionId, out Assembly targetAssembly)
		{
			versionId=0;
			targetAssembly=null;
			foreach(var a in AppDomain.CurrentDomain.GetAssemblies())
			{
				var an = a.GetName();
				if(an == null)
				{
					continue;
				}
				var n = an.Name;
				if(n == null)
				{
					continue;
				}
				if(n.Equals(moduleName, StringComparison.OrdinalIgnoreCase))
				{
					var v = an.Version;
					if(v==null)
					{
						continue;
					}
					versionId=(v.Major<<24) | (v.Minor<<16) | (v.Revision<<8) | v.Build;
					targetAssembly=a;
					return a.Location;
				}

			}
			return null;
		}

		/// <summary>
		/// Interceptor for Microsoft.AspNetCore.Components.EventCallbackWorkItem.InvokeAsync method in BlazorServer
		/// </summary>
		public static object EventCallbackWorkItemInvokeAsync_Preprocess([Annotations.NotNull] object thisObject, ref bool bEndProcess, MulticastDelegate arg1, Object arg2)
		{
			try
			{
				// The handler name joins the delegate target's ToString and the method name, e.g.
				// "MyApp.Pages.Counter.IncrementCount", with placeholders for missing parts; that
				// name, its hash and the method name start a CUSTOM async service.
				string blazorHandlerName = String.Concat(arg1?.Target?.ToString() ?? "(unknown_target)", ".", arg1?.Method?.Name ?? "(unnamed_method)");			
				ProfileServiceImpl.AsyncNonHttpContext context = ProfileServiceProxy.ServiceImpl
				                                                      .startAsyncService(RemoteCallTypeDef
					                                                                         .CUSTOM,
				                                                                         InterceptionIndirect.
					                                                                         blazorServiceHandlerCodeHash,
				                                                                         "Microsoft.AspNetCore.Components.EventCallbackWorkItem.InvokeAsync<T>(System.MulticastDelegate, T)System.Threading.Tasks.Task",
				                                                                         AriesCRC32.hash(
					                                                                         blazorHandlerName),
				                                                                         blazorHandlerName, null, processBlazorTierCall,
				                                                                         (arg1?.Method?.Name ?? "(unnamed_method)")) as
				ProfileServiceImpl.AsyncNonHttpContext;
				if (context == null)
				{
					return null;
				}

				// A new HttpContextAccessor reads the HttpContext of the current async flow. When
				// one exists the context goes into its Items under j_aspnetcore_context, otherwise
				// into AsyncNonHttpContextAccessor; the postprocess clears the same place.
				var httpAccessor = new HttpContextAccessor();

				if (httpAccessor.HttpContext != null && httpAccessor.HttpContext.Items != null)
				{
					httpAccessor.HttpContext.Items["j_aspnetcore_context"] = context;
				}
				else
				{
					AsyncNonHttpContextAccessor.SetContext(context);
				}

				return context;
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Empty callback passed to startAsyncService as the tier-call handler.
		/// </summary>
		public static void processBlazorTierCall(ActiveObject o, object serviceSpecificContext)
		{
		}

		/// <summary>
		/// Ends the Blazor service, then clears the stored context from HttpContext.Items or
		/// AsyncNonHttpContextAccessor, matching where the preprocess put it.
		/// </summary>
		public static void EventCallbackWorkItemInvokeAsync_Postprocess_Task(Object objContext, Exception ex, Object returnValue)
		{
			ProfileServiceProxy.ServiceImpl.endService(returnValue, objContext, ex,
			                                           AsyncNonHttpServiceTrace.Instance.endTrace);

			var httpAccessor = new HttpContextAccessor();
			
			if(httpAccessor.HttpContext != null && httpAccessor.HttpContext.Items != null)
			{
				httpAccessor.HttpContext.Items["j_aspnetcore_context"] = null;
			}
			else
			{
				AsyncNonHttpContextAccessor.RemoveContext();
			}
			
		}

		/// <summary>
		/// Same pattern as MethodProfile_AsyncPostprocess: a non-Task return ends at once, a Task
		/// ends from a continuation with its exception when it faulted, and ObjectDisposedException
		/// ends with no return value.
		/// </summary>
		public static void EventCallbackWorkItemInvokeAsync_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object returnValue)
		{
			Task task=null;
			Exception ex = exception as Exception;
			try {
				task=returnValue as Task;
				if(task==null){
					EventCallbackWorkItemInvokeAsync_Postprocess_Task(objContext,ex,returnValue);
					return;
				}
				if(objContext==null) {
					return;
				}
				try {
					try
					{
						if (task.IsFaulted)
						{
							ex = task.Exception;
						}
					}catch{}
					task.ContinueWith(delegate(Task connObj) {
						EventCallbackWorkItemInvokeAsync_Postprocess_Task(objContext, connObj.IsFaulted ? connObj.Exception : ex, returnValue);
					},TaskContinuationOptions.ExecuteSynchronously);
				} catch{}
			} catch(ObjectDisposedException) {
				EventCallbackWorkItemInvokeAsync_Postprocess_Task(objContext, ex, null);
			}
		}

		/// <summary>
		/// Interceptor for Microsoft.Data.SqlClient.Async module.
		/// </summary>
		public static object MicrosoftDataSqlClientExecuteReaderAsync2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _,CommandBehavior _1, System.Threading.CancellationToken _2)
		{
			try {
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileSQLImpl.queryStart(o, DataProviderType.MicrosoftSql, thisObject);
			}catch{}
			return null;
		}
		
		/// <summary>
		/// Needs both a return value and a context; TaskTypeCache then attaches the completion
		/// handling to the reader task.
		/// </summary>
		public static void MicrosoftDataSqlClientExecuteReaderAsync2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object objContext, Object exception, Object returnValue) {
			if(returnValue==null || objContext==null) {
				return;
			}
			try {
				TaskTypeCache.SqlClientTypeCallContinueWith(thisObject,objContext,exception,returnValue);
			} catch {}
		}

		/// <summary>
		/// Mongo single-document insert: the document is passed to MongoDBQueryStart with the
		/// INSERT label, and the synchronous postprocess ends it as ExecuteScalar with no result.
		/// </summary>
		public static object MongoCollectionBaseInsertOne2000_Preprocess<TDocument>([Annotations.NotNull]object thisObject, ref bool _, TDocument arg1,
		                                                                            Object _2, Object _3)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERT", arg1);
		}

		public static void MongoCollectionBaseInsertOne2000_Postprocess(Object a, Object context, Object ex)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context,QueryType.ExecuteScalar, ex, null);

		}

		public static object MongoCollectionBaseInsertMany2000_Preprocess<TDocument>([Annotations.NotNull]object thisObject, ref bool bEndProcess,IEnumerable<TDocument> arg1, Object arg2, Object arg3)
		{
			// Bulk and filter-based operations pass no document, only their label.
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERTMANY", null);
		}

		public static void MongoCollectionBaseInsertMany2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object ex)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context,QueryType.ExecuteScalar, ex, null);
		}

		public static object MongoCollectionBaseDeleteOne2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, Object arg1, Object arg2, Object arg3)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETE", null);
		}

		public static void MongoCollectionBaseDeleteOne2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object ex, Object returnValue)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context,QueryType.ExecuteScalar, ex, null);
		}

		public static object MongoCollectionBaseDeleteMany2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess,  Object arg1, Object arg2, Object arg3)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETEMANY", null);
		}

		public static void MongoCollectionBaseDeleteMany2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object ex, Object returnValue)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context,QueryType.ExecuteScalar, ex, null);
		}

		public static object MongoCollectionBaseUpdateOne2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, Object arg1, Object arg2, Object arg3, Object arg4)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATE", null);
		}

		public static void MongoCollectionBaseUpdateOne2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object ex, Object returnValue)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context,QueryType.ExecuteScalar, ex, null);
		}

		public static object MongoCollectionBaseUpdateMany2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, Object arg1, Object arg2, Object arg3, Object arg4)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATEMANY", null);
		}

		public static void MongoCollectionBaseUpdateMany2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object ex, Object returnValue)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context,QueryType.ExecuteScalar, ex, null);
		}

		public static object MongoCollectionBaseReplaceOne2000_Preprocess<TDocument>([Annotations.NotNull]object thisObject, ref bool bEndProcess,Object arg1, TDocument arg2, Object arg3, Object arg4)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "REPLACE", arg2);
		}

		public static void MongoCollectionBaseReplaceOne2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object ex, Object returnValue)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context,QueryType.ExecuteScalar, ex, null);
		}

		public static object MongoCollectionExecuteReadOperation2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, Object arg1, Object arg2, Object arg3, System.Threading.CancellationToken arg4)
		{
			// Reads pass the filter extracted from arg2, and the postprocess ends as ExecuteReader
			// with the returned cursor.
			var filter = ProfileDocumentDbImpl.GetMongoDBFilter(arg2);
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "READ", filter);
		}

		public static void MongoCollectionExecuteReadOperation2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object ex, Object returnValue)
		{
			ProfileDocumentDbImpl.MongoDBQueryEnd(context,QueryType.ExecuteReader, ex, returnValue);
		}

		public static object MongoDBAsyncCursorMoveNext2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Threading.CancellationToken arg1)
		{
			return null;
		}

		/// <summary>
		/// Each MoveNext result is reported as a document read; dispose reports false to end the
		/// read.
		/// </summary>
		public static void MongoDBAsyncCursorMoveNext2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, System.Boolean returnValue)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			ProfileDocumentDbImpl.rsDocumentRead(o, thisObject, exception as Exception, returnValue);
		}

		public static object MongoDBAsyncCursorDispose2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Boolean arg1)
		{
			return null;
		}

		public static void MongoDBAsyncCursorDispose2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			ProfileDocumentDbImpl.rsDocumentRead(o, thisObject, exception as Exception, false);
		}

		public static object MongoDBExclusiveConnectionPoolInitialize2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess)
		{
			return null;
		}

		public static void MongoDBExclusiveConnectionPoolInitialize2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception)
		{
			// The exclusive pool is registered as MONGODB when Initialize finishes without
			// exception, and removed again on Dispose.
			if(exception!=null){
				return;
			}
			try {
				DBCManager.increasePool(thisObject,DatabaseProviderDef.MONGODB,
				                        MongoDbDriverlInitializeCountFunc, MongoDbDriverGetCurrentCountFunc);
			} catch {}
		}

		public static object MongoDBExclusiveConnectionPoolDispose2000_Preprocess([Annotations.NotNull] object thisObject, ref bool bEndProcess)
		{
			return null;
		}

		public static void MongoDBExclusiveConnectionPoolDispose2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception)
		{
			if(exception!=null){
				return;
			}
			try {
				DBCManager.decreasePool(thisObject);
			} catch {}
		}

		public static object MongoDBConnectionHelperAcquireConnection2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Threading.CancellationToken arg1)
		{
			return null;
		}

		/// <summary>
		/// AcquireConnection is hooked with bodies that do no work.
		/// </summary>
		public static void MongoDBConnectionHelperAcquireConnection2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue) {}

		public static object MongoCollectionBaseInsertOneAsync2000_Preprocess<TDocument>([Annotations.NotNull]object thisObject, ref bool bEndProcess, TDocument arg1, Object arg2, Object arg3)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERT", arg1);
		}

		/// <summary>
		/// Async Mongo writes share MongoDBTypeCallQueryEndContinueWith and need both a return
		/// value and a context.
		/// </summary>
		public static void MongoCollectionBaseInsertOneAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			if(returnValue==null || context==null) {
				return;
			}
			try {
				MongoDBTypeCallQueryEndContinueWith(thisObject,context,exception,returnValue);
			} catch {}
		}

		/// <summary>
		/// Ends a Mongo query when its Task completes. A faulted task supplies its exception and a
		/// canceled one a new TaskCanceledException. The result is read by reflection from a Result
		/// property, since the task's generic type is not known here, and only when the task ran to
		/// completion; the query ends as ExecuteScalar | Async. A non-Task return ends nothing.
		/// </summary>
		public static void MongoDBTypeCallQueryEndContinueWith(object thisObject, object objContext, object exception,object returnValue)
		{
			if(objContext==null) {
				return;
			}

			Exception activeException=exception as Exception;
			Object recordResult=null;
			Task task=returnValue as Task;
			if(task!=null){
				task.ContinueWith(delegate(Task cmdObj) {
					try {
						if(cmdObj.IsFaulted) {
							activeException=cmdObj.Exception;
						} else if(cmdObj.IsCanceled) {
							activeException=new TaskCanceledException(cmdObj);
						}
						PropertyInfo resultProperty=cmdObj.GetType().GetProperty("Result");
						if(resultProperty!=null && cmdObj.Status==TaskStatus.RanToCompletion) {
							recordResult=resultProperty.GetValue(cmdObj,null);
						}
						ProfileDocumentDbImpl.MongoDBQueryEnd(objContext, QueryType.ExecuteScalar | QueryType.Async, activeException, recordResult);
					} catch{}
				},TaskContinuationOptions.ExecuteSynchronously);
				return;
			}
		}

		public static object MongoCollectionBaseDeleteOneAsync2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, Object arg1, Object arg2, Object arg3)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETE", null);
		}

		public static void MongoCollectionBaseDeleteOneAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			if(returnValue==null || context==null) {
				return;
			}
			try {
				MongoDBTypeCallQueryEndContinueWith(thisObject,context,exception,returnValue);
			} catch {}
		}

		public static object MongoCollectionBaseUpdateOneAsync2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, Object arg1, Object arg2, Object arg3, Object arg4)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATE", null);
		}

		public static void MongoCollectionBaseUpdateOneAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			if(returnValue==null || context==null) {
				return;
			}
			try {
				MongoDBTypeCallQueryEndContinueWith(thisObject,context,exception,returnValue);
			} catch {}
		}

		public static object MongoCollectionBaseReplaceOneAsync2000_Preprocess<TDocument>([Annotations.NotNull]object thisObject, ref bool bEndProcess, Object arg1, TDocument arg2, Object arg3, Object arg4)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "REPLACE", arg2);
		}

		public static void MongoCollectionBaseReplaceOneAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			if(returnValue==null || context==null) {
				return;
			}
			try {
				MongoDBTypeCallQueryEndContinueWith(thisObject,context,exception,returnValue);
			} catch {}
		}

		public static object MongoCollectionBaseInsertManyAsync2000_Preprocess<TDocument>([Annotations.NotNull]object thisObject, ref bool bEndProcess,IEnumerable<TDocument> arg1, Object arg2, Object arg3)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERTMANY", null);
		}

		public static void MongoCollectionBaseInsertManyAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			if(returnValue==null || context==null) {
				return;
			}
			try {
				MongoDBTypeCallQueryEndContinueWith(thisObject,context,exception,returnValue);
			} catch {}
		}

		public static object MongoCollectionBaseDeleteManyAsync2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess,Object arg1, Object arg2, Object arg3)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETEMANY", null);
		}

		public static void MongoCollectionBaseDeleteManyAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			if(returnValue==null || context==null) {
				return;
			}
			try {
				MongoDBTypeCallQueryEndContinueWith(thisObject,context,exception,returnValue);
			} catch {}
		}

		public static object MongoCollectionBaseUpdateManyAsync2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess,Object arg1, Object arg2, Object arg3, Object arg4)
		{
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATEMANY", null);
		}

		public static void MongoCollectionBaseUpdateManyAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			if(returnValue==null || context==null) {
				return;
			}
			try {
				MongoDBTypeCallQueryEndContinueWith(thisObject,context,exception,returnValue);
			} catch {}
		}


		public static object MongoCollectionExecuteReadOperationAsync2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess,Object arg1, Object arg2, Object arg3, System.Threading.CancellationToken arg4)
		{
			var filter = ProfileDocumentDbImpl.GetMongoDBFilter(arg2);
			// Async reads pass their filter like the synchronous read.
			return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "READ", filter);
		}

		public static void MongoCollectionExecuteReadOperationAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			if(returnValue==null || context==null) {
				return;
			}
			try {
				MongoDBTypeCallQueryEndContinueWith(thisObject,context,exception,returnValue);
			} catch {}
		}

		public static object MongoDBAsyncCursorMoveNextAsync2000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Threading.CancellationToken arg1)
		{
			return null;
		}

		/// <summary>
		/// The active object is taken on the calling thread before the continuation runs. A faulted
		/// MoveNextAsync returns without recording; otherwise the bool result is reported. No
		/// continuation options are given, so the continuation runs on the current task scheduler.
		/// </summary>
		public static void MongoDBAsyncCursorMoveNextAsync2000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, Object returnValue)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			var objTask=returnValue as Task<bool>;
			if(objTask==null) {
				return;
			}
			objTask.ContinueWith(delegate(Task<bool> resultTask) 
			{
			    Exception ex=exception as Exception;
			    if (resultTask.IsFaulted)
			    {
			        ex = resultTask.Exception;
			        return;
			    }

			    ProfileDocumentDbImpl.rsDocumentRead(o, thisObject, exception as Exception, resultTask.Result);
			});
		}
		/// <summary>
		/// Looks up the public DormantCount and UsedCount properties on the pool type and caches
		/// both only when both exist.
		/// </summary>
		private static void MongoDbDriverlInitializeCountFunc(DBCObject dbcObject, Object  context)
		{
			try {
				Type classType=context.GetType();
				PropertyInfo idleField=classType.GetProperty(_mongodb_driver_poolidle_propname);
				if(idleField==null){
					return;
				}
				
				PropertyInfo busyField=classType.GetProperty(_mongodb_driver_poolbusy_propname);
				if(busyField==null){
					return;
				}
				dbcObject.CustomPropertyInfo[_mongodb_driver_poolidle_key]=idleField;
				dbcObject.CustomPropertyInfo[_mongodb_driver_poolbusy_key]=busyField;
			} catch {}
		}

		/// <summary>
		/// Reads both cached properties from dbcObject.ConnectionRef.Target; maxCount is their sum,
		/// e.g. 3 and 5 give 8. A missing key, a null target or a failed int unboxing leaves both
		/// 0.
		/// </summary>
		private static void MongoDbDriverGetCurrentCountFunc(DBCObject dbcObject, Object  context,
		                                              out int   maxCount, out int   usedCount)
		{
			maxCount=usedCount=0;
			try {
				PropertyInfo busyField;
				if(dbcObject.CustomPropertyInfo.TryGetValue(_mongodb_driver_poolidle_key,out busyField)==false){
					return;
				}
				PropertyInfo idleField;
				if(dbcObject.CustomPropertyInfo.TryGetValue(_mongodb_driver_poolbusy_key,out idleField)==false){
					return;
				}
				var connection=dbcObject.ConnectionRef.Target;
				if(connection==null){
					return;
				}
				int busyCount=(int)busyField.GetValue(connection,null);
				int idleCount=(int)idleField.GetValue(connection,null);
				maxCount=busyCount+idleCount;
				usedCount=idleCount;
			} catch {}
		}
		
		/// <summary>
		/// OutOfMemoryException constructor hook with bodies that do no work.
		/// </summary>
		public static object OOMExceptionCtor_Preprocess(object a, ref bool _)
		{
			return null;
		}

		public static void OOMExceptionCtor_Postprocess(object a, Object _, Object _1)
		{
			
		}

		public static object TaskInnerInvoke1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess)
		{
			// Task bodies are traced only when s_async_task_trace is on, as a method under
			// privateCoreLibTaskRunCodeHash.
			if (!ConfValue.s_async_task_trace)
				return null;

			try
			{
				var ao = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileMethodImpl.Instance.startMethod(ao, InterceptionIndirect.privateCoreLibTaskRunCodeHash);
			}catch{}
			return null;
		}
		
		
		public static void TaskInnerInvoke1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception)
		{
			ProfileMethodImpl.Instance.endMethod(context, exception as Exception);
		}

		/// <summary>
		/// Task.Delay starts a method trace regardless of configuration; the postprocess ends it
		/// only when the returned Task completes, so the recorded time covers the delay.
		/// </summary>
		public static object TaskDelay1000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Int32 arg1, System.Threading.CancellationToken arg2)
		{
			try
			{
				var ao = InterceptionIndirect.GetActiveObjectInstance();
				return ProfileMethodImpl.Instance.startMethod(ao, InterceptionIndirect.privateCoreLibTaskDelayCodeHash);
			}
			catch{}
			return null;
		}
		
		public static void TaskDelay1000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object objContext, Object exception, Object returnValue)
		{
			Task task=returnValue as Task;
			if(task==null){
				return;
			}
			if(objContext==null) {
				return;
			}
			Exception activeException=exception as Exception;
			try {
				task.ContinueWith(delegate(Task _notUsed) {
					try {
						if(task.IsFaulted) {
							activeException=task.Exception;
						}
						ProfileMethodImpl.Instance.endMethod(objContext, activeException);
					}catch{}
				},TaskContinuationOptions.ExecuteSynchronously);
			} catch{}
		}

		/// <summary>
		/// Component finalizer hook with empty bodies.
		/// </summary>
		public static object ComponentFinalize2000_Preprocess([Annotations.NotNull]object a, ref bool _)
		{
			return null;
		}

		public static void ComponentFinalize2000_Postprocess([Annotations.NotNull]object a, [Annotations.NotNull]object _, Object _1)
		{
		}

		public static object TraceInternalWriteObject2000_Preprocess([Annotations.NotNull] object a, ref bool _, Object arg1)
		{
			// Trace output is copied into the active object's messages when
			// s_dump_diagnostics_trace_output is on; a null object is skipped.
			if(ConfValue.s_dump_diagnostics_trace_output != false && arg1 != null)
			{
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), arg1.ToString() ?? "");
			}
			return null;
		}

		public static void TraceInternalWriteObject2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1)
		{
		}

		public static object TraceInternalWriteString2000_Preprocess([Annotations.NotNull] object a, ref bool _,String arg1)
		{
			if(ConfValue.s_dump_diagnostics_trace_output)
			{
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(),arg1);
			}
			return null;
		}

		public static void TraceInternalWriteString2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1)
		{
		}

		public static object TraceInternalWriteObjectString2000_Preprocess([Annotations.NotNull] object a, ref bool _, Object arg1, String arg2)
		{
			if(ConfValue.s_dump_diagnostics_trace_output)
			{
				// The two-argument forms print arg1 before arg2: arg1 "hello" and arg2 "Net" give
				// "hello: Net".
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(),String.Format("{1}: {0}",arg2,arg1));
			}
			return null;
		}

		public static void TraceInternalWriteObjectString2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1)
		{
		}

		public static object TraceInternalWriteStringString2000_Preprocess([Annotations.NotNull] object a, ref bool _, String arg1, String arg2)
		{
			if(ConfValue.s_dump_diagnostics_trace_output)
			{
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(),String.Format("{1}: {0}",arg2,arg1));
			}
			return null;
		}

		public static void TraceInternalWriteStringString2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1)
		{
		}

		public static object TraceInternalWriteLineObject2000_Preprocess([Annotations.NotNull] object a, ref bool _, Object arg1)
		{
			if(ConfValue.s_dump_diagnostics_trace_output != false && arg1 != null)
			{
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(), arg1.ToString() ?? "");
			}
			return null;
		}

		public static void TraceInternalWriteLineObject2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1)
		{
		}

		public static object TraceInternalWriteLineString2000_Preprocess([Annotations.NotNull] object a, ref bool _, String arg1)
		{
			if(ConfValue.s_dump_diagnostics_trace_output)
			{
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(),arg1);
			}
			return null;
		}

		public static void TraceInternalWriteLineString2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1)
		{
		}

		public static object TraceInternalWriteLineObjectString2000_Preprocess([Annotations.NotNull] object a, ref bool _, Object arg1, String arg2)
		{
			if(ConfValue.s_dump_diagnostics_trace_output)
			{
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(),String.Format("{1}: {0}",arg2,arg1));
			}
			return null;
		}

		public static void TraceInternalWriteLineObjectString2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1)
		{
		}

		public static object TraceInternalWriteLineStringString2000_Preprocess([Annotations.NotNull] object a, ref bool _, String arg1, String arg2)
		{
			if(ConfValue.s_dump_diagnostics_trace_output)
			{
				ProfileMessageImpl.addMessage(InterceptionIndirect.GetActiveObjectInstance(),String.Format("{1}: {0}",arg2,arg1));
			}
			return null;
		}

		public static void TraceInternalWriteLineStringString2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1)
		{
		}
		
		public static object SocketReceive2000_Preprocess([Annotations.NotNull] object a, ref bool _, System.Byte[] _1, System.Int32 _2, System.Int32 _3, System.Net.Sockets.SocketFlags _4, ref System.Net.Sockets.SocketError _5)
		{
			return null;
		}

		/// <summary>
		/// Adds the received byte count to the SocketState held in the socket's state field, when
		/// socket wrapping is on and an active object exists. The first read or write after
		/// NewStack is set captures the call stack. A null accessor throws inside the try and is
		/// absorbed; a missing state is caught by the null check.
		/// </summary>
		public static void SocketReceive2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, Object _, System.Int32 returnValue)
		{
			if(!ConfValue.s_enable_socket_wrapper) {
				return;
			}
			
			ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
			if(o==null) {
				return;
			}
			
			try {
				object state=GetSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1(thisObject);
				SocketState ss=state as SocketState;
				if(ss==null) {
					return;
				}
				if(ss.NewStack) {
					ss.NewStack=false;
					ss.Stack=ThreadMon.GetCurrentCallStack();
				}
				ss.readBytes+=returnValue;
			} catch {}
		}

		public static object SocketSend2000_Preprocess([Annotations.NotNull] object a, ref bool _, System.Byte[] _1, System.Int32 _2, System.Int32 _3, System.Net.Sockets.SocketFlags _4, ref System.Net.Sockets.SocketError _5)
		{
			return null;
		}
		
		/// <summary>
		/// Same as receive, counting written bytes.
		/// </summary>
		public static void SocketSend2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object a, Object _, System.Int32 returnValue)
		{
			if(!ConfValue.s_enable_socket_wrapper) {
				return;
			}
			
			ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
			if(o==null) {
				return;
			}
			
			try {
				object state=GetSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1(thisObject);
				SocketState ss=state as SocketState;
				if(ss==null) {
					return;
				}
				if(ss.NewStack) {
					ss.NewStack=false;
					ss.Stack=ThreadMon.GetCurrentCallStack();
				}
				ss.writeBytes+=returnValue;
			} catch {}
		}

		/// <summary>
		/// Starts a timed message with no text yet; the postprocess fills in the socket details.
		/// The two overloads cover the two DoConnect signatures.
		/// </summary>
		public static object SocketDoConnect2000_Preprocess([Annotations.NotNull] object a, ref bool _, System.Net.EndPoint _1, Object _2)
		{
			if(!ConfValue.s_enable_socket_wrapper) {
				return null;
			}			
			return ProfileMessageImpl.startTimeMessage(InterceptionIndirect.GetActiveObjectInstance(),null);
		}
		
		public static object SocketDoConnect2000_Preprocess([Annotations.NotNull] object a, ref bool _, System.Net.EndPoint _1, System.Net.SocketAddress _2)
		{
			if(!ConfValue.s_enable_socket_wrapper) {
				return null;
			}			
			return ProfileMessageImpl.startTimeMessage(InterceptionIndirect.GetActiveObjectInstance(),null);
		}

		/// <summary>
		/// Finishes a successful connect; a thrown exception or an unconnected socket returns
		/// without ending the message. With wrapping on, a socket without state gets a new
		/// SocketState registered with BucketManager and written into its field, while an existing
		/// state is reset with ClearValue.
		/// </summary>
		public static void SocketDoConnect2000_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, Object exception)
		{
			try {
				PiMessage message=context as PiMessage;
				if(message==null) {
					return;
				}
				if(exception!=null) {
					return;
				}
				Socket socket=thisObject as Socket;
				if(socket==null) {
					return;
				}
				if(socket.Connected==false) {
					return;
				}
				if(ConfValue.s_enable_socket_wrapper) {
					object _state=GetSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1(thisObject);
					if(_state==null) {
						SocketState ss=new SocketState();
						BucketManager.AddYoungSocket(thisObject as Socket,ss);
						SetSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1(thisObject,ss);
					} else {
						SocketState ss=_state as SocketState;
						if(ss!=null) {
							ss.ClearValue();
						}
					}
				}
				IPEndPoint remote=null;
				IPEndPoint local=null;
				try {
					remote=socket.RemoteEndPoint as IPEndPoint;
					local=socket.LocalEndPoint as IPEndPoint;
				} catch{}
				if(remote==null || local==null) {
					return;
				}
				// The message lists the remote address, remote port, local port and the socket's
				// hash code as uid, and the timed message ends with it.
				String messageText=String.Format("SOCKET[addr={0},port={1},localport={2}] uid={3}",
				                                 remote.Address.ToString(), remote.Port, local.Port, socket.GetHashCode()
				                                );
				message.message=messageText;
				ProfileMessageImpl.endTimeMessage(message, exception as Exception,0);
			} catch {}
		}
		
		/// <summary>
		/// Records an async connect target as an ASYNC-SOCKET message with the socket's hash code;
		/// the three BeginConnect hooks use it and differ only in how they obtain address and port.
		/// </summary>
		public static void SocketBeginConnect2000(Object thisObject,String ipAddress,int port)
		{
			if(!ConfValue.s_enable_socket_wrapper) {
				return;
			}
			ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
			if(o==null) {
				return;
			}
			String message=String.Format("ASYNC-SOCKET[addr={0},port={1}] uid={2}",ipAddress,port,thisObject.GetHashCode());
			ProfileMessageImpl.addMessage(o,message);
		}

		public static object SocketBegin1Connect2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _, System.Net.EndPoint arg1, System.AsyncCallback _2, Object _3)
		{
			IPEndPoint endPoint=arg1 as IPEndPoint;
			if(endPoint==null) {
				return null;
			}
			if(endPoint.Address==null) {
				return null;
			}
			try {
				SocketBeginConnect2000(thisObject,endPoint.Address.ToString(),endPoint.Port);
			} catch {}
			return null;
		}

		public static void SocketBegin1Connect2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1, Object _2)
		{
		}

		public static object SocketBegin2Connect2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _, System.String arg1, System.Int32 arg2, System.AsyncCallback _3, Object _4)
		{
			SocketBeginConnect2000(thisObject,arg1,arg2);
			return null;
		}

		public static void SocketBegin2Connect2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1, Object _2)
		{
		}

		public static object SocketBegin3Connect2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _, System.Net.IPAddress[] arg1, System.Int32 arg2, System.AsyncCallback _3, Object _4)
		{
			// Only the first address of the array is recorded.
			if(arg1==null || arg1.Length == 0) {
				return null;
			}
			if(arg1[0]==null) {
				return null;
			}
			try {
				SocketBeginConnect2000(thisObject,arg1[0].ToString(),arg2);
			} catch {}
			return null;
		}

		public static void SocketBegin3Connect2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1, Object _2)
		{
		}

		public static object HttpWebRequestGetResponse2000_Preprocess([Annotations.NotNull] object thisObject, ref bool _)
		{
			// GetResponse starts an external call only for an HttpWebRequest, with
			// s_webrequest_trace on and an active object; the postprocess ends it with the
			// response or the exception.
			HttpWebRequest request=thisObject as HttpWebRequest;
			if(request==null) {
				return null;
			}
			
			if(!ConfValue.s_webrequest_trace) {
				return null;
			}
			
			ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
			if(o==null) {
				return null;
			}
			return ProfileExternalCallImpl.startHttpWebRequestTxCall(o,request);
		}

		public static void HttpWebRequestGetResponse2000_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object context, Object exception, Object returnValue)
		{
			ProfileExternalCallImpl.endHttpWebRequestTxCall(context, exception as Exception,
			                                                returnValue as HttpWebResponse);
		}

		/// <summary>
		/// DNS lookups by name or by address start a method trace through startDnsMethodCall; a
		/// missing active object or a null argument starts nothing.
		/// </summary>
		public static object DnsInternalGetHostByName_Preprocess([Annotations.NotNull] object thisObject, ref bool bEndProcess, System.String arg1, System.Boolean arg2)
		{
			ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
			if(o==null) {
				return null;
			}
			if(arg1==null) {
				return null;
			}
			return Interception.startDnsMethodCall(o, arg1);
		}

		public static void DnsInternalGetHostByName_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, Object exception, Object returnValue)
		{
			Interception.endDnsMethodCall(context,exception);
		}

		public static object DnsInternalGetHostByAddress_Preprocess([Annotations.NotNull] object a, ref bool _, System.Net.IPAddress arg1, System.Boolean _2)
		{
			ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
			if(o==null) {
				return null;
			}
			if(arg1==null) {
				return null;
			}
			return Interception.startDnsMethodCall(o, arg1.ToString());
		}

		public static void DnsInternalGetHostByAddress_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object context, Object exception, Object _)
		{
			Interception.endDnsMethodCall(context,exception);
		}

		public static object DnsInternalGetHostByAddress2_Preprocess([Annotations.NotNull] object a, ref bool _, System.Object arg1)
		{
			ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
			if(o==null) {
				return null;
			}
			if(arg1==null) {
				return null;
			}
			return Interception.startDnsMethodCall(o, arg1.ToString()??"");
		}

		public static void DnsInternalGetHostByAddress2_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object context, Object exception, Object _)
		{
			Interception.endDnsMethodCall(context,exception);
		}

		/// <summary>
		/// Starts an SMTP external call titled "[SMTP.Call] " plus the recipients cut to
		/// s_profile_method_return_value_length, or "SmtpClient" when To is null. A null message,
		/// tracing off or no active object starts nothing.
		/// </summary>
		public static object SystemNetMailSmtpClientSend_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, MailMessage arg1)
		{
			try {
				if(arg1 == null)
					return null;
				
				if(!ConfValue.s_smtp_send_trace) {
					return null;
				}
				
				ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
				if(o==null) {
					return null;
				}
				var title = arg1.To == null ? "SmtpClient" : "[SMTP.Call] "+StringExtension.truncateWithEllipsis(arg1.To.ToString(),ConfValue.s_profile_method_return_value_length);
				return ProfileExternalCallImpl.startSystemNetMailSmtpClientSendTxCall(o,title);
			} catch {}
			return null;
		}

		public static void SystemNetMailSmtpClientSend_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception)
		{
			ProfileExternalCallImpl.endSystemNetMailSmtpClientSendTxCall(thisObject, context, exception as Exception);
		}

		/// <summary>
		/// The ProcessStartInfo is returned as the context so the postprocess can read it.
		/// </summary>
		public static object StartWithCreateProcess4000_Preprocess([Annotations.NotNull]object thisObject, ref bool bEndProcess, System.Diagnostics.ProcessStartInfo arg1)
		{
			return arg1;
		}

		/// <summary>
		/// Adds a CHILD-PROC message with the file name, the arguments cut to
		/// s_profile_method_parameter_value_length and the bool result, e.g. "CHILD-PROC[name=tool,
		/// arg=-v, result=True]".
		/// </summary>
		public static void StartWithCreateProcess4000_Postprocess([Annotations.NotNull]object thisObject, [Annotations.NotNull]Object context, Object exception, System.Boolean returnValue)
		{
			ProcessStartInfo info=context as ProcessStartInfo;
			if(info==null) {
				return;
			}
			ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
			if(o==null) {
				return;
			}
			String targetArgument=StringExtension.truncateWithEllipsis(info.Arguments,ConfValue.s_profile_method_parameter_value_length);
			String message=String.Format("CHILD-PROC[name={0}, arg={1}, result={2}]",info.FileName, targetArgument, returnValue);
			ProfileMessageImpl.addMessage(o,message);
		}

		/// <summary>
		/// Like AspNetCoreConfigureServices2: arg2 is initialized before the call and returned, so
		/// CheckHttpContextAccessor initializes it again afterwards.
		/// </summary>
		public static object AspNetCoreConfigureServicesBuilderInvokeCore3_Preprocess([Annotations.NotNull] object thisObject, ref bool bEndProcess, System.Object arg1, Object arg2)
		{
			AriesAspNetCoreProxy.AspNetCoreContextServiceProxy.Initialize(arg2);
			return arg2;
		}
		public static void AspNetCoreConfigureServicesBuilderInvokeCore3_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object context, Object _, Object _1){
			CheckHttpContextAccessor(context);
		}

		/// <summary>
		/// Configure through the builder passes arg2 to both the request proxy and the exception
		/// proxy.
		/// </summary>
		public static object AspNetCoreConfigureBuilderInvoke3_Preprocess([Annotations.NotNull] object thisObject, ref bool bEndProcess, System.Object arg1, Object arg2){
			AriesAspNetCoreProxy.AspNetCoreProxy.Initialize(arg2);
			AriesAspNetCoreProxy.AspNetCoreExceptionProxy.Initialize(arg2);
			return null;
		}

		public static void AspNetCoreConfigureBuilderInvoke3_Postprocess([Annotations.NotNull] object a, [Annotations.NotNull] Object _, Object _1){}

		/// <summary>
		/// ProcessRequestAsync hook with empty bodies.
		/// </summary>
		public static object ProcessRequestAsync5_Preprocess([Annotations.NotNull] object thisObject, ref bool bEndProcess, Object arg1)
		{
			return null;
		}
		
		public static void ProcessRequestAsync5_Postprocess([Annotations.NotNull] object thisObject, [Annotations.NotNull] Object context, Object exception, Object returnValue){}

		/// <summary>
		/// The core name-resolution lookup shares the DNS method trace; a missing active object or
		/// a null host name starts nothing.
		/// </summary>
		public static object SystemNetNameResGetHostEntryOrAddressesCore_Preprocess(object thisObject, ref bool bEndProcess, string arg1, bool arg2)
		{
			ActiveObject o=InterceptionIndirect.GetActiveObjectInstance();
			if(o==null) {
				return null;
			}
			if(arg1==null) {
				return null;
			}
			return startDnsMethodCall(o, arg1);
		}

		public static void SystemNetNameResGetHostEntryOrAddressesCore_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			endDnsMethodCall(context,exception);
		}
#endregion
	}
}
