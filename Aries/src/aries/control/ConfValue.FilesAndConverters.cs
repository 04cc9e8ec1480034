/*
 * Exposes merged-configuration lists as static properties, holds this instance's default setting
 * values, and writes changed settings back to configuration files, with helpers that turn text
 * into typed values. Writing works by comparing each key's value from GetValue with
 * AppConfig.Instance.DefaultConfig and emitting only the differences. Save builds that text with
 * ChangedConfToString, compares it with what ReadAgentConfFile returns and calls
 * WriteAgentConfFile only when they differ. For the server kind, one file can hold sections for
 * several instances, each framed by HEADER and FOOTER lines formatted with AppConfig.InstanceId,
 * and reading and writing split and reassemble the file around them. The static constructor sets
 * the DEFAULT_ statics before it runs the two initialisers.
 */
using System;
using aries.Base;
using aries.util;
using aries.lang;
using aries.config;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using aries.@extension;
using System.Collections.Generic;
using System.Text;

namespace aries.control
{
    public partial class ConfValue
    {
        #region class method

        /// <summary>
        /// Each static getter reads AppConfig.Merged on every access, so callers see whatever
        /// merged configuration is current at that moment rather than a copy taken earlier.
        /// </summary>
        public static string[] s_profile_service_ignore_pattern
        {
            get { return AppConfig.Merged.profile_service_ignore_pattern; }
        }

        public static string[] s_profile_service_access
        {
            get { return AppConfig.Merged.profile_service_access; }
        }

        public static string[] s_profile_service_name_param
        {
            get { return AppConfig.Merged.profile_service_name_param; }
        }

        public static string[] s_profile_service_name_return
        {
            get { return AppConfig.Merged.profile_service_name_return; }
        }

        public static string[] s_profile_externalcall_name_param
        {
            get { return AppConfig.Merged.profile_externalcall_name_param; }
        }

        public static string[] s_profile_externalcall_name_return
        {
            get { return AppConfig.Merged.profile_externalcall_name_return; }
        }

        public static string[] s_profile_externalcall_class
        {
            get { return AppConfig.Merged.profile_externalcall_class; }
        }

        public static string[] s_profile_externalcall_super
        {
            get { return AppConfig.Merged.profile_externalcall_super; }
        }

        public static string[] s_profile_externalcall_interface
        {
            get { return AppConfig.Merged.profile_externalcall_interface; }
        }

        public static string[] s_profile_externalcall_pattern
        {
            get { return AppConfig.Merged.profile_externalcall_pattern; }
        }

        public static string[] s_profile_externalcall_ignore_class
        {
            get { return AppConfig.Merged.profile_externalcall_ignore_class; }
        }

        public static string[] s_profile_externalcall_ignore_super
        {
            get { return AppConfig.Merged.profile_externalcall_ignore_super; }
        }

        public static string[] s_profile_externalcall_ignore_interface
        {
            get { return AppConfig.Merged.profile_externalcall_ignore_interface; }
        }

        public static string[] s_profile_externalcall_ignore_pattern
        {
            get { return AppConfig.Merged.profile_externalcall_ignore_pattern; }
        }

        public static string[] s_service_append_naming_param
        {
            get { return AppConfig.Merged.service_append_naming_param; }
        }

        public static string[] s_service_append_naming_return
        {
            get { return AppConfig.Merged.service_append_naming_return; }
        }

        public static string[] s_service_append_naming_pattern
        {
            get { return AppConfig.Merged.service_append_naming_pattern; }
        }

        public static string[] s_service_append_naming_class
        {
            get { return AppConfig.Merged.service_append_naming_class; }
        }

        public static string[] s_service_append_naming_super
        {
            get { return AppConfig.Merged.service_append_naming_super; }
        }

        public static string[] s_service_append_naming_interface
        {
            get { return AppConfig.Merged.service_append_naming_interface; }
        }

        public static string[] s_service_append_naming_ignore_class
        {
            get { return AppConfig.Merged.service_append_naming_ignore_class; }
        }

        public static string[] s_service_append_naming_ignore_super
        {
            get { return AppConfig.Merged.service_append_naming_ignore_super; }
        }

        public static string[] s_service_append_naming_ignore_interface
        {
            get { return AppConfig.Merged.service_append_naming_ignore_interface; }
        }

        public static string[] s_service_append_naming_ignore_pattern
        {
            get { return AppConfig.Merged.service_append_naming_ignore_pattern; }
        }

        /// <summary>
        /// Unlike the neighbouring properties, which return string arrays, this one returns a
        /// single string.
        /// </summary>
        public static string s_service_naming_by_http_header
        {
            get { return AppConfig.Merged.service_naming_by_http_header; }
        }

        public static string[] s_append_service_naming_by_http_header
        {
            get { return AppConfig.Merged.append_service_naming_by_http_header; }
        }

        #endregion
        
        public bool appList_autoSelect = true;
        #region Value Members

