/*
 * Builds a TList value: a tag, four placeholder bytes for the item count, then the tagged items. A
 * nested list or map is copied in whole at the moment it is appended.
 */
using System;
using System.IO;

namespace aries.lang
{
    public class StreamTLIST
    {
        private readonly MemoryStream _ms;
        private int _count;

        public int Count
        {
            get
            {
                return _count;
            }
        }

        public StreamTLIST()
        {
            _ms = new MemoryStream();

            // ----------- ↓ LARGE
            _ms.WriteByte((byte)TypeCode.TList); //[LARGE]
            // Reserves the count slot at offsets 1 to 4, which WriteCountBytes fills in when the
            // list is written out.
            _ms.Write(ByteOrder.Empty4Bytes, 0, 4);
        }

        internal void Append(string text)
        {
            ProtocolExtension.WriteString(_ms, text);
            _count++;
        }

        internal void Append(StreamTLIST list)
        {
            // The nested list's count is patched and its bytes are copied right now, so anything
            // added to it afterwards is not included.
            ProtocolExtension.WriteStreamTList(_ms, list);
            _count++;
        }

        internal void Append(StreamTMAP map)
        {
            ProtocolExtension.WriteStreamTMap(_ms, map);
            _count++;
        }

        internal void WriteBytes(MemoryStream target)
        {
            WriteCountBytes();
            ProtocolExtension.CopyTo(_ms, target); // 書き込み完了
        }

        private void WriteCountBytes()
        {
            // countを更新
            ByteOrder.LittleToBig.WriteInt32(_ms.GetBuffer(), _count, 1);
        }
    }
}
