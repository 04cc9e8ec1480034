/*
 * Answers agent information requests: pending upgrade status, agent and profiler logs, classes in
 * assemblies, recently modified files, disk usage, loaded-class trees and configuration files.
 * Each handler reads an optional request map from the packet, gathers data from the file system,
 * reflection or LoadedClass, and writes one map, list, table or raw file content to the result
 * stream. Several handlers catch and log exceptions, so a failure can still produce an empty
 * reply. File reads driven by names in a request are limited by ResolveInDir or by matching the
 * known configuration file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using aries.@extension;
using aries.control;
using aries.core;
using aries.Base;
using aries.lang;
using aries.net;
using System.Diagnostics;

namespace aries.command.handler
{
  public class AgentInfo
  {


        /// <summary>
        /// Reports an upgrade only when Installer.exe in the application path has a non-empty file
        /// version that differs from the running version. The map then holds that version, a fixed
        /// false for requireJavaBaseJarUpgrade, and the install status byte. Otherwise, or on any
        /// exception, an empty map is written.
        /// </summary>
        public void getPendingUpgradeInfo(MemoryStream resultStream, InputPacketData _)
        {
            StreamTMAP resultTmap = new StreamTMAP();
            try
            {
                string pendingInstallerFileVersion = GetInstallerFileVersion();
                Logger.info("CM170", "PendingUpgradeVersion: " + pendingInstallerFileVersion + ", CurrentVersion: " + NetManager.VersionText);

                if (!string.IsNullOrEmpty(pendingInstallerFileVersion) && NetManager.VersionText != pendingInstallerFileVersion)
                {
                    resultTmap.Append("version", pendingInstallerFileVersion);
                    resultTmap.Append("requireJavaBaseJarUpgrade", false);

                    byte installStatus = GetInstallStatus(pendingInstallerFileVersion);
                    resultTmap.Append("agentResultCodeOrZero", installStatus);
                }
            }
            catch (FileNotFoundException e)
            {
                Logger.error("CM170", e.Message + ": " + e.FileName);
            }
            catch (Exception e)
            {
                Logger.error("CM170", e.ToString());
            }

            resultTmap.WriteBytes(resultStream);
        }
    
        /// <summary>
        /// Scans upgrade logs in the application directory (Installer.exe logs on Windows, dotnet
        /// logs elsewhere) for one that mentions "Version: " followed by the version. That log
        /// gives 1 if it also holds the completion text and 2 if not. The result is also 2 when no
        /// log matches or the scan fails.
        /// </summary>
        private byte GetInstallStatus(string versionText)
        {
            string versionString = String.Format("Version: {0}", versionText);
            string successString = "Installation completed.";

            string[] files;

            try
            {
                string searchPattern = null;
                if (ProfilerInterop.IsWindowsPlatform)
                {
                    searchPattern = "Installer.exe.*_upgrade.log";
                }
                else
                {
                    searchPattern = "dotnet.*_upgrade.log";
                }

                files = Directory.GetFiles(
                  ApplicationConfiguration.ApplicationPath,
                  searchPattern,
                  SearchOption.TopDirectoryOnly
                  );

                foreach (string filePath in files)
                {
                    string fileText = GetFileText(filePath);

                    // Files are checked in Directory.GetFiles order, so when several logs mention
                    // the same version, the first one found decides the result.
                    if (!string.IsNullOrEmpty(fileText) && fileText.IndexOf(versionString) != -1)
                        return (fileText.IndexOf(successString) != -1) ? (byte)0x01 : (byte)0x02;
                }
            }
            catch (Exception e)
            {
                Logger.error("CM170", e.ToString());
            }

            return 0x02;
        }

        /// <summary>
        /// Makes up to three reads and sleeps 100 ms after each failure, so a file briefly locked
        /// by another process can still be read. After three failures it returns an empty string,
        /// which the caller treats as no match.
        /// </summary>
        private string GetFileText(string filePath)
        {
            int retryCount = 3;
            while (retryCount-- > 0)
            {
                try { return File.ReadAllText(filePath); }
                catch { }

                Thread.Sleep(100);
            }
            return "";
        }

        /// <summary>
        /// Lists agent logs first and then today's profiler logs for this process. An exception
        /// stops the listing, but rows already added are still written.
        /// </summary>
        public void getLogList(MemoryStream resultStream, InputPacketData _)
        {
            StreamTABLE table = new StreamTABLE(AgentLogInfoFields.names);
            try
            {
                GetLogsFromLogDir(table);
            }
            catch (Exception e)
            {
                Logger.error("CM170", e.ToString());
            }

            table.writeBytes(resultStream);
        }

        private void GetLogsFromLogDir(StreamTABLE table)
        {
              AddFilesInLogs(table);
              AddFilesInLogProfiler(table);
        }

        /// <summary>
        /// Lists files in LogDir/profiler whose path contains this process's name, today's date as
        /// yyyyMMdd and the process id, sorted by path. Each row holds the full path, file name,
        /// last write time in Java milliseconds and length.
        /// </summary>
        private void AddFilesInLogProfiler(StreamTABLE table)
        {
          string dir = Path.Combine(AppConfig.LogDir, "profiler");
            if (string.IsNullOrEmpty(dir))
                return;
            if (!Directory.Exists(dir))
                return;
            var profiler_logs = new List<string>();

            string date = DateTime.Now.ToString("yyyyMMdd");
            string pid = InterceptionIndirect.ProcessId.ToString();

            string[] logFiles = Directory.GetFiles(dir);
            foreach (var logFilePath in logFiles)
            {
                // These are plain substring tests on the full path, directory part included.
                if (logFilePath.IndexOf(InterceptionIndirect.ProcessName) != -1 &&
                logFilePath.IndexOf(date) != -1 &&
                logFilePath.IndexOf(pid) != -1)
                {
                    profiler_logs.Add(logFilePath);
                }
      }

            profiler_logs.Sort();
            foreach (var logFilePath in profiler_logs)
            {
                FileInfo logFileInfo = new FileInfo(logFilePath);
                table.AppendTinyString(logFilePath, false);
                table.AppendTinyString(logFileInfo.Name, false);
                table.AppendLong(TimeUtil.ToJavaTimeMillis(logFileInfo.LastWriteTimeUtc), false);
                table.AppendLong(logFileInfo.Length, true);
            }
        }

        /// <summary>
        /// Lists log files directly in LogDir that contain "agent" in their path, sorted by path,
        /// with the same four columns as the profiler list.
        /// </summary>
        private void AddFilesInLogs(StreamTABLE table)
        {
            string dir = AppConfig.LogDir;
            if (string.IsNullOrEmpty(dir))
                return;
            var logs = new List<string>();

            string domain_id = $"_{ConfValue.s_domain_id}";
            string instanceId = $"_{AppConfig.InstanceId}";

            string[] logFiles = Directory.GetFiles(dir);
            foreach (var logFilePath in logFiles)
            {
                var idx = logFilePath.IndexOf("agent");
                // Because && binds tighter than ||, a file is kept if it has both the _domain and
                // _instance markers, or if ".log" starts 14 characters after "agent" (for example
                // "agent", an underscore and eight digits). Both indexes are first occurrences in
                // the full path. Paths without "agent" pass this test but are dropped by the idx
                // check.
                if (logFilePath.IndexOf(domain_id) != -1 && logFilePath.IndexOf(instanceId) != -1 ||
                    (idx == -1) || (logFilePath.IndexOf(".log") - idx == 14))
                {
                    if (idx != -1) logs.Add(logFilePath);
                }
            }
            logs.Sort();

            foreach (var logFilePath in logs)
            {
                FileInfo logFileInfo = new FileInfo(logFilePath);
                table.AppendTinyString(logFilePath, false);
                table.AppendTinyString(logFileInfo.Name, false);
                table.AppendLong(TimeUtil.ToJavaTimeMillis(logFileInfo.LastWriteTimeUtc), false);
                table.AppendLong(logFileInfo.Length, true);
            }
        }

        /// <summary>
        /// Sends at most the last 10 MB of a log named in the request, looking first in LogDir and
        /// then in its profiler subdirectory. A name that resolves outside the directory ends the
        /// request with no reply bytes.
        /// </summary>
        public void getLog(MemoryStream resultStream, InputPacketData packet)
        {
            string dir = AppConfig.LogDir;
            if (string.IsNullOrEmpty(dir))
                return;
            string fileName = ((TMAP)TYPE.next(packet.GetReadStream())).stringValue("fileName");
            string file_path = ResolveInDir(dir, fileName);
            if (file_path == null)
                return;
            FileInfo fi = new FileInfo(file_path);
            if (!fi.Exists)
            {
              // Only a missing file in LogDir leads to the profiler lookup; a name rejected by
              // ResolveInDir for LogDir returns before this point.
              file_path = ResolveInDir(Path.Combine(dir, "profiler"), fileName);
              if (file_path == null)
                  return;
              fi = new FileInfo(file_path);
            }
            if (!fi.Exists)
                return;
            try
            {
                // A 25 MB file gives offset 15 MB and length 10 MB; files under 10 MB are sent
                // whole from offset 0.
                int offset = Math.Max(0, (int)fi.Length - 10 * 1024 * 1024);
                int length = (int)fi.Length - offset;
                resultStream.WriteFile(file_path, offset, length);
            }
            catch (Exception e)
            {
                Logger.error("CM170", e.ToString());
            }
        }

        /// <summary>
        /// Only logs that the request is unsupported and writes nothing to the result stream.
        /// </summary>
        public void getLogListByPeriod(MemoryStream _, InputPacketData __)
        {
            Logger.error("CM170", "[getLogListByPeriod] NOT SUPPORTED YET");
        }

        /// <summary>
        /// Returns the full path of fileName inside dir, or null if it resolves elsewhere. The
        /// added trailing separator keeps a sibling directory with a longer name from matching, and
        /// case is ignored only on Windows.
        /// </summary>
        private static string ResolveInDir(string dir, string fileName)
        {
            string baseDir = Path.GetFullPath(dir);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            StringComparison comparison = ProfilerInterop.IsWindowsPlatform ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return fullPath.StartsWith(prefix, comparison) ? fullPath : null;
        }

        /// <summary>
        /// A missing installer or a null file version both give an empty string, which
        /// getPendingUpgradeInfo treats as no pending upgrade.
        /// </summary>
        private string GetInstallerFileVersion()
        {
            string installerFilePath = Path.Combine(ApplicationConfiguration.ApplicationPath, "Installer.exe");
            if (!File.Exists(installerFilePath))
                return "";

            var ver = FileVersionInfo.GetVersionInfo(installerFilePath);
            Logger.info("CM170", "InstallerFile: " + installerFilePath + "(" + ver.FileVersion + ")");
            return ver.FileVersion ?? "";
        }

    #region Search Class
        /// <summary>
        /// Requires searchType and countLimit in the request; if either is absent the reply is an
        /// empty map. Otherwise environment variables in directoryOrFileName are expanded, matching
        /// types are collected into limitedList, and count is that list's size.
        /// </summary>
        internal void searchClassFromDirectoryOrFile(MemoryStream resultStream, InputPacketData packet)
        {
            TMAP tmap = (TMAP)TYPE.next(packet.GetReadStream());
            BYTE searchType = tmap.get("searchType") as BYTE;
            INT countLimit = tmap.get("countLimit") as INT;
            StreamTMAP resultTmap = new StreamTMAP();
            if (searchType != null && countLimit != null)
            {
                string inputedFileName = tmap.getString("directoryOrFileName");
                StreamTLIST list = new StreamTLIST();
                int limit = countLimit.intValue();
                if (!string.IsNullOrEmpty(inputedFileName))
                {
                    var strPath = Environment.ExpandEnvironmentVariables(inputedFileName);
                    // limit is passed by ref and shared by every file searched, so it caps the
                    // total number of types, not the number per assembly.
                    searchClass(list, strPath, searchType.byteValue(), ref limit);
                }
                resultTmap.Append("count", list.Count);
                resultTmap.Append("limitedList", list);
            }
            resultTmap.WriteBytes(resultStream);
        }

        /// <summary>
        /// "*" stands for the site path. A directory is searched through its top-level .dll files.
        /// Any other path is resolved to one assembly, whose types are listed with its location,
        /// its last write time in UTC Java milliseconds and the current app domain id.
        /// </summary>
        private void searchClass(StreamTLIST list, string directoryOrFileName, byte searchType, ref int countLimit)
        {
            if (directoryOrFileName == "*")
            {
                directoryOrFileName = ApplicationConfiguration.SitePath;
            }

            if (Directory.Exists(directoryOrFileName))
            {
                searchClassInDirectory(list, directoryOrFileName, searchType, ref countLimit);
            }
            else
            {
                Assembly a = GetAssembly(directoryOrFileName);

                if (a == null)
                    return;

                long currentDomainId = ProfilerInterop.GetAppDomainID();

                DateTime lastmodified = File.GetLastWriteTime(a.Location);
                long lastModifiedAsJavaTimeMillis = lastmodified.ToUniversalTime().ToJavaTimeMillis();

                string directory = Path.GetDirectoryName(a.Location) ?? "";
                string fileName = Path.GetFileName(a.Location);
                searchClassInFile(list, currentDomainId, a, lastModifiedAsJavaTimeMillis, directory, fileName, searchType, ref countLimit);
            }
        }
       
        /// <summary>
        /// A loaded assembly whose location equals the argument (ignoring case) is returned at
        /// once. Failing that, the result is the last loaded assembly whose file name ends the
        /// argument. In-memory modules and assemblies without a location are skipped. Only on
        /// Windows is an unloaded file then loaded for reflection only; elsewhere the result is
        /// null.
        /// </summary>
        private Assembly GetAssembly(string directoryOrFileName)
        {
            Assembly eqAssembly = null;
            foreach (Assembly loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (loadedAssembly.ManifestModule.Name == "<In Memory Module>")
                {
                    continue;
                }

                if (String.Equals(loadedAssembly.Location, directoryOrFileName, StringComparison.OrdinalIgnoreCase))
                {
                    return loadedAssembly;
                }

                if (string.IsNullOrEmpty(loadedAssembly.Location))
                {
                    continue;
                }

                var fileName = Path.GetFileName(loadedAssembly.Location);
                // With several loaded copies of the same file name, the one enumerated last is
                // used.
                if (directoryOrFileName.EndsWith(fileName, StringComparison.OrdinalIgnoreCase))
                {
                    eqAssembly = loadedAssembly;
                }
            }
            if(eqAssembly != null)
              return eqAssembly;

            if (File.Exists(directoryOrFileName))
            {
              if(ProfilerInterop.IsWindowsPlatform)
              {
                try
                {
                    return Assembly.ReflectionOnlyLoadFrom(directoryOrFileName);
                }
                catch (Exception e)
                {
                    Logger.info("CM170", e.ToString(), false);
                    return null;
                }
              }
            }
            return null;
        }

        /// <summary>
        /// Only files directly in the directory are searched. Each one goes back through
        /// searchClass, so off Windows a file that is not already loaded yields nothing. A failing
        /// file is skipped, and the loop stops once the shared limit reaches zero.
        /// </summary>
        private void searchClassInDirectory(StreamTLIST list, string directoryOrFileName, byte searchType, ref int countLimit)
        {
            try
            {
                string[] targetFiles = Directory.GetFiles(directoryOrFileName, "*.dll");
                foreach (string targetFile in targetFiles)
                {
                    string targetFileName = Path.GetFileName(targetFile);

                    try
                    {
                        searchClass(list, targetFile, searchType, ref countLimit);
                    }
                    catch
                    {
                        continue;
                    }
                    if (countLimit <= 0)
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends one map per type, filtered by searchType: 2 keeps only types the profiler
        /// reports as loaded, 1 only those not loaded, and any other value keeps all. With a limit
        /// of 5, an assembly with 3 kept types leaves 2 for the next file.
        /// </summary>
        private void searchClassInFile(StreamTLIST list, long currentDomainId, Assembly asm, long fileDateTime, 
            string directory, string fileName, byte searchType, ref int countLimit)
        {
            foreach (Type type in asm.GetTypes())
            {
                StreamTMAP tmap = new StreamTMAP();
                long methodTableAddr = 0;
                bool isLoaded = false;

                try
                {
                    // The type handle value is the method table address given to the profiler. If
                    // reading it or the profiler call throws, the type counts as not loaded.
                    methodTableAddr = type.TypeHandle.Value.ToInt64();
                    isLoaded = ProfilerInterop.IsLoadedClass(currentDomainId, methodTableAddr);
                }
                catch
                {
                }
                if (searchType == 2 && !isLoaded) continue;
                if (searchType == 1 && isLoaded) continue;

                tmap.Append("className", type.FullName);
                tmap.Append("lastModified", fileDateTime);
                tmap.Append("jarFileName", fileName);
                tmap.Append("directory", directory);
                tmap.Append("used", isLoaded);
                list.Append(tmap);
                // The decrement comes before the check, so a limit of zero or less still lets one
                // type through before stopping.
                countLimit--;
                if (countLimit <= 0)
                    break;
            }
        }

        #endregion


        /// <summary>
        /// Requires stime, etime and countLimit. With those present, the search runs if both times
        /// are non-zero or the limit is non-zero; otherwise an empty map is written. The reply
        /// holds count, limitedList and a result code.
        /// </summary>
        internal void searchModifiedFile(MemoryStream resultStream, InputPacketData packet)
        {
            TMAP map = (TMAP)TYPE.next(packet.GetReadStream());
            LONG startTimeLONG = map.get("stime") as LONG;
            LONG endTimeLONG = map.get("etime") as LONG;
            string directoryName = map.getString("directoryName");
            INT countLimit = map.get("countLimit") as INT;

            TMAP resultMap = new TMAP();
            if (startTimeLONG != null && endTimeLONG != null && countLimit != null && (startTimeLONG.longValue() != 0 && endTimeLONG.longValue() != 0 || countLimit.intValue() != 0))
            {
                try
                {
                    // Request times are UTC milliseconds; they are converted to local time to
                    // compare with FileInfo.LastWriteTime, which is local.
                    DateTime startTime = TimeUtil.MillisToDateTime(startTimeLONG.longValue(), DateTimeKind.Utc).ToLocalTime();
                    DateTime endTime = TimeUtil.MillisToDateTime(endTimeLONG.longValue(), DateTimeKind.Utc).ToLocalTime();
                    TLIST foundFileList = new TLIST();
                    byte resultCode = (byte)ModifiedFileSearchResultCode.Success;
                    int foundFileCount = 0;
                    string absDirectory;
                    if (isRestrictedDirectory(directoryName, out absDirectory))
                    {
                        resultCode = (byte)ModifiedFileSearchResultCode.RestrictedDirectoryAccess;
                    }
                    else if (Directory.Exists(absDirectory))
                    {
                        // A directory that does not exist gives Success with an empty list and a
                        // count of zero.
                        resultCode = GetDirList(absDirectory, startTime, endTime, countLimit.intValue(), foundFileList, ref foundFileCount);
                    }

                    resultMap.put("count", new INT(foundFileCount));
                    resultMap.put("limitedList", foundFileList);
                    resultMap.put("searchModifiedFileResultCode", new BYTE(resultCode));
                }
                catch (Exception ex)
                {
                    Logger.info("CM170", "SearchModifiedFile - " + ex.ToString(), false);
                }
            }
            resultMap.writeBytesToStream(resultStream);
        }

        /// <summary>
        /// Walks every file under absPath recursively and keeps those whose last write time is
        /// within startTime and endTime, inclusive. The limit is checked before adding, so at most
        /// maxFileList files are kept: a limit of 2 with 3 matches returns 2 entries and
        /// ExceedCountLimit. After 3 seconds the code becomes Timeout, but this is checked only
        /// when a file matches. searchedCount is the number of entries kept.
        /// </summary>
        private byte GetDirList(string absPath, DateTime startTime, DateTime endTime, int maxFileList, TLIST list, ref int searchedCount)
        {
            byte resultCode = (byte)ModifiedFileSearchResultCode.Success;
            int addedCount = 0;
            DateTime searchStartTime = DateTime.Now;
            try
            {
                // The whole recursive listing is built before filtering, so an exception while
                // listing leaves the list empty with Success.
                string[] fileNames = Directory.GetFiles(absPath, "*.*", SearchOption.AllDirectories);
                foreach (string fileName in fileNames)
                {
                    FileInfo fi = new FileInfo(fileName);
                    if (fi.LastWriteTime < startTime )
                        continue;

                    if(fi.LastWriteTime > endTime)
                      continue;
                    
                    TMAP fileInfoTMAP = new TMAP();
                    fileInfoTMAP.put("fileName", new STRING(fi.Name));
                    fileInfoTMAP.put("directory", new STRING(fi.DirectoryName));
                    fileInfoTMAP.put("lastModified", new LONG(fi.LastWriteTime.ToUniversalTime().ToJavaTimeMillis()));
                    fileInfoTMAP.put("size", new LONG(fi.Length));

                    addedCount++;
                    if (addedCount > maxFileList)
                    {
                        resultCode = (byte)ModifiedFileSearchResultCode.ExceedCountLimit;
                        break;
                    }

                    if ((DateTime.Now - searchStartTime).TotalMilliseconds >= 3000)
                    {
                        resultCode = (byte)ModifiedFileSearchResultCode.Timeout;
                        break;
                    }

                    list.add(fileInfoTMAP);
                }
            }
            catch (Exception ex)
            {
                Logger.info("CM170", ex.ToString(), false);
            }
            searchedCount = list.size();
            return resultCode;
        }

        /// <summary>
        /// Returns true when the path must not be scanned: an empty path, a root, a last folder
        /// named Windows, Program Files, Program Files (x86) or Users, or a path whose text after
        /// the first three characters starts with Windows, Program Files or Users. All name tests
        /// ignore case. absPath receives the expanded full path.
        /// </summary>
        private bool isRestrictedDirectory(string path, out string absPath)
        {
            absPath = "";
            if (string.IsNullOrEmpty(path))
                return true;

            path = Environment.ExpandEnvironmentVariables(path);

            var cwd = Environment.CurrentDirectory;
            // A rooted path replaces cwd in Path.Combine, so only relative input is resolved
            // against the current directory.
            string str = Path.Combine(cwd, path);
            // A bare drive such as "D:" becomes "D:\" so that GetFullPath yields the drive root,
            // which the root check then rejects.
            if (str.Length == 2 && str[1] == ':')
              str += "\\";

            absPath = Path.GetFullPath(str);

            if (Path.GetPathRoot(absPath) == absPath)
              return true;

            string fileName = Path.GetFileName(absPath).ToUpper();
            if (fileName == "WINDOWS" || fileName == "PROGRAM FILES" || fileName == "PROGRAM FILES (X86)" || fileName == "USERS")
                return true;

            if (absPath.Length >= 3)
            {
                // On a drive-letter path the first three characters are the "X:\" prefix, so
                // "C:\Windows\Temp" gives "WINDOWS\TEMP" and is refused.
                string subPath = absPath.Substring(3).ToUpper();
                if (subPath.IndexOf("WINDOWS") == 0 || subPath.IndexOf("PROGRAM FILES") == 0 ||
                    subPath.IndexOf("USERS") == 0)
                    return true;
            }

            return false;
        }

        internal void getDiskUsageByFileSystem(MemoryStream resultStream, InputPacketData _)
        {
            WriteDiskInfo(resultStream);
        }

        /// <summary>
        /// Writes a map from each drive's name to three longs: total size, free space available to
        /// this process, and total free space. A drive that throws while being read is logged and
        /// left out.
        /// </summary>
        internal void WriteDiskInfo(MemoryStream resultStream)
        {
            TMAP tmap = new TMAP();
            try
            {
                var diskInfoList = DriveSystemInfo.GetDrives();
                foreach (DriveSystemInfo diskInfo in diskInfoList)
                {
                    try
                    {
                        LONGS longs = new LONGS(3);
                        longs.set(0, diskInfo.TotalSize);
                        longs.set(1, diskInfo.AvailableFreeSpace);
                        longs.set(2, diskInfo.TotalFreeSpace);

                        tmap.put(diskInfo.GetName(), longs);
                    }
                    catch (Exception e)
                    {
                        Logger.info("CM170", e.ToString(), false);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.info("CM170", e.ToString(), false);
            }
            tmap.writeBytesToStream(resultStream);
        }

        /// <summary>
        /// The reply is a single byte holding AgentConfig.HasPendingOptions.
        /// </summary>
        internal void isPendingAdvancedAgentOptions(MemoryStream resultStream, InputPacketData _)
        {
          BYTE hasPendingOptionsByte = new BYTE(AgentConfig.HasPendingOptions);
          hasPendingOptionsByte.writeBytesToStream(resultStream);
        }

        /// <summary>
        /// LoadedClass rehashes its assembly list before the request is read. searchType,
        /// countLimit and onlyProfilable must all be present, or the reply is an empty map.
        /// </summary>
        internal void searchLoadedClassAsList(MemoryStream resultStream, InputPacketData packet)
        {
            LoadedClass.RehashAssemblyList();
            TMAP reqMap = (TMAP)TYPE.next(packet.GetReadStream());
            BYTE searchType = reqMap.get("searchType") as BYTE;
            INT countLimit = reqMap.get("countLimit") as INT;
            BYTE onlyProfilable = reqMap.get("onlyProfilable") as BYTE;

            if (searchType == null ||
                countLimit == null ||
                onlyProfilable == null)
            {
                TMAP.EmptyInstance.writeBytesToStream(resultStream);
                return;
            }

            byte searchTypeVal = searchType.byteValue();
            string keyword = reqMap.getString("keyword");
            int limit = countLimit.intValue();
            bool isOnlyProfilable = onlyProfilable.boolValue();
            
            //assembly list와 loadedmap이 다름에 대한 로그
            Logger.info("CM170", "searchLoadedClassAsList - AppDomainID: " + LoadedClass.GetCurrentAppDomainID().ToString("x"), false);

            LoadedClass.GetLoadedClassInfo(searchTypeVal, keyword, limit, isOnlyProfilable)
                .writeBytesToStream(resultStream);
        }

        /// <summary>
        /// The tree path is joined with dots and its length gives the depth, so
        /// ["System","Collections"] asks for nodes under System.Collections at depth 2. A missing
        /// treePath or onlyProfilable gives an empty list.
        /// </summary>
        internal void searchChildLoadedClassNodes(MemoryStream resultStream, InputPacketData packet)
        {
            LoadedClass.RehashAssemblyList();
            TMAP reqMap = (TMAP)TYPE.next(packet.GetReadStream());
            STRINGS treePath = reqMap.get("treePath") as STRINGS;
            BYTE onlyProfilable = reqMap.get("onlyProfilable") as BYTE;

            if (treePath == null ||
                onlyProfilable == null)
            {
                TLIST.EmptyInstance.writeBytesToStream(resultStream);
                return;
            }

            bool isOnlyProfilable = onlyProfilable.boolValue();
            string keyword = treePath.Join(".");

            LoadedClass.GetLoadedClassInfo(treePath.Length, keyword, isOnlyProfilable)
                .writeBytesToStream(resultStream);
        }

        /// <summary>
        /// Lists the local, server and instance configuration files in that order and leaves out
        /// missing ones. When the environment says to ignore configuration files, the list is
        /// empty.
        /// </summary>
        internal void getConfigFileList(MemoryStream resultStream, InputPacketData _)
        {
            TLIST list = new TLIST();
            try
            {
                if (!EnvironmentIndirect.IsIgnoreConfigFile)
                {
                    addConfig(list, getConfigFileOrNull());
                    addConfig(list, getDotConfigFileOrNull());
                    addConfig(list, getInstanceDotConfigFileOrNull());
                }
            }
            catch (Exception e)
            {
                Logger.info("CM170", e.ToString(), false);
            }

            list.writeBytesToStream(resultStream);
        }

        /// <summary>
        /// Returns a FileInfo even when the file is missing; addConfig and GetConfigFile check
        /// Exists.
        /// </summary>
        private FileInfo getInstanceDotConfigFileOrNull()
        {
            return new FileInfo(AppConfig.getConfigFileName(ConfFileType.Instance, AppConfig.InstanceId));
        }

        public FileInfo getConfigFileOrNull()
        {
            return new FileInfo(AppConfig.getConfigFileName(ConfFileType.Local, 0));
        }

        public FileInfo getDotConfigFileOrNull()
        {
            return new FileInfo(AppConfig.getConfigFileName(ConfFileType.Server, 0));
        }

        /// <summary>
        /// Each entry holds the full path, name, last write time in UTC Java milliseconds and
        /// length.
        /// </summary>
        internal void addConfig(TLIST list, FileInfo fi)
        {
            if (fi == null || !fi.Exists)
                return;
            TMAP info = new TMAP();
            info.put("path", new TINY_STRING(fi.FullName));
            info.put("name", new TINY_STRING(fi.Name));
            info.put("lastModified", new LONG(fi.LastWriteTimeUtc.ToJavaTimeMillis()));
            info.put("length", new LONG(fi.Length));
            list.add(info);
        }

        /// <summary>
        /// Sends the whole content of the configuration file whose name equals the request's
        /// fileName; if no file matches, nothing is written.
        /// </summary>
        internal void getConfigFile(MemoryStream resultStream, InputPacketData packet)
        {
            TMAP config = (TMAP)TYPE.next(packet.GetReadStream());
            string configFileName = config.getString("fileName");
            try
            {
                FileInfo f = GetConfigFile(configFileName);
                if (f != null)
                {
                    resultStream.WriteFile(f.FullName, 0, (int)f.Length);
                }
            }
            catch (Exception e)
            {
                Logger.info("CM170", e.ToString(), false);
            }
        }

        /// <summary>
        /// Only the three known configuration files are candidates, and the match is on the bare
        /// file name, compared case-sensitively. The first existing match in local, server,
        /// instance order is returned.
        /// </summary>
        private FileInfo GetConfigFile(string fileName)
        {
            FileInfo[] fileInfos =
            {
                        getConfigFileOrNull(),
                        getDotConfigFileOrNull(),
                        getInstanceDotConfigFileOrNull()
                    };

            foreach (FileInfo fi in fileInfos)
            {
                if (fi.Exists && (fi.Name == fileName))
                {
                    return fi;
                }
            }

            return null;
        }
  }
}
