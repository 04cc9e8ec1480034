using System;
using System.Collections.Generic;
using System.IO;
using aries.lang;
using aries.net;
using aries.Base;
using System.Diagnostics;
using System.Reflection;
using System.Security;
using aries.control;
using aries.core;
using aries.@extension;

namespace aries.command.handler
{
	public class AgentInfo
	{
		#region Upgrade Install Result

		public void getPendingUpgradeInfo(MemoryStream resultStream, InputPacketData request)
		{
			StreamTMAP res = new StreamTMAP();
			try
			{
				string pendingVerFromFile = GetInstallerFileVersion();
				Logger.info("CM170", "PendingUpgradeVersion: " + pendingVerFromFile + ", CurrentVersion: " + NetManager.VersionText, true);

				if (!string.IsNullOrEmpty(pendingVerFromFile))
				{
					// Only a version differing from the running one is reported; otherwise an
					// empty map is written.
					if (NetManager.VersionText != pendingVerFromFile)
					{
						res.Append("version", pendingVerFromFile);
						res.Append("requireJavaBaseJarUpgrade", false);
						byte st = GetInstallStatus(pendingVerFromFile);
						res.Append("agentResultCodeOrZero", st);
					}
				}
			}
			catch (FileNotFoundException fnf)
			{
				Logger.error("CM170", fnf.Message + ": " + fnf.FileName, true);
			}
			catch (Exception e)
			{
				Logger.error("CM170", e.ToString(), true);
			}
			// Written on every path, including after an exception, so the caller always gets a
			// map.
			res.WriteBytes(resultStream);
		}

		#endregion


		#region Log Reading Management

		private byte GetInstallStatus(string versionText)
		{
			string install_start = string.Format("Version: {0}", versionText);
			string install_success = "Installation completed.";

			try
			{
				// A file search pattern: "*" is a wildcard and "." is literal.
				string pattern = "Installer.exe.*_upgrade.log";

				const SearchOption choice = SearchOption.TopDirectoryOnly;
				foreach (string fp in Directory.GetFiles(ApplicationConfiguration.ApplicationPath, pattern, choice))
				{
					string text = GetFileText(fp);
					// The first log mentioning this version decides the result: 1 if it also
					// contains the completion text, otherwise 2.
					if (!string.IsNullOrEmpty(text) && text.IndexOf(install_start) != -1)
						return (byte)(text.IndexOf(install_success) != -1 ? 1 : 2);
				}
			}
			catch (Exception e)
			{
				Logger.error("CM170", e.ToString(), true);
			}
			// Also returned when no log mentions the version at all.
			return 2; // Indeterminable : "installer ready" but "install file not ready yet"
		}

		private string GetFileText(string filePath)
		{
			// Up to three reads, with a 100 ms pause after each failure. All failures yield an
			// empty string, which the caller treats as no match.
			int tryingCount = 3;
			while (tryingCount-- > 0)
			{
				try
				{
					return File.ReadAllText(filePath);
				}
				catch
				{
					/* Retry again. */
				}
				System.Threading.Thread.Sleep(100);
			}
			return "";
		}

		public void getLogList(MemoryStream resultStream, InputPacketData request)
		{
			StreamTABLE resultTable = new StreamTABLE(AgentLogInfoFields.names);

			try
			{
				GetLogsFromLogDir(resultTable);
			}
			catch (Exception e)
			{
				Logger.error("CM170", e.ToString(), true);
			}

			resultTable.writeBytes(resultStream);
		}

		void GetLogsFromLogDir(StreamTABLE table)
		{
			AddFilesInLogs(table);
			AddFilesInLogProfiler(table);
		}

		private void AddFilesInLogProfiler(StreamTABLE table)
		{
			string profilerPath = Path.Combine(AppConfig.LogDir, "profiler");
			if (string.IsNullOrEmpty(profilerPath)) return;
			if (!Directory.Exists(profilerPath)) return;
			List<string> logFileList = new List<string>();
			// Profiler logs are listed only if the path contains the process name, today's local
			// date and the current process id.
			string today = DateTime.Now.ToString("yyyyMMdd");
			string curPid = InterceptionIndirect.ProcessId.ToString();
			foreach (string fp in Directory.GetFiles(profilerPath))
			{
				if (fp.IndexOf(InterceptionIndirect.ProcessName) != -1
					&& fp.IndexOf(today) != -1
					&& fp.IndexOf(curPid) != -1
				   )
				{
					logFileList.Add(fp);
				}
			}
			logFileList.Sort();
			foreach (string fp in logFileList)
			{
				FileInfo fi = new FileInfo(fp);
				table.AppendTinyString(fp, false);
				table.AppendTinyString(fi.Name, false);
				table.AppendLong(TimeUtil.ToJavaTimeMillis(fi.LastWriteTimeUtc), false);
				table.AppendLong(fi.Length, true);
			}
		}

