using System.Net;

namespace aries.util
{
	/// <summary>
	/// Client addresses as the transaction keeps them: the address bytes (4 for IPv4, 16 for IPv6).
	/// </summary>
	public static class IpUtil
	{
		/// <summary>Null for a missing or unparsable address.</summary>
		public static byte[] toBytes(string ipAddress)
		{
			if (string.IsNullOrEmpty(ipAddress) || !IPAddress.TryParse(ipAddress.Trim(), out IPAddress address))
				return null;
			if (address.IsIPv4MappedToIPv6)
				address = address.MapToIPv4();
			return address.GetAddressBytes();
		}

		/// <summary>"unknown" when there are no address bytes.</summary>
		public static string toString(byte[] ipAddress)
		{
			if (ipAddress == null || (ipAddress.Length != 4 && ipAddress.Length != 16))
				return "unknown";
			return new IPAddress(ipAddress).ToString();
		}

		/// <summary>
		/// An IPv4 address as its 32-bit number; an IPv6 address folded to 32 bits; 0 when there is
		/// no address.
		/// </summary>
		public static int toIntKey(string ipAddress)
		{
			byte[] b = toBytes(ipAddress);
			if (b == null)
				return 0;
			int key = 0;
			for (int i = 0; i < b.Length; i += 4)
				key ^= b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
			return key;
		}
	}
}
