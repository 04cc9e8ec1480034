/*
 * Literal strings and numbers used across the agent, plus a reusable enumerator that yields
 * nothing.
 */
using System.Collections.Generic;

public class StringLiterals
{
	public const string PLC_REJECT_DEFAULT_MESSAGE = "PLC REJECTED: CUSTOMIZED";
	/// <summary>
	/// AgentContextMiddleware compares the front-end header with this value while ignoring case.
	/// </summary>
	public const string CONSTANT_TRUE = "true";
	public const string THREAD = "THREAD";
}

public class KeyLiterals
{
	public const string WMONID_COOKIE_NAME = "WMONID";
	public const string HTTPCONTEXT_KEY_FEM_PROCESSED = "FEM_PROCESSED";
	/// <summary>
	/// When this request header equals "true", AgentContextMiddleware captures client performance
	/// and ends the request.
	/// </summary>
	public const string VALREBEX_FRONT_END_FLAG_HEADER_KEY = "aries-fem-enabled";
	/// <summary>
	/// A non-empty query value under this key makes AgentContextMiddleware return the front-end
	/// script, if hosting that script is enabled.
	/// </summary>
	public const string VALREBEX_FRONT_END_SCRIPT_QUERY_KEY = "VALREBEX_FRONT_SCRIPT";
	public const string ARIESNATIVEDLL = "AriesProfiler.dll";
	public const string ARIESNATIVEDLL64 = "AriesProfiler64.dll";
	public const string TXID = "txid";

	public static class FrontEnd
	{
		public const string DOM = "dom";
		public const string RENDER = "render";
		public const string DNS = "dns";
		public const string REQ = "req";
		public const string RESP = "resp";
		public const string APPID = "appId";
		public const string PAGELOADID = "pageLoadId";
	}
}

public class EnvKeyLiterls
{
	public const string ARIES_RECYCLED = "ARIES_RECYCLED";
}

public class NumericLiterals
{
	/// <summary>
	/// Codes for how a rejected request is answered: 0 for a message and 1 for a redirect.
	/// </summary>
	public const int REQUEST_REJECT_TYPE_MESSAGE = 0;
	public const int REQUEST_REJECT_TYPE_SEND_REDIRECT = 1;

	public const int INTERVAL30 = 30;
}

/// <summary>
/// A shared enumerator that is always empty: MoveNext always returns false, Current is always null,
/// and Reset does nothing, so one instance can be reused freely.
/// </summary>
public sealed class EmptyEnumerator : System.Collections.IEnumerator
{
	public static readonly EmptyEnumerator Empty = new EmptyEnumerator();

	public bool MoveNext()
	{
		return false;
	}

	public void Reset()
	{
	}

	public object Current
	{
		get { return null; }
	}
}
