/*
 * Handles agent control requests for garbage collection, process memory dumps and the files in the
 * service dump directory. Each request handler takes a result stream and an input packet. The
 * list, get and delete handlers work on AppConfig.ServiceDumpDir, and get and delete pass the
 * requested name through ResolveInDir so only paths inside that directory are touched.
 * DumpFullMemory writes a dump (a minidump on Windows, an external command run through RunBash
 * elsewhere) and a text report whose memory_dump_ prefix is one that servicedump_list lists.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using aries.@extension;
using aries.command.handler;
using System.Runtime.InteropServices;
using aries.Base;
using aries.control;
using aries.core;
using aries.lang;
using aries.net;
using aries.runtime.handler;


namespace aries.command.handler
{
    public class AgentControl
    {
        /// <summary>
        /// Forces a collection of every generation; the request data and result stream are not
        /// used, so the reply is empty.
        /// </summary>
        public void gc(MemoryStream _, InputPacketData __)
        {
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        /// <summary>
        /// Delegates to the shared ServiceDumpWorker instance and writes nothing to the result
        /// stream.
        /// </summary>
        public void servicedump(MemoryStream _, InputPacketData __)
        {
          ServiceDumpWorker.Instance.dump();
        }

        /// <summary>
        /// Creates a full process dump in the service dump directory and a text report beside it.
        /// It returns the dump path, or an empty string when no dump file exists afterwards.
        /// </summary>
        private static string DumpFullMemory()
        {
            string dir = AppConfig.ServiceDumpDir;
            // The same timestamp goes into both the report name and the dump name, so the two
            // files of one run can be paired.
            string dt = DateTime.Now.ToString("yyyyMMdd_hhmmss") ?? "";
            string fileName = string.Format("memory_dump_{0}_{1}.txt", AppConfig.agent_name.Replace(':', '-'), dt);
            string dumpFileName = InterceptionIndirect.ProcessName + "_" + AppConfig.agent_name.Replace(':', '-') + "_" + dt + ".dmp";

            string path = Path.Combine(dir, dumpFileName);
            string filePath = Path.Combine(dir, fileName);

            StringBuilder result = new StringBuilder();
            result.AppendLine(string.Format("{0} Creating... at {1}", DateTime.Now, path));
            result.AppendLine();
            // On Windows the dump is written in-process by MinidumpWriter; other platforms run a
            // shell command and append its output to the report.
            if (ProfilerInterop.IsWindowsPlatform == true)
            {
                MinidumpWriter.MakeDump(path, InterceptionIndirect.ProcessId);
            }
            else
            {
                // Without a configured stop-dump action, the command looks for createdump under
                // the directory of the resolved dotnet binary. Single quotes in the path are
                // rewritten as '\'' so the quoted path stays one shell word. A configured action
                // replaces the whole command.
                string shell = string.IsNullOrEmpty(ConfValue.s_stop_dump_action) || string.IsNullOrWhiteSpace(ConfValue.s_stop_dump_action) ?
                 "$(find $(dirname $(readlink -f $(which dotnet))) -name createdump) -u --name '" + path.Replace("'", "'\\''") + "'" : ConfValue.s_stop_dump_action;
                // The process id is appended as the last argument, whether the command is the
                // default or a configured one.
                shell = shell + " " + InterceptionIndirect.ProcessId.ToString();
                Logger.info("CM100", shell, false);
                result.Append(RunBash(shell));
            }
            // Success is judged only by whether the dump file now exists, not by the command
            // output.
            var fi = new FileInfo(path);
            if (fi.Exists)
            {
                // Size is whole megabytes, truncated: a 1,572,864,000 byte dump gives 1500,
                // printed with group separators.
                result.AppendLine("Size: " + ((int)(fi.Length / 1024 / 1024)).ToString("n0") + " MB");
                result.AppendLine();
                result.AppendLine("File: " + path);
                if (ProfilerInterop.IsWindowsPlatform)
                {
                    result.AppendLine("SOS: " + ApplicationConfiguration.GetNetFrameworkDirectory() + "sos.dll");
                    result.AppendLine("DAC: " + ApplicationConfiguration.GetNetFrameworkDirectory() + "mscordacwks.dll");
                }
                else
                {
                    result.AppendLine($"SOS: {Environment.CurrentDirectory}{Path.DirectorySeparatorChar}libsos.so");
                    result.AppendLine($"DAC: {Environment.CurrentDirectory}{Path.DirectorySeparatorChar}libmscordaccore.so");
                    result.AppendLine($"Plugin: {Environment.CurrentDirectory}{Path.DirectorySeparatorChar}libsosplugin.so");
                }
            }
            else
            {
                // An empty return tells callers no dump was produced; the report is still written
                // with the creating line and any command output.
                path = "";
            }

            File.WriteAllText(filePath, result.ToString());
            return path;
        }

        /// <summary>
        /// Runs cmd through /bin/bash -c and returns its standard output. On any failure, including
        /// a missing bash, the exception text is returned instead of thrown.
        /// </summary>
        public static string RunBash(string cmd)
        {
            try
            {
                // Double quotes are escaped because the command is wrapped in double quotes as the
                // -c argument.
                var escapedArgs = cmd.Replace("\"", "\\\"");
                var process = new System.Diagnostics.Process()
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "/bin/bash",
                        Arguments = $"-c \"{escapedArgs}\"",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    }
                };
                process.Start();
                // Output is read to the end before waiting, so the child cannot block on a full
                // output pipe while this thread waits for it to exit.
                string result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return result;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }

        /// <summary>
        /// Returns a table of this agent's text reports and .dmp files in the dump directory, with
        /// name, size and last write time per file. The dir and agent_id properties are set even
        /// when the directory is missing and the table is empty.
        /// </summary>
        public void servicedump_list(MemoryStream resultStream, InputPacketData _)
        {
          var dir = AppConfig.ServiceDumpDir;
          StreamTABLE table = new StreamTABLE(ServiceDumpListFields.names);
          if (Directory.Exists(dir))
          {
            string[] exts = new string[] { "*.txt", "*.dmp" };
            foreach (var ext in exts)
            {
              string[] serviceDumps = Directory.GetFiles(dir, ext);
              foreach (var serviceDump in serviceDumps)
              {
                var serviceDumpFileNameWithExt = "service_dump_" + AppConfig.agent_name.Replace(":", "-") + "_";
                var memoryDumpFileNameWithExt = "memory_dump_" + AppConfig.agent_name.Replace(":", "-") + "_";
                //파일명에 agent id를 같이 적으면, 정확하게 수행됨.
                string fileName = Path.GetFileName(serviceDump);
                FileInfo fileInfo = new FileInfo(serviceDump);
                // A text file is listed only if it has this agent's service_dump_ or memory_dump_
                // prefix; any .dmp file is listed whatever its name.
                if (fileName.StartsWith(serviceDumpFileNameWithExt) || fileName.StartsWith(memoryDumpFileNameWithExt) ||
                  fileName.EndsWith(".dmp"))
                {
                  table.AppendString(fileName, false);
                  table.AppendLong(fileInfo.Length, false);
                  //C# DateTime.Ticks(since 0001-01-01) -> Unixtime millis(since 1970.01.01)
                  table.AppendLong((long)((fileInfo.LastWriteTimeUtc.Ticks - 621355968000000000) / 10000), true);
                }
              }
            }
          }
          table.PutProperty("dir", dir);
          table.PutProperty("agent_id", AppConfig.AgentId);
          table.writeBytes(resultStream);
        }

        /// <summary>
        /// Sends the raw bytes of the dump-directory file named by fileName in the request map.
        /// Nothing is written when the directory or file is missing or the name resolves outside
        /// the directory; exceptions are only logged at debug level.
        /// </summary>
        public void servicedump_get(MemoryStream resultStream, InputPacketData packet)
        {
          MemoryStreamReader inputStream = packet.GetReadStream();
          try
          {
            TMAP tmap = (TMAP)TYPE.next(inputStream);
            string dir = AppConfig.ServiceDumpDir;
            if (!Directory.Exists(dir))
              return;
            string filePath = ResolveInDir(dir, tmap.stringValue("fileName"));
            if (filePath == null)
              return;
            FileInfo fileInfo = new FileInfo(filePath);
            if (!fileInfo.Exists)
              return;
            resultStream.WriteFile(fileInfo.FullName, 0, (int)fileInfo.Length);
          }
          catch (Exception e)
          {
            Logger.debug("CM100", e.ToString());
          }
        }

        /// <summary>
        /// Deletes the named file from the dump directory and writes OK only after the delete
        /// succeeds. Every failure, including a malformed request, leaves the result stream empty.
        /// </summary>
        public void servicedump_delete(MemoryStream resultStream, InputPacketData packet)
        {
          MemoryStreamReader reader = packet.GetReadStream();
          try
          {
            TMAP tmap = (TMAP) TYPE.next(reader);
            string dir = AppConfig.ServiceDumpDir;
            if (!Directory.Exists(dir))
              return;
            string file = ResolveInDir(dir, tmap.stringValue("fileName"));
            if (file == null || !File.Exists(file))
              return;
            File.Delete(file);
            resultStream.WriteOK();
          }
          catch
          {
          }
        }

      /// <summary>
      /// The returned dump path is discarded, so the requester gets an empty reply and only the
      /// files on disk show the outcome.
      /// </summary>
      internal void createMemoryDump(MemoryStream _, InputPacketData __)
        {
            AgentControl.DumpFullMemory();
        }

        /// <summary>
        /// Returns the full path of fileName inside dir, or null if it resolves elsewhere. The
        /// trailing separator keeps a sibling such as /data/dumps2 from passing as inside
        /// /data/dumps. For example, dir /data/dumps with ../x resolves to /data/x and gives null.
        /// A rooted fileName replaces dir in Path.Combine and is then rejected unless it points
        /// inside dir. Case is ignored only on Windows.
        /// </summary>
        private static string ResolveInDir(string dir, string fileName)
        {
            string baseDir = Path.GetFullPath(dir);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            StringComparison comparison = ProfilerInterop.IsWindowsPlatform ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return fullPath.StartsWith(prefix, comparison) ? fullPath : null;
        }

    }
}
