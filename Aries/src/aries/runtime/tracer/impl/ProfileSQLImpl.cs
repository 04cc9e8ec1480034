using System;
using System.Linq;
using System.IO.Compression;
using System.Collections.Generic;
using System.Threading;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Sockets;
#if __MonoCS__
using System.Web; 
#endif 
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Reflection;
using System.Text;
using System.Security;
using System.Data;
using System.Data.Common;
using aries.Base;
using aries.command.handler;
using aries.control;
using aries.@extension;
using aries.tracer;
using aries.lang.profile;
using aries.runtime.tracer.adapter;
using aries.runtime.tracer.impl;
using aries.runtime.tracer.sql;
using aries.util;


namespace aries.runtime.tracer.impl
{
	public class ProfileSQLImpl
	{
        public static int WARNING_DB_CONN_UNCLOSED_CRC = 0;
        public static int WARNING_RESOURCE_LEAK_CRC = 0;
        static FieldInfo _microsoftDataSqlXmlFieldCommandText;
        static FieldInfo _microsoftDataSqlXmlFieldConnectionString;

        public static void SendSqlMethod()
        {
            try {
                string name = "Warning DB Connection not closed!";
                WARNING_DB_CONN_UNCLOSED_CRC = AriesCRC32.hash(name);
                AgentText.addError(WARNING_DB_CONN_UNCLOSED_CRC, name);
                name = "Warning Resource leak!";
                WARNING_RESOURCE_LEAK_CRC = AriesCRC32.hash(name);
                AgentText.addError(WARNING_RESOURCE_LEAK_CRC, name);
            }
            catch(Exception) {}
        }

        public static long getDBThreadCpuTime(long startCpu)
        {
            long cpu = 0;
			if(startCpu != 0 && ConfValue.s_profile_db_cpu) {
                cpu = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu;
                if(cpu < 0) {
                    cpu = 0;
                }
            }
            return cpu;
        }

        public static long getDBThreadCpuTime(long startCpu, long scpu)
        {
            long cpu = 0;
			if(startCpu != 0 && ConfValue.s_profile_db_cpu) {
                cpu = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu - scpu;
                if(cpu < 0) {
                    cpu = 0;
                }
            }
            return cpu;
        }

        #region ExecuteReader/ExecuteNonquery/ExecuteScalar etc.
        /*------------------ QueryStart/End ------------------*/
        public static object queryStart(ActiveObject o, DataProviderType providerTypeForSherpa, object command)
        {
            try {
                if(!ConfValue.s_enable_sql_trace) return null;
			    if(o == null || o.ignore_db_trace) return null;
                IDbCommand dbCommand = command as IDbCommand;
                if(dbCommand == null) return null;
                if(dbCommand.Connection == null) return null;

                // change active object status
                o.status = ActiveObjectStatus.PROFILER_DB_QUERY;
                o.runningDataSourceName = dbCommand.Connection.ConnectionString.RemovePassword();

                PiSql pi = new PiSql(o) {
					STime = o.CurrentPointTime,
                    SCpu = getDBThreadCpuTime(o.start_cpu),
                    executeMethod = 5,
				};

                string cmdText = dbCommand.CommandText;
                OutgoingRemoteCallInfo connectionEndpointInfo = o.GetDBConnectionEndpointInfo(dbCommand.Connection);
                if (connectionEndpointInfo != null)
                {
                    pi.outgoingRemoteCallInfo = connectionEndpointInfo;
                    if (connectionEndpointInfo.remoteIpPortOrNull != null)
                    {
                        pi.dataSourceOrConnectionName = connectionEndpointInfo.remoteIpPortOrNull.ipAddress;
                    }
                }

                if(string.IsNullOrEmpty(cmdText)) {
                    // in case not open/fetch in async db object
                    string name = "[Empty SQL]";
                    pi.key = AriesCRC32.hash(name);
                    AgentText.addSql(pi.key, name);
                    o.sql = name;
                }
                else {
                    pi.key = AriesCRC32.hash(cmdText);

                    var parsedSql = SQLParser.parse(pi.key, cmdText);
                    bool hasOutputParameter;
                    pi.boundParameters = parsedSql.PrepareBoundParameters(dbCommand, out hasOutputParameter);
                    pi.HasOutputParameter = hasOutputParameter;
                    pi.IsStoredProcedure = dbCommand.CommandType == CommandType.StoredProcedure;

                    pi.key = parsedSql.ParsedSqlHash;
                    AgentText.addSql(pi.key, parsedSql.ParsedSql);
                    parsedSql.toInlineParameter(pi.inlineParameters);
                    parsedSql.toBoundParameter(pi.boundParameters, parsedSql.ParameterSymbol);
                    o.sql = parsedSql.ParsedSql;
                }

                o.sqlCall = pi;
                o.sql_hash = pi.key;
                o.sql_start_time = pi.STime;
                o.inlineParameters = pi.inlineParameters;
                o.boundParameters = pi.boundParameters;
                o.pushProfile(pi);
                o.runningProfileNumberOrN1 = pi.pidx;

                return pi;
            }
            catch(Exception) {}
            
