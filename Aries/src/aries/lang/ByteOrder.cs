/*
 * Serializes integers, floats and length-prefixed strings into byte arrays and streams in
 * big-endian order, and reads 32- and 64-bit integers back from byte arrays. The array writers
 * return the index just past the last byte written, so several calls can fill one buffer in turn.
 * The stream writers advance the stream's own position instead. String writers encode text with
 * CharEncoding and cap the byte length to what their prefix holds: 127 for the one-byte form,
 * 32767 for the two-byte form, with no cap for the four-byte form.
 */
using System;
using System.IO;
using aries.util;

namespace aries.lang
{
    public static class ByteOrder
    {
        /// <summary>
        /// These are shared, zero-filled arrays handed to every caller, so nothing may write into
        /// them; a change would be seen everywhere they are used.
        /// </summary>
        public static readonly byte[] NullBytes = new byte[1];
        public static readonly byte[] EmptyBytes = new byte[0];
        public static readonly byte[] Empty1Bytes = new byte[1];
        public static readonly byte[] Empty2Bytes = new byte[2];
        public static readonly byte[] Empty4Bytes = new byte[4];

        public static readonly string[] EmptyStrings = new string[0];
        public static readonly long[] EmptyLongs = new long[0];

        public static short[] EmptyShorts = new short[0];

        public static class LittleToBig
        {
            /// <summary>
            /// Writes the most significant byte first, so 0x0102030405060708 becomes 01 02 03 04 05
            /// 06 07 08. buf needs eight free bytes from startIndex, and the return value is
            /// startIndex + 8.
            /// </summary>
            public static int WriteInt64(byte[] buf, long value, int startIndex = 0)
            {
                buf[startIndex++] = (byte)(value >> 56);
                buf[startIndex++] = (byte)(value >> 48);
                buf[startIndex++] = (byte)(value >> 40);
                buf[startIndex++] = (byte)(value >> 32);
                buf[startIndex++] = (byte)(value >> 24);
                buf[startIndex++] = (byte)(value >> 16);
                buf[startIndex++] = (byte)(value >> 8);
                buf[startIndex++] = (byte)(value & 0xFF);
                return startIndex;
            }

            internal static void WriteInt64(Stream stream, long value)
            {
                stream.WriteByte((byte)(value >> 56));
                stream.WriteByte((byte)(value >> 48));
                stream.WriteByte((byte)(value >> 40));
                stream.WriteByte((byte)(value >> 32));
                stream.WriteByte((byte)(value >> 24));
                stream.WriteByte((byte)(value >> 16));
                stream.WriteByte((byte)(value >> 8));
                stream.WriteByte((byte)(value & 0xFF));
            }

            internal static void WriteBool(Stream stream, bool value)
            {
                stream.WriteByte(value ? (byte)1 : (byte)0);
            }

            /// <summary>
            /// Emits four zero bytes, the same bytes that WriteInt32(stream, 0) would produce.
            /// </summary>
            internal static void WriteInt32Zero(Stream stream)
            {
                stream.Write(Empty4Bytes, 0, Empty4Bytes.Length);
            }

            public static int WriteInt32(byte[] buf, int value, int startIndex = 0)
            {
                buf[startIndex++] = (byte)(value >> 24);
                buf[startIndex++] = (byte)(value >> 16);
                buf[startIndex++] = (byte)(value >> 8);
                buf[startIndex++] = (byte)(value & 0xFF);
                return startIndex;
            }

            /// <summary>
            /// Reinterprets the float's IEEE 754 bits as an int without numeric conversion, so 1.0f
            /// is written as 3F 80 00 00. The assembly must be compiled with unsafe code enabled.
            /// </summary>
            internal static void WriteFloat(Stream stream, float value)
            {
                unsafe
                {
                    var nFloatVal = *((int*)&value);
                    WriteInt32(stream, nFloatVal);
                }
            }

            public static void WriteInt32(Stream stream, int value)
            {
                stream.WriteByte((byte)(value >> 24));
                stream.WriteByte((byte)(value >> 16));
                stream.WriteByte((byte)(value >> 8));
                stream.WriteByte((byte)(value & 0xFF));
            }

