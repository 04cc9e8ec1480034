/*
 * Writes tagged values onto streams: each writer puts a one-byte TypeCode tag in front of a
 * big-endian payload built by ByteOrder.LittleToBig. With allowNull set, a default value (false,
 * zero or null) is replaced by a lone Empty tag. The two readers check the tag at the given offset
 * and decode the payload only when it matches. The StreamTMAP, StreamTLIST, StreamTABLE and
 * StreamINTS builders call these writers for their entries and use CopyTo to move a finished
 * buffer into its target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using aries.util;

namespace aries.lang
{
    internal static class ProtocolExtension
    {
        /// <summary>
        /// With allowNull, false is sent as a lone Empty tag, so a reader cannot tell false from an
        /// absent value. True is always the Boolean tag followed by 0x01.
        /// </summary>
        public static void WriteBool(this Stream ms, bool value, bool allowNull = false)
        {
            if (allowNull && !value)
            {
                ms.WriteByte((byte)TypeCode.Empty);
                return;
            }

            ms.WriteByte((byte)TypeCode.Boolean);
            ms.WriteByte(value ? (byte)0x01 : (byte)0x00);
        }

        public static void WriteByte(this Stream ms, byte value, bool allowNull = false)
        {
            if (allowNull && value == 0)
            {
                ms.WriteByte((byte)TypeCode.Empty);
                return;
            }
            ms.WriteByte((byte)TypeCode.Byte);
            ms.WriteByte(value);
        }

        /// <summary>
        /// Lengths are capped at 127 bytes, so a 200-byte array sends only its first 127 and
        /// records 127 as its length.
        /// </summary>
        public static void WriteTinyBytes(this Stream ms, byte[] buf, bool allowNull = false)
        {
            if (allowNull && buf == null)
            {
                ms.WriteByte((byte)TypeCode.Empty);
                return;
            }

            ms.WriteByte((byte)TypeCode.TinyBytes);

            var len = buf.Length;
            if (len > sbyte.MaxValue) len = sbyte.MaxValue;
            ms.WriteByte((byte)len);
            if (len == 0) return;

            ms.Write(buf, 0, len);
        }

        /// <summary>
        /// A null list is written as a count of zero. The items carry no tag of their own, only the
        /// two-byte length and bytes from ByteOrder.LittleToBig.WriteString.
        /// </summary>
        public static void WriteStringList(Stream ms, List<string> values)
        {
            var len = values == null ? 0 : values.Count;

            ms.WriteByte((byte)TypeCode.StringList);
            ByteOrder.LittleToBig.WriteInt16(ms, len);
            for (var i = 0; i < len; i++)
            {
                ByteOrder.LittleToBig.WriteString(ms, values[i]);
            }
        }

        /// <summary>
        /// The length here takes a full four bytes after the Bytes tag.
        /// </summary>
        public static void WriteLongBytes(Stream ms, byte[] buf, bool allowNull = false)
        {
            if (allowNull && buf == null)
            {
                ms.WriteByte((byte)TypeCode.Empty);
                return;
            }

            ms.WriteByte((byte)TypeCode.Bytes);
            ByteOrder.LittleToBig.WriteInt32(ms, buf.Length);
            ms.Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// Writes a Bytes value holding readSize bytes of the file starting at startPos. The file
        /// is opened with FileShare.ReadWrite so that it can be read while another writer still
        /// holds it open.
        /// </summary>
        internal static void WriteFile(this Stream ms, string filePath, int startPos, int readSize)
        {
            ms.WriteByte((byte)TypeCode.Bytes);
            if (filePath.EndsWith(".dmp"))  //DmpファイルをCP5に渡してはいけない
            {
                var contents = Encoding.UTF8.GetBytes("This is a binary file.");
                ByteOrder.LittleToBig.WriteInt32(ms, contents.Length);
                ms.Write(contents, 0, contents.Length);
                return;
            }

            // The declared length is readSize, and exactly readSize bytes follow. The whole buffer
            // is written even if Read returns fewer bytes, so any unread tail goes out as zeros.
            ByteOrder.LittleToBig.WriteInt32(ms, readSize);
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(startPos, SeekOrigin.Begin);

                byte[] bytes = new byte[readSize];
                fs.Read(bytes, 0, readSize);
                ms.Write(bytes, 0, readSize);
            }
        }

        public static void WriteInt16(this Stream ms, short value, bool allowNull = false)
        {
            if (allowNull && value == 0)
            {
                ms.WriteByte((byte)TypeCode.Empty);
                return;
            }

            ms.WriteByte((byte)TypeCode.Int16);
            ByteOrder.LittleToBig.WriteInt16(ms, value);
        }

        internal static void WriteInt24(Stream ms, int value, bool allowNull = false)
        {
            if (allowNull && value == 0)
            {
                ms.WriteByte((byte)TypeCode.Empty);
                return;
            }

            ms.WriteByte((byte)TypeCode.UInt24);
            ByteOrder.LittleToBig.WriteInt24(ms, value);
        }

        /// <summary>
        /// If the byte at offset is not the Int32 tag, this returns 0 and leaves offset untouched.
        /// Otherwise it skips the tag and reads four bytes, moving offset forward five places in
        /// all.
        /// </summary>
        internal static int ReadInt32(byte[] buffer, ref int offset)
        {
            if (buffer[offset] != (byte)TypeCode.Int32)
            {
                return 0;
            }

            ++offset;
            return ByteOrder.LittleToBig.ReadInt32(buffer, ref offset);
        }

        public static void WriteInt32(this Stream ms, int value, bool allowNull = false)
        {
            if (allowNull && value == 0)
            {
                ms.WriteByte((byte)TypeCode.Empty);
                return;
            }

            ms.WriteByte((byte)TypeCode.Int32);
            ByteOrder.LittleToBig.WriteInt32(ms, value);
        }

        public static void WriteFloat(this Stream ms, float value, bool allowNull = false)
        {
            // Only +0 and -0 count as zero here: float.Epsilon is the smallest positive float, so
            // no other value has a smaller magnitude.
            if (allowNull && Math.Abs(value - 0.0F) < float.Epsilon)
            {
                ms.WriteByte((byte)TypeCode.Empty);
                return;
            }

            ms.WriteByte((byte)TypeCode.Single);
            ByteOrder.LittleToBig.WriteFloat(ms, value);
        }

        internal static long ReadInt64(byte[] buffer, ref int offset)
        {
            if (buffer[offset] != (byte)TypeCode.Int64)
            {
                return 0;
            }

            ++offset;
            return ByteOrder.LittleToBig.ReadInt64(buffer, ref offset);
        }

        public static void WriteInt64(this Stream ms, long value, bool allowNull = false)
        {
            if (allowNull && value == 0)
            {
                ms.WriteByte((byte)TypeCode.Empty);
                return;
            }

            ms.WriteByte((byte)TypeCode.Int64);
            ByteOrder.LittleToBig.WriteInt64(ms, value);
        }

        public static void WriteString(this Stream ms, string text, bool allowNull = false)
        {
            if (allowNull && text == null)
            {
                ms.WriteByte((byte)TypeCode.Empty);
                return;
            }

            ms.WriteByte((byte)TypeCode.String);
            ByteOrder.LittleToBig.WriteString(ms, text);
        }

        internal static void WriteTinyString(Stream ms, string text, bool allowNull = false)
        {
            if (allowNull && text == null)
            {
                ms.WriteByte((byte)TypeCode.Empty);
                return;
            }

            ms.WriteByte((byte)TypeCode.TinyString);
            ByteOrder.LittleToBig.WriteTinyString(ms, text);
        }

        internal static void WriteStreamTMap(MemoryStream _ms, StreamTMAP value)
        {
            value.WriteBytes(_ms);
        }

        /// <summary>
        /// Copies Length bytes from the stream's underlying buffer regardless of its current
        /// Position. Bytes patched in through GetBuffer are therefore included, and spare capacity
        /// is not.
        /// </summary>
        internal static void CopyTo(MemoryStream source, Stream dest)
        {
            var buf = source.GetBuffer();
            var nDataSize = (int)source.Length;

            dest.Write(buf, 0, nDataSize);
        }

        internal static void WriteStreamTList(MemoryStream _ms, StreamTLIST value)
        {
            value.WriteBytes(_ms);
        }

        /// <summary>
        /// Success is the Boolean tag followed by 0x01.
        /// </summary>
        internal static void WriteOK(this MemoryStream resultStream)
        {
            ProtocolExtension.WriteBool(resultStream, true, false);
        }

        /// <summary>
        /// Failure is the Byte tag followed by 0x00, the same bytes that WriteNULL writes.
        /// </summary>
        internal static void WriteFail(this MemoryStream resultStream)
        {
            ProtocolExtension.WriteByte(resultStream, 0x00, false);
        }

        /// <summary>
        /// This resolves to ProtocolExtension.WriteByte with allowNull false, so it writes a Byte
        /// tag and 0x00 rather than the Empty tag.
        /// </summary>
        internal static void WriteNULL(MemoryStream resultStream)
        {
            WriteByte(resultStream, 0x00, false);
        }
    }
}
