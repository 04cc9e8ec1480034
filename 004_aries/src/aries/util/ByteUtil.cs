/*
 * Writes numbers and strings to a stream in big-endian byte order. Fixed-width writers emit 2 to 8
 * bytes, and the encoded writers pick the fewest bytes whose signed range holds the value. Strings
 * are turned into UTF-8 through CharEncoding and written after a 1-, 2- or 4-byte length.
 * AriesCRC32 computes a table-driven 32-bit checksum over a byte array or over the characters of a
 * string.
 */
using System;
using System.Text;

namespace aries.util
{
    using aries.lang;
    using System.IO;

    public class ByteUtil
    {
        private ByteUtil()
        {
        }

        /// <summary>
        /// High byte first: 0x1234 is written as 0x12, 0x34.
        /// </summary>
        public static void writeShort(Stream outStream, short s)
        {
            outStream.WriteByte((byte)((s & 0xff00) >> 8));
            outStream.WriteByte((byte)(s & 0xff));
        }

        public static void writeInt(Stream outStream, int value)
        {
            // The long mask promotes the value, so the top byte of a negative int is kept.
            // 0x12345678 is written as 0x12, 0x34, 0x56, 0x78.
            outStream.WriteByte((byte)((value & 0xff000000L) >> 24));
            outStream.WriteByte((byte)((value & 0xff0000) >> 16));
            outStream.WriteByte((byte)((value & 0xff00) >> 8));
            outStream.WriteByte((byte)(value & 0xff));
        }

        public static void writeEncodedLength(Stream outStream, int length)
        {
            // Lengths up to 127 take one byte. Longer ones get a marker byte of 0xfe, 0xfd or
            // 0xfc, followed by 2, 3 or 4 big-endian bytes. For 300 the output is 0xfe, 0x01,
            // 0x2C.
            if (length <= 127)
            {
                outStream.WriteByte((byte)length);
            }
            else if (length <= 0x7fff)
            {
                outStream.WriteByte((byte)0xfe);
                writeShort(outStream, (short)length);
            }
            else if (length <= 0x7fffff)
            {
                outStream.WriteByte((byte)0xfd);
                writeInt3(outStream, length);
            }
            else
            {
                outStream.WriteByte((byte)0xfc);
                writeInt(outStream, length);
            }
        }

        /// <summary>
        /// No width marker is written, so a reader must learn the width some other way. The width
        /// is chosen by range: -100 takes one byte, 0x9C. -200 takes two, 0xFF 0x38, and 200 also
        /// takes two, 0x00 0xC8, because it exceeds 127.
        /// </summary>
        public static void writeEncodedInt32(Stream outStream, int value)
        {
            if (value < 0)
            {
                if (value >= -128)
                {
                    outStream.WriteByte((byte)value);
                }
                else if (value >= -32768)
                {
                    writeShort(outStream, (short)value);
                }
                else if (value >= -8388608)
                {
                    writeInt3(outStream, value);
                }
                else
                {
                    writeInt(outStream, value);
                }
            }
            else
            {
                if (value <= 127)
                {
                    outStream.WriteByte((byte)value);
                }
                else if (value <= 32767)
                {
                    writeShort(outStream, (short)value);
                }
                else if (value <= 0x7fffff)
                {
                    writeInt3(outStream, value);
                }
                else
                {
                    writeInt(outStream, value);
                }
            }
        }