        /// <summary>
        /// Field initialisers give each setting's starting value for a new instance; several of
        /// them repeat the values assigned to the matching DEFAULT_ statics in the static
        /// constructor.
        /// </summary>
        private int logger_buffer_size = 8291;
        private bool enable_resource_modification_directory_unit_trace = true;
        private int resource_modification_directory_check_interval = 60000;
        /// <summary>
        /// This array is separate from the one assigned to
        /// DEFAULT_RESOURCE_MODIFICATION_CHECK_FILE_EXTENSION, so changing one array's elements
        /// does not change the other.
        /// </summary>
        private string[] resource_modification_check_file_extension = new string[] { "cshtml", "aspx", "css", "dll", "config" };
        private int resource_modification_check_directory_depth_limit = 10;
        private string resource_modification_check_directory_cache_file = ".aries-directory-modification-cache";
        private string aries_resolve_module = "v2";
        private bool enable_rejit = true;
        /// <summary>
        /// Starts as an empty array rather than null, so code that enumerates it needs no null
        /// check until something assigns null.
        /// </summary>
        private int[] dump_packet_index = new int[0];
        private int logTimer = 300;
        private NoLockSet<string> debugFlag = new NoLockSet<string>();
        private bool enable_db_pool_trace = true;
        private bool recorder_ActiveServiceSummary = true;
        private bool recorder_AgentThroughtput = true;
        private bool recorder_SystemCpu = true;
        private bool recorder_SystemCoreCpu = true;
        private bool recorder_DBConnectionRecorder = true;
        private bool recorder_HeapUsage = true;
        private bool recorder_SysMem = true;
        private bool recorder_PlatformObject = true;
        private bool recorder_ThreadCount = true;
        private bool recorder_DiskOrPartitionCollector = true;
        private int startup_duration = 60;
        private int startup_concurrent = 1;
        private bool viewstate_trace = true;
        private int viewstate_trace_threshold = 1000;
        private bool dump_http_query = true;
        private bool output_exception_message = true;
        private bool complus_inplace_call_trace = true;
        private bool disable_complus_resource_leak = true;
        private int xmldoc_trace_content_max_length = 512;
        private bool trace_socket = true;
        private bool enable_socket_wrapper = true;
        private bool smtp_send_trace = true;
        private bool wcf_trace = true;
        private bool enable_guid_in_wcf = true;
        private ConfigStringDictionary wcf_params = new ConfigStringDictionary();
        private int loadrequest_trace_threshold = 1000;
        private int logtrace_threshold = 100;
        private int aries_service_port = 49578;
        private short domain_id = -1;
        private string server_address = "127.0.0.1";
        private int server_port = 5000;
        private short inst_id_pool = 1;
        private string log_encoding = "utf-8";
        private bool log_rotation = true;
        private bool enable = true;
        private bool enable_jit = true;
        private bool topology_mode = true;
        private string topology_http_header_key = "X-J_HTTP_TUID_";
        private int expire_date_for_wmonid_cookie = 365;
        private int tcp_io_timeout = 8000;
        private int tcp_send_buffer_size = 16384;
        private int send_thread_count = 1;
        private int resp_thread_count = 1;
        private bool collect_db_open_close_message = true;
        private int max_number_of_method = 30000;
        private int max_number_of_text = 20000;
        private int max_number_of_sql = 10000;
        private int max_number_of_stack = 30000;
        private int sql_fetch_warning_count = 10000;
        private bool enable_parse_sql = true;
        private bool enable_trace_http_user_agent = true;
        private string guid_http_header_key = "_J_GUID_";
        private int guid_max_length = -1;
        private bool enable_sql_exception_event = true;
        private bool enable_externalcall_exception_event = true;
        private bool enable_sql_trace = true;
        private bool enable_mongodb_trace = true;
        private bool enable_multi_tier_trace = true;
        private int mongodb_collect_object_base_length = 50;
        private int mongodb_collect_object_base_elapsed_time = 50;
        private int profile_http_value_length = 40;
        private bool enable_reject_log = true;
        private bool include_query_string_in_reject_log = true;
        private string request_reject_message = "Workload so high. Your request rejected. Try again later! -ARIES-";
        private string request_reject_redirect_url = "/error.html";
        /// <summary>
        /// Four ascending thresholds, starting at 0.
        /// </summary>
        private int[] active_interval = new int[] { 0, 1000, 3000, 8000 };
        private int dump_active_service = 100;
        private int dump_active_service_over_count = 3;
        private string valrebex_front_encoding = "utf-8";
        private int send_recv_queue_max_size = 10240;
        private string service_dump_dir = "service_dump";
        private int service_dump_callstack_limit = 50;
        private int auto_stack_trace_threshold = 8000;
        private int auto_stack_trace_interval = 1000;
        private int auto_stack_trace_collect_count = 25;
        private int callstack_max_instant_queue = 2000;
        private int callstack_max_auto_queue = 1000;
        private int callstack_timeout = 2000;
        private int profile_max_size = 1000;
        private bool profile_db_cpu = true;
        private bool profile_externalcall_cpu = true;
        private bool profile_cpu = true;
        private bool profile_dynamic = true;
        private byte repetitive_call_reject_type = 1;
        private int repetitive_call_limit_count = 30;
        private int repetitive_call_check_second_time = 30;
        private int profile_method_parameter_value_length = 80;
        private int profile_method_return_value_length = 80;
        private int sql_profile_bind_param_length = 50;
        /// <summary>
        /// The four char settings hold a single letter; a text value is turned into one by ToChar,
        /// which accepts exactly one character.
        /// </summary>
        private char profile_service_ntype = 'F';
        private char profile_externalcall_ntype = 'F';
        private char profile_service_append_ntype = 'F';
        private char service_append_naming_ntype = 'F';
        /// <summary>
        /// The field is readonly, so the dictionary reference never changes, although its entries
        /// can.
        /// </summary>
        private readonly Dictionary<string, List<string>> _extensionOptions = new Dictionary<string, List<string>>();

