/*
 * Exposes the merged application configuration as a flat set of static, read-only properties on
 * ConfValue, so callers write ConfValue.s_name instead of reaching into AppConfig.Merged. Each
 * property is an expression-bodied getter that forwards to the member of AppConfig.Merged whose
 * name is the property name without the s_ prefix; for example, s_server_port reads
 * AppConfig.Merged.server_port. Nothing is cached, converted or checked here. Every access
 * evaluates AppConfig.Merged again, so a property reflects whatever object AppConfig.Merged yields
 * at the moment of the read. Any defaulting, parsing or range checking of these values has to
 * happen where the merged configuration is built.
 */
using aries.config;
using aries.util;
namespace aries.control {
    public partial class ConfValue {
        /// <summary>
        /// Array-valued settings are returned exactly as the merged member yields them, with no
        /// null-to-empty substitution. If the merged configuration can leave a list unset, callers
        /// that iterate s_appList_webApp or any other string[] property here must handle a null
        /// result themselves.
        /// </summary>
        public static string[] s_appList_webApp => AppConfig.Merged.appList_webApp;
        /// <summary>
        /// s_appList_autoSelect is read independently of the two app lists around it. Any rule that
        /// combines them, such as auto-selecting only when s_appList_webApp is empty, has to live
        /// in the caller.
        /// </summary>
        public static bool s_appList_autoSelect => AppConfig.Merged.appList_autoSelect;
        public static string[] s_appList_exclude_webApp => AppConfig.Merged.appList_exclude_webApp;
        /// <summary>
        /// A single raw string; no parsing of the ruleset happens in this getter.
        /// </summary>
        public static string s_custom_id_ruleset => AppConfig.Merged.custom_id_ruleset;
        /// <summary>
        /// The properties from s_PostgreSQL through s_InterSystemsCache all use the same string[]
        /// pass-through shape. To add another one, add a member with a matching type to the merged
        /// configuration. Then add a line here whose name is that member name with the s_ prefix,
        /// keeping the naming rule every property in this class follows.
        /// </summary>
        public static string[] s_PostgreSQL => AppConfig.Merged.PostgreSQL;
        public static string[] s_ODPNET => AppConfig.Merged.ODPNET;
        public static string[] s_ODPNETManaged => AppConfig.Merged.ODPNETManaged;
        public static string[] s_MicrosoftDataSqlClient => AppConfig.Merged.MicrosoftDataSqlClient;
        public static string[] s_SqlXml => AppConfig.Merged.SqlXml;
        public static string[] s_DB2 => AppConfig.Merged.DB2;
        public static string[] s_SqlServerCe => AppConfig.Merged.SqlServerCe;
        /// <summary>
        /// s_skipMethod and s_excludeWellknownModule share the string[] shape of the neighbouring
        /// lists, but each reads its own member; none of these getters merges or deduplicates
        /// lists.
        /// </summary>
        public static string[] s_skipMethod => AppConfig.Merged.skipMethod;
        public static string[] s_excludeWellknownModule => AppConfig.Merged.excludeWellknownModule;
        public static string[] s_SAPNCO => AppConfig.Merged.SAPNCO;
        public static string[] s_SybaseAseClient => AppConfig.Merged.SybaseAseClient;
        public static string[] s_InterSystemsCache => AppConfig.Merged.InterSystemsCache;
        /// <summary>
        /// s_enable_sapnco is a separate bool from the s_SAPNCO array above. Reading one never
        /// reads or checks the other, so the two can disagree (flag off with a non-empty list) and
        /// callers decide which wins.
        /// </summary>
        public static bool s_enable_sapnco => AppConfig.Merged.enable_sapnco;
        /// <summary>
        /// Integer settings pass through without clamping. A zero or negative logger_buffer_size
        /// reaches the caller unchanged, so any minimum must be enforced when the merged value is
        /// produced or where it is used.
        /// </summary>
        public static int s_logger_buffer_size => AppConfig.Merged.logger_buffer_size;
        public static bool s_enable_oracle_managed_perf_counter => AppConfig.Merged.enable_oracle_managed_perf_counter;
        public static bool s_enable_resource_modification_directory_unit_trace => AppConfig.Merged.enable_resource_modification_directory_unit_trace;
        /// <summary>
        /// The check interval is a bare int with no unit conversion here; whatever unit the merged
        /// configuration stores is what callers receive.
        /// </summary>
        public static int s_resource_modification_directory_check_interval => AppConfig.Merged.resource_modification_directory_check_interval;
        /// <summary>
        /// The include list, exclude list, extension list and not-stored list for modification
        /// checking are four independent reads. No overlap between include and exclude directories
        /// is resolved in this getter.
        /// </summary>
        public static string[] s_resource_modification_check_directory => AppConfig.Merged.resource_modification_check_directory;
        public static string[] s_resource_modification_check_exclude_directory => AppConfig.Merged.resource_modification_check_exclude_directory;
        public static string[] s_resource_modification_check_file_extension => AppConfig.Merged.resource_modification_check_file_extension;
        public static string[] s_not_stored_modification_check_directory => AppConfig.Merged.not_stored_modification_check_directory;
        /// <summary>
        /// The depth limit is handed on as stored; this getter treats zero or a negative value no
        /// differently from a positive one.
        /// </summary>
        public static int s_resource_modification_check_directory_depth_limit => AppConfig.Merged.resource_modification_check_directory_depth_limit;
        /// <summary>
        /// The cache file path is returned as a raw string with no normalization or existence
        /// check.
        /// </summary>
        public static string s_resource_modification_check_directory_cache_file => AppConfig.Merged.resource_modification_check_directory_cache_file;
        public static bool s_enable_resource_modification_directory_by_hotdeploy => AppConfig.Merged.enable_resource_modification_directory_by_hotdeploy;
        public static string s_fake_version => AppConfig.Merged.fake_version;
        /// <summary>
        /// s_stop_on_jit and s_stop_on_exception are strings while s_stop_seconds is an int and
        /// s_stop_dump_action is a string. The four are separate reads, so a caller that acts on
        /// several of them should take them from one AppConfig.Merged object to keep them
        /// consistent.
        /// </summary>
        public static string s_stop_on_jit => AppConfig.Merged.stop_on_jit;
        public static int s_stop_seconds => AppConfig.Merged.stop_seconds;
        public static string s_stop_dump_action => AppConfig.Merged.stop_dump_action;
        public static string s_stop_on_exception => AppConfig.Merged.stop_on_exception;
        public static string[] s_auto_assigned_id => AppConfig.Merged.auto_assigned_id;
        public static string s_aries_resolve_module => AppConfig.Merged.aries_resolve_module;
        public static bool s_enable_with_debugger => AppConfig.Merged.enable_with_debugger;
        public static bool s_enable_rejit => AppConfig.Merged.enable_rejit;
        public static bool s_debug => AppConfig.Merged.debug;
        /// <summary>
        /// s_dump_packet_index (int[]) and s_dump_packet_expected (string[]) are read
        /// independently. Nothing here checks that the two arrays have matching lengths, so a
        /// caller that pairs them by position must guard against one being shorter or null.
        /// </summary>
        public static int[] s_dump_packet_index => AppConfig.Merged.dump_packet_index;
        public static string[] s_dump_packet_expected => AppConfig.Merged.dump_packet_expected;
        public static bool s_enable_dotnet_core_event_trace => AppConfig.Merged.enable_dotnet_core_event_trace;
		/*
        Debug Conf
        */
        public static int s_logTimer => AppConfig.Merged.logTimer;
        /// <summary>
        /// The NoLockSet&lt;string&gt; instance is returned as the merged configuration yields it;
        /// lookups and their semantics come from that type, not from this getter.
        /// </summary>
        public static NoLockSet<string> s_debugFlag => AppConfig.Merged.debugFlag;
        /// <summary>
        /// A raw command string; no parsing or validation takes place here.
        /// </summary>
        public static string s_debugCommand => AppConfig.Merged.debugCommand;
		/*
        ETC conf
        */
        public static bool s_ignore_loaded_type_filter => AppConfig.Merged.ignore_loaded_type_filter;
        /// <summary>
        /// These flags sit under the ETC heading but use the same pass-through as every other
        /// property in this class.
        /// </summary>
        public static bool s_enable_selfmon => AppConfig.Merged.enable_selfmon;
        public static bool s_enable_log_change_option => AppConfig.Merged.enable_log_change_option;
        public static bool s_enable_db_pool_trace => AppConfig.Merged.enable_db_pool_trace;
		//end, Debug conf

