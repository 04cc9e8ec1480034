/*
 * Fills thread, txid and priority from named values in a stream, one SetValue call per name, each
 * call consuming exactly one value.
 */
namespace aries.command.handler
{
    public class ActiveService_detail_input
    {
        public int thread;
        public long txid;
        public int priority;

        public void SetValue(string name, net.MemoryStreamReader reader)
        {
            // An unknown name's whole value, type tag included, is skipped, so the reader stays
            // aligned.
            if (name != "thread" && name != "txid" && name != "priority") { aries.lang.TYPE.next(reader); return; }
            // Consumes the type tag; the value is then read at the width of the named field.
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
