using System.Net;
using System.Net.Sockets;
using aries.@extension;
using aries.core;
using aries.lang;
using aries.net;
using aries.runtime;
using Xunit;

namespace Aries.Tests
{
	/// <summary>
	/// The agent's wire classes over a loopback socket: what one side frames, the other reads back.
	/// </summary>
	public class PacketTests
	{
		/// <summary>Sends every frame of the packet from one socket and reads one packet on the other.</summary>
		internal static InputPacketData SendAndRead(InputPacketData packet)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			using (var sender = new TcpClient())
			{
				sender.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
				var reader = new TcpClientV1(listener.AcceptSocket()) { ReceiveTimeout = 5000 };
				listener.Stop();
				foreach (byte[] frame in packet.GetPacketContents())
					sender.GetStream().Write(frame, 0, frame.Length);

				var incomplete = new Dictionary<int, InputPacketData>();
				for (int i = 0; i < 10; i++)
				{
					int size = NetworkCommand.ReadPacketSize(reader);
					Assert.NotEqual(0, size);
					InputPacketData read = InputPacketData.ReadPacketData(incomplete, reader, size);
					if (read != null)
					{
						reader.Close();
						return read;
					}
				}
				reader.Close();
				return null;
			}
		}

		private static TMAP SessionMap(string description)
		{
			var map = new TMAP();
			map.put("name", new STRING("ProfilerHost"));
			map.put("sid", new SHORT(1));
			map.put("inst_id", new SHORT(-1));
			map.put("desc", new STRING(description));
			map.put("inst_name", new LONG_STRING("host:ProfilerHost"));
			map.put("language_type", new BYTE(2));
			map.put("proc", new SHORT(4));
			map.put("defaultConfigMap", new TMAP());
			return map;
		}

		[Fact]
		public void SessionMapRequestReadsBackEqual()
		{
			TMAP sent = SessionMap("agent");
			var request = InputPacketData.CreateRequest(CmdDef.Session, CmdDef.Session_CreateAgentSession);
			request.Write(sent);

			InputPacketData read = SendAndRead(request);

			Assert.Equal(PacketType.Request, read.Type);
			Assert.Equal(request.RequestKey, read.RequestKey);
			Assert.Equal(CmdDef.Session, read.Cmdkey);
			Assert.Equal(CmdDef.Session_CreateAgentSession, read.Subkey);
			TMAP received = read.getDataAsTMAP();
			Assert.Equal(sent, received);
			Assert.Equal("agent", received.getString("desc"));
			Assert.Equal(-1, ((SHORT)received.get("inst_id"))._value);
		}

		/// <summary>
		/// A request whose payload fills its first frame to the limit (8192 bytes after the keep-alive
		/// and array key, 12 of them header) and one that spans three frames both arrive whole.
		/// </summary>
		[Theory]
		[InlineData(8192 - 12)]
		[InlineData(3 * 8192)]
		public void PayloadOnFrameBoundariesArrivesWhole(int payloadSize)
		{
			var request = InputPacketData.CreateRequest(CmdDef.AgentControl, CmdDef.AgentControl_gc);
			byte[] payload = new byte[payloadSize];
			new Random(payloadSize).NextBytes(payload);
			request.Write(payload, 0, payload.Length);

			InputPacketData read = SendAndRead(request);

			Assert.NotNull(read);
			Assert.Equal(payload, read.GetReadStream().ReadBytes(payloadSize));
		}
	}
}