            public static int WriteInt16(byte[] buf, int value, int startIndex = 0)
            {
                buf[startIndex++] = (byte)(value >> 8);
                buf[startIndex++] = (byte)(value & 0xFF);
                return startIndex;
            }

            /// <summary>
            /// Writes the Bytes type tag, then a three-byte length, then the data; the length field
            /// can hold values up to 16,777,215.
            /// </summary>
            internal static void WriteLongBytes(Stream stream, byte[] data)
            {
                //allocate 24 bit for this size field
                stream.WriteByte((byte)TypeCode.Bytes);
                WriteInt24(stream, data.Length);
                stream.Write(data, 0, data.Length);
            }

            public static void WriteInt16(Stream stream, int value)
            {
                stream.WriteByte((byte)(value >> 8));
                stream.WriteByte((byte)(value & 0xFF));
            }

            public static void WriteInt24(Stream stream, int value)
            {
                stream.WriteByte((byte)(value >> 16));
                stream.WriteByte((byte)(value >> 8));
                stream.WriteByte((byte)(value & 0xFF));
            }

            public static int WriteByte(byte[] buf, byte value, int startIndex = 0)
            {
                buf[startIndex++] = value;
                return startIndex;
            }

            public static void WriteByte(Stream stream, byte value)
            {
                stream.WriteByte(value);
            }

            /// <summary>
            /// The one-byte prefix caps the length at 127, so longer text keeps only its first 127
            /// encoded bytes. Empty text writes just the zero length byte.
            /// </summary>
            public static void WriteTinyString(Stream ms, string text)
            {
                var b = CharEncoding.getBytes(text);
                var len = b.Length;
                if (len > 127) len = 127;

                ms.WriteByte((byte)len);
                if (len == 0) return;

                ms.Write(b, 0, len);
            }

            internal static int ReadInt32(byte[] src, ref int offset)
            {
                // Each byte is promoted to int before shifting, so a first byte of 0x80 or more
                // gives a negative result, matching how WriteInt32 stores it.
                int value = ((src[offset]) << 24) + ((src[offset + 1]) << 16) + ((src[offset + 2]) << 8) + ((src[offset + 3]) << 0);
                offset = offset + 4;
                return value;
            }

            internal static long ReadInt64(byte[] src, ref int offset)
            {
                int tmpHigh = ((src[offset]) << 24) + ((src[offset + 1]) << 16) + ((src[offset + 2]) << 8) + ((src[offset + 3]) << 0);
                int tmpLower = ((src[offset + 4]) << 24) + ((src[offset + 5]) << 16) + ((src[offset + 6]) << 8) + ((src[offset + 7]) << 0);
                offset = offset + 8;
                // The low half is widened through uint so its sign bit is not extended. For
                // example, a high half of 0 with low bytes FF FF FF FF gives 4294967295, not -1.
                return (((long)tmpHigh) << 32) + (uint)tmpLower;
            }

            internal static void WriteLongString(Stream ms, string text)
            {
                var b = CharEncoding.getBytes(text);
                var len = b.Length;
                // An empty string gets four zero length bytes and nothing more; any other string
                // gets its full byte count, with no cap.
                if (len == 0)
                {
                    WriteInt32Zero(ms);
                    return;
                }

                WriteInt32(ms, len);
                ms.Write(b, 0, len);
            }

            /// <summary>
            /// Write string with the length of 2 bytes(BigEndian)
            /// </summary>
            /// <param name="ms">stream to write</param>
            /// <param name="text">text to write</param>
            public static void WriteString(Stream ms, string text)
            {
                var b = CharEncoding.getBytes(text);
                int len = b.Length;
                // Byte lengths above 32767 are clamped, and only that many bytes are written, so
                // the two-byte prefix and the data stay in agreement.
                if (len > short.MaxValue) len = short.MaxValue;

                WriteInt16(ms, len);
                if (len == 0) return;

                ms.Write(b, 0, len);
            }
        }
    }
}
