using System.IO;
using aries.lang;
using aries.net;
using aries.Base;

namespace aries.command.handler
{
	public class AgentThread
	{
		#region ThreadMon
		internal void list(MemoryStream resultStream, InputPacketData _)
		{
			ThreadMon.enumerateThreadList(resultStream);
		}

		internal void detail(MemoryStream resultStream, InputPacketData packet)
		{
			TMAP req = PacketUtil.getDataAsTMAP(packet);
			long threadId = req.longValue("id");
			StreamTMAP res = new StreamTMAP();
			// The out call stack is discarded. Passing true still puts the stack into the reply
			// map.
			ThreadMon.ThreadDetail(res, threadId, out _, true);
			res.WriteBytes(resultStream);
		}
		#endregion

	}
}
