/*
 * Generates pseudo-random 64-bit ids and converts them to and from 11-character strings over a
 * 64-symbol alphabet. A 48-bit linear congruential state, seeded from the clock in milliseconds,
 * advances under a lock in next. nextLong joins two 32-bit draws, and NewId encodes the result
 * with longToBase64. charBits, filled in the static constructor as the inverse of sBitChars, lets
 * base64ToLong decode.
 */
using System;
using aries.Base;

namespace aries.util
{
    public sealed class IdGen
	{
		public const long INVALID_WMONID = 0;

		internal static readonly char[] sBitChars = new char[]{'G', '5', 'g', 'D', 'j', 'P', 'V', 'M', 'R', 'Z', 'm', 'Q', 's', 'N', 'z', '-', 'B', 'i', '4', '_', 'k', '1', 'r', 'U', 'o', 'W', '8', 'l', '9', 'c', 'F', 'O', 'n', 'x', 'L', 'A', 'd', '7', 'u', 'H', '3', '0', 'S', 'a', 'f', 'C', 'h', '6', 'b', 'E', 'T', 'X', 't', 'y', 'q', 'J', '2', 'e', 'p', 'I', 'Y', 'K', 'v', 'w'};//64
		/// <summary>
		/// Indexed by character code; 'z' (122) is the highest code in the alphabet, hence 123
		/// entries, and codes outside the alphabet map to 0.
		/// </summary>
		internal static readonly long[] charBits = new long[123];//[0 ~ 122]
		
		private const int BITS_PER_BYTE = 8;
		private const int BYTES_PER_LONG = 8;
		private const int BITS_PER_BASE64 = 6;
		private static readonly int mask6 = (1 << BITS_PER_BASE64) - 1;
		/// <summary>
		/// 64 / 6 is 10 with remainder 4, so ids are 11 characters.
		/// </summary>
		private static readonly int MAX_ID_LENGTH = BITS_PER_BYTE * BYTES_PER_LONG / BITS_PER_BASE64 + ((BITS_PER_BYTE * BYTES_PER_LONG % BITS_PER_BASE64) == 0 ? 0 : 1);
		private const long multiplier = 25214903917L;
		private const long addend = 11;
		private const long mask48 = (1L << 48) - 1;
		/// <summary>
		/// Ticks count 100 ns, so dividing by 10000 gives milliseconds since TimeUtil.Java2NetTime.
		/// Division binds tighter than ^, and the XOR and 48-bit mask match initSeed.
		/// </summary>
		private static long seed = ((DateTime.Now.Ticks - aries.extension.TimeUtil.Java2NetTime) / 10000 ^ multiplier) & mask48;
		public static System.String NewId
		{
			get
			{
				return IdGen.longToBase64(IdGen.nextLong());
			}
		}
		private static readonly System.Object lock_next = new System.Object();
		
		private IdGen()
		{
		}
		
		/// <summary> 주어진 long 값으로부터 에 대응되는 id 값을 구한다. 
		/// </summary>
		public static string longToBase64(long k)
		{
			char[] chars = new char[MAX_ID_LENGTH];
			for (int i = 0; i < MAX_ID_LENGTH; i++)
			{
				// Fills from the right, least significant 6 bits last; after ten shifts only 4
				// bits remain, so the first character is one of sBitChars[0..15]. k = 0 gives
				// eleven copies of sBitChars[0].
				chars[MAX_ID_LENGTH - i - 1] = sBitChars[(int) (k & mask6)];
				k = Long32.URShift(k, BITS_PER_BASE64);
			}
			return new string(chars);
		}
		
		public static long base64ToLong(string base64)
		{
			long result = 0;
			// Characters beyond the eleventh are ignored.
			int length = base64.Length > MAX_ID_LENGTH?MAX_ID_LENGTH:base64.Length;
			for (int i = 0; i < length; i++)
			{
				char ch = base64[i];
				// A character code above 122 throws IndexOutOfRangeException. Strings from
				// longToBase64 decode back exactly, because their first character holds at most 4
				// bits and fits the top of the 64-bit result.
				result += (IdGen.charBits[ch]) << ((length - i - 1) * BITS_PER_BASE64);
			}
			return result;
		}
		
