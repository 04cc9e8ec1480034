/*
 * Declares configuration key names as string constants, and, in AgentConfigIgnoreDef, a yes-or-no
 * test for whether a key belongs to a fixed subset of them. AgentConfigDef holds only public const
 * strings whose values spell their identifiers, so code can compare incoming key text against
 * them, including in switch case labels such as the one in AgentConfigSaveFile.Ignore.
 * AgentConfigIgnoreDef.hasName checks a key against its own list of string literals by exact,
 * case-sensitive equality. Its static string fields name the same keys as that list, but hasName
 * does not read them, so changing one does not change the other.
 */
namespace aries.control;
/// <summary>
/// Holds constants only, with no state or behavior. Because they are const, C# copies each value
/// into every place that uses it when that code is built, so a changed value reaches another
/// assembly only once that assembly is rebuilt. Each value equals its identifier letter for letter,
/// including case, as in logTimer or recorder_AgentThroughtput, and code that matches keys by
/// string equality sees exactly that spelling.
/// </summary>
public class AgentConfigDef
{
    /// <summary>
    /// All four keys in this group are in AgentConfigIgnoreDef.hasName's list, so hasName returns
    /// true for each of them.
    /// </summary>
    public const string appList_webApp = "appList_webApp";
    public const string appList_autoSelect = "appList_autoSelect";
    public const string appList_exclude_webApp = "appList_exclude_webApp";
    public const string custom_id_ruleset = "custom_id_ruleset";

    /// <summary>
    /// From this group, hasName accepts only SqlServerCe, skipMethod and excludeWellknownModule.
    /// PostgreSQL, ODPNET, ODPNETManaged, MicrosoftDataSqlClient, SqlXml, DB2, SAPNCO,
    /// SybaseAseClient and InterSystemsCache return false there. These values mix upper and lower
    /// case, so a key arriving as postgresql would not equal PostgreSQL under ordinal comparison.
    /// </summary>
    public const string PostgreSQL = "PostgreSQL";
    public const string ODPNET = "ODPNET";
    public const string ODPNETManaged = "ODPNETManaged";
    public const string MicrosoftDataSqlClient = "MicrosoftDataSqlClient";
    public const string SqlXml = "SqlXml";
    public const string DB2 = "DB2";
    public const string SqlServerCe = "SqlServerCe";
    /// <summary>
    /// A camel-cased key that hasName lists with this exact casing; skipmethod or skip_method would
    /// not match it.
    /// </summary>
    public const string skipMethod = "skipMethod";
    public const string excludeWellknownModule = "excludeWellknownModule";
    /// <summary>
    /// SAPNCO and enable_sapnco below are separate keys with different text, and hasName lists
    /// enable_sapnco but not SAPNCO.
    /// </summary>
    public const string SAPNCO = "SAPNCO";
    public const string SybaseAseClient = "SybaseAseClient";
    public const string InterSystemsCache = "InterSystemsCache";

    /// <summary>
    /// From this group, hasName accepts enable_sapnco, logger_buffer_size and
    /// resource_modification_check_directory_cache_file and rejects the rest. Matching is on the
    /// whole string, so listing the cache_file key does not extend to the other
    /// resource_modification keys that share its start:
    /// hasName("resource_modification_check_directory") returns false.
    /// </summary>
    public const string enable_sapnco = "enable_sapnco";
    public const string logger_buffer_size = "logger_buffer_size";
    public const string enable_oracle_managed_perf_counter = "enable_oracle_managed_perf_counter";
    public const string enable_resource_modification_directory_unit_trace = "enable_resource_modification_directory_unit_trace";
    public const string resource_modification_directory_check_interval = "resource_modification_directory_check_interval";
    public const string resource_modification_check_directory = "resource_modification_check_directory";
    public const string resource_modification_check_exclude_directory = "resource_modification_check_exclude_directory";
    public const string resource_modification_check_file_extension = "resource_modification_check_file_extension";
    public const string not_stored_modification_check_directory = "not_stored_modification_check_directory";
    public const string resource_modification_check_directory_depth_limit = "resource_modification_check_directory_depth_limit";
    /// <summary>
    /// The only resource_modification key for which hasName returns true.
    /// </summary>
    public const string resource_modification_check_directory_cache_file = "resource_modification_check_directory_cache_file";
    public const string enable_resource_modification_directory_by_hotdeploy = "enable_resource_modification_directory_by_hotdeploy";

