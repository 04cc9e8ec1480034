/*
 * Represents a mutable endpoint made of an address string and a port, with value equality over
 * both fields.
 */
using System;

namespace aries.lang.profile {
	public class IpPort {
		public string ipAddress;
		public int port;

		public IpPort(String ipAddress, int port) {
			this.ipAddress = ipAddress;
			this.port = port;
		}

		public override string ToString() {
			return ipAddress + ":" + port;
		}

		public override bool Equals(object obj) {
			IpPort o = obj as IpPort;
			if (o == null) {
				return false;
			}
			return ipAddress == o.ipAddress && port == o.port;
		}

		public override int GetHashCode() {
			if (ipAddress == null) {
				return 0;
			}
			// XOR of the address hash and the port; a null address hashes to 0 whatever the port
			// is.
			return ipAddress.GetHashCode() ^ port;
		}
	}
}