        /*
        Recorder Conf
        */
        public static bool s_recorder_ActiveServiceSummary => AppConfig.Merged.recorder_ActiveServiceSummary;
        /// <summary>
        /// Each recorder flag and its Debug counterpart are separate bools. For example,
        /// s_recorder_SystemCpu false and s_recorder_SystemCpuDebug true are both returned as
        /// stored. Any rule that a Debug flag matters only when its base flag is on belongs to the
        /// caller.
        /// </summary>
        public static bool s_recorder_AgentThroughtput => AppConfig.Merged.recorder_AgentThroughtput;
        public static bool s_recorder_SystemCpu => AppConfig.Merged.recorder_SystemCpu;
        public static bool s_recorder_SystemCpuDebug => AppConfig.Merged.recorder_SystemCpuDebug;
        public static bool s_recorder_SystemCoreCpu => AppConfig.Merged.recorder_SystemCoreCpu;
        public static bool s_recorder_SystemCoreCpuDebug => AppConfig.Merged.recorder_SystemCoreCpuDebug;
        public static bool s_recorder_DBConnectionRecorder => AppConfig.Merged.recorder_DBConnectionRecorder;
        public static bool s_recorder_HeapUsage => AppConfig.Merged.recorder_HeapUsage;
        public static bool s_recorder_HeapUsageDebug => AppConfig.Merged.recorder_HeapUsageDebug;
        public static bool s_recorder_SysMem => AppConfig.Merged.recorder_SysMem;
        public static bool s_recorder_SysMemDebug => AppConfig.Merged.recorder_SysMemDebug;
        public static bool s_recorder_PlatformObject => AppConfig.Merged.recorder_PlatformObject;
        public static bool s_recorder_ThreadCount => AppConfig.Merged.recorder_ThreadCount;
        public static bool s_recorder_DiskOrPartitionCollector => AppConfig.Merged.recorder_DiskOrPartitionCollector;
        /*
        End,Recorder Conf
        */ 