    /// <summary>
    /// hasName's list contains every key from here through enable_db_pool_trace except
    /// enable_dotnet_core_event_trace.
    /// </summary>
    public const string fake_version = "fake_version";
    public const string stop_on_jit = "stop_on_jit";
    public const string stop_seconds = "stop_seconds";
    public const string stop_dump_action = "stop_dump_action";
    public const string stop_on_exception = "stop_on_exception";
    public const string auto_assigned_id = "auto_assigned_id";
    public const string aries_resolve_module = "aries_resolve_module";
    public const string enable_with_debugger = "enable_with_debugger";
    public const string enable_rejit = "enable_rejit";
    /// <summary>
    /// The key text is just debug. hasName matches whole strings, so debug, debugFlag, debugCommand
    /// and debug_adapter_load are four distinct entries there, and Debug with a capital letter
    /// matches none of them.
    /// </summary>
    public const string debug = "debug";
    public const string dump_packet_index = "dump_packet_index";
    public const string dump_packet_expected = "dump_packet_expected";
    /// <summary>
    /// Not in hasName's list, unlike the keys around it, so
    /// hasName("enable_dotnet_core_event_trace") returns false.
    /// </summary>
    public const string enable_dotnet_core_event_trace = "enable_dotnet_core_event_trace";
    /// <summary>
    /// logTimer, debugFlag and debugCommand appear in hasName with this same casing; logtimer or
    /// log_timer would not match.
    /// </summary>
    public const string logTimer = "logTimer";
    public const string debugFlag = "debugFlag";
    public const string debugCommand = "debugCommand";
    public const string ignore_loaded_type_filter = "ignore_loaded_type_filter";
    public const string enable_selfmon = "enable_selfmon";
    public const string enable_log_change_option = "enable_log_change_option";
    public const string enable_db_pool_trace = "enable_db_pool_trace";

    // recorders    
    public const string recorder_ActiveServiceSummary = "recorder_ActiveServiceSummary";
    /// <summary>
    /// Every recorder_ key in this block, including recorder_ActiveServiceSummary just above, is in
    /// hasName's list. recorder_AgentThroughtput is spelled the same way in both places, so any
    /// text compared against it must use that spelling.
    /// </summary>
    public const string recorder_AgentThroughtput = "recorder_AgentThroughtput";
    public const string recorder_SystemCpu = "recorder_SystemCpu";
    public const string recorder_SystemCpuDebug = "recorder_SystemCpuDebug";
    public const string recorder_SystemCoreCpu = "recorder_SystemCoreCpu";
    public const string recorder_SystemCoreCpuDebug = "recorder_SystemCoreCpuDebug";
    public const string recorder_DBConnectionRecorder = "recorder_DBConnectionRecorder";
    public const string recorder_HeapUsage = "recorder_HeapUsage";
    public const string recorder_HeapUsageDebug = "recorder_HeapUsageDebug";
    public const string recorder_SysMem = "recorder_SysMem";
    public const string recorder_SysMemDebug = "recorder_SysMemDebug";
    public const string recorder_PlatformObject = "recorder_PlatformObject";
    public const string recorder_ThreadCount = "recorder_ThreadCount";
    public const string recorder_DiskOrPartitionCollector = "recorder_DiskOrPartitionCollector";

    /// <summary>
    /// Of these startup_ and adapter_ keys, hasName accepts only startup_concurrent. startup_url,
    /// startup_duration and the three adapter_ keys return false.
    /// </summary>
    public const string startup_url = "startup_url";
    public const string startup_duration = "startup_duration";
    public const string startup_concurrent = "startup_concurrent";
    public const string adapter_revision = "adapter_revision";
    public const string adapter_http_service = "adapter_http_service";
    public const string adapter_service = "adapter_service";

    /// <summary>
    /// Accepted by hasName. The adapter_ keys above are not, because the list names each key in
    /// full rather than matching shared text.
    /// </summary>
    public const string debug_adapter_load = "debug_adapter_load";

    /// <summary>
    /// From this block, hasName accepts enable_default_handler and ignore_abort_exception. The
    /// viewstate_, dump_, output_, send_, application_ and async_ keys here all return false.
    /// </summary>
    public const string enable_default_handler = "enable_default_handler";
    public const string viewstate_trace = "viewstate_trace";
    public const string viewstate_trace_threshold = "viewstate_trace_threshold";
    public const string dump_http_query = "dump_http_query";
    public const string dump_diagnostics_trace_output = "dump_diagnostics_trace_output";
    public const string output_exception_message = "output_exception_message"; 
    public const string ignore_abort_exception = "ignore_abort_exception";
    public const string send_transaction_in_application_thread = "send_transaction_in_application_thread";
    public const string application_start_point = "application_start_point";
    public const string async_task_trace = "async_task_trace";