		private void AddFilesInLogs(StreamTABLE table)
		{
			string logDirAbspath = AppConfig.LogDir; // gets absolute path
			if (string.IsNullOrEmpty(logDirAbspath)) return;
			string domainIdMark = string.Format("_{0}", ConfValue.s_domain_id);
			string instanceIdMark = string.Format("_{0}", AppConfig.InstanceId);
			List<string> logFileList = new List<string>();
			foreach (string fp in Directory.GetFiles(logDirAbspath))
			{
				int agentFlagIndex = fp.IndexOf("agent");
				if (fp.IndexOf(domainIdMark) == -1 || fp.IndexOf(instanceIdMark) == -1)
				{
					// Paths missing the domain or instance mark are kept only when ".log" starts
					// exactly 14 characters after "agent", i.e. nine characters sit between
					// "agent" and ".log". IndexOf runs on the full path, so the first "agent"
					// anywhere in it counts.
					if (agentFlagIndex != -1 && fp.IndexOf(".log") - agentFlagIndex != 14)
					{
						continue;
					}
				}
				// Even with both marks present, a file is listed only if "agent" appears somewhere
				// in its path.
				if (agentFlagIndex != -1)
				{
					logFileList.Add(fp);
				}
			}
			logFileList.Sort();
			foreach (string fp in logFileList)
			{
				FileInfo fi = new FileInfo(fp);
				table.AppendTinyString(fp, false);
				table.AppendTinyString(fi.Name, false);
				table.AppendLong(TimeUtil.ToJavaTimeMillis(fi.LastWriteTimeUtc), false);
				table.AppendLong(fi.Length, true);
			}
		}

		public void getLog(MemoryStream resultStream, InputPacketData packet)
		{
			string logDirAbspath = AppConfig.LogDir; // gets absolute path
			// With no log directory nothing is written to resultStream, not even an empty
			// response.
			if (string.IsNullOrEmpty(logDirAbspath)) return;

			// get filename
			TMAP args = (TMAP)TYPE.next(packet.GetReadStream());
			string filename = args.stringValue("fileName");
			// add path
			string filepath = Path.Combine(logDirAbspath, filename);
			// GetFullPath resolves ".." segments, and Path.Combine returns the second argument
			// unchanged when it is rooted, so the check runs on the final resolved path.
			if (!IsInsideDirectory(filepath, logDirAbspath)) return;
			FileInfo f = new FileInfo(filepath);
			// if file does not exist, search in profiler directory
			if (!f.Exists)
			{
				filepath = Path.Combine(Path.Combine(logDirAbspath, "profiler"), filename);
				// The profiler fallback is checked against the log directory, not the profiler
				// subdirectory, so any path that resolves under the log directory passes.
				if (!IsInsideDirectory(filepath, logDirAbspath)) return;
				f = new FileInfo(filepath);
			}

			if (!f.Exists) return;

			try
			{
				const int MAX_LOG_AMOUNT = 1024 * 1024 * 10; // 10MB
				// Only the last 10 MB are sent. A 15 MB file (15728640 bytes) gives filepos
				// 5242880 and amount 10485760; a 3 MB file gives filepos 0 and the whole file.
				int filepos = Math.Max(0, (int)f.Length - MAX_LOG_AMOUNT); // from 0 to MAX_LOG positin
				int amount = (int)f.Length - filepos; // is max 10MB (=MAX_LOG_AMOUNT)
				ProtocolExtension.WriteFile(resultStream, filepath, filepos, amount); // read filepath
			}
			catch (Exception e)
			{
				Logger.error("CM170", e.ToString(), true);
			}

		}

