/*
 * Writes primitive values to a stream in big-endian byte order, including variable-width integers
 * and length-prefixed UTF-8 strings. The encoded writers pick the smallest width that holds the
 * value and delegate to the fixed-width writers writeShort, writeInt3, writeInt and writeLong5
 * through writeLong. The string writers encode through CharEncoding and differ in prefix width and
 * truncation limit. GetInt4 reads back a four-byte big-endian int.
 */
namespace aries.util
{
    public class ByteUtil
	{
		private ByteUtil()
		{
		}

		/// <param name="s">short type data
		/// </param>
		public static void writeShort(System.IO.Stream outStream, short s)
		{
			// High byte first, e.g. 0x1234 writes 0x12 then 0x34.
			outStream.WriteByte((byte) (((s & 0xff00) >> 8)));
			outStream.WriteByte((byte) ((s & 0x00ff)));
		}

		public static void writeInt(System.IO.Stream outStream, int value)
		{
			// value is widened to long for the 0xff000000L mask; the sign-extended bits above 31
			// are masked off, so a negative int still yields its top byte.
			outStream.WriteByte((byte) (((value & 0xff000000L) >> 24)));
			outStream.WriteByte((byte) (((value & 0xff0000) >> 16)));
			outStream.WriteByte((byte) (((value & 0x00ff00) >> 8)));
			outStream.WriteByte((byte) ((value & 0xff)));
		}

		/// <summary>
		/// Lengths up to 0x7f are one bare byte; larger ones get a marker byte 0xfe, 0xfd or 0xfc
		/// followed by 2, 3 or 4 bytes. For example, 300 writes 0xfe, 0x01, 0x2c. A negative length
		/// takes the one-byte branch, so -1 writes 0xff.
		/// </summary>
		public static void writeEncodedLength(System.IO.Stream outStream, int length)
		{
			if (length <= 0x7f)
			{
				outStream.WriteByte((byte) length);
				return ;
			}
			if (length <= 0x7fff)
			{
				outStream.WriteByte((byte) 0xfe);
				writeShort(outStream, (short) length);
				return ;
			}
			if (length <= 0x7fffff)
			{
				outStream.WriteByte((byte) 0xfd);
				writeInt3(outStream, length);
				return ;
			}
			outStream.WriteByte((byte) 0xfc);
			writeInt(outStream, length);
		}