    /// <summary>
    /// Of the complus keys, only disable_complus_resource_leak is in hasName's list. complus_trace,
    /// complus_inplace_call_trace and the two enable_complus_ keys return false.
    /// </summary>
    public const string complus_trace = "complus_trace";
    public const string complus_inplace_call_trace = "complus_inplace_call_trace";
    public const string enable_complus_as_external_call = "enable_complus_as_external_call";
    public const string enable_complus_ctor_dispose = "enable_complus_ctor_dispose";
    public const string disable_complus_resource_leak = "disable_complus_resource_leak";

    /// <summary>
    /// hasName accepts webrequest_trace and aspcompat_trace but not netremoting_trace.
    /// </summary>
    public const string netremoting_trace = "netremoting_trace";
    public const string webrequest_trace = "webrequest_trace";
    public const string aspcompat_trace = "aspcompat_trace";

    /// <summary>
    /// None of the xmldoc_ keys is in hasName's list.
    /// </summary>
    public const string xmldoc_trace = "xmldoc_trace";
    public const string xmldoc_trace_content = "xmldoc_trace_content";
    public const string xmldoc_trace_content_url_patterns = "xmldoc_trace_content_url_patterns";
    public const string xmldoc_trace_content_max_length = "xmldoc_trace_content_max_length";

    /// <summary>
    /// trace_socket is the only key in this group that hasName accepts. enable_socket_wrapper,
    /// smtp_send_trace and wcf_trace return false.
    /// </summary>
    public const string trace_socket = "trace_socket";
    public const string enable_socket_wrapper = "enable_socket_wrapper";
    public const string smtp_send_trace = "smtp_send_trace";
    public const string wcf_trace = "wcf_trace";

    /// <summary>
    /// enable_guid_in_wcf, wcf_params, loadrequest_trace_threshold, logtrace_threshold and
    /// aries_service_port are all absent from hasName's list.
    /// </summary>
    public const string enable_guid_in_wcf = "enable_guid_in_wcf";

    public const string wcf_params = "wcf_params";
    public const string loadrequest_trace_threshold = "loadrequest_trace_threshold";
    public const string logtrace_threshold = "logtrace_threshold";

    public const string aries_service_port = "aries_service_port";

    /// <summary>
    /// All three set_ keys are in hasName's list.
    /// </summary>
    public const string set_min_worker_threads = "set_min_worker_threads";
    public const string set_min_iocp_threads = "set_min_iocp_threads";
    public const string set_service_point_manager = "set_service_point_manager";

    /// <summary>
    /// All six keys in this group, including alternative_inst_id and server_alive_check_udp_port,
    /// are in hasName's list.
    /// </summary>
    public const string domain_id = "domain_id";
    public const string inst_id = "inst_id";
    public const string alternative_inst_id = "alternative_inst_id";
    public const string server_address = "server_address";
    public const string server_port = "server_port";
    public const string server_alive_check_udp_port = "server_alive_check_udp_port";

    /// <summary>
    /// The first ten keys here, inst_id_pool through inst_name, are in hasName's list. None of the
    /// keys from add_hostname_to_application_name through resp_thread_count is.
    /// </summary>
    public const string inst_id_pool = "inst_id_pool";
    public const string daily_profiler_log = "daily_profiler_log";
    public const string log_encoding = "log_encoding";
    public const string log_rotation = "log_rotation";
    public const string log_max_age = "log_max_age";
    public const string log_max_size = "log_max_size";
    public const string log_dir = "log_dir";
    /// <summary>
    /// The value is the bare word enable. hasName matches it only as a whole key, so it does not
    /// cover the many enable_ keys in this class: hasName("enable") returns true, while
    /// hasName("enable_sql_trace") returns false.
    /// </summary>
    public const string enable = "enable";
    public const string enable_jit = "enable_jit";
    public const string inst_name = "inst_name";
    public const string add_hostname_to_application_name = "add_hostname_to_application_name";
    public const string topology_mode = "topology_mode";
    public const string topology_http_header_key = "topology_http_header_key";
    public const string enable_http_only_for_wmonid_cookie = "enable_http_only_for_wmonid_cookie";
    public const string enable_secure_for_wmonid_cookie = "enable_secure_for_wmonid_cookie";
    public const string expire_date_for_wmonid_cookie = "expire_date_for_wmonid_cookie";
    public const string enable_network_encrypt = "enable_network_encrypt";
    public const string tcp_io_timeout = "tcp_io_timeout";
    public const string tcp_send_buffer_size = "tcp_send_buffer_size";
    public const string send_thread_count = "send_thread_count";
    public const string resp_thread_count = "resp_thread_count";

