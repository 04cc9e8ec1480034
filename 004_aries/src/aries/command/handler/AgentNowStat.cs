/*
 * Answers agent status requests by reading parameters from the request's TMAP and writing a
 * StreamTABLE, list or UTF-8 text into the supplied MemoryStream. files walks the process's open
 * files and skips those under the Windows system root. The socket methods all go through
 * BucketManager.ForeachOldSocket, either turning sockets into rows or setting and clearing their
 * Stack and NewStack flags. The class methods look a type up by name across the loaded assemblies
 * and render it with CodeBuilder, with or without method bodies.
 */
using System;
using System.Diagnostics;
using System.IO;

using aries.control;
using aries.core;
using aries.extension;
using aries.lang;
using aries.net;
using aries.runtime;
using aries.runtime.tracer;
using aries.util;

namespace aries.command.handler
{
    public class AgentNowStat
    {
        /// <summary>
        /// Value of the systemroot environment variable, read once at construction and consulted
        /// only on Windows, through IsWellKnownOSFile.
        /// </summary>
        private readonly string _osPath;

        public AgentNowStat()
        {
            _osPath = EnvironmentIndirect.GetEnvironmentVariable("systemroot");
        }
        
        /// <summary>
        /// Returns one page of open files; start is how many qualifying files to skip before rows
        /// begin. Example: start 3 with ten qualifying files skips three, writes seven rows, and
        /// sends total 7 and start 0. Start 15 with the same ten files writes no rows and sends
        /// total 0 and start 5.
        /// </summary>
        public void files(MemoryStream resultStream, InputPacketData request)
        {
            if (ConfValue.LogTest("Agent.Files"))
                Trace.WriteLine("files - start");

            var requestPacket = request.getDataAsTMAP();
            var start = requestPacket.intValue("start"); // the first element index number

            var table = new StreamTABLE(FileFields.names);
            int tot = 0;

            var files = DetectOpenFiles.GetOpenFilesEnumerator(InterceptionIndirect.ProcessId, false);
            foreach (FileSystemInfo fileInfo in files)
            {
                // System-root files are filtered out before the skip count is applied, so start
                // counts only files that would otherwise be listed.
                if (IsWellKnownOSFile(fileInfo.FullName))
                    continue;

                if (start > 0)
                {
                    start--;
                    continue;
                }

                long regdt = fileInfo.LastWriteTimeUtc.ToJavaTimeMillis();
                // The key is the bitwise OR of the creation-time and full-path hash codes,
                // computed as an int and then widened to long, so it stays within int range and
                // can be negative.
                long key = (long) (fileInfo.CreationTimeUtc.GetHashCode() | fileInfo.FullName.GetHashCode());

                table.AppendLong(key);
                table.AppendLong(regdt);
                table.AppendString(fileInfo.FullName);
                // Access is reported as RD when the ReadOnly attribute is set, and as WR
                // otherwise.
                table.AppendTinyString(((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) ? "RD" : "WR");
                var fis = fileInfo as FileInfo;
                if (fis != null)
                    table.AppendInt32((Int32)fis.Length);
                else
                    table.AppendNull();
                // Every row ends with the constant Native, the only column in this method passed
                // addSeparator: true.
                table.AppendString("Native", addSeparator: true);

                tot++;
            }

            // total counts the rows written on this page, not the files skipped, and start holds
            // whatever part of the skip count the loop did not use up.
            table.PutProperty("total", tot);
            table.PutProperty("start", start);

            if (ConfValue.LogTest("Agent.Files"))
                Trace.WriteLine("files - end: " + table.Count);
            table.writeBytes(resultStream);
        }

        /// <summary>
        /// Lists the sockets from BucketManager.ForeachOldSocket as SocketsFields rows; the request
        /// map is read but none of its values are used, and start is always sent as 0.
        /// </summary>
        public void sockets(MemoryStream resultStream, InputPacketData request)
        {
            var requestPacket = request.getDataAsTMAP();

            var table = new StreamTABLE(SocketsFields.names);
            int tot = 0;

            BucketManager.ForeachOldSocket((tsocket) => {
                var socket = tsocket.getSocket();
                if (socket != null)
                {
                    table.AppendLong(tsocket.key, addSeparator: false);
                    table.AppendLong(tsocket.time, addSeparator: false);
                    table.AppendString(TraceInfoSocket.getHostAddress(socket));
                    table.AppendInt32(TraceInfoSocket.getPort(socket));
                    table.AppendInt32(TraceInfoSocket.getLocalPort(socket));
                    table.AppendTinyString("INOUT");
                    table.AppendLong(tsocket.ReadBytes + tsocket.WrittenBytes);

                    // A missing stack is written here as an empty string, while sockets_single
                    // writes a null for the same case.
                    if (tsocket.Stack != null)
                        table.AppendString(tsocket.Stack);
                    else
                        table.AppendString(string.Empty);

                    if (tsocket.NewStack)
                        table.AppendBool(true, addSeparator: true);
                    else
                        table.AppendNull(addSeparator: true);
                }

                // tot is incremented for every socket visited, including those whose getSocket
                // returned null and so added no row.
                ++tot;
                return true;
            });

            table.PutProperty("total", tot);
            table.PutProperty("start", 0);
            table.writeBytes(resultStream);
        }

        /// <summary>
        /// Writes the row for the socket whose key equals the request's key and whose getSocket is
        /// not null. When nothing matches, the table goes out empty and without total or start
        /// properties.
        /// </summary>
        public void sockets_single(MemoryStream resultStream, InputPacketData request)
        {
            var requestPacket = request.getDataAsTMAP();
            var requestKey = requestPacket.longValue("key");

            var table = new StreamTABLE(SocketsFields.names);

            BucketManager.ForeachOldSocket((tsocket) => {
                var socket = tsocket.getSocket();
                if (socket != null && requestKey == tsocket.key)
                {

                    table.AppendLong(tsocket.key, addSeparator: false);
                    table.AppendLong(tsocket.time, addSeparator: false);
                    table.AppendString(TraceInfoSocket.getHostAddress(socket));
                    table.AppendInt32(TraceInfoSocket.getPort(socket));
                    table.AppendInt32(TraceInfoSocket.getLocalPort(socket));
                    table.AppendTinyString("INOUT");
                    table.AppendLong(tsocket.ReadBytes + tsocket.WrittenBytes);

                    if (tsocket.Stack != null)
                        table.AppendString(tsocket.Stack);
                    else
                        table.AppendNull();

                    if (tsocket.NewStack)
                        table.AppendBool(true, addSeparator: true);
                    else
                        table.AppendNull(addSeparator: true);

                    // The callback returns false once the match is written, and true for every
                    // other socket.
                    return false;
                }

                return true;
            });

            table.writeBytes(resultStream);
        }

        /// <summary>
        /// keys may be a single NUMBER or a NUMBERA array, and repeated keys collapse in the
        /// LongSet. Each matching socket has its Stack cleared and NewStack set. When keys is
        /// neither type, the method returns before writing anything, so no OK is sent.
        /// </summary>
        public void sockets_newStack(MemoryStream resultStream, InputPacketData request)
        {
            var requestPacket = request.getDataAsTMAP();

            var keys = new LongSet(100, 1.0f);

            var keyProperty = requestPacket.get("keys");
            var longType = keyProperty as NUMBER;
            if (longType != null)
            {
                keys.put(longType.longValue());
            }
            else
            {
                var array = keyProperty as NUMBERA;
                if (array != null)
                {
                    for (var i = 0; i < array.Length; ++i)
                    {
                        keys.put(array.longValue(i));
                    }
                }
                else
                {
                    // invalid request.
                    return;
                }
            }

            BucketManager.ForeachOldSocket((socket) => {
                if (keys.contains(socket.key))
                {
                    socket.Stack = null;
                    socket.NewStack = true;
                }

                return true;
            });

            resultStream.WriteOK();
        }

        /// <summary>
        /// Resets Stack and NewStack on every socket regardless of key; both parameters are ignored
        /// and nothing is written to the result stream.
        /// </summary>
        public void sockets_stackClear(MemoryStream _1, InputPacketData _2)
        {
            BucketManager.ForeachOldSocket((socket) => {
                socket.NewStack = false;
                socket.Stack = null;
                return true;
            });
        }

        /// <summary>
        /// Always answers with an empty TLIST, whatever the request holds.
        /// </summary>
        public void invalid_resource_modification_check_directories(MemoryStream resultStream, InputPacketData _)
        {
            var resultList = new TLIST();
            resultList.writeBytesToStream(resultStream);
        }

        private bool IsWellKnownOSFile(string filePath)
        {
            // The path must begin with the system root, compared case-insensitively. Because &&
            // short-circuits, _osPath is never read on other platforms.
            return ProfilerInterop.IsWindowsPlatform && filePath.StartsWith(_osPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends the type's generated code without bodies. Nothing is written when clazz is absent
        /// or no loaded assembly has that type.
        /// </summary>
        public void class_types(MemoryStream resultStream, InputPacketData packet)
        {
            var bytes = this.buildClass(packet, false /* without body */);
            if (bytes != null)
            {
                resultStream.Write(bytes, 0, bytes.Length);
            }
        }

        public void disassembled_class(MemoryStream resultStream, InputPacketData packet)
        {
            var bytes = this.buildClass(packet, true /* with body */);
            if (bytes != null)
            {
                resultStream.Write(bytes, 0, bytes.Length);
            }
        }

        public void download_class(MemoryStream resultStream, InputPacketData request)
        {
            var requestPacket = request.getDataAsTMAP();
            var requestedClassName = requestPacket.stringValue("clazz");

            if (requestedClassName != null)
            {
                var requestedClass = this.findClass(requestedClassName);
                if (requestedClass != null)
                {
                    var sourcecode = System.Text.Encoding.UTF8.GetBytes(new CodeBuilder(requestedClass).Build(with_body: true));

                    resultStream.Write(sourcecode, 0, sourcecode.Length);
                }
            }
        }

        /// <summary>
        /// Reads clazz, resolves it with findClass and returns the CodeBuilder output as UTF-8
        /// bytes, or null when the name is missing or unresolved.
        /// </summary>
        private byte[] buildClass(InputPacketData request, bool includeBody)
        {
            var requestPacket = request.getDataAsTMAP();
            var requestedClassName = requestPacket.stringValue("clazz");

            if (requestedClassName != null)
            {
                var requestedClass = this.findClass(requestedClassName);
                if (requestedClass != null)
                {
                    return System.Text.Encoding.UTF8.GetBytes(new CodeBuilder(requestedClass).Build(includeBody));
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the loaded assemblies in GetAssemblies order and returns the first type
        /// Assembly.GetType finds, so the name must be namespace-qualified; returns null when no
        /// assembly has it.
        /// </summary>
        private Type findClass(string clazz)
        {
            var allAssemblies = System.AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in allAssemblies)
            {
                var typeFound = assembly.GetType(clazz);
                if (typeFound != null)
                {
                    return typeFound;
                }
            }

            return null;
        }
    }
}
