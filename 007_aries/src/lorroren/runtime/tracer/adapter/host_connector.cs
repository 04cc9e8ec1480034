/*
 * Holds the process-wide adapter objects that the tracer reads for HTTP and non-HTTP services,
 * service names, methods, external calls, guids and users, and swaps the two service adapters for
 * user-supplied implementations. Refresh calls LoadAdapter when the configured adapter revision
 * changes, and LoadAdapter resets both service adapters to defaults before calling
 * LoadCompiledInstance for each configured file. A .dll name is loaded directly through
 * LoadExtensionType. A source name is mapped to a cached dll path under extension/temp and, if
 * that dll is absent, handed to the scheduler with CompileExtensionProc. _extensionCache records
 * which dll backs each key so the same file is not loaded twice. UrlReplacer separately keeps a
 * list of regex rewrites rebuilt from configuration.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Web;

using lorroren.net;
using lorroren.io ;
using lorroren.lang;
using lorroren.sql;
using lorroren.util;
using lorroren.control;
using lorroren.Base;
using lorroren.IO;
using IOFile = System.IO.File;
using IOPath = System.IO.Path;
using Logger = lorroren.Base.Logger;

namespace lorroren.runtime.tracer.adapter
{
    public class ProfileAdapter
    {

        /// <summary>
        /// Revision last applied; it starts at -1, so Refresh loads unless the configured revision
        /// is also -1.
        /// </summary>
        private static int _adpater_revision = -1;

        /// <summary>
        /// Not readonly: replaced as a whole by LoadAdapter and setAdapter through
        /// Interlocked.Exchange.
        /// </summary>
        private static IAdapterHttpService _httpService;
        private static IAdapterService _nonHttpService;
        private static readonly IAdapterServiceName _serviceName;
        private static readonly IAdapterMethod _method;
        private static readonly IAdapterExternalCall _txcall;
        private static readonly IAdapterGuid _guid;
        private static readonly IAdapterUser _user;
        /// <summary>
        /// Maps an adapter key to the dll path currently loaded for it; every access inside this
        /// class locks on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, string> _extensionCache;
        /// <summary>
        /// Serializes CompileExtensionProc runs so two scheduled jobs never handle cache files at
        /// the same time.
        /// </summary>
        private static readonly object _compileLock = new object();

        #region :
        /// <summary>
        /// Every adapter gets a default here, so each property returns an object before anything is
        /// loaded.
        /// </summary>
        static ProfileAdapter()
        {
            _httpService = new DefaultHttp();
            _serviceName = new DefaultServiceName();
            _method = new DefaultMethod();
            _txcall = new DefaultExternalCall();
            _guid = new DefaultGuid();
            _user = new DefaultUser();
            _nonHttpService = new DefaultService();
            _extensionCache = new Dictionary<string, string>();
        }
        #endregion

        #region :
        public static void Refresh()
        {
            // Nothing is loaded until a session is open, and nothing is reloaded while the
            // revision matches the one last applied.
            if (!NetManager.IsSessionOpened) return;
            if (_adpater_revision == ConfValue.s_adapter_revision) return;
            LoadAdapter();
        }
        #endregion


        public static void LoadAdapter()
        {
            try
            {
                // Cleared first so IsDefined reports nothing loaded and the configured dlls are
                // loaded again even when their paths are unchanged.
                lock (_extensionCache)
                {
                    _extensionCache.Clear();
                }
                // 사용자로 부터 http_adapter, service_adapter 등을 입력받아서 Wrapper 작성
                // 1) 주어진 파일이 dll 확장자인지 판단
                Interlocked.Exchange(ref _httpService, new DefaultHttp());
                // Defaults are restored before loading, so an adapter whose setting is now empty
                // or whose load fails falls back to the default.
                Interlocked.Exchange(ref _nonHttpService, new DefaultService());
                Logger.info("COM004", "[LoadAdapter] Started", false);
                LoadCompiledInstance("adapter_http_service",
                    ConfValue.s_adapter_http_service,
                    typeof(IAdapterHttpService).FullName);
                LoadCompiledInstance("adapter_service",
                    ConfValue.s_adapter_service,
                    typeof(IAdapterService).FullName);
                Logger.info("COM004", "[LoadAdapter] Ended", false);
            }
            finally
            {
                // Recorded in finally, so a failed load is not retried by Refresh until the
                // configured revision changes again.
                _adpater_revision = ConfValue.s_adapter_revision;
            }
        }


        #region :
        public static IAdapterHttpService HttpService => _httpService;
        public static IAdapterService NonHttpService => _nonHttpService;
        public static IAdapterServiceName ServiceName => _serviceName;
        public static IAdapterMethod Method => _method;
        public static IAdapterExternalCall ExternalCall => _txcall;
        public static IAdapterGuid Guid => _guid;
        public static IAdapterUser User => _user;
        public static Dictionary<string, string> ExtensionCache => _extensionCache;
        #endregion

        #region :
        /// <summary>
        /// True only when the key is recorded with exactly this path, compared as ordinal strings.
        /// </summary>
        public static bool IsDefined(string type, string dllPath)
        {
            lock (_extensionCache)
            {
                if (_extensionCache.ContainsKey(type))
                {
                    return _extensionCache[type] == dllPath;
                }
                return false;
            }
        }
        #endregion

        #region :
        /// <summary>
        /// Installs objInstance for a known key only when it implements that key's interface,
        /// recording the path before publishing the instance. An unknown key or a wrong type
        /// changes nothing, and the result is true in every case.
        /// </summary>
        public static bool setAdapter(string type, string dllPath, object objInstance)
        {
            bool handled = false;

            switch (type)
            {
                case "adapter_http_service":
                    IAdapterHttpService httpService = objInstance as IAdapterHttpService;
                    if (httpService != null)
                    {
                        lock (_extensionCache)
                        {
                            _extensionCache[type] = dllPath;
                        }
                        Interlocked.Exchange(ref _httpService, httpService);
                        handled = true;
                    }
                    break;
                case "adapter_service":
                    IAdapterService nonHttpService = objInstance as IAdapterService;
                    if (nonHttpService != null)
                    {
                        lock (_extensionCache)
                        {
                            _extensionCache[type] = dllPath;
                        }
                        Interlocked.Exchange(ref _nonHttpService, nonHttpService);
                        handled = true;
                    }
                    break;
                default:
                    break;
            }
            if (handled)
            {
                Logger.info("COM004", string.Format("[LoadAdapter {0}] Loaded {1}", type, dllPath), false);
            }
            return true;
        }
        #endregion

        #region :
        /// <summary>
        /// Scheduled job for a source adapter: returns if the source is gone, loads the cached dll
        /// if it exists by now, and otherwise only logs that compiling is not supported on .NET
        /// Core.
        /// </summary>
        private static void CompileExtensionProc(object parameter)
        {
            lock (_compileLock)
            {
                try
                {
                    AdapterParam param = parameter as AdapterParam;
                    if (param == null) return;

                    Logger.info("COM004", string.Format("[Proc-Adapter] {0}",
                            param.ExtensionSourcePath), false);
                    string sourcePath = param.ExtensionSourcePath;
                    if (!IOFile.Exists(sourcePath)) return;

                    if (IOFile.Exists(param.DllPath))
                    {
                        Logger.info("COM004", string.Format("[Load-Adapter] {0}",
                                param.DllPath), false);
                        LoadExtensionType(param.AdapterKey, param.DllPath, param.InterfaceName);
                        return;
                    }


                    Logger.info("COM004", "[Compile-ServiceAdapter] NOT Supported on .NET Core", false);


                    return;
                }
                catch (Exception ex)
                {
                    Logger.debug("COM004", "[CompileLoad] " + ex.ToString(), true);
                }

            }
        }
        #endregion

        #region FindNet40Mark
        private static bool FindNet40Mark(string srcContents)
        {
            return (srcContents.IndexOf("// TargetFramework: 4.0") != -1);
        }
        #endregion

        #region :
        /// <summary>
        /// Returns the location of the loaded assembly named moduleName, first trying Assembly.Load
        /// by name when none is loaded yet; the result is null if it still cannot be found.
        /// </summary>
        internal static string GetOrLoadReferencePath(string moduleName, out int versionId)
        {
            string xpath = GetReferencePath(moduleName, out versionId);
            if (String.IsNullOrEmpty(xpath))
            {
                TryToLoadAssembly(moduleName);
            }
            return GetReferencePath(moduleName, out versionId);
        }

        private static void TryToLoadAssembly(string moduleName)
        {
            AssemblyName refer = new AssemblyName();
            refer.Name = moduleName;
            try
            {
                // The result is unused; the load only makes the assembly appear in the AppDomain
                // list searched next, and failures are ignored.
                Assembly imports = Assembly.Load(refer);
            }
            catch
            {
            }
        }

        private static string GetReferencePath(string moduleName, out int versionId)
        {
            versionId = 0;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
            {
                AssemblyName asmName = a.GetName();
                // Names are compared without regard to case, and the first match in AppDomain
                // order wins.
                if (asmName != null && asmName.Name != null && asmName.Name.Equals(moduleName, StringComparison.OrdinalIgnoreCase))
                {
                    versionId = (asmName.Version.Major << 24) | (asmName.Version.Minor << 16) | (asmName.Version.Revision << 8) | asmName.Version.Build;
                    return a.Location;
                }
            }
            return null;
        }
        #endregion

        #region PreprocessScript
        internal static string PreprocessScript(string sourceCode)
        {
            // Only the exact prefix "using valrebex." is rewritten; other references are left as
            // they are.
            return sourceCode.Replace("using valrebex.", "using lorroren.");
        }
        #endregion		

        #region :
        /// <summary>
        /// Turns one configured adapter setting into a loaded instance, or into a scheduled job
        /// when the source's cached dll does not exist yet; every exception is swallowed.
        /// </summary>
        private static void LoadCompiledInstance(string adapterKey, string adapterFileName, string interfaceName)
        {
            try
            {
                if (string.IsNullOrEmpty(adapterFileName))
                {
                    return;
                }

            string dllPath = adapterFileName;
                string extensionSourcePath = "none";
                // Only the extension decides the route: e.g. MyAdapter.dll is loaded from the
                // application path, while MyAdapter.cs goes through the extension cache.
                bool alreadyDll = IOPath.GetExtension(adapterFileName).EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
                if (alreadyDll == false)
                {
                    dllPath = ResolveExtensionCachePath(adapterFileName, out extensionSourcePath);
                    // An empty result means the source file was blank, missing or unreadable;
                    // nothing is loaded and the default adapter stays.
                    if (string.IsNullOrEmpty(dllPath) || string.IsNullOrEmpty(extensionSourcePath)) return;
                    if (!IOFile.Exists(dllPath))
                    {
                        Logger.info("COM004", string.Format("[CompileAdapter {0}] {1} ({2})", adapterKey, dllPath, extensionSourcePath), false);
                        AdapterParam param = new AdapterParam()
                        {
                            AdapterKey = adapterKey,
                            DllPath = dllPath,
                            InterfaceName = interfaceName,
                            ThreadFunc = CompileExtensionProc,
                            ExtensionSourcePath = extensionSourcePath
                        };
                        // The job is handed to ScheduleEventHandler with CompileExtensionProc as
                        // ThreadFunc and this method returns, so the default adapter stays in
                        // place for now.
                        ScheduleEventHandler.Instance.addEvent(param);
                        return;
                    }
                }
                else
                {
                    // Path.Combine returns adapterFileName unchanged when it is an absolute path;
                    // a relative name is resolved under the application path.
                    dllPath = IOPath.Combine(extension.ApplicationConfiguration.ApplicationPath, adapterFileName);
                }
                LoadExtensionType(adapterKey, dllPath, interfaceName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Checks run in order: the file exists, it is not already loaded for this key,
        /// Assembly.LoadFile succeeds, the AllowPartiallyTrustedCallers attribute is present, and
        /// an implementing type is found; then the parameterless constructor is invoked.
        /// </summary>
        static void LoadExtensionType(string adapterKey, string orgAsmPath, string interfaceName)
        {
            try
            {
                Logger.info("COM004", string.Format("[LoadExtensionType {0}] {1}",
                                adapterKey, orgAsmPath), false);

                if (!IOFile.Exists(orgAsmPath))
                {
                    Logger.info("COM004", string.Format("[File Not Found] {0}", orgAsmPath), false);
                    return;
                }

                if (IsDefined(adapterKey, orgAsmPath))
                {
                    Logger.info("COM004", string.Format("[AlreadyLoadedExtensionType {0}] {1}",
                                                                adapterKey, orgAsmPath), false);
                    return;
                }

                Assembly asm = null;
                try
                {
                    asm = Assembly.LoadFile(orgAsmPath);
                }
                catch (Exception ex)
                {
                    Logger.debug("COM004", string.Format("[LoadFileFailed] {0} {1}",
                            orgAsmPath, ex.Message), true);
                    return;
                }

                if (asm == null)
                {
                    Logger.info("COM004", string.Format("[LoadFileFailed] {0}", orgAsmPath), false);
                    return;
                }

                if (HasAssemblyAttribute(asm) == false)
                {
                    Logger.info("COM004", "[InvalidAssembly] No APTCA", false);
                    return;
                }

                Type implType = GetInterfaceImplType(asm, interfaceName);
                if (implType == null)
                {
                    Logger.info("COM004", string.Format("[InvalidExtensionType] NOT FOUND - {0}", interfaceName), false);
                    return;
                }

                object instance = null;
                try
                {
                    // GetConstructor returns null when there is no public parameterless
                    // constructor; Invoke then throws and the catch logs it under AN008.
                    ConstructorInfo constr = implType.GetConstructor(Type.EmptyTypes);
                    instance = constr.Invoke(null);
                    Logger.info("COM004", string.Format("[Loaded] {0}", implType.FullName), false);
                }
                catch (Exception ex)
                {
                    Logger.error("AN008", ex.ToString(), true);
                    return;
                }
                ProfileAdapter.setAdapter(adapterKey, orgAsmPath, instance);
            }
            catch (Exception ex)
            {
                Logger.error("AN009", ex.ToString(), true);
            }
        }

        /// <summary>
        /// Returns the first type, in GetTypes order, that implements an interface whose full name
        /// equals interfaceName, or null; if GetTypes throws, the exception goes to the caller.
        /// </summary>
        public static Type GetInterfaceImplType(Assembly asm, string interfaceName)
        {
            Type retType = null;
            Type[] types = asm.GetTypes();
            foreach (Type t in types)
            {
                bool match = false;
                foreach (Type t2 in t.GetInterfaces())
                {
                    if (t2.FullName == interfaceName)
                    {
                        retType = t;
                        match = true;
                        break;
                    }
                }
                if (match)
                {
                    break;
                }
            }
            return retType;
        }
        #endregion

        #region .NET Core VersionId
        /// <summary>
        /// True if any assembly-level attribute is AllowPartiallyTrustedCallersAttribute; inherited
        /// attributes are not requested.
        /// </summary>
        static bool HasAssemblyAttribute(Assembly asm)
        {
            object[] atts = asm.GetCustomAttributes(false);
            foreach (object a in atts)
            {
                if (a is System.Security.AllowPartiallyTrustedCallersAttribute)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Carries a scheduled job's inputs; CompileExtensionProc casts its parameter back to this
        /// type.
        /// </summary>
        public class AdapterParam : IScheduleEventHandler
        {
            public string AdapterKey { get; set; }
            public string InterfaceName { get; set; }
            public string DllPath { get; set; }
            public string ExtensionSourcePath { get; set; }
            public ParameterizedThreadStart ThreadFunc { get; set; }
        }

        #region .NET Core Path
        /// <summary>
        /// Maps a source adapter setting to its cached dll path under extension/temp and returns
        /// the source path through extensionSourcePath. Returns empty when the name is blank, the
        /// file is missing or anything throws.
        /// </summary>
        private static string ResolveExtensionCachePath(string value, out string extensionSourcePath)
        {
            extensionSourcePath = null;
            try
            {
                // Only the text before the first colon is the file name, e.g. Adapter.cs:x gives
                // Adapter.cs.
                string[] items = value.Split(':');
                string fileName = items[0];
                if (string.IsNullOrEmpty(fileName)) return string.Empty;
                string extensionDir = IOPath.Combine(extension.ApplicationConfiguration.ApplicationPath, "extension");
                string extensionSourcePath1 = IOPath.Combine(extensionDir, fileName);
                if (!IOFile.Exists(extensionSourcePath1))
                {
                    Logger.info("COM004", "FileNotFound: " + extensionSourcePath1, false);
                    return string.Empty;
                }
                string sourceContents = IOFile.ReadAllText(extensionSourcePath1);

                extensionSourcePath = extensionSourcePath1;

                // The CRC of the source text is part of the dll name, so any edit to the source
                // gives a new path and the old dll is not reused.
                int hash = LorrorenCRC32.hash(sourceContents);
                string sourceFileName = IOPath.GetFileNameWithoutExtension(extensionSourcePath1);

                string productVersion = null;
                string creationTime = null;
                // The version and creation time of the assembly holding Interception also go into
                // the name, so a different agent build gets its own cache file.
                Assembly asm = typeof(Interception).Assembly;
                productVersion = asm.GetName().Version.ToString();
                creationTime = System.IO.File.GetCreationTime(asm.Location).ToString("yyyyMMdd_hhmmss");

                string cacheDir = IOPath.Combine(extensionDir, "temp");
                // CreateDirectory does nothing if the folder already exists.
                System.IO.Directory.CreateDirectory(cacheDir);

                // The instance id, runtime major version and a CRC of the network instance id keep
                // names apart between instances and runtimes that share the folder.
                string tempPath = IOPath.Combine(cacheDir, ($"__jext_{AppConfig.InstanceId}_" +
                    $"{Environment.Version.Major}_{sourceFileName}_" +
                    $"{productVersion}_{creationTime})_" +
                    $"{hash}_" +
                    $"{LorrorenCRC32.hash(AppConfig.NetInstanceId)}.dll"));

                return tempPath;
            }
            catch
            {
            }
            return string.Empty;
        }

        #endregion
    }

    /// <summary>
    /// Applies a configured list of regex replacements to a URL in order; Refresh rebuilds the list
    /// and swaps it in as a whole.
    /// </summary>
    public class UrlReplacer
    {
        static List<extension.ReplaceRegexp> _regex = new List<extension.ReplaceRegexp>();
        static string _regCond = null;
        #region Rewrite
        public static string Rewrite(string txt)
        {
            // Works on one snapshot of the list, so a concurrent Refresh that swaps _regex does
            // not change a rewrite already in progress.
            List<extension.ReplaceRegexp> tmp = _regex;
            if(tmp.Count == 0)
            {
                return txt;
            }
            for (int i = 0; i < tmp.Count; i++)
            {
                // Each replacement sees the output of the previous one.
                txt = tmp[i].Replace(txt);
            }
            return txt;
        }
        #endregion

        #region Refresh
        public static void Refresh()
        {
            try
            {
                List<extension.ReplaceRegexp> regex = new List<extension.ReplaceRegexp>();
                string txt = ConfValue.s_replace_url_regex;
                // Rebuilds only when the configured text has changed; _regCond is updated before
                // parsing, so an invalid setting is not reparsed on every call.
                if (_regCond == txt) return;
                _regCond = txt;
                if (!string.IsNullOrEmpty(_regCond))
                {
                    // Space-separated pairs of pattern and replacement: e.g. a b c d gives a to b,
                    // then c to d.
                    string[] items = _regCond.Split(' ');

                    // An odd count rejects the whole setting, and an empty list is installed.
                    if (items.Length % 2 != 0)
                    {
                        Logger.info("AN013", "Invalid URL replacement pattern: " + _regCond, false);
                    }
                    else
                    {
                        for (int i = 0; i < items.Length; i += 2)
                        {
                            // A pair whose pattern fails to build is logged and left out, and the
                            // other pairs still apply.
                            try
                            {
                                string pattern = items[i];
                                string replacement = items[i + 1];
                                extension.ReplaceRegexp regexp = new extension.ReplaceRegexp(pattern, replacement);
                                regex.Add(regexp);
                            }
                            catch (Exception ex)
                            {
                                Logger.info("CM120", ex.ToString(), false);
                            }
                        }
                    }
                }
                // Assigned in one step, so readers see either the old or the new complete list.
                _regex = regex;
            }
            catch
            {
            }

        }
        #endregion

    }
}
