/*
 * list forwards straight to ThreadMon's enumeration. detail reads the thread id, has
 * ThreadMon.ThreadDetail fill a new StreamTMAP and writes that map, discarding the returned text
 * output.
 */
using System.IO;

using aries.lang;
using aries.net;
using aries.runtime;
using aries.util;

namespace aries.command.handler
{
    public class AgentThread
    {
        internal void list(MemoryStream resultStream, InputPacketData _)
        {
            ThreadMon.enumerateThreadList(resultStream);
        }

        internal void detail(MemoryStream resultStream, InputPacketData packet)
        {
            StreamTMAP result = new StreamTMAP();
            long id = packet.getDataAsTMAP().longValue("id");

            string output;
            ThreadMon.ThreadDetail(result, id, out output, true);

            result.WriteBytes(resultStream);
        }
    }
}
