/*
 * Builds a TMap value of key-value entries: a tag, a four-byte entry count, and then for each
 * entry the key as a tiny string followed by the tagged value. The map can write into a stream
 * that already holds other data, as StreamTABLE does. For that reason the position of the count
 * slot is recorded rather than assumed. WriteBytes patches the count and copies the whole stream
 * into the target.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace aries.lang
{
    /// <summary>
    /// 名前付き値型プロトコル
    /// </summary>
    public class StreamTMAP
    {
        private int _count;
        private readonly MemoryStream _ms;
        private readonly int _countBasePosition;

        public StreamTMAP()
            : this(new MemoryStream())
        {
        }

        public StreamTMAP(MemoryStream stream)
        {
            _ms = stream;
            _ms.WriteByte((byte)TypeCode.TMap);
            // 書き込み可能なサイズを確保するため、カウントの位置を覚えておく
            _countBasePosition = (int)_ms.Position;
            // _countBasePosition is the offset just after the tag. If the shared stream already
            // held 30 bytes, the tag sits at 30 and the count slot at 31 to 34.
            _ms.Write(ByteOrder.Empty4Bytes, 0, ByteOrder.Empty4Bytes.Length);
        }

        public void Append(string text, string value)
        {
            // Keys are written without a type tag and are cut to 127 encoded bytes. The value goes
            // through ProtocolExtension without allowNull, so it always carries its own type tag.
            ByteOrder.LittleToBig.WriteTinyString(_ms, text);
            ProtocolExtension.WriteString(_ms, value);
            _count++;
        }

        public void Append(string text, bool value)
        {
            ByteOrder.LittleToBig.WriteTinyString(_ms, text);
            ProtocolExtension.WriteBool(_ms, value);
            _count++;
        }

        public void Append(string text, byte value)
        {
            ByteOrder.LittleToBig.WriteTinyString(_ms, text);
            ProtocolExtension.WriteByte(_ms, value);
            _count++;
        }

        public void Append(string text, short value)
        {
            ByteOrder.LittleToBig.WriteTinyString(_ms, text);
            ProtocolExtension.WriteInt16(_ms, value);
            _count++;
        }

        public void Append(string text, int value)
        {
            ByteOrder.LittleToBig.WriteTinyString(_ms, text);
            ProtocolExtension.WriteInt32(_ms, value);
            _count++;
        }

        public void Append(string text, long value)
        {
            ByteOrder.LittleToBig.WriteTinyString(_ms, text);
            ProtocolExtension.WriteInt64(_ms, value);
            _count++;
        }

        internal void AppendStrings(string text, List<string> value)
        {
            ByteOrder.LittleToBig.WriteTinyString(_ms, text);
            ProtocolExtension.WriteStringList(_ms, value);
            _count++;
        }

        internal void AppendTinyBytes(string text, byte[] value)
        {
            ByteOrder.LittleToBig.WriteTinyString(_ms, text);
            ProtocolExtension.WriteTinyBytes(_ms, value);
            _count++;
        }

        public void Append(string text, StreamTLIST value)
        {
            ByteOrder.LittleToBig.WriteTinyString(_ms, text);
            ProtocolExtension.WriteStreamTList(_ms, value);
            _count++;
        }

        public void Append(string text, StreamTMAP value)
        {
            ByteOrder.LittleToBig.WriteTinyString(_ms, text);
            // The nested map is finalised and copied at this moment, so it must be complete before
            // it is appended.
            ProtocolExtension.WriteStreamTMap(_ms, value);
            _count++;
        }

        /// <summary>
        /// Both overloads do the same work. Calling again after more appends patches the count once
        /// more and copies the larger buffer.
        /// </summary>
        internal void WriteBytes(Stream target)
        {
            WriteCountBytes();
            ProtocolExtension.CopyTo(_ms, target);
        }

        internal void WriteBytes(MemoryStream target)
        {
            WriteCountBytes();
            ProtocolExtension.CopyTo(_ms, target);
        }

        /// <summary>
        /// Patches through GetBuffer so the stream's Position stays at the end, and later appends
        /// continue after the last entry.
        /// </summary>
        internal void WriteCountBytes()
        {
            // countを更新
            ByteOrder.LittleToBig.WriteInt32(_ms.GetBuffer(), _count, _countBasePosition);
        }
    }
}