            return null;
        }

        public static void queryEnd(object objContext, object cmdObject, Exception ex, QueryType queryType, object returnValue)
        {
            PiSql pi = objContext as PiSql;
            if(pi == null) {
                return;
            }

            try {
			    var o = pi.activeObject;
                if(o == null) return;

                switch(queryType & QueryType.QueryMask)
				{
                    case QueryType.ExecuteNonQuery:
                    case QueryType.ExecuteScalar:
                        o.status = ActiveObjectStatus.CG_SERVICE;
                        AppendOutputParameterInfo(cmdObject, pi);
                        break;
					case QueryType.ExecuteReader:
                        o.status = ActiveObjectStatus.PROFILER_DATA_READING;
                        if(ex == null && returnValue != null) {
                            o.Expando[returnValue] = new Dictionary<ExpandoEnumKey, long>
                            {
                                {ExpandoEnumKey.SQL_RS_OPENTIME, o.CurrentPointTime},
                                {ExpandoEnumKey.SQL_RS_FETCH_COUNT, 0L},
                                {ExpandoEnumKey.SQL_RS_EOF, 0L},
                            };
                        }
						break;
				}

                pi.Time = o.CurrentPointTime - pi.STime;
                pi.Cpu = getDBThreadCpuTime(o.start_cpu, pi.SCpu);
                if(ex != null) {
                    string err = null;
                    try {
					    err = ProfileAdapter.Method.catchError(ex);
					}
					catch {}
                    if(err == null) {
                        err = ex.ToString();
                    }

                    ActiveObjectErrorRaiser.profileExceptionEvent(o, core.ErrorTypeDef.SQL_EXCEPTION, err, ConfValue.s_enable_sql_exception_event);
                }

                Interlocked.Increment(ref o.sql_count);
                Interlocked.Add(ref o.sql_time, pi.Time);

                o.sql_hash = 0;
                o.sqlCall = null;
                o.runningDataSourceName = null;

                if(ConfValue.s_stacktrace_by_sqltime != 0 && ConfValue.s_stacktrace_by_sqltime <= pi.Time) {
                    ProfileMessageImpl.addMessage(o, ThreadMon.GetCurrentCallStack());
                }

                bool belowMinSqlTime = ConfValue.s_min_sql_time_to_collect != 0 && ConfValue.s_min_sql_time_to_collect > pi.Time;
                if (ConfValue.s_min_sql_time_to_collect_parameter != 0 && ConfValue.s_min_sql_time_to_collect_parameter > pi.Time)
                {
                    pi.inlineParameters.Clear();
                    pi.boundParameters.Clear();
                }
                o.popProfile(pi, belowMinSqlTime);
                o.runningProfileNumberOrN1 = -1;
            }
            catch {}
        }

        public static void AppendOutputParameterInfo(object cmdObject, PiSql pi)
        {
            if (pi.HasOutputParameter)
            {
                IDbCommand dbCommand = cmdObject as IDbCommand;
                if (dbCommand != null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (IDbDataParameter p in dbCommand.Parameters)
                    {
                        if ((p.Direction & ParameterDirection.Output) == ParameterDirection.Output)
                        {
                            sb.Append(p.ParameterName + " == " + SQL.GetSqlParameterValue(p) + ",");
                        }
                    }
                    string outputParameters = sb.ToString().TrimEnd(',');
                    if (!string.IsNullOrEmpty(outputParameters))
                    {
                        ProfileMessageImpl.addMessage(pi.activeObject, "[OUTPUT-PARAMS] " + outputParameters);
                    }
                }
            }
        }
        #endregion

