/*
 * Resets AgentText with a true flag, then writes true into the result stream as the reply; the
 * input packet is not read.
 */
using System.IO;
using aries.control;
using aries.extension;
using aries.lang;
using aries.runtime;
using aries.runtime.tracer;
using aries.Base;

namespace aries.command.handler
{
    public class AgentTextControl
    {
        public void reset(MemoryStream resultStream, net.InputPacketData inputPacket)
        {
            AgentText.reset(true);
            resultStream.WriteBool(true);
        }
    }
}
