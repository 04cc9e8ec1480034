/*
 * Builds a Strings value: a tag, a two-byte count fixed at construction, then each appended string
 * with its two-byte length. The count is written only once, so it matches the data only when
 * exactly length strings are appended.
 */
using System.IO;

namespace aries.lang
{
    public class StreamSTRINGS
    {
        private readonly System.IO.MemoryStream _ms = new System.IO.MemoryStream();

        public StreamSTRINGS(int length)
        {
            _ms.WriteByte((byte)TypeCode.Strings);
            ByteOrder.LittleToBig.WriteInt16(_ms, length);
        }

        public void Append(string value)
        {
            ByteOrder.LittleToBig.WriteString(_ms, value);
        }

        internal void WriteBytes(MemoryStream target)
        {
            ProtocolExtension.CopyTo(_ms, target);
        }
    }
}
