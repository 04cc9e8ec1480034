/*
 * Writes a one-off plain-text diagnostic snapshot of the running agent into the configured
 * service-dump directory. A call to dump queues work on the scheduler, and work runs dumpAll.
 * dumpAll opens a uniquely named file and fills it section by section: base info, CPU, memory, the
 * active service list with call stacks, throughput, properties and environment variables. Each
 * section is isolated so that one failing section does not stop the others. The CPU figures come
 * from the static values that SystemCpu publishes, and the active list is built from the shared
 * ActiveObjectMeter.
 */
using aries.@extension;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using aries.Base;
using System.Threading;
using aries.runtime.tracer;
using aries.util;
using aries.core;
using aries.runtime.recorder;
using aries.control;
using aries.lang;
using aries.lang.profile;

namespace aries.runtime.handler
{
    /// <summary>
    /// Single shared instance, created in the static constructor and reached through Instance; the
    /// constructor is protected so callers go through Instance.
    /// </summary>
    public class ServiceDumpWorker
    {
        private readonly ActiveObjectMeter _activeMeter = ActiveObjectMeter.Instance;
        /// <summary>
        /// Shared by every dump so that two dumps taken within the same second still get different
        /// file names.
        /// </summary>
        private static int _dump_PostfixCount = 0;
        /// <summary>
        /// Caches the formatted IPv4 list after the first lookup; an empty value means it has not
        /// been built yet.
        /// </summary>
        private static string _ipList = string.Empty;

        protected ServiceDumpWorker()
        {
        }

        /// <summary>
        /// An exception during construction is only traced, so Instance stays null in that case.
        /// </summary>
        static ServiceDumpWorker()
        {
            try
            {
                _instance = new ServiceDumpWorker();
            }
            catch (Exception ex)
            {
                LogImpl.TraceOutput("ServiceDumpWorker cctor: " + ex.ToString());
            }
        }

        private static readonly ServiceDumpWorker _instance;
        public static ServiceDumpWorker Instance
        {
            get { return ServiceDumpWorker._instance; }
        }

        /// <summary>
        /// 덤프 작업을 스케줄러에 등록한다
        /// </summary>
        public void dump()
        {
            ScheduleEventHandler.Instance.addEvent(new ScheduleProcedure(this.work));
        }

        /// <summary>
        /// Runs on the scheduler thread; writeLog makes it log agent statistics and the resulting
        /// file path.
        /// </summary>
        protected void work()
        {
            dumpAll(writeLog: true);
        }

        /// <summary>
        /// Returns the full path of the written file, or null if the dump directory does not exist
        /// or the file cannot be written.
        /// </summary>
        private string dumpAll(bool writeLog = true)
        {
            // Runs one section writer and swallows its exception, so the remaining sections are
            // still written.
            void action(Action<StreamWriter> feature, StreamWriter arg)
            {
                try
                {
                    feature(arg);
                }
                catch
                {
                }
            }

            var now = DateTime.Now;

            var baseDir = AppConfig.ServiceDumpDir;

            // The directory is never created here; if it is absent, no dump is taken.
            if (!Directory.Exists(baseDir))
            {
                return null;
            }

            if (writeLog)
            {
                DumpAgentDiagnosticsData();
            }

            // Interlocked keeps the postfix unique even when two dumps run at the same time.
            var postfix = Interlocked.Increment(ref _dump_PostfixCount);

            // ':' in the agent name is replaced with '-' because ':' is not allowed in Windows
            // file names; the name is agent name, local timestamp and postfix, for example
            // service_dump_host-8080_{yyyyMMdd_HHmmss}_3.txt.
            string fileName = string.Format("service_dump_{0}_{1}_{2}.txt"
                , AppConfig.agent_name.Replace(':', '-')
                , now.ToString(@"yyyyMMdd_HHmmss")
                , postfix);

            string dumpFile = Path.Combine(baseDir, fileName);

            try
            {
                // FileMode.Create overwrites an existing file of the same name; FileShare.None
                // keeps other writers out while the dump is written.
                using (FileStream fs = new FileStream(dumpFile, FileMode.Create, FileAccess.Write, FileShare.None))
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    action(baseInfo, sw);

                    action(cpuInfo, sw);

                    action(memoryInfo, sw);

                    // Has its own try because throughputInfo needs both counts from StackTrace, so
                    // it is skipped if the active list fails.
                    try
                    {
                        int totalCount;
                        var stackCount = StackTrace(sw, out totalCount);

                        throughputInfo(stackCount, totalCount, sw);
                    }
                    catch
                    {
                    }

                    action(propertyInfo, sw);

                    action(systemEnvInfo, sw);

                    action(staticCollectionDump, sw);

                    if (writeLog)
                    {
                        Logger.info("COM006"
                            , "[" + System.Threading.Thread.CurrentThread.Name + "] Service dump generated. [" + dumpFile + "]", false);
                    }
                }

                return dumpFile;
            }
            catch (Exception e)
            {
                Logger.debug("COM006"
                    , "[" + System.Threading.Thread.CurrentThread.Name + "] " + e.ToString(), false);
            }

