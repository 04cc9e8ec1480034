/*
 * Profiles ADO.NET database work for a traced ActiveObject: command execution, SqlXml commands,
 * data reader iteration, and connection open and close. Each Start hook checks the trace settings,
 * builds a profile item stamped with start time and thread CPU, attaches it to the ActiveObject
 * and returns it as an opaque context. The matching End hook takes that context back, computes
 * elapsed time and CPU, raises exception events and pops or adds the item. Reader tracking lives
 * in o.Expando, keyed by the reader object; queryEnd seeds it, rsNextRead, ClearResultSet and
 * rsCloseEnd update it, and ProcessEndOfDataReader turns it into a fetch item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;

namespace aries.runtime.tracer.impl
{
    using aries.Base;
    using aries.command.handler;
    using aries.control;
    using aries.extension;
    using aries.lang;
    using aries.lang.profile;
    using aries.runtime.tracer.adapter;
    using aries.runtime.tracer.sql;
    using aries.util;
    using System.Threading;

    /// <summary>
    /// Stateless static hooks apart from the two warning keys and two cached reflection fields
    /// below; every method reads its settings from ConfValue on each call.
    /// </summary>
    public class ProfileSQLImpl
    {
        /// <summary>
        /// Both keys stay 0 until SendSqlMethod runs, so that method must be called before code
        /// raises these warnings by key.
        /// </summary>
        public static int WARNING_DB_CONN_UNCLOSED_CRC = 0;
        public static int WARNING_RESOURCE_LEAK_CRC = 0;

        /// <summary>
        /// Registers the two warning texts with AgentText under their CRC32 hashes and stores those
        /// hashes in the static fields, so later events can refer to the text by key alone.
        /// </summary>
        public static void SendSqlMethod()
        {
            try
            {
                {
                    string str = "Warning DB Connection not closed!";
                    WARNING_DB_CONN_UNCLOSED_CRC = AriesCRC32.hash(str);
                    AgentText.addError(WARNING_DB_CONN_UNCLOSED_CRC, str);
                }
                {
                    string str = "Warning Resource leak!";
                    WARNING_RESOURCE_LEAK_CRC = AriesCRC32.hash(str);
                    AgentText.addError(WARNING_RESOURCE_LEAK_CRC, str);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns the CPU used by the current thread since startCpu, e.g. a reading of 1500 with
        /// startCpu 1000 gives 500. It returns 0 when startCpu is 0, when DB CPU profiling is off,
        /// or when the difference comes out negative.
        /// </summary>
        public static long getDBThreadCpuTime(long startCpu)
        {
            long currentCpu = 0;
            if (startCpu != 0L && ConfValue.s_profile_db_cpu)
            {
                currentCpu = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu;
                if (currentCpu < 0)
                {
                    currentCpu = 0;
                }
            }
            return currentCpu;
        }

        /// <summary>
        /// Like the single-argument overload but also subtracts scpu, the delta captured at the
        /// item's start. With start_cpu 1000, scpu 500 and a reading of 1800, the result is 300,
        /// the CPU spent during the call itself.
        /// </summary>
        public static long getDBThreadCpuTime(long startCpu, long scpu)
        {
            long currentCpu = 0;
            if (startCpu != 0L && ConfValue.s_profile_db_cpu)
            {
                currentCpu = SysPerf.getCurrentThreadCPU(ConfValue.s_profile_cpu) - startCpu - scpu;
                if (currentCpu < 0)
                {
                    currentCpu = 0;
                }
            }
            return currentCpu;
        }

        /// <summary>
        /// Opens a PiSql item for an IDbCommand execution and returns it as the context for
        /// queryEnd. Null means nothing was traced, and queryEnd then returns at once because the
        /// context is not a PiSql.
        /// </summary>
        public static Object queryStart(ActiveObject o, DataProviderType providerTypeForSherpa, Object command)
        {
            try
            {
                if (!ConfValue.s_enable_sql_trace)
                {
                    return null;
                }
                if (o == null)
                {
                    return null;
                }
                if (o.ignore_db_trace)
                {
                    return null;
                }
                IDbCommand cmd = command as IDbCommand;
                if (cmd == null)
                {
                    return null;
                }
                if (cmd.Connection == null)
                {
                    return null;
                }
                // Marks the object as inside SQL; queryEnd moves it to running or
                // reader-monitoring status depending on the query kind.
                o.status = ActiveObject.ACTIVE_STATUS_SQL;
                o.runningDataSourceName = cmd.Connection.ConnectionString.RemovePassword();
                PiSql pi = new PiSql(o);
                pi.STime = o.CurrentPointTime;
                // Stores the CPU delta at start, which getDBThreadCpuTime(start, scpu) subtracts
                // at the end to get the call's own CPU.
                pi.SCpu = getDBThreadCpuTime(o.start_cpu);
                pi.executeMethod = 5;
                string sqlText = cmd.CommandText;

                // The Sherpa calls have their own try block so that an exception in them is
                // swallowed there and the rest of the profile item is still built.
                try
                {
                    if (ConfValue.s_enable_sherpa_oracle && providerTypeForSherpa == DataProviderType.Oracle)
                    {
                        SherpaConnector.InvokeOracle(cmd, o, pi, o.sql_count);
                    }

                    if (ConfValue.s_enable_sherpa_mssql && providerTypeForSherpa == DataProviderType.MicrosoftSql)
                    {
                        SherpaConnector.InvokeMicrosoftSQL(cmd, o, pi, o.sql_count);
                    }
                }
                catch (Exception e)
                {
                }
                // When the connection's endpoint is known, its IP address becomes the item's data
                // source name; otherwise that name is left unset.
                OutgoingRemoteCallInfo orci = o.GetDBConnectionEndpointInfo(cmd.Connection);
                if (orci != null)
                {
                    pi.outgoingRemoteCallInfo = orci;
                    if (orci.remoteIpPortOrNull != null)
                    {
                        pi.dataSourceOrConnectionName = orci.remoteIpPortOrNull.ipAddress;
                    }
                }

                // An empty or null command text is recorded under a fixed placeholder, so the item
                // still has a key and registered text.
                if (string.IsNullOrEmpty(sqlText))
                {
                    string str = "[Empty SQL]";
                    pi.key = AriesCRC32.hash(str);
                    AgentText.addSql(pi.key, str);
                    o.sql = str;
                }
                else
                {
                    // The raw-text hash only seeds the parser; the key is then replaced by the
                    // parsed hash so the registered text and the key match.
                    pi.key = AriesCRC32.hash(sqlText);
                    SQL s = SQLParser.parse(pi.key, sqlText);

                    bool hasOutputParameter;
                    // The output-parameter flag is kept on the item so AppendOutputParameterInfo
                    // can skip commands without output parameters.
                    pi.boundParameters = s.PrepareBoundParameters(cmd, out hasOutputParameter);
                    pi.HasOutputParameter = hasOutputParameter;
                    pi.IsStoredProcedure = cmd.CommandType == CommandType.StoredProcedure;

                    pi.key = s.ParsedSqlHash;
                    AgentText.addSql(pi.key, s.ParsedSql);
                    s.toInlineParameter(pi.inlineParameters);
                    s.toBoundParameter(pi.boundParameters, s.ParameterSymbol);
                    o.sql = s.ParsedSql;
                }

                // Mirrors the running query onto the object; queryEnd clears sql_hash and sqlCall
                // again once the command finishes.
                o.sqlCall = pi;
                o.sql_hash = pi.key;
                o.sql_start_time = pi.STime;
                o.inlineParameters = pi.inlineParameters;
                o.boundParameters = pi.boundParameters;
                o.pushProfile(pi);
                // Records the pushed item's index while the query runs; queryEnd resets it to -1.
                o.runningProfileNumberOrN1 = pi.pidx;

                return pi;
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// Closes the PiSql opened by queryStart, given the command, any exception thrown, the kind
        /// of execution and its return value.
        /// </summary>
        public static void queryEnd(Object objContext, Object cmdObject, Exception ex, QueryType queryType, Object returnValue)
        {
            PiSql pi = objContext as PiSql;
            if (pi == null)
            {
                return;
            }

            try
            {
                ActiveObject o = pi.activeObject;
                if (o == null)
                {
                    return;
                }

                // Only the bits under QueryMask choose the branch, so other flags in queryType do
                // not affect it; kinds without a case keep the SQL status.
                switch (queryType & QueryType.QueryMask)
                {
                    case QueryType.ExecuteNonQuery:
                    case QueryType.ExecuteScalar:
                        // Scalar and non-query calls are complete when they return, so output
                        // parameters can be read now.
                        o.status = ActiveObject.ACTIVE_STATUS_RUNNING;
                        AppendOutputParameterInfo(cmdObject, pi);
                        break;

                    case QueryType.ExecuteReader:
                        // A reader stays open after the call, so the object moves to result-set
                        // monitoring and tracking starts for the returned reader, keyed by that
                        // object.
                        o.status = ActiveObject.ACTIVE_STATUS_RSMON;
                        // Tracking is seeded only for a successful call that returned a reader;
                        // rsNextRead and rsCloseEnd do nothing for readers absent from Expando.
                        if (ex == null && returnValue != null)
                        {
                            Dictionary<ExpandoEnumKey, long> dict = new Dictionary<ExpandoEnumKey, long>();
                            dict[ExpandoEnumKey.SQL_RS_OPENTIME] = o.CurrentPointTime;
                            dict[ExpandoEnumKey.SQL_RS_FETCH_COUNT] = 0;
                            dict[ExpandoEnumKey.SQL_RS_EOF] = 0;
                            o.Expando[returnValue] = dict;
                        }
                        break;
                }

                // Elapsed time is measured from the STime set in queryStart, and the CPU excludes
                // the start delta kept in SCpu.
                pi.Time = o.CurrentPointTime - pi.STime;
                pi.Cpu = getDBThreadCpuTime(o.start_cpu, pi.SCpu);
                if (ex != null)
                {
                    string callStack = null;
                    try
                    {
                        // catchError is tried first; if it throws or returns null, the exception's
                        // own ToString text is reported instead.
                        callStack = ProfileAdapter.Method.catchError(ex);
                    }
                    catch (Exception e2)
                    {
                    }

                    if (callStack == null)
                    {
                        callStack = ex.ToString();
                    }
                    ActiveObjectErrorRaiser.profileExceptionEvent(o, ProfileException.DB_SQL_EXCEPTION_CRC, callStack, ConfValue.s_enable_sql_exception_event);
                }
                // Interlocked updates keep the per-object SQL totals consistent if other threads
                // touch the same counters.
                Interlocked.Increment(ref o.sql_count);
                Interlocked.Add(ref o.sql_time, pi.Time);
                o.sql_hash = 0;
                o.sqlCall = null;
                o.runningDataSourceName = null;
                // A threshold of 0 turns the stack capture off; with 500 and a query of 700, the
                // current call stack is added as a message.
                if (ConfValue.s_stacktrace_by_sqltime != 0 && ConfValue.s_stacktrace_by_sqltime <= pi.Time)
                {
                    ProfileMessageImpl.addMessage(o, ThreadMon.GetCurrentCallStack());
                }

                // With a minimum of 100 and a query of 40, the flag is true and is passed to
                // popProfile; a minimum of 0 never marks a query as under it.
                bool isSqlTimeUnderValue = (ConfValue.s_min_sql_time_to_collect != 0 && ConfValue.s_min_sql_time_to_collect > pi.Time);
                bool isSqlParameterTimeUnderValue = (ConfValue.s_min_sql_time_to_collect_parameter != 0 && ConfValue.s_min_sql_time_to_collect_parameter > pi.Time);
                // The parameter threshold is checked on its own, so parameters can be cleared from
                // a query that is still kept.
                if (isSqlParameterTimeUnderValue)
                {
                    pi.inlineParameters.Clear();
                    pi.boundParameters.Clear();
                }

                o.popProfile(pi, isSqlTimeUnderValue);
                o.runningProfileNumberOrN1 = -1;
            }
            catch (Exception e)
            {
            }
        }

        public static void AppendOutputParameterInfo(Object cmdObject, PiSql pi)
        {
            if (pi.HasOutputParameter)
            {
                IDbCommand command = cmdObject as IDbCommand;
                if (command != null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (IDbDataParameter parameter in command.Parameters)
                    {
                        if ((parameter.Direction & ParameterDirection.Output) == ParameterDirection.Output)
                        {
                            sb.Append(parameter.ParameterName + " == " + SQL.GetSqlParameterValue(parameter) + ",");
                        }
                    }
                    string log = sb.ToString().TrimEnd(',');
                    if (!string.IsNullOrEmpty(log))
                    {
                        ProfileMessageImpl.addMessage(pi.activeObject, "[OUTPUT-PARAMS] " + log);
                    }
                }
            }
        }


        /// <summary>
        /// These cache the private commandText and connectionString fields, looked up once from the
        /// first SqlXml object's type and reused for later calls; while a lookup fails, each call
        /// tries again and returns null.
        /// </summary>
        private static FieldInfo _microsoftDataSqlXmlFieldCommandText;
        private static FieldInfo _microsoftDataSqlXmlFieldConnectionString;

        /// <summary>
        /// Opens a PiSql item for a SqlXml command, reading its text and connection string by
        /// reflection, and returns it as the context for querySqlXmlEnd.
        /// </summary>
        public static Object querySqlXmlStart(ActiveObject o, Object sqlXmlObj)
        {
            try
            {
                if (!ConfValue.s_enable_sql_trace)
                {
                    return null;
                }
                if (o == null)
                {
                    return null;
                }
                if (o.ignore_db_trace)
                {
                    return null;
                }
                // When the object's status is already SQL, no second item is opened while one is
                // marked as running.
                if (o.status == ActiveObject.ACTIVE_STATUS_SQL)
                {
                    return null;
                }

                if (_microsoftDataSqlXmlFieldCommandText == null)
                {
                    FieldInfo info = sqlXmlObj.GetType().GetField("commandText", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (info != null)
                    {
                        _microsoftDataSqlXmlFieldCommandText = info;
                    }

                    if (_microsoftDataSqlXmlFieldCommandText == null)
                    {
                        return null;
                    }
                }

                if (_microsoftDataSqlXmlFieldConnectionString == null)
                {
                    FieldInfo info = sqlXmlObj.GetType().GetField("connectionString", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (info != null)
                    {
                        _microsoftDataSqlXmlFieldConnectionString = info;
                    }

                    if (_microsoftDataSqlXmlFieldConnectionString == null)
                    {
                        return null;
                    }
                }

                string cmdText = null;
                string connString = null;
                try
                {
                    cmdText = _microsoftDataSqlXmlFieldCommandText.GetValue(sqlXmlObj) as string;
                    connString = _microsoftDataSqlXmlFieldConnectionString.GetValue(sqlXmlObj) as string;
                }
                catch (Exception e)
                {
                    // A failure to read the fields is logged at debug level and the call goes
                    // untraced.
                    Logger.debug("SQL001", "SqlXML Exception: " + e.ToString());
                    return null;
                }

                o.status = ActiveObject.ACTIVE_STATUS_SQL;

                PiSql pi = new PiSql(o);
                pi.STime = o.CurrentPointTime;
                pi.SCpu = getDBThreadCpuTime(o.start_cpu);
                pi.executeMethod = 5;

                // The endpoint comes from parsing the connection string rather than from a live
                // connection, and it is tagged as a SqlXml call.
                OutgoingRemoteCallInfo orci = Interception.parseConnectionString(connString);
                if (orci != null)
                {
                    orci.remoteCallType = OutgoingRemoteCall.DB_SQLXML;
                    pi.outgoingRemoteCallInfo = orci;
                    if (orci.remoteIpPortOrNull != null)
                    {
                        pi.dataSourceOrConnectionName = orci.remoteIpPortOrNull.ipAddress;
                    }
                }

                if (string.IsNullOrEmpty(cmdText))
                {
                    string str = "[Empty SQL]";
                    pi.key = AriesCRC32.hash(str);
                    o.sql = str;
                    AgentText.addSql(pi.key, str);
                }
                else
                {
                    pi.key = AriesCRC32.hash(cmdText);
                    // Only inline parameters are taken from the parsed text; no bound parameters
                    // are prepared on this path.
                    SQL s = SQLParser.parse(pi.key, cmdText);
                    pi.key = s.ParsedSqlHash;
                    AgentText.addSql(pi.key, s.ParsedSql);
                    s.toInlineParameter(pi.inlineParameters);
                    o.sql = s.ParsedSql;
                }

                o.sqlCall = pi;
                o.sql_hash = pi.key;
                o.sql_start_time = pi.STime;
                o.inlineParameters = pi.inlineParameters;
                o.boundParameters = pi.boundParameters;
                // Unlike queryStart, runningProfileNumberOrN1 is not set here, and querySqlXmlEnd
                // does not reset it.
                o.pushProfile(pi);

                return pi;
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// Closes the item from querySqlXmlStart; the status always returns to running, since no
        /// reader is tracked on this path.
        /// </summary>
        public static void querySqlXmlEnd(Object objContext, Object a, Exception ex)
        {
            if (objContext == null)
            {
                return;
            }

            try
            {
                PiSql pi = objContext as PiSql;
                if (pi == null)
                {
                    return;
                }

                ActiveObject o = pi.activeObject;
                if (o == null)
                {
                    return;
                }

                o.status = ActiveObject.ACTIVE_STATUS_RUNNING;

                // CPU and time are computed the same way as in queryEnd, from the start values
                // kept on the item.
                pi.Cpu = getDBThreadCpuTime(o.start_cpu, pi.SCpu);
                pi.Time = o.CurrentPointTime - pi.STime;
                if (ex != null)
                {
                    string callStack = null;
                    try
                    {
                        callStack = ProfileAdapter.Method.catchError(ex);
                    }
                    catch (Exception e2)
                    {
                    }

                    if (callStack == null)
                    {
                        callStack = ex.ToString();
                    }
                    ActiveObjectErrorRaiser.profileExceptionEvent(o, ProfileException.DB_SQL_EXCEPTION_CRC, callStack, ConfValue.s_enable_sql_exception_event);
                }

                // Totals are updated with plain arithmetic here, and popProfile is called without
                // the minimum-time flag used in queryEnd.
                o.sql_count++;
                o.sql_time += pi.Time;
                o.sql_hash = 0;
                o.sqlCall = null;

                o.popProfile(pi);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Handles a reader being closed: if it is tracked and its end was not already processed,
        /// its fetch statistics are emitted now, so rows read before an early close are still
        /// recorded.
        /// </summary>
        public static void rsCloseEnd(ActiveObject o, object dataReader)
        {
            if (ConfValue.s_enable_sql_trace == false)
            {
                return;
            }

            try
            {
                if (o == null)
                {
                    return;
                }
                if (o.ignore_db_trace)
                {
                    return;
                }

                if (o.Expando.ContainsKey(dataReader) == true)
                {
                    if (o.Expando[dataReader][ExpandoEnumKey.SQL_RS_EOF] != 1)
                    {
                        ProcessEndOfDataReader(o, dataReader);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Resets a tracked reader for its next result set. A pending fetch item is emitted first
        /// if the end was not reached; then the EOF flag and the row count go to 0 and the open
        /// time restarts at the current point.
        /// </summary>
        public static void ClearResultSet(ActiveObject o, object dataReader)
        {
            try
            {
                // This hook does not check the trace settings or a null object; a null object
                // throws here and the exception is swallowed below.
                o.status = ActiveObject.ACTIVE_STATUS_RSMON;

                if (o.Expando.ContainsKey(dataReader) == true)
                {
                    if (o.Expando[dataReader].ContainsKey(ExpandoEnumKey.SQL_RS_EOF) == true)
                    {
                        if (o.Expando[dataReader][ExpandoEnumKey.SQL_RS_EOF] != 1)
                        {
                            ProcessEndOfDataReader(o, dataReader);
                            o.Expando[dataReader][ExpandoEnumKey.SQL_RS_EOF] = 0;
                        }
                        else
                        {
                            o.Expando[dataReader][ExpandoEnumKey.SQL_RS_EOF] = 0;
                        }
                    }
                    else
                    {
                        o.Expando[dataReader][ExpandoEnumKey.SQL_RS_EOF] = 0;
                    }

                    o.Expando[dataReader][ExpandoEnumKey.SQL_RS_FETCH_COUNT] = 0;
                    o.Expando[dataReader][ExpandoEnumKey.SQL_RS_OPENTIME] = o.CurrentPointTime;
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Ends tracking for one pass over a reader and may add a PiSqlFetch item. The EOF flag is
        /// set to 1 first, so rsCloseEnd and ClearResultSet do not emit the same rows again.
        /// </summary>
        public static void ProcessEndOfDataReader(ActiveObject o, Object dataReader)
        {
            // The status goes back to running even when the reader is not tracked.
            o.status = ActiveObject.ACTIVE_STATUS_RUNNING;

            if (o.Expando.ContainsKey(dataReader) == false)
            {
                return;
            }

            o.Expando[dataReader][ExpandoEnumKey.SQL_RS_EOF] = 1;

            // The row count is read and then reset to 0, so a second call for the same reader sees
            // no rows and returns early.
            int resultSetCount = (int)o.Expando[dataReader][ExpandoEnumKey.SQL_RS_FETCH_COUNT];
            o.Expando[dataReader][ExpandoEnumKey.SQL_RS_FETCH_COUNT] = 0;
            long stime = o.Expando[dataReader][ExpandoEnumKey.SQL_RS_OPENTIME];
            long time = o.CurrentPointTime - stime;

            // A pass with no rows, or one faster than the minimum fetch time, produces no item;
            // e.g. opened at 1000 and ended at 1250 gives 250, which a minimum of 300 drops.
            if (resultSetCount == 0)
            {
                return;
            }

            if (ConfValue.s_min_sql_fetch_time_to_collect != 0 && ConfValue.s_min_sql_fetch_time_to_collect > time)
            {
                return;
            }

            // The fetch item starts at the reader's open time, so its duration covers the whole
            // pass over the rows.
            PiSqlFetch pi = new PiSqlFetch(stime);
            pi.SCpu = getDBThreadCpuTime(o.start_cpu);
            pi.Time = time;
            pi.count = (int)resultSetCount;
            o.fetch_count += pi.count;
            o.fetch_time += pi.Time;

            o.addProfile(pi);
            // A warning event is raised when the number of rows in this pass exceeds the
            // configured count.
            if (pi.count > ConfValue.s_sql_fetch_warning_count)
            {
                ActiveObjectErrorRaiser.profileWarningEvent(o, Warning.DB_SQL_FETCH_COUNT_WARNING_CRC, null);
            }
        }

        /// <summary>
        /// Called after each reader Read. A call that threw is ignored; true counts one more row
        /// for a tracked reader; false means no more rows and finishes the pass.
        /// </summary>
        public static void rsNextRead(ActiveObject o, Object dataReader, Exception ex, bool returnValue)
        {
            if (ConfValue.s_enable_sql_trace == false)
            {
                return;
            }
            if (ex != null)
            {
                return;
            }

            try
            {
                if (o == null)
                {
                    return;
                }
                if (o.ignore_db_trace)
                {
                    return;
                }

                if (returnValue == true)
                {
                    if (o.Expando.ContainsKey(dataReader) == true)
                    {
                        o.Expando[dataReader][ExpandoEnumKey.SQL_RS_FETCH_COUNT]++;
                    }
                }
                else
                {
                    ProcessEndOfDataReader(o, dataReader);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Opens a PiDBMessage item for a connection Open, only when open/close messages are
        /// enabled and the connection is not already open.
        /// </summary>
        public static Object connOpenStart(ActiveObject o, object connection)
        {
            try
            {
                if (!ConfValue.s_enable_sql_trace)
                {
                    return null;
                }
                if (o == null)
                {
                    return null;
                }
                if (o.ignore_db_trace)
                {
                    return null;
                }
                if (!ConfValue.s_collect_db_open_close_message)
                {
                    return null;
                }

                IDbConnection conn = connection as IDbConnection;
                if (conn == null)
                {
                    return null;
                }
                if (conn.State == ConnectionState.Open)
                {
                    return null;
                }

                // The status is set to 50 as given; connOpenEnd sets it back to running once the
                // item is popped.
                o.status = 50;
                PiDBMessage pi = new PiDBMessage(o);
                // xtype 1 here and 2 in connCloseStart distinguish open items from close items.
                pi.xtype = 1;
                pi.STime = o.CurrentPointTime;
                pi.SCpu = getDBThreadCpuTime(o.start_cpu);
                // The connection is kept on the item so connOpenEnd can read its state and
                // connection string after the call.
                pi.DbConnection = conn;
                o.pushProfile(pi);
                return pi;
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// Closes the open item, records the connection in the message, and counts the connection
        /// only when it really ended up open.
        /// </summary>
        public static void connOpenEnd(Object objContext, Exception ex, Interception.ProcessConnectionTopologyInfo processTopologyInfo)
        {
            try
            {
                PiDBMessage pi = objContext as PiDBMessage;
                if (pi == null)
                {
                    return;
                }

                ActiveObject o = pi.activeObject;
                if (o == null)
                {
                    return;
                }

                if (ex != null)
                {
                    string callStack = (ex.ToString());
                    ActiveObjectErrorRaiser.profileExceptionEvent(o, ProfileException.DB_CONN_OPEN_EXCEPTION_CRC, callStack, ConfValue.s_enable_sql_exception_event);
                }

                IDbConnection conn = pi.DbConnection;
                if (conn == null)
                {
                    return;
                }
                // The reference is released once read, so the item does not keep the connection.
                pi.DbConnection = null;

                pi.Cpu = getDBThreadCpuTime(o.start_cpu, pi.SCpu);
                pi.Time = o.CurrentPointTime - pi.STime;
                // The message is the connection's hash code in hex followed by the connection
                // string with the password removed, e.g. a hash of 26 gives "0x1a, " then the
                // text.
                pi.message = string.Format("0x{0:x}, {1}", conn.GetHashCode(), conn.ConnectionString.RemovePassword());

                // The item is popped before the state check, so a failed open is still profiled,
                // while topology and the connection count are skipped.
                o.popProfile(pi);
                o.status = ActiveObject.ACTIVE_STATUS_RUNNING;

                if (conn.State != ConnectionState.Open)
                {
                    return;
                }

                if (ConfValue.s_topology_mode && processTopologyInfo != null)
                {
                    processTopologyInfo(o, conn);
                }

                o.IncrementConnection(ConnectionEnumKey.SQL);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Builds a close item only for a connection that is currently open. Unlike connOpenStart,
        /// it is not pushed; connCloseEnd adds it as a finished item.
        /// </summary>
        public static Object connCloseStart(ActiveObject o, object connection)
        {
            try
            {
                if (!ConfValue.s_enable_sql_trace)
                {
                    return null;
                }
                if (o == null)
                {
                    return null;
                }
                if (o.ignore_db_trace)
                {
                    return null;
                }
                if (!ConfValue.s_collect_db_open_close_message)
                {
                    return null;
                }

                IDbConnection conn = connection as IDbConnection;
                if (conn == null)
                {
                    return null;
                }
                if (conn.State != ConnectionState.Open)
                {
                    return null;
                }

                PiDBMessage pi = new PiDBMessage(o);
                pi.xtype = 2;
                pi.STime = o.CurrentPointTime;
                pi.SCpu = getDBThreadCpuTime(o.start_cpu);
                return pi;
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// Completes the close item only if the connection is now closed; otherwise it is dropped
        /// and the connection count is left unchanged.
        /// </summary>
        public static void connCloseEnd(Object objContext, Object connection)
        {
            try
            {
                PiDBMessage pi = objContext as PiDBMessage;
                if (pi == null)
                {
                    return;
                }

                ActiveObject o = pi.activeObject;
                if (o == null)
                {
                    return;
                }

                IDbConnection conn = connection as IDbConnection;
                if (conn == null)
                {
                    return;
                }
                if (conn.State != ConnectionState.Closed)
                {
                    return;
                }

                pi.Cpu = getDBThreadCpuTime(o.start_cpu, pi.SCpu);
                pi.Time = o.CurrentPointTime - pi.STime;
                // The message holds the connection's hash code in the same hex form as the open
                // message, so an open and its close can be matched.
                pi.message = string.Format("0x{0:x}", conn.GetHashCode());

                o.addProfile(pi);
                o.status = ActiveObject.ACTIVE_STATUS_RUNNING;

                o.DecrementConnection(ConnectionEnumKey.SQL);
            }
            catch (Exception e)
            {
            }
        }
    }
}