    /// <summary>
    /// From here through enable_externalcall_exception_event, no key is in hasName's list, so
    /// hasName returns false for each one.
    /// </summary>
    public const string enable_sherpa_oracle = "enable_sherpa_oracle";
    public const string enable_sherpa_mssql = "enable_sherpa_mssql";
    public const string enable_sherpa_mssql_stored_procedure = "enable_sherpa_mssql_stored_procedure";

    public const string min_sql_time_to_collect = "min_sql_time_to_collect";
    public const string min_sql_fetch_time_to_collect = "min_sql_fetch_time_to_collect";
    public const string min_sql_time_to_collect_parameter = "min_sql_time_to_collect_parameter";
    public const string collect_db_open_close_message = "collect_db_open_close_message";
    public const string max_number_of_method = "max_number_of_method";
    public const string max_number_of_text = "max_number_of_text";
    public const string max_number_of_sql = "max_number_of_sql";
    public const string max_number_of_stack = "max_number_of_stack";
    public const string enable_connection_leak_trace = "enable_connection_leak_trace";
    public const string sql_fetch_warning_count = "sql_fetch_warning_count";
    public const string stacktrace_by_sqltime = "stacktrace_by_sqltime";
    public const string enable_parse_sql = "enable_parse_sql";
    public const string enable_parse_sql_tablename = "enable_parse_sql_tablename";
    public const string url_additional_request_keys = "url_additional_request_keys";
    public const string wmonid_cookie_domain = "wmonid_cookie_domain";
    public const string using_remote_address_for_wmonid = "using_remote_address_for_wmonid";
    public const string remote_address_header_key = "remote_address_header_key";
    public const string remote_address_header_key_delimiter = "remote_address_header_key_delimiter";
    public const string remote_address_header_key_idx = "remote_address_header_key_idx";
    public const string enable_trace_http_user_agent = "enable_trace_http_user_agent";
    public const string guid_http_header_key = "guid_http_header_key";
    public const string enable_guid_from_txid = "enable_guid_from_txid";
    public const string guid_max_length = "guid_max_length";
    public const string enable_method_exception_event = "enable_method_exception_event";
    public const string enable_sql_exception_event = "enable_sql_exception_event";
    public const string enable_externalcall_exception_event = "enable_externalcall_exception_event";