            return null;
        }

        private void DumpAgentDiagnosticsData()
        {
            NetworkCommand.LogStatistics();
            AgentText.LogStatistics();
        }

        private void staticCollectionDump(StreamWriter sw)
        {

        }

        /// <summary>
        /// Writes every variable as KEY=value, sorted as whole strings so that output order is
        /// stable between dumps.
        /// </summary>
        private void systemEnvInfo(StreamWriter sw)
        {
            sw.WriteLine("[System Environments]");

            List<string> entries = new List<string>();

            foreach (object key in EnvironmentIndirect.GetEnvironmentVariables())
            {
                entries.Add(key + "=" + EnvironmentIndirect.GetEnvironmentVariable(key as string));
            }

            entries.Sort();

            foreach (var entry in entries)
            {
                sw.WriteLine(entry);
            }

            sw.WriteLine();
            sw.Flush();
        }

        private void propertyInfo(StreamWriter sw)
        {
            sw.WriteLine("[Properties]");
            sw.WriteLine("CLR Version: " + EnvironmentIndirect.CurrentClrVersion);

            sw.WriteLine();
            sw.Flush();
        }

        /// <summary>
        /// The "(total: n)" suffix appears only when StackTrace stopped at the call-stack limit and
        /// set totalCount to a non-zero value.
        /// </summary>
        private void throughputInfo(int activeStackCount, int totalCount, StreamWriter sw)
        {
            var arrivalRate = AgentThroughtput.ArrivalRate;
            var serviceRate = AgentThroughtput.ServiceRate;

            sw.WriteLine("[Throughput]");
            sw.WriteLine("Active Service Count: " + activeStackCount + ((totalCount == 0) ? "" : ("(total: " + totalCount + ")")));
            sw.WriteLine("Current Arrival Rate(tps): " + arrivalRate.ToString("0.0"));
            sw.WriteLine("Current Service Rate(tps): " + serviceRate.ToString("0.0"));

            sw.WriteLine();
            sw.Flush();
        }

