/*
 * Static hook pairs for profiling database providers and ASP.NET Core startup. Each Preprocess
 * runs before an intercepted method and returns a context object, which the matching Postprocess
 * receives along with any exception and return value. For the Ase/AnywhereSA, IBM DB2 and
 * InterSystems Cache providers, the pre hooks start connection or query timing through
 * ProfileSQLImpl and the post hooks end it; on connection open, a topology callback parses the
 * connection string into an endpoint stored on the ActiveObject. Pool hooks register
 * reflection-based init and count functions with DBCManager. The ASP.NET Core hooks call
 * PrepareAssembly before CallInitialize: it compiles embedded sources into a proxy assembly once,
 * caches it in InterceptionIndirect.AspnetCoreProxyAssembly, and then invokes static methods on
 * proxy types.
 */
namespace aries {
  using System;
  using System.Text;
  using System.Timers;
  using System.IO;
  using System.Reflection;
  using System.Reflection.Emit;
  using System.Runtime.Remoting;
  using System.Runtime.Remoting.Activation;
  using System.Runtime.Remoting.Proxies;
  using System.Runtime.Remoting.Channels;
  using System.Runtime.Remoting.Contexts;
  using System.Runtime.Remoting.Messaging;
  using System.Runtime.Remoting.Lifetime;

  using System.Data;

  using System.Dynamic;

  using aries.Base;
  using aries.control;
  using aries.@extension;
  using aries.runtime.tracer;
  using aries.runtime.tracer.impl;
  using aries.lang.profile;
  using aries.lang.combined;
  using aries.util;

  using aries.core;
  using aries.runtime;
  using System.CodeDom.Compiler;

  [System.Security.SecuritySafeCritical]  // Allow partially trusted callers
  public partial class Interception {

    // Db2 pool constants
    public const string _db2_pooltotal_fieldname = @"_iPoolConns";
    /// <summary>
    /// Read by reflection as non-public instance fields of the pool object given to
    /// DBCManager.increasePool. If a name does not match, GetField yields null and the count
    /// function reports zeros.
    /// </summary>
    public const string _db2_poolfree_fieldname = @"_iFreeConns";
    /// <summary>
    /// Keys under which the resolved FieldInfo objects are stored in CustomFieldInfo; the init and
    /// count functions must use the same pair.
    /// </summary>
    public const string _db2_pooltotal_key = "PoolTotal";
    public const string _db2_poolfree_key = "PoolFree";

    // InterSystems Cache Db pool constants
    public const string _interSystemsCache_pool_typename = @"InterSystems.Data.CacheClient.CachePoolManager";
    /// <summary>
    /// Names of public static parameterless methods on the pool manager type; the same strings are
    /// the CustomMethodInfo keys.
    /// </summary>
    public const string _interSystemsCache_idle_method_name = @"IdleCount";
    public const string _interSystemsCache_busy_method_name = @"InUseCount";

    // mongodb driver pool consntans
    public const string _mongodb_driver_poolidle_propname = @"DormantCount";
    public const string _mongodb_driver_poolbusy_propname = @"UsedCount";
    public const string _mongodb_driver_poolidle_key = "MongodbDriverIdle";
    public const string _mongodb_driver_poolbusy_key = "MongodbDriverBusy";

    private const string _performanceCounterTypeName = @"System.Diagnostics.PerformanceCounter";

    public const string socketStateField2000 = "_____socketState";

    private static GetSystemNetSocketsSocketsocketStateCallbackDelegate2000 _getSystemNetSocketsSocketsocketStateCallback2000;
    private static SetSystemNetSocketsSocketsocketStateCallbackDelegate2000 _setSystemNetSocketsSocketsocketStateCallback2000;

    // Npgsql pool constants
    public const string _npgsql_poolstate_fieldname = "State";
    public const string _npgsql_poolidle_fieldname = "Idle";
    public const string _npgsql_poolbusy_fieldname = "Busy";
    public const string _npgsql_poolstate_key = "NpgsqlState";
    public const string _npgsql_poolidle_key = "NpgsqlIdle";
    public const string _npgsql_poolbusy_key = "NpgsqlBusy";

    private const string IsRemotingServerKey = @"IsRemotingServer";

    private static SystemWebUIPageAspCompatModeGetValueDelegate funcSystemWebUIPageAspCompatModeGetValue;

    // Preprocess for AnywhereSAConnection.Open
    public static object AnywhereSAConnectionOpen2000_Preprocess(object thisObject, ref bool bEndProcess) {
      // With no active-object delegate, no timing is started and null becomes the context handed
      // to the Postprocess.
      if (InterceptionIndirect.GetActiveObjectInstance == null) {
        return null;
      }

      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      // The cast yields null when connOpenStart returns something other than a PiDBMessage.
      return ProfileSQLImpl.connOpenStart(activeObject, thisObject) as PiDBMessage;
    }

