/// <summary>
/// Product-wide constants: managed and native file names, the daemon name, socket paths, and Linux
/// library names.
/// </summary>
public class GlobalConstants
{
	public const string PRODUCT_NAME = "Aries";
	public const string EXTENSION_PATH_NAME = "extension";
	/// <summary>
	/// The 32-bit and 64-bit native profiler files have separate names.
	/// </summary>
	public const string ARIESPROFILER32_FILENAME = "AriesProfiler.dll";
	public const string ARIESPROFILER64_FILENAME = "AriesProfiler64.dll";
	public const string ARIES_MANAGED_FILENAME = "Aries.dll";
	public const string ARIES_MANAGED_NAME = "Aries";
	public const string ARIES_CORE_MANAGED_FILENAME = "AriesCore.dll";
	public const string ARIES_CORE_MANAGED_NAME = "AriesCore";

	public const string ARIES_SOCKET_TEMP_PATH = "/var/run/valrebex_aries";
	public const string ARIES_SOCKET_LINUX_NAME = "/var/run/valrebex_aries/ariesd.sock";
	/// <summary>
	/// The Windows socket path contains an unexpanded %ALLUSERSPROFILE% variable, so it must be
	/// expanded before it is used as a path.
	/// </summary>
	public const string ARIES_SOCKET_WIN_NAME = @"%ALLUSERSPROFILE%\jennifer_aries\ariesd.sock";

	public const string ARIES_DAEMON_NAME = "dotnet-ariesd";

	/// <summary>
	/// Versioned shared library names for the dynamic loader and the C library on Linux.
	/// </summary>
	public const string LIBDL_FILENAME = "libdl.so.2";
	public const string LIBC_FILENAME = "libc.so.6";
}
