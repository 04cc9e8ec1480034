/*
 * Holds the process-wide adapter objects the tracer calls, and replaces the HTTP and non-HTTP
 * service adapters with user-supplied implementations. Refresh calls LoadAdapter only when a
 * session is open and the configured adapter revision has changed. LoadAdapter resets both
 * adapters to defaults, clears the cache and resolves each configured name. A ".dll" name is
 * loaded from the application path. Any other name is a source script under "extension" that maps
 * to a cache DLL path; if that DLL is missing, compilation is queued on the scheduler and
 * CompileExtensionProc later compiles and loads it. LoadExtensionType checks the assembly, builds
 * the implementing type and hands it to setAdapter, which swaps it in.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Security;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Microsoft.CSharp;

using lorroren.control;
using lorroren.util;
using lorroren.net;
using lorroren.Base;
using lorroren.extension;

using lorroren.runtime.tracer.adapter;

namespace lorroren.runtime.tracer.adapter
{
    public class ProfileAdapter
    {
        /// <summary>
        /// Revision of the adapter configuration last applied. It starts at -1, so the first
        /// Refresh with an open session loads adapters unless the configured revision is also -1.
        /// </summary>
        private static int _adpater_revision = -1;

        /// <summary>
        /// The two service adapters are the only mutable ones. LoadAdapter and setAdapter replace
        /// them with Interlocked.Exchange, so a reader through HttpService or NonHttpService sees
        /// either the default object or a fully constructed loaded one. The readonly adapters below
        /// are never replaced in this class.
        /// </summary>
        private static IAdapterHttpService _httpService = new DefaultHttp();
        private static IAdapterService _nonHttpService = new DefaultService();
        private static readonly IAdapterServiceName _serviceName = new DefaultServiceName();
        private static readonly IAdapterMethod _method = new DefaultMethod();
        private static readonly IAdapterExternalCall _txcall = new DefaultExternalCall();
        private static readonly IAdapterGuid _guid = new DefaultGuid();
        private static readonly IAdapterUser _user = new DefaultUser();

        /// <summary>
        /// Maps an adapter key ("adapter_http_service" or "adapter_service") to the DLL path
        /// currently installed for it. Every access here locks on the dictionary itself. IsDefined
        /// uses it so the same DLL is not loaded twice for one key.
        /// </summary>
        private static readonly Dictionary<String, String> _extensionCache = new Dictionary<string, string>();

        /// <summary>
        /// Lets only one scheduled compile-and-load run at a time, so two queued runs cannot write
        /// the same output DLL at once.
        /// </summary>
        private static readonly Object _compileLock = new Object();

        public static void Refresh()
        {
            if (!NetManager.IsSessionOpened)
            {
                return;
            }

            // No change since the last load means nothing to do. The revision is recorded even
            // when loading fails, so a broken adapter is not retried until the configuration
            // revision moves.
            if (_adpater_revision == ConfValue.s_adapter_revision)
            {
                return;
            }

            LoadAdapter();
        }

        /// <summary>
        /// Carries everything CompileExtensionProc needs. LoadCompiledInstance queues it on
        /// ScheduleEventHandler with ThreadFunc set to CompileExtensionProc. That procedure returns
        /// without work if its parameter is not an AdapterParam.
        /// </summary>
        public class AdapterParam : IScheduleEventHandler
        {
            public String AdapterKey { get; set; }
            public String InterfaceName { get; set; }
            public String DllPath { get; set; }
            public String ExtensionSourcePath { get; set; }
            public ParameterizedThreadStart ThreadFunc { get; set; }
        }

        public static void LoadAdapter()
        {
            try
            {
                // Clearing the cache and restoring defaults before loading means that a
                // configuration which no longer names an adapter reverts to the default. It also
                // means a DLL that was installed earlier is installed again instead of being
                // skipped by IsDefined.
                lock (_extensionCache)
                {
                    _extensionCache.Clear();
                }
                Interlocked.Exchange(ref _httpService, new DefaultHttp());
                Interlocked.Exchange(ref _nonHttpService, new DefaultService());

                Logger.info("COM004", "[LoadAdapter] Started");

                // These keys must match the case labels in setAdapter. The interface full name is
                // what GetInterfaceImplType searches for in the loaded assembly.
                LoadCompiledInstance("adapter_http_service", ConfValue.s_adapter_http_service, typeof(IAdapterHttpService).FullName);
                LoadCompiledInstance("adapter_service", ConfValue.s_adapter_service, typeof(IAdapterService).FullName);

                Logger.info("COM004", "[LoadAdapter] Ended");
            }
            finally
            {
                // Set in finally, so an exception during loading still marks this revision as
                // applied.
                _adpater_revision = ConfValue.s_adapter_revision;
            }
        }

        public static IAdapterHttpService HttpService
        {
            get { return _httpService; }
        }

        public static IAdapterService NonHttpService
        {
            get { return _nonHttpService; }
        }

        public static IAdapterServiceName ServiceName
        {
            get { return _serviceName; }
        }

        public static IAdapterMethod Method
        {
            get { return _method; }
        }

        public static IAdapterExternalCall ExternalCall
        {
            get { return _txcall; }
        }

        public static IAdapterGuid Guid
        {
            get { return _guid; }
        }

        public static IAdapterUser User
        {
            get { return _user; }
        }

        //
        // @ThreadFunc
        //
        private static void CompileExtensionProc(Object parameter)
        {
            lock (_compileLock)
            {
                try
                {
                    AdapterParam adapterParam = parameter as AdapterParam;
                    if (adapterParam == null)
                    {
                        return;
                    }

                    Logger.info("COM004", string.Format("[Proc-Adapter] {0}", adapterParam.ExtensionSourcePath));

                    string scriptPath = adapterParam.ExtensionSourcePath;
                    // If the script has been removed since it was queued, nothing is compiled and
                    // the current adapter stays.
                    if (!File.Exists(scriptPath))
                    {
                        return;
                    }
                    // A DLL at the cache path, for example one produced by an earlier queued run,
                    // is loaded without recompiling.
                    if (File.Exists(adapterParam.DllPath))
                    {
                        Logger.info("COM004", string.Format("[Load-Adapter] {0}", adapterParam.DllPath));
                        LoadExtensionType(adapterParam.AdapterKey, adapterParam.DllPath, adapterParam.InterfaceName);
                        return;
                    }

                    string srcContents = File.ReadAllText(scriptPath);
                    if (String.IsNullOrEmpty(srcContents))
                    {
                        return;
                    }

                    // The marker is searched before preprocessing. When found, it selects the
                    // user40.rsp response file and adds a System.Core reference.
                    bool isNET40 = FindNet40Mark(srcContents);
                    srcContents = PreprocessScript(srcContents);

                    if (ConfValue.s_debug_adapter_load)
                    {
                        // With debug loading enabled, the preprocessed source is written next to
                        // the script: for "Adapter.cs" it becomes "Adapter.modified.txt".
                        string log = Path.ChangeExtension(adapterParam.ExtensionSourcePath, ".modified.txt");
                        File.WriteAllText(log, srcContents);
                        Logger.info("COM004", "[Compile-ServiceAdapter] Modified: " + log);
                    }

                    string extensionHomeDirectory = Path.GetDirectoryName(adapterParam.ExtensionSourcePath) ?? string.Empty;
                    // The response file sits beside the script and is passed to the compiler with
                    // "@" in CompilerOptions below.
                    string responseFilePath = Path.Combine(extensionHomeDirectory, isNET40 ? "user40.rsp" : "user.rsp");

                    CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");
                    CompilerInfo info = CodeDomProvider.GetCompilerInfo("CSharp");
                    CompilerParameters parameters = info.CreateDefaultCompilerParameters();

                    parameters.OutputAssembly = adapterParam.DllPath;

                    string extensionCacheDirectory = Path.GetDirectoryName(adapterParam.DllPath) ?? string.Empty;
                    if (!Directory.Exists(extensionCacheDirectory))
                    {
                        Directory.CreateDirectory(extensionCacheDirectory);
                    }
                    // Intermediate compiler files go to the cache directory and are not kept
                    // (keepFiles is false).
                    parameters.TempFiles = new TempFileCollection(extensionCacheDirectory, false);

                    string referencedPath;

                    // Every compile references the interop assembly, whichever framework marker is
                    // present.
                    referencedPath = EnvironmentIndirect.InteropAssemblyPath;
                    parameters.ReferencedAssemblies.Add(referencedPath);

                    string[] referencedModuleNames = new string[0];
                    string[] net40ReferencedModuleNames = new string[] { "System.Core" };

                    referencedModuleNames = isNET40 ? net40ReferencedModuleNames : referencedModuleNames;
                    int referencedVersionCodes = 0; int devider = 1;
                    // Each extra reference path comes from a loaded assembly of that simple name.
                    // If it can neither be found nor loaded, the compile is abandoned and no DLL
                    // is produced.
                    foreach (string modname in referencedModuleNames)
                    {
                        int codePart = 0;
                        referencedPath = GetOrLoadReferencePath(modname, out codePart);
                        referencedVersionCodes += codePart * (devider++);

                        if (String.IsNullOrEmpty(referencedPath))
                        {
                            Logger.error("COM004", "NO DLL: " + modname + " module");
                            return;
                        }

                        parameters.ReferencedAssemblies.Add(referencedPath);
                    }

                    string customDefines = ";ISNET40";

                    parameters.CompilerOptions = "/define:TRACE" + customDefines + " @\"" + responseFilePath + "\"";

                    CompilerResults results = provider.CompileAssemblyFromSource(parameters, new string[] { srcContents });
                    if (results.Errors.HasErrors)
                    {
                        if (results.Errors.Count > 0)
                        {
                            StringBuilder b = new StringBuilder();
                            bool isFatal = true;
                            // Every error is logged, but isFatal is overwritten on each pass, so
                            // only the last error decides. If that error is CS0016, the code falls
                            // through and loads whatever DLL exists at DllPath.
                            foreach (CompilerError err in results.Errors)
                            {
                                b.AppendLine("Line number " + err.Line + ", Error Number: " + err.ErrorNumber + ", '" + err.ErrorText);

                                isFatal = !(err.ErrorNumber == "CS0016");
                            }
                            Logger.error("AN007", b.ToString());

                            if (isFatal)
                            {
                                return;
                            }
                        }
                    }

                    Logger.info("COM004", string.Format("[CompiledAdapter] {0}", adapterParam.DllPath));
                    LoadExtensionType(adapterParam.AdapterKey, adapterParam.DllPath, adapterParam.InterfaceName);
                }
                catch (Exception e)
                {
                    // Any exception is logged only at debug level, and the adapter that was in
                    // place stays installed.
                    Logger.debug("COM004", "[CompileLoad] " + e.ToString());
                }
                return;
            }
        }

        private static bool FindNet40Mark(string srcContents)
        {
            // Plain case-sensitive substring match, so the comment must appear with exactly this
            // spacing.
            return srcContents.IndexOf("// TargetFramework: 4.0") != -1;
        }

        internal static string GetOrLoadReferencePath(string moduleName, out int versionId)
        {
            // The first lookup checks the assemblies already loaded. On a miss, the code tries
            // Assembly.Load by simple name, ignoring any failure, and then looks again; a second
            // miss returns null.
            string modPath = GetReferencePath(moduleName, out versionId);
            if (String.IsNullOrEmpty(modPath))
            {
                TryToLoadAssembly(moduleName);
            }
            return GetReferencePath(moduleName, out versionId);
        }

        private static void TryToLoadAssembly(string moduleName)
        {
            AssemblyName name = new AssemblyName();
            name.Name = moduleName;
            try
            {
                Assembly.Load(name);
            }
            catch { }
        }

        private static string GetReferencePath(string moduleName, out int versionId)
        {
            versionId = 0;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyName name = asm.GetName();
                if (name != null && name.Name != null && name.Name.Equals(moduleName, StringComparison.OrdinalIgnoreCase))
                {
                    versionId = (name.Version.Major << 24) | (name.Version.Minor << 16) | (name.Version.Revision << 8) | name.Version.Build;
                    return asm.Location;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: "using valrebex.util;" becomes "using lorroren.util;".
        /// </summary>
        internal static string PreprocessScript(string sourceCode)
        {
            // Rewrites only the exact "using valrebex." prefix, so fully qualified names elsewhere
            // in the source are left alone.
            return sourceCode.Replace("using valrebex.", "using lorroren.");
        }

        /// <summary>
        /// Adds "[assembly: System.Security.SecurityTransparent]" to the source. If a line has both
        /// brackets and contains AllowPartiallyTrustedCallers, the new attribute goes directly
        /// above the first such line. Otherwise it goes right after the last "using " line, or at
        /// the very top when there are none. The lines are then rejoined with Environment.NewLine.
        /// </summary>
        internal static string InsertSecurityAttribute(string sourceCode)
        {
            List<string> lines = new List<string>();
            StringReader sr = new StringReader(sourceCode);
            bool existAssemblyAttribute = false;
            string newAssemblyAttribute = "[assembly: System.Security.SecurityTransparent]";
            int declareUsingPosition = 0;
            int currentLineNo = 0;
            while (true)
            {
                string line = sr.ReadLine();
                if (line == null)
                {
                    break;
                }

                if (line.Trim().StartsWith("using "))
                {
                    declareUsingPosition = currentLineNo + 1;
                }


                if (!existAssemblyAttribute)
                {
                    if (line.IndexOf('[') != -1 && line.IndexOf(']') != -1)
                    {
                        if (line.IndexOf("AllowPartiallyTrustedCallers") != -1)
                        {
                            lines.Add(newAssemblyAttribute);
                            existAssemblyAttribute = true;
                        }
                    }
                }

                lines.Add(line);

                currentLineNo++;
            }

            if (!existAssemblyAttribute)
            {
                lines.Insert(declareUsingPosition, newAssemblyAttribute);
            }

            return String.Join(Environment.NewLine, lines.ToArray());
        }

        /// <summary>
        /// Resolves one configured adapter name and either loads it now or queues its compilation.
        /// An empty name leaves the default adapter in place, and any exception is swallowed.
        /// </summary>
        private static void LoadCompiledInstance(String adapterKey, String adapterFileName, string interfaceName)
        {
            try
            {
                if (String.IsNullOrEmpty(adapterFileName))
                {
                    return;
                }

                string asmNameOrPath = adapterFileName;

                string extensionSourcePath = "none";
                if (!Path.GetExtension(adapterFileName).EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    // Non-DLL names are scripts. The resolver returns both the cache DLL path and
                    // the full script path; if either is empty, the adapter is skipped.
                    asmNameOrPath = ResolveExtensionCachePath(adapterFileName, out extensionSourcePath);
                    if (String.IsNullOrEmpty(asmNameOrPath) || String.IsNullOrEmpty(extensionSourcePath))
                    {
                        return;
                    }

                    // While the cache DLL does not exist yet, the adapter stays at its default
                    // until the scheduled compile installs the new one.
                    if (!File.Exists(asmNameOrPath))
                    {
                        Logger.info("COM004", string.Format("[CompileAdapter {0}] {1} ({2})", adapterKey, asmNameOrPath, extensionSourcePath));
                        var param = new AdapterParam
                                                  {
                                                      AdapterKey = adapterKey,
                                                      DllPath = asmNameOrPath,
                                                      InterfaceName = interfaceName,
                                                      ThreadFunc = CompileExtensionProc,
                                                      ExtensionSourcePath = extensionSourcePath,
                                                  };
                        ScheduleEventHandler.Instance.addEvent(param);
                        return;
                    }
                }
                else
                {
                    // DLL names are resolved against the application path; Path.Combine keeps a
                    // rooted name as given.
                    asmNameOrPath = Path.Combine(ApplicationConfiguration.ApplicationPath, asmNameOrPath);
                }

                LoadExtensionType(adapterKey, asmNameOrPath, interfaceName);
            }
            catch { }
        }

        /// <summary>
        /// Runs a chain of checks: the file exists, it is not already installed for this key, it
        /// loads, it carries APTCA, and it has an implementing type. Each failed check logs and
        /// returns, leaving the current adapter unchanged.
        /// </summary>
        private static void LoadExtensionType(String adapterKey, String orgAsmPath, String interfaceName)
        {
            try
            {
                Logger.info("COM004", string.Format("[LoadExtensionType {0}] {1}", adapterKey, orgAsmPath));

                if (!File.Exists(orgAsmPath))
                {
                    Logger.info("COM004", string.Format("[File Not Found] {0}", orgAsmPath));
                    return;
                }

                // Skips the load when this key is already mapped to this same path in the cache.
                if (IsDefined(adapterKey, orgAsmPath))
                {
                    Logger.info("COM004", string.Format("[AlreadyLoadedExtensionType {0}] {1}", adapterKey, orgAsmPath));
                    return;
                }

                Assembly asm = null;

                try
                {
                    asm = Assembly.LoadFile(orgAsmPath);
                }
                catch (Exception ex)
                {
                    Logger.debug("COM004", string.Format("[LoadFileFailed] {0} {1}", orgAsmPath, ex.Message));
                    return;
                }

                if (asm == null)
                {
                    Logger.info("COM004", string.Format("[LoadFileFailed] {0}", orgAsmPath));
                    return;
                }

                // The assembly must declare AllowPartiallyTrustedCallersAttribute, or it is
                // rejected.
                if (!HasAssemblyAttribute(asm))
                {
                    Logger.info("COM004", "[InvalidAssembly] No APTCA");
                    return;
                }

                Type implIfaceType = GetInterfaceImplType(asm, interfaceName);
                if (implIfaceType == null)
                {
                    Logger.info("COM004", string.Format("[InvalidExtensionType] NOT FOUND - {0}", interfaceName));
                    return;
                }

                object asmInstance = null;

                try
                {
                    // A public parameterless constructor is needed. Without one, GetConstructor
                    // returns null, Invoke throws, and the error is logged as AN008.
                    ConstructorInfo constructor = implIfaceType.GetConstructor(Type.EmptyTypes);
                    asmInstance = constructor.Invoke(null);
                    Logger.info("COM004", string.Format("[Loaded] {0}", implIfaceType.FullName));
                }
                catch (Exception ex)
                {
                    Logger.error("AN008", ex.ToString());
                    return;
                }

                setAdapter(adapterKey, orgAsmPath, asmInstance);
            }
            catch (Exception e)
            {
                Logger.error("AN009", e.ToString());
            }
        }

        /// <summary>
        /// True only when the key is cached and mapped to exactly this path, compared as an ordinal
        /// string. A different path for the same key returns false.
        /// </summary>
        public static bool IsDefined(string type, string dllPath)
        {
            lock (_extensionCache)
            {
                if (_extensionCache.ContainsKey(type))
                {
                    return _extensionCache[type] == dllPath;
                }
            }
            return false;
        }

        /// <summary>
        /// Installs an instance only for the two known keys, and only when it implements the
        /// matching interface. The cache entry is written before the swap. An unknown key or a
        /// mismatched type changes nothing. The method returns true in every case, so its result
        /// does not show whether a swap happened.
        /// </summary>
        public static bool setAdapter(String type, String dllPath, Object objInstance)
        {
            bool changed = false;

            var httpserv = objInstance as IAdapterHttpService;
            var nonhttpserv = objInstance as IAdapterService;

            switch (type)
            {
                case "adapter_http_service":
                    if (httpserv != null)
                    {
                        lock (_extensionCache)
                        {
                            _extensionCache[type] = dllPath;
                        }
                        
                        Interlocked.Exchange(ref _httpService, httpserv);
                        changed = true;
                    }
                    break;

                case "adapter_service":
                    if (nonhttpserv != null)
                    {
                        lock (_extensionCache)
                        {
                            _extensionCache[type] = dllPath;
                        }
                        
                        Interlocked.Exchange(ref _nonHttpService, nonhttpserv);
                        changed = true;
                    }
                    break;
            }

            if (changed)
            {
                Logger.info("COM004", string.Format("[LoadAdapter {0}] Loaded {1}", type, dllPath));
            }

            return true;
        }

        public static Type GetInterfaceImplType(Assembly asm, string interfaceName)
        {
            Type foundType = null;
            // Returns the first type, in GetTypes order, that lists an interface with this exact
            // full name, or null when none does. A ReflectionTypeLoadException from GetTypes
            // reaches the AN009 handler in LoadExtensionType.
            Type[] types = asm.GetTypes();
            foreach (Type type in types)
            {
                bool done = false;
                Type[] ifaces = type.GetInterfaces();
                foreach (Type iface in ifaces)
                {
                    if (iface.FullName == interfaceName)
                    {
                        foundType = type;
                        done = true;
                        break;
                    }
                }
                if (done)
                {
                    break;
                }
            }

            return foundType;
        }

        private static bool HasAssemblyAttribute(Assembly asm)
        {
            object[] customAttr = asm.GetCustomAttributes(false);
            foreach (object attr in customAttr)
            {
                if (attr is AllowPartiallyTrustedCallersAttribute)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exposes the live dictionary itself; this class guards it by locking on it.
        /// </summary>
        public static Dictionary<String, String> ExtensionCache
        {
            get { return _extensionCache; }
        }

        /// <summary>
        /// Maps a configured script name to a cache DLL path. Only the text before the first ':' is
        /// used: "MyAdapter.cs:x" reads "&lt;app&gt;\extension\MyAdapter.cs". The DLL name combines
        /// the instance id, the CLR major version, the script name, the version and creation time
        /// of the agent assembly, a CRC32 of the source text and a CRC32 of the net instance id.
        /// Editing the script or replacing the agent therefore yields a new path and triggers
        /// recompilation.
        /// </summary>
        private static string ResolveExtensionCachePath(string value, out string extensionSourcePath)
        {
            extensionSourcePath = null;
            try
            {
                string[] part = value.Split(new char[] { ':' });
                string scriptfile = part[0];

                if (String.IsNullOrEmpty(scriptfile))
                {
                    return String.Empty;
                }

                string extensionHomeDirectory = Path.Combine(ApplicationConfiguration.ApplicationPath, "extension");
                string scriptPath = Path.Combine(extensionHomeDirectory, scriptfile);
                if (!File.Exists(scriptPath))
                {
                    Logger.info("COM004", "FileNotFound: " + scriptPath);
                    return String.Empty;
                }


                string srcContents = File.ReadAllText(scriptPath);

                // Set only once the script is known to exist. On the earlier returns it stays
                // null, which makes the caller skip the adapter.
                extensionSourcePath = scriptPath;
                int extensionCrc = LorrorenCRC32.hash(srcContents);

                string extensionName = Path.GetFileNameWithoutExtension(scriptPath);
                string version = null;
                string buildstamp = null;

                Assembly asm = typeof(Interception).Assembly;

                version = asm.GetName().Version.ToString();
                buildstamp = File.GetCreationTime(asm.Location).ToString("yyyyMMdd_hhmmss");

                string cacheDirectory = Path.Combine(extensionHomeDirectory, "temp");
                // CreateDirectory does nothing when the directory already exists.
                Directory.CreateDirectory(cacheDirectory);
                int netinstanceId = LorrorenCRC32.hash(AppConfig.NetInstanceId);

                return Path.Combine(cacheDirectory, String.Format("__jext_{0}_{1}_{2}_{3}_{4})_{5}_{6}.dll",
                    AppConfig.InstanceId, Environment.Version.Major, extensionName, version, buildstamp, extensionCrc, netinstanceId));
            }
            catch { }

            // Any failure, such as an unreadable file, returns an empty string, and the caller
            // then skips the adapter.
            return String.Empty;
        }
    }
}
