/*
 * Produces random ASCII bytes drawn only from digits, uppercase and lowercase letters. The
 * constructor fills a 62-entry character table once, and Next picks a uniform index into it with a
 * tick-seeded Random and casts that char to a byte.
 */
using System;
using System.Collections.Generic;

using lorroren.util;

namespace lorroren.@extension
{
    internal class AlphaNumericRandom
    {
        readonly List<char> _codes = new List<char>();

        readonly Random _random = new Random(Environment.TickCount);

        public AlphaNumericRandom()
        {
            for (int i = '0'; i <= '9'; i++)
            {
                _codes.Add((char)i);
            }

            for (int i = 'A'; i <= 'Z'; i++)
            {
                _codes.Add((char)i);
            }

            for (int i = 'a'; i <= 'z'; i++)
            {
                _codes.Add((char)i);
            }
        }

        public byte Next()
        {
            var moveTo = _random.Next(_codes.Count);
            return (byte)_codes[moveTo];
        }
    }
}
