/*
 * Answers two agent query commands. env gathers environment variables and process, CLR,
 * data-provider, CPU, memory and thread-pool facts into a three-column table and writes it to the
 * caller's stream. jar finds which loaded assembly defines a requested type name and writes that
 * assembly's location. Every env row goes through the AddRow overloads, which append key, then
 * category, then value, so each row fills the table's columns in that order. env ignores its
 * packet, and any exception inside it is logged; the table is written only at the end, so an early
 * failure writes no table.
 */
using System;
using System.Threading;
using System.IO;
using System.Net;
using System.Reflection;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using System.Security;

using aries;
using aries.lang;
using aries.net;
using aries.control;
using aries.@extension;
using aries.core;
using System.Security.Principal;
using aries.runtime;

namespace aries.command.handler
{
    public class AgentCheck
    {
        /// <summary>
        /// Builds the table in a fixed order: sorted environment variables, then "etc" host and
        /// container facts, then ".NET" runtime, provider, CPU, memory and thread-pool rows.
        /// </summary>
        [SecuritySafeCritical]
		public void env(MemoryStream resultStream, InputPacketData packet)
        {
            try
            {
				Base.Logger.debug("COM016", "Query-IN: " + DateTime.Now.ToString(), false);

                // The column layout comes from EnvFields.names, and each AddRow call supplies one
                // row in that layout.
                StreamTABLE prop = new StreamTABLE(EnvFields.names);

				// Variable names are copied into a SortedDictionary so that the rows come out
				// ordered by the default string comparer, not in the order the environment returns
				// them.
				ICollection sortedKeys = aries.@extension.EnvironmentIndirect.GetEnvironmentVariables();
                var sortedDict = new SortedDictionary<string, string>();

				foreach (string key in sortedKeys)
                {
                    string val = EnvironmentIndirect.GetEnvironmentVariable(key);
                    sortedDict[key] = val;
                }

				// Each value is read again at this point, so the row holds the value at emit time
				// rather than the one stored in sortedDict.
				foreach(var key in sortedDict.Keys)
                {
                    string val = EnvironmentIndirect.GetEnvironmentVariable(key);
					this.AddRow(prop, "system", key, val);
                }

				this.AddRow(prop, "etc", "container.id", InterceptionIndirect.ContainerId);
				this.AddRow(prop, "etc", "k8s.pod.id", InterceptionIndirect.K8sPodUid);
				this.AddRow(prop, "etc", "k8s.container.name", InterceptionIndirect.K8sContainerName);
				this.AddRow(prop, "etc", "process.current.address", NetManager.LocalAddress);
				this.AddRow(prop, "etc", "process.current.directory", Environment.CurrentDirectory);
				this.AddRow(prop, "etc", "process.base.directory", ApplicationConfiguration.SitePath);
				// A 4-byte pointer means a 32-bit process; any other size is reported as 64bit.
				this.AddRow(prop, "etc", "process.platform", IntPtr.Size == 4 ? "32bit" : "64bit");

				this.AddRow(prop, ".NET", "clr.appdomain.id", AppDomain.CurrentDomain.Id.ToString());
				this.AddRow(prop, ".NET", "clr.appdomain.list", runtime.recorder.PerformanceRecorderManager.GetAppDomainList());
				this.AddRow(prop, ".NET", "clr.appdomain.name", AppDomain.CurrentDomain.FriendlyName);
				// The LoaderOptimization enum goes through the int overload, so the row holds its
				// numeric value rather than its name.
				this.AddRow(prop, ".NET", "clr.appdomain.mode", (int)AppDomain.CurrentDomain.SetupInformation.LoaderOptimization);
				this.AddRow(prop, ".NET", "clr.io.tmpdir", Path.GetTempPath());
				this.AddRow(prop, ".NET", "clr.home", ApplicationConfiguration.GetNetFrameworkDirectory());
				this.AddRow(prop, ".NET", "clr.vm.version", EnvironmentIndirect.CurrentClrVersion);

				// HostingEnvironment is used only for the site name; any exception here is
				// swallowed and the row is left out, as it also is when the name is null or empty.
				try
				{
                    string siteName = System.Web.Hosting.HostingEnvironment.SiteName;
					if(!string.IsNullOrEmpty(siteName))
					{
						this.AddRow(prop, ".NET", "clr.site.name", siteName);
					}
				}
				catch
				{
				}

				// Each provider below is probed by module name, and a null or empty version is
				// reported as "None".
				bool oracleDataExists = false;
				
                string moduleName = "Oracle.DataAccess";
                string version = ProcessExtension.GetModuleVersion(moduleName);
                this.AddRow(prop, ".NET", "DataProvider: Oracle.DataAccess", string.IsNullOrEmpty(version) ? "None" : version);

                moduleName = "Oracle.ManagedDataAccess";
                version = ProcessExtension.GetModuleVersion(moduleName);
                this.AddRow(prop, ".NET", "DataProvider: Oracle.ManagedDataAccess", string.IsNullOrEmpty(version) ? "None" : version);
				// Set only from the managed provider's probe, so a process with only
				// Oracle.DataAccess loaded gets false and no pool rows.
				oracleDataExists = !string.IsNullOrEmpty(version);
				
                moduleName = "Microsoft.Data.SqlClient";
                version = ProcessExtension.GetModuleVersion(moduleName);
                this.AddRow(prop, ".NET", "DataProvider: Microsoft.Data.SqlClient", string.IsNullOrEmpty(version) ? "None" : version);

                moduleName = "Npgsql";
                version = ProcessExtension.GetModuleVersion(moduleName);
                this.AddRow(prop, ".NET", "DataProvider: Npgsql", string.IsNullOrEmpty(version) ? "None" : version);

				moduleName = "Microsoft.Data.SqlXml";
                version = ProcessExtension.GetModuleVersion(moduleName);
                this.AddRow(prop, ".NET", "DataProvider: SqlXml", string.IsNullOrEmpty(version) ? "None" : version);

                moduleName = "IBM.Data.DB2";
                version = ProcessExtension.GetModuleVersion(moduleName);
                this.AddRow(prop, ".NET", "DataProvider: DB2", string.IsNullOrEmpty(version) ? "None" : version);

                moduleName = "SAPNCO";
                version = ProcessExtension.GetModuleVersion(moduleName);
                this.AddRow(prop, ".NET", "DataProvider: SAP", string.IsNullOrEmpty(version) ? "None" : version);

                moduleName = "Sybase.AdoNet4.AseClient";
                version = ProcessExtension.GetModuleVersion(moduleName);
                this.AddRow(prop, ".NET", "DataProvider: SybaseAseClient", string.IsNullOrEmpty(version) ? "None" : version);

                moduleName = "InterSystems.Data.CacheClient";
                version = ProcessExtension.GetModuleVersion(moduleName);
                this.AddRow(prop, ".NET", "DataProvider: InterSystems/Cache", string.IsNullOrEmpty(version) ? "None" : version);

				this.AddRow(prop, ".NET", "endian", BitConverter.IsLittleEndian ? "LittleEndian" : "BigEndian");
                this.AddRow(prop, ".NET", "aries.current.directory", ApplicationConfiguration.ApplicationPath);
				this.AddRow(prop, ".NET", "aries.instance.id", AppConfig.InstanceId.ToString());
				this.AddRow(prop, ".NET", "aries.version", NetManager.VersionText);
                if (!ProfilerInterop.IsWindowsPlatform)
                {
					this.AddRow(prop, ".NET", "aries.conf.path", AppConfig.AriesConfig);
                }
                this.AddRow(prop, ".NET", "os.name", Environment.OSVersion.ToString());
				this.AddRow(prop, ".NET", "path.separator", Path.DirectorySeparatorChar.ToString());

                this.AddRow(prop, ".NET", "process.id", InterceptionIndirect.ProcessId.ToString());
                this.AddRow(prop, ".NET", "process.name", InterceptionIndirect.ProcessName);
                this.AddRow(prop, ".NET", "process.debugger.attached", SafeNativeMethod.IsDebuggerPresent().ToString());

				// When GetPoolInfo returns false both counts are reported as -1, which separates a
				// failed query from real zero counts.
				if(oracleDataExists) 
				{
					int g_Pools;
					int g_Connections;

					if (!OracleManagedHelper.GetPoolInfo(out g_Pools, out g_Connections)) 
					{
						g_Pools = -1;
						g_Connections = -1;
					}
					
					this.AddRow(prop, ".NET", "oracle.managed.pool.count", g_Pools);
                	this.AddRow(prop, ".NET", "oracle.managed.connection.count", g_Connections);
				}

                int totalProcessorCount;
                int totalCoreCount;
                int totalHwThread;
                CpuInfo.GetCoreCount(out totalProcessorCount,out totalCoreCount,out totalHwThread);
                this.AddRow(prop, ".NET", "system.logical.threadcount", totalHwThread.ToString());
                this.AddRow(prop, ".NET", "system.physical.corecount", totalCoreCount.ToString());
                // The processor count is raised to at least 1, so a reported 0 is shown as "1".
                this.AddRow(prop, ".NET", "system.physical.cpucount", Math.Max(totalProcessorCount, 1).ToString());
                this.AddRow(prop, ".NET", "system.physical.memory", runtime.recorder.SysMem.SysmemPhysicalMemory.ToString() + "MB");

                // Used thread counts are max minus available: with max 1000 workers and 993
                // available, 7 are reported as used.
                int max_worker, min_worker, max_io, min_io;
                int available_worker, available_io;
                ThreadPool.GetMaxThreads(out max_worker, out max_io);
                ThreadPool.GetAvailableThreads(out available_worker, out available_io);
                ThreadPool.GetMinThreads(out min_worker, out min_io);
                this.AddRow(prop, ".NET", "service.point.limit.defaultconnection", ServicePointManager.DefaultConnectionLimit.ToString());
                this.AddRow(prop, ".NET", "service.point.limit.maxservicepoints", ServicePointManager.MaxServicePoints.ToString());
                this.AddRow(prop, ".NET", "service.point.limit.persistentconnection",
									ServicePointManager.DefaultPersistentConnectionLimit.ToString());
                this.AddRow(prop, ".NET", "threadpool.used.completionportthreads", (max_io - available_io).ToString());
                this.AddRow(prop, ".NET", "threadpool.used.workerthreads", (max_worker - available_worker).ToString());
                this.AddRow(prop, ".NET", "threadpool.max.completionportthreads", max_io.ToString());
                this.AddRow(prop, ".NET", "threadpool.max.workerthreads", max_worker.ToString());
                this.AddRow(prop, ".NET", "threadpool.min.completionportthreads", min_io.ToString());
                this.AddRow(prop, ".NET", "threadpool.min.workerthreads", min_worker.ToString());

                // user.dir is the ApplicationData folder and user.home is the Desktop folder of
                // the running account.
                this.AddRow(prop, ".NET", "user.dir", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                this.AddRow(prop, ".NET", "user.home", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                this.AddRow(prop, ".NET", "user.language", CultureInfo.CurrentCulture.ToString());

                // Runs only after every row has been appended.
                prop.writeBytes(resultStream);

                Base.Logger.debug("COM016", "Query-OUT: " + DateTime.Now.ToString(), false);
			}
            catch(Exception e)
            {
                Base.Logger.error("COM016", e.ToString(), false);
            }
        }

        /// <summary>
        /// Converts the number with ToString and hands it to the string overload.
        /// </summary>
        private void AddRow(StreamTABLE prop, string category, string key, int value)
        {
            this.AddRow(prop, category, key, value.ToString());
        }

        /// <summary>
        /// Appends one row as key, category, value; only the value append passes true, so the flag
        /// is set on the last column of each row.
        /// </summary>
        private void AddRow(StreamTABLE prop, string category, string key, string value)
        {
            prop.AppendTinyString(key, false);
            prop.AppendTinyString(category, false);
            prop.AppendString(value, true);
        }

        /// <summary>
        /// Reads a map from the packet and uses its "class" entry as a full type name; a missing or
        /// empty name returns without writing. Assemblies are checked in GetAssemblies order, and
        /// only the first one whose GetType finds the name has its Location written. An exception
        /// from one assembly is logged and the search goes on. If none match, nothing is written.
        /// </summary>
        public void jar(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader param = packet.GetReadStream();
            TMAP query = (TMAP)TYPE.next(param);

            string search = query.stringValue("class");
            if (string.IsNullOrEmpty(search))
            {
                return;
            }

            Assembly[] assems = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assem in assems)
            {
                try
                {
                    if (assem.GetType(search) != null)
                    {
                        aries.lang.ProtocolExtension.WriteString(resultStream, assem.Location, false);
                        break;
                    }
                }
                catch (Exception e)
                {
                    Base.Logger.error("COM016", e.ToString(), false);
                }
            }
        }
    }
}