    /// <summary>
    /// In this long block, hasName accepts only valrebex_front_encoding, send_recv_queue_max_size,
    /// profile_cpu, profile_compiler_generated and profile_dynamic. Every other key through
    /// service_append_naming_use_first_execute returns false.
    /// </summary>
    public const string enable_sql_trace = "enable_sql_trace";
    public const string enable_mongodb_trace = "enable_mongodb_trace";
    public const string ignore_sql_trace_service = "ignore_sql_trace_service";
    public const string enable_multi_tier_trace = "enable_multi_tier_trace";
    public const string mongodb_collect_object_base_length = "mongodb_collect_object_base_length";
    public const string mongodb_collect_object_base_elapsed_time = "mongodb_collect_object_base_elapsed_time";
    public const string profile_http_header = "profile_http_header";
    public const string profile_http_header_all = "profile_http_header_all";
    public const string profile_http_parameter = "profile_http_parameter";
    public const string http_post_request_tracking_list = "http_post_request_tracking_list";
    public const string profile_http_value_length = "profile_http_value_length";
    public const string ignore_url_post_request_parsing_prefix = "ignore_url_post_request_parsing_prefix";
    public const string ignore_url_postfix = "ignore_url_postfix";
    public const string ignore_url = "ignore_url";
    public const string ignore_url_prefix = "ignore_url_prefix";
    public const string ignore_complus_call_pattern = "ignore_complus_call_pattern";
    public const string ignore_user_agent_header = "ignore_user_agent_header";
    public const string enable_reject_log = "enable_reject_log";
    public const string include_query_string_in_reject_log = "include_query_string_in_reject_log";
    public const string request_reject_type = "request_reject_type";
    public const string request_reject_message = "request_reject_message";
    public const string request_reject_redirect_url = "request_reject_redirect_url";
    public const string ip_filter = "ip_filter";
    public const string active_interval = "active_interval";
    public const string dump_active_service = "dump_active_service";
    public const string dump_active_service_over_count = "dump_active_service_over_count";
    public const string enable_valrebex_front = "enable_valrebex_front";
    /// <summary>
    /// The only key for which AgentConfigSaveFile.Ignore returns true. Ignore uses this constant as
    /// a switch case label, which C# allows only because it is const; a static or readonly field
    /// would not compile there. It is not in hasName's list, and Ignore does not match the
    /// neighboring valrebex_ keys.
    /// </summary>
    public const string valrebex_front_js = "valrebex_front_js";
    public const string valrebex_front_response_url = "valrebex_front_response_url";
    public const string enable_valrebex_front_hosting_url = "enable_valrebex_front_hosting_url";
    public const string valrebex_front_hosting_url = "valrebex_front_hosting_url";
    public const string valrebex_front_only = "valrebex_front_only";
    /// <summary>
    /// Unlike the other valrebex_ keys, this one is in hasName's list, as is
    /// send_recv_queue_max_size next to it.
    /// </summary>
    public const string valrebex_front_encoding = "valrebex_front_encoding";
    public const string send_recv_queue_max_size = "send_recv_queue_max_size";
    public const string service_dump_dir = "service_dump_dir";
    public const string service_dump_callstack_limit = "service_dump_callstack_limit";
    public const string enable_auto_stack_trace = "enable_auto_stack_trace";
    public const string auto_stack_trace_threshold = "auto_stack_trace_threshold";
    public const string auto_stack_trace_interval = "auto_stack_trace_interval";
    public const string auto_stack_trace_collect_count = "auto_stack_trace_collect_count";
    public const string callstack_sourceinfo = "callstack_sourceinfo";
    public const string callstack_max_instant_queue = "callstack_max_instant_queue";
    public const string callstack_max_auto_queue = "callstack_max_auto_queue";
    public const string callstack_timeout = "callstack_timeout";
    public const string kubernetes_cluster = "kubernetes_cluster";
    public const string kubernetes_namespace = "kubernetes_namespace";
    public const string replace_url_regex = "replace_url_regex";
    public const string profile_max_size = "profile_max_size";
    public const string profile_method_cpu = "profile_method_cpu";
    public const string profile_db_cpu = "profile_db_cpu";
    public const string profile_externalcall_cpu = "profile_externalcall_cpu";
    /// <summary>
    /// profile_cpu, profile_compiler_generated and profile_dynamic are in hasName's list.
    /// profile_method_cpu, profile_db_cpu, profile_externalcall_cpu and profile_getset_property,
    /// which sit beside them, are not.
    /// </summary>
    public const string profile_cpu = "profile_cpu";
    public const string profile_compiler_generated = "profile_compiler_generated";
    public const string profile_getset_property = "profile_getset_property";
    public const string profile_dynamic = "profile_dynamic";
    /// <summary>
    /// None of the repetitive_call_ keys is in hasName's list.
    /// </summary>
    public const string repetitive_call_reject_type = "repetitive_call_reject_type";
    public const string repetitive_call_check_only_transaction_without_wmonid = "repetitive_call_check_only_transaction_without_wmonid";
    public const string enable_repetitive_call_observation = "enable_repetitive_call_observation";
    public const string repetitive_call_allowed_ip_address = "repetitive_call_allowed_ip_address";
    public const string repetitive_call_blocked_ip_address = "repetitive_call_blocked_ip_address";
    public const string repetitive_call_limit_count = "repetitive_call_limit_count";
    public const string repetitive_call_check_only_same_url_call = "repetitive_call_check_only_same_url_call";
    public const string repetitive_call_reject_redirect_url = "repetitive_call_reject_redirect_url";
    public const string repetitive_call_check_second_time = "repetitive_call_check_second_time";
    public const string repetitive_call_reject_message = "repetitive_call_reject_message";
    public const string profile_method_parameter_value_length = "profile_method_parameter_value_length";
    public const string profile_method_return_value_length = "profile_method_return_value_length";
    public const string sql_profile_bind_param_length = "sql_profile_bind_param_length";
    public const string service_append_naming_use_first_execute = "service_append_naming_use_first_execute";

