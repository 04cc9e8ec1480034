using System;
using System.Collections.Generic;
using System.Text;
using aries.core;
using aries.net;
using System.IO;
using aries.lang;
using aries.Base;
using aries.control;
using aries.@extension;
using System.Security;
using System.Diagnostics;
using aries.runtime;
using System.Net.Sockets;
using System.Reflection;
using aries.util;

namespace aries.command.handler
{
    /// <summary>
    /// Command handlers that report this process's open files and tracked sockets, and render
    /// loaded types as source text.
    /// </summary>
    [SecuritySafeCritical]
    public class AgentNowStat
    {
        /// <summary>
        /// On Windows, files under this system root are left out of the file list.
        /// </summary>
        private readonly string osPath;

        public AgentNowStat()
        {
            osPath = EnvironmentIndirect.GetEnvironmentVariable("systemroot");
        }

        #region File IO
        [SecuritySafeCritical]
        public void files(MemoryStream resultStream, InputPacketData request)
        {
            // Skips OS files, then treats "start" as a paging offset. With start=10 and 25
            // matching files, 15 rows are returned. "total" is the rows returned, and "start"
            // echoes the offset still unconsumed (0 unless there were fewer than 10 files).
            if (ConfValue.LogTest("Agent.Files")) Trace.WriteLine("files - start");

            TMAP readTMAP = PacketUtil.getDataAsTMAP(request);
            int start = readTMAP.intValue("start");

            StreamTABLE resultTable = new StreamTABLE(FileFields.names);
            int total = 0;
            foreach (FileSystemInfo fsInfo in DetectOpenFiles.GetOpenFilesEnumerator(InterceptionIndirect.ProcessId, false))
            {
                if (IsWellKnownOSFile(fsInfo.FullName))
                    continue;

                if (start > 0)
                {
                    start--;
                    continue;
                }

                long ctime = TimeUtil.ToJavaTimeMillis(fsInfo.LastWriteTimeUtc);
                // Built only from creation time and full path, so the same file gives the same key
                // on repeated calls within this process.
                long fileKey = fsInfo.CreationTimeUtc.GetHashCode() | fsInfo.FullName.GetHashCode();
                resultTable.AppendLong(fileKey, false);
                resultTable.AppendLong(ctime, false);
                resultTable.AppendString(fsInfo.FullName, false);
                // Only the read-only attribute decides "RD" or "WR"; the mode the file was opened
                // in is not checked.
                resultTable.AppendTinyString((fsInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly ? "RD" : "WR", false);

                // Directories get a null size. File lengths are narrowed to 32 bits.
                if (fsInfo is FileInfo) resultTable.AppendInt32((int)((FileInfo)fsInfo).Length, false);
                else resultTable.AppendNull(false);
                // Only a row's last column passes true. Each row must give one value per
                // FileFields column, in order.
                resultTable.AppendString("Native", true);
                total++;
            }
            resultTable.PutProperty("total", total);
            resultTable.PutProperty("start", start);

            if (ConfValue.LogTest("Agent.Files")) Trace.WriteLine("files - end: " + resultTable.Count.ToString());
            resultTable.writeBytes(resultStream);
        }
        #endregion

        #region Socket IO

        /// <summary>
        /// Lists tracked sockets that still hold a live socket. A missing stack is sent as an empty
        /// string, and NewStack as true or null.
        /// </summary>
        public void sockets(MemoryStream resultStream, InputPacketData request)
        {
            TMAP readTMAP = PacketUtil.getDataAsTMAP(request);
            StreamTABLE resultTable = new StreamTABLE(SocketsFields.names);
            int tot = 0;
            BucketManager.ForeachOldSocket(delegate(TraceInfoSocket socket)
            {
                var rawSocket = socket.getSocket();
                if (rawSocket != null)
                {
                    resultTable.AppendLong(socket.key, false);
                    resultTable.AppendLong(socket.time, false);
                    resultTable.AppendString(TraceInfoSocket.getHostAddress(rawSocket), false);
                    resultTable.AppendInt32(TraceInfoSocket.getPort(rawSocket), false);
                    resultTable.AppendInt32(TraceInfoSocket.getLocalPort(rawSocket), false);
                    resultTable.AppendTinyString("INOUT", false);
                    resultTable.AppendLong(socket.ReadBytes + socket.WrittenBytes, false);
                    if (socket.Stack != null)
                    {
                        resultTable.AppendString(socket.Stack, false);
                    }
                    else
                    {
                        resultTable.AppendString("", false);
                    }
                    if (socket.NewStack)
                    {
                        resultTable.AppendBool(true, true);
                    }
                    else
                    {
                        resultTable.AppendNull(true);
                    }
                }
                tot++;
                // Returning true continues the enumeration.
                return true;
            });
            resultTable.PutProperty("total", tot);
            resultTable.PutProperty("start", 0);
            resultTable.writeBytes(resultStream);
        }
        /// <summary>
        /// Gives at most one row. Returning false stops the enumeration at the match. Unlike
        /// sockets, a missing stack is null here and no total or start is set.
        /// </summary>
        public void sockets_single(MemoryStream resultStream, InputPacketData request)
        {
            TMAP readTMAP = PacketUtil.getDataAsTMAP(request);
            long key = readTMAP.longValue("key");
            StreamTABLE resultTable = new StreamTABLE(SocketsFields.names);

            BucketManager.ForeachOldSocket(delegate(TraceInfoSocket socket)
            {
                if (socket.getSocket() != null && key == socket.key)
                {
                    var rawSocket = socket.getSocket();
                    resultTable.AppendLong(socket.key, false);
                    resultTable.AppendLong(socket.time, false);
                    resultTable.AppendString(TraceInfoSocket.getHostAddress(rawSocket), false);
                    resultTable.AppendInt32(TraceInfoSocket.getPort(rawSocket), false);
                    resultTable.AppendInt32(TraceInfoSocket.getLocalPort(rawSocket), false);
                    resultTable.AppendTinyString("INOUT", false);
                    resultTable.AppendLong(socket.ReadBytes + socket.WrittenBytes, false);
                    if (socket.Stack != null)
                    {
                        resultTable.AppendString(socket.Stack, false);
                    }
                    else
                    {
                        resultTable.AppendNull(false);
                    }
                    if (socket.NewStack)
                    {
                        resultTable.AppendBool(true, true);
                    }
                    else
                    {
                        resultTable.AppendNull(true);
                    }
                    return false;
                }
                return true;
            });
            resultTable.writeBytes(resultStream);
        }
        /// <summary>
        /// "keys" may be a single number or a number array. Any other type returns without writing
        /// a reply. Matching sockets have their stack cleared and NewStack set.
        /// </summary>
        public void sockets_newStack(MemoryStream resultStream, InputPacketData request)
        {
            TMAP cmd = PacketUtil.getDataAsTMAP(request);
            TYPE keys0 = cmd.@get("keys");
            LongSet keys = new LongSet(100, 1f);
            if (keys0 is NUMBER)
            {
                keys.put(((NUMBER)keys0).longValue());
            }
            else if (keys0 is NUMBERA)
            {
                NUMBERA longs = (NUMBERA)keys0;
                for (int i = 0; i < longs.Length; i++)
                {
                    keys.put(longs.longValue(i));
                }
            }
            else
            {
                return;
            }
            BucketManager.ForeachOldSocket(delegate(TraceInfoSocket socket)
            {
                if (keys.contains(socket.key))
                {
                    socket.Stack = null;
                    socket.NewStack = true;
                }
                return true;
            });
            ProtocolExtension.WriteOK(resultStream);
        }
        /// <summary>
        /// Resets stack state on every tracked socket and writes nothing to resultStream.
        /// </summary>
        public void sockets_stackClear(MemoryStream resultStream, InputPacketData requestPacket)
        {
            BucketManager.ForeachOldSocket(delegate(TraceInfoSocket socket)
            {
                socket.NewStack = false;
                socket.Stack = null;
                return true;
            });
        }
        #endregion

        /// <summary>
        /// Always replies with an empty list.
        /// </summary>
        public void invalid_resource_modification_check_directories(MemoryStream resultStream, InputPacketData request)
        {
            TLIST list = new TLIST();
            list.writeBytesToStream(resultStream);
        }

        bool IsWellKnownOSFile(string filePath)
        {
            // Filters only on Windows; elsewhere no file is treated as an OS file.
            return ProfilerInterop.IsWindowsPlatform && filePath.StartsWith(osPath, StringComparison.OrdinalIgnoreCase);
        }

        #region Loaded Class IO
        /// <summary>
        /// Writes nothing when the class name is missing or no loaded type matches.
        /// </summary>
        public void class_types(MemoryStream resultStream, InputPacketData packet)
        {
            byte[] raw = buildClass(packet, false);
            if (raw != null) resultStream.Write(raw, 0, raw.Length);
        }

        public void disassembled_class(MemoryStream resultStream, InputPacketData packet)
        {
            byte[] raw = buildClass(packet, true);
            if (raw != null) resultStream.Write(raw, 0, raw.Length);
        }

        /// <summary>
        /// Always builds with untyped set to true, whatever the request holds.
        /// </summary>
        public void download_class(MemoryStream resultStream, InputPacketData request)
        {
            TMAP readTMAP = PacketUtil.getDataAsTMAP(request);
            string name = readTMAP.stringValue("clazz");
            if (name != null)
            {
                Type type = findClass(name);
                if (type != null)
                {
                    CodeBuilder builder = new CodeBuilder(type);
                    string code = builder.Build(/* untyped= */true, /* leveloffset= */0, /* publicMember=*/ true);
                    byte[] raw = Encoding.UTF8.GetBytes(code);
                    resultStream.Write(raw, 0, raw.Length);
                }
            }
        }

        private byte[] buildClass(InputPacketData request, bool includeBody)
        {
            TMAP readTMAP = PacketUtil.getDataAsTMAP(request);
            string name = readTMAP.stringValue("clazz");
            if (name != null)
            {
                Type type = findClass(name);
                if (type != null)
                {
                    CodeBuilder builder = new CodeBuilder(type);
                    string code = builder.Build(includeBody, /* leveloffset= */0, /* publicMember=*/ true);
                    return Encoding.UTF8.GetBytes(code);
                }
            }
            return null;
        }

        /// <summary>
        /// The name must be namespace-qualified, as Assembly.GetType expects. The first assembly
        /// that resolves it wins.
        /// </summary>
        Type findClass(string clazz)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(clazz);
                if (type != null) return type;
            }
            return null;
        }
        #endregion
    }
}
