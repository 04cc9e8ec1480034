/// <summary>
/// Gives each environment variable name one spelling as a string constant, so code reads and sets
/// it the same way everywhere. The first group holds the product's own settings, such as enable and
/// disable switches, server address and port, domain and instance ids, debug and loader options,
/// and the directory and file name of its DLLs. A second group names variables used by the .NET
/// command line tools and container images, and a third names default configuration and batch
/// directories. The last group holds the variables that the .NET Framework runtime (COR_) and .NET
/// Core runtime (CORECLR_) read to enable a profiler, pick its CLSID and find its library, with _32
/// and _64 variants for each bitness.
/// </summary>
public class GlobalEnvKeyName
{
    // Aries
    public const string EnvKey_AriesAzure                       = "ARIES_AZURE"; 
    public const string EnvKey_AriesEnable                      = "ARIES_ENABLE";
    public const string EnvKey_AriesServerAddress               = "ARIES_SERVER_ADDRESS";
    public const string EnvKey_AriesServerPort                  = "ARIES_SERVER_PORT";
    public const string EnvKey_AriesDomainId                    = "ARIES_DOMAIN_ID";
    public const string EnvKey_AriesInstId                      = "ARIES_INST_ID";
    public const string EnvKey_AriesInstIdPool                  = "ARIES_INST_ID_POOL";
    public const string EnvKey_AriesInitialized                 = "ARIES_INITIALIZED";
    public const string EnvKey_AriesIgnoreConfFile              = "ARIES_IGNORE_CONF_FILE";
    public const string EnvKey_AriesDebuggerIsattached          = "ARIES_DEBUGGER_ISATTACHED";
    public const string EnvKey_AriesUseSpinLock                 = "ARIES_USE_SPIN_LOCK";
    public const string EnvKey_AriesDebugType                   = "ARIES_DEBUG_TYPE";
    public const string EnvKey_AriesDisable                     = "ARIES_DISABLE";
    public const string EnvKey_AriesAssert                      = "ARIES_ASSERT";
    public const string EnvKey_AriesResolveModule               = "ARIES_RESOLVE_MODULE";
    public const string EnvKey_AriesLoaderOpt                   = "ARIES_LOADER_OPT";
    public const string EnvKey_EnableSystemlib                  = "ENABLE_SYSTEMLIB";
    public const string EnvKey_AriesClrver                      = "ARIES_CLRVER";
    public const string EnvKey_AriesRejit                       = "ARIES_REJIT";
    public const string EnvKey_ComplusGuid                      = "COMPLUS_GUID";
    public const string EnvKey_ComplusApplication               = "COMPLUS_APPLICATION";
    public const string EnvKey_IisApplication                   = "IIS_APPLICATION";
    public const string EnvKey_AriesConfig                      = "ARIES_CONFIG";
    public const string EnvKey_AriesInherit                     = "ARIES_INHERIT";
    public const string EnvKey_AriesUseNi                       = "ARIES_USE_NI";
    public const string EnvKey_AriesDllDirpath                  = "ARIES_DLL_DIRPATH";
    public const string EnvKey_AriesDllFilename                 = "ARIES_DLL_FILENAME";
    public const string EnvKey_AriesProxyDllPath                = "ARIES_PROXY_DLL_PATH";
    public const string EnvKey_AriesAppServiceName              = "ARIES_APP_SERVICE_NAME";
    
    // dotnet-cli
    public const string EnvKey_DotnetCliTelemetryProfile        = "DOTNET_CLI_TELEMETRY_PROFILE";
    public const string EnvKey_DotnetRunningInContainer         = "DOTNET_RUNNING_IN_CONTAINER";
    
    // etc..
    public const string EnvKey_AriesDllDebug                    = "ARIES_DLL_DEBUG";
    public const string EnvKey_AriesDefaultConf                 = "ARIES_DEFAULT_CONF";
    public const string EnvKey_DefaultBatchConfFile             = "DEFAULT_BATCH_CONF_FILE";
    public const string EnvKey_DefaultBatchExeDir               = "DEFAULT_BATCH_EXE_DIR";
    public const string EnvKey_DefaultBatchExeIncludeSubdir     = "DEFAULT_BATCH_EXE_INCLUDE_SUBDIR";

    // cor-profiler
    public const string EnvKey_CorProfiler                      = "COR_PROFILER";
    public const string EnvKey_CorEnableProfiling               = "COR_ENABLE_PROFILING";
    public const string EnvKey_CorProfilerPath                  = "COR_PROFILER_PATH";
    public const string EnvKey_CorProfilerPath_32               = "COR_PROFILER_PATH_32";
    public const string EnvKey_CorProfilerPath_64               = "COR_PROFILER_PATH_64";
    public const string EnvKey_CoreclrProfiler                  = "CORECLR_PROFILER";
    public const string EnvKey_CoreclrEnableProfiling           = "CORECLR_ENABLE_PROFILING";
    public const string EnvKey_CoreclrProfilerPath              = "CORECLR_PROFILER_PATH";
    public const string EnvKey_CoreclrProfilerPath_32           = "CORECLR_PROFILER_PATH_32";
    public const string EnvKey_CoreclrProfilerPath_64           = "CORECLR_PROFILER_PATH_64";
}