    /// <summary>
    /// No key from here to the end of the class is in hasName's list, and
    /// AgentConfigSaveFile.Ignore returns false for all of them.
    /// </summary>
    public const string profile_externalcall_nested = "profile_externalcall_nested";

    public const string profile_service_ntype = "profile_service_ntype";
    public const string profile_externalcall_ntype = "profile_externalcall_ntype";
    public const string profile_service_append_ntype = "profile_service_append_ntype";
    public const string service_append_naming_ntype = "service_append_naming_ntype";
    public const string service_user_param = "service_user_param";
    public const string service_guid_param = "service_guid_param";
    public const string service_user_return = "service_user_return";
    public const string service_guid_return = "service_guid_return";
    public const string transaction_client_ip_parameter = "transaction_client_ip_parameter";
    public const string transaction_client_ip_return = "transaction_client_ip_return";


    /// <summary>
    /// The profile_method, profile_service, profile_externalcall and service_append_naming groups
    /// reuse suffixes such as _class, _super, _interface, _pattern and their _ignore_ forms. Each
    /// one is still a separate string, and nothing in this class links one group's key to
    /// another's.
    /// </summary>
    public const string profile_method_class = "profile_method_class";
    public const string profile_method_super = "profile_method_super";
    public const string profile_method_interface = "profile_method_interface";
    public const string profile_method_pattern = "profile_method_pattern";
    public const string profile_method_ignore_class = "profile_method_ignore_class";
    public const string profile_method_ignore_super = "profile_method_ignore_super";
    public const string profile_method_ignore_interface = "profile_method_ignore_interface";
    public const string profile_method_ignore_pattern = "profile_method_ignore_pattern";
    public const string profile_method_access = "profile_method_access";
    public const string profile_method_param = "profile_method_param";
    public const string profile_method_return = "profile_method_return";

    public const string profile_service_class = "profile_service_class";
    public const string profile_service_super = "profile_service_super";
    public const string profile_service_interface = "profile_service_interface";
    public const string profile_service_pattern = "profile_service_pattern";
    public const string profile_service_ignore_class = "profile_service_ignore_class";
    public const string profile_service_ignore_super = "profile_service_ignore_super";
    public const string profile_service_ignore_interface = "profile_service_ignore_interface";
    public const string profile_service_ignore_pattern = "profile_service_ignore_pattern";
    public const string profile_service_access = "profile_service_access";
    public const string profile_service_name_param = "profile_service_name_param";
    public const string profile_service_name_return = "profile_service_name_return";

    /// <summary>
    /// This group lists its name_param and name_return keys before its class and pattern keys. The
    /// order of constants has no effect, since each one stands alone.
    /// </summary>
    public const string profile_externalcall_name_param = "profile_externalcall_name_param";
    public const string profile_externalcall_name_return = "profile_externalcall_name_return";
    public const string profile_externalcall_class = "profile_externalcall_class";
    public const string profile_externalcall_super = "profile_externalcall_super";
    public const string profile_externalcall_interface = "profile_externalcall_interface";
    public const string profile_externalcall_pattern = "profile_externalcall_pattern";
    public const string profile_externalcall_ignore_class = "profile_externalcall_ignore_class";
    public const string profile_externalcall_ignore_super = "profile_externalcall_ignore_super";
    public const string profile_externalcall_ignore_interface = "profile_externalcall_ignore_interface";
    public const string profile_externalcall_ignore_pattern = "profile_externalcall_ignore_pattern";

    public const string service_append_naming_param = "service_append_naming_param";
    public const string service_append_naming_return = "service_append_naming_return";
    public const string service_append_naming_pattern = "service_append_naming_pattern";
    public const string service_append_naming_class = "service_append_naming_class";
    public const string service_append_naming_super = "service_append_naming_super";
    public const string service_append_naming_interface = "service_append_naming_interface";
    public const string service_append_naming_ignore_class = "service_append_naming_ignore_class";
    public const string service_append_naming_ignore_super = "service_append_naming_ignore_super";
    public const string service_append_naming_ignore_interface = "service_append_naming_ignore_interface";
    public const string service_append_naming_ignore_pattern = "service_append_naming_ignore_pattern";
    public const string service_naming_by_http_header = "service_naming_by_http_header";
    public const string append_service_naming_by_http_header = "append_service_naming_by_http_header";
    public const string limit_number_of_active_service = "limit_number_of_active_service";
    public const string high_priority_url_for_plc_group = "high_priority_url_for_plc_group";
    public const string low_priority_url_for_plc_group = "low_priority_url_for_plc_group";
}