        /*
        Adavice Conf
        */

        public static string s_startup_url => AppConfig.Merged.startup_url;
        /// <summary>
        /// Startup URL, duration and concurrency are three independent reads. A duration or
        /// concurrency of zero passes through untouched.
        /// </summary>
        public static int s_startup_duration => AppConfig.Merged.startup_duration;
        public static int s_startup_concurrent => AppConfig.Merged.startup_concurrent;
		
		//AdapterConfigure
        public static int s_adapter_revision => AppConfig.Merged.adapter_revision;
        /// <summary>
        /// The adapter service names are raw strings. No lookup or loading happens on read, so a
        /// bad name only surfaces where a caller uses it.
        /// </summary>
        public static string s_adapter_http_service => AppConfig.Merged.adapter_http_service;
        public static string s_adapter_service => AppConfig.Merged.adapter_service;
        public static bool s_debug_adapter_load => AppConfig.Merged.debug_adapter_load;
		public static bool s_enable_default_handler => AppConfig.Merged.enable_default_handler;
		//WebAdapter
        public static bool s_viewstate_trace => AppConfig.Merged.viewstate_trace;
        /// <summary>
        /// The viewstate threshold is an int returned as stored, separate from the
        /// s_viewstate_trace flag that sits above it.
        /// </summary>
        public static int s_viewstate_trace_threshold => AppConfig.Merged.viewstate_trace_threshold;
        public static bool s_dump_http_query => AppConfig.Merged.dump_http_query;
		//End.AdapterConfigure

        public static bool s_dump_diagnostics_trace_output => AppConfig.Merged.dump_diagnostics_trace_output;
        /// <summary>
        /// These trace and behaviour switches are plain bools; each call reads the current merged
        /// value, so code that checks one twice in a single operation may see different answers if
        /// AppConfig.Merged changes in between.
        /// </summary>
        public static bool s_output_exception_message => AppConfig.Merged.output_exception_message;
        public static bool s_ignore_abort_exception => AppConfig.Merged.ignore_abort_exception;
        public static bool s_send_transaction_in_application_thread => AppConfig.Merged.send_transaction_in_application_thread;
        public static string s_application_start_point => AppConfig.Merged.application_start_point;
        public static bool s_async_task_trace => AppConfig.Merged.async_task_trace;
        public static bool s_complus_trace => AppConfig.Merged.complus_trace;
        public static bool s_complus_inplace_call_trace => AppConfig.Merged.complus_inplace_call_trace;
        public static bool s_enable_complus_as_external_call => AppConfig.Merged.enable_complus_as_external_call;
        public static bool s_enable_complus_ctor_dispose => AppConfig.Merged.enable_complus_ctor_dispose;
        public static bool s_disable_complus_resource_leak => AppConfig.Merged.disable_complus_resource_leak;
        public static bool s_netremoting_trace => AppConfig.Merged.netremoting_trace;
        public static bool s_webrequest_trace => AppConfig.Merged.webrequest_trace;
        public static bool s_aspcompat_trace => AppConfig.Merged.aspcompat_trace;
        public static bool s_xmldoc_trace => AppConfig.Merged.xmldoc_trace;
        public static bool s_xmldoc_trace_content => AppConfig.Merged.xmldoc_trace_content;
        /// <summary>
        /// Unlike most list settings, these URL patterns arrive as StarPatternMatch[] rather than
        /// raw strings. The pattern objects are whatever the merged configuration built, and this
        /// getter does no matching itself.
        /// </summary>
        public static StarPatternMatch[] s_xmldoc_trace_content_url_patterns => AppConfig.Merged.xmldoc_trace_content_url_patterns;
        /// <summary>
        /// The content length cap is an int passed through without a lower bound.
        /// </summary>
        public static int s_xmldoc_trace_content_max_length => AppConfig.Merged.xmldoc_trace_content_max_length;
        public static bool s_trace_socket => AppConfig.Merged.trace_socket;
        public static bool s_enable_socket_wrapper => AppConfig.Merged.enable_socket_wrapper;
        public static bool s_smtp_send_trace => AppConfig.Merged.smtp_send_trace;
        public static bool s_wcf_trace => AppConfig.Merged.wcf_trace;
        public static bool s_enable_guid_in_wcf => AppConfig.Merged.enable_guid_in_wcf;
        /// <summary>
        /// Returns the merged ConfigStringDictionary as is. Key lookup behaviour, including on
        /// missing keys, is defined by that type.
        /// </summary>
        public static ConfigStringDictionary s_wcf_params => AppConfig.Merged.wcf_params;
        public static int s_loadrequest_trace_threshold => AppConfig.Merged.loadrequest_trace_threshold;

