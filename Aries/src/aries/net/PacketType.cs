namespace aries.net
{
	/// <summary>
	/// Kind of a packet, the byte after the array key in a first frame. An echo frame carries no
	/// type byte: it is told apart by its size of 1.
	/// </summary>
	public enum PacketType : byte
	{
		Request = 1,
		Response = 2,
		Raw = 3,
		Echo = 4,
	}

	/// <summary>
	/// Result byte of a response: whether a body follows.
	/// </summary>
	public enum CommandResult : byte
	{
		ID_VALUE_MATCH = 0,
		ID_SEND_DATA = 1,
	}

	/// <summary>
	/// Command and sub command of the packets the agent sends on its own. Session and SessionOpen
	/// are CmdDef.Session and CmdDef.Session_CreateAgentSession; MonitorMethod and
	/// MonitorResourceExternalCall are the TextTypeDef kinds they are compared with.
	/// </summary>
	public enum CommandKey : short
	{
		Session = 1,
		SessionOpen = 1,
		Monitor = 2,
		MonitorData = 10,
		MonitorMethod = 1,
		MonitorResourceExternalCall = 5,
	}

	/// <summary>
	/// Command of a raw record request.
	/// </summary>
	public enum GameMsgID : short
	{
		ID_RAW_DATA = 3,
	}

	public enum GameSubMsgID : byte
	{
		ID_NORMAL_PACKET = 1,
	}
}
