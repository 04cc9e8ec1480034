/*
 * Tracks sockets and similar objects through weak references, so tracing never keeps them alive.
 * Each object gets a key and a creation timestamp. TraceInfoSocket links itself two ways to a
 * SocketState, exposes that state's stack and byte counters, and formats a readable socket name.
 * For a socket, liveness requires both that the object has not been collected and that it is still
 * Connected. Static helpers read endpoint details and fall back to empty, zero or placeholder
 * values when the socket is unconnected or a lookup fails.
 */
using System;
using System.Net.Sockets;
using System.Text;
using aries.@extension;
using System.Net;

namespace aries.runtime
{
    /// <summary>
    /// Socket,File等のトレースオブジェクト
    /// </summary>
    public abstract class TraceInfo
    {
        /// <summary>
        /// A WeakReference does not prevent garbage collection; once the target is collected,
        /// IsAlive is false and Target is null.
        /// </summary>
        public readonly WeakReference inner;
        public readonly long key;
        public readonly long time;

        public TraceInfo(object o, long key) {
            this.inner = new WeakReference(o);
            this.key = key;
            this.time = TimeUtil.currentJavaUtcTimeMillis();
        }

        public virtual bool IsAlive()
        {
            return this.inner.IsAlive;
        }
    } 
    
    public class TraceInfoSocket : TraceInfo {

        /// <summary>
        /// The key comes from BucketManager.getSocketKey. The constructor sets
        /// socketState.infoSocket back to this instance, so socketState must be non-null or
        /// construction throws NullReferenceException.
        /// </summary>
        public TraceInfoSocket(Socket o, SocketState socketState) : base(o, BucketManager.getSocketKey()) {
            this.socketState = socketState;
            this.socketState.infoSocket = this;
        }

        private readonly SocketState socketState;
        
        private string name = null;

        public string Stack
        {
            get {
                
                if (this.socketState == null)
                    return string.Empty;
                return this.socketState.Stack;
            }
            set {
                if (this.socketState == null)
                    return;
                this.socketState.Stack = value;
            }
        }

        public bool NewStack {
            get
            {
                if (this.socketState == null)
                    return false;
                return this.socketState.NewStack;
            }
            set
            {
                if (this.socketState == null)
                    return ;
                this.socketState.NewStack = value;
            }
        }
        
        /// <summary>
        /// Returns null when the target has been collected or is not a Socket.
        /// </summary>
        public Socket getSocket() {
            if (!this.inner.IsAlive) {
                return null;
            }
            Socket socket = this.inner.Target as Socket;
            if (socket != null) {
                return socket;
            }
            return null;
        }

        /// <summary>
        /// Stricter than the base check: a live socket that has been disconnected counts as not
        /// alive.
        /// </summary>
        public override bool IsAlive() {
            Socket socket = this.getSocket();
            if (socket == null) {
                return false;
            }
            return socket.Connected;
        }

        public long ReadBytes
        {
            get
            {
                return socketState.readBytes;
            }
        }
        
        public long WrittenBytes
        {
            get
            {
                return socketState.writeBytes;
            }
        }

        public override String ToString() {
            Socket socket = this.getSocket();
            if (socket == null) {
                return getSocketName(null);
            }
            if(this.name == null) {
                this.name = getSocketName(socket);
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(this.name);
            sb.Append("(");
            sb.Append("IN: " + socketState.readBytes.ToString() + " bytes");
            sb.Append(", OUT: " + socketState.writeBytes.ToString() + " bytes");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns "" when unconnected; otherwise the remote IP address as text.
        /// </summary>
        public static string getHostAddress(Socket socket) {
            if (!socket.Connected) {
                return "";
            }
            return ((socket.RemoteEndPoint as IPEndPoint).Address.ToString());
        }

        /// <summary>
        /// Any failure reading the remote endpoint, such as a non-IP endpoint making the cast null,
        /// returns 0.
        /// </summary>
        public static int getPort(Socket socket) {
            if (!socket.Connected) {
                return 0;
            }
            try {
                return ((socket.RemoteEndPoint as IPEndPoint).Port);
            } catch {
            }
            return 0;
        }

        public static int getLocalPort(Socket socket) {
            if (!socket.Connected) {
                return 0;
            }
            try {
                return ((socket.LocalEndPoint as IPEndPoint).Port);
            } catch {
            }
            return 0;
        }

        /// <summary>
        /// There are three outcomes: "Socket[unconnected]" for a null or unconnected socket or a
        /// non-IP remote endpoint, the full address text, or "Socket[unknown]" when building the
        /// text throws.
        /// </summary>
        public static string getSocketName(Socket socket) {
            if (socket == null || !socket.Connected) {
                return "Socket[unconnected]";
            }
            try {
                IPEndPoint ep = socket.RemoteEndPoint as IPEndPoint;
                if (ep == null) {
                    return "Socket[unconnected]";
                }
                StringBuilder sb = new StringBuilder();
                sb.Append("Socket[addr=");
                sb.Append(ep.ToString());
                sb.Append(",port=");
                sb.Append(ep.Port);
                sb.Append(",localport=");
                sb.Append((socket.LocalEndPoint as IPEndPoint).Port);
                sb.Append("]");
                
                return sb.ToString();
            } catch (Exception) {
            }
            return "Socket[unknown]";
        }
    }
}
