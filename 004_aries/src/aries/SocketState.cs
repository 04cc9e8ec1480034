/*
 * Per-socket byte counters with trace info and stack fields. ClearValue resets the counters and
 * infoSocket but leaves NewStack and Stack unchanged.
 */
using System.Collections.Generic;

namespace aries
{
    using aries.runtime;

    public class SocketState
    {
        public long readBytes;
        public long writeBytes;
        public TraceInfoSocket infoSocket;
        public bool NewStack;
        public string Stack;
        
        internal void ClearValue()
        {
            this.readBytes = 0;
            this.writeBytes = 0;
            this.infoSocket = null;
        }
    }
}