        #endregion
        /// <summary>
        /// Returns the one shared dictionary created in the static constructor and filled by
        /// InitializeEnvOptionSet; callers receive that same mutable instance.
        /// </summary>
        public static Dictionary<string, string> EnvOptionSet
        {
            get { return _envOptionSet; }
        }
        /// <summary>
        /// Save sets this back to false as its first step, before it knows whether the write
        /// succeeds.
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        public short Inst_ID
        {
            get { return inst_id; }
        }

        public int InstanceIdPool
        {
            get { return inst_id_pool; }
        }

        /// <summary>
        /// The keys of this map are the ones WriteLocalAdvancedSettings walks for a local file.
        /// </summary>
        public static TMAP AdavancedDefaultOptions
        {
            get { return _advancedDefaultOptions; }
        }

        /// <summary>
        /// The keys of this map are the ones WriteSettings, ChangedConfToString and HasChanged
        /// treat as known settings.
        /// </summary>
        public static TMAP TotalDefaultOptions
        {
            get { return _totalDefaultOptions; }
        }

        public ConfFileType Kind
        {
            get { return _confKind; }
        }

        /// <summary>
        /// Only a Merged instance checks ARIES_CONF_DEBUG, and any non-empty value turns debug on,
        /// whatever its text; other kinds leave debug as it is.
        /// </summary>
        public ConfValue(ConfFileType confFileType)
        {
            _confKind = confFileType;
            if (confFileType == ConfFileType.Merged)
            {
                if (string.IsNullOrEmpty(EnvironmentIndirect.GetEnvironmentVariable("ARIES_CONF_DEBUG")) == false)
                {
                    debug = true;
                }
            }
        }
        /// <summary>
        /// Runs once per type, before first use. It creates _envOptionSet and assigns every
        /// DEFAULT_ static before InitializeDefaultToMap and InitializeEnvOptionSet run, so those
        /// two calls see these values rather than type defaults.
        /// </summary>
        static ConfValue()
        {
            _envOptionSet = new Dictionary<string, string>();
            DEFAULT_APPLIST_WEBAPP = null;
            DEFAULT_APPLIST_EXCLUDE_WEBAPP = null;
            DEFAULT_CUSTOM_ID_RULESET = null;
            DEFAULT_POSTGRESQL = null;
            DEFAULT_ODPNET = null;
            DEFAULT_ODPNETMANAGED = null;
            DEFAULT_MICROSOFTDATASQLCLIENT = null;
            DEFAULT_SQLXML = null;
            DEFAULT_DB2 = null;
            DEFAULT_SQLSERVERCE = null;
            DEFAULT_SKIPMETHOD = null;
            DEFAULT_EXCLUDEWELLKNOWNMODULE = null;
            DEFAULT_SAPNCO = null;
            DEFAULT_SYBASEASECLIENT = null;
            DEFAULT_INTERSYSTEMSCACHE = null;
            DEFAULT_RESOURCE_MODIFICATION_CHECK_DIRECTORY = null;
            DEFAULT_RESOURCE_MODIFICATION_CHECK_EXCLUDE_DIRECTORY = null;
            // Same list as the instance field resource_modification_check_file_extension, but
            // built as a new array.
            DEFAULT_RESOURCE_MODIFICATION_CHECK_FILE_EXTENSION = new string[] { "cshtml", "aspx", "css", "dll", "config" };
            DEFAULT_NOT_STORED_MODIFICATION_CHECK_DIRECTORY = null;
            DEFAULT_RESOURCE_MODIFICATION_CHECK_DIRECTORY_CACHE_FILE = ".aries-directory-modification-cache";
            DEFAULT_FAKE_VERSION = null;
            DEFAULT_STOP_ON_JIT = null;
            DEFAULT_STOP_DUMP_ACTION = null;
            DEFAULT_STOP_ON_EXCEPTION = null;
            DEFAULT_AUTO_ASSIGNED_ID = null;
            DEFAULT_ARIES_RESOLVE_MODULE = "v2";
            DEFAULT_DUMP_PACKET_INDEX = new int[0];
            DEFAULT_DUMP_PACKET_EXPECTED = null;
            DEFAULT_DEBUGFLAG = new NoLockSet<string>();
            DEFAULT_DEBUGCOMMAND = null;
            DEFAULT_STARTUP_URL = null;
            DEFAULT_ADAPTER_HTTP_SERVICE = null;
            DEFAULT_ADAPTER_SERVICE = null;
            DEFAULT_APPLICATION_START_POINT = null;
            DEFAULT_XMLDOC_TRACE_CONTENT_URL_PATTERNS = null;
            DEFAULT_WCF_PARAMS = new ConfigStringDictionary();
            DEFAULT_SERVER_ADDRESS = "127.0.0.1";
            DEFAULT_LOG_ENCODING = "utf-8";
            DEFAULT_LOG_MAX_SIZE = 0;
            DEFAULT_LOG_DIR = null;
            DEFAULT_INST_NAME = null;
            DEFAULT_TOPOLOGY_HTTP_HEADER_KEY = "X-J_HTTP_TUID_";
            DEFAULT_URL_ADDITIONAL_REQUEST_KEYS = null;
            DEFAULT_WMONID_COOKIE_DOMAIN = null;
            DEFAULT_REMOTE_ADDRESS_HEADER_KEY = null;
            DEFAULT_REMOTE_ADDRESS_HEADER_KEY_DELIMITER = null;
            DEFAULT_GUID_HTTP_HEADER_KEY = "_J_GUID_";
            DEFAULT_IGNORE_SQL_TRACE_SERVICE = null;
            DEFAULT_PROFILE_HTTP_HEADER = null;
            DEFAULT_PROFILE_HTTP_PARAMETER = null;
            DEFAULT_HTTP_POST_REQUEST_TRACKING_LIST = null;
            DEFAULT_IGNORE_URL_POST_REQUEST_PARSING_PREFIX = null;
            DEFAULT_IGNORE_URL_POSTFIX = null;
            DEFAULT_IGNORE_URL = null;
            DEFAULT_IGNORE_URL_PREFIX = null;
            DEFAULT_IGNORE_COMPLUS_CALL_PATTERN = null;
            DEFAULT_IGNORE_USER_AGENT_HEADER = null;
            DEFAULT_REQUEST_REJECT_MESSAGE = "Workload so high. Your request rejected. Try again later! -ARIES-";
            DEFAULT_REQUEST_REJECT_REDIRECT_URL = "/error.html";
            DEFAULT_IP_FILTER = null;
            DEFAULT_ACTIVE_INTERVAL = new int[] { 0, 1000, 3000, 8000 };
            DEFAULT_VALREBEX_FRONT_JS = null;
            DEFAULT_VALREBEX_FRONT_RESPONSE_URL = null;
            DEFAULT_VALREBEX_FRONT_HOSTING_URL = null;
            DEFAULT_VALREBEX_FRONT_ENCODING = "utf-8";
            DEFAULT_SERVICE_DUMP_DIR = "service_dump";
            DEFAULT_KUBERNETES_CLUSTER = null;
            DEFAULT_KUBERNETES_NAMESPACE = null;
            DEFAULT_REPLACE_URL_REGEX = null;
            DEFAULT_REPETITIVE_CALL_REJECT_TYPE = 1;
            DEFAULT_REPETITIVE_CALL_ALLOWED_IP_ADDRESS = null;
            DEFAULT_REPETITIVE_CALL_BLOCKED_IP_ADDRESS = null;
            DEFAULT_REPETITIVE_CALL_REJECT_REDIRECT_URL = null;
            DEFAULT_REPETITIVE_CALL_REJECT_MESSAGE = null;
            DEFAULT_PROFILE_SERVICE_NTYPE = 'F';
            DEFAULT_PROFILE_EXTERNALCALL_NTYPE = 'F';
            DEFAULT_PROFILE_SERVICE_APPEND_NTYPE = 'F';
            DEFAULT_SERVICE_APPEND_NAMING_NTYPE = 'F';
            DEFAULT_SERVICE_USER_PARAM = null;
            DEFAULT_SERVICE_GUID_PARAM = null;
            DEFAULT_SERVICE_USER_RETURN = null;
            DEFAULT_SERVICE_GUID_RETURN = null;
            DEFAULT_TRANSACTION_CLIENT_IP_PARAMETER = null;
            DEFAULT_TRANSACTION_CLIENT_IP_RETURN = null;
            DEFAULT_PROFILE_METHOD_CLASS = null;
            DEFAULT_PROFILE_METHOD_SUPER = null;
            DEFAULT_PROFILE_METHOD_INTERFACE = null;
            DEFAULT_PROFILE_METHOD_PATTERN = null;
            DEFAULT_PROFILE_METHOD_IGNORE_CLASS = null;
            DEFAULT_PROFILE_METHOD_IGNORE_SUPER = null;
            DEFAULT_PROFILE_METHOD_IGNORE_INTERFACE = null;
            DEFAULT_PROFILE_METHOD_IGNORE_PATTERN = null;
            DEFAULT_PROFILE_METHOD_ACCESS = null;
            DEFAULT_PROFILE_METHOD_PARAM = null;
            DEFAULT_PROFILE_METHOD_RETURN = null;
            DEFAULT_PROFILE_SERVICE_CLASS = null;
            DEFAULT_PROFILE_SERVICE_SUPER = null;
            DEFAULT_PROFILE_SERVICE_INTERFACE = null;
            DEFAULT_PROFILE_SERVICE_PATTERN = null;
            DEFAULT_PROFILE_SERVICE_IGNORE_CLASS = null;
            DEFAULT_PROFILE_SERVICE_IGNORE_SUPER = null;
            DEFAULT_PROFILE_SERVICE_IGNORE_INTERFACE = null;
            DEFAULT_PROFILE_SERVICE_IGNORE_PATTERN = null;
            DEFAULT_PROFILE_SERVICE_ACCESS = null;
            DEFAULT_PROFILE_SERVICE_NAME_PARAM = null;
            DEFAULT_PROFILE_SERVICE_NAME_RETURN = null;
            DEFAULT_PROFILE_EXTERNALCALL_NAME_PARAM = null;
            DEFAULT_PROFILE_EXTERNALCALL_NAME_RETURN = null;
            DEFAULT_PROFILE_EXTERNALCALL_CLASS = null;
            DEFAULT_PROFILE_EXTERNALCALL_SUPER = null;
            DEFAULT_PROFILE_EXTERNALCALL_INTERFACE = null;
            DEFAULT_PROFILE_EXTERNALCALL_PATTERN = null;
            DEFAULT_PROFILE_EXTERNALCALL_IGNORE_CLASS = null;
            DEFAULT_PROFILE_EXTERNALCALL_IGNORE_SUPER = null;
            DEFAULT_PROFILE_EXTERNALCALL_IGNORE_INTERFACE = null;
            DEFAULT_PROFILE_EXTERNALCALL_IGNORE_PATTERN = null;
            DEFAULT_SERVICE_APPEND_NAMING_PARAM = null;
            DEFAULT_SERVICE_APPEND_NAMING_RETURN = null;
            DEFAULT_SERVICE_APPEND_NAMING_PATTERN = null;
            DEFAULT_SERVICE_APPEND_NAMING_CLASS = null;
            DEFAULT_SERVICE_APPEND_NAMING_SUPER = null;
            DEFAULT_SERVICE_APPEND_NAMING_INTERFACE = null;
            DEFAULT_SERVICE_APPEND_NAMING_IGNORE_CLASS = null;
            DEFAULT_SERVICE_APPEND_NAMING_IGNORE_SUPER = null;
            DEFAULT_SERVICE_APPEND_NAMING_IGNORE_INTERFACE = null;
            DEFAULT_SERVICE_APPEND_NAMING_IGNORE_PATTERN = null;
            DEFAULT_SERVICE_NAMING_BY_HTTP_HEADER = null;
            DEFAULT_APPEND_SERVICE_NAMING_BY_HTTP_HEADER = null;
            
            // Both initialisers are called here, after every assignment above, and
            // InitializeDefaultToMap runs before InitializeEnvOptionSet.
            InitializeDefaultToMap();
            InitializeEnvOptionSet();

        }

