namespace aries.lang
{
	/// <summary>
	/// ラッパー
	/// </summary>
	public class BOOL : BYTE
	{
		/// <summary>
		/// Passes the bool straight to the BYTE base constructor and adds no state of its own.
		/// </summary>
		public BOOL(bool value) : base(value)
		{
		}
	}
}
