/*
 * Matches IPv4 addresses against a network given as a dotted-quad address and a prefix length.
 * Parse builds the 32-bit network value and mask, and IsMatch packs a four-byte address the same
 * way and compares it under the mask. Malformed input makes Parse return null rather than throw.
 */
using System;

namespace aries.extension
{
    public class CIDRAddress
    {
        private readonly int _networkAddress = 0;
        private readonly int _postfixMask = 0;

        private CIDRAddress(int networkAddress, int postfixMask)
        {
            _networkAddress = networkAddress & postfixMask;
            _postfixMask = postfixMask;
        }

        public bool IsMatch(byte[] address)
        {
            int a = ToAddress(address);
            return _networkAddress == (a & _postfixMask);
        }

        public static CIDRAddress Parse(string networkPart, string networkSize)
        {
            try
            {
                var array = networkPart.Split('.');
                if (array.Length != 4)
                {
                    return null;
                }
                int a = ToAddress(array);
                int size;
                if (a == 0 || int.TryParse(networkSize, out size) == false)
                {
                    return null;
                }
                int mask = ToMask(size);
                return new CIDRAddress(a, mask);
            }
            catch
            {
            }
            return null;
        }

        private static int ToMask(int size)
        {
            int mask = 0;
            // Sets the top size bits, so 24 gives 0xFFFFFF00. A size of 0 or less gives 0, which
            // matches every address.
            for (int i = 1; i <= size; i++)
            {
                mask |= (1 << (32 - i));
            }
            return mask;
        }

        private static int ToAddress(string[] text)
        {
            int a = 0;
            for (int inx = 0; inx < text.Length; inx++)
            {
                byte b;
                if (byte.TryParse(text[inx], out b) == false)
                {
                    return 0;
                }
                a |= (b << (8 * (3 - inx)));
            }
            return a;
        }

        private static int ToAddress(byte[] buf)
        {
            // Any other length yields 0, which matches only where the stored network is 0 under
            // the mask.
            if (buf.Length != 4)
            {
                return 0;
            }
            int a = 0;
            for (int inx = 0; inx < buf.Length; inx++)
            {
                a |= (buf[inx] << (8 * (3 - inx)));
            }
            return a;
        }

        public override string ToString()
        {
            return string.Format("{0:x}/{1:x}", _networkAddress, _postfixMask);
        }
    }
}
