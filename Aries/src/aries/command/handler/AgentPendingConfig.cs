/*
 * Acknowledges the apply-pending-options request with OK, without reading the packet or changing
 * any state.
 */
using System.IO;

using aries.lang;
using aries.net;
using aries.runtime;
using aries.runtime.tracer;

namespace aries.command.handler
{
    public class AgentPendingConfig
    {
        internal void applyPendingAdvancedAgentOptions(MemoryStream resultStream, InputPacketData _)
        {
            resultStream.WriteOK();
        }
    }
}
