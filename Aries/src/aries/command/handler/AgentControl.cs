/*
 * Handles agent maintenance commands. They force a full garbage collection, start a service dump
 * and write a full memory dump of this process. They also list, send and delete the files in
 * AppConfig.ServiceDumpDir. Commands that take a file name combine it with that directory and pass
 * the result through IsInsideDirectory before touching the file. gc, servicedump and
 * createMemoryDump write nothing to the result stream. RunBash is a static helper that runs a
 * command line through /bin/bash and returns what it printed.
 */
using System;
using System.IO;
using System.Web.Hosting;
using System.Diagnostics;
using System.Text;
using aries.@extension;
using aries.lang;
using aries.net;
using aries.control;
using aries.core;
using aries.runtime.handler;
using System.Net.Sockets;
using System.Collections.Concurrent;
using aries.runtime.tracer;
using aries.lang.profile;
using aries.lang.record;
using aries.runtime;

namespace aries.command.handler
{
    public class AgentControl
    {
        /// <summary>
        /// Forces a collection of every generation and returns when the call completes.
        /// </summary>
        public void gc(MemoryStream resultStream, InputPacketData packet)
        {
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        public void servicedump(MemoryStream resultStream, InputPacketData packet)
        {
        	ServiceDumpWorker.Instance.dump();
        }

        /// <summary>
        /// Writes a minidump of the current process plus a text file describing it, both named with
        /// the agent name and a yyyyMMdd_HHmmss timestamp. Colons in the agent name become '-', so
        /// an agent a:b gives memory_dump_a-b_&lt;timestamp&gt;.txt. The text file is written
        /// whether or not the dump appeared. The method returns the dump path, or an empty string
        /// when no dump file exists.
        /// </summary>
        private static String DumpFullMemory()
        {
			string baseDir = AppConfig.ServiceDumpDir;
            DateTime now = DateTime.Now;
            string nowstr = now.ToString("yyyyMMdd_HHmmss");
            string infoName = String.Format("memory_dump_{0}_{1}.txt", AppConfig.agent_name.Replace(':', '-'), nowstr);
            string dumpName = InterceptionIndirect.ProcessName + "_" + AppConfig.agent_name.Replace(':', '-') + "_" + nowstr + ".dmp";

            string dumpPath = Path.Combine(baseDir, dumpName);
            string infoFile = Path.Combine(baseDir, infoName);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("{0} Creating... at {1}", DateTime.Now, dumpPath));
            sb.AppendLine();

            MinidumpWriter.MakeDump(dumpPath, InterceptionIndirect.ProcessId);

            FileInfo fiDump = new FileInfo(dumpPath);

            if (fiDump.Exists)
            {
                // Integer division truncates, so a 5,500,000-byte dump is shown as 5 MB.
                sb.AppendLine("Size: " + ((int)(fiDump.Length / 1024 / 1024)).ToString("n0") + " MB");
                sb.AppendLine();
                sb.AppendLine("File: " + dumpPath);
                sb.AppendLine("SOS: " + ApplicationConfiguration.GetNetFrameworkDirectory() + "sos.dll");
                sb.AppendLine("DAC: " + ApplicationConfiguration.GetNetFrameworkDirectory() + "mscordacwks.dll");
            }
            else
            {
                dumpPath = "";
            }

            File.WriteAllText(infoFile, sb.ToString());

            return dumpPath;
        }

