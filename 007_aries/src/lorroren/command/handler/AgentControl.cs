/*
 * Carries out agent control commands for forced garbage collection, service dumps and full memory
 * dumps. Dumps are listed, downloaded and deleted only in the service dump directory from
 * AppConfig. Memory dumps are written on Windows through MinidumpWriter and elsewhere by a shell
 * command. A text header file is written next to each dump, with its size and the debugger helper
 * paths.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics;

using System.Xml.Serialization;
using System.IO;
using System.Text;


using lorroren.util;
using lorroren.control;
using lorroren.core;
using lorroren.net;
using lorroren.lang;
using lorroren.Base;
using lorroren.@extension;
using lorroren.runtime.handler;

namespace lorroren.command.handler
{
    public class AgentControl
    {
        public void gc(MemoryStream a, InputPacketData _2)
        {
            // Forces a blocking collection of all generations.
            System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
        }

        public void servicedump(MemoryStream a, InputPacketData _2)
        {
            ServiceDumpWorker.Instance.dump();
        }


        /// <summary>
        /// Writes a process dump and a header text file into the service dump directory. It returns
        /// the dump path, or "" when no dump file exists afterwards.
        /// </summary>
        private static string DumpFullMemory()
        {
            string dirPath = AppConfig.ServiceDumpDir;
            DateTime now = System.DateTime.Now;
            string date = now.ToString("yyyyMMdd_hhmmss") ?? "";
            // Colons in the agent name become '-' in both file names. The header uses the
            // "memory_dump_" prefix that servicedump_list looks for.
            string dumpFileNameHeader = $"memory_dump_{lorroren.control.AppConfig.agent_name.Replace(':', '-')}_{date}.txt";

            string dumpFileName = $"{InterceptionIndirect.ProcessName}_{lorroren.control.AppConfig.agent_name.Replace(':', '-')}_{date}.dmp";
            string dumpFileFilePath = System.IO.Path.Combine(dirPath, dumpFileName);
            string dumpFileHeaderPath = System.IO.Path.Combine(dirPath, dumpFileNameHeader);

            
            StringBuilder builder = new StringBuilder();
            builder.AppendLine($"{DateTime.Now} Creating... at {dumpFileFilePath}");
            builder.AppendLine();
            if (ProfilerInterop.IsWindowsPlatform)
            {
                MinidumpWriter.MakeDump(dumpFileFilePath, InterceptionIndirect.ProcessId);
            }
            else
            {
                string command = ConfValue.s_stop_dump_action;
                 // When no custom stop-dump command is configured, the default finds createdump in
                 // the directory of the resolved dotnet binary. It names the dump with single
                 // quotes escaped for the shell.
                 if (String.IsNullOrEmpty(ConfValue.s_stop_dump_action) || String.IsNullOrWhiteSpace(ConfValue.s_stop_dump_action))
                 {
                     command = "$(find $(dirname $(readlink -f $(which dotnet))) -name createdump) -u --name '" + dumpFileFilePath.Replace("'", "'\\''") + "'";
                 }
                // The process ID is always appended last, so a custom command must accept it as
                // its final argument.
                command += " " + InterceptionIndirect.ProcessId.ToString();
                Logger.info("CM100", command, false);
                // The command's standard output, or the exception text if launching failed,
                // becomes part of the header.
                builder.Append(RunBash(command));
            }

            FileInfo fi = new FileInfo(dumpFileFilePath);
            if (fi.Exists)
            {
               
                // Size is reported in whole megabytes, for example a 3,145,728-byte file gives "3
                // MB".
                builder.AppendLine($"Size: {(fi.Length / 1024L / 1024L).ToString("n0")} MB");
                builder.AppendLine();
                builder.AppendLine($"File: {dumpFileFilePath}");
                if (ProfilerInterop.IsWindowsPlatform)
                {
                    builder.AppendLine($"SOS: {ApplicationConfiguration.GetNetFrameworkDirectory()}sos.dll");
                    builder.AppendLine($"DAC: {ApplicationConfiguration.GetNetFrameworkDirectory()}mscordacwks.dll");
                }
                else
                {
                    builder.AppendLine($"SOS: {Environment.CurrentDirectory}{Path.DirectorySeparatorChar}libsos.so" );
                    builder.AppendLine($"DAC: {Environment.CurrentDirectory}{Path.DirectorySeparatorChar}libmscordaccore.so");
                    builder.AppendLine($"Plugin: {Environment.CurrentDirectory}{Path.DirectorySeparatorChar}libsosplugin.so");
                }
            }
            else
            {
                // The header is written even when no dump was produced, and the empty return tells
                // the caller that.
                dumpFileFilePath = "";
            }
            System.IO.File.WriteAllText(dumpFileHeaderPath, builder.ToString());
            return dumpFileFilePath;

        }



        /// <summary>
        /// Runs the command through /bin/bash -c and returns its standard output. Any exception is
        /// returned as text instead of thrown, so callers cannot tell failure from output by type.
        /// </summary>
        public static string RunBash(string cmd)
        {
            try
            {
                // Double quotes are escaped because the whole command is wrapped in double quotes
                // for -c.
                string escapedArgs = cmd.Replace("\"", "\\\"");
                var process = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "/bin/bash",
                        Arguments = $"-c \"{escapedArgs}\"",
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
        public void servicedump_list(System.IO.MemoryStream resultStream, InputPacketData a)
        {
            string dirPath = AppConfig.ServiceDumpDir;
            // Each matching file adds three values in order: name, size in bytes and last-write
            // time.
            StreamTABLE output = new StreamTABLE(ServiceDumpListFields.names);
            
            if (Directory.Exists(dirPath))
            {
                string[] searchPatterns = new string[]{ "*.txt", "*.dmp" } ;
                foreach (string searchPattern in searchPatterns)
                {

                    foreach (string path in Directory.GetFiles(dirPath, searchPattern)) 
                    {
                        string prefix = "service_dump_" + AppConfig.agent_name.Replace(":", "-") + "_";
                        string prefix2 = "memory_dump_" + AppConfig.agent_name.Replace(":", "-") + "_";
                        string name = System.IO.Path.GetFileName(path);
                        FileInfo fi = new FileInfo(path);

                        // .txt files are listed only with this agent's service or memory dump
                        // prefix. Every .dmp file in the directory is listed.
                        if ((name.StartsWith(prefix))
                             || (name.StartsWith(prefix2))
                             || (name.EndsWith(".dmp"))
                            )
                        {
                            output.AppendString(name, false);
                            output.AppendLong(fi.Length, false);
                            // Converts UTC ticks to milliseconds since the Unix epoch, because
                            // 621355968000000000 is the tick count at 1970-01-01.
                            output.AppendLong((fi.LastWriteTimeUtc.Ticks - 621355968000000000L) / 10000L, true);
                        }

                    }
                }
            }
            output.PutProperty("dir", dirPath);
            output.PutProperty("agent_id", AppConfig.AgentId);

            output.writeBytes(resultStream);

        }

        public void servicedump_get(System.IO.MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader reader = packet.GetReadStream();
            try
            {
                TMAP entry = (TMAP)TYPE.next(reader);
                string dir = AppConfig.ServiceDumpDir;
                if (!Directory.Exists(dir))
                {
                    return;
                }
                // Path.GetFileName drops any directory part of the requested name, so only files
                // directly in the dump directory can be read.
                string path = Path.Combine(dir, Path.GetFileName(entry.stringValue("fileName")));
                FileInfo info = new FileInfo(path);
                if (!info.Exists)
                {
                    return;
                }
                // If the directory or file is missing, nothing is written to the response. Errors
                // are logged only at debug level.
                resultStream.WriteFile(info.FullName, 0, (int)info.Length);
            }
            catch (Exception e)
            {
                Logger.debug("CM100", e.ToString(), true);
            }
        }
        public void servicedump_delete(System.IO.MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader reader = packet.GetReadStream();
            try
            {
                TMAP entry = (TMAP)TYPE.next(reader);
                string dir = AppConfig.ServiceDumpDir;
                if (!Directory.Exists(dir))
                {
                    return;
                }
                // Uses the same name stripping as servicedump_get. OK is written only after a
                // successful delete, and any exception leaves the response empty.
                string path = Path.Combine(dir, Path.GetFileName(entry.stringValue("fileName")));
                if (!File.Exists(path))
                {
                    return;
                }
                File.Delete(path);
                resultStream.WriteOK();
            }
            catch
            {
            }
        }

        internal void createMemoryDump(MemoryStream a, InputPacketData _2)
        {
            // The returned dump path is not used, so the caller gets no response data.
            DumpFullMemory();
        }
    }
}
