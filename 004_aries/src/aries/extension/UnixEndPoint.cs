/*
 * An EndPoint for Unix domain sockets, which names its peer by a socket file path. Serialize
 * writes the path's bytes after the 2-byte family field of a 110-byte socket address. Create reads
 * them back up to the first zero byte. Equality and hashing use the path alone, and both
 * directions use Encoding.Default so the bytes round-trip.
 */
namespace aries.@extension
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    [Serializable]
    public class UnixEndPoint : EndPoint
    {
        private string filename;

        public UnixEndPoint(string filename)
        {
            this.filename = filename;
        }

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public override AddressFamily AddressFamily {
            get {
                return AddressFamily.Unix;
            }
        }

        public override EndPoint Create (SocketAddress socketAddress)
        {
            // A size of 2 holds only the family field, so the result has an empty path.
            if (socketAddress.Size == 2)
            {
                return new UnixEndPoint("a")
                {
                    filename = ""
                };
            }
            // Example: a 12-byte address holding "/tmp/s" and then zeros starts with size 10,
            // which is cut to 6 at the first zero.
            int size = socketAddress.Size - 2;
            byte[] bytes = new byte[size];
            for (int i = 0; i < bytes.Length; i++) {
                bytes[i] = socketAddress[i + 2];

                if (bytes [i] == 0) // string is null-terminated
                {
                    size = i;
                    break;
                }
            }

            return new UnixEndPoint(Encoding.Default.GetString(bytes, 0, size)); // no need to trim, since we specified the end of string earlier
        }

        public override SocketAddress Serialize()
        {
            byte[] nameBytes = Encoding.Default.GetBytes(filename);
            // 110 bytes is the 2-byte family plus a 108-byte path area. Bytes after the path are
            // not written, which leaves the zero that Create stops at.
            SocketAddress result = new SocketAddress(AddressFamily, 110);

            for (int i = 0; i < nameBytes.Length; i++)
            {
                result[2 + i] = nameBytes[i];
            }
            return result;        
        }

        public override string ToString()
        {
            return filename;
        }

        public override int GetHashCode()
        {
            return filename.GetHashCode();
        }

        public override bool Equals(object o)
        {
            UnixEndPoint other = o as UnixEndPoint;
            if (other == null)
                return false;
            return other.filename == filename;
        }
    }
}
