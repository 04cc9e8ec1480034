using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace aries.@extension
{
	public static class IPHostEntryExtension
	{
		/// <summary>This host's addresses of the given family; none when the host name does not resolve.</summary>
		public static IEnumerable<IPAddress> GetInetAddress(AddressFamily family)
		{
			List<IPAddress> result = new List<IPAddress>();
			try
			{
				foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
				{
					if (address.AddressFamily == family)
						result.Add(address);
				}
			}
			catch (SocketException)
			{
			}
			return result;
		}
	}
}