		/// <summary>
		/// Writes 1 to 4 bytes with no width marker, so the reader must learn the width some other
		/// way. For example, 200 writes 0x00 0xC8 and -200 writes 0xFF 0x38.
		/// </summary>
		public static void writeEncodedInt32(System.IO.Stream outStream, int value)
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
				else if (value <= 8388607)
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
		/// Same scheme extended to 5, 6, 7 and 8 bytes; each bound is the signed range of that
		/// width, e.g. 549755813887 is 2^39 - 1 for 5 bytes.
		/// </summary>
		public static void writeEncodedInt64(System.IO.Stream outStream, long value)
		{
			if (value < 0L)
			{
				if (value >= -128L)
				{
					outStream.WriteByte((byte)value);
				}
				else if (value >= -32768L)
				{
					writeShort(outStream, (short)value);
				}
				else if (value >= -8388608L)
				{
					writeInt3(outStream, (int)value);
				}
				else if (value >= -2147483648L)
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
				if (value <= 127L)
				{
					outStream.WriteByte((byte)value);
				}
				else if (value <= 32767L)
				{
					writeShort(outStream, (short)value);
				}
				else if (value <= 8388607L)
				{
					writeInt3(outStream, (int)value);
				}
				else if (value <= 2147483647L)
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
		/// Only the low 24 bits are written; a value outside the signed 24-bit range loses its
		/// upper bits.
		/// </summary>
		public static void writeInt3(System.IO.Stream outStream, int value)
		{
			outStream.WriteByte((byte) (((value & 0xff0000) >> 16)));
			outStream.WriteByte((byte) (((value & 0x00ff00) >> 8)));
			outStream.WriteByte((byte) ((value & 0xff)));
		}

		public static void writeLong(System.IO.Stream outStream, long value)
		{
			// The arithmetic shift brings the high 32 bits down, and the int cast drops the rest.
			writeInt(outStream, (int) ((value & unchecked((long)0xffffffff00000000L)) >> 32));
			writeInt(outStream, (int) ((value & 0xffffffff)));
		}

		public static void writeLong5(System.IO.Stream outStream, long value)
		{
			// Writes bits 32-39 and then the low four bytes, e.g. 2^32 writes 0x01 0x00 0x00 0x00
			// 0x00.
			outStream.WriteByte((byte) (((value & 0xff00000000L) >> 32)));
			writeInt(outStream, (int) ((value & 0xffffffff)));
		}

		public static void writeLong6(System.IO.Stream outStream, long value)
		{
			outStream.WriteByte((byte) (((value & 0xff0000000000L) >> 40)));
			outStream.WriteByte((byte) (((value & 0xff00000000L) >> 32)));
			writeInt(outStream, (int) ((value & 0xffffffff)));
		}

		public static void writeLong7(System.IO.Stream outStream, long value)
		{
			outStream.WriteByte((byte) (((value & 0xff000000000000L) >> 48)));
			outStream.WriteByte((byte) (((value & 0xff0000000000L) >> 40)));
			outStream.WriteByte((byte) (((value & 0xff00000000L) >> 32)));
			writeInt(outStream, (int) ((value & 0xffffffff)));
		}

		public static void writeFloat(System.IO.Stream outStream, float value)
		{
            byte[] temp = System.BitConverter.GetBytes(value);
            WriteBigEndian(outStream, temp);
        }

        /// <summary>
        /// BitConverter returns host byte order, so reversing in place yields big-endian on a
        /// little-endian host.
        /// </summary>
        private static void WriteBigEndian(System.IO.Stream outStream, byte[] temp)
        {
            System.Array.Reverse(temp);
            outStream.Write(temp, 0, temp.Length);
        }

        public static void writeDouble(System.IO.Stream outStream, double value)
		{
		    byte[] temp = System.BitConverter.GetBytes(value);
            WriteBigEndian(outStream, temp);
        }

		/// <summary>
		/// Null and empty strings both write a zero short. The UTF-8 byte count is capped at 0x7fff
		/// and only that many bytes are written, so longer text is cut by bytes.
		/// </summary>
		public static void writeString(System.IO.Stream outStream, string value)
		{
			if (value == null)
			{
				writeShort(outStream, 0);
				return ;
			}
			byte[] temp = CharEncoding.getBytes(value);
			if (temp == null || temp.Length == 0)
			{
				writeShort(outStream, 0);
				return ;
			}
			int length = temp.Length;
			if (length > 0x7fff)
			{
				length = 0x7fff;
			}
			writeShort(outStream, (short) length);
			outStream.Write(temp, 0, length);
		}

		/// <param name="s">:String
		/// </param>
		public static void writeTinyString(System.IO.Stream outStream, string s)
		{
			if (s == null)
			{
				outStream.WriteByte(0);
				return ;
			}
			byte[] bytes = CharEncoding.getBytes(s);
			if (bytes == null || bytes.Length == 0)
			{
				outStream.WriteByte(0);
				return ;
			}
			int length = bytes.Length;
			// The one-byte prefix caps the payload at 127 bytes.
			if (length > 0x7f)
			{
				length = 0x7f;
			}
			outStream.WriteByte((byte) length);
			outStream.Write(bytes, 0, length);
		}

		/// <param name="value">String
		/// </param>
		public static void writeLongString(System.IO.Stream outStream, string value)
		{
			if (value == null)
			{
				writeInt(outStream, 0);
				return ;
			}
			byte[] temp = CharEncoding.getBytes(value);
			if (temp == null || temp.Length == 0)
			{
				writeInt(outStream, 0);
				return ;
			}
			// The four-byte prefix puts no cap on the byte count.
			writeInt(outStream, temp.Length);
			outStream.Write(temp, 0, temp.Length);
		}

		/// <summary> src 로부터 4바이트의 Big Endian 정수를 읽는다.  
		/// </summary>
		public static int GetInt4(byte[] src, int offset)
		{
			if (src == null)
				return 0;
			// Needs four readable bytes from offset, otherwise array indexing throws; only a null
			// array returns 0.
			return ((src[offset] & 0xff) << 24) + ((src[offset + 1] & 0xff) << 16) + ((src[offset + 2] & 0xff) << 8) + (src[offset + 3] & 0xff);
		}
	}
}
