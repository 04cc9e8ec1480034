/*
 * Decodes big-endian integers, floats and length-prefixed strings from a MemoryStream. Each read
 * indexes the stream's underlying buffer at the current position and then advances the position by
 * the bytes consumed. Every multi-byte read first checks that the bytes exist up to Length; when
 * they do not, it returns 0 or null and leaves the position unchanged. String reads take their
 * length from a 1-, 2- or 4-byte prefix and pass the bytes to CharEncoding.getString.
 */
using System;
using System.IO;
using aries.lang;
using aries.util;

namespace aries.net
{
    public class MemoryStreamReader
    {
        private readonly MemoryStream _ms;

        /// <summary>
        /// Every read casts Position to int, so streams longer than int.MaxValue are refused up
        /// front.
        /// </summary>
        public MemoryStreamReader(MemoryStream ms)
        {
            _ms = ms;
            if (_ms.Length > int.MaxValue)
            {
                throw new ApplicationException("MemoryStream too large");
            }
        }


        private int Position
        {
            get { return (int)_ms.Position; }
        }

        /// <summary>
        /// ReadType and ReadByte skip the range check. At the end of the stream
        /// MemoryStream.ReadByte returns -1, which the casts turn into 255.
        /// </summary>
        public ProtocolTYPE ReadType()
        {
            return (ProtocolTYPE)(byte)_ms.ReadByte();
        }
        public byte ReadByte()
        {
            return (byte)_ms.ReadByte();
        }