        /// <summary>
        /// Thresholds, port and thread minimums in this group are ints with no range checks here; a
        /// port outside 0–65535 or a negative thread count reaches the caller unchanged.
        /// </summary>
        public static int s_logtrace_threshold => AppConfig.Merged.logtrace_threshold;
        public static int s_aries_service_port => AppConfig.Merged.aries_service_port;
        public static int s_set_min_worker_threads => AppConfig.Merged.set_min_worker_threads;
        public static int s_set_min_iocp_threads => AppConfig.Merged.set_min_iocp_threads;
        public static int s_set_service_point_manager => AppConfig.Merged.set_service_point_manager;

        /// <summary>
        /// domain_id, inst_id and alternative_inst_id are declared short. An expression-bodied
        /// property needs its expression to convert implicitly to the declared type, so if the
        /// merged members became int these lines would stop compiling until the types here are
        /// changed too.
        /// </summary>
        public static short s_domain_id => AppConfig.Merged.domain_id;
        public static short s_inst_id => AppConfig.Merged.inst_id;
        public static short s_alternative_inst_id => AppConfig.Merged.alternative_inst_id;
        /// <summary>
        /// A caller that needs address and port together makes two separate reads of
        /// AppConfig.Merged, once here and once through s_server_port. If AppConfig.Merged yields a
        /// different object between the two reads, the pair can mix old and new values. Reading
        /// AppConfig.Merged once and taking both members from that object gives a consistent pair.
        /// </summary>
        public static string s_server_address => AppConfig.Merged.server_address;

        public static int s_server_port => AppConfig.Merged.server_port;
        public static int s_server_alive_check_udp_port => AppConfig.Merged.server_alive_check_udp_port;

        /// <summary>
        /// Another short-typed value; the same type-compatibility rule as domain_id applies.
        /// </summary>
        public static short s_inst_id_pool => AppConfig.Merged.inst_id_pool;
        public static bool s_daily_profiler_log => AppConfig.Merged.daily_profiler_log;
        public static string s_log_encoding => AppConfig.Merged.log_encoding;
        public static bool s_log_rotation => AppConfig.Merged.log_rotation;
        /// <summary>
        /// s_log_max_age is a short and s_log_max_size the only long in this class. Both pass
        /// through with no unit conversion.
        /// </summary>
        public static short s_log_max_age => AppConfig.Merged.log_max_age;
        public static long s_log_max_size => AppConfig.Merged.log_max_size;
        public static string s_log_dir => AppConfig.Merged.log_dir;

        /// <summary>
        /// s_enable and s_enable_jit are independent bools; nothing here makes one imply the other.
        /// </summary>
        public static bool s_enable => AppConfig.Merged.enable;
        public static bool s_enable_jit => AppConfig.Merged.enable_jit;
        public static string s_inst_name => AppConfig.Merged.inst_name;
        public static bool s_add_hostname_to_application_name => AppConfig.Merged.add_hostname_to_application_name;
        
        /// <summary>
        /// The topology flag and header key are read separately; an empty or null key is returned
        /// as stored even when s_topology_mode is true.
        /// </summary>
        public static bool s_topology_mode => AppConfig.Merged.topology_mode;
        public static string s_topology_http_header_key => AppConfig.Merged.topology_http_header_key;

