/*
 * Handles a reset command by resetting AgentText as a manual reset and answering true.
 */
using System.IO;
using aries.lang;
using aries.net;
using aries.runtime.tracer;

using tt = aries.runtime.tracer;

namespace aries.command.handler
{
    public class AgentTextControl
    {
        public void reset(MemoryStream resultStream, InputPacketData _)
        {
            tt.AgentText.reset(manual: true);
            resultStream.WriteBool(true);
        }
    }
}
