/*
 * Packs a client IP key and a CRC32 hash of a service name into one long, which the observer uses
 * as the key of its queues. Whether the name half is included depends on a flag, by default the
 * same-URL-only setting. With that setting off, every service called from one IP maps to the same
 * key.
 */
using lorroren.util;

namespace lorroren.tracer
{
    public class RepetitiveCallKey
    {
        private readonly int ipAddressKey;
        private readonly int applicationNameHash;

        public RepetitiveCallKey(string ipAddress, string serviceName)
        {
            ipAddressKey = IpUtil.toIntKey(ipAddress);
            applicationNameHash = LorrorenCRC32.hash(serviceName);
        }

        public RepetitiveCallKey(string ipAddress)
            : this(ipAddress, "")
        {
        }

        public RepetitiveCallKey(long key)
        {
            ipAddressKey = (int)(key >> 32);
            applicationNameHash = (int)key;
        }

        public long longValue()
        {
            return longValue(control.ConfValue.s_repetitive_call_check_only_same_url_call);
        }

        public long longValue(bool checkOnlySameUrlCall)
        {
            long ipv4Key = (long)ipAddressKey << 32;

            if (checkOnlySameUrlCall)
            {
                // The mask stops a negative hash from sign-extending over the IP half: IP key
                // 0x0A000001 and hash -1 give 0x0A000001FFFFFFFF, not -1.
                return ipv4Key | (applicationNameHash & 0xffffffffL);
            }
            else
            {
                return ipv4Key;
            }
        }

        public bool present(LongKeyHashedBoundQueue q)
        {
            return present(q, control.ConfValue.s_repetitive_call_check_only_same_url_call);
        }

        public bool present(LongKeyHashedBoundQueue q, bool checkOnlySameUrlCall)
        {
            long int8Value = longValue(checkOnlySameUrlCall);
            return q.HasItem(entry =>
            {
                if (entry.key == int8Value)
                {
                    return true;
                }

                return false;
            });
        }
    }
}
