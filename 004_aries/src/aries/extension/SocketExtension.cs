/*
 * Opens the client socket used to reach a local service and sends framed strings over it.
 * CreateClientSocket uses a Unix domain socket where the platform check allows one, and otherwise
 * a TCP socket. CreateServiceEndPoint chooses the endpoint from whether a socket file path is
 * given: the file, or loopback at the port. Strings travel as a 4-byte length in the machine's
 * byte order, followed by the UTF-8 bytes.
 */
namespace aries.@extension
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.IO;
	using System.Text;

	using Microsoft.Extensions.Primitives;

	using aries.control;
	using aries.@extension.Communication;

	static internal class SocketExtension
	{
		public static Socket CreateClientSocket(out bool unixSocket)
		{
			unixSocket = false;

			Socket socket;
			if( TryGetUnixDomainSocketSupported(out socket) )
			{
				unixSocket = true;
			}
			else
			{
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Linger on with a zero timeout makes Close reset the connection instead of
                // waiting for unsent data.
                LingerOption lo = new LingerOption(true, 0);
                socket.LingerState = lo;
            }
			return socket;
		}
		public static EndPoint CreateServiceEndPoint(string filePath, int port)
		{
			if( !string.IsNullOrEmpty(filePath) )
			{
				// A missing socket file yields null, so callers must check the result.
				if( !File.Exists(filePath) )
					return null;

				return new UnixEndPoint(filePath);
			}
			return new IPEndPoint(IPAddress.Loopback, port);
		}

		public static bool TryGetUnixDomainSocketSupported(out Socket socket)
		{
			socket = null;

			if( ProfilerInterop.IsWindowsPlatform )
			{
				var version = Environment.OSVersion.Version;
				// Windows before 10 never gets a Unix socket. Version 10.0 needs build 17063 or
				// later, and any 10.x with a minor above zero is probed directly.
				if( version.Major < 10 )
					return false;

				if( version.Minor > 0 )
				{
					socket = CheckDomainSocketSupported();
					return socket != null;
				}
				else
				{
					if( version.Build < 17063 )
						return false;
					socket = CheckDomainSocketSupported();
					return socket != null;
				}
			}

			if( ProfilerInterop.IsLinuxPlatform )
			{
				socket = CheckDomainSocketSupported();
				return socket != null;
			}
			// Platforms that are neither Windows nor Linux get no Unix socket.
			return false;
		}

		private static Socket CheckDomainSocketSupported()
		{
			try
			{
				// Creating the socket is the probe. A throw yields null; on success this same
				// socket is handed back for use.
				return new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
			}
			catch (Exception )
			{
				return null;
			}
		}

		public static void WriteString(this Socket socket, string text)
		{
			byte[] textBytes = Encoding.UTF8.GetBytes(text);
			WriteInt32(socket, textBytes.Length);
			socket.Send(textBytes, textBytes.Length, SocketFlags.None);
		}
		public static string ReadString(this Socket socket)
		{
			var textLength = socket.ReadInt32();

			byte[] rawData = new byte[textLength];
			// A single Receive can return fewer bytes than asked, so receive until the buffer
			// is full.
			int received = 0;
			while( received < rawData.Length )
			{
				int count = socket.Receive(rawData, received, rawData.Length - received, SocketFlags.None);
				// If the peer closes early, the loop stops and the rest of the buffer stays zero
				// bytes, which are still decoded.
				if( count == 0 )
					break;
				received += count;
			}
			string text = Encoding.UTF8.GetString(rawData, 0, rawData.Length);
			return text;
		}

		public static void WriteInt32(this Socket socket, int value)
		{
			byte[] rawData = BitConverter.GetBytes(value);
			socket.Send(rawData, rawData.Length, SocketFlags.None);
		}

		public static int ReadInt32(this Socket socket)
		{
			byte[] rawData = new byte[sizeof(int)];
			socket.Receive(rawData, rawData.Length, SocketFlags.None);
			int value = BitConverter.ToInt32(rawData, 0);
			return value;
		}
	}
}