		private static bool IsInsideDirectory(string path, string baseDir)
		{
			string basePath = Path.GetFullPath(baseDir);
			// The trailing separator keeps a sibling such as "logs2" from matching a base of
			// "logs"; the comparison ignores case.
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				basePath += Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		public void getLogListByPeriod(MemoryStream resultStream, InputPacketData request)
		{
			Logger.error("CM170", "[getLogListByPeriod] NOT SUPPORTED YET", true);
		}
		#endregion


		string GetInstallerFileVersion()
		{
			string installerFilePath = Path.Combine(ApplicationConfiguration.ApplicationPath, "Installer.exe");
			if (!File.Exists(installerFilePath)) return "";

			FileVersionInfo installerFileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(installerFilePath);
			Logger.info("CM170", "InstallerFile: " + installerFilePath + "(" + installerFileVersion.FileVersion + ")", true);
			return installerFileVersion.FileVersion ?? "";
		}

		internal void searchClassFromDirectoryOrFile(MemoryStream resultStream, InputPacketData packet)
		{
			TMAP req = (TMAP)TYPE.next(packet.GetReadStream());
			BYTE searchType = req.@get("searchType") as BYTE;
			INT countLimit = req.@get("countLimit") as INT;

			StreamTMAP res = new StreamTMAP();
			// Without both searchType and countLimit an empty map is written. The limit is passed
			// by reference so that every file searched draws from one budget.
			if (searchType != null && countLimit != null)
			{
				string directoryOrFileName = req.getString("directoryOrFileName");
				StreamTLIST list = new StreamTLIST();
				int limit = countLimit.intValue();
				if (!string.IsNullOrEmpty(directoryOrFileName))
				{
					string path = Environment.ExpandEnvironmentVariables(directoryOrFileName);
					searchClass(list, path, searchType.byteValue(), ref limit);
				}

				res.Append("count", list.Count);
				res.Append("limitedList", list);
			}
			res.WriteBytes(resultStream);
		}

		void searchClass(StreamTLIST list, string directoryOrFileName, byte searchType, ref int countLimit)
		{
			// "*" stands for the site path.
			if (directoryOrFileName == "*")
			{
				directoryOrFileName = ApplicationConfiguration.SitePath;
			}

			if (Directory.Exists(directoryOrFileName))
			{
				// search in a given directory
				searchClassInDirectory(list, directoryOrFileName, searchType, ref countLimit);
			}
			else
			{
				// search in a given file
				var asm = GetAssembly(directoryOrFileName);
				if (asm == null) return;

				long currentDomainId = ProfilerInterop.GetAppDomainID();
				var fileLastModified = File.GetLastWriteTime(asm.Location);
				long fileDateTime = fileLastModified.ToUniversalTime().ToJavaTimeMillis();
				string dirName = Path.GetDirectoryName(asm.Location) ?? "";
				string fileName = Path.GetFileName(asm.Location);

				searchClassInFile(list, currentDomainId, asm, fileDateTime, dirName, fileName, searchType, ref countLimit);
			}
		}

		Assembly GetAssembly(string directoryOrFileName)
		{
			Assembly candidate = null;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				// Dynamic assemblies have no file location, so they cannot match a path.
				if (assembly.IsDynamic) continue;

				if (string.Equals(assembly.Location, directoryOrFileName, StringComparison.OrdinalIgnoreCase)) // an absolute path matched
				{
					return assembly;
				}
				// An empty Location would give an empty file name, and every input ends with an
				// empty string.
				if (string.IsNullOrEmpty(assembly.Location)) continue;

				string fileName = Path.GetFileName(assembly.Location);
				// Suffix match on the raw input; if several loaded assemblies match, the last one
				// enumerated wins. An exact location match returns at once.
				if (directoryOrFileName.EndsWith(fileName, StringComparison.OrdinalIgnoreCase)) // filename path candidate!
				{
					candidate = assembly;
				}
			}
			if (candidate != null)
			{
				return candidate;
			}

			// Only when nothing is loaded under that name is the file loaded for reflection from
			// disk.
			if (File.Exists(directoryOrFileName))
			{
				return System.Reflection.Assembly.ReflectionOnlyLoadFrom(directoryOrFileName);
			}

			return null;
		}

		void searchClassInDirectory(StreamTLIST list, string directoryOrFileName, byte searchType, ref int countLimit)
		{
			try
			{
				foreach (string fp in Directory.GetFiles(directoryOrFileName, "*.dll"))
				{
					try
					{
						searchClass(list, fp, searchType, ref countLimit);
					}
					catch
					{
						// A DLL that cannot be read as an assembly is skipped and the search
						// continues with the next file.
						continue;
					}
					// countLimit is shared by reference across all files, so the directory search
					// stops once the total is reached.
					if (countLimit <= 0) break;
				}
			}
			catch
			{
			}
		}

