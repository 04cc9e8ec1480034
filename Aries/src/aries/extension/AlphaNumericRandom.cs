/*
 * Produces random ASCII digits and letters one byte at a time. The constructor fills a 62-entry
 * table with 0-9, A-Z and a-z. Next returns a uniformly chosen entry as a byte.
 */
namespace aries.@extension
{
	using System;
	using System.Collections.Generic;
	
	internal class AlphaNumericRandom
	{
		private readonly List<char> _codes = new List<char>();
		private readonly Random _random = new Random(Environment.TickCount);

		public AlphaNumericRandom()
		{
			for (int i = 48; i <= 57; ++i) {
                _codes.Add((char) i);
            }

			for (int i = 65; i <= 90; ++i) {
                _codes.Add((char) i);
            }

			for (int i = 97; i <= 122; ++i) {
                _codes.Add((char) i);
            }
		}

		public byte Next()
		{
			int index = _random.Next(_codes.Count);
			return (byte)(_codes[index]);
		}
	}
}
