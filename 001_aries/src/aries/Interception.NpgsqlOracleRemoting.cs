/*
 * Provides the static pre- and post-processing hooks that the tracer runs around intercepted calls
 * to COM+ serviced components, .NET Remoting channel sinks, DNS lookup, the Npgsql PostgreSQL
 * client and the Oracle data provider, plus helpers that read a database endpoint out of a
 * connection string. Each Preprocess hook returns a context object, or null, that is later passed
 * to the matching Postprocess hook, which ends the profile that context began; a ref bool
 * argument, when it is named bEndProcess, is set from the service context's plcFiltered flag.
 * Connection-pool sizes are read by reflection: a pool is registered with DBCManager together with
 * an initialize callback, which caches FieldInfo objects in the DBCObject's CustomFieldInfo, and a
 * count callback, which reads those cached fields later. The per-thread ActiveObject carries
 * shared state across hooks, such as the SQL_CONNECTION_POOLED flag, the ServiceContext and the
 * remoting server mark.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Data;
using System.Data.Odbc;
using System.Net;

using aries.runtime;
using aries.runtime.tracer;
using aries.@extension;
using aries.core;
using aries.util;
using aries.control;

namespace aries
{
	using ProfileMethodImpl = aries.runtime.tracer.impl.ProfileMethodImpl;
	using ProfileExternalCallImpl = aries.runtime.tracer.impl.ProfileExternalCallImpl;
	using ProfileSQLImpl = aries.runtime.tracer.impl.ProfileSQLImpl;
	using ProfileServiceImpl = aries.runtime.tracer.impl.ProfileServiceImpl;
	using ProfileServiceProxy = aries.runtime.tracer.impl.ProfileServiceProxy;
	using ProfileMessageImpl = aries.runtime.tracer.impl.ProfileMessageImpl;
	using QueryType = aries.runtime.tracer.impl.QueryType;
	using PiExternalCall = aries.lang.profile.PiExternalCall;

	public partial class Interception
	{
		public static aries.lang.profile.OutgoingRemoteCallInfo parseConnectionString(string connectionString)
		{
			try
			{
				if (String.IsNullOrEmpty(connectionString))
				{
					//not error
					return null;
				}

				aries.lang.profile.IpPort endpoint = null;
				// Defaults assume SQL Server. A "provider" key can change the call type and the
				// default port, and a ",port" suffix on the server overrides the port.
				int port = 1433;
				string server = null;
				aries.core.RemoteCallTypeDef callType = aries.core.RemoteCallTypeDef.MSSQL;

				string conString = connectionString;
				string[] subStrs = conString.Split(';');

				// Bit 1 is set once a server or data source has been seen and bit 2 once a
				// provider has been seen. When both bits are set (value 3), the scan stops early,
				// so later duplicate keys are ignored.
				int foundKeyBits = 0;
				foreach (string substr in subStrs)
				{
					// A pair whose value itself contains '=' splits into more than two parts, so
					// it is skipped like a malformed pair. Key names are trimmed and compared in
					// lower case, but values are kept untrimmed.
					string[] subArgs = substr.Split('=');
					if (subArgs.Length != 2)
					{
						continue;
					}

					string name = subArgs[0].Trim().ToLower();
					string val = subArgs[1];

					if (name == "server" || name == "data source")
					{
						server = val;
						foundKeyBits |= 1;
					}
					else if (name == "provider")
					{
						// Microsoft.Jet.OLEDB.4.0
						// MSDAORA.1
						string provider = val.ToLower();
						// Jet (Access) providers are file databases with no network server. The
						// server is cleared and the loop is left, so the result is
						// UNKNOWN_SQL_DATABASE pointing at the local machine.
						if (provider.IndexOf("microsoft.jet.oledb.") != -1)
						{
							// Access db
							callType = aries.core.RemoteCallTypeDef.UNKNOWN_SQL_DATABASE;
							server = null;
							break;
						}
						else if (provider == "msdaora")
						{
							// MSDAORA.1
							callType = aries.core.RemoteCallTypeDef.ORACLE;
							port = 1521;
						}
						else
						{
							// Microsoft.SqlServer.OLEDB.1
							port = 1433;
							callType = aries.core.RemoteCallTypeDef.MSSQL;
						}

						foundKeyBits |= 2;

					}

					if (foundKeyBits == 3)
					{
						break;
					}
				}

				// The endpoint starts as the local machine name with the provider's default port.
				// The steps below overwrite its address and possibly its port.
				endpoint = new aries.lang.profile.IpPort(EnvironmentIndirect.MachineName, port);
				if (String.IsNullOrEmpty(server))
				{
					return aries.lang.profile.OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(callType, endpoint);
				}

				string[] strArr;

				// tcp:111.222.333.444,1433;
				strArr = server.Split(':');
				if (strArr.Length == 2)
				{
					//length always 2
					server = strArr[1];
				}

				// 111.222.333.444,1433;
				strArr = server.Split(',');
				string ipAddress = server;
				int parsedPort = 1433;
				if (strArr.Length == 2)
				{
					ipAddress = strArr[0];
					if (Int32.TryParse(strArr[1], out parsedPort))
					{
						//update port only valid number
						endpoint.port = parsedPort;
					}
				}

				//111.222.333.444\AAAA
				strArr = ipAddress.Split('\\');
				if (strArr.Length == 2)
				{
					//length always 2
					ipAddress = strArr[0];
				}

				// "." denotes the local server, so it is replaced by the machine name to give a
				// resolvable host.
				if (ipAddress != ".")
				{
					endpoint.ipAddress = ipAddress;
				}
				else
				{
					endpoint.ipAddress = EnvironmentIndirect.MachineName;
				}

				return aries.lang.profile.OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(callType, endpoint);
			}
			catch
			{
				//ignore
			}
			return null;

		}


		#region System.Net.Dns

		/// <summary>
		/// Starts a method profile for the intercepted DNS call, keyed by
		/// dnsInternalGetHostByAddressCodeHash. When a profile starts and the argument is non-null,
		/// the argument is attached to the active object as a PiMethodParameter under the same key.
		/// It returns the context for endDnsMethodCall, or null when startMethod declined, in which
		/// case no parameter is recorded.
		/// </summary>
		internal static object startDnsMethodCall(ActiveObject o, string argParam1)
		{
			object context = ProfileMethodImpl.Instance.startMethod(o, InterceptionIndirect.dnsInternalGetHostByAddressCodeHash);
			if (context != null)
			{
				if (argParam1 != null)
				{
					var m = new aries.lang.profile.PiMethodParameter(o)
					{
						key = InterceptionIndirect.dnsInternalGetHostByAddressCodeHash,
						param = argParam1
					};
					o.addProfile(m);
				}

				return context;
			}

			return null;
		}

		/// <summary>
		/// Ends the profile opened by startDnsMethodCall. The exception argument is passed only if
		/// it really is an Exception; otherwise null is passed.
		/// </summary>
		internal static void endDnsMethodCall(object context, object exception)
		{
			ProfileMethodImpl.Instance.endMethod(context, exception as Exception);
		}


		/// <summary>
		/// Finds the first loaded assembly whose simple name matches moduleName, ignoring case, and
		/// that has a non-null Version. It returns that assembly's Location, along with the
		/// assembly and a packed version number. On no match, it returns null, with versionId 0 and
		/// targetAssembly null.
		/// </summary>
		public static string GetReferencePath(string moduleName, out int versionId, out Assembly targetAssembly)
		{
			versionId = 0;
			targetAssembly = null;

			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly asm in assemblies)
			{
				AssemblyName asmName = asm.GetName();
				if (asmName == null || asmName.Name == null)
					continue;

				if (asmName.Name.Equals(moduleName, StringComparison.OrdinalIgnoreCase))
				{
					Version ver = asmName.Version;
					if (ver != null)
					{
						versionId = (ver.Major << 24) | (ver.Minor << 16) | (ver.Revision << 8) | ver.Build;
						targetAssembly = asm;
						return asm.Location;
					}
				}
			}
			return null;
		}

		#endregion

		#region System.EnterpriseServices.RemoteServicedComponentProxy

		//
		//     4140   Module_Disposed: rerouted     System.EnterpriseServices.RemoteServicedComponentProxy.Invoke(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage
		public static object ServicedComponentProxyInvoke2000_Preprocess(object a, ref bool bEndProcess, System.Runtime.Remoting.Messaging.IMessage arg1)
		{
			// Handles both sides of a COM+ call. On a thread that already has an active object,
			// the call is recorded as an outgoing COM+ transaction. Otherwise, only in a COM+
			// server process, a new COM_PLUS service is started from the message's type and method
			// names. Any exception makes it return null.
			try
			{
				ActiveObject o = ActiveObjectMeter.CurrentActiveObject;

				if (o != null)
				{
					// An existing active object means the call is made from inside already-traced
					// work, so it becomes an external call and no new service is started.
					var cppo = ProfileExternalCallImpl.startComplusTxCall(o, arg1);
					return cppo;
				}


				if (!InterceptionIndirect.isComPlusServer)
					return null;


				System.Runtime.Remoting.Messaging.IMessage requestMsg = arg1;

				// A message without the method-name property starts no service, and the hook
				// returns null.
				if (requestMsg.Properties.Contains(InterceptionIndirect.MethodNameKey))
				{
					string _methodName = requestMsg.Properties[InterceptionIndirect.MethodNameKey] as String;

					// controller comp+ service key.
					string _requestTypeName = null;
					string signature = null;

					if (requestMsg.Properties.Contains(InterceptionIndirect.TypeNameKey))
						_requestTypeName = requestMsg.Properties[InterceptionIndirect.TypeNameKey] as String;

					// The signature is the type name cut at its first comma, which drops the
					// assembly qualification, followed by "." and the method. For example,
					// "Shop.Orders, ShopLib" with method "Place" gives "Shop.Orders.Place". If no
					// type name is present, the signature stays null.
					if (!String.IsNullOrEmpty(_requestTypeName))
					{
						int index = _requestTypeName.IndexOf(',');

						if (index == -1) signature = String.Format("{0}.{1}", _requestTypeName, _methodName);
						else signature = String.Format("{0}.{1}", _requestTypeName.substring(0, index), _methodName);
					}

					// startService
					ProfileServiceImpl.ServiceNonHttpContext ctx = ProfileServiceProxy.ServiceImpl.startService(
																	 RemoteCallTypeDef.COM_PLUS,
																	 InterceptionIndirect.complusServiceHandlerCodeHash,
																	 "System.EnterpriseServices.RemoteServicedComponentProxy.Invoke(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage",
																	 AriesCRC32.hash(signature),
																	 signature,
																	 null,
																	 null,
																	 null
																	 ) as ProfileServiceImpl.ServiceNonHttpContext;
					if (ctx != null)
					{
						o = ctx.activeObject;

						// remoting framework
						o.IsRemotingServer = true;
						// When the started service is filtered, the tracer is told to end
						// processing, and the context is returned before any GUID is read from the
						// call context.
						bEndProcess = ctx.plcFiltered;
						if (bEndProcess)
						{
							return ctx;
						}


						if (requestMsg.Properties.Contains(InterceptionIndirect.CallContextKey))
						{
							System.Runtime.Remoting.Messaging.LogicalCallContext _context = requestMsg.Properties[InterceptionIndirect.CallContextKey] as System.Runtime.Remoting.Messaging.LogicalCallContext;
							if (_context != null)
							{
								// A GUID sent by the caller in the logical call context links this
								// server-side service to the caller's transaction. It is adopted
								// as the active object's guid and logged as a message.
								string headerGuid = _context.GetData(ConfValue.s_guid_http_header_key) as String;
								if (!String.IsNullOrEmpty(headerGuid))
								{
									o.guid = headerGuid;
									ProfileMessageImpl.startEndTimeMessage(o, "RECV GUID=[" + o.guid + "]");
								}
							}
						}

						return ctx;
					}
				}
			}
			catch
			{
				//ignore
			}
			return null;
		}

		/// <summary>
		/// Dispatches on the runtime type of the context made by the preprocess hook. A
		/// ProfileMethodImpl.Stat ends a method profile, a PiExternalCall ends the outgoing COM+
		/// call, and a ServiceContext ends the COM+ service through the non-HTTP service trace. A
		/// null context or any other type does nothing, and exceptions are swallowed.
		/// </summary>
		public static void ServicedComponentProxyInvoke2000_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			try
			{
				if (context == null)
					return;

				if (context is ProfileMethodImpl.Stat)
				{
					ProfileMethodImpl.Instance.endMethod(context, exception as Exception);
					return;
				}

				PiExternalCall cp = context as PiExternalCall;
				if (cp != null)
				{


					ActiveObject o = cp.activeObject;

					ProfileExternalCallImpl.endComplusTxCall(o, thisObject, context, returnValue, exception as Exception);


					return;
				}

				ProfileServiceImpl.ServiceContext sc = context as ProfileServiceImpl.ServiceContext;
				if (sc != null)
				{
					ProfileServiceProxy.ServiceImpl.endService(null, context, exception as Exception, aries.runtime.tracer.service.NonHttpServiceTrace.Instance.endTrace);
				}

			}
			catch
			{
				//ignore
			}
		}

		#endregion System.EnterpriseServices.RemoteServicedComponentProxy

		#region  System.EnterpriseServices.ServicedComponentProxy

		//
		//     4144   Module_Disposed: rerouted     System.EnterpriseServices.ServicedComponentProxy.Dispose(System.Boolean)
		public static object ServicedComponentProxyDispose2000_Preprocess(object a, ref bool _0, bool _1)
		{
			// Tracing of serviced-component Dispose is switched by configuration. When it is
			// disabled, no context is produced.
			if (!ConfValue.s_enable_complus_ctor_dispose)
				return null;

			try
			{
				ActiveObject o = ActiveObjectMeter.CurrentActiveObject;
				if (o == null)
					return null;

				return ProfileExternalCallImpl.startComplusDisposeTxCall(o);
			}
			catch
			{
				//ignore
			}

			return null;
		}

		/// <summary>
		/// Runs unconditionally and passes the possibly null context straight to
		/// endComplusDisposeTxCall, which handles it.
		/// </summary>
		public static void ServicedComponentProxyDispose2000_Postprocess(object thisObject, object context, object exception)
		{
			ProfileExternalCallImpl.endComplusDisposeTxCall(thisObject, context, exception as Exception);
		}

		#endregion System.EnterpriseServices.ServicedComponentProxy

		#region System.EnterpriseServices.RemoteServicedComponentProxy

		/// <summary>
		/// Passes the proxy and message to startRemoteComplusTxCall without checking for an active
		/// object; whatever it returns becomes the context.
		/// </summary>
		public static object RemoteServicedComponentProxyInvoke2000_Preprocess(object thisObject, ref bool _0, System.Runtime.Remoting.Messaging.IMessage arg1)
		{
			return ProfileExternalCallImpl.startRemoteComplusTxCall(thisObject, arg1);
		}

		public static void RemoteServicedComponentProxyInvoke2000_Postprocess(object thisObject, object context, object exception, object a)
		{
			// A null context means no remote call was started, so there is nothing to end.
			if (context == null) return;

			ProfileExternalCallImpl.endRemoteComplusTxCall(thisObject, context, exception as Exception);
		}

		#endregion System.EnterpriseServices.RemoteServicedComponentProxy

		#region  System.OutOfMemoryException

		//      990   Module_Disposed: rerouted     System.OutOfMemoryException.ctor()System.Void
		public static object OOMExceptionCtor_Preprocess(object a, ref bool _0)
		{
			// Developer use this Exception explictly.  
			// But, CLR may create also internal. disable it
			return null;
		}


		/// <summary>
		/// Empty because the preprocess hook never produces a context.
		/// </summary>
		public static void OOMExceptionCtor_Postprocess(object a, object _0, object _1)
		{
		}

		#endregion System.OutOfMemoryException

		#region  Npgsql.NpgsqlConnection

		//
		//     5449   Module_Disposed: rerouted     Npgsql.NpgsqlConnection.Open()System.Void
		public static object NpgsqlConnectionOpen2000_Preprocess(object thisObject, ref bool _0)
		{
			// Opening an Npgsql connection uses the shared SQL connection-open profiling.
			// processNpgsqlConnectionTopologyInfo is handed to connOpenEnd as the callback that
			// records the endpoint.
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connOpenStart(o, thisObject);
		}

		public static void NpgsqlConnectionOpen2000_Postprocess(object thisObject, object context, object exception)
		{
			ProfileSQLImpl.connOpenEnd(context, exception as Exception, processNpgsqlConnectionTopologyInfo);
		}

		#region  Npgsql.ConnectorPool.GetOrAdd(Npgsql.NpgsqlConnectionStringBuilder)Npgsql.ConnectorPool

		/// <summary>
		/// No context is needed before the pool lookup; only the returned pool matters.
		/// </summary>
		public static object NpgsqlPoolManagerGetOrAdd2000_Preprocess(object a, ref bool _0, string _1, object _2)
		{
			return null;
		}

		public static void NpgsqlPoolManagerGetOrAdd2000_Postprocess(object a, object _0, object exception, object returnValue)
		{
			//
			// new Connector is added
			//
			if (returnValue == null || exception != null)
				return;

			try
			{
				// update count
				DBCManager.increasePool(returnValue, DatabaseProviderDef.POSTGRESQL, NpgsqlInitializeCountFunc, NpgsqlGetCurrentCountFunc);
			}
			catch
			{
				//ignore
			}
		}

		// NpgsqlContextCtor
		private static void NpgsqlInitializeCountFunc(DBCObject dbcObject, object context)
		{
			// Resolves by reflection the pool's private state field and the idle and busy counters
			// of the nested Npgsql.ConnectorPool+PoolState type. All three FieldInfo objects are
			// stored in CustomFieldInfo only if every one is found. Any failure, including a
			// missing nested type, leaves no entries, and the count function then reports zeros.
			try
			{
				Type tyContext = context.GetType();
				FieldInfo fiContext = tyContext.GetField(_npgsql_poolstate_fieldname, BindingFlags.NonPublic | BindingFlags.Instance);
				if (fiContext == null) return;



				// class
				//Npgsql.ConnectorPool 
				// n/a    +PoolState 
				Type tyPoolState = tyContext.Assembly.GetType("Npgsql.ConnectorPool+PoolState");


				// field
				//Npgsql.ConnectorPool
				//  -> PoolState n/a
				//    -> idles 
				FieldInfo fiIdle = tyPoolState.GetField(_npgsql_poolidle_fieldname, BindingFlags.NonPublic | BindingFlags.Instance);
				if (fiIdle == null) return;

				// field 
				//Npgsql.ConnectorPool
				//  ->PoolState n/a
				//    ->busy 
				FieldInfo fiBusy = tyPoolState.GetField(_npgsql_poolbusy_fieldname, BindingFlags.NonPublic | BindingFlags.Instance);
				if (fiBusy == null) return;


				// update save
				dbcObject.CustomFieldInfo[_npgsql_poolstate_key] = fiContext;
				dbcObject.CustomFieldInfo[_npgsql_poolidle_key] = fiIdle;
				dbcObject.CustomFieldInfo[_npgsql_poolbusy_key] = fiBusy;
			}
			catch
			{
				//ignore
			}
		}

		// NpgsqlContextGetCurrentSize
		private static void NpgsqlGetCurrentCountFunc(DBCObject dbcObject, object context, out int maxCount, out int usedCount)
		{
			// Both outputs start at zero and stay zero whenever a cached field is missing, the
			// pool state is null, or reading throws.
			maxCount = usedCount = 0;

			try
			{
				// get PoolState: always not null
				// get field info (c/tor)
				FieldInfo fiPoolState;
				if (!dbcObject.CustomFieldInfo.TryGetValue(_npgsql_poolstate_key, out fiPoolState))
					return;

				FieldInfo fiIdle;
				if (!dbcObject.CustomFieldInfo.TryGetValue(_npgsql_poolidle_key, out fiIdle))
					return;

				FieldInfo fiBusy;
				if (!dbcObject.CustomFieldInfo.TryGetValue(_npgsql_poolbusy_key, out fiBusy))
					return;

				// The pool state is read from the pool object held in ConnectionRef.Target, the
				// object that was registered in the GetOrAdd hook.
				object poolStateObj = fiPoolState!=null ? fiPoolState.GetValue(dbcObject.ConnectionRef.Target) : null;
				if (poolStateObj == null)
					return;

				// The counters are unboxed as short, so the cast throws unless the fields hold
				// Int16 values, and the catch then leaves both counts at zero.
				short  idleCnt = (short) fiIdle.GetValue(poolStateObj);
				short busyCnt =  (short) fiBusy.GetValue(poolStateObj);
				
				// The pool size is idle plus busy, and the used count is the busy count. For
				// example, 3 idle and 2 busy give maxCount 5 and usedCount 2.
				maxCount = idleCnt + busyCnt;
				usedCount = busyCnt;
			}
			catch
			{
				//ignore
			}
		}

		#endregion System.Collections.Concurrent.ConcurrentDictionary`2<string, Npgsql.ConnectorPool>::GetOrAdd(!0,!1)




		//     5468   Module_Disposed: rerouted     Npgsql.NpgsqlConnection.Open()System.Void
		public static void processNpgsqlConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection)
		{
			// Records the PostgreSQL endpoint of a connection in the active object once per
			// connection; a connection that already has endpoint info is left alone. It scans
			// "server"/"host" and "port" keys, with port defaulting to 5432 when absent or
			// unparsable, and falls back to the local machine name when no host is given. The host
			// value is stored as written, with no splitting.
			try
			{
				aries.lang.profile.OutgoingRemoteCallInfo connectionTopology = o.GetDBConnectionEndpointInfo(dbConnection);

				if (connectionTopology != null)
				{
					//found already
					return;
				}


				// connection string
				string connectionString = dbConnection.ConnectionString;
				string[] subStrs = connectionString.Split(';');

				string server = null;
				int port = 5432;
				// Bit 1 is set once a host is seen and bit 2 once a port key is seen. When both
				// are set (value 3), the scan stops, so later duplicate keys are ignored.
				int foundKeyBits = 0;

				foreach (string substr in subStrs)
				{
					string[] subArgs = substr.Split('=');
					if (subArgs.Length != 2)
					{
						continue;
					}

					string name = subArgs[0].Trim().ToLower();
					string val = subArgs[1].Trim();

					if (name == "server" || name == "host")
					{
						server = val;
						foundKeyBits |= 1;
					}
					else if (name == "port")
					{
						//5432
						int tryPort;
						if (Int32.TryParse(val, out tryPort)) port = tryPort;

						foundKeyBits |= 2;
					}

					if (foundKeyBits == 3)
					{
						break;
					}
				}


				aries.lang.profile.IpPort endpoint = new aries.lang.profile.IpPort(EnvironmentIndirect.MachineName, port);

				// taking external info
				if (String.IsNullOrEmpty(server))
				{
					connectionTopology = aries.lang.profile.OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.POSTGRESQL, endpoint);
					o.SetDBConnectionEndpointInfo(dbConnection, connectionTopology);
					return;
				}
	
				endpoint.ipAddress = server;
				connectionTopology = aries.lang.profile.OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.POSTGRESQL, endpoint);
				o.SetDBConnectionEndpointInfo(dbConnection, connectionTopology);
			}
			catch
			{
				//ignore
			}
		}

		#endregion  Npgsql.NpgsqlConnection

		#region  Npgsql.NpgsqlDataReader

		//
		//     5506   Module_Disposed: rerouted     Npgsql.NpgsqlDataReader+NpgsqlDataReaderDispose.Dispose()System.Void
		public static object NpgsqlDataReaderDispose2000_Preprocess(object a, ref bool _0, bool _1)
		{
			// No context is needed; the close is recorded after Dispose has run.
			return null;
		}

		public static void NpgsqlDataReaderDispose2000_Postprocess(object thisObject, object a, object _0)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();

			// close data reader: update profile data
			ProfileSQLImpl.rsCloseEnd(o, thisObject);
		}

		#endregion  Npgsql.NpgsqlDataReader

		#region  Npgsql.PostgreCommand

		//
		//     5507   Module_Disposed: rerouted     Npgsql.NpgsqlCommand.ExecuteNonQuery()System.Int32
		public static object PostgreExecuteNonQuery2000_Preprocess(object thisObject, ref bool _0)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// Npgsql commands are profiled with DataProviderType.Unknown. Each Execute variant
			// opens a query profile that its postprocess hook closes with the matching QueryType.
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void PostgreExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, Int32 _0)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery, null);
		}

		//
		//     5509   Module_Disposed: rerouted     Npgsql.NpgsqlCommand.ExecuteScalar()System.Object
		public static object PostgreExecuteScalar2000_Preprocess(object thisObject, ref bool _0)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void PostgreExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object _0)
		{
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar, null);
		}

		//
		//     5508   Module_Disposed: rerouted     Npgsql.NpgsqlCommand.ExecuteReader(System.Data.CommandBehavior)System.Data.Common.DbDataReader
		public static object PostgreExecuteReader2000_Preprocess(object thisObject, ref bool _0, CommandBehavior _1)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.queryStart(o, DataProviderType.Unknown, thisObject);
		}

		public static void PostgreExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
		{
			// Only the reader variant hands its return value to queryEnd; the non-query and scalar
			// variants pass null.
			ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
		}

		#endregion  Npgsql.PostgreCommand

		// Oracle.DataAccess
		#region System.Oracle.DataAccess

		#region  Oracle.DataAccess.Client.OracleConnection

		//
		//
		//     2645   Module_Disposed: rerouted     Oracle.DataAccess.Client.OracleConnection.Open()System.Void
		public static object OracleConnectionOpen2000_Preprocess(object thisObject, ref bool _0)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// The context is kept only if it is a PiDBMessage; any other result of connOpenStart
			// becomes null, and the postprocess hook then does nothing.
			aries.lang.profile.PiDBMessage x = ProfileSQLImpl.connOpenStart(o, thisObject) as aries.lang.profile.PiDBMessage;
			return x;
		}

		public static void OracleConnectionOpen2000_Postprocess(object thisObject, object context, object exception)
		{
			aries.lang.profile.PiDBMessage x = context as aries.lang.profile.PiDBMessage;
			if (x != null)
			{
				// The open is ended with processOracleConnectionTopologyInfo as the endpoint
				// callback. If the active object carries no SQL_CONNECTION_POOLED flag, the
				// connection is also counted as non-pooled.
				ProfileSQLImpl.connOpenEnd(context, exception as Exception, processOracleConnectionTopologyInfo);
				ActiveObject o = x.activeObject;
				if (o != null && !o.ExpandoFlags.ContainsKey(ExpandoEnumKey.SQL_CONNECTION_POOLED))
				{
					DBCManager.increaseNonPoolConnectionCount(thisObject);
				}
			}
		}

		//     2646   Module_Disposed: rerouted     MPoolCore.OP.Client.ConnectionPool.GetConnection(MPool.OP.Client.OracleConnection,System.Int32)System.Boolean
		public static object OracleConnectionPoolGetConnection2000_Preprocess(object a, ref bool _0, object _1)
		{
			// No context is needed; only whether GetConnection succeeded matters.
			return null;
		}

		public static void OracleConnectionPoolGetConnection2000_Postprocess(object a, object _0, object exception, Int32 _1)
		{
			// A successful pool GetConnection marks the current active object with
			// SQL_CONNECTION_POOLED. The Oracle open and close hooks read this flag to skip the
			// non-pooled connection count.
			if (exception == null)
			{
				// pooling case
				ActiveObject o = ActiveObjectMeter.CurrentActiveObject;
				if (o != null)
				{
					o.ExpandoFlags[ExpandoEnumKey.SQL_CONNECTION_POOLED] = 1;
				}
			}
			return;
		}

		//
		//
		//     2647   Module_Disposed: rerouted     Oracle.DataAccess.Client.OracleConnection.Close()System.Void
		public static object OracleConnectionClose2000_Preprocess(object thisObject, ref bool _0)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			return ProfileSQLImpl.connCloseStart(o, thisObject);
		}

		public static void OracleConnectionClose2000_Postprocess(object thisObject, object context, object _0)
		{
			// Without a PiDBMessage context nothing is recorded: neither the non-pooled decrement
			// nor connCloseEnd.
			aries.lang.profile.PiDBMessage x = context as aries.lang.profile.PiDBMessage;
			if (x == null) return;

			ActiveObject o = x.activeObject;
			// The decrement applies under the same SQL_CONNECTION_POOLED test as the increment in
			// the open hook, so counts for non-pooled connections stay balanced.
			if (o != null && !o.ExpandoFlags.ContainsKey(ExpandoEnumKey.SQL_CONNECTION_POOLED))
			{
				DBCManager.decreaseNonPoolConnectionCount(thisObject);
			}

			ProfileSQLImpl.connCloseEnd(context, thisObject);
		}

		#endregion  Oracle.DataAccess.Client.OracleConnection

		#region  Oracle.DataAccess.Client.OracleCommand

		//
		//
		//     2650   Module_Disposed: rerouted     Oracle.DataAccess.Client.OracleCommand.ExecuteReader(System.Boolean,System.Boolean,System.Data.CommandBehavior)System.Object
		public static object OracleExecuteReader2111620_Preprocess(object thisObject, ref bool _0, bool _1, bool _2, CommandBehavior _3)
		{
			ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// Oracle commands are tagged DataProviderType.Oracle, unlike the Npgsql commands,
			// which use Unknown.
			return ProfileSQLImpl.queryStart(o, DataProviderType.Oracle, thisObject);
		}

		public static void OracleExecuteReader2111620_Postprocess(object thisObject, object context, object exception, object returnValue)
		{
			//
			// 2.111.640.X : maxium 1.2.1X.9
			//    RVA              Module         Types   Access      Name
			//00000000001a3f90    L            I,C,   Public           -- Oracle.DataAccess.Client.OracleCommand:get_Transaction()Oracle.DataAccess.Client.OracleTransaction
			//00000000001a4060    L            I,C,   Public           -- Oracle.DataAccess.Client.OracleCommand:set_Transaction(Oracle.DataAccess.Client.OracleTransaction)System.Void
			//00000000001ed200    L            I,C,   Public           -- Oracle.DataAccess.Client.OracleCommand:ExecuteReader()System.Data.IDataReader
			//00000000001ed240    L            I,C,   Public           -- Oracle.DataAccess.Client.OracleCommand:ExecuteReader(System.Data.CommandBehavior)System.Data.IDataReader
			//00000000001f0840    L            I,C,   Public           -- Oracle.DataAccess.Client.OracleCommand:ExecuteReader(System.Boolean,System.Boolean,System.Data.CommandBehavior)System.Object
			//

			// arg_01 : System.Object
			ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
			return;
		}

		#endregion  Oracle.DataAccess.Client.OracleCommand

		#region  Oracle.DataAccess.Client.OracleDataReader

		//
		//     2715   Module_Disposed: rerouted 1.2.1X.9   Oracle.DataAccess.Client.OracleDataReader.NextResult()System.Boolean
		public static object OracleDataReaderRead2111620_Preprocess(object a, ref bool _0)
		{
			// No context is needed; the result of the read is handled after the call.
			return null;
		}

		public static void OracleDataReaderRead2111620_Postprocess(object thisObject, object a, object _0, bool returnValue)
		{
			//
			//    RVA              Module         Types   Access      Name
			//000000000000f210    L            I,C,   Public           -- Oracle.DataAccess.Client.OracleDataReader:Read()System.Boolean
			//
			//     5452   Module_Disposed: rerouted 1.2.1X.9   Oracle.DataAccess.Client.OracleDataReader.Read()System.Boolean
			//     5454   Module_Disposed: rerouted 1.2.1X.9   Oracle.DataAccess.Client.OracleDataReader.NextResult()System.Boolean
			//     



			aries.runtime.tracer.ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// The boolean result, which tells whether another row or result set was available, is
			// passed to rsNextRead together with the reader instance.
			ProfileSQLImpl.rsNextRead(o, thisObject, null, returnValue);
		}

		//
		//     2716   Module_Disposed: rerouted     Oracle.DataAccess.Client.OracleDataReader.Dispose(System.Boolean)System.Void
		public static object OracleDataReaderDispose2111620_Preprocess(object a, ref bool _0, bool _1)
		{
			return null;
		}

		public static void OracleDataReaderDispose2111620_Postprocess(object thisObject, object a, object _1)
		{
			aries.runtime.tracer.ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
			// Records the reader close for the current active object, as the Npgsql reader dispose
			// hook does.
			ProfileSQLImpl.rsCloseEnd(o, thisObject);
		}

		#endregion  Oracle.DataAccess.Client.OracleDataReader

		#region  Oracle.DataAccess.Client.OracleConnectionPool

		//
		//
		//     2648   Module_Disposed: rerouted     Oracle.DataAccess.Client.OracleConnectionPool.ctor(System.String,System.Int32)System.Void
		//     2649   Module_Disposed: rerouted     Oracle.DataAccess.Client.OracleConnectionPool.Dispose(System.Boolean)System.Void
		public static object OracleConnectionPoolCtor2000_Preprocess(object a, ref bool _0, object _1, object _2)
		{
			return null;
		}

		public static void OracleConnectionPoolCtor2000_Postprocess(object thisObject, object a, object exception)
		{
			// Only a pool whose constructor completed without exception is registered as an Oracle
			// pool, with the ODP count callbacks.
			if (exception == null)
			{
				DBCManager.increasePool(thisObject, DatabaseProviderDef.ORACLE, ODPInitializeCountFunc, ODPGetCurrentCountFunc);

			}
			
		}

		// ODPContextCtor
		private static void ODPInitializeCountFunc(DBCObject dbcObject, object context)
		{
			try
			{
				// Reads the pool's public m_counter object and the public "total" and
				// "totalAvailable" fields of its type. The three FieldInfo objects are cached only
				// if all exist. A null counter makes GetType throw, and the catch then leaves
				// nothing cached.
				Type tyContext = context.GetType();
				FieldInfo fiCounter = tyContext.GetField("m_counter", BindingFlags.Instance | BindingFlags.Public);
				if (fiCounter == null) return;

				object Counter = fiCounter.GetValue(context);

				// get class
				Type type_counter = Counter.GetType();

				// get field
				FieldInfo fiTotal = type_counter.GetField("total", BindingFlags.Instance | BindingFlags.Public);
				if (fiTotal == null) return;

				// get field
				FieldInfo fiTotalAble = type_counter.GetField("totalAvailable", BindingFlags.Instance | BindingFlags.Public);
				if (fiTotalAble == null) return;

				// update save
				dbcObject.CustomFieldInfo["Counter"] = fiCounter;
				dbcObject.CustomFieldInfo["totalField"] = fiTotal;
				// The "usedField" key actually holds the totalAvailable field;
				// ODPGetCurrentCountFunc subtracts its value from the total to get the used count.
				dbcObject.CustomFieldInfo["usedField"] = fiTotalAble;
			}
			catch
			{
				//ignore
			}
		}

		// ODPContextGetCurrentSize
		private static void ODPGetCurrentCountFunc(DBCObject dbcObject, object a, out int maxCount, out int usedCount)
		{
			// Both counts stay zero if any cached field is missing, the counter is null, or
			// reading throws.
			maxCount = usedCount = 0;

			try
			{
				// get field info (c/tor)
				FieldInfo fiCounter;
				if (!dbcObject.CustomFieldInfo.TryGetValue("Counter", out fiCounter))
					return;

				FieldInfo fiTotal;
				if (!dbcObject.CustomFieldInfo.TryGetValue("totalField", out fiTotal))
					return;

				FieldInfo fiTotalAble;
				if (!dbcObject.CustomFieldInfo.TryGetValue("usedField", out fiTotalAble))
					return;

				object Counter = fiCounter.GetValue(dbcObject.ConnectionRef.Target);
				if (Counter == null)
					return;

				maxCount = (int)fiTotal.GetValue(Counter);
				int avaliableCnt = (int)fiTotalAble.GetValue(Counter);

				// The used count is total minus available. For example, 10 total with 7 available
				// gives maxCount 10 and usedCount 3.
				usedCount = maxCount - avaliableCnt;
			}
			catch
			{
				//ignore
			}
		}



		//
		//     2649   Module_Disposed: rerouted     Oracle.DataAccess.Client.OracleConnectionPool.Dispose(System.Boolean)System.Void
		public static object OracleConnectionPoolDispose2000_Preprocess(object a, ref bool _0)
		{
			return null;
		}

		public static void OracleConnectionPoolDispose2000_Postprocess(object thisObject, object a, object _0)
		{
			// Unregisters the pool instance from DBCManager after its Dispose has run.
			DBCManager.decreasePool(thisObject);
		}

		//
		//     2651   Module_Disposed: rerouted     Oracle.DataAccess.Client.OracleConnectionPool.UpdateTotalCount(System.Int32,System.Boolean)System.Void
		public static object OracleConnectionPoolUpdateTotalCount2000_Preprocess(object thisObject, ref bool _0, int arg1, bool _2)
		{
			// The new total is passed to DBCManager before the original UpdateTotalCount runs,
			// using its first argument. No context is returned, so the postprocess hook has
			// nothing to do.
			DBCManager.updatePoolingConnectionInPool(thisObject, arg1);
			return null;
		}

		public static void OracleConnectionPoolUpdateTotalCount2000_Postprocess(object a, object _0, object _1)
		{
			return;
		}

		#endregion  Oracle.DataAccess.Client.OracleConnectionPool
		#endregion  Oracle.DataAccess

		// System.Remoting
		#region System.Private.Remoting

		#region System.Runtime.Remoting.Channels.BinaryServerFormatterSink

		//
		//     6283   Module_Disposed: rerouted     System.Runtime.Remoting.Channels.BinaryServerFormatterSink.ProcessMessage(System.Runtime.Remoting.Channels.IServerChannelSinkStack,System.Runtime.Remoting.Messaging.IMessage,System.Runtime.Remoting.Channels.ITransportHeaders,System.IO.Stream,System.Runtime.Remoting.Messaging.IMessage,System.Runtime.Remoting.Channels.ITransportHeaders,System.IO.Stream)System.Runtime.Remoting.Channels.ServerProcessing
		public static object BinaryServerFormatterSinkProcessMessage2000_Preprocess(
			object a, ref bool bEndProcess, System.Runtime.Remoting.Channels.IServerChannelSinkStack _1,
			System.Runtime.Remoting.Messaging.IMessage _2, System.Runtime.Remoting.Channels.ITransportHeaders arg3,
			System.IO.Stream _4, ref System.Runtime.Remoting.Messaging.IMessage _5, ref System.Runtime.Remoting.Channels.ITransportHeaders _6,
			ref System.IO.Stream _7)
		{
			// preprocessing

			try
			{
				string ipAddress = null;
				IPAddress Address = arg3[InterceptionIndirect.KEY_IPAddress] as IPAddress;
				if (Address != null)
				{
					ipAddress = Address.ToString();
				}

				string requestUri = arg3[InterceptionIndirect.KEY_RequestUri] as String;

				// service signature
				string serviceSig = String.Format("{0}{1}", Address, requestUri);
				int serviceCode = AriesCRC32.hash(serviceSig);


				ProfileServiceImpl.ServiceNonHttpContext npServiceCtx = ProfileServiceProxy.ServiceImpl.startService(
						RemoteCallTypeDef.NET_REMOTE,
						InterceptionIndirect.netRemoteServiceHandlerCodeHash,
						"System.Runtime.Remoting.Channels.BinaryServerFormatterSink.ProcessMessage(System.Runtime.Remoting.Channels.IServerChannelSinkStack,System.Runtime.Remoting.Messaging.IMessage,System.Runtime.Remoting.Channels.ITransportHeaders,System.IO.Stream,System.Runtime.Remoting.Messaging.IMessage,System.Runtime.Remoting.Channels.ITransportHeaders,System.IO.Stream)System.Runtime.Remoting.Channels.ServerProcessing",
						serviceCode,
						serviceSig,
						null,
						null,
						null
					) as ProfileServiceImpl.ServiceNonHttpContext;
				if (npServiceCtx != null)
				{
					ActiveObject o = npServiceCtx.activeObject;
					if (o != null)
					{
						// The service context is stored on the active object so the postprocess
						// hook can end it. The active object is also placed in the remoting
						// CallContext under IsRemotingServerKey.
						o.ServiceContext = npServiceCtx;
						o.IsRemotingServer = true;

						// mark for Remoting callcontext
						System.Runtime.Remoting.Messaging.CallContext.SetData(IsRemotingServerKey, o);
					}

					// high priority
					bEndProcess = npServiceCtx.plcFiltered;
				}

				return null;
			}
			catch (Exception)
			{
			}

			return null;
		}


		public static void BinaryServerFormatterSinkProcessMessage2000_Postprocess(
			object a, object netRemoteArgument, object _0,
			System.Runtime.Remoting.Channels.ServerProcessing _1)
		{
			// get service context
			ActiveObject ao = ActiveObjectMeter.CurrentActiveObject;
			// Only a thread whose active object is serving a NET_REMOTE call is handled; any other
			// thread is left alone.
			if (ao == null)
				return;

			if (ao.ServiceCallType != aries.core.RemoteCallTypeDef.NET_REMOTE)
				return;

			//postprocessing
			try
			{
				System.Runtime.Remoting.Messaging.IMessage responseMsg = netRemoteArgument as System.Runtime.Remoting.Messaging.IMessage;

				// When the argument is not an IMessage, the hook returns without ending the
				// service, though the finally block still clears ServiceContext.
				if (responseMsg == null)
					return;

				System.Runtime.Remoting.Messaging.ReturnMessage rMesg = responseMsg as System.Runtime.Remoting.Messaging.ReturnMessage;
				// A ReturnMessage that carries an exception ends the service as failed with that
				// exception. Any other response ends it normally.
				if (rMesg != null && rMesg.Exception != null)
				{
					// end service with exception
					ProfileServiceProxy.ServiceImpl.endService(null, ao.ServiceContext, rMesg.Exception, aries.runtime.tracer.service.NonHttpServiceTrace.Instance.endTrace);
					return;
				}

				// end service remotable method
				ProfileServiceProxy.ServiceImpl.endService(null, ao.ServiceContext, null, aries.runtime.tracer.service.NonHttpServiceTrace.Instance.endTrace);
				return;
			}
			catch (Exception)
			{
			}
			finally
			{
				// to prevent ex) CallContext.HostContext , do not remove this line 
				ao.ServiceContext = null;
			}
		}

		#endregion  System.Runtime.Remoting.Channels.BinaryServerFormatterSink

		#region System.Runtime.Remoting.Channels.BinaryClientFormatterSink

		//
		//     6293   Module_Disposed: rerouted     System.Runtime.Remoting.Channels.BinaryClientFormatterSink.SyncProcessMessage(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage
		public static object BinaryClientFormatterSyncProcessMessage2000_Preprocess(
			object a, ref bool _0,
			System.Runtime.Remoting.Messaging.IMessage arg1)
		{
			// Records an outgoing remoting call only when the thread already has an active object
			// and a message is present; otherwise it returns null and the postprocess hook skips
			// the call.
			try
			{
				// get active object context
				ActiveObject o = ActiveObjectMeter.CurrentActiveObject;
				if (o == null || arg1 == null)
					return null;

				// remoting client not created full HTTPContext
				return ProfileExternalCallImpl.startNetRemotingTxCall(o, arg1);
			}
			catch
			{
				//ignore
			}

			return null;

		}

		public static void BinaryClientFormatterSyncProcessMessage2000_Postprocess(
			object a, object context, object exception, object _0)
		{
			if (context == null)
				return;

			// The exception is passed through as an object; endNetRemotingTxCall receives it
			// untyped.
			ProfileExternalCallImpl.endNetRemotingTxCall(context, exception);


		}


		#endregion System.Runtime.Remoting.Channels.BinaryClientFormatterSink

		#region System.Runtime.Remoting.Channels.SoapClientFormatterSink

		//
		//     6291   Module_Disposed: rerouted     System.Runtime.Remoting.Channels.SoapClientFormatterSink.SyncProcessMessage(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage
		public static object SoapClientFormatterSyncProcessMessage2000_Preprocess(
			object thisObject, ref bool bEndProcess, System.Runtime.Remoting.Messaging.IMessage arg1)
		{
			// SOAP client sinks are traced exactly like binary ones, so this hook delegates to the
			// binary preprocess hook.
			return BinaryClientFormatterSyncProcessMessage2000_Preprocess(thisObject, ref bEndProcess, arg1);
		}

		public static void SoapClientFormatterSyncProcessMessage2000_Postprocess(
			object a, object context, object exception, object _0)
		{
			if (context == null)
				return;

			// Ends the call exactly as the binary client postprocess hook does.
			ProfileExternalCallImpl.endNetRemotingTxCall(context, exception);


		}

		#endregion System.Runtime.Remoting.Channels.SoapClientFormatterSink

		#endregion System.Private.Remoting
	}


}
