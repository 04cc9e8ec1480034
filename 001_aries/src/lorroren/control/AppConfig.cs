/*
 * Loads the agent's key=value configuration files and merges them into one effective set used by
 * the rest of the agent. A single instance holds a default object and four layers: server,
 * instance, local and merged. Each load parses a file into a fresh ConfValue, diffs it against the
 * stored layer over every default option key, and copies the changed keys into the merged layer,
 * where keys the local layer reports as set stay ahead of server and instance values.
 * refreshConfiguration drives the local load under the class lock, decides from the application
 * list whether this process is monitored, and may assign an instance id; that id then triggers
 * SetInstanceId to load the server and per-instance files. The install path, log directory and
 * environment flags come from static state captured once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using lorroren.rewriter;
using lorroren.runtime;
using lorroren.Base;
using lorroren.extension;
using System.Security;
using lorroren.lang;
using System.Threading;
using lorroren.runtime.tracer;
using lorroren.runtime.tracer.adapter;
using lorroren.command.handler;
using lorroren.net;
using System.Net;
using System.Collections;
using System.Web;
using System.Security.Principal;
using lorroren.runtime.tracer.callback;
using lorroren.@base;
using @base.extension;

namespace lorroren.control
{
    /// <summary>
    ///  Application config manager class
    ///  Loads and monitors the agent configuration files.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    public class AppConfig
    {
        internal ConfValue DefaultConfig
        {
            get { return _defaultConfig; }
        }
        internal ConfValue InstanceConfig
        {
            get { return _instanceConfig; }
        }
        internal ConfValue LocalConfig
        {
            get { return _localConfig; }
        }
        internal ConfValue MergedConfig
        {
            get { return _mergedConfig; }
        }

        /// <summary>
        /// refreshConfiguration holds this lock for its whole run, so other code taking it waits
        /// until a local reload has finished.
        /// </summary>
        internal static object LockClass
        {
            get { return AppConfig._lockClass; }
        }

        /// <summary>
        /// This becomes true once refreshConfiguration has applied a local file, and Reset turns it
        /// back to false.
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLocalConfigLoaded; }
        }
        
        public static string NetInstanceId
        {
            get { 
                 // The id is built lazily from the domain's friendly name and id. For example,
                 // name w3wp with id 2 gives "(w3wp, 2)".
                 if (string.IsNullOrEmpty(_netInstanceId))
                 {
                     AppDomain a = AppDomain.CurrentDomain;
                     _netInstanceId = "(" + a.FriendlyName + ", " + a.Id + ")";
                 }
                 return _netInstanceId; 
            }
        }

        private const string SERVER_CONF_POSTFIX = "server";

        /// <summary>
        /// The default and instance layers are readonly and so survive Reset. The server, local and
        /// merged layers are replaced there by new empty objects.
        /// </summary>
        readonly ConfValue _defaultConfig = new ConfValue(ConfFileType.None);
        ConfValue _serverConfig = new ConfValue(ConfFileType.Server);
        readonly ConfValue _instanceConfig = new ConfValue(ConfFileType.Instance);
        ConfValue _localConfig = new ConfValue(ConfFileType.Local);
        ConfValue _mergedConfig = new ConfValue(ConfFileType.Merged);
        static readonly object _lockClass = new object();
        static string _netInstanceId = "";

        /// <summary>
        /// Holds the tick count of the local file's last write time at the last accepted load. 0
        /// means nothing has been loaded yet, and 1 marks a load made in ignore-config-file mode
        /// with no file present.
        /// </summary>
        long _lastLocalWriteTimeUtc = 0;

        static readonly bool _isInstalledOnAzure;
        static readonly bool _isInstalledOnContainer;

        /// <summary>
        /// Clears the loaded flag and the write stamp, so the next refreshConfiguration reloads the
        /// local file even if it has not changed.
        /// </summary>
        public void Reset()
        {
            _isLocalConfigLoaded = false;
            _serverConfig = new ConfValue(ConfFileType.Server);
            _localConfig = new ConfValue(ConfFileType.Local);
            _mergedConfig = new ConfValue(ConfFileType.Merged);
            _lastLocalWriteTimeUtc = 0;
        }

        /// <summary>
        /// Returns false and does nothing when the id is unchanged. Assigning InstanceId first also
        /// recomputes AgentId. For -1, only the id, agent_name and logger are refreshed. Any other
        /// id, including 0, reloads the server file, then the per-instance file, the URL replacer
        /// and the IP filter in that order, so the filter refresh runs after both files have been
        /// applied.
        /// </summary>
        public static bool SetInstanceId(short id)
        {
            if (InstanceId == id)
                return false;

            InstanceId = id;
            agent_name = id.ToString();


            // This only logs a diagnostic; a domain id of -1 or 0 does not stop the switch.
            if (ConfValue.s_domain_id == -1 || ConfValue.s_domain_id == 0)
            {
                Logger.info("Diag", "domain_id == (-1 or 0)");
            }
            Logger.New(true);

            if (id != -1)
            {
                Instance.LoadServerConfigByAgent();
                Instance.LoadInstanceConfig(id);
                UrlReplacer.Refresh();
                Instance.IPFilterRefresh();
            }
            return true;
        }

        /// <summary>
        /// Parses the server file into a new object, diffs it into the server layer and merges the
        /// changes without overriding locally set keys. The split drops blank lines. An error while
        /// reading or parsing is swallowed and leaves the server layer unchanged.
        /// </summary>
        void LoadServerConfigByAgent()
        {
            ConfValue localConf = new ConfValue(ConfFileType.Server);
            String fileName = getConfigFileName(ConfFileType.Server, 0);
            try
            {
                String contents, agentFile;
                contents = ConfValue.ReadAgentConfFile(ConfFileType.Server, fileName, out agentFile);
                String[] lines = contents.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                ProcessAppConfig(ref localConf, lines);

                List<String> changes = ApplyConfigAndGetChanges(localConf, _serverConfig);
                ApplyToMergedConfigs(_serverConfig, changes, false);
            }
            catch
            {
                // no action
            }
        }

        /// <summary>
        /// Rebuilds the static filter from the current ip_filter value and logs the filter's text
        /// only when that text is non-empty.
        /// </summary>
        public void IPFilterRefresh()
        {
            _ipFilter = new IPFilter(ConfValue.s_ip_filter);
            var filter = _ipFilter.ToString();
            if (!string.IsNullOrEmpty(filter))
            {
                Logger.info(AgentLogCodeDef.Comp_Configuration, "[IPFilter] " + filter);
            }
        }

        /// <summary>
        /// For an agentId of 0 or less the file name is empty and ConfFileReadAllLines returns no
        /// lines, so the layer is built from environment overrides alone.
        /// </summary>
        void LoadInstanceConfig(int agentId)
        {
            ConfValue localConf = new ConfValue(ConfFileType.Instance);

            try
            {
                var fileName = getConfigFileName(ConfFileType.Instance, agentId); 
                var lines = ConfFileReadAllLines(fileName);
                ProcessAppConfig(ref localConf, lines);

                var changes = ApplyConfigAndGetChanges(localConf, _instanceConfig);
                ApplyToMergedConfigs(_instanceConfig, changes, false);

                // After merging, each of these three keys is forced to "true" in the merged layer
                // unless this load changed it in the instance layer. For example, a first load of
                // webrequest_trace=false is merged as false, but a later load of the same file
                // sees no change for that key and writes "true" again.
                if (!changes.Contains("dump_diagnostics_trace_output"))
                {
                    Merged.OverwriteValue("dump_diagnostics_trace_output", "true");
                }

                if (!changes.Contains("webrequest_trace"))
                {
                    Merged.OverwriteValue("webrequest_trace", "true");
                }

                if (!changes.Contains("aspcompat_trace"))
                {
                    Merged.OverwriteValue("aspcompat_trace", "true");
                }
            }
            catch
            {
                // no action
            }
        }

        internal static AppConfig Instance
        {
            get { return _instance; }
        }                      
        
        internal static ConfValue Merged
        {
            get { return _instance._mergedConfig; }
        }

        internal static ConfValue Server
        {
            get { return _instance._serverConfig; }
        }

        public static short AutoAssignedInstanceId
        {
            get { return _autoAssignedInstanceId; }
            set { _autoAssignedInstanceId = value; }
        }

        public static bool IgnoreConfigFile
        {
            get { return _ignoreConfigFile; }
            set { _ignoreConfigFile = value; }
        }

        public static short InstanceId
        {
            get { return _instanceId; }
            set { 
                _instanceId = value; 
				// Ids 0 and -1 are copied into AgentId unchanged; any other id is turned into an
				// object id through SystemOidFactory.
				if (_instanceId != 0 && _instanceId != -1)
                    _agent_id = lorroren.Base.SystemOidFactory.createInstanceOid(value).Oid;
				else
                    _agent_id = _instanceId;
            }
        }
        
        public static int AgentId
        {
            get { return _agent_id; }
        }

        public static String ServiceDumpDir
        {
            get 
            { 
                // A relative dump directory resolves under the install path. If creating it fails,
                // the error is only logged at debug level and the full path is still returned, so
                // callers must cope with a directory that does not exist.
                String dir = Path.Combine(AgentInstalledPath, ConfValue.s_service_dump_dir);
                string fullDir = Path.GetFullPath(dir);
                if(!Directory.Exists(dir))
                {
                    try
                    {
                        Directory.CreateDirectory(dir);
                    }
                    catch(Exception e)
                    {
                        Logger.debug(AgentLogCodeDef.Comp_Configuration, e.ToString(), true);
                    }
                }
                return fullDir; 
            }
        }

        public static string LorrorenConfig
        {
            get { return _lorrorenConfig; }
        }

        public static string LogDir
        {
            get { return _log_dir; }
        }

#region Properties on configuration 
        public static IPFilter IpFilter
        {
            get { return _ipFilter; }
        }
        #endregion

        static AppConfig()
        {
            // This runs once per domain under a FullTrust assert. If the application path is empty
            // it returns early, leaving the log directory, LorrorenConfig, time zone, encoding and
            // the Azure and container flags at their defaults. An exception stops it at that point
            // with the same kind of result.
            try
            {
                NamedPermissionSet permSet = new NamedPermissionSet("FullTrust");
                permSet.Assert();

                _clrVersion = System.Environment.Version.ToString();
                _operatingSystemName = System.Environment.OSVersion.VersionString;

                _agentInstalledPath = ApplicationConfiguration.ApplicationPath;
                if (string.IsNullOrEmpty(_agentInstalledPath)) return;
                _agentInstalledPath = _agentInstalledPath.NormalizePath();

                string log_dir = Path.Combine(_agentInstalledPath, "logs");
                log_dir = log_dir.NormalizePath();
                string disableLogFile = Path.Combine(log_dir, "disable.log");
                // The default log folder is adopted only when it contains no disable.log file.
                // Otherwise _log_dir stays empty unless RefreshLogDir sets it later.
                if (!File.Exists(disableLogFile))
                {
                    _log_dir = log_dir;
                }

                // The UTC offset is captured once at start, so a later daylight-saving change is
                // not reflected in TimeZone.
                _timeZone = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
                _systemEncoding = System.Text.Encoding.Default;

                _lorrorenConfig = EnvironmentIndirect.GetEnvironmentVariable("LORROREN_CONFIG") ?? "";
                _lorrorenConfig = _lorrorenConfig.NormalizePath();

                string armsAzure = EnvironmentIndirect.GetEnvironmentVariable("LORROREN_AZURE");
                _isInstalledOnAzure = armsAzure == "1";

                string netContainer = EnvironmentIndirect.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER");
                if (!string.IsNullOrEmpty(netContainer))
                {
                    // Only "true" or "false", in any case, will parse; any other value leaves the
                    // container flag false.
                    bool.TryParse(netContainer, out _isInstalledOnContainer);
                }
               
                Directory.CreateDirectory(_log_dir);
            }
            catch (Exception)
            {
                // no action needed
            }
        }

        /// <summary>
        /// The combined path is cached after the first call that finds a directory variable. Until
        /// then, each call re-reads the environment and returns "" while the directory is unset.
        /// </summary>
        public static string GetProfilerPath()
        {
            if (!String.IsNullOrEmpty(_comPath))
                return _comPath;

            string dir = EnvironmentIndirect.GetEnvironmentVariable("LORROREN_DLL_DIRPATH");
            string fileName = EnvironmentIndirect.GetEnvironmentVariable("LORROREN_DLL_FILENAME");
            if (String.IsNullOrEmpty(dir))
                return "";

            _comPath = Path.Combine(dir, fileName);
            return _comPath;
        }

        private AppConfig()
        {
            
        }

        public static Encoding SystemEncoding
        {
            get { return _systemEncoding; }
        }
        
        public static TimeSpan TimeZone
        {
            get { return _timeZone; }
        }
        
        public static string AgentInstalledPath
        {
            get { return _agentInstalledPath; }
        }

        public static string ClrVersion
        {
            get { return _clrVersion; }
        }

        public static string OperatingSystemName
        {
            get { return _operatingSystemName; }
        }

        /// <summary>
        /// Joins the non-null elements with commas and skips nulls. For example, {1, null, 3} gives
        /// "1,3", and an empty array gives "".
        /// </summary>
        public static string ArrayToOneString<T>(T[] values)
        {
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < values.Length; ++i)
            {
                T value = values[i];
                if(value != null)
                {
                    sb.Append(value.ToString());
                    sb.Append(",");
                }
            }
            return sb.ToString().TrimEnd(',');
        }

        /// <summary>
        /// All file names derive from LORROREN_CONFIG. If it is unset, every type returns "". For
        /// example, with "a.conf", Server gives "a.conf.server" and Instance 7 gives
        /// "a.conf.7.server". Instance ids of 0 or less give "".
        /// </summary>
        public static string getConfigFileName(ConfFileType confType, int agentId=0)
        {
            string lorrorenConfig = AppConfig.LorrorenConfig;
            if(!string.IsNullOrEmpty(lorrorenConfig))
            {
                if(confType == ConfFileType.Local)
                {
                    return lorrorenConfig.Trim();
                }
                else if(confType == ConfFileType.Server)
                {
                    return string.Format("{0}.{1}", lorrorenConfig, SERVER_CONF_POSTFIX);
                }
                else if(confType == ConfFileType.Instance)
                {
                    if (agentId > 0)
                    {
                        return string.Format("{0}.{1}.{2}", lorrorenConfig, agentId, SERVER_CONF_POSTFIX);
                    }
                    return string.Empty;
                }
            }
            return string.Empty;
        }
        
        /// <summary>
        /// The object is created during type initialization, so Instance, Merged and Server work
        /// from first access. The private constructor is called only here.
        /// </summary>
        static readonly AppConfig _instance = new AppConfig();
        static short _autoAssignedInstanceId = 0;
        static bool _ignoreConfigFile = false;
        bool _isLocalConfigLoaded;
        static short _instanceId = 0;
        static int _agent_id = 0;
        /// <summary>
        /// SetInstanceId replaces this with the new id's text.
        /// </summary>
        public static string agent_name = "0:0";
        static readonly string _clrVersion;
        static readonly string _operatingSystemName;
        static readonly string _agentInstalledPath;
        static TimeSpan _timeZone;
        static readonly Encoding _systemEncoding;
        static readonly string _lorrorenConfig = "";
        static string _log_dir = "";
        static IPFilter _ipFilter = new IPFilter();

        public static String LorrorenEventHandlerKernelObjectName = "http://www.lorroren_agent.com/EventHandler{0}";
        public static String LorrorenReloadAdapterKernelObjectName = "http://www.lorroren_agent.com/AdapterReload{0}";

        /// <summary>
        /// -1 means the default has not been captured yet; SetNetEnvironmentVariables records the
        /// real values on its first run.
        /// </summary>
        internal static int _defaultWorkerThreads = -1;
        internal static int _defaultCompletionPortThreads = -1;
        internal static int _defaultConnectionLimit = -1;

        static string _comPath = "";

        /// <summary>
        /// Reloads the local file only when its last write time differs from the stored stamp, and
        /// returns true only when a new local layer was applied. The stamp is stored before
        /// parsing. A file that then fails to load, or is rejected by CanMonitor, is therefore not
        /// tried again until it is written again.
        /// </summary>
        public bool refreshConfiguration()
        {
            lock (_lockClass)
            {
                string fileName = getConfigFileName(ConfFileType.Local);
                // In ignore-config-file mode an empty name is allowed. File.Exists then fails, and
                // the branch below loads once, with the stamp 1 blocking later repeats.
                if (!EnvironmentIndirect.IsIgnoreConfigFile && string.IsNullOrEmpty(fileName))
                    return false;

                try
                {
                    FileInfo lastWriteTimeCheckInfo = null;
                    bool isFileExist;
                    try
                    {
                        if (File.Exists(fileName))
                        {
                            lastWriteTimeCheckInfo = new FileInfo(fileName);
                            if (!lastWriteTimeCheckInfo.Exists)
                                return false;

                            isFileExist = lastWriteTimeCheckInfo.LastWriteTimeUtc.Ticks != _lastLocalWriteTimeUtc;
                        }
                        else
                        {
                            if (!EnvironmentIndirect.IsIgnoreConfigFile)
                                return false;

                            isFileExist = _lastLocalWriteTimeUtc == 0;
                        }

                        if (!isFileExist)
                            return false;

                        _lastLocalWriteTimeUtc = lastWriteTimeCheckInfo != null ? lastWriteTimeCheckInfo.LastWriteTimeUtc.Ticks : 1;
                    }
                    catch (Exception e)
                    {
                        Logger.info(AgentLogCodeDef.Comp_Configuration, "Exception on FileInfo: " + fileName + ", " + e.ToString());
                        return false;
                    }

                    String[] lines = ConfFileReadAllLines(fileName);
                    ConfValue localConf = new ConfValue(ConfFileType.Local);
                    ProcessAppConfig(ref localConf, lines);
                    // stop_on_exception is pushed to the native profiler before the monitor check,
                    // so it takes effect even when this process is then left unmonitored.
                    ProfilerInterop.SetNativeConfValue(AgentConfigIgnoreDef.stop_on_exception,
                                                       localConf.GetValue(AgentConfigIgnoreDef.stop_on_exception) as string ??
                                                       "");

                    // Apply Log directory before load
                    string logDir = localConf.GetValue("log_dir") as string ?? "";
                    // The log directory is applied before the monitor check too, so a configured
                    // directory is set even when monitoring is refused.
                    RefreshLogDir(logDir);

                    if (!CanMonitor(localConf))
                    {
                        // An unmonitored process gets a retry interval of 30000 on NetManager and
                        // keeps its previous local layer.
                        NetManager.Instance.RetryConnectionTimeInterval = 30000;
                        return false;
                    }

                    string dbgCommand = localConf.GetText("debugCommand");
                    if (!string.IsNullOrEmpty(dbgCommand))
                        ProcessDebugCommand(dbgCommand);

                    SetNetEnvironmentVariables(localConf);

                    // The server file is read here only to look for a saved auto-assigned id. It
                    // is not merged into the server layer by this method, and any failure is
                    // ignored.
                    ConfValue serverConf = new ConfValue(ConfFileType.Server);
                    try
                    {
                        // try loading server.conf
                        string serverConfigFile = getConfigFileName(ConfFileType.Server, 0);
                        if (!EnvironmentIndirect.IsIgnoreConfigFile && File.Exists(serverConfigFile))
                        {
                            lines = ConfFileReadAllLines(serverConfigFile);
                            ProcessAppConfig(ref serverConf, lines);
                        }

                        AppConfig.CanMonitorByAutoAssigned(localConf, serverConf);
                    }
                    catch { }

                    Logger.info(AgentLogCodeDef.Comp_Configuration, "Loaded: " + fileName);
                    // Changes are computed against the stored local layer and then merged with
                    // override on, so keys from this file replace values that came from the server
                    // or instance files.
                    List<string> changed = ApplyConfigAndGetChanges(localConf, _localConfig);
                    _isLocalConfigLoaded = true;
                    ApplyToMergedConfigs(_localConfig, changed, true);
                    if (changed.Contains("log_rotation"))
                    {
                        Logger.New(true);
                        Logger.info("log_rotation changed: " + ConfValue.s_log_rotation);
                    }

                    // After every successful load, NeedToReconnect is queued on
                    // ScheduleEventHandler to compare the live connection with the current
                    // settings.
                    ScheduleEventHandler.Instance.addEvent(NeedToReconnect);

                    return true;
                }
                catch (Exception e)
                {
                    Logger.debug(AgentLogCodeDef.CannotLoadConf, fileName + " - " + e.ToString(), true);
                }
                
                return false;
            }
        }

        /// <summary>
        /// The first run records the original pool minimums and connection limit, so removing a
        /// setting later restores them. For example, with original minimums 8/8,
        /// set_min_worker_threads=50 gives SetMinThreads(50, 8), and deleting the key gives (8, 8)
        /// again. Values of 0 or less count as unset, and a captured connection limit of 0 is not
        /// written back.
        /// </summary>
        void SetNetEnvironmentVariables(ConfValue localConf)
        {
            try
            {
                Int32 workerMin, ioMin;
                ThreadPool.GetMinThreads(out workerMin, out ioMin);
                if (_defaultWorkerThreads == -1) _defaultWorkerThreads = workerMin;
                if (_defaultCompletionPortThreads == -1) _defaultCompletionPortThreads = ioMin;

                Int32 workerConfig = localConf.GetTextAsInt("set_min_worker_threads");
                Int32 ioConfig = localConf.GetTextAsInt("set_min_iocp_threads");

                workerMin = workerConfig > 0 ? workerConfig : _defaultWorkerThreads;
                ioMin = ioConfig > 0 ? ioConfig : _defaultCompletionPortThreads;

                ThreadPool.SetMinThreads(workerMin, ioMin);

                if (_defaultConnectionLimit == -1) _defaultConnectionLimit = ServicePointManager.DefaultConnectionLimit;

                Int32 connectionLimit = localConf.GetTextAsInt("set_service_point_manager");
                if (connectionLimit > 0)
                {
                    ServicePointManager.DefaultConnectionLimit = connectionLimit;
                }
                else if (_defaultConnectionLimit != 0)
                {
                    ServicePointManager.DefaultConnectionLimit = _defaultConnectionLimit;
                }
            }
            catch {
                // no action for exception
            }
        }

        /// <summary>
        /// A relative value is placed under the logs folder of the install path, so "app1" becomes
        /// &lt;install&gt;/logs/app1. Path.Combine keeps a rooted second path, so an absolute value
        /// is used as it is. An empty value keeps the current directory, and a failed create leaves
        /// _log_dir unchanged.
        /// </summary>
        void RefreshLogDir(string logDir)
        {
            if (string.IsNullOrEmpty(logDir)) return; // not specified

            string logRoot = Path.Combine(_agentInstalledPath, "logs");
            string workDir = Path.GetFullPath(Path.Combine(logRoot, logDir));

            try
            {
                if (!Directory.Exists(workDir))
                    Directory.CreateDirectory(workDir);

                _log_dir = workDir;

                Logger.New(true);
            }
            catch
            {
                // no action for exception
            }
        }


        /// <summary>
        /// Copies each changed key's value from the source layer into the merged layer. Without
        /// override, keys that the local layer reports as changed are skipped, which keeps local
        /// values ahead of server and instance values. Only a local apply refreshes
        /// ResourceHistory.
        /// </summary>
        void ApplyToMergedConfigs(ConfValue sourceConfig, List<string> changes, bool overrideLocalConfig)
        {
            ConfValue merged = GetConfig(ConfFileType.Merged);
            foreach (string change in changes)
            {
                if (overrideLocalConfig || !SetByLocalConfig(change))
                {
                    object value = sourceConfig.GetValue(change);
                    merged.SetValueAsObject(change, value);
                }
            }

            if (overrideLocalConfig)
            {
                ResourceHistory.ApplyNewConfiguration();
            }

            sourceConfig.CopyExtensionConfigs(merged);
        }

        /// <summary>
        /// Walks every key in the default option table and writes into target each source value
        /// that IsSameConfigValue reports as different. The changed keys are returned in table
        /// order. Keys outside the default table are not compared here and reach target only
        /// through CopyExtensionConfigs.
        /// </summary>
        List<string> ApplyConfigAndGetChanges(ConfValue source, ConfValue target)
        {
            IEnumerator totalOption = ConfValue.TotalDefaultOptions.keys();
            List<string> changedList = new List<string>();
            while (totalOption.MoveNext())
            {
                string key = totalOption.Current as string;
                if (key != null)
                {
                    object value = source.GetValue(key);
                    object oldValue = target.GetValue(key);
                    if (!ConfValue.IsSameConfigValue(value, oldValue))
                    {
                        target.SetValueAsObject(key, value);
                        changedList.Add(key);
                    }
                }
            }

            source.CopyExtensionConfigs(target);
            return changedList;
        }

        /// <summary>
        /// Reads the wanted host, port, domain id, encryption flag and instance id, and compares
        /// them with the live socket and session. A session domain id of -1 counts as a match for
        /// any configured value. On any difference, the cipher is disposed when encryption is now
        /// off, and the socket is closed; closing the socket is the only connection step taken
        /// here.
        /// </summary>
        static void NeedToReconnect()
        {
            int newPort = ConfValue.s_server_port;
            string newHost = ConfValue.s_server_address;
            int newDomainId = ConfValue.s_domain_id;
            bool newSecure = ConfValue.s_enable_network_encrypt;
            int newInstId = ConfValue.s_inst_id;

            // With no NetManager or no socket there is nothing to compare, so the check is
            // skipped.
            if (NetManager.Instance == null || NetManager.SocketClient == null)
                return;

            int currentPort = NetManager.SocketClient.Port;
            string currentHost = NetManager.SocketClient.Host;
            int currentServerDomainId = NetManager.Instance.CurrentSessionDomainId;
            bool currentSecure = NetManager.IsSecuredNetwork;
            int currentInstId = AppConfig.InstanceId;

            if (newPort == currentPort && newHost == currentHost
                && (newDomainId == currentServerDomainId || currentServerDomainId == -1)
                && newSecure == currentSecure
                && newInstId == currentInstId)
            {
                // no changes for server-connection
                return;
            }

            Logger.info(AgentLogCodeDef.DebugInfo, string.Format("Host:Port:DomainId:SecureNet changed from {0}:{1}:{2}:{3} to {4}:{5}:{6}:{7}", currentHost, currentPort, currentServerDomainId, currentSecure,
                    newHost, newPort, newDomainId, newSecure));
            if (!newSecure)
                NetManager.Instance.DisposeCipher();

            // try new connection
            NetManager.SocketClient.Close();
        }

        public static void RetrieveLocalConfig(StreamTMAP map)
        {
            if (AppConfig.Instance != null && AppConfig.Instance.LocalConfig != null)
                Instance.LocalConfig.WriteLocalAdvancedSettings(map);
        }

        public static void RetrieveMergeConfig(StreamTMAP map)
        {
            if (AppConfig.Instance != null && AppConfig.Instance.MergedConfig != null)
                Instance.MergedConfig.WriteSettings(map);
        }

        /// <summary>
        /// A key that the local file sets is refused, so a server-side change cannot override it.
        /// Only when the merged layer accepts the value is it also copied into the instance layer
        /// and a delayed save scheduled through addDelayEvent.
        /// </summary>
        public static bool MergeInstanceConfig(string key, TYPE type)
        {
            if(SetByLocalConfig(key))
                return false;
 
            bool result = Instance.MergedConfig.SetValueAsTYPE(key, type);
            if (result)
            {
                Instance.InstanceConfig.SetValueAsTYPE(key, type);
                ScheduleEventHandler.Instance.addDelayEvent(SaveInstanceConfFile, 5);
            }
            return result;
        }

        private static void SaveInstanceConfFile()
        {
            // The save goes to the file named for the current InstanceId; for an id of 0 or less,
            // getConfigFileName gives an empty name.
            ConfValue ic = AppConfig.Instance.InstanceConfig;
            bool writeOccurred;
            ic.Save(getConfigFileName(ConfFileType.Instance, AppConfig.InstanceId), out writeOccurred);
        }

        static bool SetByLocalConfig(string key)
        {
            // With no instance or no local layer, no key counts as locally set; otherwise the
            // local layer's HasChanged decides.
            if (AppConfig.Instance == null || AppConfig.Instance.LocalConfig == null)
                return false;

            return AppConfig.Instance.LocalConfig.HasChanged(key);
        }

        void ProcessDebugCommand(string dbgCommand)
        {
            switch (dbgCommand)
            {
                case "enable_jit":
                    ProfilerInterop.EnableDetour(true);
                    break;

                case "disable_jit":
                    ProfilerInterop.EnableDetour(false);
                    break;
            }
        }

        public static string[] ConfFileReadAllLines(string fileName)
        {
            List<String> lstContents = new List<string>();

            if (File.Exists(fileName))
            {
                // The file is opened with FileShare.ReadWrite so it can be read while another
                // process holds it open for writing. A missing file, including an empty name,
                // yields an empty array rather than an error.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        while (!sr.EndOfStream)
                        {
                            lstContents.Add(sr.ReadLine());
                        }
                    }
                }
            }
            return lstContents.ToArray();
        }

        public static void ConfFileWriteAllText(string fileName, string contents, Encoding encode)
        {
            File.WriteAllText(fileName, contents, encode);
        }

        // Set InstanceID if Automatic Mode is enabled.
        internal static void CanMonitorByAutoAssigned(ConfValue localConfig, ConfValue serverConfig)
        {
            //1. generate agent id from auto-assigned-table and check for workaround, set as agent id if found
            string currentDomainName = null;
            // The application id from HttpRuntime is used as the name, and the domain's friendly
            // name is used when that id is null or empty.
            currentDomainName = HttpRuntime.AppDomainAppId;
            string name = AppDomain.CurrentDomain.FriendlyName;
            if (!string.IsNullOrEmpty(currentDomainName))
                name = currentDomainName;

            // An inst_id that is already fixed, meaning anything but -1, ends the lookup, so a
            // configured id is never replaced by a saved one.
            if (localConfig.Inst_ID != -1)
                return;

            // read previous assigned agent-id from remote server, to use in temporary-agent.
            if (EnvironmentIndirect.GetEnvironmentVariable("IgnoreAgentConfigFile") != "1") 
            {
                // When no saved entry matches, execution falls through to SetInstanceId(-1), which
                // only updates the id and the logger and loads no files.
                if (serverConfig.auto_assigned_id != null)
                {
                    foreach (string value in serverConfig.auto_assigned_id)
                    {
                        // Saved entries have exactly three comma-separated fields, with the name
                        // first and compared case-sensitively. For example, "MyApp,12,x" for name
                        // MyApp sets inst_id 12 with a pool of 1, then switches to id 12.
                        string[] fields = value.Split(',');
                        if (fields.Length == 3 && fields[0] == name)
                        {
                            short savedId = -1;
                            if (short.TryParse(fields[1], out savedId))
                            {
                                localConfig.OverwriteValue("inst_id", savedId.ToString());
                                localConfig.OverwriteValue("inst_id_pool", "1"); // single domain
                                SetInstanceId(savedId);
                            }
                            Logger.info("Diag", "Reuse instance ID from saved id");
                            return;
                        }
                    }
                }
            }

            // add per-domain instance
            SetInstanceId(-1);
        }

        public static Boolean IsNetCoreApplication
        {
            get
            {
                // The value is read from LORROREN_NETCORE once and cached, so later changes to the
                // variable are not seen.
                if (!_isNetCoreApplication.HasValue)
                {
                    _isNetCoreApplication = EnvironmentIndirect.GetEnvironmentVariable("LORROREN_NETCORE") == "1";
                }
                return _isNetCoreApplication.Value;
            }
        }

        public static bool IsWebApplication
        {
            get
            {
                // A web process is recognised only by the IIS worker or IIS Express process name,
                // ignoring case.
                return InterceptionIndirect.ProcessName.Equals("w3wp", StringComparison.OrdinalIgnoreCase) ||
                        InterceptionIndirect.ProcessName.Equals("iisexpress", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Decides whether this process is monitored, and for a matching webApp entry may rewrite
        /// inst_id, inst_id_pool and inst_name in localConfig. The exclude list is checked first
        /// and wins over every other rule, with names compared ignoring case.
        /// </summary>
        internal static bool CanMonitor(ConfValue localConfig)
        {
            bool autoSelect = localConfig.appList_autoSelect;
            String[] webApp = localConfig.appList_webApp ?? EnvironmentIndirect.EmptyStringArray;

            String[] phaseOneWebApp = localConfig.appList_webApp ?? EnvironmentIndirect.EmptyStringArray;
            String[] phaseOneExcludeWebApp = localConfig.appList_exclude_webApp ?? EnvironmentIndirect.EmptyStringArray;
            string currentDomainName = "";
            currentDomainName = HttpRuntime.AppDomainAppId;
            string name = AppDomain.CurrentDomain.FriendlyName;
            if (!string.IsNullOrEmpty(currentDomainName))
                name = currentDomainName;

            // phase-1
            foreach (String egName in phaseOneExcludeWebApp)
            {
                if (egName.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.info("COM003", "exclude_webApp: " + egName);
                    return false;
                }
            }

            // auto-select
            if (autoSelect)
            {

                // In auto-select mode, a web process without an ASP.NET application id must appear
                // in the include list. Every other process is accepted, and the result of
                // SetupPoolsInstanceId is ignored; that call only adjusts the ids.
                if (IsWebApplication)
                {
                    if (string.IsNullOrEmpty(currentDomainName) && !ContainsAppDomainNameInIncludeList(phaseOneWebApp, name))
                    {
                        return false;
                    }

                    SetupPoolsInstanceId(localConfig, name);
                }
                // All console applications are monitored in AUTO_SELECT MODE
                return true;
            }

            // A .NET Core process with exactly one webApp entry is monitored without comparing
            // that entry with its name.
            if (IsNetCoreApplication && webApp.Length == 1)
            {
                return true;
            }

            // Otherwise a non-empty webApp list needs a matching entry, and an empty list means
            // the process is not monitored.
            if (webApp.Length > 0)
            {
                // monitor only on "webApp" application
                if (string.IsNullOrEmpty(name))
                {
                    return false;
                }

                return SetupPoolsInstanceId(localConfig, name);
            }
            return false; //do not monitor
        }

        /// <summary>
        /// Returns false for a null or empty list or name. Only entries with exactly three fields
        /// are considered, and they are compared on the first field, ignoring case.
        /// </summary>
        private static bool ContainsAppDomainNameInIncludeList(String[] includeList, string currentDomainName)
        {
            if (includeList == null || includeList.Length == 0 || string.IsNullOrEmpty(currentDomainName))
            {
                return false;
            }

            foreach (String appName in includeList)
            {
                string[] sp = appName.Split(',');
                if (sp.Length == 3)
                {
                    if (sp[0].Equals(currentDomainName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Entries with fewer than three fields match on the name alone and leave the ids
        /// untouched. Entries with numeric second and third fields set inst_id to the minimum,
        /// inst_id_pool to max - min + 1 and inst_name to the optional fourth field;
        /// "App,100,120,PoolA" gives 100, 21 and PoolA. Entries with non-numeric bounds are
        /// skipped, and the first match returns true.
        /// </summary>
        internal static bool SetupPoolsInstanceId(ConfValue localConfig, string currentDomainName)
        {
            if (localConfig.appList_webApp != null)
            {
                foreach (String appName in localConfig.appList_webApp)
                {
                    string[] sp = appName.Split(','); // e.g.SampleDb.aspx,100,120,PoolName
                    if (sp.Length == 0)
                        continue;
                    if (sp.Length < 3)
                    {
                        if (sp[0].Equals(currentDomainName, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                    else
                    {
                        string processName = sp[0];
                        string min = sp[1];
                        string max = sp[2];
                        int nMin, nMax;
                        if (int.TryParse(min, out nMin) && int.TryParse(max, out nMax))
                        {
                            string poolName = "";
                            if (sp.Length > 3)
                            {
                                string poolNameString = sp[3];
                                if (!string.IsNullOrEmpty(poolNameString))
                                    poolName = poolNameString;
                            }

                            if (processName.Equals(currentDomainName, StringComparison.OrdinalIgnoreCase))
                            {
                                localConfig.OverwriteValue("inst_id", nMin.ToString());
                                localConfig.OverwriteValue("inst_id_pool", (nMax - nMin + 1).ToString());
                                localConfig.OverwriteValue("inst_name", poolName);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The Instance and None kinds return null; the code here asks only for Merged.
        /// </summary>
        internal ConfValue GetConfig(ConfFileType confType)
        {
            switch (confType)
            {
                case ConfFileType.Local:
                    return _localConfig;
                case ConfFileType.Server:
                    return _serverConfig;
                case ConfFileType.Merged:
                    return _mergedConfig;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a new layer of the same kind from the lines; the incoming object supplies only
        /// its Kind. Each line is trimmed, cut at the first '#', and split at the first '=', so "a
        /// = b=c # note" gives key a and value "b=c". Lines without '=' are logged and skipped, and
        /// a later line for a key is written after an earlier one.
        /// </summary>
        private void ProcessAppConfig(ref ConfValue config, string[] lines)
        {
            ConfValue tempConfig = new ConfValue(config.Kind);

            foreach (string rawLine in lines)
            {
                string line = rawLine.Trim();
                var lIndex = line.IndexOf('#');
                if (lIndex != -1)
                    line = line.Substring(0, lIndex);

                if (!string.IsNullOrEmpty(line))
                {
                    int splitIndex = line.IndexOf("=");
                    if (splitIndex == -1)
                    {
                        Logger.info(AgentLogCodeDef.Comp_Configuration, "INVALID SET Conf-key: " + line);
                        continue;
                    }

                    string key = line.Substring(0, splitIndex).Trim();
                    string value = line.Substring(splitIndex + 1).Trim();
                    if (!key.IsNullOrTrimmedEmpty())
                        tempConfig.OverwriteValue(key, value);
                }
            }

            if (_isInstalledOnAzure)
            {
                var azureApp = true;
                var azureSiteName = EnvironmentIndirect.GetEnvironmentVariable("WEBSITE_IIS_SITE_NAME");
                if (!string.IsNullOrEmpty(azureSiteName))
                {
                    azureApp = azureSiteName.IndexOf("~") == -1;
                }
            }

            SetFromEnvironmentVariable(tempConfig);
            // Environment overrides are applied after the file lines. The finished object then
            // replaces the caller's reference in one exchange, so that variable only ever points
            // at a complete layer.
            Interlocked.Exchange(ref config, tempConfig);
        }

        private void SetFromEnvironmentVariable(ConfValue conf)
        {
            // EnvOptionSet maps an environment variable name to a config key, and each non-empty
            // variable overrides the value from the file.
            foreach (string key in ConfValue.EnvOptionSet.Keys)
            {
                string value = EnvironmentIndirect.GetEnvironmentVariable(key);
                if (!string.IsNullOrEmpty(value))
                {
                    conf.OverwriteValue(ConfValue.EnvOptionSet[key], value);
                }
            }

            // A positive inst_id that has no pool from the file or from LORROREN_INST_ID_POOL gets
            // a pool of 1.
            if (conf.Inst_ID > 0)
            {
                string ip = EnvironmentIndirect.GetEnvironmentVariable("LORROREN_INST_ID_POOL");
                if (string.IsNullOrEmpty(ip) && conf.InstanceIdPool <= 0)
                {
                    conf.OverwriteValue("inst_id_pool", "1");
                }
            }
        }

        private static bool? _isNetCoreApplication = null;
    }
}