		[SecuritySafeCritical]
		void searchClassInFile(StreamTLIST list, long currentDomainId, Assembly asm, long fileDateTime,
			string directory, string fileName, byte searchType, ref int countLimit)
		{
			foreach (Type type in asm.GetTypes())
			{
				StreamTMAP res = new StreamTMAP();
				long clzzId = 0;
				bool used = false;
				try
				{
					// The type handle value is the class id passed to the profiler. On failure
					// used stays false, so the type counts as never used.
					clzzId = type.TypeHandle.Value.ToInt64();
					used = ProfilerInterop.IsLoadedClass(currentDomainId, clzzId);
				}
				catch
				{ }
				// searchType 2 keeps only used classes, 1 only unused ones; any other value lists
				// every type.
				if (searchType == 2 && !used) continue; // only used class
				if (searchType == 1 && used) continue;	// only never used class

				res.Append("className", type.FullName);
				res.Append("lastModified", fileDateTime);
				res.Append("jarFileName", fileName);
				res.Append("directory", directory);
				res.Append("used", used);

				list.Append(res);


				// With a limit of N at most N entries are added; a limit of 0 or less still adds
				// the first type before breaking.
				countLimit--;
				if (countLimit <= 0) break;
			}
		}


		internal void searchModifiedFile(MemoryStream resultStream, InputPacketData packet)
		{
			TMAP readTMAP = (TMAP)TYPE.next(packet.GetReadStream());
			LONG stime = readTMAP.@get("stime") as LONG;
			LONG etime = readTMAP.@get("etime") as LONG;
			string directoryName = readTMAP.getString("directoryName");
			INT countLimit = readTMAP.@get("countLimit") as INT;

			TMAP resTMAP = new TMAP();
			if (stime != null && etime != null && countLimit != null)
			{
				// && binds tighter than ||, so this reads (stime != 0 && etime != 0) || countLimit
				// != 0.
				if (stime.longValue() != 0 && etime.longValue() != 0 || countLimit.intValue() != 0)
				{
					try
					{
						// Converted to local time because the bounds are compared with
						// FileInfo.LastWriteTime, which is local.
						DateTime start = TimeUtil.MillisToDateTime(stime.longValue(), DateTimeKind.Utc).ToLocalTime();
						DateTime end = TimeUtil.MillisToDateTime(etime.longValue(), DateTimeKind.Utc).ToLocalTime();
						TLIST list = new TLIST();
						byte resultCode = SearchModifiedFileResultCodeDef.SEARCHED_ALL;
						int searchedCount = 0;

						string absPath;
						if (isRestrictedDirectory(directoryName, out absPath))
						{
							resultCode = SearchModifiedFileResultCodeDef.NOT_SEARCHED_RESTRICTED_DIRECTORY;
						}
						else if (Directory.Exists(absPath))
						{
							resultCode = GetDirList(absPath, start, end, countLimit.intValue(), list, ref searchedCount);
						}
						resTMAP.put("count", new INT(searchedCount));
						resTMAP.put("limitedList", list);
						resTMAP.put("searchModifiedFileResultCode", new BYTE(resultCode));
					}
					catch (Exception e)
					{
						Logger.info("CM170", "SearchModifiedFile - " + e.ToString());
					}
				}
			}
			resTMAP.writeBytesToStream(resultStream);
		}

		byte GetDirList(string absPath, DateTime startTime, DateTime endTime
			, int maxFileList, TLIST list, ref int searchedCount)
		{
			byte resultCode = SearchModifiedFileResultCodeDef.SEARCHED_ALL;
			int fileCount = 0;

			DateTime startClock = DateTime.Now;
			try
			{
				// GetFiles collects the whole tree up front; the 3-second limit below only covers
				// the loop.
				foreach (string f in Directory.GetFiles(absPath, "*.*", SearchOption.AllDirectories))
				{
					FileInfo fi = new FileInfo(f);
					if (fi.LastWriteTime < startTime || fi.LastWriteTime > endTime)
						continue;

					TMAP fileInfo = new TMAP();
					fileInfo.put("fileName", new STRING(fi.Name));
					fileInfo.put("directory", new STRING(fi.DirectoryName));
					fileInfo.put("lastModified", new LONG(fi.LastWriteTime.ToUniversalTime().ToJavaTimeMillis()));
					fileInfo.put("size", new LONG(fi.Length));
					fileCount++;
					// fileCount is raised before the check, so the entry that trips the limit is
					// dropped and the list holds at most maxFileList entries.
					if (fileCount > maxFileList)
					{
						resultCode = SearchModifiedFileResultCodeDef.SEARCHED_COUNT_LIMITED;
						break;
					}
					// Elapsed time is measured from the start of the search; the entry checked
					// when it passes 3000 ms is also dropped.
					if ((DateTime.Now - startClock).TotalMilliseconds >= 3000) // 3 seconds
					{
						resultCode = SearchModifiedFileResultCodeDef.SEARCHED_TIME_LIMITED;
						break;
					}
					list.add(fileInfo);
				}
			}
			catch (Exception e)
			{
				Logger.info("CM170", e.ToString());
			}
			// The count reports the entries returned, not every file that matched.
			searchedCount = list.size();
			return resultCode;
		}