        /// <summary>
        /// Double quotes are escaped so the command survives being wrapped in -c "...". Standard
        /// output is read to the end before WaitForExit, so a large output cannot fill the pipe and
        /// stall the child. Standard error is not captured. On an exception the exception text is
        /// returned in place of output.
        /// </summary>
        public static String RunBash(String cmd)
        {
            // escapes special chars, absolute must.
            try
            {
                string escapedArgs = cmd.Replace("\"", "\\\"");

                var process = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "/bin/bash",
                        Arguments = "-c \"" + escapedArgs + "\"",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    }
                };
                process.Start();
                string result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return result;
            }
            catch(Exception e)
            {
                return e.ToString();
            }
        }
        
        /// <summary>
        /// Lists files matching *.txt and *.dmp in the dump directory as name, size and last-write
        /// time rows. A file is listed if its name starts with this agent's service_dump_ or
        /// memory_dump_ prefix, or if it ends in .dmp whatever the prefix. A missing directory
        /// yields an empty table that still carries the dir and agent_id properties.
        /// </summary>
        public void servicedump_list(MemoryStream resultStream, InputPacketData packet)
        {
            string baseDir = AppConfig.ServiceDumpDir;
            StreamTABLE list = new StreamTABLE(ServiceDumpListFields.names);
            if (Directory.Exists(baseDir))
            {
                string[] globPatterns = new string[] { "*.txt", "*.dmp" };

                foreach (string globPattern in globPatterns)
                {
                    foreach (string s in Directory.GetFiles(baseDir, globPattern))
                    {
                        string serviceDumpNamePrefix = "service_dump_" + AppConfig.agent_name.Replace(":", "-") + "_";
                        string memoryDumpNamePrefix = "memory_dump_" + AppConfig.agent_name.Replace(":", "-") + "_";
                        string fileName = Path.GetFileName(s);
                        FileInfo fi = new FileInfo(s);

                        if (fileName.StartsWith(serviceDumpNamePrefix) ||
                            fileName.StartsWith(memoryDumpNamePrefix) ||
                            fileName.EndsWith(".dmp"))
                        {
                            list.AppendString(fileName, false);
                            list.AppendLong(fi.Length, false);
                            // Subtracting the tick count of 1970-01-01 and dividing by 10,000
                            // turns UTC ticks into Unix milliseconds; a value 10,000,000 ticks
                            // past that epoch gives 1000.
                            list.AppendLong((fi.LastWriteTimeUtc.Ticks - 621355968000000000L) / 10000, true);
                        }
                    }
                }
            }

            list.PutProperty("dir", baseDir);
            list.PutProperty("agent_id", AppConfig.AgentId);
            list.writeBytes(resultStream);
        }

        /// <summary>
        /// Sends the named dump file in full. A missing directory, a path outside it or a missing
        /// file returns without writing, and exceptions are logged at debug level.
        /// </summary>
        public void servicedump_get(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader param = packet.GetReadStream();
            try
            {
                TMAP kv = (TMAP)TYPE.next(param);

                string baseDir = AppConfig.ServiceDumpDir;
                if (!Directory.Exists(baseDir))
                    return;

                // Path.Combine returns the second argument unchanged when it is rooted, so the
                // containment check below is what keeps the path inside baseDir.
                string path = Path.Combine(baseDir, kv.stringValue("fileName"));
                if (!IsInsideDirectory(baseDir, path))
                    return;

                FileInfo fi = new FileInfo(path);
                if (!fi.Exists)
                    return;

                // The file length is cast to int for the write.
                aries.lang.ProtocolExtension.WriteFile(resultStream, fi.FullName, 0, (int)fi.Length);
            }
            catch (Exception e)
            {
                Base.Logger.debug("CM100", e.ToString(), true);
            }
        }

        /// <summary>
        /// Deletes the named dump file and writes OK only after File.Delete returns. Every failure
        /// path, including exceptions, returns without writing anything.
        /// </summary>
        public void servicedump_delete(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader param = packet.GetReadStream();
            try
            {
                TMAP kv = (TMAP)TYPE.next(param);

                string baseDir = AppConfig.ServiceDumpDir;
                if (!Directory.Exists(baseDir))
                    return;

                string path = Path.Combine(baseDir, kv.stringValue("fileName"));
                if (!IsInsideDirectory(baseDir, path))
                    return;

                if (!File.Exists(path))
                    return;

                File.Delete(path);

                aries.lang.ProtocolExtension.WriteOK(resultStream);
            }
            catch
            {
            }
        }

        internal void createMemoryDump(MemoryStream resultStream, InputPacketData packet)
        {
            // The returned dump path is discarded and nothing is written to the result stream.
            DumpFullMemory();
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath, so ".." segments are collapsed before
        /// comparing. The root gets a trailing separator so that a sibling folder such as /dumps2
        /// is not accepted as inside /dumps. The comparison is ordinal and case-sensitive. For
        /// example, /dumps/../x resolves to /x and is rejected.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }
    }
}