        /// <summary>
        /// Does nothing unless this instance is of kind Local. For each advanced key it compares
        /// this instance's value with the default configuration's and appends the value's string
        /// form to map only where they differ, so a key left at its default is never written.
        /// </summary>
        public void WriteLocalAdvancedSettings(StreamTMAP map)
        {
            if (Kind != ConfFileType.Local)
            {
                return;
            }

            IEnumerator iter = _advancedDefaultOptions.keys();
            while (iter.MoveNext())
            {
                // Keys that are not strings become null here and are skipped.
                string key = iter.Current as string;
                if (key != null)
                {
                    object newValue = GetValue(key);
                    object oldValue = AppConfig.Instance.DefaultConfig.GetValue(key);
                    bool isChange = IsSameConfigValue(newValue, oldValue) == false;
                    if (isChange)
                    {
                        // A multi-valued setting is passed as its whole list of strings, e.g. a
                        // string[] {"a","b"} becomes both entries under the one key.
                        map.AppendStrings(key, ConfigValueToStrings(newValue));
                    }
                }
            }
        }



        /// <summary>
        /// Same comparison as WriteLocalAdvancedSettings, but only for the Merged kind and across
        /// every key in the total default map.
        /// </summary>
        public void WriteSettings(StreamTMAP map)
        {
            if (Kind != ConfFileType.Merged)
            {
                return;
            }

            IEnumerator iter = _totalDefaultOptions.keys();
            while (iter.MoveNext())
            {
                string key = iter.Current as string;
                if (key != null)
                {
                    object newValue = GetValue(key);
                    object oldValue = AppConfig.Instance.DefaultConfig.GetValue(key);
                    bool isChange = IsSameConfigValue(newValue, oldValue) == false;
                    if (isChange)
                    {
                        map.AppendStrings(key, ConfigValueToStrings(newValue));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when s_debug is on and the debug flag set holds either the given
        /// condition or "All"; e.g. with flags {"All"} any condition passes, and with s_debug off
        /// nothing passes whatever the flags hold.
        /// </summary>
        internal static bool LogTest(string condition)
        {
            if (s_debug == false)
            {
                return false;
            }

            if (s_debugFlag.contains(condition))
            {
                return true;
            }

            if (s_debugFlag.contains("All"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the "key = value" text that Save compares and writes. Keys that
        /// AgentConfigSaveFile.Ignore accepts and keys whose value equals the default
        /// configuration's are left out.
        /// </summary>
        internal StringBuilder ChangedConfToString()
        {
            StringBuilder sb = new StringBuilder();
            IEnumerator iter = _totalDefaultOptions.keys();
            while (iter.MoveNext())
            {
                string key = iter.Current as string;
                if (AgentConfigSaveFile.Ignore(key))
                {
                    continue;
                }

                if (key != null)
                {
                    object newValue = GetValue(key);
                    object oldValue = AppConfig.Instance.DefaultConfig.GetValue(key);

                    bool isChange = IsSameConfigValue(newValue, oldValue) == false;
                    if (isChange)
                    {
                        // One line per string, so a setting with values {"a","b"} gives "k = a"
                        // and "k = b" on separate lines. Every line ends in a newline, so
                        // non-empty output always ends with one.
                        foreach (string aString in ConfigValueToStrings(newValue))
                        {
                            sb.Append($"{key} = {aString}{Environment.NewLine}");
                        }
                    }
                }
            }

            return sb;
        }

        /// <summary>
        /// fileChanged is true only when the stored text differed and a write was attempted. The
        /// outer catch logs any failure at debug level, so Save never throws to its caller.
        /// </summary>
        internal void Save(string fileName, out bool fileChanged)
        {
            fileChanged = false;

            IsDirty = false;
            try
            {
                // Building the text sits outside the inner try, so a failure here goes straight to
                // the outer catch and skips the HRESULT test.
                StringBuilder sb = ChangedConfToString();

                try
                {
                    string newText = sb.ToString();

                    // other configs만 남기고 base로 돌아간다. 그리고 비교한다.
                    string otherConfigs;
                    // For the server kind this yields only this instance's section; otherConfigs
                    // receives every other line of the file so the write can keep them.
                    string baseText = ReadAgentConfFile(Kind, fileName, out otherConfigs);
                    // The server section read back starts with the timestamp line and has no
                    // trailing newline; drop the former and restore the latter before comparing.
                    if (Kind == ConfFileType.Server && baseText.StartsWith("# ", StringComparison.Ordinal))
                    {
                        int eol = baseText.IndexOf(Environment.NewLine, StringComparison.Ordinal);
                        // Only the first line is dropped; if no newline follows it, the section
                        // held nothing but that line and compares as empty. Example: a section
                        // read back as "# stamp", newline, "k = v" becomes "k = v" plus a newline,
                        // which equals what ChangedConfToString produces for the same setting.
                        baseText = eol == -1 ? "" : baseText.Substring(eol + Environment.NewLine.Length) + Environment.NewLine;
                    }
                    // An exact ordinal string comparison; any difference in spacing or line
                    // endings counts as a change and leads to a rewrite.
                    if (baseText == newText)
                    {
                        // no changed
                        return;
                    }

                    fileChanged = true;

                    // The text is always written as UTF-8, whatever log_encoding holds.
                    WriteAgentConfFile(fileName, newText, otherConfigs, Encoding.UTF8);
                }
                catch (Exception e)
                {
                    // The HRESULT of the caught exception decides its fate: a match with the
                    // constant is logged as info and swallowed, and anything else is rethrown to
                    // the outer catch, where it is logged at debug level.
                    int hResult = Marshal.GetHRForException(e);
                    if (hResult != -2147024864) // file write conflict
                    {
                        throw;
                    }

                    Logger.info("COM003", fileName + ": already written!", false);
                }
            }
            catch (Exception e)
            {
                Logger.debug("COM003", "ConfValue.Save: " + e, true);
            }
        }

        /// <summary>
        /// Returns without writing when AppConfig.IgnoreConfigFile is set. Other kinds overwrite
        /// the whole file with newText; the server kind rebuilds the file around this instance's
        /// section.
        /// </summary>
        internal void WriteAgentConfFile(string fileName, string newText, string otherConfigs, Encoding encoding)
        {
            if (AppConfig.IgnoreConfigFile)
            {
                return;
            }

            // server.conf가 아닌것에는 Instance Id를 표시하지 않는다.
            if (Kind != ConfFileType.Server)
            {
                // overwrite mode
                AppConfig.ConfFileWriteAllText(fileName, newText, encoding);
                return;
            }

            int id = AppConfig.InstanceId;
            // HEADER and FOOTER are formatted with the instance id, so each instance finds only
            // its own section when ReadAgentConfFile splits the file.
            string header = string.Format(HEADER, id);
            string footer = string.Format(FOOTER, id);

            // The other lines come first and this instance's section is appended after them, so a
            // section that sat in the middle of the file moves to the end on each write. The
            // timestamp line is the one Save skips before comparing, and newText already ends with
            // a newline, so the footer starts on its own line. When otherConfigs is empty the file
            // begins with a blank line, which reads back as an empty other section and so stays
            // stable across saves.
            string fileContent = otherConfigs + Environment.NewLine +
                                 header + Environment.NewLine +
                                 "# " + DateTime.Now + Environment.NewLine +
                                 newText +
                                 footer + Environment.NewLine;

            AppConfig.ConfFileWriteAllText(fileName, fileContent, encoding);
        }

        /// <summary>
        /// A missing file gives "" for both the result and otherSettings. Kinds other than server
        /// get the whole file and an empty otherSettings.
        /// </summary>
        internal static string ReadAgentConfFile(ConfFileType kind, string fileName, out string otherSettings)
        {
            otherSettings = "";
            if (File.Exists(fileName) == false)
            {
                return "";
            }

            string content = File.ReadAllText(fileName);
            if (kind != ConfFileType.Server)
            {
                return content;
            }

            int id = AppConfig.InstanceId;
            string header = string.Format(HEADER, id);
            string footer = string.Format(FOOTER, id);

            // find & parsing
            bool found = false;
            // start is true while the reader is between a header and the next footer; found
            // records whether any header was seen at all.
            bool start = false;
            StringReader reader = new StringReader(content);
            List<string> ourConfigs = new List<string>();
            List<string> otherConfigs = new List<string>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // A line counts as header or footer if it contains that text anywhere; the marker
                // lines themselves go to neither list.
                if (line.IndexOf(header) != -1)
                {
                    start = true;
                    found = true;
                    continue;
                }

                if (line.IndexOf(footer) != -1)
                {
                    start = false;
                    continue;
                }

                // If a header has no footer after it, every remaining line is counted as this
                // instance's section. Lines from more than one header block would all be collected
                // together.
                if (start)
                {
                    ourConfigs.Add(line);
                }
                else
                {
                    otherConfigs.Add(line);
                }
            }

            // Lines are rejoined without a trailing newline, which is why Save restores one before
            // comparing.
            otherSettings = String.Join(Environment.NewLine, otherConfigs.ToArray());

            // With no header, the whole file is treated as other settings and the section is
            // empty, so Save sees a change whenever there is anything to write.
            if (found == false)
            {
                return "";
            }

            return String.Join(Environment.NewLine, ourConfigs.ToArray());
        }

        /// <summary>
        /// Adds one trimmed pattern to an existing array. The result is a new array only when
        /// something is added; otherwise the same oldValues reference comes back, which may be
        /// null. Duplicates are found through List.IndexOf, which uses StarPatternMatch's Equals.
        /// Example: old [a*] with " b* " gives [a*, b*], and with "a*" gives the original array.
        /// </summary>
        public static StarPatternMatch[] ToStarPatternMatchArray(StarPatternMatch[] oldValues, string txt)
        {
            if (string.IsNullOrEmpty(txt))
            {
                return oldValues;
            }

            List<StarPatternMatch> valueList = new List<StarPatternMatch>();

            if (oldValues != null && oldValues.Length > 0)
            {
                valueList.AddRange(oldValues);
            }

            // Text made only of whitespace passes the first check but is empty after trimming, so
            // no pattern is built and oldValues is returned.
            string aText = txt.Trim();
            if (string.IsNullOrEmpty(aText) == false)
            {
                StarPatternMatch aPatternMatch = new StarPatternMatch(aText);

                if (valueList.IndexOf(aPatternMatch) == -1)
                {
                    valueList.Add(aPatternMatch);
                    return valueList.ToArray();
                }
            }

            return oldValues;
        }

        /// <summary>
        /// Copy-on-add: oldValues is never modified. A new set holding the old entries plus
        /// newValue is returned, and the old set itself is returned when newValue is null, empty or
        /// already present. Example: {"A"} with "B" gives a new set {"A","B"}, and with "A" gives
        /// the original set.
        /// </summary>
        public static NoLockSet<string> ToConfigNoLockStringSet(NoLockSet<string> oldValues, string newValue)
        {
            if (string.IsNullOrEmpty(newValue))
            {
                return oldValues;
            }

            if (oldValues != null
                && oldValues.contains(newValue))
            {
                return oldValues;
            }

            NoLockSet<string> result = new NoLockSet<string>();

            if (oldValues != null)
            {
                result.AddSet(oldValues);
            }

            result.put(newValue);
            return result;
        }

        /// <summary>
        /// Adds newValue without trimming, using ordinal, case-sensitive string equality. A new
        /// array is returned only when something is added: old ["x"] with "X" gives ["x","X"], and
        /// with "x" gives the same reference.
        /// </summary>
        public static string[] ToStringArray(string[] oldValues, string newValue)
        {
            if (string.IsNullOrEmpty(newValue))
            {
                return oldValues;
            }

            List<string> valueList = new List<string>();

            if (oldValues != null)
            {
                valueList.AddRange(oldValues);
            }

            if (valueList.IndexOf(newValue) == -1)
            {
                valueList.Add(newValue);
                return valueList.ToArray();
            }

            return oldValues;
        }

        /// <summary>
        /// Defaults are used only when txt is null or empty. Otherwise each comma-separated piece
        /// is parsed and pieces that fail are dropped, so "1, x,3" gives [1,3], and "a,b" gives an
        /// empty array rather than defaultValues.
        /// </summary>
        public static int[] ToIntArray(string txt, int[] defaultValues)
        {
            if (string.IsNullOrEmpty(txt))
            {
                return defaultValues;
            }

            List<int> values = new List<int>();

            string[] texts = txt.Split(',');
            foreach (string aText in texts)
            {
                int value;
                // int.TryParse accepts leading and trailing whitespace, so " 3" parses as 3.
                if (int.TryParse(aText, out value))
                {
                    values.Add(value);
                }
            }

            return values.ToArray();
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false", ignoring case and surrounding whitespace;
        /// null or any other text, such as "1" or "yes", gives defaultValue.
        /// </summary>
        public static bool ToBool(string txt, bool defaultValue)
        {
            bool value;

            if (bool.TryParse(txt, out value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Values outside 0 to 255, e.g. "300", fail to parse and give defaultValue.
        /// </summary>
        public static byte ToByte(string txt, byte defaultValue)
        {
            byte value;

            if (byte.TryParse(txt, out value))
            {
                return value;
            }

            return defaultValue;
        }
        /// <summary>
        /// Succeeds only for a string of exactly one character; "FF", "" and null all give
        /// defaultValue.
        /// </summary>
        public static char ToChar(string txt, char defaultValue)
        {
            char value;

            if (char.TryParse(txt, out value))
            {
                return value;
            }

            return defaultValue;
        }
        /// <summary>
        /// Values outside the short range, e.g. "40000", give defaultValue.
        /// </summary>
        public static short ToShort(string txt, short defaultValue)
        {
            short value;

            if (short.TryParse(txt, out value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Out-of-range or non-numeric text gives defaultValue; e.g. "3000000000" is too large for
        /// an int.
        /// </summary>
        public static int ToInt32(string txt, int defaultValue)
        {
            int value;

            if (int.TryParse(txt, out value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Same pattern as ToInt32 over the long range.
        /// </summary>
        public static long ToInt64(string txt, long defaultValue)
        {
            long value;

            if (long.TryParse(txt, out value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Unlike the other converters there is no default value: empty text gives null, and
        /// anything else is handed to ConfigStringDictionary.InitializeFromString.
        /// </summary>
        public static ConfigStringDictionary ToConfigStringDict(string txt)
        {
            if (string.IsNullOrEmpty(txt))
            {
                return null;
            }

            ConfigStringDictionary dict = new ConfigStringDictionary();
            dict.InitializeFromString(txt);
            return dict;
        }

        /// <summary>
        /// Every value this instance holds for the key, in string form; a null value gives an empty
        /// array.
        /// </summary>
        internal string[] GetTextArray(string key)
        {
            List<string> valueList = ConfigValueToStrings(GetValue(key));
            return valueList.ToArray();
        }

        /// <summary>
        /// Returns 0 when the key has no value or its first string is not an integer, so 0 cannot
        /// be told apart from a missing setting.
        /// </summary>
        internal int GetTextAsInt(string key)
        {
            string txt = GetText(key);
            return ToInt32(txt, 0);
        }

        /// <summary>
        /// Only the first string is returned, so for an array setting such as {0,1000} the result
        /// is "0". When there are no values the result is an empty string, never null.
        /// </summary>
        internal string GetText(string key)
        {
            object value = GetValue(key);
            List<string> arValue = ConfigValueToStrings(value);

            if (arValue.Count == 0)
            {
                return string.Empty;
            }

            return arValue[0];
        }

        /// <summary>
        /// Keys outside the total default map always report false, whatever they hold; for known
        /// keys the result matches the comparison ChangedConfToString makes.
        /// </summary>
        internal bool HasChanged(string key)
        {
            bool valid = _totalDefaultOptions.containsKey(key);
            if (valid == false)
            {
                return false;
            }

            object newValue = GetValue(key);
            object oldValue = AppConfig.Instance.DefaultConfig.GetValue(key);

            return IsSameConfigValue(newValue, oldValue) == false;
        }

        /// <summary>
        /// Turns any stored value into a list of strings for writing and comparison, and null gives
        /// an empty list. Primitive values give one entry, e.g. true gives "True", which
        /// bool.TryParse reads back. Arrays give one entry per element, e.g. int[] {0,1000} gives
        /// "0" and "1000". Other types are matched by the switch below.
        /// </summary>
        public static List<string> ConfigValueToStrings(object configValue)
        {
            List<string> result = new List<string>();

            if (configValue == null)
            {
                return result;
            }

            Type tp = configValue.GetType();
            if (tp.IsPrimitive)
            {
                // config 소스 중 int 등 값이라면
                result.Add(configValue.ToString() ?? "");
            }
            else if (tp.IsArray)
            {
                // config 소스 중 string[] 등 값이라면
                var arValue = configValue as IEnumerable;

                if (arValue != null)
                {
                    foreach (object anElement in arValue)
                    {
                        if (anElement != null)
                        {
                            result.Add(anElement.ToString() ?? "");
                        }
                        else
                        {
                            // A null element becomes an empty string instead of being dropped, so
                            // the count and positions of entries match the array.
                            result.Add("");
                        }
                    }
                }
            }
            else
            {
                // Strings are not primitive, so they reach this switch. A type outside these four
                // cases, such as an enum, adds nothing and yields an empty list.
                switch (configValue)
                {
                    case string aText:  // config 소스 중 string 값이라면
                        result.Add(aText);
                        break;
                    case NoLockSet<string> noLockText:
                        // The set's entries come out in the order its ToArray returns them.
                        result.AddRange(noLockText.ToArray());
                        break;
                    case ConfigStringDictionary dictionary:
                        // A dictionary is written as a single entry, its whole ToString text.
                        result.Add(dictionary.ToString()!);
                        break;
                    case List<string> strings:
                        result.AddRange(strings);
                        break;
                }
            }

            return result;
        }

    }
}