/// <summary>
/// Holds a fixed set of key names twice: as string literals in the hasName switch and as static
/// string fields. Each key it lists also exists as an AgentConfigDef constant with identical text.
/// The switch uses literals rather than those constants, so editing an AgentConfigDef value does
/// not change what hasName matches.
/// </summary>
internal class AgentConfigIgnoreDef
{
    /// <summary>
    /// Returns true when value exactly equals one of the listed keys. A C# switch on a string uses
    /// ordinal, case-sensitive equality, so hasName("log_dir") is true and hasName("LOG_DIR") is
    /// false. A null value matches no case and also returns false. The order of the case labels
    /// does not affect the result.
    /// </summary>
    public static bool hasName(string value)
    {
        switch (value)
        {
            // All labels share one body, so adding a key means adding a case here. C# rejects a
            // label repeated within one switch, so each key can appear only once.
            case "appList_webApp":
            case "enable_selfmon":
            case "server_address":
            case "appList_autoSelect":
            case "logger_buffer_size":
            case "recorder_SystemCpu":
            case "recorder_HeapUsage":
            case "startup_concurrent":
            case "debug_adapter_load":
            case "daily_profiler_log":
            case "appList_exclude_webApp":
            case "excludeWellknownModule":
            case "recorder_SystemCoreCpu":
            case "enable_default_handler":
            case "ignore_abort_exception":
            case "set_min_worker_threads":
            case "custom_id_ruleset":
            case "stop_on_exception":
            case "dump_packet_index":
            case "SqlServerCe":
            case "stop_on_jit":
            case "server_port":
            case "log_max_age":
            case "profile_cpu":
            case "skipMethod":
            case "enable_jit":
            case "enable_sapnco":
            case "resource_modification_check_directory_cache_file":
            case "fake_version":
            case "stop_seconds":
            case "enable_rejit":
            case "debugCommand":
            case "trace_socket":
            case "inst_id_pool":
            case "log_encoding":
            case "log_rotation":
            case "log_max_size":
            case "stop_dump_action":
            case "auto_assigned_id":
            case "webrequest_trace":
            case "aries_resolve_module":
            case "enable_with_debugger":
            case "dump_packet_expected":
            case "enable_db_pool_trace":
            case "recorder_SysMemDebug":
            case "recorder_ThreadCount":
            case "set_min_iocp_threads":
            case "debug":
            case "logTimer":
            case "debugFlag":
            case "domain_id":
            case "inst_name":
            case "ignore_loaded_type_filter":
            case "recorder_AgentThroughtput":
            case "set_service_point_manager":
            case "enable_log_change_option":
            case "send_recv_queue_max_size":
            case "recorder_ActiveServiceSummary":
            case "recorder_DBConnectionRecorder":
            case "disable_complus_resource_leak":
            case "recorder_SystemCpuDebug":
            case "recorder_HeapUsageDebug":
            case "recorder_PlatformObject":
            case "valrebex_front_encoding":
            case "recorder_SystemCoreCpuDebug":
            case "server_alive_check_udp_port":
            case "recorder_SysMem":
            case "aspcompat_trace":
            case "profile_dynamic":
            case "recorder_DiskOrPartitionCollector":
            case "inst_id":
            case "log_dir":
            case "alternative_inst_id":
            case "enable":
            case "profile_compiler_generated":
                // Reached by any listed key.
                return true;
            default:
                // Unlisted keys leave the switch here and reach the false below.
                break;
        }
        return false;
    }

    /// <summary>
    /// These fields carry the same 75 key names as the switch above. hasName never reads them, so
    /// they do not affect its result. Unlike AgentConfigDef's members they are static fields, not
    /// const, so they cannot serve as case labels.
    /// </summary>
    public static string appList_webApp = "appList_webApp";
    public static string appList_autoSelect = "appList_autoSelect";
    public static string appList_exclude_webApp = "appList_exclude_webApp";
    public static string custom_id_ruleset = "custom_id_ruleset";
    public static string SqlServerCe = "SqlServerCe";
    public static string skipMethod = "skipMethod";
    public static string excludeWellknownModule = "excludeWellknownModule";

