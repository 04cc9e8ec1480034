// Stand-in for the data collection server the agent reports to. It speaks the agent's own protocol
// through the agent's own packet classes: it answers the handshake and the session request, sends
// keep-alive echoes, prints every packet it receives decoded, and can send one command to the agent
// and print the reply.
//
//   mono DataServer.exe <port> [--id <assignedInstanceId>] [--keepalive <ms>] [--after <ms>] [<command> [key=value ...]]
//
// <command> is a CmdDef name such as AgentTextControl_reset; a value is sent as a STRING, or as a
// number with a prefix: L: LONG, I: INT, S: SHORT, B: BYTE (id=L:42).
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using aries.@extension;
using aries.core;
using aries.lang;
using aries.net;
using aries.runtime;

namespace DataServer
{
	public static partial class Program
	{
		static readonly object _out = new object();

		public static int Main(string[] args)
		{
			if (args.Length == 0 || !int.TryParse(args[0], out int port))
			{
				Console.Error.WriteLine("usage: DataServer <port> [--id <n>] [--keepalive <ms>] [--after <ms>] [<command> [key=value ...]]");
				return 2;
			}
			short assignedId = 1;
			int keepAlive = 3000;
			int after = 0;
			int i = 1;
			for (; i + 1 < args.Length && args[i].StartsWith("--"); i += 2)
			{
				if (args[i] == "--id") assignedId = short.Parse(args[i + 1]);
				else if (args[i] == "--keepalive") keepAlive = int.Parse(args[i + 1]);
				else if (args[i] == "--after") after = int.Parse(args[i + 1]);
			}
			InputPacketData command = i < args.Length ? CreateCommand(args[i], args.Skip(i + 1).ToArray()) : null;

			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Print($"listening on 127.0.0.1:{port}");
			while (true)
			{
				Socket socket = listener.AcceptSocket();
				new Thread(() => Serve(socket, assignedId, keepAlive, after, command)) { IsBackground = true }.Start();
			}
		}

		/// <summary>A request for a CmdDef command, its arguments as a TMAP.</summary>
		internal static InputPacketData CreateCommand(string name, string[] arguments)
		{
			FieldInfo sub = typeof(CmdDef).GetField(name);
			FieldInfo cmd = typeof(CmdDef).GetField(name.Substring(0, name.IndexOf('_') < 0 ? name.Length : name.IndexOf('_')));
			if (sub == null || cmd == null || sub.FieldType != typeof(byte))
				throw new ArgumentException("unknown command " + name);
			var request = InputPacketData.CreateRequest((short)cmd.GetValue(null), (byte)sub.GetValue(null));
			if (arguments.Length > 0)
			{
				var map = new TMAP();
				foreach (string a in arguments)
				{
					int eq = a.IndexOf('=');
					map.put(a.Substring(0, eq), Value(a.Substring(eq + 1)));
				}
				request.Write(map);
			}
			return request;
		}

		static TYPE Value(string text)
		{
			if (text.Length > 2 && text[1] == ':')
			{
				string v = text.Substring(2);
				switch (text[0])
				{
					case 'L': return new LONG(long.Parse(v));
					case 'I': return new INT(int.Parse(v));
					case 'S': return new SHORT(short.Parse(v));
					case 'B': return new BYTE(byte.Parse(v));
				}
			}
			return new STRING(text);
		}

		static void Serve(Socket socket, short assignedId, int keepAlive, int after, InputPacketData command)
		{
			var client = new TcpClientV1(socket);
			Print($"agent connected from {socket.RemoteEndPoint}");
			byte[] face = new byte[NetworkCommand.FaceId.Length];
			if (client.Read(face) != face.Length || Encoding.ASCII.GetString(face) != NetworkCommand.FaceId)
			{
				Print("handshake failed");
				client.Close();
				return;
			}
			client.Write(face);
			Print("handshake " + NetworkCommand.FaceId);

			var incomplete = new Dictionary<int, InputPacketData>();
			Timer echo = null, commandTimer = null;
			while (client.IsConnected)
			{
				int size = NetworkCommand.ReadPacketSize(client);
				if (size == 0) continue;
				InputPacketData p = InputPacketData.ReadPacketData(incomplete, client, size);
				if (p == null) continue;
				if (p.Type == PacketType.Request && p.Cmdkey == (short)CommandKey.Session)
				{
					TMAP session = p.getDataAsTMAP();
					Print("session request: " + Describe(session));
					var reply = new TMAP();
					reply.put("result", new STRING("SUCCESS"));
					reply.put("dataServerVersionOrEmpty", new STRING(""));
					reply.put("assignedInstanceId", new SHORT(assignedId));
					reply.put("keepAliveTimeout", new INT(keepAlive * 3));
					var body = new MemoryStream();
					reply.writeBytesToStream(body);
					Send(client, p.CreateResponse(body));
					Print($"session opened, assigned instance id {assignedId}");
					if (keepAlive > 0)
					{
						echo = new Timer(_ => Send(client, EchoFrame), null, keepAlive, keepAlive);
					}
					if (command != null)
						commandTimer = new Timer(_ =>
						{
							Print($"command {CmdDef.GetCommandName(command.Cmdkey, command.Subkey)} sent");
							Send(client, command);
						}, null, after, Timeout.Infinite);
				}
				else
				{
					Print(Decode(p));
				}
			}
			echo?.Dispose();
			commandTimer?.Dispose();
			Print("agent disconnected");
		}