        /// <summary>
        /// Makes two passes. The first copies up to the configured limit of context ids and their
        /// point times into fixed arrays and sorts them by time. The second looks up each id again
        /// and writes its summary and call stack. An object that has finished in between returns
        /// null and is skipped, so the returned count can be lower than the number collected.
        /// </summary>
        private int StackTrace(StreamWriter sw, out int totalCount)
        {
            sw.WriteLine("[Current Active List]");

            var stackCount = 0;
            var enumAO = _activeMeter.elements();

            int[] cHash = new int[500];
            long[] cTime = new long[500];
            int cHashIndex = 0;

            totalCount = 0;

            while (enumAO.MoveNext())
            {
                // When the limit is reached, the meter's full active count is reported as
                // totalCount; otherwise totalCount stays 0.
                if (cHashIndex >= ConfValue.s_service_dump_callstack_limit)
                {
                    totalCount = _activeMeter.getActiveObjectCount();
                    break;
                }
                var ao = enumAO.Current as ActiveObject;
                if (ao != null)
                {
                    long pointTime = ao.CurrentPointTime;
                    // Negative point times are clamped to 0 so that they sort and print as zero
                    // elapsed time.
                    if (pointTime < 0L)
                    {
                        pointTime = 0L;
                    }

                    cTime[cHashIndex] = pointTime;
                    cHash[cHashIndex] = ao.ContextId;
                    cHashIndex ++;

                }
            }

            // Reorders cHash in step with the times in cTime; only the first cHashIndex entries
            // are used.
            SortUtil.sort_with_key(cHash, cTime, cHashIndex, false);

            var formatter = new StringBuilder();
            for (var i = 0; i < cHashIndex; i++)
            {
                var ao = _activeMeter.get(cHash[i]);
                if(ao != null)
                {
                    var pointTime = ao.CurrentPointTime;
                    if (pointTime < 0L)
                    {
                        pointTime = 0L;
                    }

                    string sql = null;
                    string parm = null;

                    // SQL and parameters are filled in only while the service is running a DB
                    // query or reading results; in every other status, both stay null and print as
                    // empty fields.
                    switch (ao.status)
                    {
                        case ActiveObjectStatus.PROFILER_DB_QUERY:
                        case ActiveObjectStatus.PROFILER_DATA_READING:
                            {
                                if (ao.sql != null)
                                {
                                    // Newlines are flattened so that each summary stays on one
                                    // line.
                                    sql = ao.sql.Replace("\n", " ");

                                    if (ao.boundParameters != null)
                                    {
                                        // The StringBuilder is reused for each object, so it is
                                        // cleared before each use.
                                        formatter.Remove(0, formatter.Length);
                                        // With bound parameters the text looks like "{ param1 :
                                        // a,b, param2 : id:3,name:'x' }".
                                        formatter.Append("{ param1 : ");
                                        // The bound branch treats missing inlineParameters as an
                                        // empty list.
                                        for (int j = 0, len = ao.inlineParameters != null ? ao.inlineParameters.Count : 0; j < len; j++)
                                        {
                                            formatter.Append(formatParameter(ao.inlineParameters[j]));
                                            if (j < len - 1)
                                                formatter.Append(",");
                                        }
                                        formatter.Append(", param2 : ");
                                        for (int j = 0, len = ao.boundParameters.Count; j < len; j++)
                                        {
                                            formatter.Append(formatParameter(ao.boundParameters[j]));
                                            if (j < len - 1)
                                                formatter.Append(",");
                                        }
                                        formatter.Append(" }");

                                        parm = formatter.ToString();
                                    }
                                    else if (ao.inlineParameters != null)
                                    {
                                        // Without bound parameters, only the inline values are
                                        // written, for example "{ a,b }".
                                        formatter.Remove(0, formatter.Length);
                                        formatter.Append("{ ");
                                        for (int j = 0, len = ao.inlineParameters.Count; j < len; j++)
                                        {
                                            formatter.Append(formatParameter(ao.inlineParameters[j]));
                                            if (j < len - 1)
                                                formatter.Append(",");
                                        }
                                        formatter.Append(" }");

                                        parm = formatter.ToString();
                                    }
                                }
                                break;
                            }
                    }

                    sw.WriteLine(summary(ao, pointTime, sql, parm));

                    var stackTrace = ThreadDumper.Instance.GetInstantCallStack(ao.Thread);
                    sw.WriteLine(stackTrace);
                    sw.WriteLine();

                    stackCount++;
                }
            }

            sw.WriteLine();
            sw.Flush();

            return stackCount;
        }

        private string formatParameter(InlineParameter parameter)
        {
            return parameter != null ? parameter.value : "";
        }

        /// <summary>
        /// String-typed values are quoted, for example name:'x'; other types print as key:value. A
        /// null parameter prints as an empty string.
        /// </summary>
        private string formatParameter(BoundParameter parameter)
        {
            if (parameter != null)
            {
                if (parameter.type == BoundParameterTypeDef.STRING)
                    return parameter.key + ":'" + parameter.value + "'";
                else
                    return parameter.key + ":" + parameter.value;
            }

            return "";
        }

        /// <summary>
        /// Builds one colon-separated line starting with "D:". Empty fields are still separated, so
        /// each field keeps its position: ip, start time, elapsed, status name, service, query
        /// string, SQL count, fetch count, SQL, parameters, hex transaction id, thread name.
        /// </summary>
        private string summary(ActiveObject o, long elapsed, string sql, string sqlparm)
        {
            StringBuilder sb = new StringBuilder(255);

            sb.Append("D:").Append(ByteToIpAddress(o.ipaddr));
            sb.Append(":").Append(DateUtil.GetCurrentUtcTimeText(o.start_time));
            sb.Append(":").Append(elapsed);
            sb.Append(":").Append(ActiveServiceStatusCodeDef.getName(o.status));
            sb.Append(":").Append(o.ServiceName);
            sb.Append(":").Append(o.http_query ?? "");
            sb.Append(":").Append((o.sql_count > 0) ? (o.sql_count.ToString() + " sql") : "");
            sb.Append(":").Append((o.fetch_count > 0) ? (o.fetch_count.ToString() + " fchtd") : "");
            sb.Append(":").Append(sql ?? "");
            sb.Append(":").Append(sqlparm ?? "");
            sb.Append(":").Append(o.TxID.ToString("x"));
            sb.Append(":").Append(o.Thread != null ? o.Thread.Name : "");


            return sb.ToString();
        }

