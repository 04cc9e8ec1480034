/// <summary>
/// Holds fixed names that the installer shares. These are the product and extension folder names,
/// the 32- and 64-bit native profiler library file names, and the managed assembly file names with
/// their assembly names. It also holds the daemon name, the socket folder and socket path for
/// Linux, a Windows socket path with an unexpanded environment variable, and two Linux C library
/// file names.
/// </summary>
public class GlobalConstants
{
    public const string PRODUCT_NAME = "Aries";
    public const string EXTENSION_PATH_NAME = "extension";
    public const string ARIESPROFILER32_FILENAME = "AriesProfiler.dll"; 
    public const string ARIESPROFILER64_FILENAME = "AriesProfiler64.dll"; 
    public const string ARIES_MANAGED_FILENAME  = "Aries.dll"; 
    public const string ARIES_MANAGED_NAME  = "Aries"; 
    public const string ARIES_CORE_MANAGED_FILENAME  = "AriesCore.dll"; 
    public const string ARIES_CORE_MANAGED_NAME  = "AriesCore"; 
    public const string ARIES_SOCKET_TEMP_PATH   = "/var/run/valrebex_aries"; 
    public const string ARIES_SOCKET_LINUX_NAME   = "/var/run/valrebex_aries/ariesd.sock"; 
    public const string ARIES_SOCKET_WIN_NAME   = "%ALLUSERSPROFILE%\\valrebex_aries\\ariesd.sock"; 
    public const string ARIES_DAEMON_NAME   = "dotnet-ariesd"; 
    public const string LIBDL_FILENAME = "libdl.so.2"; 
    public const string LIBC_FILENAME = "libc.so.6"; 
}