        /// <summary>
        /// Extends the same ladder to 5, 6, 7 and 8 bytes. Each bound is the signed range of that
        /// width; for example, 549755813887 (2^39 - 1) is the largest value that fits in 5 bytes.
        /// </summary>
        public static void writeEncodedInt64(Stream outStream, long value)
        {
            if (value < 0)
            {
                if (value >= -128)
                {
                    outStream.WriteByte((byte)value);
                }
                else if (value >= -32768)
                {
                    writeShort(outStream, (short)value);
                }
                else if (value >= -8388608)
                {
                    writeInt3(outStream, (int)value);
                }
                else if (value >= -2147483648)
                {
                    writeInt(outStream, (int)value);
                }
                else if (value >= -549755813888L)
                {
                    writeLong5(outStream, value);
                }
                else if (value >= -140737488355328L)
                {
                    writeLong6(outStream, value);
                }
                else if (value >= -36028797018963968L)
                {
                    writeLong7(outStream, value);
                }
                else
                {
                    writeLong(outStream, value);
                }
            }
            else
            {
                if (value <= 127)
                {
                    outStream.WriteByte((byte)value);
                }
                else if (value <= 32767)
                {
                    writeShort(outStream, (short)value);
                }
                else if (value <= 0x7fffff)
                {
                    writeInt3(outStream, (int)value);
                }
                else if (value <= 2147483647)
                {
                    writeInt(outStream, (int)value);
                }
                else if (value <= 549755813887L)
                {
                    writeLong5(outStream, value);
                }
                else if (value <= 140737488355327L)
                {
                    writeLong6(outStream, value);
                }
                else if (value <= 36028797018963967L)
                {
                    writeLong7(outStream, value);
                }
                else
                {
                    writeLong(outStream, value);
                }
            }
        }

        /// <summary>
        /// Writes only the low three bytes, highest first; any higher byte of value is dropped.
        /// </summary>
        public static void writeInt3(Stream outStream, int value)
        {
            outStream.WriteByte((byte)((value & 0xff0000) >> 16));
            outStream.WriteByte((byte)((value & 0xff00) >> 8));
            outStream.WriteByte((byte)(value & 0xff));
        }

        public static void writeLong(Stream outStream, long value)
        {
            // The arithmetic shift moves the high word down and the int cast keeps it. The low
            // word follows, so 8 bytes go out from high to low.
            writeInt(outStream, (int)((value & unchecked((long)0xffffffff00000000L)) >> 32));
            writeInt(outStream, (int)((value & 0x00000000ffffffffL)));
        }

        public static void writeLong5(Stream outStream, long value)
        {
            // Same pattern for 5, 6 and 7 bytes: the extra high bytes come first, then the low 32
            // bits through writeInt.
            outStream.WriteByte((byte)((value & 0xff00000000L) >> 32));
            writeInt(outStream, (int)((value & 0x00000000ffffffffL)));
        }

        public static void writeLong6(Stream outStream, long value)
        {
            outStream.WriteByte((byte)((value & 0xff0000000000L) >> 40));
            outStream.WriteByte((byte)((value & 0xff00000000L) >> 32));
            writeInt(outStream, (int)((value & 0x00000000ffffffffL)));
        }

        public static void writeLong7(Stream outStream, long value)
        {
            outStream.WriteByte((byte)((value & 0xff000000000000L) >> 48));
            outStream.WriteByte((byte)((value & 0xff0000000000L) >> 40));
            outStream.WriteByte((byte)((value & 0xff00000000L) >> 32));
            writeInt(outStream, (int)((value & 0x00000000ffffffffL)));
        }

        public static void writeFloat(Stream outStream, float value)
        {
            // BitConverter returns bytes in host order. WriteBigEndian reverses them, which gives
            // big-endian output on a little-endian host.
            byte[] temp = System.BitConverter.GetBytes(value);
            WriteBigEndian(outStream, temp);
        }

        private static void WriteBigEndian(Stream outStream, byte[] temp)
        {
            // Reverses the caller's array in place before writing it.
            System.Array.Reverse(temp);
            outStream.Write(temp, 0, temp.Length);
        }

        public static void writeDouble(Stream outStream, double value)
        {
            byte[] temp = System.BitConverter.GetBytes(value);
            WriteBigEndian(outStream, temp);
        }

        public static void writeString(Stream outStream, string value)
        {
            // Null and empty strings both write a 2-byte zero length and no string bytes.
            if (value == null)
            {
                writeShort(outStream, 0);
                return;
            }

            byte[] bytes = CharEncoding.getBytes(value);
            if (bytes == null || bytes.Length == 0)
            {
                writeShort(outStream, 0);
                return;
            }
            else
            {
                int len = bytes.Length;
                // An encoded form over 32767 bytes is cut to its first 32767 bytes, and the prefix
                // holds the cut length.
                if (len > 0x7fff)
                {
                    len = 0x7fff;
                }
                writeShort(outStream, (short)len);
                outStream.Write(bytes, 0, len);
            }
        }

