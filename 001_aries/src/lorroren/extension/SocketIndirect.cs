using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Net;

namespace lorroren.@extension
{
    /// <summary>
    /// Socket helpers for local agent communication. They use a Unix domain socket where available,
    /// otherwise TCP.
    /// </summary>
    internal static class SocketExtension
    {
        /// <summary>
        /// Creates client socket depending on platform and supported features.
        /// </summary>
        /// <param name="unixSocket">true if unix socket</param>
        /// <returns></returns>
        public static Socket CreateClientSocket(out bool unixSocket)
        {
            unixSocket = false;
            Socket clientSocket;
            if (TryGetUnixDomainSocketSupported(out clientSocket))
            {
                unixSocket = true;
            }
            else
            {
                // Linger with a zero timeout makes Close drop any unsent data instead of waiting
                // for it.
                clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
                {
                    LingerState = new LingerOption(true, 0)
                };
            }
            return clientSocket;
        }

        public static EndPoint CreateServiceEndPoint(string filePath, int port)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                // A configured socket path that does not exist yields null rather than falling
                // back to TCP.
                return File.Exists(filePath) ? new UnixEndPoint(filePath) : null;
            }

            return new IPEndPoint(IPAddress.Loopback, port);
        }

        /// <summary>
        /// Checks whether Unix Domain Socket is supported on current platform or not.
        /// </summary>
        /// <param name="socket">created socket if true, otherwise null</param>
        /// <returns>true if unix domain socket is supported</returns>
        public static bool TryGetUnixDomainSocketSupported(out Socket socket)
        {
            socket = null;
            if (ProfilerInterop.IsWindowsPlatform)
            {
                Version version = OSVERSIONINFOEXW.GetOSVersion();

                // On Windows, Unix sockets need version 10. With minor 0 they also need build
                // 17063 or later.
                if (version.Major < 10)
                {
                    return false;
                }

                if (version.Minor > 0)
                {
                    // Support is probed by actually creating a socket. The caller receives it and
                    // owns it when the result is true.
                    socket = CheckDomainSocketSupported();
                    return socket != null;
                }
                else if (version.Build >= 17063)
                {
                    socket = CheckDomainSocketSupported();
                    return socket != null;
                }
                else
                {
                    return false;
                }
            }
            else if (ProfilerInterop.IsLinuxPlatform)
            {
                socket = CheckDomainSocketSupported();
                return socket != null;
            }

            return false;
        }
        private static Socket CheckDomainSocketSupported()
        {
            try
            {
                Socket socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
                return socket;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void WriteString(this Socket socket, string text)
        {
            byte[] textBytes = Encoding.UTF8.GetBytes(text);
            // The frame is a 4-byte length in machine byte order, followed by UTF-8 bytes.
            WriteInt32(socket, textBytes.Length);

            socket.Send(textBytes, textBytes.Length, SocketFlags.None);
        }

        public static string ReadString(this Socket socket)
        {
            int length = ReadInt32(socket);
            byte[] textBytes = new byte[length];

            // A single Receive may return fewer bytes than requested, so keep reading until the
            // buffer is full or the peer closes the connection.
            int offset = 0;
            while (offset < textBytes.Length)
            {
                int received = socket.Receive(textBytes, offset, textBytes.Length - offset, SocketFlags.None);
                if (received == 0)
                {
                    break;
                }
                offset += received;
            }

            return Encoding.UTF8.GetString(textBytes, 0, textBytes.Length);
        }

        public static void WriteInt32(this Socket socket, int value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            socket.Send(bytes, bytes.Length, SocketFlags.None);
        }

        public static int ReadInt32(this Socket socket)
        {
            // Reads a 4-byte length in machine byte order. A short read leaves the upper bytes
            // zero.
            byte[] bytes = new byte[sizeof(int)];
            socket.Receive(bytes, bytes.Length, SocketFlags.None);
            return BitConverter.ToInt32(bytes, 0);
        }
    }

    /// <summary>
    /// An <see cref="EndPoint"/> to be used when working with unix domain sockets.
    /// </summary>
    [Serializable]
    public class UnixEndPoint : EndPoint
    {
        private string filename;

        /// <summary>
        /// Constructs a new <see cref="UnixEndPoint"/> instance from a specified path.
        /// </summary>
        /// <param name="filename">The unix domain socket file to connect to or listen on.</param>
        public UnixEndPoint(string filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Gets or sets the unix domain socket file to connect to or listen on.
        /// </summary>
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        /// <summary>
        /// Gets the address family.
        /// </summary>
        public override AddressFamily AddressFamily
        {
            get { return AddressFamily.Unix; }
        }

        /// <summary>
        /// Creates a new <see cref="UnixEndPoint"/> from a specifiec <see cref="SocketAddress"/> instance.
        /// </summary>
        /// <param name="socketAddress"></param>
        /// <returns></returns>
        /// <remarks>
        /// Primarily used by <see cref="Socket"/> to recreate an <see cref="EndPoint"/> instance when reading
        /// data from the operating system.
        /// </remarks>
        public override EndPoint Create(SocketAddress socketAddress)
        {
            // A size of 2 means the address has only its family field and no path, so the filename
            // is empty.
            if (socketAddress.Size == 2)
            {
                var ep = new UnixEndPoint("a") { filename = "" };
                return ep;
            }
            // Path bytes start after the 2-byte family field and stop at the first zero byte.
            int size = socketAddress.Size - 2;
            byte[] bytes = new byte[size];

            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = socketAddress[i + 2];
                if (bytes[i] == 0)
                {
                    size = i;
                    break;
                }
            }

            string filename = Encoding.Default.GetString(bytes, 0, size);
            return new UnixEndPoint(filename);
        }

        /// <summary>
        /// Serializes the <see cref="UnixEndPoint"/> instance into an <see cref="SocketAddress"/> instance.
        /// </summary>
        /// <returns></returns>
        public override SocketAddress Serialize()
        {
            var bytes = Encoding.Default.GetBytes(filename);
            // Allocates 110 bytes: 2 for the family, then the path. A longer path overruns the
            // buffer, and the write throws.
            SocketAddress socketAddress = new SocketAddress(this.AddressFamily, 110);
            for (int i = 0; i < bytes.Length; i++)
            {
                socketAddress[2 + i] = bytes[i];
            }
            return socketAddress;
        }

        /// <summary>
        /// Returns a string that represents the current <see cref="UnixEndPoint"/>.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return filename;
        }

        /// <summary>
        /// Serves as a hash function for the current <see cref="UnixEndPoint"/>.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Throws when filename is null.
            return filename.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="UnixEndPoint"/>.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override bool Equals(object o)
        {
            var other = o as UnixEndPoint;
            return other != null && other.filename == filename;
        }
    }
}