        /*------------- SqlXml ---------------*/
        public static object querySqlXmlStart(ActiveObject o, object sqlXmlObj)
        {
            try {
                if(!ConfValue.s_enable_sql_trace) return null;
                if (o == null || o.ignore_db_trace) return null;
                if (o.status == ActiveObjectStatus.PROFILER_DB_QUERY) return null;

                if(_microsoftDataSqlXmlFieldCommandText ==  null) {
                    var f = sqlXmlObj.GetType().GetField("commandText", BindingFlags.NonPublic | BindingFlags.Instance);
                    if(f != null) {
                        _microsoftDataSqlXmlFieldCommandText = f;
                    }
                    if(_microsoftDataSqlXmlFieldCommandText == null) {
                        return null;
                    }
                }
                if(_microsoftDataSqlXmlFieldConnectionString ==  null) {
                    var f = sqlXmlObj.GetType().GetField("connectionString", BindingFlags.NonPublic | BindingFlags.Instance);
                    if(f != null) {
                        _microsoftDataSqlXmlFieldConnectionString = f;
                    }
                    if(_microsoftDataSqlXmlFieldConnectionString == null) {
                        return null;
                    }
                }

                string commandText = null;
                string connectionString = null;
                try {
                    commandText = _microsoftDataSqlXmlFieldCommandText.GetValue(sqlXmlObj) as string;
                    connectionString = _microsoftDataSqlXmlFieldConnectionString.GetValue(sqlXmlObj) as string;
                }
                catch(System.Exception e) {
                    Logger.debug("SQL001", "SqlXML Exception: " + e.ToString(), false);
                    return null;
                }

                // change active object status
                o.status = ActiveObjectStatus.PROFILER_DB_QUERY;

                PiSql pi = new PiSql(o) {
					STime = o.CurrentPointTime,
                    SCpu = getDBThreadCpuTime(o.start_cpu),
                    executeMethod = 5,
				};

                aries.lang.profile.OutgoingRemoteCallInfo ocinfo = Interception.parseConnectionString(connectionString);
                if(ocinfo != null) {
                    ocinfo.remoteCallType = (byte)core.RemoteCallTypeDef.MSSQL;
                    pi.outgoingRemoteCallInfo = ocinfo;
                    pi.dataSourceOrConnectionName = ocinfo.remoteIpPortOrNull.ipAddress;
                }

                if(string.IsNullOrEmpty(commandText)) {
                    // in case not open/fetch in async db object
                    string name = "[Empty SQL]";
                    pi.key = AriesCRC32.hash(name);
                    o.sql = name;
                    AgentText.addSql(pi.key, name);
                }
                else {
                    pi.key = AriesCRC32.hash(commandText);

                    var parsedSql = SQLParser.parse(pi.key, commandText);
                    pi.key = parsedSql.ParsedSqlHash;
                    AgentText.addSql(pi.key, parsedSql.ParsedSql);
                    parsedSql.toInlineParameter(pi.inlineParameters);
                    o.sql = parsedSql.ParsedSql;
                }

                o.sqlCall = pi;
                o.sql_hash = pi.key;
                o.sql_start_time = pi.STime;
                o.inlineParameters = pi.inlineParameters;
                o.boundParameters = pi.boundParameters;
                o.pushProfile(pi);

                return pi;
            }
            catch(Exception) {}
            
            return null;
        }

        public static void querySqlXmlEnd(object objContext, object a, Exception ex)
        {
            if(objContext == null) {
                return;
            }

            try {
                PiSql pi = objContext as PiSql;
                if(pi == null) {
                    return;
                }

                var o = pi.activeObject;
                if(o == null) return;

                o.status = ActiveObjectStatus.CG_SERVICE;
                pi.Cpu = getDBThreadCpuTime(o.start_cpu, pi.SCpu);
                pi.Time = o.CurrentPointTime - pi.STime;
                if(ex != null) {
                    string err = null;
                    try {
					    err = ProfileAdapter.Method.catchError(ex);
					}
					catch {}
                    if(err == null) {
                        err = ex.ToString();
                    }

                    ActiveObjectErrorRaiser.profileExceptionEvent(o, core.ErrorTypeDef.SQL_EXCEPTION, err, ConfValue.s_enable_sql_exception_event);
                }

                o.sql_count++;
                o.sql_time += pi.Time;
                o.sql_hash = 0;
                o.sqlCall = null;

                o.popProfile(pi);
            }
            catch(Exception) {}
        }
        
