namespace aries.net
{
	/// <summary>
	/// Link state. The order matters: NetManager compares states with &gt;.
	/// </summary>
	public enum NetworkState
	{
		Unknown,
		Disconnected,
		FaceChecked,
		SessionOpened,
	}

	/// <summary>
	/// Why the last connect attempt stopped where it did.
	/// </summary>
	public enum ManagerState
	{
		NotEnabled,
		InvalidConnectInfo,
		InvalidInstanceId,
		ZeroInstanceId,
		InstanceIdZeroOrMinus,
		InvalidServerInfo,
		FailedFaceCheck,
		IssueSessionRequest,
		ExceptionOccurred,
	}
}