    public static void AnywhereSAConnectionOpen2000_Postprocess(object thisObject, object context, object exception) {
      // The topology callback is passed so the endpoint of the newly opened connection can be
      // recorded.
      ProfileSQLImpl.connOpenEnd(context, exception as Exception, processAseConnectionTopologyInfo);
    }

    /// <summary>
    /// Derives the server endpoint from the connection string. Example: "Data
    /// Source=dbhost;Port=2638" gives host "dbhost" and port 2638, and the scan stops once both are
    /// found. With no host key, the local machine name is used with the port. Every exception is
    /// swallowed, so a failure here never reaches the intercepted Open.
    /// </summary>
    public static void processAseConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection) {
      try {

        // An endpoint already stored for this connection skips parsing, so parsing runs only until
        // one has been set.
        OutgoingRemoteCallInfo info = o.GetDBConnectionEndpointInfo(dbConnection);
        string host = null;
        // Used when there is no port key or its value does not parse as an int.
        int port = 5000;
        if (info != null) {
          return;
        }


        string cs = dbConnection.ConnectionString;
        // Segments that do not split into exactly two parts on '=' (for example "Pwd=a=b", or an
        // empty trailing segment) are skipped.
        string[] css = cs.Split(';');
        // Bit 0x1 marks a host key seen and 0x2 a port key; once both are set the loop ends early.
        int bHostHandled = 0;
        foreach (string keyvalue in css) {
          string[] kv = keyvalue.Split('=');
          if (kv.Length == 2) {
            // Keys match case-insensitively after trimming; values keep their case.
            string key = kv[0].Trim().ToLower();
            string val = kv[1].Trim();
            if (key == "data source" || key == "host") {
              host = val;
              bHostHandled |= 0x1;
            }
            else if (key == "port") {
              int parsedPort;
              if (int.TryParse(val, out parsedPort)) {
                // An unparsable port still sets the 0x2 bit, leaving the default 5000 in place.
                port = parsedPort;
              }
              bHostHandled |= 0x2;
            }
            if (bHostHandled == 0x3) {
              break;
            }
          }
        }

        // Starts from the local machine name; the address is replaced only when a host was found.
        IpPort serverIpPort = new IpPort(EnvironmentIndirect.MachineName, port);

        // Both branches store a SYBASE call; they differ only in whether the address is the parsed
        // host.
        if (string.IsNullOrEmpty(host)) {
          // local connection
          info = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.SYBASE, serverIpPort);
          o.SetDBConnectionEndpointInfo(dbConnection, info);
        }
        else {
          serverIpPort.ipAddress = host;
          info = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.SYBASE, serverIpPort);
          o.SetDBConnectionEndpointInfo(dbConnection, info);
        }
      } catch {
      }
    }

    // Preprocess for AnywhereSAConnection.Close
    public static object AseConnectionClose2000_Preprocess(object thisObject, ref bool bEndProcess) {

      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      return ProfileSQLImpl.connCloseStart(activeObject, thisObject);
    }

    /// <summary>
    /// Overload taking a bool: close timing starts only when arg1 is true; otherwise the context is
    /// null.
    /// </summary>
    public static object AseConnectionClose2000_Preprocess(object thisObject, ref bool bEndProcess, bool arg1) {
      if (arg1) {
        ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
        return ProfileSQLImpl.connCloseStart(activeObject, thisObject);
      }
      return null;
    }

    public static void AseConnectionClose2000_Postprocess(object thisObject, object context, object exception) {
      // connCloseEnd receives the connection object as well as the context.
      ProfileSQLImpl.connCloseEnd(context, thisObject);
    }

    /// <summary>
    /// Every Ase query hook starts timing with DataProviderType.Unknown; the QueryType passed at
    /// the end tells non-query, reader and scalar apart.
    /// </summary>
    public static object AseExecuteNonQuery2000_Preprocess(object thisObject, ref bool bEndProcess) {
      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
    }
    public static void AseExecuteNonQuery2000_Postprocess(object thisObject, object context, object exception, int returnValue) {
      ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception, QueryType.ExecuteNonQuery, null);
    }

    public static object AseExecuteReaderA2000_Preprocess(object thisObject, ref bool bEndProcess) {
      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
    }
    public static void AseExecuteReaderA2000_Postprocess(object thisObject, object context, object exception, object returnValue) {
      // Reader hooks pass the returned reader to queryEnd, while the non-query and scalar hooks
      // pass null.
      ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
    }

    /// <summary>
    /// The CommandBehavior argument is taken only to match the intercepted overload.
    /// </summary>
    public static object AseExecuteReaderB2000_Preprocess(object thisObject, ref bool bEndProcess, CommandBehavior _0) {
      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
    }

    public static void AseExecuteReaderB2000_Postprocess(object thisObject, object context, object exception, object returnValue) {
      ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
    }

    public static object AseExecuteScalar2000_Preprocess(object thisObject, ref bool bEndProcess) {
      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
    }

    public static void AseExecuteScalar2000_Postprocess(object thisObject, object context, object exception, object returnValue) {
      ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception, QueryType.ExecuteScalar, null);
    }

    /// <summary>
    /// Hands the application builder (arg1) to the exception proxy's Initialize. It does not call
    /// PrepareAssembly, so it has an effect only when another hook has already built and loaded the
    /// proxy assembly.
    /// </summary>
    public static object MicrosoftAspNetCoreBuilderMvcApplicationBuilderExtensionsUseMvc2_Preprocess(object thisObject, ref bool _1, object arg1, object _) {
      CallInitialize(InterceptionIndirect.AspnetCoreProxyAssembly, arg1, "AriesAspNetCoreProxy.AspNetCoreExceptionProxy", "AN010");
      return null;
    }
    public static void MicrosoftAspNetCoreBuilderMvcApplicationBuilderExtensionsUseMvc2_Postprocess(object thisObject, object _1, object _2, object _3) {
    }

    /// <summary>
    /// Builds the proxy assembly if needed and initializes the context-service proxy with arg1. It
    /// returns arg1 so the Postprocess can check that same object as its context.
    /// </summary>
    public static object AspNetCoreConfigureServices2_Preprocess(object thisObject, ref bool _1, object arg1) {
      PrepareAssembly();
      CallInitialize(InterceptionIndirect.AspnetCoreProxyAssembly, arg1, "AriesAspNetCoreProxy.AspNetCoreContextServiceProxy", "AN010");
      return arg1;
    }
    public static void AspNetCoreConfigureServices2_Postprocess(object thisObject, object context, object _1, object _2) {
      CheckHttpContextAccessor(context);
    }

    /// <summary>
    /// Logs [ContextFailed] when the proxy reports it is not initialized. CallIsInitialized also
    /// returns false when the assembly or type is missing or the call throws, so those cases log it
    /// too.
    /// </summary>
    private static void CheckHttpContextAccessor(object context) {
      if (context == null) {
        return;
      }
      if (!CallIsInitialized(InterceptionIndirect.AspnetCoreProxyAssembly, context, "AriesAspNetCoreProxy.AspNetCoreContextServiceProxy")) {
        Logger.info("AN010", "[ContextFailed]", false);
      }
    }

    /// <summary>
    /// Same build-then-initialize order as the services hook, but for the request pipeline proxy;
    /// it returns null because its Postprocess does nothing.
    /// </summary>
    public static object AspNetCoreConfigure2_Preprocess(object thisObject, ref bool _1, object arg1) {
      PrepareAssembly();
      CallInitialize(InterceptionIndirect.AspnetCoreProxyAssembly, arg1, "AriesAspNetCoreProxy.AspNetCoreProxy", "AN010");
      return null;
    }

    /// <summary>
    /// Compiles five embedded sources into one proxy assembly and loads it; once the field is set,
    /// later calls return at once. Any failure, such as a missing resource, is swallowed and leaves
    /// the field null, so the next hook call tries again.
    /// </summary>
    public static void PrepareAssembly() {
      if (InterceptionIndirect.AspnetCoreProxyAssembly != null) {
        return;
      }
      try {
        string[] sourceCodes = new string[] { GetResourceFileContents("aries.", "AspNetCoreProxy.cs"), GetResourceFileContents("aries.", "AgentContextMiddleware.cs"), GetResourceFileContents("aries.service.", "HttpServiceTrace.netcore.cs"), GetResourceFileContents("aries.service.", "HttpServiceUtil.netcore.cs"), GetResourceFileContents("aries.Intercept.", "ResponseCaptureStream.cs") };
        // Simple assembly names resolved to file paths for compiler references; their version ids
        // also feed the output file name.
        string[] refModules = new string[] { "Microsoft.AspNetCore", "Microsoft.AspNetCore.Http.Abstractions", "netstandard", "Microsoft.AspNetCore.Http", "Microsoft.AspNetCore.Http.Features", "Microsoft.Extensions.Primitives", "Microsoft.AspNetCore.Diagnostics", "Microsoft.Extensions.Options", "Microsoft.Extensions.DependencyInjection.Abstractions" };
        string logId = "AN010";
        // Defines ISNETCORE and CORE_ON_NETFX for the embedded sources. An empty result means a
        // reference was not found or compilation failed.
        string asmPath = BuildInternalModules("ISNETCORE;CORE_ON_NETFX", sourceCodes, refModules, "aspnet_core", logId);
        if (string.IsNullOrEmpty(asmPath)) {
          return;
        }
        InterceptionIndirect.AspnetCoreProxyAssembly = LoadInternalModules(logId, asmPath);
      }
      catch {
      }
    }

    /// <summary>
    /// Returns null instead of throwing. A load exception is logged at debug level, and a null
    /// result at info level.
    /// </summary>
    internal static Assembly LoadInternalModules(string logId, string asmPath) {
      Assembly asm = null;
      try {
        asm = Assembly.LoadFile(asmPath);
      }
      catch (Exception e) {
        Logger.debug(logId, string.Format("[LoadFileFailed] {0} {1}", asmPath, e.Message), true);
        return null;
      }
      if (asm == null) {
        Logger.info(logId, string.Format("[LoadFileFailed] {0}", asmPath), false);
        return null;
      }
      return asm;
    }

    /// <summary>
    /// Looks up proxyName in asm and invokes its public static Initialize with the builder object.
    /// A missing type is logged and skipped. If Initialize is not found, mi is null and the call
    /// throws; that exception, and any thrown inside Initialize, is caught and logged as an error.
    /// </summary>
    internal static void CallInitialize(Assembly asm, object appBuilderObject, string proxyName, string logId) {
      if (asm == null) {
        return;
      }
      Type exceptionType = asm.GetType(proxyName);
      if (exceptionType == null) {
        Logger.info(logId, string.Format("[InvalidExtensionType] NOT FOUND - {0}", proxyName), false);
        return;
      }
      try {
        MethodInfo mi = exceptionType.GetMethod("Initialize", BindingFlags.Static | BindingFlags.Public);
        mi.Invoke(null, new object[] { appBuilderObject });
        // Success is logged under a fixed id rather than the caller's logId.
        Logger.info("COM015", string.Format("[Loaded] {0}", exceptionType.FullName), false);
      }
      catch (Exception e) {
        Logger.error(logId, e.ToString(), true);
      }
    }

    /// <summary>
    /// Mirrors CallInitialize, but calls the public static IsInitialized and unboxes its bool
    /// result; every failure path returns false.
    /// </summary>
    private static bool CallIsInitialized(Assembly asm, object appBuilderObject, string proxyName) {
      if ((appBuilderObject == null) || (asm == null)) {
        return false;
      }
      Type type = asm.GetType(proxyName);
      if (type == null) {
        return false;
      }
      try {
        MethodInfo mi = type.GetMethod("IsInitialized", BindingFlags.Static | BindingFlags.Public);
        return (bool)mi.Invoke(null, new object[] { appBuilderObject });
      }
      catch (Exception e) {
        Logger.error("AN010", e.ToString(), true);
      }
      return false;
    }

    /// <summary>
    /// Compiles sourceCodes into a DLL under the extension temp folder and returns its path, or ""
    /// on failure. The file name encodes a hash of the sources and a mask built from the reference
    /// versions. When a file with that name already exists, it is returned without compiling again.
    /// </summary>
    internal static string BuildInternalModules(string compileDefConstants, string[] sourceCodes, string[] refModules, string buildPrefix, string logId) {
      CodeDomProvider csharp = CodeDomProvider.CreateProvider("CSharp");
      CompilerInfo info = CodeDomProvider.GetCompilerInfo("CSharp");

      // Response file handed to the compiler with '@' in the options below.
      string parentDir = Path.Combine(ApplicationConfiguration.ApplicationPath, "extension");
      string rspPath = Path.Combine(parentDir, buildPrefix + ".rsp");

      CompilerParameters parameters;
      {
        parameters = info.CreateDefaultCompilerParameters();
        string interopPath = EnvironmentIndirect.InteropAssemblyPath;
        // The interop assembly is referenced before any of refModules.
        parameters.ReferencedAssemblies.Add(interopPath);
      }

      // custom refModules by reading from assembly
      int mask = 0;

      {
        // The mask is the sum of verId times its 1-based position. Example: two modules with
        // version ids 3 and 5 give 3*1 + 5*2 = 13.
        int multiplier = 1;
        int verId;
        foreach (string module in refModules) {
          string path = GetOrLoadReferencePath(module, out verId);

          mask += (verId * multiplier);
          ++multiplier;

          // A single unresolved reference aborts the build and returns an empty path.
          if (string.IsNullOrEmpty(path)) {
            Logger.error(logId, "[NO-USE] " + buildPrefix + " module: " + module, true);
            return "";
          }
          parameters.ReferencedAssemblies.Add(path);
        }
      }

      // Reuse of a previously built assembly for the same sources, versions and instance.
      string exceptionClassPath = GetAdapterPath(sourceCodes, buildPrefix + "_ext", mask);
      if (File.Exists(exceptionClassPath)) {
        return exceptionClassPath;
      }

      // ?? covers a path with no directory part.
      string parentDirectoryPath = Path.GetDirectoryName(exceptionClassPath) ?? "";
      if (!System.IO.Directory.Exists(parentDirectoryPath)) {
        System.IO.Directory.CreateDirectory(parentDirectoryPath);
      }
      // Puts the compiler's temporary files in the output folder; false means they are not kept
      // afterwards.
      parameters.TempFiles = new System.CodeDom.Compiler.TempFileCollection(parentDirectoryPath, false);

      parameters.OutputAssembly = exceptionClassPath;
      // Example: "ISNETCORE;CORE_ON_NETFX" becomes /define:ISNETCORE;CORE_ON_NETFX;TRACE followed
      // by @"<path>\aspnet_core.rsp".
      parameters.CompilerOptions = "/define:" + compileDefConstants + ";TRACE @\"" + rspPath + "\"";

      CompilerResults results = csharp.CompileAssemblyFromSource(parameters, sourceCodes);
      // HasErrors ignores warnings, so an assembly built with only warnings is still returned.
      if (results.Errors.HasErrors && results.Errors.Count > 0) {
        StringBuilder bdr = new StringBuilder();
        bool normalErrorExists = true;
        foreach (CompilerError oEr in results.Errors) {
          bdr.AppendLine("Line number " + oEr.Line.ToString() + ", Error Number: " + oEr.ErrorNumber + ", '" + oEr.ErrorText);
          normalErrorExists = oEr.ErrorNumber != "CS0016";
        }
        Logger.info(logId, bdr.ToString(), false);
        // The numbered source is logged only in debug mode, so it can be matched to the reported
        // line numbers.
        if (ConfValue.s_debug) {
          Logger.info(logId, SourceCodeWithLines(sourceCodes), false);
        }
        return "";
      }
      return exceptionClassPath;
    }

    /// <summary>
    /// Numbers each array element separately, starting at 1 with four digits, e.g. "0001: using
    /// System;". Numbering restarts for every source, matching the per-file line numbers in
    /// compiler errors.
    /// </summary>
    internal static string SourceCodeWithLines(string[] lines) {
      StringBuilder ret = new StringBuilder();
      foreach (string line in lines) {
        StringReader stringReader = new StringReader(line);
        int lineno = 1;
        while (true) {
          string stringContent = stringReader.ReadLine();
          if (stringContent == null) {
            break;
          }
          ret.AppendLine(string.Format("{0:d4}: {1}", lineno, stringContent));
          ++lineno;
        }
      }
      return ret.ToString();
    }

    /// <summary>
    /// If the first lookup finds nothing, loads the assembly by simple name. The second lookup runs
    /// in either case, and its path and versionId are what the caller gets.
    /// </summary>
    internal static string GetOrLoadReferencePath(string moduleName, out int versionId) {
      Assembly curAsm;
      string ret = GetReferencePath(moduleName, out versionId, out curAsm);
      if (string.IsNullOrEmpty(ret)) {
        TryToLoadAssembly(moduleName);
      }
      return GetReferencePath(moduleName, out versionId, out curAsm);
    }

    /// <summary>
    /// Load failures are ignored; the following lookup then reports the module as unresolved.
    /// </summary>
    private static void TryToLoadAssembly(string moduleName) {
      AssemblyName asmName = new AssemblyName();
      asmName.Name = moduleName;
      try {
        Assembly.Load(asmName);
      }
      catch {
      }
    }

    /// <summary>
    /// The manifest resource name is the prefix joined to the file name, e.g. "aries." +
    /// "AspNetCoreProxy.cs".
    /// </summary>
    internal static string GetResourceFileContents(string resourcePath, string resourceName) {
      Assembly asm = Assembly.GetExecutingAssembly();
      using (Stream stream = asm.GetManifestResourceStream(resourcePath + resourceName)) {
        using (StreamReader reader = new StreamReader(stream)) {
          return reader.ReadToEnd();
        }
      }
    }

    /// <summary>
    /// XORs the CRC32 of each source, so the hash does not depend on order, and two identical
    /// sources cancel each other. The name also holds the instance id, the CLR major version, the
    /// source label, this assembly's version, the reference mask and a hash of NetInstanceId; a
    /// change in any of them gives a new file.
    /// </summary>
    internal static string GetAdapterPath(string[] contents, string srcFileName, int versionId) {
      int hash = 0;
      foreach (string code in contents) {
        hash ^= AriesCRC32.hash(code);
      }
      string ninjaVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
      string storePath = Path.Combine(ApplicationConfiguration.ApplicationPath, @"extension");
      string tempPath = Path.Combine(storePath, @"temp");
      int netInstanceHash = AriesCRC32.hash(AppConfig.NetInstanceId);
      return Path.Combine(tempPath, string.Format("__jext_{0}_{1}_{2}_{3}_{4}_{5}_{6}.dll", AppConfig.InstanceId, Environment.Version.Major, srcFileName, ninjaVersion, hash, versionId, netInstanceHash));
    }

    public static void AspNetCoreConfigure2_Postprocess(object thisObject, object _1, object _2) { }

    /// <summary>
    /// Variant where the service collection is the second argument; it is returned as the context
    /// for the accessor check.
    /// </summary>
    public static object AspNetCoreConfigureServicesBuilderInvokeCore3_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2) {
      PrepareAssembly();
      CallInitialize(InterceptionIndirect.AspnetCoreProxyAssembly, arg2, "AriesAspNetCoreProxy.AspNetCoreContextServiceProxy", "AN010");
      return arg2;
    }
    public static void AspNetCoreConfigureServicesBuilderInvokeCore3_Postprocess(object thisObject, object context, object _0, object _1) {
      CheckHttpContextAccessor(context);
    }

    /// <summary>
    /// Variant where the application builder is the second argument; initializes the request
    /// pipeline proxy.
    /// </summary>
    public static object AspNetCoreConfigureBuilderInvoke3_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2) {
      PrepareAssembly();
      CallInitialize(InterceptionIndirect.AspnetCoreProxyAssembly, arg2, "AriesAspNetCoreProxy.AspNetCoreProxy", "AN010");
      return null;
    }
    public static void AspNetCoreConfigureBuilderInvoke3_Postprocess(object thisObject, object context, object _1) { }

    /// <summary>
    /// Returns the connOpenStart result uncast, unlike the AnywhereSA open hook.
    /// </summary>
    public static object IBMDB2ConnectionOpen2000_Preprocess(object thisObject, ref bool _0) {
      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      return ProfileSQLImpl.connOpenStart(activeObject, thisObject);
    }

    public static void IBMDB2ConnectionOpen2000_Postprocess(object thisObject, object context, object exception) {
      ProfileSQLImpl.connOpenEnd(context, exception as Exception, processIbmDataDb2ConnectionTopologyInfo);
    }

    /// <summary>
    /// Uses default port 50000, and the first server or host key ends the scan. "db:50001" gives
    /// host "db" and port 50001. "db" alone keeps 50000. An unparsable part after ':' keeps 50000,
    /// but the host is still cut at the colon. No separate port key is read.
    /// </summary>
    public static void processIbmDataDb2ConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection) {
      try {
        OutgoingRemoteCallInfo info = o.GetDBConnectionEndpointInfo(dbConnection);
        string host = null;
        int port = 50000;
        if (info != null) {
          return;
        }

        string cs = dbConnection.ConnectionString;
        string[] css = cs.Split(';');
        foreach (string keyvalue in css) {
          string[] kv = keyvalue.Split('=');
          if (kv.Length == 2) {
            string key = kv[0].Trim().ToLower();
            string val = kv[1].Trim();
            if (key == "server" || key == "host") {
              host = val;
              int index = host.IndexOf(':');
              if (index == -1) {
                break;
              }
              val = host.Substring(index + 1);
              int parsedPort;
              if (int.TryParse(val, out parsedPort)) {
                port = parsedPort;
              }
              host = host.Substring(0, index);
              break;
            }
          }
        }

        IpPort serverIpPort = new IpPort(EnvironmentIndirect.MachineName, port);

        if (string.IsNullOrEmpty(host)) {
          // local connection
          info = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.DB2, serverIpPort);
          o.SetDBConnectionEndpointInfo(dbConnection, info);
        }
        else {
          serverIpPort.ipAddress = host;
          info = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.DB2, serverIpPort);
          o.SetDBConnectionEndpointInfo(dbConnection, info);
        }
      } catch {
      }
    }

    /// <summary>
    /// Nothing is done before Dispose; the reader close is recorded afterwards, and any error there
    /// is swallowed.
    /// </summary>
    public static object IbmDataDb2ReaderDispose2000_Preprocess(object thisObject, ref bool _0) {
      return null;
    }
    public static void IbmDataDb2ReaderDispose2000_Postprocess(object thisObject, object context, object _0) {
      try {
        ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
        ProfileSQLImpl.rsCloseEnd(activeObject, thisObject);
      }
      catch {
      }
    }

    public static object IbmDataDb2ExecuteNonQuery2000_Preprocess(object thisObject, ref bool _0) {
      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
    }
    /// <summary>
    /// Non-query hooks record no return value; the int parameter only matches the intercepted
    /// signature.
    /// </summary>
    public static void IbmDataDb2ExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int returnValue) {
      ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery, null);
    }

    public static object IbmDataDb2ExecuteScalar2000_Preprocess(object thisObject, ref bool _0) {
      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
    }
    public static void IbmDataDb2ExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object returnValue) {
      ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar, null);
    }

    public static object IbmDataDb2ExecuteReader2000_Preprocess(object thisObject, ref bool _0, CommandBehavior _1) {
      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
    }

    public static void IbmDataDb2ExecuteReader2000_Postprocess(object thisObject, object objContext, object exception, object returnValue) {
      ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
    }

    // preprocess for Devart.Data.DB2.DB2Connection.ResetPool
    public static object IBMDB2ConnectionResetPool2000_Preprocess(object thisObject, ref bool _0) {
      return null;
    }

    /// <summary>
    /// After a pool reset, every DB2 pool tracked by DBCManager is removed, whichever connection
    /// triggered the reset.
    /// </summary>
    public static void IBMDB2ConnectionResetPool2000_Postprocess(object thisObject, object _0, object _1) {
      try {
        DBCManager.removeAllPoolsByProviderType(DatabaseProviderDef.DB2);
      }
      catch {
      }
    }

    // preprocess for Devart.Data.DB2.DB2Connection.SetEServerType
    public static object IBMDB2SetEServerType2000_Preprocess(object thisObject, ref bool _0) {
      return null;
    }

    /// <summary>
    /// Registers the pool only when the intercepted call finished without an exception; thisObject
    /// is the context passed to the init and count functions.
    /// </summary>
    public static void IBMDB2SetEServerType2000_Postprocess(object thisObject, object context, object exception) {
      if (exception != null) {
        return;
      }
      try {
        DBCManager.increasePool(thisObject, DatabaseProviderDef.DB2, IbmDb2InitializeCountFunc, IbmDb2GetCurrentCountFunc);
      }
      catch {
      }
    }

    /// <summary>
    /// Caches FieldInfo for the two private counters on the runtime type of the context object. A
    /// field that is not found is stored as null, which the count function treats as no data.
    /// </summary>
    private static void IbmDb2InitializeCountFunc(DBCObject dbcObject, object context) {
      try {
        Type t = context.GetType();
        dbcObject.CustomFieldInfo[_db2_pooltotal_key] = t.GetField(_db2_pooltotal_fieldname, BindingFlags.Instance | BindingFlags.NonPublic);
        dbcObject.CustomFieldInfo[_db2_poolfree_key] = t.GetField(_db2_poolfree_fieldname, BindingFlags.Instance | BindingFlags.NonPublic);
      }
      catch {
      }
    }

    /// <summary>
    /// Reads the fields from ConnectionRef.Target, not from the context argument. Example: total 10
    /// and free 3 give maxCount 10 and usedCount 7. A missing key, a null field or value, a failed
    /// unbox or a dead target leaves both at 0.
    /// </summary>
    private static void IbmDb2GetCurrentCountFunc(DBCObject dbcObject, object context, out int maxCount, out int usedCount) {
      maxCount = usedCount = 0;
      try {
        FieldInfo fiTotal;
        if (!dbcObject.CustomFieldInfo.TryGetValue(_db2_pooltotal_key, out fiTotal)) {
          return;
        }
        object v;
        v = fiTotal == null ? null : fiTotal.GetValue(dbcObject.ConnectionRef.Target);
        if (v == null) {
          return;
        }
        int total = (int)v;
        FieldInfo fiFree;
        if (!dbcObject.CustomFieldInfo.TryGetValue(_db2_poolfree_key, out fiFree)) {
          return;
        }
        v = fiFree == null ? null : fiFree.GetValue(dbcObject.ConnectionRef.Target);
        if (v == null) {
          return;
        }
        int free = (int)v;
        maxCount = total;
        usedCount = maxCount - free;
      }
      catch {
      }
    }

    /// <summary>
    /// Pool registration happens only on the first open in the process. The flag is set before the
    /// try, so a failed registration is not retried. The object registered is the provider's
    /// assembly, not the connection.
    /// </summary>
    public static object InterSystemsCacheConnectionOpen4000_Preprocess(object thisObject, ref bool bEndProcess) {
      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      if (!InterceptionIndirect._interSystemsCacheDbInitialized) {
        InterceptionIndirect._interSystemsCacheDbInitialized = true;
        try {
          InterceptionIndirect._interSystemsCacheConnectionPoolObj = thisObject.GetType().Assembly;
          DBCManager.increasePool(InterceptionIndirect._interSystemsCacheConnectionPoolObj, DatabaseProviderDef.INTERSYSTEMS_CACHE, InterSystemsCacheDbInitializeCountFunc, InterSystemsCacheDbGetCurrentCountFunc);
        }
        catch {
        }
      }
      return ProfileSQLImpl.connOpenStart(activeObject, thisObject) as PiDBMessage;
    }

    /// <summary>
    /// The context is the provider assembly, from which the pool manager type and its static count
    /// methods are taken.
    /// </summary>
    private static void InterSystemsCacheDbInitializeCountFunc(DBCObject dbcObject, object context) {
      Assembly asm = context as Assembly;
      if (asm == null) {
        return;
      }
      Type t = asm.GetType(_interSystemsCache_pool_typename);
      dbcObject.CustomMethodInfo[_interSystemsCache_idle_method_name] = t.GetMethod(_interSystemsCache_idle_method_name, BindingFlags.Static | BindingFlags.Public, (Binder)null, new Type[] { }, (ParameterModifier[])null);
      dbcObject.CustomMethodInfo[_interSystemsCache_busy_method_name] = t.GetMethod(_interSystemsCache_busy_method_name, BindingFlags.Static | BindingFlags.Public, (Binder)null, new Type[] { }, (ParameterModifier[])null);
    }

    /// <summary>
    /// Example: idle 4 and busy 6 give maxCount 10 and usedCount 6. A missing method or a failed
    /// call leaves both at 0, even when the idle count was already read.
    /// </summary>
    private static void InterSystemsCacheDbGetCurrentCountFunc(DBCObject dbcObject, object context, out int maxCount, out int usedCount) {
      maxCount = 0;
      usedCount = 0;
      try {
        MethodInfo miIdle;
        if (!dbcObject.CustomMethodInfo.TryGetValue(_interSystemsCache_idle_method_name, out miIdle)) {
          return;
        }
        int idle = (int)miIdle.Invoke(null, null);
        MethodInfo miBusy;
        if (!dbcObject.CustomMethodInfo.TryGetValue(_interSystemsCache_busy_method_name, out miBusy)) {
          return;
        }
        int busy = (int)miBusy.Invoke(null, null);

        maxCount = idle + busy;
        usedCount = busy;
      }
      catch {
      }
    }

    public static void InterSystemsCacheConnectionOpen4000_Postprocess(object thisObject, object context, object exception) {
      ProfileSQLImpl.connOpenEnd(context, exception as Exception, processInterSystemsCacheDbConnectionTopologyInfo);
    }

    /// <summary>
    /// Uses default port 1972. Only the "server" key gives the host, and the same two-bit early
    /// exit as the Ase parser stops the scan.
    /// </summary>
    private static void processInterSystemsCacheDbConnectionTopologyInfo(ActiveObject o, IDbConnection dbConnection) {
      try {
        OutgoingRemoteCallInfo info = o.GetDBConnectionEndpointInfo(dbConnection);
        string host = null;
        int port = 1972;
        if (info != null) {
          return;
        }

        string cs = dbConnection.ConnectionString;
        string[] css = cs.Split(';');
        int bHostHandled = 0;
        foreach (string keyvalue in css) {
          string[] kv = keyvalue.Split('=');
          if (kv.Length == 2) {
            string key = kv[0].Trim().ToLower();
            string val = kv[1].Trim();
            if (key == "server") {
              host = val;
              bHostHandled |= 0x1;
            }
            else if (key == "port") {
              int parsedPort;
              if (int.TryParse(val, out parsedPort)) {
                port = parsedPort;
              }
              bHostHandled |= 0x2;
            }
            if (bHostHandled == 0x3) {
              break;
            }
          }
        }

        IpPort serverIpPort = new IpPort(EnvironmentIndirect.MachineName, port);

        if (string.IsNullOrEmpty(host)) {
          // local connection
          info = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.INTERSYSTEMS_CACHE, serverIpPort);
          o.SetDBConnectionEndpointInfo(dbConnection, info);
        }
        else {
          serverIpPort.ipAddress = host;
          info = OutgoingRemoteCallInfo.createRemoteIpPortCapturingCall(RemoteCallTypeDef.INTERSYSTEMS_CACHE, serverIpPort);
          o.SetDBConnectionEndpointInfo(dbConnection, info);
        }
      } catch {
      }
    }

    /// <summary>
    /// Starts timing with DataProviderType.Unknown; the matching Postprocess ends it as
    /// ExecuteNonQuery and records no return value.
    /// </summary>
    public static object InterSystemsCacheExecuteNonQuery2000_Preprocess(object thisObject, ref bool bEndProcess) {
      ActiveObject activeObject = InterceptionIndirect.GetActiveObjectInstance.Invoke();
      return ProfileSQLImpl.queryStart(activeObject, DataProviderType.Unknown, thisObject);
    }

    public static void InterSystemsCacheExecuteNonQuery2000_Postprocess(object thisObject, object objContext, object exception, int returnValue) {
      ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteNonQuery, null);
    }

  }
}