        /*---------------------- DataReader ----------------------*/
        public static void rsCloseEnd(ActiveObject o, object dataReader)
        {
            if(!ConfValue.s_enable_sql_trace) return;
            try {
                if(o == null || o.ignore_db_trace) return;
                if(o.Expando.ContainsKey(dataReader)) { // found in hashtable
                    if(o.Expando[dataReader][ExpandoEnumKey.SQL_RS_EOF] == 1) { // already know all data fetched
                        return;
                    }
                    // since all attributes are not processed,
                    // call ProcessEndOfDataReader which can ignore DataReader returning 0 rows.
                    ProcessEndOfDataReader(o, dataReader); 
                }
            }
            catch(Exception) {}
        }

        public static void ClearResultSet(ActiveObject o, object dataReader)
        {
            try {
                o.status = ActiveObjectStatus.PROFILER_DATA_READING;
                if(o.Expando.ContainsKey(dataReader)) {// found in hashtable
                    if(o.Expando[dataReader].ContainsKey(ExpandoEnumKey.SQL_RS_EOF) && o.Expando[dataReader][ExpandoEnumKey.SQL_RS_EOF] != 1L) {
                        ProcessEndOfDataReader(o, dataReader);
                    }
                    o.Expando[dataReader][ExpandoEnumKey.SQL_RS_FETCH_COUNT] = 0;
                    o.Expando[dataReader][ExpandoEnumKey.SQL_RS_EOF] = 0;
                    o.Expando[dataReader][ExpandoEnumKey.SQL_RS_OPENTIME] = o.CurrentPointTime;
                }
            }
            catch{}
        }
        
        public static void ProcessEndOfDataReader(ActiveObject o, object dataReader)
        {
            o.status = ActiveObjectStatus.CG_SERVICE;
            if(!o.Expando.ContainsKey(dataReader)) {
                return;
            }

            // set to true
            o.Expando[dataReader][ExpandoEnumKey.SQL_RS_EOF] = 1L;

            // retrieve fetchcount and clear to 0
            const ExpandoEnumKey FetchCountKey = ExpandoEnumKey.SQL_RS_FETCH_COUNT;
            int count = (int)o.Expando[dataReader][FetchCountKey];
            o.Expando[dataReader][FetchCountKey] = 0L;
            if(count == 0) { // skip if fetch count is zero
                return;
            }

            // retrieve open time
            const ExpandoEnumKey OpenTimeKey = ExpandoEnumKey.SQL_RS_OPENTIME;
            long oTime = o.Expando[dataReader][OpenTimeKey];
            long curTime = o.CurrentPointTime;
            long elapsedTime = curTime - oTime;
            
            if(ConfValue.s_min_sql_fetch_time_to_collect != 0 && ConfValue.s_min_sql_fetch_time_to_collect > elapsedTime) {
                return;
            }

            PiSqlFetch pi_sqlfetch = new PiSqlFetch(oTime) {
                SCpu = getDBThreadCpuTime(o.start_cpu),
				Time = elapsedTime,
				count = count,
			};

            o.fetch_count += pi_sqlfetch.count;
            o.fetch_time += pi_sqlfetch.Time;
            o.addProfile(pi_sqlfetch);

            if(pi_sqlfetch.count > ConfValue.s_sql_fetch_warning_count) {
                ActiveObjectErrorRaiser.profileWarningEvent(o, core.ErrorTypeDef.SQL_TOOMANY_FETCH);
            }
        }
        
        /*---------------------- DataReader ----------------------*/
        public static void rsNextRead(ActiveObject o, object dataReader, Exception ex, bool returnValue)
        {
            if(!ConfValue.s_enable_sql_trace) return;
            if(ex != null) return;
            try {
                if(o == null || o.ignore_db_trace) return;

                if(returnValue) {
                    if(o.Expando.ContainsKey(dataReader)) {
						o.Expando[dataReader][ExpandoEnumKey.SQL_RS_FETCH_COUNT]++;
						return;
					}
                }
                else {	// false
                    ProcessEndOfDataReader(o, dataReader);
                }
            }
            catch(Exception) {}
        }

