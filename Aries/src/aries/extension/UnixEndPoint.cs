/*
 * Represents a Unix domain socket path as an EndPoint and converts it to and from the
 * SocketAddress layout, with the family in the first two bytes and the path bytes after them.
 * Create reverses Serialize, and equality and hashing depend only on the path string.
 */
using System;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Text;
using aries.runtime;

namespace aries.extension
{
    /// <summary>
    /// Unix domain socket endpoint, for use before .Net Core 3.0
    /// </summary>
    [Serializable]
    public class UnixEndPoint : EndPoint
    {
        private string filename;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filename"></param>
        public UnixEndPoint(string filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Filename
        /// </summary>
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        /// <summary>
        /// AddressFamily
        /// </summary>
        public override AddressFamily AddressFamily
        {
            get { return AddressFamily.Unix; }
        }

        public override EndPoint Create(SocketAddress socketAddress)
        {
            int size;
            byte[] bytes;
            string name;

            // A size of 2 holds only the family, so the result is an endpoint with an empty path.
            if (socketAddress.Size == 2)
            {
                UnixEndPoint unixEndPoint = new UnixEndPoint("a");
                unixEndPoint.filename = "";
                return unixEndPoint;
            }

            // Copies the bytes after the family and stops at the first NUL; for '/tmp/s' followed
            // by a NUL, size becomes 6 and the name is '/tmp/s'.
            size = socketAddress.Size - 2;
            bytes = new byte[size];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = socketAddress[i + 2];
                if (bytes[i] == 0)
                {
                    size = i;
                    break;
                }
            }

            name = Encoding.Default.GetString(bytes, 0, size);
            return new UnixEndPoint(name);
        }

        public override SocketAddress Serialize()
        {
            // For '/tmp/s' this gives 6 bytes and a SocketAddress of size 9.
            byte[] bytes = Encoding.Default.GetBytes(filename);
            // The 2-byte family, the path bytes from offset 2, and their terminating NUL; the
            // path area holds at most 108 bytes.
            SocketAddress saddr = new SocketAddress(AddressFamily, 2 + bytes.Length + 1);
            for (int i = 0; i < bytes.Length; i++)
            {
                saddr[2 + i] = bytes[i];
            }
            return saddr;
        }

        public override string ToString()
        {
            return filename;
        }

        /// <summary>
        /// Hash and equality follow the current Filename, so changing it through the setter changes
        /// both.
        /// </summary>
        public override int GetHashCode()
        {
            return filename.GetHashCode();
        }

        public override bool Equals(object o)
        {
            UnixEndPoint ep = o as UnixEndPoint;
            if (ep is null)
                return false;

            return ep.filename == filename;
        }
    }
}
