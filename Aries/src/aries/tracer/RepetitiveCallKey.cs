/*
 * Packs a client IP key into the high 32 bits of a long and a CRC32 hash of the service name into
 * the low 32 bits, for use as a key in the observer's queues. longValue can drop the service half,
 * so an IP then matches whichever service it calls.
 */
using aries.util;

namespace aries.tracer
{
	public class RepetitiveCallKey
	{
		readonly private int ipAddressKey;
		readonly private int applicationNameHash;

		public RepetitiveCallKey(string ipAddress, string serviceName)
		{
			ipAddressKey = IpUtil.toIntKey(ipAddress);
			applicationNameHash = AriesCRC32.hash(serviceName);
		}

		public RepetitiveCallKey(string ipAddress)
            : this(ipAddress, "")
		{
		}

		/// <summary>
		/// Reverses longValue(true): the high 32 bits go back to the IP key and the low 32 bits to
		/// the name hash.
		/// </summary>
		public RepetitiveCallKey(long key)
		{
			ipAddressKey = (int)(key >> 32);
			applicationNameHash = (int) key;
		}

		public long longValue()
		{
			return longValue(aries.control.ConfValue.s_repetitive_call_check_only_same_url_call);
		}

		public long longValue(bool checkOnlySameUrlCall)
		{
			long ipAddr = ((long) ipAddressKey) << (64 - 32);
			if (checkOnlySameUrlCall)
			{
				// Masking stops a negative hash from sign-extending over the IP half: a hash of -1
				// becomes 0x00000000FFFFFFFF, not all ones.
				return ipAddr | (applicationNameHash & 0xFFFFFFFFL);
			}
			return ipAddr;
		}

		public bool present(LongKeyHashedBoundQueue q)
		{
			return present(q, aries.control.ConfValue.s_repetitive_call_check_only_same_url_call);
		}

        public bool present(LongKeyHashedBoundQueue q, bool checkOnlySameUrlCall)
        {
			long int8Value = longValue(checkOnlySameUrlCall);
			// Only exact packed values match, so the flag must be the same one used when the
			// entries were put.
			bool result = q.HasItem((entry) =>
			{
				if (entry.key == int8Value)
				{
					return true;
				}
				return false;
			});
			return result;
		}
	}
}
