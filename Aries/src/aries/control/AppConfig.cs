/*
 * Loads the agent's settings in layers and combines them into one merged configuration that the
 * rest of the agent reads. refreshConfiguration runs under a shared lock and rereads the local
 * file only when its write time changes. It decides through CanMonitor whether this process is
 * monitored and applies environment overrides, thread-pool and connection limits. It then copies
 * the local values that changed into the merged layer. SetInstanceId loads the server and instance
 * files, whose values reach the merged layer only for keys the local file has not set.
 * NeedToReconnect then compares the new connection settings with the live socket and closes it
 * when they differ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using aries.@extension;
using aries.Base;
using aries.runtime.tracer.adapter;

namespace aries.control
{
    public class AppConfig
    {
        private const string SERVER_CONF_POSTFIX = "server";

        /// <summary>
        /// There are five layers. Each one-file layer is diffed against the newly parsed copy, and
        /// only the keys that changed are pushed into _mergedConfig.
        /// </summary>
        private readonly ConfValue _defaultConfig = new ConfValue(ConfFileType.None);
        private ConfValue _serverConfig = new ConfValue(ConfFileType.Server);
        private readonly ConfValue _instanceConfig = new ConfValue(ConfFileType.Instance);
        private ConfValue _localConfig = new ConfValue(ConfFileType.Local);
        private ConfValue _mergedConfig = new ConfValue(ConfFileType.Merged);

        /// <summary>
        /// This is held for the whole of refreshConfiguration, so two refreshes never parse and
        /// apply at the same time.
        /// </summary>
        private static readonly object _lockClass = new object();
        /// <summary>
        /// Holds the ticks of the local file's last write time that was loaded. 0 means nothing has
        /// been loaded yet. 1 is stored when no file exists and IgnoreConfigFile mode is on, so
        /// that mode loads only once.
        /// </summary>
        private long _lastLocalWriteTimeUtc = 0;

        private static bool _isInstalledOnAzure;
        private static bool _isInstalledOnContainer;
        private static string _netInstanceId = "";
        
        /// <summary>
        /// Built on first read as "(FriendlyName, Id)" of the current AppDomain, for example
        /// "(app.exe, 1)", then reused.
        /// </summary>
        public static string NetInstanceId
        {
            get
            {
                if (string.IsNullOrEmpty(_netInstanceId))
                {
                    var domain = AppDomain.CurrentDomain;
                    _netInstanceId = string.Format("({0}, {1})", domain.FriendlyName, domain.Id);
                }
                return _netInstanceId;
            }
        }

        // singleton
        private static readonly AppConfig _instance = new AppConfig();
        /// <summary>
        /// Becomes true in refreshConfiguration just before local changes are merged. It is exposed
        /// as IsLoaded.
        /// </summary>
        private bool _isLocalConfigLoaded = false;

        private AppConfig()
        {
        }

        /// <summary>
        /// Drops the server, local and merged layers and clears the write time. The next
        /// refreshConfiguration therefore rereads the local file even if it is unchanged. The
        /// default and instance layers are kept.
        /// </summary>
        public void Reset()
        {
            this._isLocalConfigLoaded = false;
            _serverConfig = new ConfValue(ConfFileType.Server);
            _localConfig = new ConfValue(ConfFileType.Local);
            _mergedConfig = new ConfValue(ConfFileType.Merged);
            _lastLocalWriteTimeUtc = 0;
        }

        internal static AppConfig Instance { get { return _instance; } }
        internal ConfValue DefaultConfig { get { return _defaultConfig; } }
        internal ConfValue InstanceConfig { get { return _instanceConfig; } }
        internal ConfValue LocalConfig { get { return _localConfig; } }
        internal ConfValue MergedConfig { get { return _mergedConfig; } }
        internal static ConfValue Merged { get { return _instance._mergedConfig; } }
        internal static ConfValue Server { get { return _instance._serverConfig; } }
        internal static object LockClass { get { return _lockClass; } }
        public bool IsLoaded { get { return _isLocalConfigLoaded; } }
        public static short AutoAssignedInstanceId { get { return _autoAssignedInstanceId; } set { _autoAssignedInstanceId = value; } }
        private static short _autoAssignedInstanceId = 0;
        public static bool IgnoreConfigFile { get { return _ignoreConfigFile; } set { _ignoreConfigFile = value; } }
        private static bool _ignoreConfigFile = false;

        /// <summary>
        /// Returns false, doing nothing, when the id is already current. Otherwise it stores the
        /// id, recreates the logger and, unless the id is -1, loads the server and instance files.
        /// It also refreshes URL replacement and the IP filter, which depend on merged values.
        /// </summary>
        public static bool SetInstanceId(short id)
        {
            if (InstanceId == id)
            {
                return false;
            }

            // Setting InstanceId also recomputes AgentId through the property setter.
            InstanceId = id;
            agent_name = id.ToString();

            if (ConfValue.s_domain_id == -1 || ConfValue.s_domain_id == 0)
            {
                Logger.info("Diag", "domain_id == (-1 or 0)", false);
            }

            // The logger is recreated so its output reflects the new instance id.
            Logger.New(true);

            // -1 means no id was found by CanMonitorByAutoAssigned. In that case no server or
            // instance file is loaded.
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
        /// Parses the "&lt;ARIES_CONFIG&gt;.server" file and applies its changed keys to the merged
        /// layer, skipping keys set locally. Any read or parse failure is swallowed and leaves the
        /// previous server layer in place.
        /// </summary>
        private void LoadServerConfigByAgent()
        {
            ConfValue tempServerConfig = new ConfValue(ConfFileType.Server);

            string aryConfFileName = getConfigFileName(ConfFileType.Server, 0);

            try
            {
                string strConfigContentsAgent = ConfValue.ReadAgentConfFile(ConfFileType.Server, aryConfFileName, out _);

                string[] configlines = strConfigContentsAgent.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                ProcessAppConfig(ref tempServerConfig, configlines);
                System.Collections.Generic.List<string> changes = ApplyConfigAndGetChanges(tempServerConfig, this._serverConfig);
                ApplyToMergedConfigs(this._serverConfig, changes, false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds the filter from the current s_ip_filter value. It logs the filter only when its
        /// text form is non-empty.
        /// </summary>
        public void IPFilterRefresh()
        {
            _ipFilter = new aries.@extension.IPFilter(ConfValue.s_ip_filter);
            var display = _ipFilter.ToString();
            if (!string.IsNullOrEmpty(display))
            {
                Logger.info("COM003", $"[IPFilter] {display}", false);
            }
        }

        /// <summary>
        /// Reads "&lt;ARIES_CONFIG&gt;.&lt;agentId&gt;.server". For an agentId of 0 or less the
        /// file name is empty, so ConfFileReadAllLines yields no lines and only environment
        /// overrides apply.
        /// </summary>
        private void LoadInstanceConfig(int agentId)
        {
            ConfValue tempInstanceConfig = new ConfValue(ConfFileType.Instance);

            try
            {
                string configFile = getConfigFileName(ConfFileType.Instance, agentId);
                string[] configlines = ConfFileReadAllLines(configFile);

                ProcessAppConfig(ref tempInstanceConfig, configlines);
                System.Collections.Generic.List<string> changes = ApplyConfigAndGetChanges(tempInstanceConfig, this._instanceConfig);
                ApplyToMergedConfigs(this._instanceConfig, changes, false);

                // default to true
                if (!changes.Contains("dump_diagnostics_trace_output"))
                {
                    // changes lists only the keys whose value differs from the previous instance
                    // load. A key whose value stayed the same is therefore also reset to "true" in
                    // the merged layer.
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
            }
        }

    /// <summary>
    /// This is the logs folder under the install path, or the value set by RefreshLogDir. It stays
    /// empty when logs/disable.log existed at startup.
    /// </summary>
    public static string LogDir
    {
        get
        {
            return _log_dir;
        }
    }

    /// <summary>
    /// For any id other than 0 or -1, AgentId is derived through createInstanceOid. For 0 and -1,
    /// AgentId equals the id itself.
    /// </summary>
    public static short InstanceId
        {
            get { return _instanceId; }
            set
            {
                _instanceId = value;

                if (_instanceId != 0 && _instanceId != -1)
                {
                    _agent_id = Base.SystemOidFactory.createInstanceOid(value).Oid;
                }
                else
                {
                    _agent_id = _instanceId;
                }
            }
        }

        private static short _instanceId = 0;

        /// <summary>
        /// AgentId
        /// </summary>
        public static int AgentId
        {
            get { return _agent_id; }
        }

        private static int _agent_id = 0;

        /// <summary>
        /// SetInstanceId overwrites this with the id's decimal text, for example "5".
        /// </summary>
        public static string agent_name = "0:0";

    /// <summary>
    /// Resolves s_service_dump_dir against the install path, which is ignored when the setting is
    /// an absolute path. It creates the folder on demand, logs a creation failure at debug level
    /// and still returns the full path.
    /// </summary>
    public static string ServiceDumpDir
    {
        get
        {
            var dir = Path.Combine(AgentInstalledPath, ConfValue.s_service_dump_dir);
            var fullPath = Path.GetFullPath(dir);
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception e)
                {
                    Logger.debug("COM003", e.ToString(), true);
                }
            }

            return fullPath;
        }
    }

        public static string AgentInstalledPath { get { return _agentInstalledPath; } }
        private static readonly string _clrVersion, _operatingSystemName;
        private static readonly string _agentInstalledPath;

        public static string ClrVersion { get { return _clrVersion; } }
        public static string OperatingSystemName { get { return _operatingSystemName; } }
        private static System.TimeSpan _timeZone;
        private static readonly System.Text.Encoding _systemEncoding;

        /// <summary>
        /// Captures the runtime version, OS name and install path once per process. When the
        /// install path is empty, it returns early and leaves every later field at its default: no
        /// log folder, no time zone, no encoding, and an empty ARIES_CONFIG, so getConfigFileName
        /// yields empty names. Any exception is written through LogImpl rather than rethrown.
        /// </summary>
        static AppConfig()
        {
            try
            {
                _clrVersion = Environment.Version.ToString();
                _operatingSystemName = Environment.OSVersion.VersionString;
                _agentInstalledPath = ApplicationConfiguration.ApplicationPath;

                if (string.IsNullOrEmpty(_agentInstalledPath))
                {
                    // 期待した値を取れていない
                    return;
                }

                _agentInstalledPath = _agentInstalledPath.NormalizePath();
                var dir = System.IO.Path.Combine(_agentInstalledPath, "logs");
                dir = dir.NormalizePath();

                var disableLogFile = System.IO.Path.Combine(dir, "disable.log");
                // Logging to file is switched off by placing a disable.log file in the logs
                // folder. Its presence keeps _log_dir empty.
                if (!System.IO.File.Exists(disableLogFile))
                {
                    _log_dir = dir;
                }
                _timeZone = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
                _systemEncoding = System.Text.Encoding.Default;

                // ARIES_CONFIG names the local config file. The server and instance file names are
                // derived from it by getConfigFileName.
                _ariesConfig = EnvironmentIndirect.GetEnvironmentVariable("ARIES_CONFIG") ?? "";
                _ariesConfig = _ariesConfig.NormalizePath();

                var onAzure = EnvironmentIndirect.GetEnvironmentVariable("ARIES_AZURE");
                _isInstalledOnAzure = onAzure == "1";
            
                var onContainer = EnvironmentIndirect.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER");
                if (!string.IsNullOrEmpty(onContainer))
                {
                    // The value must parse as a bool, such as "true". Text like "1" fails
                    // TryParse, and the flag ends up false.
                    bool.TryParse(onContainer, out _isInstalledOnContainer);
                }

                Directory.CreateDirectory(_log_dir);
            }
            catch (Exception ex)
            {
                LogImpl.TraceOutput(ex.ToString());
            }
        }


        /// <summary>
        /// Derives names from ARIES_CONFIG. For example, with "a.conf", Local gives "a.conf",
        /// Server gives "a.conf.server", and Instance with id 7 gives "a.conf.7.server". Instance
        /// with an id of 0 or less, any other type, and an unset ARIES_CONFIG all give an empty
        /// string.
        /// </summary>
        public static string getConfigFileName(ConfFileType confType, int agentId = 0)
        {
            string aryConfigFile = _ariesConfig;

            if (!string.IsNullOrEmpty(aryConfigFile))
            {
                if (confType == ConfFileType.Local)
                {
                    return aryConfigFile.Trim();
                }
                else if (confType == ConfFileType.Server)
                {
                    return string.Format("{0}.{1}", aryConfigFile, SERVER_CONF_POSTFIX);
                }
                else if (confType == ConfFileType.Instance)
                {
                    if (agentId <= 0)
                    {
                        return string.Empty;
                    }
                    return string.Format("{0}.{1}.{2}", aryConfigFile, agentId, SERVER_CONF_POSTFIX);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true only when the local file was reread and applied. It returns false when the
        /// write time is unchanged, the file is missing (outside IgnoreConfigFile mode), the
        /// process is not monitored, or an error is caught.
        /// </summary>
        public bool refreshConfiguration()
        {
            lock (_lockClass)
            {
                string configFilePath = getConfigFileName(ConfFileType.Local, 0);
                // Without a config path, nothing can be read unless IgnoreConfigFile mode is on.
                // In that mode, settings come only from environment variables.
                if (!EnvironmentIndirect.IsIgnoreConfigFile && string.IsNullOrEmpty(configFilePath)) return false;

                bool modifyFlag;
                string[] lines;
                try
                {
                    try
                    {
                        FileInfo fi = null;
                        if (File.Exists(configFilePath))
                        {
                            fi = new FileInfo(configFilePath);
                            if (!fi.Exists) return false;
                            // Any change of write time, including to an older time, counts as
                            // modified.
                            modifyFlag = fi.LastWriteTimeUtc.Ticks != _lastLocalWriteTimeUtc;
                        }
                        else
                        {
                            if (!EnvironmentIndirect.IsIgnoreConfigFile)
                            {
                                return false;
                            }
                            // In IgnoreConfigFile mode without a file, only the first call
                            // proceeds, because the sentinel 1 stored below blocks later ones.
                            modifyFlag = _lastLocalWriteTimeUtc == 0;
                        }

                        if (!modifyFlag) return false;

                        // The time is recorded before parsing, so a file that then fails to parse
                        // is not retried until it is written again.
                        _lastLocalWriteTimeUtc = (fi != null) ? fi.LastWriteTimeUtc.Ticks : 1;
                    }
                    catch (Exception ex1)
                    {
                        Logger.info("COM003", "Exception on FileInfo: " + configFilePath + ", " + ex1.ToString(), true);
                        return false;
                    }

                    // When the file is missing, this yields no lines, and ProcessAppConfig builds
                    // the layer from environment variables alone.
                    lines = ConfFileReadAllLines(configFilePath);
                    ConfValue tempLocalConfig = new ConfValue(ConfFileType.Local);
                    ProcessAppConfig(ref tempLocalConfig, lines);

                    // Passes stop_on_exception to the native profiler before the monitoring check.
                    // It therefore takes effect even when this process turns out not to be
                    // monitored.
                    ProfilerInterop.SetNativeConfValue(AgentConfigIgnoreDef.stop_on_exception, tempLocalConfig.GetValue(AgentConfigIgnoreDef.stop_on_exception) as string ?? "");

                    string log_dir = tempLocalConfig.GetValue("log_dir") as string ?? "";
                    RefreshLogDir(log_dir);

                    // When the process is not monitored, the layers are left unchanged. Only the
                    // network retry interval is set, to 30000.
                    bool canMonitor = CanMonitor(tempLocalConfig);
                    if (!canMonitor)
                    {
                        // Retry to connect to AgentService every 30 sec to check server.conf 
                        net.NetManager.Instance.RetryConnectionTimeInterval = 30000;
                        return false;
                    }

                    string dbgCommand = tempLocalConfig.GetText("debugCommand");
                    if (!string.IsNullOrEmpty(dbgCommand))
                    {
                        ProcessDebugCommand(dbgCommand);
                    }

                    // Thread-pool minimums and the connection limit are applied before the server
                    // file is read.
                    SetNetEnvironmentVariables(tempLocalConfig);

                    ConfValue tempServerConfig = new ConfValue(ConfFileType.Server);
                    try
                    {
                        var serverConfigFileName = getConfigFileName(ConfFileType.Server, 0);
                        if (!EnvironmentIndirect.IsIgnoreConfigFile &&
                            File.Exists(serverConfigFileName))
                        {
                            lines = ConfFileReadAllLines(serverConfigFileName);
                            ProcessAppConfig(ref tempServerConfig, lines);
                        }

                        // Reads the server file directly so that an auto-assigned id can be found
                        // before the local layer is applied. Failures here are ignored and do not
                        // stop the refresh.
                        CanMonitorByAutoAssigned(tempLocalConfig, tempServerConfig);
                    }
                    catch
                    {
                    }

                    Logger.info("COM003", "Loaded: " + configFilePath, false);

                    // The diff runs against the previous local layer. On the first load, every key
                    // whose parsed value differs from that fresh layer counts as changed.
                    System.Collections.Generic.List<string> changes = ApplyConfigAndGetChanges(tempLocalConfig, this._localConfig);

                    this._isLocalConfigLoaded = true;
                    // Passing true forces every changed local key into the merged layer and
                    // triggers ResourceHistory.ApplyNewConfiguration.
                    ApplyToMergedConfigs(this._localConfig, changes, true);

                    // The logger is recreated only when log_rotation changed.
                    if (changes.Contains("log_rotation"))
                    {
                        Logger.New(true);
                        Logger.info($"log_rotation changed: {ConfValue.s_log_rotation}");
                    }

                    // Check if reconnection required..
                    ScheduleEventHandler.Instance.addEvent(new ScheduleProcedure(NeedToReconnect));

                    return true;
                }
                catch (Exception ex)
                {
                    Logger.debug("AN005", configFilePath + " - " + ex.ToString(), true);
                }
            }

            return false;
        }

        /// <summary>
        /// Applies set_min_worker_threads and set_min_iocp_threads to ThreadPool.SetMinThreads, and
        /// set_service_point_manager to the default connection limit. The original values are
        /// captured on the first call, so removing a setting later restores them. For example, 50
        /// then absent gives 50, then the captured default. Values of 0 or less count as absent.
        /// Errors are swallowed.
        /// </summary>
        private void SetNetEnvironmentVariables(ConfValue localConf)
        {
            try
            {
                // ThreadPoolのデフォルト値
                int existMinWorkerThreads;
                int existMinCompletionPortThreads;
                ThreadPool.GetMinThreads(out existMinWorkerThreads, out existMinCompletionPortThreads);
                if (_defaultWorkerThreads == -1) _defaultWorkerThreads = existMinWorkerThreads;
                if (_defaultCompletionPortThreads == -1) _defaultCompletionPortThreads = existMinCompletionPortThreads;

                int conf_minWorkerThreads = localConf.GetTextAsInt("set_min_worker_threads");
                int conf_minCompletionPortThreads = localConf.GetTextAsInt("set_min_iocp_threads");
                existMinWorkerThreads = (conf_minWorkerThreads > 0) ? conf_minWorkerThreads : _defaultWorkerThreads;
                existMinCompletionPortThreads = (conf_minCompletionPortThreads > 0) ? conf_minCompletionPortThreads : _defaultCompletionPortThreads;
                ThreadPool.SetMinThreads(existMinWorkerThreads, existMinCompletionPortThreads);

                // ServicePointManager.DefaultConnectionLimit
                if (_defaultConnectionLimit == -1)
                {
                    _defaultConnectionLimit = System.Net.ServicePointManager.DefaultConnectionLimit;
                }

                int conf_connLimit = localConf.GetTextAsInt("set_service_point_manager");
                if (conf_connLimit > 0)
                {
                    System.Net.ServicePointManager.DefaultConnectionLimit = conf_connLimit;
                }
                else if (_defaultConnectionLimit != 0) // avoid 0
                {
                    System.Net.ServicePointManager.DefaultConnectionLimit = _defaultConnectionLimit;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// -1 means not captured yet. SetNetEnvironmentVariables fills each one exactly once with
        /// the runtime's value at that time.
        /// </summary>
        internal static int _defaultWorkerThreads = -1;
        internal static int _defaultCompletionPortThreads = -1;
        internal static int _defaultConnectionLimit = -1;

        private static string _log_dir = "";

        public static Encoding SystemEncoding { get { return _systemEncoding; } }

        public static System.TimeSpan TimeZone { get { return _timeZone; } }

        /// <summary>
        /// Joins the non-null items with commas. For example, {1, null, 3} gives "1,3", and an
        /// empty array gives "".
        /// </summary>
        public static string ArrayToOneString<T>(T[] values)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < values.Length; i++)
            {
                var value = values[i];
                if (value == null)
                {
                    continue;
                }

                sb.Append(value.ToString());
                sb.Append(",");
            }

            return sb.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Resolves a relative log_dir against the install's logs folder, and an absolute one
        /// replaces it. The folder is created if missing, and the logger is recreated to use it. An
        /// empty setting keeps the current folder, and a failure leaves it unchanged.
        /// </summary>
        private void RefreshLogDir(string logDir)
        {
            if (string.IsNullOrEmpty(logDir))
            {
                return;
            }

            var ary_dir = Path.Combine(_agentInstalledPath, "logs");
            var dir = Path.GetFullPath(Path.Combine(ary_dir, logDir));

            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                _log_dir = dir;
                Logger.New(true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Pushes the listed changed keys from one layer into the merged layer. When
        /// overrideLocalConfig is false, keys that the local file set are skipped, so the local
        /// file wins over the server and instance files. Extension values are copied in every case.
        /// </summary>
        private void ApplyToMergedConfigs(ConfValue sourceConfig, System.Collections.Generic.List<string> changes, bool overrideLocalConfig)
        {
            ConfValue mergedConfig = GetConfig(ConfFileType.Merged);

            foreach (string item in changes)
            {
                if (overrideLocalConfig || !SetByLocalConfig(item))
                {
                    object foundValue = sourceConfig.GetValue(item);
                    mergedConfig.SetValueAsObject(item, foundValue);
                }
            }

            if (overrideLocalConfig)
            {
                command.handler.ResourceHistory.ApplyNewConfiguration();
            }

            sourceConfig.CopyExtensionConfigs(mergedConfig);
        }

        /// <summary>
        /// Walks every key known to TotalDefaultOptions and copies into target each value that
        /// differs according to IsSameConfigValue. It returns those key names. Keys outside the
        /// default options are handled only through CopyExtensionConfigs.
        /// </summary>
        private System.Collections.Generic.List<string> ApplyConfigAndGetChanges(ConfValue source, ConfValue target)
        {
            var allKeys = ConfValue.TotalDefaultOptions.keys();
            var changes = new System.Collections.Generic.List<string>();

            while (allKeys.MoveNext())
            {
                var key = allKeys.Current as string;
                if (key == null) continue;
                object value1 = source.GetValue(key);
                object value2 = target.GetValue(key);
                if (!ConfValue.IsSameConfigValue(value1, value2))
                {
                    target.SetValueAsObject(key, value1);
                    changes.Add(key);
                }
            }

            // extension values
            source.CopyExtensionConfigs(target);

            return changes;
        }

        /// <summary>
        /// Runs as a scheduled event after a local refresh. It compares the configured host, port,
        /// domain id, encryption flag and instance id with the live connection. On any difference
        /// it closes the socket, and it first drops the cipher when encryption is now off. It
        /// returns early when there is no manager or socket.
        /// </summary>
        private static void NeedToReconnect()
        {
            int serverPort = ConfValue.s_server_port;
            string host = ConfValue.s_server_address;
            int domainId = ConfValue.s_domain_id;
            bool secured = ConfValue.s_enable_network_encrypt;
            int inst = ConfValue.s_inst_id;

            if (net.NetManager.Instance == null || net.NetManager.SocketClient == null) return;

            int currentPort = net.NetManager.SocketClient.Port;
            string currentHost = net.NetManager.SocketClient.Host;
            int currentDomainId = net.NetManager.Instance.CurrentSessionDomainId;
            bool currentSecured = net.NetManager.IsSecuredNetwork;
            int currentInst = InstanceId;

            bool cond = true;
            cond = cond && (serverPort == currentPort);
            cond = cond && (host == currentHost);
            // A current domain id of -1 matches any configured value.
            cond = cond && (domainId == currentDomainId || currentDomainId == -1);
            cond = cond && (secured == currentSecured);
            cond = cond && (inst == currentInst);

            if (cond)
            {
                return;
            }
            else
            {
                Logger.info("ANF001", $"Host:Port:DomainId:SecureNet changed from {currentHost}:{currentPort}:{currentDomainId}:{currentSecured} to {host}:{serverPort}:{domainId}:{secured}", false);
                if (!secured)
                {
                    net.NetManager.Instance.DisposeCipher();
                }

                net.NetManager.SocketClient.Close();
            }
        }

        /// <summary>
        /// Both this and RetrieveMergeConfig only write into the given map, and do nothing when the
        /// layer is missing.
        /// </summary>
        public static void RetrieveLocalConfig(lang.StreamTMAP map)
        {
            if (Instance != null && Instance.LocalConfig != null)
            {
                Instance.LocalConfig.WriteLocalAdvancedSettings(map);
            }
        }

        public static void RetrieveMergeConfig(lang.StreamTMAP map)
        {
            if (Instance != null && Instance.MergedConfig != null)
            {
                Instance.MergedConfig.WriteSettings(map);
            }
        }

        /// <summary>
        /// Applies a value received from outside the files to the merged and instance layers. It
        /// returns false without change when the local file already set the key. A changed value is
        /// saved to the instance file through a delayed scheduled event, with a delay of 5.
        /// </summary>
        public static bool MergeInstanceConfig(string key, lang.TYPE type)
        {
            if (SetByLocalConfig(key))
            {
                // Information from Dashbord is ignored if already specified as local config.
                return false;
            }

            bool bChanged = Instance.MergedConfig.SetValueAsTYPE(key, type);
            if (bChanged)
            {
                Instance.InstanceConfig.SetValueAsTYPE(key, type);
                // save instance config file
                Base.ScheduleEventHandler.Instance.addDelayEvent(SaveInstanceConfFile, 5);
            }

            return bChanged;
        }

        /// <summary>
        /// Writes the instance layer to the file named for the current InstanceId.
        /// </summary>
        private static void SaveInstanceConfFile()
        {
            ConfValue instanceConf = Instance.InstanceConfig;
            string fileName = getConfigFileName(ConfFileType.Instance, InstanceId);
            instanceConf.Save(fileName, out _);
        }

        /// <summary>
        /// A key counts as set locally when the local layer reports it as changed by HasChanged.
        /// </summary>
        private static bool SetByLocalConfig(string key)
        {
            if (Instance == null || Instance.LocalConfig == null)
            {
                return false;
            }

            return Instance.LocalConfig.HasChanged(key);
        }

        /// <summary>
        /// Only "enable_jit" and "disable_jit" are acted on. Any other text is ignored.
        /// </summary>
        private void ProcessDebugCommand(string dbgCommand)
        {
            if (dbgCommand == "enable_jit")
            {
                ProfilerInterop.EnableDetour(true);
            }
            else if (dbgCommand == "disable_jit")
            {
                ProfilerInterop.EnableDetour(false);
            }
        }

        /// <summary>
        /// Read once from ARIES_NETCORE, which must equal "1", then cached for the process.
        /// </summary>
        public static bool IsNetCoreApplication
        {
            get
            {
                if (!_isNetCoreApplication.HasValue)
                {
                    _isNetCoreApplication = EnvironmentIndirect.GetEnvironmentVariable("ARIES_NETCORE") == "1";
                }

                return _isNetCoreApplication.Value;
            }
        }

        /// <summary>
        /// True for the IIS worker and IIS Express process names, compared case-insensitively.
        /// </summary>
        public static bool IsWebApplication
        {
            get
            {
                return InterceptionIndirect.ProcessName.Equals("w3wp", StringComparison.OrdinalIgnoreCase) ||
                    InterceptionIndirect.ProcessName.Equals("iisexpress", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The checks run in order. A name on the exclude list returns false. autoSelect returns
        /// true for any process, and under IIS it may first assign ids from the app list. A .NET
        /// Core process with exactly one app-list entry returns true. Otherwise, a non-empty app
        /// list must contain this domain name, through SetupPoolsInstanceId. With no list, the
        /// result is false. currentDomainName and webApplicationName always hold the same value.
        /// </summary>
        internal static bool CanMonitor(ConfValue localConfig)
        {
            var monitorAllIISApp = localConfig.appList_autoSelect;
            var monitorAppList = localConfig.appList_webApp ?? Array.Empty<string>();
            var excludeAppList = localConfig.appList_exclude_webApp ?? Array.Empty<string>();

            // for IIS Express.
            string currentDomainName = System.AppDomain.CurrentDomain.FriendlyName;
            string webApplicationName = System.AppDomain.CurrentDomain.FriendlyName;
            if (!string.IsNullOrEmpty(currentDomainName))
            {
                webApplicationName = currentDomainName;
            }

            // apply appList_exclude_webApp
            foreach (var exclude in excludeAppList)
            {
                if (exclude.Equals(webApplicationName, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.info("COM003", "exclude_webApp: " + exclude, false);
                    return false;
                }
            }
            
            if (monitorAllIISApp)
            {
                // w3wp.exe, iisexpress.exe
                if (InterceptionIndirect.ProcessName.Equals("w3wp", StringComparison.OrdinalIgnoreCase) ||
                    InterceptionIndirect.ProcessName.Equals("iisexpress", StringComparison.OrdinalIgnoreCase))
                {
                    // Under autoSelect, an IIS process with an empty domain name is monitored only
                    // if the include list names it. SetupPoolsInstanceId's result is not used
                    // here, but it may set inst_id.
                    if (string.IsNullOrEmpty(currentDomainName) &&
                        !ContainsAppDomainNameInIncludeList(monitorAppList, webApplicationName))
                    {
                        return false;
                    }
                    SetupPoolsInstanceId(localConfig, webApplicationName);
                }
                
                return true;
            }

            // In this case the single entry is not compared with the domain name.
            if (IsNetCoreApplication && monitorAppList.Length == 1)
            {
                // dotnet run
                return true;
            }

            if (monitorAppList.Length != 0)
            {
                if (string.IsNullOrEmpty(webApplicationName))
                {
                    return false;
                }

                return SetupPoolsInstanceId(localConfig, webApplicationName);
            }

            return false;
        }

        /// <summary>
        /// Only entries with exactly three comma-separated parts are considered, and only their
        /// first part is compared, case-insensitively.
        /// </summary>
        private static bool ContainsAppDomainNameInIncludeList(string[] includeList, string currentDomainName)
        {
            if (includeList == null || includeList.Length == 0 || string.IsNullOrEmpty(currentDomainName))
            {
                return false;
            }

            foreach (string item in includeList)
            {
                string[] items = item.Split(',');
                if (items.Length != 3) continue;
                if (items[0].Equals(currentDomainName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Entries take the form "pool,firstId,lastId[,name]". For a matching pool, it sets inst_id
        /// to firstId, inst_id_pool to the size of the range, and inst_name. For example,
        /// "Site,10,14,web" gives inst_id 10, inst_id_pool 5 and inst_name web. The first matching
        /// entry wins.
        /// </summary>
        internal static bool SetupPoolsInstanceId(ConfValue localConfig, string currentDomainName)
        {
            if (localConfig.appList_webApp != null)
            {
                foreach (string item in localConfig.appList_webApp)
                {
                    var items = item.Split(',');
                    if (items.Length == 0) continue;

                    // Entries with fewer than three parts match by name alone and leave the
                    // instance settings untouched.
                    if (items.Length < 3)
                    {
                        if (items[0].Equals(currentDomainName, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var pool = items[0];
                        var id1 = items[1];
                        var id2 = items[2];

                        int firstId;
                        int lastId;
                        if (int.TryParse(id1, out firstId) && int.TryParse(id2, out lastId))
                        {
                            var instName = "";
                            if (items.Length > 3)
                            {
                                var nm = items[3];
                                if (!string.IsNullOrEmpty(nm))
                                {
                                    instName = nm;
                                }
                            }

                            if (pool.Equals(currentDomainName, StringComparison.OrdinalIgnoreCase))
                            {
                                localConfig.OverwriteValue("inst_id", firstId.ToString());
                                localConfig.OverwriteValue("inst_id_pool", (lastId - firstId + 1).ToString());
                                localConfig.OverwriteValue("inst_name", instName);

                                return true; // agent is only for this website.
                            }
                        }
                    }
                }
            }

            return false; // agent is not for this website.
        }

        /// <summary>
        /// The instance and default layers are not available through this switch and return null.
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
        /// Builds a fresh layer of the same kind from "key = value" lines. Text after '#' is
        /// dropped, and later duplicates overwrite earlier ones. For example, "port = 6600 # note"
        /// gives key "port" and value "6600". Environment overrides are then applied. The caller's
        /// reference is swapped only at the end, so readers never see a half-filled layer.
        /// </summary>
        private void ProcessAppConfig(ref ConfValue config, string[] lines)
        {
            ConfValue newConfig = new ConfValue(config.Kind);
            foreach (string line in lines)
            {
                var currentLine = line.Trim();
                var commentPos = currentLine.IndexOf('#'); // ignore comments
                if (commentPos != -1)
                {
                    currentLine = currentLine.Substring(0, commentPos);
                }

                if (!string.IsNullOrEmpty(currentLine))
                {
                    // The line is split at the first '=', so the value may itself contain '='. A
                    // line without one is logged and skipped.
                    int separatorPos = currentLine.IndexOf("=");
                    if (separatorPos == -1)
                    {
                        Logger.info("COM003", "INVALID SET Conf-key: " + currentLine, false);
                        continue;
                    }

                    var left = currentLine.Substring(0, separatorPos).Trim();
                    var right = currentLine.Substring(separatorPos + 1).Trim();

                    if (left.IsNullOrTrimmedEmpty())
                    {
                        continue;
                    }
                    newConfig.OverwriteValue(left, right);
                }
            }

            if (_isInstalledOnAzure)
            {
                // マルチインスタンスWebサイトかどうか確認する
                var unsupported = true;
                var iis_site_name = EnvironmentIndirect.GetEnvironmentVariable("WEBSITE_IIS_SITE_NAME");
                if (!string.IsNullOrEmpty(iis_site_name))
                {
                    unsupported = iis_site_name.IndexOf("~") == -1;
                }
            }

            SetFromEnvironmentVariable(newConfig);
            // The atomic exchange replaces the caller's variable in a single step.
            System.Threading.Interlocked.Exchange<ConfValue>(ref config, newConfig);
        }

        /// <summary>
        /// Each entry maps an environment variable to a config key. A non-empty variable overrides
        /// the file's value. When inst_id is positive and no pool size is given either by
        /// ARIES_INST_ID_POOL or by a positive inst_id_pool, the pool size defaults to 1.
        /// </summary>
        private void SetFromEnvironmentVariable(ConfValue conf)
        {
            foreach (var keyValue in ConfValue.EnvOptionSet)
            {
                string envValue = EnvironmentIndirect.GetEnvironmentVariable(keyValue.Key);
                if (!string.IsNullOrEmpty(envValue))
                {
                    conf.OverwriteValue(keyValue.Value, envValue);
                }
            }

            if (conf.Inst_ID > 0)
            {
                var ary_inst_id_pool = EnvironmentIndirect.GetEnvironmentVariable("ARIES_INST_ID_POOL");
                if (string.IsNullOrEmpty(ary_inst_id_pool) && conf.InstanceIdPool <= 0)
                {
                    // apply default value
                    conf.OverwriteValue("inst_id_pool", "1");
                }
            }
        }

        /// <summary>
        /// Resolved on the first call and cached. An empty result is looked up again on the next
        /// call.
        /// </summary>
        public static string GetProfilerPath()
        {
            if (!string.IsNullOrEmpty(_comPath)) return _comPath;

            if (ProfilerInterop.IsLinuxPlatform)
            {
                _comPath = AriesLibExtension.GetCoreProfilerPath();
            }
            else
            {
                _comPath = GetCoreProfilerPath();
            }

            return _comPath;
        }

        private static string _comPath = "";

        /// <summary>
        /// The bitness-specific variable, chosen by IntPtr.Size (4 means 32-bit), takes precedence
        /// over CORECLR_PROFILER_PATH when set. The result is null if neither is set.
        /// </summary>
        private static string GetCoreProfilerPath()
        {
            var core_path = EnvironmentIndirect.GetEnvironmentVariable("CORECLR_PROFILER_PATH");

            //CORECLR_PROFILER_PATH > CORECLR_PROFILER_PATH_64 (or 32)
            var etName = (IntPtr.Size == 4) ? "CORECLR_PROFILER_PATH_32" : "CORECLR_PROFILER_PATH_64";
            var core_proc = EnvironmentIndirect.GetEnvironmentVariable(etName);
            if (!string.IsNullOrEmpty(core_proc))
            {
                core_path = core_proc;
            }
            return core_path;
        }

        /// <summary>
        /// Opens with FileShare.ReadWrite so the file can be read while another process has it open
        /// for writing. A missing file gives an empty array.
        /// </summary>
        public static string[] ConfFileReadAllLines(string fileName)
        {
            var ls = new List<string>();
            if (System.IO.File.Exists(fileName))
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs))
                {
                    while (!sr.EndOfStream)
                    {
                        ls.Add(sr.ReadLine());
                    }
                }
            }

            return ls.ToArray();
        }

        public static void ConfFileWriteAllText(string fileName, string contents, Encoding encode)
        {
            System.IO.File.WriteAllText(fileName, contents, encode);
        }

        private static bool? _isNetCoreApplication;

        /// <summary>
        /// Check agent_name is valid 
        /// </summary>
        internal static void CanMonitorByAutoAssigned(ConfValue localConfig, ConfValue serverConfig)
        {
            string agentDomainName = null;
            string domainName = System.AppDomain.CurrentDomain.FriendlyName;
            if (!string.IsNullOrEmpty(agentDomainName))
            {
                domainName = agentDomainName;
            }

            // Only a local layer whose inst_id is -1 looks for an auto-assigned id. Any other
            // value is kept as is.
            if (localConfig.Inst_ID != -1)
            {
                return;
            }

            // When IgnoreAgentConfigFile is "1", the saved ids are not consulted, and the id falls
            // back to -1.
            if (EnvironmentIndirect.GetEnvironmentVariable("IgnoreAgentConfigFile") != "1")
            {
                if (serverConfig.auto_assigned_id != null)
                {
                    foreach (string item in serverConfig.auto_assigned_id)
                    {
                        var elements = item.Split(',');
                        if (elements.Length == 3)
                        {
                            if (elements[0] != domainName)
                            {
                                continue;
                            }

                            short id = -1;
                            // Saved entries take the form "domain,id,x" with exactly three parts,
                            // and the domain is compared case-sensitively. A matching entry whose
                            // id fails to parse as a short still returns here, without setting an
                            // id.
                            if (short.TryParse(elements[1], out id))
                            {
                                localConfig.OverwriteValue("inst_id", id.ToString());
                                localConfig.OverwriteValue("inst_id_pool", "1");
                                SetInstanceId(id);
                            }

                            Logger.info("Diag", "Reuse instance ID from saved id", false);
                            return;
                        }
                    }
                }
            }

            // With no usable saved entry, the instance id becomes -1. SetInstanceId then loads no
            // server or instance file.
            SetInstanceId(-1);
            return;
        }

        /// <summary>
        /// This is the normalized ARIES_CONFIG value read by the static constructor. It is empty
        /// when the variable is unset.
        /// </summary>
        public static string AriesConfig
        {
            get { return _ariesConfig; }
        }
        private static string _ariesConfig = "";

        public static aries.@extension.IPFilter IpFilter
        {
            get { return _ipFilter; }
        }

        private static aries.@extension.IPFilter _ipFilter = new aries.@extension.IPFilter();

        /// <summary>
        /// Both names are format templates with one {0} placeholder, to be filled through
        /// string.Format.
        /// </summary>
        public static string AriesEventHandlerKernelObjectName = @"http://www.aries_agent.com/EventHandler{0}";
        public static string AriesReloadAdapterKernelObjectName = @"http://www.aries_agent.com/AdapterReload{0}";
    }
}