		/// <summary>An echo frame: length 1, one keep-alive byte.</summary>
		static readonly byte[] EchoFrame = { 0, 0, 0, 1, 1 };

		static void Send(TcpClientV1 client, byte[] frame)
		{
			lock (client) client.Write(frame);
		}

		static void Send(TcpClientV1 client, InputPacketData packet)
		{
			lock (client)
				foreach (byte[] frame in packet.GetPacketContents())
					client.Write(frame);
		}

		static void Print(string line)
		{
			lock (_out) Console.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] {line.Replace("\r", "").Replace('\n', ' ')}");
		}

		/// <summary>One received packet as text.</summary>
		internal static string Decode(InputPacketData p)
		{
			var sb = new StringBuilder();
			sb.Append(p.Type).Append(' ');
			if (p.Type == PacketType.Response)
			{
				sb.Append("to request ").Append(p.RequestKey).Append(':');
				foreach (TYPE value in Values(p))
					sb.Append(' ').Append(Describe(value));
				return sb.ToString();
			}
			sb.Append(CmdDef.GetCommandName(p.Cmdkey, p.Subkey)).Append($" ({p.Cmdkey}/{p.Subkey}) ");
			if (p.Cmdkey == (short)GameMsgID.ID_RAW_DATA)
				return sb.Append(Raw(p)).ToString();
			if (p.Cmdkey == (short)CommandKey.Monitor)
				return sb.Append(Record(p)).ToString();
			foreach (TYPE value in Values(p))
				sb.Append(' ').Append(Describe(value));
			return sb.ToString();
		}

		/// <summary>Every tagged value in the packet body.</summary>
		static IEnumerable<TYPE> Values(InputPacketData p)
		{
			if (!p.HasData) yield break;
			MemoryStream body = p.GetWriteStream();
			MemoryStreamReader reader = p.GetReadStream();
			while (body.Position < body.Length)
			{
				TYPE value = TYPE.next(reader);
				if (value == null) yield break;
				yield return value;
			}
		}

		/// <summary>A monitor record: its type, then its fields.</summary>
		static string Record(InputPacketData p)
		{
			MemoryStream body = p.GetWriteStream();
			MemoryStreamReader r = p.GetReadStream();
			short type = r.ReadInt16();
			var sb = new StringBuilder();
			switch (type)
			{
				case 302:
					byte div = r.ReadByte();
					int key = r.ReadInt32();
					string text = div == 2 ? r.ReadLongString() : div == 9 ? r.ReadTinyString() : r.ReadString();
					return $"text {TextKind(div)} key={key} \"{text}\"";
				case 103:
					sb.Append($"realtime time={r.ReadInt64()} otype={r.ReadByte()} oid={r.ReadInt32()}");
					int count = r.ReadInt16();
					for (int i = 0; i < count; i++)
						sb.Append(' ').Append(r.ReadInt16()).Append('=').Append(Describe(TYPE.next(r)));
					return sb.ToString();
				default:
					sb.Append("record ").Append(type).Append(':');
					while (body.Position < body.Length)
					{
						TYPE value = TYPE.next(r);
						if (value == null) break;
						sb.Append(' ').Append(Describe(value));
					}
					return sb.ToString();
			}
		}

		static string TextKind(byte div)
		{
			foreach (FieldInfo f in typeof(TextTypeDef).GetFields())
				if (f.IsLiteral && (byte)f.GetValue(null) == div) return f.Name;
			return div.ToString();
		}

		internal static string Describe(TYPE value)
		{
			switch (value)
			{
				case null: return "null";
				case TMAP map:
					var sb = new StringBuilder("{");
					var keys = map.keys();
					bool first = true;
					while (keys.MoveNext())
					{
						string key = (string)keys.Current;
						sb.Append(first ? "" : ", ").Append(key).Append('=').Append(Describe(map.get(key)));
						first = false;
					}
					return sb.Append('}').ToString();
				case TLIST list:
					var items = new List<string>();
					for (int i = 0; i < list.size(); i++) items.Add(Describe(list.get_Renamed(i)));
					return "[" + string.Join(", ", items) + "]";
				case NUMBERA array:
					return array.StringValue;
				default:
					return value.ToString();
			}
		}
	}
}
