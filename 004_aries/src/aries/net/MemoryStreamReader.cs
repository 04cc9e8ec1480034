/*
 * Reads big-endian primitive values and length-prefixed strings from a MemoryStream, working on
 * its underlying buffer through GetBuffer and moving Position by hand. Every fixed-size read calls
 * RangeCheck first; when too few bytes remain, it returns 0, or null for byte arrays and strings,
 * and leaves Position where it was, so a short stream looks the same as a zero value. The reader
 * uses the very stream it is given, so its reads advance that stream's Position.
 */
using aries.lang;
using System;
using System.IO;
using System.Text;
using aries.util;

namespace aries.net
{
  public class MemoryStreamReader
  {
    private readonly MemoryStream _ms;

    public MemoryStreamReader(MemoryStream ms)
    {
      _ms = ms;
      // Position is read through an int cast, so longer streams are rejected here.
      if (_ms.Length > int.MaxValue)
      {
        throw new ApplicationException("MemoryStream too large");
      }
    }

    private int Position
    {
      get { return (int)_ms.Position; }
    }

    public ProtocolTYPE ReadType()
    {
      // MemoryStream.ReadByte returns -1 at end of stream, which the cast turns into 255; no range
      // check is made here or in ReadByte.
      return (ProtocolTYPE)(byte)_ms.ReadByte();
    }

    public byte ReadByte()
    {
      return (byte)_ms.ReadByte();
    }

    /// <summary>
    /// Returns null without moving Position when fewer than len bytes remain; otherwise Read
    /// advances it.
    /// </summary>
    public byte[] ReadBytes(int len)
    {
      var basePosition = Position;
      if (RangeCheck(basePosition, len) == false)
      {
        return null;
      }

      byte[] bytes = new byte[len];
      _ms.Read(bytes, 0, bytes.Length);
      return bytes;
    }

    public short ReadInt16()
    {
      var needLen = sizeof(short);
      var basePosition = Position;
      if (RangeCheck(basePosition, needLen) == false)
      {
        return 0;
      }

      var b = _ms.GetBuffer();
      // The short cast sign-extends, so bytes FF FE give -2, while ReadShortAsInt returns 65534
      // for the same bytes.
      var value = (short)((b[basePosition + 0] << 8) | b[basePosition + 1]);
      _ms.Position = basePosition + needLen;
      return value;
    }

    public int ReadShortAsInt()
    {
      var needLen = sizeof(short);
      var basePosition = Position;
      if (RangeCheck(basePosition, needLen) == false)
      {
        return 0;
      }

      var b = _ms.GetBuffer();
      var value = (b[basePosition + 0] << 8) | b[basePosition + 1];
      _ms.Position = basePosition + needLen;
      return value;
    }

    /// <summary>
    /// Unsigned 24-bit value, from 0 to 16777215.
    /// </summary>
    public int ReadInt24()
    {
      var needLen = 3;
      var basePosition = Position;
      if (RangeCheck(basePosition, needLen) == false)
      {
        return 0;
      }

      var buf = _ms.GetBuffer();
      var value = (buf[basePosition + 0] << 16) |
                  (buf[basePosition + 1] << 8) |
                  buf[basePosition + 2];
      _ms.Position = basePosition + needLen;
      return value;
    }

    public int ReadInt32()
    {
      var needLen = sizeof(int);
      var basePosition = Position;
      if (RangeCheck(basePosition, needLen) == false)
      {
        return 0;
      }

      var buf = _ms.GetBuffer();
      var value = buf[basePosition + 0] << 24 |
                  buf[basePosition + 1] << 16 |
                  buf[basePosition + 2] << 8 |
                  buf[basePosition + 3];
      _ms.Position = basePosition + needLen;
      return value;
    }

    /// <summary>
    /// A 40-bit unsigned value: the first byte becomes bits 32 to 39, and the uint cast stops the
    /// lower four bytes from sign-extending over them. Example: 01 00 00 00 02 gives 4294967298.
    /// </summary>
    public long ReadLong5()
    {
      var needLen = 5;
      var basePosition = Position;
      if (RangeCheck(basePosition, needLen) == false)
      {
        return 0;
      }

      var buf = _ms.GetBuffer();
      byte b1 = buf[basePosition + 0];
      int value5 = (buf[basePosition + 1] << 24)
                  | (buf[basePosition + 2] << 16)
                  | (buf[basePosition + 3] << 8)
                  | buf[basePosition + 4];
      _ms.Position = basePosition + needLen;
      return (long)b1 << 32 | (uint)value5;
    }

