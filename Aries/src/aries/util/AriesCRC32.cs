/*
 * Computes a 32-bit CRC over a byte array or a string, using a 256-entry table built once in the
 * static constructor from the reflected polynomial 0xEDB88320. Null input, and for strings also
 * empty input, gives 0.
 */
using System;
using aries.Base;

namespace aries.util
{
    public class AriesCRC32
    {
        public static int hash(String src)
        {
            return AriesCRC32.calc(src);
        }

        public static int calc(byte[] bytes)
        {
            int crc = -1; 
            if (bytes == null)
				return 0;
            foreach (byte b in bytes)
            {
                crc = (crc >> 8) ^ table[(crc ^ b) & 0xff];
            }
            return (crc ^ -1);
        }

        private static int calc(string arg)
        {
            if (string.IsNullOrEmpty(arg)) return 0;

            int len = arg.Length;
            int crc = -1; 
            for (int i = 0; i < len; i++)
            {
                // Each char contributes its high byte first only when that byte is non-zero, then
                // its low byte, so 'A' (0x41) feeds one byte and 0xAC00 feeds 0xAC then 0x00.
                char c = arg[i];
                byte b1 = (byte) (c >> 8);
                if (b1 != 0)
                {
                    crc = (crc >> 8) ^ table[(crc ^ b1) & 0xff];
                }
                crc = (crc >> 8) ^ table[(crc ^ c) & 0xff];
            }
            crc = crc ^ -1;
            return crc;
        }

		static readonly int poly = unchecked((int)0xEDB88320);
		
		static readonly int [] table;

		static AriesCRC32()
		{
			table = new int[256];
			try
			{
				for (int i = 0; i < 256; ++i)
				{
					int n = i;
					for (int k = 0; k < 8; ++k)
						n = ((n & 1) == 1) ? (Long32.URShift(n,1) ^ poly) : (Long32.URShift(n,1));
					table[i] = n;
				}
			}
			catch (Exception e) 
			{
				// An exception here leaves the table partly filled; it is logged and not rethrown.
				LogImpl.TraceOutput("AriesCRC32 cctor: " + e.ToString());
			}
		}
    }
}