        /// <summary>
        /// The cookie flags and the expiry int are separate reads; the expiry value is not
        /// range-checked here.
        /// </summary>
        public static bool s_enable_http_only_for_wmonid_cookie => AppConfig.Merged.enable_http_only_for_wmonid_cookie;
        public static bool s_enable_secure_for_wmonid_cookie => AppConfig.Merged.enable_secure_for_wmonid_cookie;
        public static int s_expire_date_for_wmonid_cookie => AppConfig.Merged.expire_date_for_wmonid_cookie;
        public static bool s_enable_network_encrypt => AppConfig.Merged.enable_network_encrypt;
        /// <summary>
        /// Timeout and buffer size are ints passed through without checks for zero or negative
        /// values.
        /// </summary>
        public static int s_tcp_io_timeout => AppConfig.Merged.tcp_io_timeout;
        public static int s_tcp_send_buffer_size => AppConfig.Merged.tcp_send_buffer_size;

        /// <summary>
        /// Send and response thread counts come straight from the merged configuration; zero is
        /// returned as is.
        /// </summary>
        public static int s_send_thread_count => AppConfig.Merged.send_thread_count;
        public static int s_resp_thread_count => AppConfig.Merged.resp_thread_count;

        public static bool s_enable_sherpa_oracle => AppConfig.Merged.enable_sherpa_oracle;
        public static bool s_enable_sherpa_mssql => AppConfig.Merged.enable_sherpa_mssql;
        public static bool s_enable_sherpa_mssql_stored_procedure => AppConfig.Merged.enable_sherpa_mssql_stored_procedure;
        /// <summary>
        /// The minimum-time thresholds are ints returned unchanged, so a threshold of zero reaches
        /// callers as zero.
        /// </summary>
        public static int s_min_sql_time_to_collect => AppConfig.Merged.min_sql_time_to_collect;
        public static int s_min_sql_fetch_time_to_collect => AppConfig.Merged.min_sql_fetch_time_to_collect;
        public static int s_min_sql_time_to_collect_parameter => AppConfig.Merged.min_sql_time_to_collect_parameter;
        public static bool s_collect_db_open_close_message => AppConfig.Merged.collect_db_open_close_message;
        /// <summary>
        /// The max_number_of limits are independent ints; no getter here ties them to each other or
        /// enforces a floor.
        /// </summary>
        public static int s_max_number_of_method => AppConfig.Merged.max_number_of_method;
        public static int s_max_number_of_text => AppConfig.Merged.max_number_of_text;
        public static int s_max_number_of_sql => AppConfig.Merged.max_number_of_sql;
        public static int s_max_number_of_stack => AppConfig.Merged.max_number_of_stack;

        public static bool s_enable_connection_leak_trace => AppConfig.Merged.enable_connection_leak_trace;
        /// <summary>
        /// The fetch warning count and stack-trace-by-time value are bare ints with no unit
        /// conversion here.
        /// </summary>
        public static int s_sql_fetch_warning_count => AppConfig.Merged.sql_fetch_warning_count;
        public static int s_stacktrace_by_sqltime => AppConfig.Merged.stacktrace_by_sqltime;
        public static bool s_enable_parse_sql => AppConfig.Merged.enable_parse_sql;
        public static bool s_enable_parse_sql_tablename => AppConfig.Merged.enable_parse_sql_tablename;
        /// <summary>
        /// The additional request keys list is returned as the merged string[]; no trimming or case
        /// folding happens here.
        /// </summary>
        public static string[] s_url_additional_request_keys => AppConfig.Merged.url_additional_request_keys;
        public static string s_wmonid_cookie_domain => AppConfig.Merged.wmonid_cookie_domain;

        /// <summary>
        /// Header key, delimiter and index are three independent reads. Nothing here checks that
        /// the index fits the number of pieces the delimiter would produce, or that it is
        /// non-negative, so callers splitting the header must bound it.
        /// </summary>
        public static bool s_using_remote_address_for_wmonid => AppConfig.Merged.using_remote_address_for_wmonid;
        public static string s_remote_address_header_key => AppConfig.Merged.remote_address_header_key;
        public static string s_remote_address_header_key_delimiter => AppConfig.Merged.remote_address_header_key_delimiter;
        public static int s_remote_address_header_key_idx => AppConfig.Merged.remote_address_header_key_idx;
        public static bool s_enable_trace_http_user_agent => AppConfig.Merged.enable_trace_http_user_agent;
        /// <summary>
        /// The GUID header key, the txid flag and the max length are separate reads; a max length
        /// of zero or less is not rejected here.
        /// </summary>
        public static string s_guid_http_header_key => AppConfig.Merged.guid_http_header_key;
        public static bool s_enable_guid_from_txid => AppConfig.Merged.enable_guid_from_txid;
        public static int s_guid_max_length => AppConfig.Merged.guid_max_length;