        /// <summary>
        /// Returns null without moving when fewer than len bytes remain; otherwise it copies them
        /// and advances through Stream.Read.
        /// </summary>
        public byte[] ReadBytes(int len)
        {
            var ms = _ms;
            var pos = Position;

            if (RangeCheck(pos, len) == false)
            {
                return null;
            }

            var result = new byte[len];
            ms.Read(result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// The two bytes form a value in 0..65535 and the cast to short wraps it, so FF FE reads as
        /// -2.
        /// </summary>
        public Int16 ReadInt16()
        {
            const int t = 2;

            var pos = Position;
            if (RangeCheck(pos, 2) == false)
            {
                return 0;
            }
            var buf = _ms.GetBuffer();
            var conv = (short)((buf[pos] << 8) + (buf[pos + 1]));

            _ms.Position = pos + t;

            return conv;
        }
        /// <summary>
        /// Same bytes as ReadInt16 but unsigned, so FF FE reads as 65534.
        /// </summary>
        public int ReadShortAsInt()
        {
            const int t = 2;

            var pos = Position;
            if (RangeCheck(pos, 2) == false)
            {
                return 0;
            }
            var buf = _ms.GetBuffer();
            var conv = (buf[pos] << 8) + (buf[pos + 1]);

            _ms.Position = pos + t;

            return conv;
        }
        /// <summary>
        /// Unsigned three-byte value in 0..16777215.
        /// </summary>
        public int ReadInt24()
        {
            const int t = 3;

            var pos = Position;
            if (RangeCheck(pos, 3) == false)
            {
                return 0;
            }

            var buf = _ms.GetBuffer();
            var v0 = buf[pos];
            var v1 = buf[pos + 1];
            var v2 = buf[pos + 2];

            var conv = (v0 << 16) + (v1 << 8) + v2;

            _ms.Position = pos + t;
            return conv;
        }

        /// <summary>
        /// A byte shifted left by 24 lands in int's sign bit, so 80 00 00 00 reads as int.MinValue.
        /// </summary>
        public int ReadInt32()
        {
            const int t = 4;
            var pos = Position;
            if (RangeCheck(pos, 4) == false)
            {
                return 0;
            }
            var buf = _ms.GetBuffer();
            var v0 = buf[pos];
            var v1 = buf[pos + 1];
            var v2 = buf[pos + 2];
            var v3 = buf[pos + 3];

            var conv = (v0 << 24) + (v1 << 16) + (v2 << 8) + v3;

            _ms.Position = pos + t;

            return conv;
        }

        /// <summary>
        /// The first byte fills bits 32 to 39 and the other four fill the low 32 bits. The uint
        /// cast keeps sign extension out of the OR. For example, 01 00 00 00 02 reads as
        /// 4294967298.
        /// </summary>
        public long ReadLong5()
        {

            const int t = 5;

            var pos = Position;
            if (RangeCheck(pos, t) == false)
            {
                return 0;
            }

            var buf = _ms.GetBuffer();
            var v0 = buf[pos];
            var v1 = buf[pos + 1];
            var v2 = buf[pos + 2];
            var v3 = buf[pos + 3];
            var v4 = buf[pos + 4];
            var up = (long)v0;
            var down = (uint)((v1 << 24) + (v2 << 16) + (v3 << 8) + v4);

            _ms.Position = pos + t;
            return (up << 32) | down;
        }
        /// <summary>
        /// The shift by 32 discards the high half's sign extension, and the low half is a uint so
        /// the OR cannot set the upper bits.
        /// </summary>
        public long ReadInt64()
        {
            const int t = 8;

            var pos = Position;
            if (RangeCheck(pos, t) == false)
            {
                return 0;
            }

            var buf = _ms.GetBuffer();
            var v0 = buf[pos];
            var v1 = buf[pos + 1];
            var v2 = buf[pos + 2];
            var v3 = buf[pos + 3];
            var v4 = buf[pos + 4];
            var v5 = buf[pos + 5];
            var v6 = buf[pos + 6];
            var v7 = buf[pos + 7];

            var up = (long)((v0 << 24) + (v1 << 16) + (v2 << 8) + v3);
            var down = (uint)((v4 << 24) + (v5 << 16) + (v6 << 8) + v7);

            _ms.Position = pos + t;

            return (up << 32) | down;
        }

        /// <summary>
        /// The bits are assembled big-endian and then reinterpreted through BitConverter. GetBytes
        /// and ToSingle both use the machine's order, so the result does not depend on it.
        /// </summary>
        public float ReadFloat()
        {
            const int t = 4;

            var pos = Position;
            if (RangeCheck(pos, t) == false)
            {
                return 0;
            }

            var buf = _ms.GetBuffer();
            var v0 = buf[pos];
            var v1 = buf[pos + 1];
            var v2 = buf[pos + 2];
            var v3 = buf[pos + 3];

            var conv = (uint)((v0 << 24) + (v1 << 16) + (v2 << 8) + v3);
            var convf = BitConverter.ToSingle(BitConverter.GetBytes(conv), 0);

            _ms.Position = pos + t;

            return convf;
        }

        /// <summary>
        /// Same reinterpretation as ReadFloat, applied to the eight-byte assembly from ReadInt64.
        /// </summary>
        public double ReadDouble()
        {
            const int t = 8;

            var pos = Position;
            if (RangeCheck(pos, t) == false)
            {
                return 0;
            }

            var buf = _ms.GetBuffer();
            var v0 = buf[pos];
            var v1 = buf[pos + 1];
            var v2 = buf[pos + 2];
            var v3 = buf[pos + 3];
            var v4 = buf[pos + 4];
            var v5 = buf[pos + 5];
            var v6 = buf[pos + 6];
            var v7 = buf[pos + 7];

            var up = (long)((v0 << 24) + (v1 << 16) + (v2 << 8) + v3);
            var down = (uint)((v4 << 24) + (v5 << 16) + (v6 << 8) + v7);
            var conv = (up << 32) | down;

            var convd = BitConverter.ToDouble(BitConverter.GetBytes(conv), 0);

            _ms.Position = pos + t;

            return convd;
        }



        private string GetRangeExceptionString(long basePosition, int len)
        {
            return string.Format("MemoryStream: {0} < {1} + {2}", _ms.Length, basePosition, len);
        }
        /// <summary>
        /// The 1-byte prefix allows 0 to 255 bytes. When this returns null, the prefix has already
        /// been consumed but the text has not.
        /// </summary>
        public string ReadTinyString()
        {
            var byteLength = ReadByte();

            var pos = Position;

            if (RangeCheck(pos, byteLength) == false)
            {
                return null;
            }

            var data = _ms.GetBuffer();

            var ret = CharEncoding.getString(data, pos, byteLength);
            _ms.Position = pos + byteLength;

            return ret;
        }

        /// <summary>
        /// Takes a 2-byte unsigned prefix (0..65535). A prefix that cannot be read counts as length
        /// 0 and decodes zero bytes.
        /// </summary>
        public string ReadString()
        {
            var byteLength = ReadShortAsInt();

            var pos = Position;

            if (RangeCheck(pos, byteLength) == false)
            {
                return null;
            }

            var data = _ms.GetBuffer();

            var ret = CharEncoding.getString(data, pos, byteLength);
            _ms.Position = pos + byteLength;

            return ret;
        }


        public string ReadLongString()
        {
            // Length prefix of 4 bytes. A negative length passes RangeCheck because pos plus a
            // negative number is smaller than Length, so it is rejected separately.
            var byteLength = ReadInt32();

            var pos = Position;

            if (byteLength < 0 || RangeCheck(pos, byteLength) == false)
            {
                return null;
            }

            var data = _ms.GetBuffer();

            var ret = CharEncoding.getString(data, pos, byteLength);
            _ms.Position = pos + byteLength;

            return ret;
        }

        /// <summary>
        /// True when basePosition + needByte does not exceed Length. For example, with Length 10
        /// and position 8, a 2-byte read passes and a 3-byte read fails.
        /// </summary>
        private bool RangeCheck(long basePosition, int needByte)
        {
            if (_ms.Length < basePosition + needByte)
            {
                return false;
            }
            return true;
        }


    }
}