    public static string enable_sapnco = "enable_sapnco";
    public static string logger_buffer_size = "logger_buffer_size";
    public static string resource_modification_check_directory_cache_file = "resource_modification_check_directory_cache_file";
    public static string fake_version = "fake_version";
    public static string stop_on_jit = "stop_on_jit";
    public static string stop_seconds = "stop_seconds";
    public static string stop_dump_action = "stop_dump_action";
    public static string stop_on_exception = "stop_on_exception";
    public static string auto_assigned_id = "auto_assigned_id";
    public static string aries_resolve_module = "aries_resolve_module";
    public static string enable_with_debugger = "enable_with_debugger";
    public static string enable_rejit = "enable_rejit";
    public static string debug = "debug";
    public static string dump_packet_index = "dump_packet_index";
    public static string dump_packet_expected = "dump_packet_expected";
    public static string logTimer = "logTimer";
    public static string debugFlag = "debugFlag";
    public static string debugCommand = "debugCommand";
    public static string ignore_loaded_type_filter = "ignore_loaded_type_filter";
    public static string enable_selfmon = "enable_selfmon";
    public static string enable_log_change_option = "enable_log_change_option";
    public static string enable_db_pool_trace = "enable_db_pool_trace";

    /// <summary>
    /// These names match the full recorder_ set in AgentConfigDef.
    /// </summary>
    public static string recorder_ActiveServiceSummary = "recorder_ActiveServiceSummary";
    public static string recorder_AgentThroughtput = "recorder_AgentThroughtput";
    public static string recorder_SystemCpu = "recorder_SystemCpu";
    public static string recorder_SystemCpuDebug = "recorder_SystemCpuDebug";
    public static string recorder_SystemCoreCpu = "recorder_SystemCoreCpu";
    public static string recorder_SystemCoreCpuDebug = "recorder_SystemCoreCpuDebug";
    public static string recorder_DBConnectionRecorder = "recorder_DBConnectionRecorder";
    public static string recorder_HeapUsage = "recorder_HeapUsage";
    public static string recorder_HeapUsageDebug = "recorder_HeapUsageDebug";
    public static string recorder_SysMem = "recorder_SysMem";
    public static string recorder_SysMemDebug = "recorder_SysMemDebug";
    public static string recorder_PlatformObject = "recorder_PlatformObject";
    public static string recorder_ThreadCount = "recorder_ThreadCount";
    public static string recorder_DiskOrPartitionCollector = "recorder_DiskOrPartitionCollector";
    public static string startup_concurrent = "startup_concurrent";
    public static string debug_adapter_load = "debug_adapter_load";

    public static string enable_default_handler = "enable_default_handler";

    public static string ignore_abort_exception = "ignore_abort_exception";

    public static string disable_complus_resource_leak = "disable_complus_resource_leak";
    public static string webrequest_trace = "webrequest_trace";
    public static string aspcompat_trace = "aspcompat_trace";

    public static string trace_socket = "trace_socket";

    public static string set_min_worker_threads = "set_min_worker_threads";
    public static string set_min_iocp_threads = "set_min_iocp_threads";
    public static string set_service_point_manager = "set_service_point_manager";

    public static string domain_id = "domain_id";
    public static string inst_id = "inst_id";
    public static string alternative_inst_id = "alternative_inst_id";
    public static string server_address = "server_address";
    public static string server_port = "server_port";
    public static string server_alive_check_udp_port = "server_alive_check_udp_port";

    public static string inst_id_pool = "inst_id_pool";
    public static string daily_profiler_log = "daily_profiler_log";
    public static string log_encoding = "log_encoding";
    public static string log_rotation = "log_rotation";
    public static string log_max_age = "log_max_age";
    public static string log_max_size = "log_max_size";
    public static string log_dir = "log_dir";
    public static string enable = "enable";
    public static string enable_jit = "enable_jit";
    public static string inst_name = "inst_name";

    public static string valrebex_front_encoding = "valrebex_front_encoding";
    public static string send_recv_queue_max_size = "send_recv_queue_max_size";


    /// <summary>
    /// The last three names, matching the profile_ keys that hasName accepts.
    /// </summary>
    public static string profile_cpu = "profile_cpu";
    public static string profile_compiler_generated = "profile_compiler_generated";
    public static string profile_dynamic = "profile_dynamic";
}