        /// <summary>
        /// The three exception-event flags are independent of s_enable_sql_trace and each other;
        /// callers combine them as they need.
        /// </summary>
        public static bool s_enable_method_exception_event => AppConfig.Merged.enable_method_exception_event;
        public static bool s_enable_sql_exception_event => AppConfig.Merged.enable_sql_exception_event;
        public static bool s_enable_externalcall_exception_event => AppConfig.Merged.enable_externalcall_exception_event;
        public static bool s_enable_sql_trace => AppConfig.Merged.enable_sql_trace;
        public static bool s_enable_mongodb_trace => AppConfig.Merged.enable_mongodb_trace;
        /// <summary>
        /// The service ignore set is a NoLockSet&lt;string&gt; handed back as the merged
        /// configuration yields it.
        /// </summary>
        public static NoLockSet<string> s_ignore_sql_trace_service => AppConfig.Merged.ignore_sql_trace_service;

        public static bool s_enable_multi_tier_trace => AppConfig.Merged.enable_multi_tier_trace;

        /// <summary>
        /// Both MongoDB collection limits are ints passed through without clamping.
        /// </summary>
        public static int s_mongodb_collect_object_base_length => AppConfig.Merged.mongodb_collect_object_base_length;
        public static int s_mongodb_collect_object_base_elapsed_time => AppConfig.Merged.mongodb_collect_object_base_elapsed_time;
        /// <summary>
        /// s_profile_http_header (a list) and s_profile_http_header_all (a bool) are separate
        /// reads. Which one takes precedence when both are set is decided by the caller.
        /// </summary>
        public static string[] s_profile_http_header => AppConfig.Merged.profile_http_header;
        public static bool s_profile_http_header_all => AppConfig.Merged.profile_http_header_all;
        public static string[] s_profile_http_parameter => AppConfig.Merged.profile_http_parameter;
        public static string[] s_http_post_request_tracking_list => AppConfig.Merged.http_post_request_tracking_list;

        /// <summary>
        /// The value length cap is an int with no lower bound applied here.
        /// </summary>
        public static int s_profile_http_value_length => AppConfig.Merged.profile_http_value_length;
        public static string[] s_ignore_url_post_request_parsing_prefix => AppConfig.Merged.ignore_url_post_request_parsing_prefix;

        /// <summary>
        /// The URL ignore settings use two different shapes: the postfix and prefix rules are
        /// string[], while exact URLs come as a NoLockSet&lt;string&gt;. Callers must query each
        /// with its own API.
        /// </summary>
        public static string[] s_ignore_url_postfix => AppConfig.Merged.ignore_url_postfix;
        public static NoLockSet<string> s_ignore_url => AppConfig.Merged.ignore_url;
        public static string[] s_ignore_url_prefix => AppConfig.Merged.ignore_url_prefix;

        /// <summary>
        /// Both ignore lists pass through as string[] with no pattern compilation on read.
        /// </summary>
        public static string[] s_ignore_complus_call_pattern => AppConfig.Merged.ignore_complus_call_pattern;
        public static string[] s_ignore_user_agent_header => AppConfig.Merged.ignore_user_agent_header;

        public static bool s_enable_reject_log => AppConfig.Merged.enable_reject_log;
        public static bool s_include_query_string_in_reject_log => AppConfig.Merged.include_query_string_in_reject_log;
        /// <summary>
        /// The reject type is a bare int. Message and redirect URL are separate string reads, so an
        /// unset redirect URL is returned as stored whatever the type says.
        /// </summary>
        public static int s_request_reject_type => AppConfig.Merged.request_reject_type;
        public static string s_request_reject_message => AppConfig.Merged.request_reject_message;
        public static string s_request_reject_redirect_url => AppConfig.Merged.request_reject_redirect_url;
        /// <summary>
        /// The IP filter list is returned as raw strings; no address parsing happens in this
        /// getter.
        /// </summary>
        public static string[] s_ip_filter => AppConfig.Merged.ip_filter;

