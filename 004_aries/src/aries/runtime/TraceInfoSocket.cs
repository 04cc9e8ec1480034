/*
 * Wraps a traced socket together with its per-connection SocketState, exposing the state's stack
 * text, new-stack flag and byte counters, and formats a readable description for trace output. The
 * constructor links the state back to this wrapper, so either side can reach the other. The socket
 * itself is fetched through the base class's inner reference on each call, so every member that
 * needs it must handle the socket no longer being available. The static helpers turn disconnected
 * or failing sockets into fixed fallback values instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;

namespace aries.runtime
{
    public class TraceInfoSocket : TraceInfo
    {
        public TraceInfoSocket(Socket o, SocketState socketState) : base(o, BucketManager.getSocketKey())
        {
            this.socketState = socketState;
            // Back-link so code holding only the SocketState can find this wrapper.
            this.socketState.infoSocket = this;
        }

        /// <summary>
        /// Reads fall back to an empty string and writes are dropped when no state is attached.
        /// </summary>
        public string Stack {
            get {
                if (socketState == null)
                {
                    return string.Empty;
                }
                return socketState.Stack;
            }
            set { 
                if(socketState == null)
                {
                    return;
                }
                socketState.Stack = value; 
            }
        }

        /// <summary>
        /// Same null handling as Stack: false on read, ignored on write.
        /// </summary>
        public bool NewStack
        {
            get
            {
                if (socketState == null)
                {
                    return false;
                }
                return socketState.NewStack;
            }
            set
            { 
                if(socketState == null)
                {
                    return;
                }
                socketState.NewStack = value;
            }
        }
        
        public Socket getSocket()
        {
            // Returns null once the base reference no longer holds a target, or when the target is
            // not a Socket.
            if(!this.inner.IsAlive) return null;
            Socket o = this.inner.Target as Socket;
            if(o != null) return o;
            return null;
        }

        /// <summary>
        /// Live means the socket is still reachable and also reports itself as connected.
        /// </summary>
        public override bool IsAlive()
        {
            Socket sock = this.getSocket();
            if(sock == null) return false; 
            return sock.Connected;
        }
        private readonly SocketState socketState;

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
        private string name;
        public override String ToString()
        {
            Socket sock = this.getSocket();
            if(sock == null)
            {
                return getSocketName(null);
            }
            // The name is computed once from the first connected socket and reused afterwards;
            // only the byte counts are refreshed per call, e.g.
            // "Socket[addr=...,port=...,localport=...](IN: 10 bytes, OUT: 20 bytes)".
            if(name == null) name = getSocketName(sock);
            StringBuilder builder = new StringBuilder();
            builder.Append(name);
            builder.Append("(");
            builder.Append("IN: "+socketState.readBytes.ToString()+" bytes");
            builder.Append(", OUT: "+socketState.writeBytes.ToString()+" bytes");
            builder.Append(")");
            return builder.ToString();
        }

        public static string getHostAddress(Socket socket)
        {
			if(!socket.Connected) return "";
			return (socket.RemoteEndPoint as IPEndPoint).Address.ToString();
		}

		/// <summary>
		/// Returns 0 when disconnected or when reading the remote endpoint throws.
		/// </summary>
		public static int getPort(Socket socket)
        {
			if(!socket.Connected) return 0;
            try
            {
                return (socket.RemoteEndPoint as IPEndPoint).Port;
            }
            catch 
            {
            }
            return 0;
		}
		public static int getLocalPort(Socket socket){
			if(!socket.Connected) return 0;
			
            try
            {
                return (socket.LocalEndPoint as IPEndPoint).Port;
            }
            catch 
            {
            }
            return 0;
		}

		public static string getSocketName(Socket socket){
            // A null socket is treated like a disconnected one, so ToString can pass null
            // directly.
            if (socket == null || !socket.Connected) return "Socket[unconnected]";

            try
            {
                IPEndPoint vSocketAddress = socket.RemoteEndPoint as IPEndPoint;
                if (vSocketAddress == null) return "Socket[unconnected]";
                StringBuilder builder = new StringBuilder();
                builder.Append("Socket[addr=");
                // IPEndPoint text already includes the port, so the port appears both here and in
                // the port field.
                builder.Append(vSocketAddress.ToString());
                builder.Append(",port=");
                builder.Append(vSocketAddress.Port);
                builder.Append(",localport=");
                builder.Append((socket.LocalEndPoint as IPEndPoint).Port);
                builder.Append("]");
                return builder.ToString();
            }
            catch(Exception)
            {
            }
			// Reached only when building the name threw, for example while reading the local
			// endpoint.
			return "Socket[unknown]";
		}
    }
}