		bool isRestrictedDirectory(string path, out string absPath)
		{
			absPath = "";
			if (string.IsNullOrEmpty(path)) return true;

			path = Environment.ExpandEnvironmentVariables(path);
			string curPath = Path.Combine(Environment.CurrentDirectory, path);
			// A bare "C:" is drive-relative; adding the separator makes it resolve to the drive
			// root so the root test below catches it.
			if (curPath.Length == 2 && curPath[1] == ':')
				curPath += "\\";
			absPath = Path.GetFullPath(curPath);
			string root = Path.GetPathRoot(absPath);
			if (root == absPath) return true; // C:\

			// A final folder named Windows, Program Files, Program Files (x86) or Users is
			// restricted on any drive and at any depth.
			string absPathFileName = Path.GetFileName(absPath).ToUpper();
			if (absPathFileName == "WINDOWS" || absPathFileName == "PROGRAM FILES" ||
				absPathFileName == "PROGRAM FILES (X86)" || absPathFileName == "USERS")
				return true; // C:\Windows\* || C:\Program Files\*

			if (absPath.Length >= 3)
			{
				// Skips the three-character drive prefix such as "C:\". This is a prefix test, so
				// "C:\UsersData" is restricted as well.
				string absCurPath = absPath.Substring(3).ToUpper();
				if (absCurPath.IndexOf("WINDOWS") == 0 ||
					absCurPath.IndexOf("PROGRAM FILES") == 0 ||
					absCurPath.IndexOf("USERS") == 0)
					return true; // C:\Windows\* || C:\Program Files\*
			}

			return false;
		}

		internal void getDiskUsageByFileSystem(MemoryStream resultStream, InputPacketData _)
		{
			WriteDiskInfo(resultStream);
		}

		[SecuritySafeCritical]
		internal void WriteDiskInfo(MemoryStream resultStream)
		{
			TMAP res = new TMAP();
			try
			{
				foreach (DriveSystemInfo drive in DriveSystemInfo.GetDrives())
				{
					try
					{
						// Order is total size, space available to this process, then total free
						// space. A drive that throws, for example one not ready, is logged and
						// skipped.
						LONGS values = new LONGS(3);
						values.set(0, drive.TotalSize);
						values.set(1, drive.AvailableFreeSpace);
						values.set(2, drive.TotalFreeSpace);
						res.put(drive.GetName(), values);
					}
					catch (Exception e)
					{
						Logger.info("CM170", e.ToString());
					}
				}
			}
			catch (Exception e)
			{
				Logger.info("CM170", e.ToString());
			}

			res.writeBytesToStream(resultStream);
		}

		#region For Insight (maybe transient code)
		internal void isPendingAdvancedAgentOptions(MemoryStream resultStream, InputPacketData _)
		{
			var boolPendingOptions = AgentConfig.HasPendingOptions;
			new BYTE(boolPendingOptions).writeBytesToStream(resultStream);
		}