        /// <summary>
        /// s_active_interval is an int[] returned as stored; its length is not checked here.
        /// </summary>
        public static int[] s_active_interval => AppConfig.Merged.active_interval;
        public static int s_dump_active_service => AppConfig.Merged.dump_active_service;
        public static int s_dump_active_service_over_count => AppConfig.Merged.dump_active_service_over_count;
        /// <summary>
        /// The valrebex_front settings are seven independent reads. The hosting URL string is
        /// returned even when its enable flag is false.
        /// </summary>
        public static bool s_enable_valrebex_front => AppConfig.Merged.enable_valrebex_front;
        public static string s_valrebex_front_js => AppConfig.Merged.valrebex_front_js;
        public static string s_valrebex_front_response_url => AppConfig.Merged.valrebex_front_response_url;
        public static bool s_enable_valrebex_front_hosting_url => AppConfig.Merged.enable_valrebex_front_hosting_url;
        public static string s_valrebex_front_hosting_url => AppConfig.Merged.valrebex_front_hosting_url;
        public static bool s_valrebex_front_only => AppConfig.Merged.valrebex_front_only;
        public static string s_valrebex_front_encoding => AppConfig.Merged.valrebex_front_encoding;
        /// <summary>
        /// The queue size, dump directory and callstack limit pass through without range or path
        /// checks.
        /// </summary>
        public static int s_send_recv_queue_max_size => AppConfig.Merged.send_recv_queue_max_size;
        public static string s_service_dump_dir => AppConfig.Merged.service_dump_dir;
        public static int s_service_dump_callstack_limit => AppConfig.Merged.service_dump_callstack_limit;

        /// <summary>
        /// The auto stack trace threshold, interval and count are separate ints with no checks for
        /// zero or negative values.
        /// </summary>
        public static bool s_enable_auto_stack_trace => AppConfig.Merged.enable_auto_stack_trace;
        public static int s_auto_stack_trace_threshold => AppConfig.Merged.auto_stack_trace_threshold;
        public static int s_auto_stack_trace_interval => AppConfig.Merged.auto_stack_trace_interval;
        public static int s_auto_stack_trace_collect_count => AppConfig.Merged.auto_stack_trace_collect_count;
        public static bool s_callstack_sourceinfo => AppConfig.Merged.callstack_sourceinfo;
        /// <summary>
        /// Queue limits and timeout are plain ints handed on unchanged.
        /// </summary>
        public static int s_callstack_max_instant_queue => AppConfig.Merged.callstack_max_instant_queue;
        public static int s_callstack_max_auto_queue => AppConfig.Merged.callstack_max_auto_queue;
        public static int s_callstack_timeout => AppConfig.Merged.callstack_timeout;

        /// <summary>
        /// Cluster and namespace are raw strings and may be returned empty or null exactly as
        /// merged.
        /// </summary>
        public static string s_kubernetes_cluster => AppConfig.Merged.kubernetes_cluster;
        public static string s_kubernetes_namespace => AppConfig.Merged.kubernetes_namespace;

        /// <summary>
        /// Returned as a raw string. No Regex object is built here, so an invalid pattern only
        /// fails where a caller compiles it.
        /// </summary>
        public static string s_replace_url_regex => AppConfig.Merged.replace_url_regex;

        /*for service*/
        public static int s_profile_max_size => AppConfig.Merged.profile_max_size;
        /// <summary>
        /// The per-kind CPU profiling flags and the general s_profile_cpu are independent bools;
        /// this getter applies no rule linking them.
        /// </summary>
        public static bool s_profile_method_cpu => AppConfig.Merged.profile_method_cpu;
        public static bool s_profile_db_cpu => AppConfig.Merged.profile_db_cpu;
        public static bool s_profile_externalcall_cpu => AppConfig.Merged.profile_externalcall_cpu;
        public static bool s_profile_cpu => AppConfig.Merged.profile_cpu;
        public static bool s_profile_compiler_generated => AppConfig.Merged.profile_compiler_generated;
        public static bool s_profile_getset_property => AppConfig.Merged.profile_getset_property;
        public static bool s_profile_dynamic => AppConfig.Merged.profile_dynamic;

        /// <summary>
        /// The only byte-typed property in this class; a wider merged type would break the implicit
        /// conversion this line needs.
        /// </summary>
        public static byte s_repetitive_call_reject_type => AppConfig.Merged.repetitive_call_reject_type;
        public static bool s_repetitive_call_check_only_transaction_without_wmonid => AppConfig.Merged.repetitive_call_check_only_transaction_without_wmonid;
        public static bool s_enable_repetitive_call_observation => AppConfig.Merged.enable_repetitive_call_observation;
        /// <summary>
        /// The allowed and blocked IP lists are separate reads. An address in both is returned in
        /// both, and the caller decides which list wins.
        /// </summary>
        public static string[] s_repetitive_call_allowed_ip_address => AppConfig.Merged.repetitive_call_allowed_ip_address;
        public static string[] s_repetitive_call_blocked_ip_address => AppConfig.Merged.repetitive_call_blocked_ip_address;
        /// <summary>
        /// Limit count and check window are ints with no floor applied here; the reject message and
        /// redirect URL are raw strings.
        /// </summary>
        public static int s_repetitive_call_limit_count => AppConfig.Merged.repetitive_call_limit_count;
        public static bool s_repetitive_call_check_only_same_url_call => AppConfig.Merged.repetitive_call_check_only_same_url_call;
        public static string s_repetitive_call_reject_redirect_url => AppConfig.Merged.repetitive_call_reject_redirect_url;
        public static int s_repetitive_call_check_second_time => AppConfig.Merged.repetitive_call_check_second_time;
        public static string s_repetitive_call_reject_message => AppConfig.Merged.repetitive_call_reject_message;