        /*---------------------- DB Open/Close ----------------------*/
        public static object connOpenStart(ActiveObject o, object connection)
        {
            try {
                if(!ConfValue.s_enable_sql_trace) return null;
                if(o == null || o.ignore_db_trace) return null;
                if(!ConfValue.s_collect_db_open_close_message) return null;
                IDbConnection dbConn = connection as IDbConnection;
                if(dbConn == null) return null;
                if(dbConn.State == ConnectionState.Open) return null; // earlier exists, ignore
                
                // change active object status
                o.status = ActiveObjectStatus.PROFILER_CONN_OPEN;
                
                PiDBMessage pi = new PiDBMessage(o) {
                    xtype = 1,
					STime = o.CurrentPointTime,
					SCpu = getDBThreadCpuTime(o.start_cpu),
					DbConnection = dbConn,
				};
                o.pushProfile(pi);
                return pi;
            }
            catch {}
            return null;
        }
        
        public static void connOpenEnd(object objContext, Exception ex, Interception.ProcessConnectionTopologyInfo processTopologyInfo)
        {
            try {
                PiDBMessage pi = objContext as PiDBMessage;
                if(pi == null) return;

                var o = pi.activeObject;
                if(o == null) return;

                if(ex != null) {
                    string err = ex.ToString();
                    ActiveObjectErrorRaiser.profileExceptionEvent(o, core.ErrorTypeDef.DB_CONNECTION_FAIL, err, ConfValue.s_enable_sql_exception_event);
                }

                IDbConnection dbc = pi.DbConnection;
                if(dbc == null) return;
                pi.DbConnection = null;
                pi.Cpu = getDBThreadCpuTime(o.start_cpu, pi.SCpu);
                pi.Time = o.CurrentPointTime - pi.STime;
                pi.message = string.Format("0x{0:x}, {1}", dbc.GetHashCode(), dbc.ConnectionString.RemovePassword());

                o.popProfile(pi);
                o.status = ActiveObjectStatus.CG_SERVICE;

                // only track Open connection, it needs access broken-connection when IncrementConnection / DecrementConnection
                if(dbc.State != ConnectionState.Open) return;
                
                if(ConfValue.s_topology_mode && processTopologyInfo != null) {
                    processTopologyInfo(o, dbc);
                }

                o.IncrementConnection(ConnectionEnumKey.SQL);
            }
            catch(Exception) {}
        }		

        public static object connCloseStart(ActiveObject o, object connection)
        {
		    try {
                if(!ConfValue.s_enable_sql_trace) return null;
                if(o == null || o.ignore_db_trace) return null;
                if(!ConfValue.s_collect_db_open_close_message) return null;
                IDbConnection dbc = connection as IDbConnection;
                if(dbc == null) return null;
                if(dbc.State != ConnectionState.Open) return null;

                PiDBMessage pi = new PiDBMessage(o) {
                    xtype = 2,
					STime = o.CurrentPointTime,
					SCpu = getDBThreadCpuTime(o.start_cpu),
				};
                return pi;
            }
            catch(Exception) {}
            return null;
        }
        
        public static void connCloseEnd(object objContext, object connection)
        {
            try {
                PiDBMessage pi = objContext as PiDBMessage;
                if(pi == null) return;
                
                var o = pi.activeObject;
                if(o == null) return;

                IDbConnection dbc = connection as IDbConnection;
                if(dbc == null) return;
                
                if(dbc.State != ConnectionState.Closed) return;

                pi.Cpu = getDBThreadCpuTime(o.start_cpu, pi.SCpu);
                pi.Time = o.CurrentPointTime - pi.STime;
                pi.message = string.Format("0x{0:x}", dbc.GetHashCode());

                o.addProfile(pi);
                o.status = ActiveObjectStatus.CG_SERVICE;
                o.DecrementConnection(ConnectionEnumKey.SQL);
            }
            catch(Exception) {}
		}
	}
}
