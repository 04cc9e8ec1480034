namespace aries.command.handler
{
    /// <summary>
    /// Fills one field per call from a named value in the request.
    /// </summary>
    public class ActiveService_detail_input
    {
        public int thread;
        public long txid;
        public int priority;

        public void SetValue(string name, net.MemoryStreamReader reader)
        {
            // The type tag is always consumed, even for unknown names, so the reader stays
            // aligned.
            reader.ReadType();
            if (name == "thread")
            {
                thread = reader.ReadInt32();
            }
            else if (name == "txid")
            {
                txid = reader.ReadInt64();
            }
            else if (name == "priority")
            {
                priority = reader.ReadInt32();
            }
        }
    }
}