		public static void  initSeed(long value)
		{
			// The same value always produces the same later sequence.
			seed = (value ^ multiplier) & mask48;
		}
		
		public static int next(int bits)
		{
			lock (lock_next)
			{
				long nextseed = (seed * multiplier + addend) & mask48;
				seed = nextseed;
				// Returns the top bits of the 48-bit state; for example, next(32) gives bits 16-47
				// as a signed int.
				return (int) (Long32.URShift(nextseed, (48 - bits)));
			}
		}
		
		/// <summary> 두 번의 32비트 난수로 다음 의사 난수 <code>long</code> 값을 만든다.
		/// </summary>
		public static long nextLong()
		{
			// The second draw is added as a signed int, so a negative low half subtracts one from
			// the high half rather than being OR-ed in.
			return (((long) next(32)) << 32) + next(32);
		}
		
		static IdGen()
		{
			try
			{
				charBits[(int) 'G'] = 0;
				charBits[(int) '5'] = 1;
				charBits[(int) 'g'] = 2;
				charBits[(int) 'D'] = 3;
				charBits[(int) 'j'] = 4;
				charBits[(int) 'P'] = 5;
				charBits[(int) 'V'] = 6;
				charBits[(int) 'M'] = 7;
				charBits[(int) 'R'] = 8;
				charBits[(int) 'Z'] = 9;
				charBits[(int) 'm'] = 10;
				charBits[(int) 'Q'] = 11;
				charBits[(int) 's'] = 12;
				charBits[(int) 'N'] = 13;
				charBits[(int) 'z'] = 14;
				charBits[(int) '-'] = 15;
				charBits[(int) 'B'] = 16;
				charBits[(int) 'i'] = 17;
				charBits[(int) '4'] = 18;
				charBits[(int) '_'] = 19;
				charBits[(int) 'k'] = 20;
				charBits[(int) '1'] = 21;
				charBits[(int) 'r'] = 22;
				charBits[(int) 'U'] = 23;
				charBits[(int) 'o'] = 24;
				charBits[(int) 'W'] = 25;
				charBits[(int) '8'] = 26;
				charBits[(int) 'l'] = 27;
				charBits[(int) '9'] = 28;
				charBits[(int) 'c'] = 29;
				charBits[(int) 'F'] = 30;
				charBits[(int) 'O'] = 31;
				charBits[(int) 'n'] = 32;
				charBits[(int) 'x'] = 33;
				charBits[(int) 'L'] = 34;
				charBits[(int) 'A'] = 35;
				charBits[(int) 'd'] = 36;
				charBits[(int) '7'] = 37;
				charBits[(int) 'u'] = 38;
				charBits[(int) 'H'] = 39;
				charBits[(int) '3'] = 40;
				charBits[(int) '0'] = 41;
				charBits[(int) 'S'] = 42;
				charBits[(int) 'a'] = 43;
				charBits[(int) 'f'] = 44;
				charBits[(int) 'C'] = 45;
				charBits[(int) 'h'] = 46;
				charBits[(int) '6'] = 47;
				charBits[(int) 'b'] = 48;
				charBits[(int) 'E'] = 49;
				charBits[(int) 'T'] = 50;
				charBits[(int) 'X'] = 51;
				charBits[(int) 't'] = 52;
				charBits[(int) 'y'] = 53;
				charBits[(int) 'q'] = 54;
				charBits[(int) 'J'] = 55;
				charBits[(int) '2'] = 56;
				charBits[(int) 'e'] = 57;
				charBits[(int) 'p'] = 58;
				charBits[(int) 'I'] = 59;
				charBits[(int) 'Y'] = 60;
				charBits[(int) 'K'] = 61;
				charBits[(int) 'v'] = 62;
				charBits[(int) 'w'] = 63;
			}
			catch (Exception e) 
			{
				LogImpl.TraceOutput("IdGen cctor: " + e.ToString());
			}
		}
	}
}
