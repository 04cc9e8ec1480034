using System.Runtime.InteropServices;

namespace ComplusInstaller
{
	/// <summary>
	/// The COM+ admin catalog's second interface. The cast to it is what tells a catalog that
	/// knows it; the members used here (GetCollection, ShutdownApplication, StartApplication) are
	/// ICOMAdminCatalog's, which the runtime calls through that interface, so none of this
	/// interface's own members are declared.
	/// </summary>
	[TypeLibType((short)4160)]
	[Guid("790C6E0B-9194-4CC9-9426-A48A63185696")]
	[ComImport]
	public interface ICOMAdminCatalog2 : ICOMAdminCatalog
	{
	}
}