        /// <summary>
        /// The value-length caps are ints passed through unchanged, including zero or negative
        /// values.
        /// </summary>
        public static int s_profile_method_parameter_value_length => AppConfig.Merged.profile_method_parameter_value_length;
        public static int s_profile_method_return_value_length => AppConfig.Merged.profile_method_return_value_length;
        public static int s_sql_profile_bind_param_length => AppConfig.Merged.sql_profile_bind_param_length;

        /// <summary>
        /// A single flag read on each access like every other property here.
        /// </summary>
        public static bool s_service_append_naming_use_first_execute => AppConfig.Merged.service_append_naming_use_first_execute;

        public static bool s_profile_externalcall_nested => AppConfig.Merged.profile_externalcall_nested;
        /// <summary>
        /// The ntype settings are chars; each getter returns the merged char as stored without
        /// checking it against any set of allowed codes.
        /// </summary>
        public static char s_profile_service_ntype => AppConfig.Merged.profile_service_ntype;
        public static char s_profile_externalcall_ntype => AppConfig.Merged.profile_externalcall_ntype;
        public static char s_profile_service_append_ntype => AppConfig.Merged.profile_service_append_ntype;
        public static char s_service_append_naming_ntype => AppConfig.Merged.service_append_naming_ntype;

        /// <summary>
        /// The user and GUID parameter and return lists are four independent string[] reads.
        /// </summary>
        public static string[] s_service_user_param => AppConfig.Merged.service_user_param;
        public static string[] s_service_guid_param => AppConfig.Merged.service_guid_param;
        public static string[] s_service_user_return => AppConfig.Merged.service_user_return;
        public static string[] s_service_guid_return => AppConfig.Merged.service_guid_return;

        /// <summary>
        /// The client IP parameter and return lists are read separately and may differ in length.
        /// </summary>
        public static string[] s_transaction_client_ip_parameter => AppConfig.Merged.transaction_client_ip_parameter;
        public static string[] s_transaction_client_ip_return => AppConfig.Merged.transaction_client_ip_return;

        /// <summary>
        /// The method selection lists by class, super, interface and pattern are independent
        /// string[] reads; how they combine is decided by their consumers.
        /// </summary>
        public static string[] s_profile_method_class => AppConfig.Merged.profile_method_class;
        public static string[] s_profile_method_super => AppConfig.Merged.profile_method_super;
        public static string[] s_profile_method_interface => AppConfig.Merged.profile_method_interface;
        public static string[] s_profile_method_pattern => AppConfig.Merged.profile_method_pattern;

        /// <summary>
        /// The ignore lists mirror the selection lists above but are separate members, so an entry
        /// in both is returned in both.
        /// </summary>
        public static string[] s_profile_method_ignore_class => AppConfig.Merged.profile_method_ignore_class;
        public static string[] s_profile_method_ignore_super => AppConfig.Merged.profile_method_ignore_super;
        public static string[] s_profile_method_ignore_interface => AppConfig.Merged.profile_method_ignore_interface;
        public static string[] s_profile_method_ignore_pattern => AppConfig.Merged.profile_method_ignore_pattern;

        /// <summary>
        /// Access, parameter and return filters are passed through as raw strings with no parsing.
        /// </summary>
        public static string[] s_profile_method_access => AppConfig.Merged.profile_method_access;
        public static string[] s_profile_method_param => AppConfig.Merged.profile_method_param;
        public static string[] s_profile_method_return => AppConfig.Merged.profile_method_return;

        /// <summary>
        /// The service selection lists follow the same pass-through pattern as the method lists.
        /// </summary>
        public static string[] s_profile_service_class => AppConfig.Merged.profile_service_class;
        public static string[] s_profile_service_super => AppConfig.Merged.profile_service_super;
        public static string[] s_profile_service_interface => AppConfig.Merged.profile_service_interface;
        public static string[] s_profile_service_pattern => AppConfig.Merged.profile_service_pattern;

        /// <summary>
        /// The service ignore lists are read independently of the service selection lists above.
        /// </summary>
        public static string[] s_profile_service_ignore_class => AppConfig.Merged.profile_service_ignore_class;
        public static string[] s_profile_service_ignore_super => AppConfig.Merged.profile_service_ignore_super;
        public static string[] s_profile_service_ignore_interface => AppConfig.Merged.profile_service_ignore_interface;
    }
}
