namespace aries.core
{
	/// <summary>
	/// ActiveObject.status values a traced request passes through, as ActiveServiceStatusCodeDef
	/// numbers them.
	/// </summary>
	public static class TransactionStatus
	{
		public const int STARTED = ActiveServiceStatusCodeDef.RUN;

		/// <summary>Set while the reject response is being written.</summary>
		public const int REJECTED = ActiveServiceStatusCodeDef.REJECTING;

		/// <summary>Set once the reject response has gone out.</summary>
		public const int REJECTED_RESEND = ActiveServiceStatusCodeDef.REJECTED;
	}

	public enum TransactionErrorCategory
	{
		PLC_REJECT = ErrorTypeDef.PLC_REJECTED,
	}

	public static class Core
	{
		/// <summary>Point types of the transaction records (XViewPointDef).</summary>
		public static class XViewTypeCode
		{
			public const byte HTTP_SERVICE = XViewPointDef.XVIEW_NET_HTTP;
			public const byte NON_HTTP_SERVICE = XViewPointDef.XVIEW_NET_AP;
		}
	}
}
