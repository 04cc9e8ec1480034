using System.IO;

namespace aries.lang.record
{
	/// <summary>
	/// A record that writes its type and body to a packet.
	/// </summary>
	public interface IRecord
	{
		int writeBytes(Stream outStream);
	}
}
