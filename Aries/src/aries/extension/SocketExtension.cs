using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using aries.runtime;

namespace aries.extension
{
    internal static class SocketExtension
    {
        /// <summary>
        /// Creates a new instance of the appropriate client socket implementation.
        /// </summary>
        public static Socket CreateClientSocket(out bool unixSocket)
        {
            unixSocket = false;
            bool isUnixSocket = false;
            Socket? GetClientSocket()
            {
                if (TryGetUnixDomainSocketSupported(out Socket? socket))
                {
                    isUnixSocket = true;
                }
                else
                {
                    // Linger on with zero timeout makes Close reset the connection at once instead
                    // of waiting for unsent data.
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { LingerState = new LingerOption(true, 0) };
                }

                return socket;
            }
            var socket = GetClientSocket()!;
            unixSocket = isUnixSocket;
            return socket;
        }

        /// <summary>
        /// Creates the service endpoint: a Unix domain socket file, or a loopback port.
        /// </summary>
        public static EndPoint CreateServiceEndPoint(string filePath, int port)
        {
            // A non-empty path selects the Unix socket and returns null when the file does not
            // exist; otherwise the loopback TCP port is used.
            if (!string.IsNullOrEmpty(filePath))
            {
                if (!File.Exists(filePath))
                    return null;
                else
                    return new UnixEndPoint(filePath);
            }
            else
            {
                return new IPEndPoint(IPAddress.Loopback, port);
            }
        }

        /// <summary>
        /// On Windows, AF_UNIX is tried only from version 10.0 build 17063, or any version with
        /// Major 10 and Minor above 0; on Linux it is always tried.
        /// </summary>
        public static bool TryGetUnixDomainSocketSupported(out Socket? socket)
        {
            socket = null;
            if (ProfilerInterop.IsWindowsPlatform)
            {
                // check for IO multiplex support https://docs.microsoft.com/en-us/archive/blogs/commandline/af_unix-comes-to-windows
                var version = Environment.OSVersion.Version;

                /*
                 * version 6.3.xxxx - Windows 8.1.
                 *   6.02.102000 Initial support for AF_UNIX
                 * version 10.0.xxxxx - Windows 10
                 *   Version 10.0.17063 (RS4 is the first release to contain an in-box version of bash.) https://blogs.msdn.microsoft.com/commandline/2018/02/07/windows-subsystem-for-linux-is-now-available-in-windows-10-version-1709/
                 */
                if (version.Major < 10)
                {
                    return false;
                }
                else
                {
                    if (version.Minor > 0)
                    {
                        socket = CheckDomainSocketSupported();
                        return socket != null;
                    }
                    else
                    {
                        if (version.Build < 17063)
                        {
                            return false;
                        }
                        else
                        {
                            socket = CheckDomainSocketSupported();
                            return socket != null;
                        }
                    }
                }
            }
            else if (ProfilerInterop.IsLinuxPlatform)
            {
                socket = CheckDomainSocketSupported();
                return socket != null;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Support is probed by creating a Unix stream socket; any failure means unsupported, and
        /// on success the probe socket itself is handed back.
        /// </summary>
        private static Socket? CheckDomainSocketSupported()
        {
            try
            {
                return new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Write a string over the Socket.
        /// </summary>
        /// <param name="socket">The Socket to write to.</param>
        /// <param name="text">The string to send.</param>
        public static void WriteString(this Socket socket, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            WriteInt32(socket, bytes.Length);
            socket.Send(bytes, bytes.Length, SocketFlags.None);
        }

        /// <summary>
        /// Read a string from the Socket.
        /// </summary>
        /// <param name="socket">The Socket to read from.</param>
        /// <returns>The string read from the Socket.</returns>
        /// <exception cref="EndOfStreamException">The Socket ended before reading could finish.</exception>
        public static string ReadString(this Socket socket)
        {
            int length = ReadInt32(socket);
            if (length < 0)
                throw new InvalidDataException("Negative string length.");

            using var received = new MemoryStream();
            // Reads in chunks of at most 80 KB so a large declared length does not allocate its
            // whole size up front.
            byte[] chunk = new byte[Math.Min(length, 81920)];
            int remaining = length;
            while (remaining > 0)
            {
                int read = socket.Receive(chunk, 0, Math.Min(chunk.Length, remaining), SocketFlags.None);
                // A zero-byte receive means the peer closed before the declared length arrived.
                if (read == 0)
                    throw new EndOfStreamException();
                received.Write(chunk, 0, read);
                remaining -= read;
            }
            return Encoding.UTF8.GetString(received.GetBuffer(), 0, (int)received.Length);
        }

        /// <summary>
        /// Write an Int32 over the Socket.
        /// </summary>
        /// <param name="socket">The Socket to write to.</param>
        /// <param name="value">The Int32 to send.</param>
        public static void WriteInt32(this Socket socket, int value)
        {
            // BitConverter uses machine byte order, so both ends must share endianness.
            byte[] bytes = BitConverter.GetBytes(value);
            socket.Send(bytes, bytes.Length, SocketFlags.None);
        }

        /// <summary>
        /// Read an Inte32 from the Socket.
        /// </summary>
        /// <param name="socket">The Socket to read from.</param>
        /// <returns>The Int32 read from the Socket.</returns>
        /// <exception cref="EndOfStreamException">The Socket ended before reading could finish.</exception>
        public static int ReadInt32(this Socket socket)
        {
            byte[] bytes = new byte[4];
            ReceiveAll(socket, bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Loops because Receive may return fewer bytes than asked; on close it throws
        /// EndOfStreamException.
        /// </summary>
        private static void ReceiveAll(Socket socket, byte[] bytes)
        {
            int offset = 0;
            while (offset < bytes.Length)
            {
                int read = socket.Receive(bytes, offset, bytes.Length - offset, SocketFlags.None);
                if (read == 0)
                    throw new EndOfStreamException();
                offset += read;
            }
        }
    }
}
