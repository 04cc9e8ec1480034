namespace aries.util
{
	/// <summary>
	/// Unsigned shifts, and a long written in base 32 (digits 0-9 then a-v).
	/// </summary>
	public static class Long32
	{
		private const string Digits = "0123456789abcdefghijklmnopqrstuv";

		public static int URShift(int number, int bits)
		{
			return (int)((uint)number >> bits);
		}

		public static long URShift(long number, int bits)
		{
			return (long)((ulong)number >> bits);
		}

		/// <summary>The value read as unsigned, in base 32, upper- or lower-case.</summary>
		public static string encode(long value, bool upperCase)
		{
			ulong v = (ulong)value;
			char[] buf = new char[13];
			int pos = buf.Length;
			do
			{
				char c = Digits[(int)(v & 31)];
				buf[--pos] = upperCase ? char.ToUpperInvariant(c) : c;
				v >>= 5;
			} while (v != 0);
			return new string(buf, pos, buf.Length - pos);
		}
	}
}
