// Stand-in for the data collection server the agent reports to. It speaks the agent's own protocol
// through the agent's own packet classes: it answers the handshake and the session request, sends
// keep-alive echoes, prints every packet it receives decoded, and sends commands to the agent and
// prints their replies.
//
//   mono DataServer.exe <port> [--id <assignedInstanceId>] [--keepalive <ms>] [--after <ms>] [<command> [key=value ...]] ...
//
// <command> is a CmdDef name such as AgentTextControl_reset, or <cmd>/<sub> in numbers; its
// arguments go as a TMAP, or as a TLIST of TMAPs when written "[ k=v ... , k=v ... ]". A value is
// sent as a STRING, or with a prefix: L: LONG, I: INT, S: SHORT, B: BYTE (id=L:42), N: INTS
// (N:0,2), T: STRINGS (T:a,b), F: LONG_BYTES read from a file (data=F:/tmp/a.zip). The commands
// go once the session is open, each after the reply to the one before; lines typed on standard
// input are sent the same way.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using aries.@extension;
using aries.core;
using aries.lang;
using aries.lang.@record;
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
				Console.Error.WriteLine("usage: DataServer <port> [--id <n>] [--keepalive <ms>] [--after <ms>] [<command> [key=value ...]] ...");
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
			List<InputPacketData> commands = CreateCommands(args.Skip(i).ToArray());
			new Thread(ReadTypedCommands) { IsBackground = true }.Start();

			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Print($"listening on 127.0.0.1:{port}");
			while (true)
			{
				Socket socket = listener.AcceptSocket();
				new Thread(() => Serve(socket, assignedId, keepAlive, after, commands)) { IsBackground = true }.Start();
			}
		}

		/// <summary>Commands typed on standard input, one a line, waiting to be sent.</summary>
		static readonly BlockingCollection<InputPacketData> _typed = new BlockingCollection<InputPacketData>();

		static void ReadTypedCommands()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				try
				{
					foreach (InputPacketData c in CreateCommands(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)))
						_typed.Add(c);
				}
				catch (Exception e)
				{
					Print(e.Message);
				}
			}
		}

		/// <summary>The commands in the words: each starts with a word that is not an argument.</summary>
		static List<InputPacketData> CreateCommands(string[] words)
		{
			var commands = new List<InputPacketData>();
			for (int start = 0, end; start < words.Length; start = end)
			{
				for (end = start + 1; end < words.Length && (words[end].Contains("=") || words[end] == "[" || words[end] == "," || words[end] == "]"); end++) { }
				commands.Add(CreateCommand(words[start], words.Skip(start + 1).Take(end - start - 1).ToArray()));
			}
			return commands;
		}

		/// <summary>A request for a CmdDef command, its arguments as a TMAP, or a TLIST of TMAPs.</summary>
		internal static InputPacketData CreateCommand(string name, string[] arguments)
		{
			InputPacketData request;
			string[] keys = name.Split('/');
			if (keys.Length == 2)
				request = InputPacketData.CreateRequest(short.Parse(keys[0]), byte.Parse(keys[1]));
			else
			{
				FieldInfo sub = typeof(CmdDef).GetField(name);
				FieldInfo cmd = typeof(CmdDef).GetField(name.Substring(0, name.IndexOf('_') < 0 ? name.Length : name.IndexOf('_')));
				if (sub == null || cmd == null || sub.FieldType != typeof(byte))
					throw new ArgumentException("unknown command " + name);
				request = InputPacketData.CreateRequest((short)cmd.GetValue(null), (byte)sub.GetValue(null));
			}
			request.Tag = name;
			if (arguments.Length > 0 && arguments[0] == "[")
			{
				var list = new TLIST();
				string items = string.Join(" ", arguments.Skip(1).TakeWhile(a => a != "]"));
				foreach (string item in items.Split(new[] { " , " }, StringSplitOptions.None))
					if (item.Trim().Length > 0)
						list.add(Map(item.Trim().Split(' ')));
				var body = new MemoryStream();
				list.writeBytesToStream(body);
				request.Write(body.ToArray(), 0, (int)body.Length);
			}
			else if (arguments.Length > 0)
				request.Write(Map(arguments));
			return request;
		}

		static TMAP Map(string[] arguments)
		{
			var map = new TMAP();
			foreach (string a in arguments)
			{
				int eq = a.IndexOf('=');
				map.put(a.Substring(0, eq), Value(a.Substring(eq + 1)));
			}
			return map;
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
					case 'N': return new INTS(v.Split(',').Select(int.Parse).ToArray());
					case 'T': return new STRINGS(v.Split(','));
					case 'F': return new LONG_BYTES(File.ReadAllBytes(v));
				}
			}
			return new STRING(text);
		}

		static void Serve(Socket socket, short assignedId, int keepAlive, int after, List<InputPacketData> commands)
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
			var sent = new Dictionary<int, string>();
			var replied = new AutoResetEvent(false);
			Timer echo = null;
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
					new Thread(() => { Thread.Sleep(after); SendCommands(client, commands, sent, replied); }) { IsBackground = true }.Start();
				}
				else if (p.Type == PacketType.Response)
				{
					string name;
					lock (sent) sent.TryGetValue(p.RequestKey, out name);
					// A reply carries no command key; the profiles of a running transaction are raw.
					string reply = name == "ActiveService_getProfiles" && p.HasData
						? $"Response to request {p.RequestKey}: {Profiles(p.GetWriteStream().ToArray())}" : Decode(p);
					Print(name == null ? reply : reply.Insert(reply.IndexOf(':'), $" ({name})"));
					replied.Set();
				}
				else
				{
					Print(Decode(p));
				}
			}
			echo?.Dispose();
			Print("agent disconnected");
		}

		/// <summary>
		/// Sends the commands, then those typed on standard input while the agent stays connected,
		/// each once the reply to the one before came (or 10 seconds passed).
		/// </summary>
		static void SendCommands(TcpClientV1 client, List<InputPacketData> commands, Dictionary<int, string> sent, AutoResetEvent replied)
		{
			IEnumerator<InputPacketData> next = commands.GetEnumerator();
			while (client.IsConnected)
			{
				InputPacketData command;
				if (next.MoveNext()) command = next.Current;
				else if (!_typed.TryTake(out command, 500)) continue;
				lock (sent) sent[command.RequestKey] = (string)command.Tag;
				Print($"command {command.Tag} sent");
				Send(client, command);
				if (!replied.WaitOne(10000)) Print($"no reply to {command.Tag}");
			}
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
				if (!p.HasData) sb.Append(" (empty)");
				MemoryStream body = p.GetWriteStream();
				List<TYPE> values = null;
				try { values = Values(p).ToList(); } catch (Exception) { }
				// A reply that is not made of tagged values (class code) is text.
				if (values == null || body.Position != body.Length)
					return sb.Append(" text \"").Append(Encoding.UTF8.GetString(body.ToArray())).Append('"').ToString();
				foreach (TYPE value in values)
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

		/// <summary>The profiles of a running transaction: a count, then the entries of a profile list.</summary>
		static string Profiles(byte[] data)
		{
			var r = new RawReader(data, 0, data.Length);
			var sb = new StringBuilder($"profiles({r.Length()})");
			while (r.More)
			{
				RawReader entry = r.Record();
				byte type = (byte)entry.Long();
				RawReader index = entry.Record();
				sb.Append($" | #{index.Long()}<{index.Long()} ").Append(ProfileEntry(type, entry.Record()));
			}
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
				case RecordFields.TYPE_TEXT:
					byte div = r.ReadByte();
					int key = r.ReadInt32();
					string text = div == TextTypeDef.SQL ? r.ReadLongString() : div == TextTypeDef.USER_ID ? r.ReadTinyString() : r.ReadString();
					return $"text {TextKind(div)} key={key} \"{text}\"";
				case RecordFields.TYPE_REALTIME_OBJECT:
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
				case LONG_BYTES bytes:
					string text = Encoding.UTF8.GetString(bytes._value);
					bool binary = text.Any(c => char.IsControl(c) && c != '\r' && c != '\n' && c != '\t');
					return $"bytes({bytes._value.Length})" + (binary ? "" : $" \"{text}\"");
				case NUMBERA array:
					return array.StringValue;
				default:
					return value.ToString();
			}
		}
	}
}