    public long ReadInt64()
    {
      var needLen = sizeof(long);
      var basePosition = Position;
      if (RangeCheck(basePosition, needLen) == false)
      {
        return 0;
      }

      var buf = _ms.GetBuffer();
      var value8 = buf[basePosition + 0] << 24
                   | buf[basePosition + 1] << 16
                   | buf[basePosition + 2] << 8
                   | buf[basePosition + 3];
      var value4 = buf[basePosition + 4] << 24
                   | buf[basePosition + 5] << 16
                   | buf[basePosition + 6] << 8
                   | buf[basePosition + 7];
      _ms.Position = basePosition + needLen;
      // The low half is cast to uint so that a set top bit does not fill the high 32 bits with
      // ones.
      return ((long)value8 << 32) | (uint)value4;
    }

    public float ReadFloat()
    {
      var needLen = sizeof(float);
      var basePosition = Position;
      if (RangeCheck(basePosition, needLen) == false)
      {
        return 0;
      }

      var buf = _ms.GetBuffer();
      // The big-endian bytes are gathered into an int, and BitConverter round-trips it in host
      // order, so ToSingle sees the same bit pattern.
      byte[] temp = BitConverter.GetBytes(buf[basePosition + 0] << 24 |
                                          buf[basePosition + 1] << 16 |
                                          buf[basePosition + 2] << 8 |
                                          buf[basePosition + 3]);

      float value = BitConverter.ToSingle(temp, 0);
      _ms.Position = basePosition + needLen;
      return value;
    }

    public double ReadDouble()
    {
      var needLen = sizeof(double);
      var basePosition = Position;
      if (RangeCheck(basePosition, needLen) == false)
      {
        return 0;
      }

      var buf = _ms.GetBuffer();
      var value8 = buf[basePosition + 0] << 24
                   | buf[basePosition + 1] << 16
                   | buf[basePosition + 2] << 8
                   | buf[basePosition + 3];
      var value4 = buf[basePosition + 4] << 24
                   | buf[basePosition + 5] << 16
                   | buf[basePosition + 6] << 8
                   | buf[basePosition + 7];
      // The two halves are joined as in ReadInt64, then reinterpreted as double bits.
      byte[] temp = BitConverter.GetBytes(((long)value8 << 32) | (uint)value4);
      double value = BitConverter.ToDouble(temp, 0);
      _ms.Position = basePosition + needLen;
      return value;
    }

    private string GetRangeExceptionString(long basePosition, int len)
    {
      return string.Format("MemoryStream: {0} < {1} + {2}", _ms.Length, basePosition, len);
    }

    /// <summary>
    /// A one-byte length prefix allows at most 255 bytes; if the range check fails, the length byte
    /// stays consumed and null is returned.
    /// </summary>
    public string ReadTinyString()
    {
      byte len = ReadByte();
      var basePosition = Position;
      if (RangeCheck(basePosition, len) == false)
      {
        return null;
      }

      var ret = CharEncoding.getString(_ms.GetBuffer(), basePosition, len);
      _ms.Position = basePosition + len;
      return ret;
    }

    /// <summary>
    /// Two-byte unsigned length prefix, read with ReadShortAsInt so lengths up to 65535 stay
    /// positive.
    /// </summary>
    public string ReadString()
    {
      var len = ReadShortAsInt();
      var basePosition = Position;
      if (RangeCheck(basePosition, len) == false)
      {
        return null;
      }

      var ret = CharEncoding.getString(_ms.GetBuffer(), basePosition, len);
      _ms.Position = basePosition + len;
      return ret;
    }

    /// <summary>
    /// Four-byte signed length prefix; a negative length fails RangeCheck and gives null.
    /// </summary>
    public string ReadLongString()
    {
      int len = ReadInt32();
      var basePosition = Position;
      if (RangeCheck(basePosition, len) == false)
      {
        return null;
      }

      var ret = CharEncoding.getString(_ms.GetBuffer(), basePosition, len);
      _ms.Position = basePosition + len;
      return ret;
    }

    /// <summary>
    /// True when needByte bytes exist from basePosition on; e.g. with Length 10, position 8 and 4
    /// bytes needed, 10 &lt; 12 fails. Negative inputs always fail.
    /// </summary>
    private bool RangeCheck(long basePosition, int needByte)
    {
      if (needByte < 0 || basePosition < 0)
      {
        return false;
      }
      if (_ms.Length < basePosition + needByte)
      {
        return false;
      }
      return true;
    }
  }
}
