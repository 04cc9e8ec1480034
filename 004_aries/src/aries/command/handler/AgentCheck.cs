/*
 * Answers two agent queries: env gathers environment, process, runtime, data-provider, CPU, memory
 * and thread-pool facts into a table and writes it to the result stream, and jar finds the loaded
 * assembly that defines a requested class and writes that assembly's location. env turns each fact
 * into a three-column row of key, category and value through the AddRow overloads, in the order
 * the calls appear. The two methods share no state, and each writes only to the stream it is
 * handed.
 */
using aries.core;
using aries.Base;
using aries.control;
using aries.extension;
using aries.lang;
using aries.net;
using aries.runtime.recorder;
using aries.runtime.tracer;
using aries.runtime.tracer.adapter;
using aries.runtime.tracer.service;
using aries.tracer;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;

namespace aries.command.handler
{
    public class AgentCheck
    {
        /// <summary>
        /// The packet is not read. The table reaches resultStream only at the writeBytes call near
        /// the end, so an exception anywhere before that is only logged and leaves the stream as it
        /// was.
        /// </summary>
        public void env(MemoryStream resultStream, InputPacketData packet)
        {
            try
            {
                Logger.debug("COM016", "Query-IN: " + DateTime.Now.ToString(), false);
                // The columns are named by EnvFields.names, and AddRow appends key, category,
                // value in that order, so each row must match the column order those names define.
                StreamTABLE properties = new StreamTABLE(EnvFields.names);

                //
                // EnvironmentVariables
                //
                ICollection keys = EnvironmentIndirect.GetEnvironmentVariables();

                // order by names
                SortedDictionary<String, String> sortDic = new SortedDictionary<string, string>();
                foreach (string key in keys)
                {
                    String value = (String)EnvironmentIndirect.GetEnvironmentVariable(key);
                    sortDic[key] = value;
                }

                // Each sorted name becomes one row in the "system" category, ahead of every "etc"
                // and ".NET" row.
                foreach (string key in sortDic.Keys)
                {
                    String value = (String)EnvironmentIndirect.GetEnvironmentVariable(key);
                    AddRow(properties, "system", key, value);
                }

                // One variable is reused for every provider lookup below, so anything that depends
                // on a lookup must be captured before the next call overwrites it.
                string moduleVersion;

                AddRow(properties, "etc", "container.id", InterceptionIndirect.ContainerId);
                AddRow(properties, "etc", "k8s.pod.id", InterceptionIndirect.K8sPodUid);
                AddRow(properties, "etc", "k8s.container.name", InterceptionIndirect.K8sContainerName);

                AddRow(properties, "etc", "process.current.address", NetManager.LocalAddress);
                AddRow(properties, "etc", "process.current.directory", Environment.CurrentDirectory);
                AddRow(properties, "etc", "process.base.directory", ApplicationConfiguration.SitePath);
                // A 4-byte pointer means a 32-bit process, and any other size is reported as
                // "64bit".
                AddRow(properties, "etc", "process.platform", 4 == IntPtr.Size ? "32bit" : "64bit");
                AddRow(properties, ".NET", "clr.appdomain.id", AppDomain.CurrentDomain.Id.ToString());
                AddRow(properties, ".NET", "clr.appdomain.list", PerformanceRecorderManager.GetAppDomainList());
                AddRow(properties, ".NET", "clr.appdomain.name", AppDomain.CurrentDomain.FriendlyName);
                AddRow(properties, ".NET", "clr.io.tmpdir", Path.GetTempPath());
                AddRow(properties, ".NET", "clr.home", ApplicationConfiguration.GetNetFrameworkDirectory());
                AddRow(properties, ".NET", "clr.vm.version", EnvironmentIndirect.CurrentClrVersion);

                // Each provider row shows the version GetModuleVersion returns, or "None" when
                // that is null or empty.
                moduleVersion = ProcessExtension.GetModuleVersion("Oracle.DataAccess");
                AddRow(properties, ".NET", "DataProvider: Oracle.DataAccess", String.IsNullOrEmpty(moduleVersion) ? "None" : moduleVersion);

                moduleVersion = ProcessExtension.GetModuleVersion("Oracle.ManagedDataAccess");
                AddRow(properties, ".NET", "DataProvider: Oracle.ManagedDataAccess", String.IsNullOrEmpty(moduleVersion) ? "None" : moduleVersion);
                // This is taken right after the Oracle.ManagedDataAccess lookup because the next
                // line overwrites moduleVersion. It decides whether the pool rows further down are
                // added.
                bool hasOracleManaged = !String.IsNullOrEmpty(moduleVersion);

                moduleVersion = ProcessExtension.GetModuleVersion("Microsoft.Data.SqlClient");
                AddRow(properties, ".NET", "DataProvider: Microsoft.Data.SqlClient", String.IsNullOrEmpty(moduleVersion) ? "None" : moduleVersion);

                moduleVersion = ProcessExtension.GetModuleVersion("Npgsql");
                AddRow(properties, ".NET", "DataProvider: Npgsql", String.IsNullOrEmpty(moduleVersion) ? "None" : moduleVersion);

                moduleVersion = ProcessExtension.GetModuleVersion("Microsoft.Data.SqlXml");
                AddRow(properties, ".NET", "DataProvider: SqlXml", String.IsNullOrEmpty(moduleVersion) ? "None" : moduleVersion);

                moduleVersion = ProcessExtension.GetModuleVersion("IBM.Data.DB2");
                AddRow(properties, ".NET", "DataProvider: DB2", String.IsNullOrEmpty(moduleVersion) ? "None" : moduleVersion);

                moduleVersion = ProcessExtension.GetModuleVersion("SAPNCO");
                AddRow(properties, ".NET", "DataProvider: SAP", String.IsNullOrEmpty(moduleVersion) ? "None" : moduleVersion);

                moduleVersion = ProcessExtension.GetModuleVersion("Sybase.AdoNet35.AseClient");
                AddRow(properties, ".NET", "DataProvider: SybaseAseClient", String.IsNullOrEmpty(moduleVersion) ? "None" : moduleVersion);

                moduleVersion = ProcessExtension.GetModuleVersion("InterSystems.Data.CacheClient");
                AddRow(properties, ".NET", "DataProvider: InterSystems/Cache", String.IsNullOrEmpty(moduleVersion) ? "None" : moduleVersion);

                AddRow(properties, ".NET", "endian", BitConverter.IsLittleEndian ? "LittleEndian" : "BigEndian");
                AddRow(properties, ".NET", "aries.current.directory", ApplicationConfiguration.ApplicationPath);
                AddRow(properties, ".NET", "aries.instance.id", AppConfig.InstanceId.ToString());
                AddRow(properties, ".NET", "aries.version", NetManager.VersionText);

                // The config path row is added only off Windows, and the debugger row below only
                // on Windows, so the set of keys differs by platform.
                if (!ProfilerInterop.IsWindowsPlatform)
                {
                    AddRow(properties, ".NET", "aries.conf.path", AppConfig.AriesConfig);
                }
                AddRow(properties, ".NET", "os.name", Environment.OSVersion.ToString());

                AddRow(properties, ".NET", "path.separator", Path.DirectorySeparatorChar.ToString());

                AddRow(properties, ".NET", "process.id", InterceptionIndirect.ProcessId.ToString());
                AddRow(properties, ".NET", "process.name", InterceptionIndirect.ProcessName);

                if (ProfilerInterop.IsWindowsPlatform)
                {
                    AddRow(properties, ".NET", "process.debugger.attached", SafeNativeMethod.IsDebuggerPresent().ToString());
                }

                if (hasOracleManaged)
                {
                    int poolCount;
                    int connectionCount;
                    // When GetPoolInfo returns false, both counts are reported as -1, which keeps
                    // a failed query apart from an empty pool reporting 0.
                    if (!OracleManagedHelper.GetPoolInfo(out poolCount, out connectionCount))
                    {
                        poolCount = -1;
                        connectionCount = -1;
                    }
                    AddRow(properties, ".NET", "oracle.managed.pool.count", poolCount);
                    AddRow(properties, ".NET", "oracle.managed.connection.count", connectionCount);
                }

                CpuInfo.GetCoreCount(out int cpuCount, out int coreCount, out int processorCount);
                AddRow(properties, ".NET", "system.logical.threadcount", processorCount.ToString());
                AddRow(properties, ".NET", "system.physical.corecount", coreCount.ToString());
                // The CPU count is shown as at least 1; for example, a cpuCount of 0 is reported
                // as "1".
                AddRow(properties, ".NET", "system.physical.cpucount", Math.Max(cpuCount, 1).ToString());
                AddRow(properties, ".NET", "system.physical.memory", SysMem.SysmemPhysicalMemory.ToString() + "MB");


                // Used threads are derived as max minus available. For example, 32767 max workers
                // with 32760 available reports 7 used, and the same is done for completion-port
                // threads.
                ThreadPool.GetMaxThreads(out int maxWorkerThreads, out int maxCompletionPortThreads);
                ThreadPool.GetAvailableThreads(out int availableWorkerThreads, out int availableCompletionPortThreads);
                ThreadPool.GetMinThreads(out int minWorkerThreads, out int minCompletionPortThreads);
                AddRow(properties, ".NET", "service.point.limit.defaultconnection", ServicePointManager.DefaultConnectionLimit.ToString());
                AddRow(properties, ".NET", "service.point.limit.maxservicepoints", ServicePointManager.MaxServicePoints.ToString());
                AddRow(properties, ".NET", "service.point.limit.persistentconnection", ServicePointManager.DefaultPersistentConnectionLimit.ToString());
                AddRow(properties, ".NET", "threadpool.used.completionportthreads", (maxCompletionPortThreads - availableCompletionPortThreads).ToString());
                AddRow(properties, ".NET", "threadpool.used.workerthreads", (maxWorkerThreads - availableWorkerThreads).ToString());
                AddRow(properties, ".NET", "threadpool.max.completionportthreads", maxCompletionPortThreads.ToString());
                AddRow(properties, ".NET", "threadpool.max.workerthreads", maxWorkerThreads.ToString());
                AddRow(properties, ".NET", "threadpool.min.completionportthreads", minCompletionPortThreads.ToString());
                AddRow(properties, ".NET", "threadpool.min.workerthreads", minWorkerThreads.ToString());
                AddRow(properties, ".NET", "user.dir", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                AddRow(properties, ".NET", "user.home", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                AddRow(properties, ".NET", "user.language", CultureInfo.CurrentCulture.ToString());

                properties.writeBytes(resultStream);
                Logger.debug("COM016", "Query-OUT: " + DateTime.Now.ToString(), false);
            }
            catch (Exception e)
            {
                Logger.error("COM016", e.ToString(), false);
            }
        }

        /// <summary>
        /// Converts the int with ToString and delegates to the string overload, so both overloads
        /// produce the same cell layout.
        /// </summary>
        private void AddRow(StreamTABLE prop, String category, String key, int value)
        {
            AddRow(prop, category, key, value.ToString());
        }

        /// <summary>
        /// Key and category go in as tiny strings and the value as a regular string, with the
        /// boolean flags passed through exactly as given here.
        /// </summary>
        private void AddRow(StreamTABLE prop, String category, String key, String value)
        {
            prop.AppendTinyString(key, false);
            prop.AppendTinyString(category, false);
            prop.AppendString(value, true);
        }


        /// <summary>
        /// jar reads a TMAP from the packet and uses its "class" entry. A missing or empty name
        /// returns without writing anything, and a packet that is not a TMAP throws out of this
        /// method, because the cast is outside any try.
        /// </summary>
        public void jar(MemoryStream resultStream, InputPacketData packet)
        {
            TMAP reqMap = (TMAP)TYPE.next(packet.GetReadStream());

            string className = reqMap.stringValue("class");
            if (string.IsNullOrEmpty(className))
            {
                return;
            }

            // Assemblies are searched in the order GetAssemblies returns them. The first one whose
            // GetType finds the name wins and its Location is written; if none matches, nothing is
            // written. GetType needs the full, case-sensitive type name.
            Assembly[] asmList = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly asm in asmList)
            {
                // An exception from one assembly is logged and the search moves on to the next.
                try
                {
                    if (asm.GetType(className) != null)
                    {
                        resultStream.WriteString(asm.Location, false);
                        break;
                    }
                }
                catch (Exception e)
                {
                    Logger.error("COM016", e.ToString(), false);
                }
            }
        }
    }
}
