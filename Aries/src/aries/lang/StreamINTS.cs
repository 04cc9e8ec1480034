/*
 * Builds an Ints value: a tag, a two-byte count, then each appended int as four big-endian bytes.
 * WriteBytes copies the result out.
 */
using System;
using System.IO;

namespace aries.lang
{
    public class StreamINTS
    {
        private readonly MemoryStream _ms = new MemoryStream();

        public StreamINTS(int length)
        {
            // Sets the length up front to 3 header bytes plus 4 per value, so a length of 2 gives
            // 11. Writing still starts at position 0.
            _ms.SetLength(3 + length * 4);
            _ms.WriteByte((byte)TypeCode.Ints);
            ByteOrder.LittleToBig.WriteInt16(_ms, length);
        }

        public void Append(int value)
        {
            ByteOrder.LittleToBig.WriteInt32(_ms, value);
        }

        internal void WriteBytes(MemoryStream target)
        {
            ProtocolExtension.CopyTo(_ms, target);
        }
    }
}