		internal void searchLoadedClassAsList(MemoryStream resultStream, InputPacketData packet)
		{
			LoadedClass.RehashAssemblyList();
			TMAP req = (TMAP)TYPE.next(packet.GetReadStream());
			BYTE searchType = req.@get("searchType") as BYTE;
			INT countLimit = req.@get("countLimit") as INT;
			BYTE onlyProfilable = req.@get("onlyProfilable") as BYTE;
			// If any required field is missing or of the wrong type, an empty map is returned.
			if (searchType == null || countLimit == null || onlyProfilable == null)
			{
				TMAP.EmptyInstance.writeBytesToStream(resultStream);
				return;
			}
			byte searchTypeValue = searchType.byteValue();
			string keyword = req.getString("keyword");
			int countLimitValue = countLimit.intValue();
			bool onlyProfilableClasses = onlyProfilable.boolValue();

			Logger.info("CM170", "searchLoadedClassAsList - AppDomainID: " + LoadedClass.GetCurrentAppDomainID().ToString("x"));
			TMAP res = LoadedClass.GetLoadedClassInfo(searchTypeValue, keyword, countLimitValue, onlyProfilableClasses);
			res.writeBytesToStream(resultStream);
		}

		internal void searchChildLoadedClassNodes(MemoryStream resultStream, InputPacketData packet)
		{
			LoadedClass.RehashAssemblyList();
			TMAP req = (TMAP)TYPE.next(packet.GetReadStream());
			STRINGS treePath = req.@get("treePath") as STRINGS;

			BYTE onlyProfilable = req.@get("onlyProfilable") as BYTE;
			if (treePath == null || onlyProfilable == null)
			{
				TLIST.EmptyInstance.writeBytesToStream(resultStream);
				return;
			}
			bool onlyProfilableClasses = onlyProfilable.boolValue();
			// The tree path is joined into a dotted prefix, and its length is passed as the depth.
			string keyword = treePath.Join(".");
			int treePathLength = treePath.Length;

			var childNodesTLIST = LoadedClass.GetLoadedClassInfo(treePathLength, keyword, onlyProfilableClasses);
			childNodesTLIST.writeBytesToStream(resultStream);
		}

		internal void getConfigFileList(MemoryStream resultStream, InputPacketData _)
		{
			var resTLIST = new TLIST();
			try
			{
				// When config files are ignored, an empty list is written.
				if (!EnvironmentIndirect.IsIgnoreConfigFile)
				{
					addConfig(resTLIST, getConfigFileOrNull());
					addConfig(resTLIST, getDotConfigFileOrNull());
					addConfig(resTLIST, getInstanceDotConfigFileOrNull());
				}
			}
			catch (Exception e)
			{
				Logger.info("CM170", e.ToString());
			}
			resTLIST.writeBytesToStream(resultStream);
		}

		/// <summary>
		/// Never returns null; existence is checked by the callers.
		/// </summary>
		private FileInfo getInstanceDotConfigFileOrNull()
		{
			var configPath = AppConfig.getConfigFileName(ConfFileType.Instance, AppConfig.InstanceId);
			return new FileInfo(configPath);
		}

		public FileInfo getConfigFileOrNull()
		{
			var configPath = AppConfig.getConfigFileName(ConfFileType.Local, 0);
			return new FileInfo(configPath);
		}

		public FileInfo getDotConfigFileOrNull()
		{
			var configPath = AppConfig.getConfigFileName(ConfFileType.Server, 0);
			return new FileInfo(configPath);
		}

		internal void addConfig(TLIST list, FileInfo fi)
		{
			if (fi == null || !fi.Exists) return;
			TMAP config = new TMAP();
			config.put("path", new TINY_STRING(fi.FullName));
			config.put("name", new TINY_STRING(fi.Name));
			config.put("lastModified", new LONG(fi.LastWriteTimeUtc.ToJavaTimeMillis()));
			config.put("length", new LONG(fi.Length));
			list.add(config);
		}

		internal void getConfigFile(MemoryStream resultStream, InputPacketData packet)
		{
			TMAP req = (TMAP)TYPE.next(packet.GetReadStream());
			string fileName = req.getString("fileName");
			try
			{
				var target = GetConfigFile(fileName);
				if (target != null)
					resultStream.WriteFile(target.FullName, 0, (int)target.Length);
			}
			catch (Exception e)
			{
				Logger.info("CM170", e.ToString());
			}
		}

		FileInfo GetConfigFile(string fileName)
		{
			FileInfo[] configs = new FileInfo[] {
				getConfigFileOrNull(),
				getDotConfigFileOrNull(),
				getInstanceDotConfigFileOrNull()
			};
			foreach (FileInfo config in configs)
			{
				// Only the three known config files can be returned, matched by exact,
				// case-sensitive file name. If nothing matches, nothing is written.
				if (config.Exists && config.Name == fileName) return config;
			}
			return null;
		}
		#endregion
	}
}