        /// <summary>
        /// Four bytes become dotted decimal, for example {10,0,0,1} gives 10.0.0.1. Sixteen bytes
        /// become two-digit hex pairs joined by ':'. Any other length gives "(ip invalid)".
        /// </summary>
        private string ByteToIpAddress(byte[] ipaddr)
        {
            if (ipaddr == null)
                return "(ip null)";

            if (ipaddr.Length == 4)
            {
                return string.Format("{0}.{1}.{2}.{3}"
                        , ipaddr[0] 
                        , ipaddr[1] 
                        , ipaddr[2]
                        , ipaddr[3]);
            }
            else if (ipaddr.Length == 16)
            {
                return string.Format("{0,2:x2}{1,2:x2}:{2,2:x2}{3:x2}:{4:x2}{5:x2}:{6:x2}{7:x2}:{8:x2}{9:x2}:{10:x2}{11:x2}:{12:x2}{13:x2}:{14:x2}{15:x2}:"
                        , ipaddr[0] 
                        , ipaddr[1] 
                        , ipaddr[2]
                        , ipaddr[3]
                        , ipaddr[4]
                        , ipaddr[5]
                        , ipaddr[6]
                        , ipaddr[7]
                        , ipaddr[8]
                        , ipaddr[9] 
                        , ipaddr[10]
                        , ipaddr[11]
                        , ipaddr[12]
                        , ipaddr[13]
                        , ipaddr[14]
                        , ipaddr[15]);
            }

            return "(ip invalid)";
        }

        private void memoryInfo(StreamWriter sw)
        {
            var sysMemTotal = SysMem.SysmemPhysicalMemory;
            var sysMemUsed = SysMem.SysmemPhysicalMemoryUsed;
            // Free memory is derived as total minus used, not read separately.
            var sysMemFree = sysMemTotal - sysMemUsed;

            sw.WriteLine("[Memory]");
            sw.Write("System Memory (MB) total: " + sysMemTotal.ToString("0.0"));
            sw.Write(", used: " + sysMemUsed.ToString("0.0"));
            sw.WriteLine(", free: " + sysMemFree.ToString("0.0"));

            var processPrivate = HeapUsage.HeapTotal;
            var processHeap = HeapUsage.HeapUsed;
            sw.Write("Process Memory(MB) private: " + processPrivate.ToString("0.0"));
            sw.WriteLine(", heap: " + processHeap.ToString("0.0"));

            sw.WriteLine();
            sw.Flush();
        }

        private void cpuInfo(StreamWriter sw)
        {
            sw.WriteLine("[CPU]");
            // detail is the array SystemCpu stored before dividing its entries by 100, so here
            // indexes 2 and 3 hold fractions and are scaled back to percent.
            sw.Write("System CPU(%): " + SystemCpu.SysCpu.ToString("0#.#0") + "%");
            var detail = SystemCpu.SysCpuDetail;
            if (detail != null)
            {
                sw.Write(" (user: ");
                sw.Write((detail[2] * 100).ToString("#0.0") + "%");
                sw.Write(", system: ");
                sw.Write((detail[3] * 100).ToString("#0.0") + "%");
                sw.Write(", idle: ");
                // Idle is the remainder after user and system; for example 0.25 and 0.10 give
                // 65.0%.
                var idle = (1f - (detail[2] + detail[3])) * 100;
                sw.WriteLine(idle.ToString("#0.0") + "%)");
            }

            sw.WriteLine("Process CPU(%): " + SystemCpu.ProcCpu.ToString("#0.0"));

            sw.WriteLine();
            sw.Flush();
        }

        private void baseInfo(StreamWriter sw)
        {
            sw.WriteLine("Dump Time: " + DateTime.Now.ToString());
            sw.WriteLine("Host Name: " + EnvironmentIndirect.MachineName);
            sw.WriteLine("IP Address: " + GetIPAddressList());
            sw.WriteLine("Process Id: " + InterceptionIndirect.ProcessId);
            sw.WriteLine("OS Version: " + EnvironmentIndirect.OSVersion);
            sw.WriteLine();
            sw.Flush();
        }

        private string GetIPAddressList()
        {
            if (String.IsNullOrEmpty(ServiceDumpWorker._ipList))
            {
                var hostEntry = IPHostEntryExtension.GetInetAddress(System.Net.Sockets.AddressFamily.InterNetwork);

                StringBuilder sb = new StringBuilder();
                sb.Append("(");
                foreach (var address in hostEntry)
                {
                    sb.Append(address.ToString() + ",");
                }

                ServiceDumpWorker._ipList = sb.ToString().TrimEnd(',') + ")";
            }

            return ServiceDumpWorker._ipList;
        }
    }
}
