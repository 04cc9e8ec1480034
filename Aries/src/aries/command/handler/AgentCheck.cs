/*
 * Answers two agent query commands. env gathers process, runtime, host and data-provider facts
 * into a table of three-cell rows and writes the table to the result stream. If an exception is
 * thrown before that write, it is logged under COM016 and the table is not written. jar reads a
 * class name from the request packet and writes the location of the first loaded assembly that can
 * resolve that name.
 */
using aries.@extension;
using aries.control;
using aries.lang;
using aries.net;
using aries.runtime.recorder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Net;
using aries.Base;

namespace aries.command.handler
{
	public class AgentCheck
	{
		/// <summary>
		/// The packet is not read here. The reply depends only on the current process and host, and
		/// rows are written in the same order as the AddRow calls below.
		/// </summary>
		public void env(MemoryStream resultStream, InputPacketData packet)
		{
			try
			{
				Logger.debug("COM016", "Query-IN: " + DateTime.Now, false);

				StreamTABLE prop = new StreamTABLE(aries.core.EnvFields.names);
				
				var keys = aries.@extension.EnvironmentIndirect.GetEnvironmentVariables();
				
				// Holds the variable names sorted by the default string comparer, so the "system"
				// rows come out in key order. A repeated name keeps its last value.
				SortedDictionary<string, string> env = new SortedDictionary<string, string>();
				foreach (string key in keys)
				{
					string value = aries.@extension.EnvironmentIndirect.GetEnvironmentVariable(key);
					env[key] = value;
				}

				foreach (var k in env.Keys)
				{
					// The value is fetched again instead of taken from env, so the dictionary only
					// supplies the ordering.
					string value = aries.@extension.EnvironmentIndirect.GetEnvironmentVariable(k);
					AddRow(prop, "system", k, value);
				}
					
				// 獨立蒐集資訊
				AddRow(prop, "etc", "container.id", InterceptionIndirect.ContainerId);
				AddRow(prop, "etc", "k8s.pod.id", InterceptionIndirect.K8sPodUid);
				AddRow(prop, "etc", "k8s.container.name", InterceptionIndirect.K8sContainerName);
				AddRow(prop, "etc", "process.current.address", NetManager.LocalAddress);
				AddRow(prop, "etc", "process.current.directory", Environment.CurrentDirectory);
				AddRow(prop, "etc", "process.base.directory", ApplicationConfiguration.SitePath);
				// A 4-byte pointer means a 32-bit process; any other size is reported as 64bit.
				AddRow(prop, "etc", "process.platform", IntPtr.Size == 4 ? "32bit" : "64bit");
				
				// CLR 
				AddRow(prop, ".NET", "clr.appdomain.id", AppDomain.CurrentDomain.Id.ToString());
				AddRow(prop, ".NET", "clr.appdomain.list", PerformanceRecorderManager.GetAppDomainList());
				AddRow(prop, ".NET", "clr.appdomain.name", AppDomain.CurrentDomain.FriendlyName);
				AddRow(prop, ".NET", "clr.io.tmpdir", Path.GetTempPath());
				AddRow(prop, ".NET", "clr.home", ApplicationConfiguration.GetNetFrameworkDirectory());
				AddRow(prop, ".NET", "clr.vm.version", EnvironmentIndirect.CurrentClrVersion);

				// Database Provider
				{
					// Only the Oracle.ManagedDataAccess lookup sets this flag. Finding
					// Oracle.DataAccess alone does not add the pool rows.
					bool isOracle = false;
					string name;
					string value;
					name = "Oracle.DataAccess";
					value = ProcessExtension.GetModuleVersion(name);
					// A null or empty module version is reported as "None". Each provider always
					// gets a row, found or not.
					AddRow(prop, ".NET", $"DataProvider: {name}", string.IsNullOrEmpty(value) ? "None" : value);

					name = "Oracle.ManagedDataAccess";
					value = ProcessExtension.GetModuleVersion(name);
					AddRow(prop, ".NET", $"DataProvider: {name}", string.IsNullOrEmpty(value) ? "None" : value);
					isOracle = !string.IsNullOrEmpty(value);

					name = "Microsoft.Data.SqlClient";
					value = ProcessExtension.GetModuleVersion(name);
					AddRow(prop, ".NET", $"DataProvider: {name}", string.IsNullOrEmpty(value) ? "None" : value);

					name = "MySqlConnector";
					value = ProcessExtension.GetModuleVersion(name);
					AddRow(prop, ".NET", $"DataProvider: {name}", string.IsNullOrEmpty(value) ? "None" : value);

					name = "Npgsql";
					value = ProcessExtension.GetModuleVersion(name);
					AddRow(prop, ".NET", $"DataProvider: {name}", string.IsNullOrEmpty(value) ? "None" : value);

					name = "Microsoft.Data.SqlXml";
					value = ProcessExtension.GetModuleVersion(name);
					AddRow(prop, ".NET", "DataProvider: SqlXml", string.IsNullOrEmpty(value) ? "None" : value);

					name = "IBM.Data.DB2";
					value = ProcessExtension.GetModuleVersion(name);
					AddRow(prop, ".NET", "DataProvider: DB2", string.IsNullOrEmpty(value) ? "None" : value);

					name = "SAPNCO";
					value = ProcessExtension.GetModuleVersion(name);
					AddRow(prop, ".NET", "DataProvider: SAP", string.IsNullOrEmpty(value) ? "None" : value);

					name = "Sybase.AdoNet35.AseClient";
					value = ProcessExtension.GetModuleVersion(name);
					AddRow(prop, ".NET", "DataProvider: SybaseAseClient", string.IsNullOrEmpty(value) ? "None" : value);

					name = "InterSystems.Data.CacheClient";
					value = ProcessExtension.GetModuleVersion(name);
					AddRow(prop, ".NET", "DataProvider: InterSystems/Cache", string.IsNullOrEmpty(value) ? "None" : value);

					AddRow(prop, ".NET", "endian", BitConverter.IsLittleEndian ? "LittleEndian" : "BigEndian");
					AddRow(prop, ".NET", "aries.current.directory", ApplicationConfiguration.ApplicationPath); // Agent 存放目錄
					AddRow(prop, ".NET", "aries.instance.id", AppConfig.InstanceId.ToString());
					AddRow(prop, ".NET", "aries.version", NetManager.VersionText);
					// aries.conf.path is reported only off Windows, while the debugger row below
					// is reported only on Windows.
					if (!ProfilerInterop.IsWindowsPlatform)
					{
						AddRow(prop, ".NET", "aries.conf.path", AppConfig.AriesConfig);
					}
					AddRow(prop, ".NET", "os.name", Environment.OSVersion.ToString());
					AddRow(prop, ".NET", "path.separator", Path.DirectorySeparatorChar.ToString());
					AddRow(prop, ".NET", "process.id", InterceptionIndirect.ProcessId.ToString());
					AddRow(prop, ".NET", "process.name", InterceptionIndirect.ProcessName);
					if (ProfilerInterop.IsWindowsPlatform)
					{
						AddRow(prop, ".NET", "process.debugger.attached", SafeNativeMethod.IsDebuggerPresent().ToString());
					}

					if (isOracle)
					{
						// When pool information cannot be read, both counts are reported as -1
						// rather than leaving the rows out.
						if (!OracleManagedHelper.GetPoolInfo(out int pools, out int connections))
						{
							pools = -1;
							connections = -1;
						}
						// 在 Oracle 狀態下，這兩項才紀錄。
						AddRow(prop, ".NET", "oracle.managed.pool.count", pools);
						AddRow(prop, ".NET", "oracle.managed.connection.count", connections);
					}

					CpuInfo.GetCoreCount(out int cpu, out int cores, out int lcpus);

					AddRow(prop, ".NET", "system.logical.threadcount", lcpus.ToString());
					AddRow(prop, ".NET", "system.physical.corecount", cores.ToString());
					AddRow(prop, ".NET", "system.physical.cpucount", Math.Max(cpu, 1).ToString());
					// The value already in SysmemPhysicalMemory is sent with an "MB" suffix and is
					// not converted here.
					AddRow(prop, ".NET", "system.physical.memory", SysMem.SysmemPhysicalMemory.ToString() + "MB"); // 系統記憶體
					ThreadPool.GetMaxThreads(out int WorkerThreads, out int CompletionPortThreads);
					ThreadPool.GetAvailableThreads(out int AvailableWorkerThreads, out int AvailableCompletionPortThreads);
					ThreadPool.GetMinThreads(out int WorkerMinThreads, out int CompletionMinPortThreads);

					AddRow(prop, ".NET", "service.point.limit.defaultconnection", ServicePointManager.DefaultConnectionLimit.ToString());
					AddRow(prop, ".NET", "service.point.limit.maxservicepoints", ServicePointManager.MaxServicePoints.ToString());
					AddRow(prop, ".NET", "service.point.limit.persistentconnection", ServicePointManager.DefaultPersistentConnectionLimit.ToString());
					// Used counts are the maximum minus the available threads. For example, 1000
					// maximum workers with 990 available reports 10.
					AddRow(prop, ".NET", "threadpool.used.completionportthreads", (CompletionPortThreads - AvailableCompletionPortThreads).ToString());
					AddRow(prop, ".NET", "threadpool.used.workerthreads", (WorkerThreads - AvailableWorkerThreads).ToString());
					AddRow(prop, ".NET", "threadpool.max.completionportthreads", CompletionPortThreads.ToString());
					AddRow(prop, ".NET", "threadpool.max.workerthreads", WorkerThreads.ToString());
					AddRow(prop, ".NET", "threadpool.min.completionportthreads", CompletionMinPortThreads.ToString());
					AddRow(prop, ".NET", "threadpool.min.workerthreads", WorkerMinThreads.ToString());
					// user.dir is filled from the ApplicationData folder and user.home from the
					// Desktop folder.
					AddRow(prop, ".NET", "user.dir", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
					AddRow(prop, ".NET", "user.home", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
					AddRow(prop, ".NET", "user.language", CultureInfo.CurrentCulture.ToString());
				}
				// The table is serialized only after every row is built.
				prop.writeBytes(resultStream);
				Logger.debug("COM016", "Query-OUT: " + DateTime.Now, false);
			}
			catch (Exception e)
			{
				// The error is logged and the caller receives no table data.
				Logger.error("COM016", e.ToString(), false);
			}
		}

		/// <summary>
		/// Converts the int with ToString and adds it as a string row, so a -1 pool count is sent
		/// as "-1".
		/// </summary>
		private void AddRow(StreamTABLE prop, string category, string key, int value)
		{
			AddRow(prop, category, key, value.ToString());
		}

		private void AddRow(StreamTABLE prop, string category, string key, string value)
		{
			// Every row appends exactly three cells, in this order: key, then category, then
			// value.
			prop.AppendTinyString(key); //col0  
			prop.AppendTinyString(category); //col1  
			prop.AppendString(value, true); //col2  
		}

		/// <summary>
		/// Reads a map from the packet and uses its "class" entry as the type name to look up.
		/// </summary>
		public void jar(MemoryStream resultStream, InputPacketData packet)
		{
			// 讀取 Class Name
			MemoryStreamReader reader = packet.GetReadStream();
			TMAP check_info = (TMAP)TYPE.next(reader);
			string class_name = check_info.stringValue("class");

			// When the name is missing or empty, nothing is written to the result stream.
			if (string.IsNullOrEmpty(class_name))
			{
				return;
			}
			// Assemblies are checked in the order GetAssemblies returns them. The first one that
			// resolves the name wins, and if none does, nothing is written.
			foreach (Assembly item in AppDomain.CurrentDomain.GetAssemblies())
			{
				try
				{
					if (item.GetType(class_name) != null)
					{
						ProtocolExtension.WriteString(resultStream, item.Location);
						break;
					}
				}
				catch (Exception e)
				{
					// A failure on one assembly is logged, and the search moves on to the next
					// assembly.
					Logger.error("COM016", e.ToString());
				}
			}
		}
	}
}