        public static void writeTinyString(Stream outStream, string s)
        {
            if (s == null)
            {
                outStream.WriteByte((byte)0);
                return;
            }

            byte[] bytes = CharEncoding.getBytes(s);
            if (bytes == null || bytes.Length == 0)
            {
                outStream.WriteByte((byte)0);
                return;
            }

            int len = bytes.Length;
            // Same as writeString, but with a one-byte length capped at 127 bytes.
            if (len > 0x7f)
            {
                len = 0x7f;
            }
            outStream.WriteByte((byte)len);
            outStream.Write(bytes, 0, len);
        }

        public static void writeLongString(Stream outStream, string value)
        {
            if (value == null)
            {
                ByteUtil.writeInt(outStream, 0);
                return;
            }

            byte[] bytes = CharEncoding.getBytes(value);
            if (bytes == null || bytes.Length == 0)
            {
                ByteUtil.writeInt(outStream, 0);
                return;
            }
            // A four-byte length with no cap, then every encoded byte.
            ByteUtil.writeInt(outStream, bytes.Length);
            outStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads four big-endian bytes starting at offset, the reverse of writeInt; a null array
        /// gives 0.
        /// </summary>
        public static int GetInt4(byte[] src, int offset)
        {
            if (src == null)
                return 0;
            else
                return (((src[offset] & 0xFF) << 24)
                        | ((src[offset + 1] & 0xFF) << 16)
                        | ((src[offset + 2] & 0xFF) << 8) | (src[offset + 3] & 0xFF));
        }

    }

    /// <summary>
    /// Table-driven 32-bit checksum. The 256-entry table is filled once in the static constructor
    /// and shared by both calc overloads.
    /// </summary>
    public class AriesCRC32
    {
        private static readonly int poly = -306674912;
        private static readonly int[] table = new int[256];

        static AriesCRC32()
        {
            try
            {
                for (int i = 0; i < 256; i++)
                {
                    int k = i;
                    // Each table entry is its index run through 8 rounds. In each round it is
                    // shifted right by one with Long32.URShift, then XORed with poly when the low
                    // bit was set.
                    for (int j = 0; j < 8; j++)
                    {
                        k = ((k & 1) == 1 ? (Long32.URShift(k, 1) ^ poly) : (Long32.URShift(k, 1)));
                    }
                    table[i] = k;
                }
            }
            catch (Exception e)
            {
                // A failure while filling the table is only logged, and any entries not yet filled
                // stay 0.
                aries.Base.LogImpl.TraceOutput("AriesCRC32 cctor: " + e.ToString());
            }
        }

        public static int hash(string src)
        {
            return calc(src);
        }

        public static int calc(byte[] bytes)
        {
            // Null returns 0 before any work. An empty array also gives 0, since -1 XOR -1 is 0.
            int crc = (int)-1;
            if (bytes == null)
                return 0;

            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte picks a table entry by the low byte of crc XOR the byte; that entry is
                // XORed with crc shifted right by eight.
                crc = (int)((crc >> 8) ^ table[(crc ^ bytes[i]) & 0xff]);
            }
            return crc ^ -1;
        }

        /// <summary>
        /// Feeds each character as one or two bytes: the high byte only when it is nonzero, then
        /// the low byte. Text made only of characters below 256 therefore gives the same result as
        /// calc over those bytes, and null or empty gives 0.
        /// </summary>
        private static int calc(string arg)
        {
            if (string.IsNullOrEmpty(arg))
                return 0;

            int length = arg.Length;
            int crc = (int)-1;

            for (int i = 0; i < length; i++)
            {
                char s = arg[i];
                byte c = (byte)(s >> 8);
                if (c != 0)
                {
                    crc = (int)((crc >> 8) ^ table[(crc ^ c) & 0xff]);
                }
                crc = (int)((crc >> 8) ^ table[(crc ^ s) & 0xff]);
            }
            crc ^= -1;

            return crc;
        }

    }
}
