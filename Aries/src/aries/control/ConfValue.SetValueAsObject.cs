/*
 * Sets one configuration member at a time from a string key and an untyped value, and separately
 * reports whether a key takes a list of values. SetValueAsObject matches the key against a fixed
 * set of names. Each name maps to exactly one member with the same name, and the value is cast to
 * that member's type before it is assigned. The caller must therefore already have turned raw text
 * into the right CLR type (bool, int, short, long, byte, char, string, an array, or a set or
 * dictionary object). IsMultiValue is a static lookup over its own fixed key list and returns a
 * flag without reading or writing any member. Neither method calls the other and they share no
 * state, so a caller can ask IsMultiValue first when deciding how to build the value it then
 * passes to SetValueAsObject.
 */
using aries.config;
using aries.util;
using System;
using System.Collections.Concurrent;


namespace aries.control
{
    public partial class ConfValue
    {
        /// <summary>
        /// Assigns exactly one member per call. The key picks a case, the case casts value to that
        /// member's declared type and stores it, and any earlier value is overwritten, so calling
        /// twice with the same key keeps the last value. A key that matches no case, including a
        /// null key, falls out of the switch and the call does nothing, with no exception or return
        /// value to signal it. The cast runs before the assignment, so a value of the wrong type
        /// throws and leaves the member as it was. No other member is touched, so a failed call
        /// never leaves a half-applied change.
        /// </summary>
        public void SetValueAsObject(String key, object value)
        {
            // C# string switches use ordinal, case-sensitive equality, so "Debug" or "debug " does
            // not match the "debug" case. Callers must pass each key exactly as spelled in these
            // labels, and a misspelled key is ignored rather than reported.
            switch (key)
            {
                // Casting to a reference type such as String[] does not copy. The member ends up
                // pointing at the very array the caller passed, so later writes into that array by
                // the caller change the stored setting too. A null value passes the cast and
                // stores null. An object[] that is not really a String[] at run time throws
                // InvalidCastException.
                case "appList_webApp":
                    appList_webApp = (String[])value;
                    break;
                case "appList_autoSelect":
                    // Casting object to Boolean unboxes, which needs a boxed bool. The text "true"
                    // or a boxed 1 throws InvalidCastException, and a null value throws
                    // NullReferenceException because there is nothing to unbox. The same holds for
                    // every Boolean case below.
                    appList_autoSelect = (Boolean)value;
                    break;
                case "appList_exclude_webApp":
                    appList_exclude_webApp = (String[])value;
                    break;
                case "custom_id_ruleset":
                    // A String cast accepts only a string or null. Null is stored as is, so code
                    // reading custom_id_ruleset cannot assume it is non-null after this call. A
                    // number or a char passed here throws InvalidCastException instead of being
                    // turned into text.
                    custom_id_ruleset = (String)value;
                    break;
                // From here through InterSystemsCache every key takes a String[], and each of
                // these keys also returns true from IsMultiValue. An empty array is accepted and
                // stored, and nothing in this method tells it apart from a list that was never
                // filled.
                case "PostgreSQL":
                    PostgreSQL = (String[])value;
                    break;
                case "ODPNET":
                    ODPNET = (String[])value;
                    break;
                case "ODPNETManaged":
                    ODPNETManaged = (String[])value;
                    break;
                case "MicrosoftDataSqlClient":
                    MicrosoftDataSqlClient = (String[])value;
                    break;
                case "SqlXml":
                    SqlXml = (String[])value;
                    break;
                case "DB2":
                    DB2 = (String[])value;
                    break;
                case "SqlServerCe":
                    SqlServerCe = (String[])value;
                    break;
                case "skipMethod":
                    skipMethod = (String[])value;
                    break;
                case "excludeWellknownModule":
                    excludeWellknownModule = (String[])value;
                    break;
                case "SAPNCO":
                    SAPNCO = (String[])value;
                    break;
                case "SybaseAseClient":
                    SybaseAseClient = (String[])value;
                    break;
                case "InterSystemsCache":
                    InterSystemsCache = (String[])value;
                    break;
                // enable_sapnco is a separate Boolean member from the SAPNCO String[] list above.
                // The two keys differ in spelling and case, so setting one never changes the
                // other.
                case "enable_sapnco":
                    enable_sapnco = (Boolean)value;
                    break;
                case "logger_buffer_size":
                    // Unboxing to Int32 needs a boxed int exactly. A boxed long or short with a
                    // small value, such as 4096L, still throws InvalidCastException, because
                    // unboxing never widens or narrows. Every Int32 case in this switch follows
                    // the same rule, and a null value throws NullReferenceException.
                    logger_buffer_size = (Int32)value;
                    break;
                case "enable_oracle_managed_perf_counter":
                    enable_oracle_managed_perf_counter = (Boolean)value;
                    break;
                // The resource_modification keys mix Boolean switches, Int32 limits such as the
                // check interval and depth limit, a single String for the cache file, and four
                // String[] lists. Only those four lists, including
                // not_stored_modification_check_directory, return true from IsMultiValue.
                case "enable_resource_modification_directory_unit_trace":
                    enable_resource_modification_directory_unit_trace = (Boolean)value;
                    break;
                case "resource_modification_directory_check_interval":
                    resource_modification_directory_check_interval = (Int32)value;
                    break;
                case "resource_modification_check_directory":
                    resource_modification_check_directory = (String[])value;
                    break;
                case "resource_modification_check_exclude_directory":
                    resource_modification_check_exclude_directory = (String[])value;
                    break;
                case "resource_modification_check_file_extension":
                    resource_modification_check_file_extension = (String[])value;
                    break;
                case "not_stored_modification_check_directory":
                    not_stored_modification_check_directory = (String[])value;
                    break;
                case "resource_modification_check_directory_depth_limit":
                    // The depth limit is stored exactly as passed. Zero or a negative number is
                    // not rejected here, so any meaning given to such values comes from the code
                    // that reads the member.
                    resource_modification_check_directory_depth_limit = (Int32)value;
                    break;
                case "resource_modification_check_directory_cache_file":
                    resource_modification_check_directory_cache_file = (String)value;
                    break;
                case "enable_resource_modification_directory_by_hotdeploy":
                    enable_resource_modification_directory_by_hotdeploy = (Boolean)value;
                    break;
                case "fake_version":
                    fake_version = (String)value;
                    break;
                // stop_on_jit, stop_dump_action and stop_on_exception are plain String values,
                // while stop_seconds is Int32. A numeric value for one of the string keys
                // therefore throws instead of being formatted.
                case "stop_on_jit":
                    stop_on_jit = (String)value;
                    break;
                case "stop_seconds":
                    stop_seconds = (Int32)value;
                    break;
                case "stop_dump_action":
                    stop_dump_action = (String)value;
                    break;
                case "stop_on_exception":
                    stop_on_exception = (String)value;
                    break;
                // auto_assigned_id takes a String[] and returns true from IsMultiValue.
                // aries_resolve_module, right after it, is a single String and returns false
                // there.
                case "auto_assigned_id":
                    auto_assigned_id = (String[])value;
                    break;
                case "aries_resolve_module":
                    aries_resolve_module = (String)value;
                    break;
                case "enable_with_debugger":
                    enable_with_debugger = (Boolean)value;
                    break;
                case "enable_rejit":
                    enable_rejit = (Boolean)value;
                    break;
                case "debug":
                    debug = (Boolean)value;
                    break;
                case "dump_packet_index":
                    // dump_packet_index takes an Int32[], and the array must be an int[] at run
                    // time. A String[] of digits or an object[] holding boxed ints throws
                    // InvalidCastException. Like the String[] cases, the array is stored by
                    // reference, not copied.
                    dump_packet_index = (Int32[])value;
                    break;
                case "dump_packet_expected":
                    dump_packet_expected = (String[])value;
                    break;
                case "enable_dotnet_core_event_trace":
                    enable_dotnet_core_event_trace = (Boolean)value;
                    break;
                // logTimer is Int32 and is stored unchecked. A boxed long or a numeric string
                // throws, while zero or a negative int is kept as given.
                case "logTimer":
                    logTimer = (Int32)value;
                    break;
                case "debugFlag":
                    // debugFlag takes a NoLockSet<String> object, not an array. The generic
                    // argument must match, so a NoLockSet of another element type, or a String[],
                    // throws InvalidCastException. The set instance itself is stored, so the
                    // caller and this class share one object afterwards.
                    debugFlag = (NoLockSet<String>)value;
                    break;
                case "debugCommand":
                    debugCommand = (String)value;
                    break;
                case "ignore_loaded_type_filter":
                    ignore_loaded_type_filter = (Boolean)value;
                    break;
                case "enable_selfmon":
                    enable_selfmon = (Boolean)value;
                    break;
                case "enable_log_change_option":
                    enable_log_change_option = (Boolean)value;
                    break;
                case "enable_db_pool_trace":
                    enable_db_pool_trace = (Boolean)value;
                    break;
                // Each recorder_ key is an independent Boolean. Debug variants such as
                // recorder_SystemCpuDebug are separate keys with their own members, so setting
                // recorder_SystemCpu leaves recorder_SystemCpuDebug unchanged.
                case "recorder_ActiveServiceSummary":
                    recorder_ActiveServiceSummary = (Boolean)value;
                    break;
                case "recorder_AgentThroughtput":
                    recorder_AgentThroughtput = (Boolean)value;
                    break;
                case "recorder_SystemCpu":
                    recorder_SystemCpu = (Boolean)value;
                    break;
                case "recorder_SystemCpuDebug":
                    recorder_SystemCpuDebug = (Boolean)value;
                    break;
                case "recorder_SystemCoreCpu":
                    recorder_SystemCoreCpu = (Boolean)value;
                    break;
                case "recorder_SystemCoreCpuDebug":
                    recorder_SystemCoreCpuDebug = (Boolean)value;
                    break;
                case "recorder_DBConnectionRecorder":
                    recorder_DBConnectionRecorder = (Boolean)value;
                    break;
                case "recorder_HeapUsage":
                    recorder_HeapUsage = (Boolean)value;
                    break;
                case "recorder_HeapUsageDebug":
                    recorder_HeapUsageDebug = (Boolean)value;
                    break;
                case "recorder_SysMem":
                    recorder_SysMem = (Boolean)value;
                    break;
                case "recorder_SysMemDebug":
                    recorder_SysMemDebug = (Boolean)value;
                    break;
                case "recorder_PlatformObject":
                    recorder_PlatformObject = (Boolean)value;
                    break;
                case "recorder_ThreadCount":
                    recorder_ThreadCount = (Boolean)value;
                    break;
                case "recorder_DiskOrPartitionCollector":
                    recorder_DiskOrPartitionCollector = (Boolean)value;
                    break;
                // startup_url is cast to a single String, while startup_duration and
                // startup_concurrent are Int32. The three are set by separate calls, and nothing
                // here checks that they are consistent with one another.
                case "startup_url":
                    startup_url = (String)value;
                    break;
                case "startup_duration":
                    startup_duration = (Int32)value;
                    break;
                case "startup_concurrent":
                    startup_concurrent = (Int32)value;
                    break;
                // adapter_revision is Int32, while adapter_http_service and adapter_service are
                // Strings. Passing a revision as text, for example "3", throws
                // InvalidCastException.
                case "adapter_revision":
                    adapter_revision = (Int32)value;
                    break;
                case "adapter_http_service":
                    adapter_http_service = (String)value;
                    break;
                case "adapter_service":
                    adapter_service = (String)value;
                    break;
                case "debug_adapter_load":
                    debug_adapter_load = (Boolean)value;
                    break;
                case "enable_default_handler":
                    enable_default_handler = (Boolean)value;
                    break;
                case "viewstate_trace":
                    viewstate_trace = (Boolean)value;
                    break;
                // viewstate_trace_threshold is set independently of the viewstate_trace flag
                // above. Storing a threshold does not turn the flag on, and turning the flag off
                // does not clear the threshold.
                case "viewstate_trace_threshold":
                    viewstate_trace_threshold = (Int32)value;
                    break;
                case "dump_http_query":
                    dump_http_query = (Boolean)value;
                    break;
                case "dump_diagnostics_trace_output":
                    dump_diagnostics_trace_output = (Boolean)value;
                    break;
                case "output_exception_message":
                    output_exception_message = (Boolean)value;
                    break;
                case "ignore_abort_exception":
                    ignore_abort_exception = (Boolean)value;
                    break;
                case "send_transaction_in_application_thread":
                    send_transaction_in_application_thread = (Boolean)value;
                    break;
                case "application_start_point":
                    application_start_point = (String)value;
                    break;
                case "async_task_trace":
                    async_task_trace = (Boolean)value;
                    break;
                case "complus_trace":
                    complus_trace = (Boolean)value;
                    break;
                case "complus_inplace_call_trace":
                    complus_inplace_call_trace = (Boolean)value;
                    break;
                case "enable_complus_as_external_call":
                    enable_complus_as_external_call = (Boolean)value;
                    break;
                case "enable_complus_ctor_dispose":
                    enable_complus_ctor_dispose = (Boolean)value;
                    break;
                case "disable_complus_resource_leak":
                    disable_complus_resource_leak = (Boolean)value;
                    break;
                case "netremoting_trace":
                    netremoting_trace = (Boolean)value;
                    break;
                case "webrequest_trace":
                    webrequest_trace = (Boolean)value;
                    break;
                case "aspcompat_trace":
                    aspcompat_trace = (Boolean)value;
                    break;
                case "xmldoc_trace":
                    xmldoc_trace = (Boolean)value;
                    break;
                case "xmldoc_trace_content":
                    xmldoc_trace_content = (Boolean)value;
                    break;
                case "xmldoc_trace_content_url_patterns":
                    // The value must already be an array of StarPatternMatch objects. A String[]
                    // of raw patterns cannot be cast to that array type and throws
                    // InvalidCastException, so any pattern parsing has to happen before this call.
                    xmldoc_trace_content_url_patterns = (StarPatternMatch[])value;
                    break;
                // The maximum length is an Int32 stored without a range check, so zero or a
                // negative number reaches the reading code unchanged.
                case "xmldoc_trace_content_max_length":
                    xmldoc_trace_content_max_length = (Int32)value;
                    break;
                case "trace_socket":
                    trace_socket = (Boolean)value;
                    break;
                case "enable_socket_wrapper":
                    enable_socket_wrapper = (Boolean)value;
                    break;
                case "smtp_send_trace":
                    smtp_send_trace = (Boolean)value;
                    break;
                case "wcf_trace":
                    wcf_trace = (Boolean)value;
                    break;
                case "enable_guid_in_wcf":
                    enable_guid_in_wcf = (Boolean)value;
                    break;
                case "wcf_params":
                    // wcf_params takes a ConfigStringDictionary object, stored by reference. Any
                    // object that is not that type or a subclass of it throws
                    // InvalidCastException, including another dictionary type.
                    wcf_params = (ConfigStringDictionary)value;
                    break;
                case "loadrequest_trace_threshold":
                    loadrequest_trace_threshold = (Int32)value;
                    break;
                case "logtrace_threshold":
                    logtrace_threshold = (Int32)value;
                    break;
                // The port, thread-count and service-point values here are Int32 and are stored
                // unchecked. Zero, negative numbers, or a port value above 65535 are kept exactly
                // as given.
                case "aries_service_port":
                    aries_service_port = (Int32)value;
                    break;
                case "set_min_worker_threads":
                    set_min_worker_threads = (Int32)value;
                    break;
                case "set_min_iocp_threads":
                    set_min_iocp_threads = (Int32)value;
                    break;
                case "set_service_point_manager":
                    set_service_point_manager = (Int32)value;
                    break;
                // domain_id, inst_id and alternative_inst_id, and later inst_id_pool and
                // log_max_age, are Int16, so the value must be a boxed short. (object)(Int16)3
                // works, but a plain 3 boxes as Int32 and throws InvalidCastException. Narrowing
                // and its range of −32768 to 32767 are the caller's job.
                case "domain_id":
                    domain_id = (Int16)value;
                    break;
                case "inst_id":
                    inst_id = (Int16)value;
                    break;
                case "alternative_inst_id":
                    alternative_inst_id = (Int16)value;
                    break;
                case "server_address":
                    server_address = (String)value;
                    break;
                case "server_port":
                    server_port = (Int32)value;
                    break;
                case "server_alive_check_udp_port":
                    server_alive_check_udp_port = (Int32)value;
                    break;
                case "inst_id_pool":
                    inst_id_pool = (Int16)value;
                    break;
                // The log_ keys use four different types: Boolean for daily_profiler_log and
                // log_rotation, String for log_encoding and log_dir, Int16 for log_max_age and
                // Int64 for log_max_size. Each one must be boxed with its own type.
                case "daily_profiler_log":
                    daily_profiler_log = (Boolean)value;
                    break;
                case "log_encoding":
                    log_encoding = (String)value;
                    break;
                case "log_rotation":
                    log_rotation = (Boolean)value;
                    break;
                case "log_max_age":
                    log_max_age = (Int16)value;
                    break;
                case "log_max_size":
                    // log_max_size is the only Int64 member in this switch, so the value must be a
                    // boxed long. 10485760 written as an int literal boxes as Int32 and throws,
                    // while 10485760L succeeds.
                    log_max_size = (Int64)value;
                    break;
                case "log_dir":
                    log_dir = (String)value;
                    break;
                // The key "enable" matches only that exact word. Keys that begin with enable_,
                // such as enable_jit just below, are separate cases and never reach this one.
                case "enable":
                    enable = (Boolean)value;
                    break;
                case "enable_jit":
                    enable_jit = (Boolean)value;
                    break;
                case "inst_name":
                    inst_name = (String)value;
                    break;
                case "add_hostname_to_application_name":
                    add_hostname_to_application_name = (Boolean)value;
                    break;
                case "topology_mode":
                    topology_mode = (Boolean)value;
                    break;
                case "topology_http_header_key":
                    topology_http_header_key = (String)value;
                    break;
                case "enable_http_only_for_wmonid_cookie":
                    enable_http_only_for_wmonid_cookie = (Boolean)value;
                    break;
                case "enable_secure_for_wmonid_cookie":
                    enable_secure_for_wmonid_cookie = (Boolean)value;
                    break;
                // expire_date_for_wmonid_cookie is Int32, so a DateTime value throws
                // InvalidCastException. Only a boxed int is accepted here.
                case "expire_date_for_wmonid_cookie":
                    expire_date_for_wmonid_cookie = (Int32)value;
                    break;
                case "enable_network_encrypt":
                    enable_network_encrypt = (Boolean)value;
                    break;
                // tcp_io_timeout and tcp_send_buffer_size are Int32 and stored as given. A buffer
                // size of 0 or a negative timeout is not rejected by this method.
                case "tcp_io_timeout":
                    tcp_io_timeout = (Int32)value;
                    break;
                case "tcp_send_buffer_size":
                    tcp_send_buffer_size = (Int32)value;
                    break;
                case "send_thread_count":
                    send_thread_count = (Int32)value;
                    break;
                case "resp_thread_count":
                    resp_thread_count = (Int32)value;
                    break;
                case "enable_sherpa_oracle":
                    enable_sherpa_oracle = (Boolean)value;
                    break;
                case "enable_sherpa_mssql":
                    enable_sherpa_mssql = (Boolean)value;
                    break;
                case "enable_sherpa_mssql_stored_procedure":
                    enable_sherpa_mssql_stored_procedure = (Boolean)value;
                    break;
                // The min_sql_ thresholds and the max_number_of_ limits that follow are Int32 and
                // stored without checks. Zero or negative values reach the reading code unchanged.
                case "min_sql_time_to_collect":
                    min_sql_time_to_collect = (Int32)value;
                    break;
                case "min_sql_fetch_time_to_collect":
                    min_sql_fetch_time_to_collect = (Int32)value;
                    break;
                case "min_sql_time_to_collect_parameter":
                    min_sql_time_to_collect_parameter = (Int32)value;
                    break;
                case "collect_db_open_close_message":
                    collect_db_open_close_message = (Boolean)value;
                    break;
                case "max_number_of_method":
                    max_number_of_method = (Int32)value;
                    break;
                case "max_number_of_text":
                    max_number_of_text = (Int32)value;
                    break;
                case "max_number_of_sql":
                    max_number_of_sql = (Int32)value;
                    break;
                case "max_number_of_stack":
                    max_number_of_stack = (Int32)value;
                    break;
                case "enable_connection_leak_trace":
                    enable_connection_leak_trace = (Boolean)value;
                    break;
                case "sql_fetch_warning_count":
                    sql_fetch_warning_count = (Int32)value;
                    break;
                case "stacktrace_by_sqltime":
                    stacktrace_by_sqltime = (Int32)value;
                    break;
                case "enable_parse_sql":
                    enable_parse_sql = (Boolean)value;
                    break;
                case "enable_parse_sql_tablename":
                    enable_parse_sql_tablename = (Boolean)value;
                    break;
                case "url_additional_request_keys":
                    url_additional_request_keys = (String[])value;
                    break;
                case "wmonid_cookie_domain":
                    wmonid_cookie_domain = (String)value;
                    break;
                case "using_remote_address_for_wmonid":
                    using_remote_address_for_wmonid = (Boolean)value;
                    break;
                case "remote_address_header_key":
                    remote_address_header_key = (String)value;
                    break;
                // remote_address_header_key_delimiter is a String, not a Char. A boxed char such
                // as ',' throws InvalidCastException; it must be passed as the one-character
                // string ",". The index key right after it is Int32.
                case "remote_address_header_key_delimiter":
                    remote_address_header_key_delimiter = (String)value;
                    break;
                case "remote_address_header_key_idx":
                    remote_address_header_key_idx = (Int32)value;
                    break;
                case "enable_trace_http_user_agent":
                    enable_trace_http_user_agent = (Boolean)value;
                    break;
                case "guid_http_header_key":
                    guid_http_header_key = (String)value;
                    break;
                case "enable_guid_from_txid":
                    enable_guid_from_txid = (Boolean)value;
                    break;
                // guid_max_length is Int32 and is not checked against anything here. A boxed long
                // or a numeric string throws, while any int, including zero, is stored.
                case "guid_max_length":
                    guid_max_length = (Int32)value;
                    break;
                case "enable_method_exception_event":
                    enable_method_exception_event = (Boolean)value;
                    break;
                case "enable_sql_exception_event":
                    enable_sql_exception_event = (Boolean)value;
                    break;
                case "enable_externalcall_exception_event":
                    enable_externalcall_exception_event = (Boolean)value;
                    break;
                case "enable_sql_trace":
                    enable_sql_trace = (Boolean)value;
                    break;
                case "enable_mongodb_trace":
                    enable_mongodb_trace = (Boolean)value;
                    break;
                // ignore_sql_trace_service, debugFlag and ignore_url are the only keys that take a
                // NoLockSet<String>. All three also return true from IsMultiValue, even though
                // none of them takes an array.
                case "ignore_sql_trace_service":
                    ignore_sql_trace_service = (NoLockSet<String>)value;
                    break;
                case "enable_multi_tier_trace":
                    enable_multi_tier_trace = (Boolean)value;
                    break;
                case "mongodb_collect_object_base_length":
                    mongodb_collect_object_base_length = (Int32)value;
                    break;
                case "mongodb_collect_object_base_elapsed_time":
                    mongodb_collect_object_base_elapsed_time = (Int32)value;
                    break;
                case "profile_http_header":
                    profile_http_header = (String[])value;
                    break;
                case "profile_http_header_all":
                    profile_http_header_all = (Boolean)value;
                    break;
                case "profile_http_parameter":
                    profile_http_parameter = (String[])value;
                    break;
                case "http_post_request_tracking_list":
                    http_post_request_tracking_list = (String[])value;
                    break;
                case "profile_http_value_length":
                    profile_http_value_length = (Int32)value;
                    break;
                case "ignore_url_post_request_parsing_prefix":
                    ignore_url_post_request_parsing_prefix = (String[])value;
                    break;
                // ignore_url_postfix, ignore_url_prefix and ignore_url_post_request_parsing_prefix
                // take String[], while ignore_url just below takes a NoLockSet<String>. One kind
                // of container therefore cannot be used for all four keys.
                case "ignore_url_postfix":
                    ignore_url_postfix = (String[])value;
                    break;
                case "ignore_url":
                    ignore_url = (NoLockSet<String>)value;
                    break;
                case "ignore_url_prefix":
                    ignore_url_prefix = (String[])value;
                    break;
                case "ignore_complus_call_pattern":
                    ignore_complus_call_pattern = (String[])value;
                    break;
                case "ignore_user_agent_header":
                    ignore_user_agent_header = (String[])value;
                    break;
                case "enable_reject_log":
                    enable_reject_log = (Boolean)value;
                    break;
                case "include_query_string_in_reject_log":
                    include_query_string_in_reject_log = (Boolean)value;
                    break;
                // request_reject_type is Int32, while request_reject_message and
                // request_reject_redirect_url are Strings. Each is stored by its own call, so
                // setting the type alone leaves the message and URL at whatever was set before.
                case "request_reject_type":
                    request_reject_type = (Int32)value;
                    break;
                case "request_reject_message":
                    request_reject_message = (String)value;
                    break;
                case "request_reject_redirect_url":
                    request_reject_redirect_url = (String)value;
                    break;
                case "ip_filter":
                    ip_filter = (String[])value;
                    break;
                // active_interval is the second Int32[] key. As with dump_packet_index, the array
                // must be an int[] at run time and is stored by reference.
                case "active_interval":
                    active_interval = (Int32[])value;
                    break;
                case "dump_active_service":
                    dump_active_service = (Int32)value;
                    break;
                case "dump_active_service_over_count":
                    dump_active_service_over_count = (Int32)value;
                    break;
                case "enable_valrebex_front":
                    enable_valrebex_front = (Boolean)value;
                    break;
                case "valrebex_front_js":
                    valrebex_front_js = (String)value;
                    break;
                case "valrebex_front_response_url":
                    valrebex_front_response_url = (String)value;
                    break;
                case "enable_valrebex_front_hosting_url":
                    enable_valrebex_front_hosting_url = (Boolean)value;
                    break;
                case "valrebex_front_hosting_url":
                    valrebex_front_hosting_url = (String)value;
                    break;
                case "valrebex_front_only":
                    valrebex_front_only = (Boolean)value;
                    break;
                case "valrebex_front_encoding":
                    valrebex_front_encoding = (String)value;
                    break;
                case "send_recv_queue_max_size":
                    send_recv_queue_max_size = (Int32)value;
                    break;
                case "service_dump_dir":
                    service_dump_dir = (String)value;
                    break;
                // service_dump_callstack_limit is Int32 and unchecked. The service_dump_dir string
                // above is stored as given, with no path validation in this method.
                case "service_dump_callstack_limit":
                    service_dump_callstack_limit = (Int32)value;
                    break;
                case "enable_auto_stack_trace":
                    enable_auto_stack_trace = (Boolean)value;
                    break;
                // The auto_stack_trace threshold, interval and collect count are three separate
                // Int32 members. Nothing here checks them against each other or against
                // enable_auto_stack_trace.
                case "auto_stack_trace_threshold":
                    auto_stack_trace_threshold = (Int32)value;
                    break;
                case "auto_stack_trace_interval":
                    auto_stack_trace_interval = (Int32)value;
                    break;
                case "auto_stack_trace_collect_count":
                    auto_stack_trace_collect_count = (Int32)value;
                    break;
                case "callstack_sourceinfo":
                    callstack_sourceinfo = (Boolean)value;
                    break;
                case "callstack_max_instant_queue":
                    callstack_max_instant_queue = (Int32)value;
                    break;
                case "callstack_max_auto_queue":
                    callstack_max_auto_queue = (Int32)value;
                    break;
                case "callstack_timeout":
                    callstack_timeout = (Int32)value;
                    break;
                case "kubernetes_cluster":
                    kubernetes_cluster = (String)value;
                    break;
                case "kubernetes_namespace":
                    kubernetes_namespace = (String)value;
                    break;
                case "replace_url_regex":
                    replace_url_regex = (String)value;
                    break;
                case "profile_max_size":
                    profile_max_size = (Int32)value;
                    break;
                case "profile_method_cpu":
                    profile_method_cpu = (Boolean)value;
                    break;
                case "profile_db_cpu":
                    profile_db_cpu = (Boolean)value;
                    break;
                case "profile_externalcall_cpu":
                    profile_externalcall_cpu = (Boolean)value;
                    break;
                case "profile_cpu":
                    profile_cpu = (Boolean)value;
                    break;
                case "profile_compiler_generated":
                    profile_compiler_generated = (Boolean)value;
                    break;
                case "profile_getset_property":
                    profile_getset_property = (Boolean)value;
                    break;
                case "profile_dynamic":
                    profile_dynamic = (Boolean)value;
                    break;
                // repetitive_call_reject_type is the only Byte member. The value must be a boxed
                // byte, so (object)(Byte)1 works and a boxed int 1 throws InvalidCastException.
                case "repetitive_call_reject_type":
                    repetitive_call_reject_type = (Byte)value;
                    break;
                case "repetitive_call_check_only_transaction_without_wmonid":
                    repetitive_call_check_only_transaction_without_wmonid = (Boolean)value;
                    break;
                case "enable_repetitive_call_observation":
                    enable_repetitive_call_observation = (Boolean)value;
                    break;
                // The allowed and blocked address lists are String[] and both return true from
                // IsMultiValue. The strings are stored as given, with no address parsing here.
                case "repetitive_call_allowed_ip_address":
                    repetitive_call_allowed_ip_address = (String[])value;
                    break;
                case "repetitive_call_blocked_ip_address":
                    repetitive_call_blocked_ip_address = (String[])value;
                    break;
                case "repetitive_call_limit_count":
                    repetitive_call_limit_count = (Int32)value;
                    break;
                case "repetitive_call_check_only_same_url_call":
                    repetitive_call_check_only_same_url_call = (Boolean)value;
                    break;
                case "repetitive_call_reject_redirect_url":
                    repetitive_call_reject_redirect_url = (String)value;
                    break;
                case "repetitive_call_check_second_time":
                    repetitive_call_check_second_time = (Int32)value;
                    break;
                case "repetitive_call_reject_message":
                    repetitive_call_reject_message = (String)value;
                    break;
                case "profile_method_parameter_value_length":
                    profile_method_parameter_value_length = (Int32)value;
                    break;
                case "profile_method_return_value_length":
                    profile_method_return_value_length = (Int32)value;
                    break;
                case "sql_profile_bind_param_length":
                    sql_profile_bind_param_length = (Int32)value;
                    break;
                case "service_append_naming_use_first_execute":
                    service_append_naming_use_first_execute = (Boolean)value;
                    break;
                case "profile_externalcall_nested":
                    profile_externalcall_nested = (Boolean)value;
                    break;
                // The four ntype keys take a Char, so the value must be a boxed char such as 'S'.
                // The one-letter string "S" throws InvalidCastException, and so does a boxed int
                // holding the character code.
                case "profile_service_ntype":
                    profile_service_ntype = (Char)value;
                    break;
                case "profile_externalcall_ntype":
                    profile_externalcall_ntype = (Char)value;
                    break;
                case "profile_service_append_ntype":
                    profile_service_append_ntype = (Char)value;
                    break;
                case "service_append_naming_ntype":
                    service_append_naming_ntype = (Char)value;
                    break;
                // service_user_param through transaction_client_ip_return are String[] lists, and
                // each of them has a matching case in IsMultiValue.
                case "service_user_param":
                    service_user_param = (String[])value;
                    break;
                case "service_guid_param":
                    service_guid_param = (String[])value;
                    break;
                case "service_user_return":
                    service_user_return = (String[])value;
                    break;
                case "service_guid_return":
                    service_guid_return = (String[])value;
                    break;
                case "transaction_client_ip_parameter":
                    transaction_client_ip_parameter = (String[])value;
                    break;
                case "transaction_client_ip_return":
                    transaction_client_ip_return = (String[])value;
                    break;
                // The profile_method_ keys from here through profile_method_return are all
                // String[]. The include lists (class, super, interface, pattern) and the ignore
                // lists are separate members, so setting one never clears or merges with another.
                case "profile_method_class":
                    profile_method_class = (String[])value;
                    break;
                case "profile_method_super":
                    profile_method_super = (String[])value;
                    break;
                case "profile_method_interface":
                    profile_method_interface = (String[])value;
                    break;
                case "profile_method_pattern":
                    profile_method_pattern = (String[])value;
                    break;
                case "profile_method_ignore_class":
                    profile_method_ignore_class = (String[])value;
                    break;
                case "profile_method_ignore_super":
                    profile_method_ignore_super = (String[])value;
                    break;
                case "profile_method_ignore_interface":
                    profile_method_ignore_interface = (String[])value;
                    break;
                case "profile_method_ignore_pattern":
                    profile_method_ignore_pattern = (String[])value;
                    break;
                case "profile_method_access":
                    profile_method_access = (String[])value;
                    break;
                case "profile_method_param":
                    profile_method_param = (String[])value;
                    break;
                case "profile_method_return":
                    profile_method_return = (String[])value;
                    break;
                // The profile_service_ keys follow the same layout as the profile_method_ group,
                // each a separate String[] replaced whole by its own key. They add the name_param
                // and name_return lists.
                case "profile_service_class":
                    profile_service_class = (String[])value;
                    break;
                case "profile_service_super":
                    profile_service_super = (String[])value;
                    break;
                case "profile_service_interface":
                    profile_service_interface = (String[])value;
                    break;
                case "profile_service_pattern":
                    profile_service_pattern = (String[])value;
                    break;
                case "profile_service_ignore_class":
                    profile_service_ignore_class = (String[])value;
                    break;
                case "profile_service_ignore_super":
                    profile_service_ignore_super = (String[])value;
                    break;
                case "profile_service_ignore_interface":
                    profile_service_ignore_interface = (String[])value;
                    break;
                case "profile_service_ignore_pattern":
                    profile_service_ignore_pattern = (String[])value;
                    break;
                case "profile_service_access":
                    profile_service_access = (String[])value;
                    break;
                case "profile_service_name_param":
                    profile_service_name_param = (String[])value;
                    break;
                case "profile_service_name_return":
                    profile_service_name_return = (String[])value;
                    break;
                case "profile_externalcall_name_param":
                    profile_externalcall_name_param = (String[])value;
                    break;
                case "profile_externalcall_name_return":
                    profile_externalcall_name_return = (String[])value;
                    break;
                // The profile_externalcall_ include and ignore lists are String[] members replaced
                // whole on each call. Their name_param and name_return lists sit just above this
                // case.
                case "profile_externalcall_class":
                    profile_externalcall_class = (String[])value;
                    break;
                case "profile_externalcall_super":
                    profile_externalcall_super = (String[])value;
                    break;
                case "profile_externalcall_interface":
                    profile_externalcall_interface = (String[])value;
                    break;
                case "profile_externalcall_pattern":
                    profile_externalcall_pattern = (String[])value;
                    break;
                case "profile_externalcall_ignore_class":
                    profile_externalcall_ignore_class = (String[])value;
                    break;
                case "profile_externalcall_ignore_super":
                    profile_externalcall_ignore_super = (String[])value;
                    break;
                case "profile_externalcall_ignore_interface":
                    profile_externalcall_ignore_interface = (String[])value;
                    break;
                case "profile_externalcall_ignore_pattern":
                    profile_externalcall_ignore_pattern = (String[])value;
                    break;
                // The service_append_naming_ lists are String[]. Their ntype Char and their
                // Boolean use_first_execute flag are separate keys set earlier in the switch.
                case "service_append_naming_param":
                    service_append_naming_param = (String[])value;
                    break;
                case "service_append_naming_return":
                    service_append_naming_return = (String[])value;
                    break;
                case "service_append_naming_pattern":
                    service_append_naming_pattern = (String[])value;
                    break;
                case "service_append_naming_class":
                    service_append_naming_class = (String[])value;
                    break;
                case "service_append_naming_super":
                    service_append_naming_super = (String[])value;
                    break;
                case "service_append_naming_interface":
                    service_append_naming_interface = (String[])value;
                    break;
                case "service_append_naming_ignore_class":
                    service_append_naming_ignore_class = (String[])value;
                    break;
                case "service_append_naming_ignore_super":
                    service_append_naming_ignore_super = (String[])value;
                    break;
                case "service_append_naming_ignore_interface":
                    service_append_naming_ignore_interface = (String[])value;
                    break;
                case "service_append_naming_ignore_pattern":
                    service_append_naming_ignore_pattern = (String[])value;
                    break;
                // service_naming_by_http_header takes one String, while
                // append_service_naming_by_http_header below takes a String[]. Only the second
                // returns true from IsMultiValue.
                case "service_naming_by_http_header":
                    service_naming_by_http_header = (String)value;
                    break;
                case "append_service_naming_by_http_header":
                    append_service_naming_by_http_header = (String[])value;
                    break;
            }
        }
        /// <summary>
        /// Answers from the key alone. It is static, reads no member and does not call
        /// SetValueAsObject, so its result comes only from its own list of case labels. Adding a
        /// case to SetValueAsObject does not change what this method reports; a key counts as
        /// multi-value only once it also has a case here.
        /// </summary>
        public static Boolean IsMultiValue(String key)
        {
            // Matching is the same ordinal, case-sensitive string comparison used by
            // SetValueAsObject. A null key matches no label and falls through to false instead of
            // throwing.
            switch (key)
            {
                // Each true case returns at once and C# case labels do not fall through. The order
                // of the labels therefore has no effect on the answer.
                case "appList_webApp":
                    return true;
                case "appList_exclude_webApp":
                    return true;
                case "PostgreSQL":
                    return true;
                case "ODPNET":
                    return true;
                case "ODPNETManaged":
                    return true;
                case "MicrosoftDataSqlClient":
                    return true;
                case "SqlXml":
                    return true;
                case "DB2":
                    return true;
                case "SqlServerCe":
                    return true;
                case "skipMethod":
                    return true;
                case "excludeWellknownModule":
                    return true;
                case "SAPNCO":
                    return true;
                case "SybaseAseClient":
                    return true;
                case "InterSystemsCache":
                    return true;
                // The four resource_modification list keys are reported here. The interval, depth
                // limit, cache file and Boolean resource_modification keys have no case and return
                // false.
                case "resource_modification_check_directory":
                    return true;
                case "resource_modification_check_exclude_directory":
                    return true;
                case "resource_modification_check_file_extension":
                    return true;
                case "not_stored_modification_check_directory":
                    return true;
                case "auto_assigned_id":
                    return true;
                case "dump_packet_expected":
                    return true;
                // debugFlag counts as multi-value even though SetValueAsObject expects a
                // NoLockSet<String> for it. A true answer says only that the key holds several
                // entries, not which container type the value must be.
                case "debugFlag":
                    return true;
                case "startup_url":
                    return true;
                // This key returns true, but SetValueAsObject still requires a StarPatternMatch[]
                // for it. A true answer does not mean a String[] will be accepted.
                case "xmldoc_trace_content_url_patterns":
                    return true;
                case "url_additional_request_keys":
                    return true;
                case "ignore_sql_trace_service":
                    return true;
                case "profile_http_header":
                    return true;
                case "profile_http_parameter":
                    return true;
                case "http_post_request_tracking_list":
                    return true;
                case "ignore_url_post_request_parsing_prefix":
                    return true;
                case "ignore_url_postfix":
                    return true;
                case "ignore_url":
                    return true;
                case "ignore_url_prefix":
                    return true;
                case "ignore_complus_call_pattern":
                    return true;
                case "ignore_user_agent_header":
                    return true;
                case "ip_filter":
                    return true;
                case "repetitive_call_allowed_ip_address":
                    return true;
                case "repetitive_call_blocked_ip_address":
                    return true;
                case "service_user_param":
                    return true;
                case "service_guid_param":
                    return true;
                case "service_user_return":
                    return true;
                case "service_guid_return":
                    return true;
                case "transaction_client_ip_parameter":
                    return true;
                case "transaction_client_ip_return":
                    return true;
                // All eleven profile_method_ list keys return true here, matching their String[]
                // cases in SetValueAsObject.
                case "profile_method_class":
                    return true;
                case "profile_method_super":
                    return true;
                case "profile_method_interface":
                    return true;
                case "profile_method_pattern":
                    return true;
                case "profile_method_ignore_class":
                    return true;
                case "profile_method_ignore_super":
                    return true;
                case "profile_method_ignore_interface":
                    return true;
                case "profile_method_ignore_pattern":
                    return true;
                case "profile_method_access":
                    return true;
                case "profile_method_param":
                    return true;
                case "profile_method_return":
                    return true;
                // The profile_service_ list keys, including name_param and name_return, return
                // true. The profile_service_ntype Char key does not.
                case "profile_service_class":
                    return true;
                case "profile_service_super":
                    return true;
                case "profile_service_interface":
                    return true;
                case "profile_service_pattern":
                    return true;
                case "profile_service_ignore_class":
                    return true;
                case "profile_service_ignore_super":
                    return true;
                case "profile_service_ignore_interface":
                    return true;
                case "profile_service_ignore_pattern":
                    return true;
                case "profile_service_access":
                    return true;
                case "profile_service_name_param":
                    return true;
                case "profile_service_name_return":
                    return true;
                case "profile_externalcall_name_param":
                    return true;
                case "profile_externalcall_name_return":
                    return true;
                // The profile_externalcall_ include and ignore lists return true. The Boolean
                // profile_externalcall_cpu and profile_externalcall_nested keys and the ntype Char
                // key are not listed and return false.
                case "profile_externalcall_class":
                    return true;
                case "profile_externalcall_super":
                    return true;
                case "profile_externalcall_interface":
                    return true;
                case "profile_externalcall_pattern":
                    return true;
                case "profile_externalcall_ignore_class":
                    return true;
                case "profile_externalcall_ignore_super":
                    return true;
                case "profile_externalcall_ignore_interface":
                    return true;
                case "profile_externalcall_ignore_pattern":
                    return true;
                // Every service_append_naming_ list key returns true. The ntype and
                // use_first_execute keys with the same prefix are single values and are not
                // listed.
                case "service_append_naming_param":
                    return true;
                case "service_append_naming_return":
                    return true;
                case "service_append_naming_pattern":
                    return true;
                case "service_append_naming_class":
                    return true;
                case "service_append_naming_super":
                    return true;
                case "service_append_naming_interface":
                    return true;
                case "service_append_naming_ignore_class":
                    return true;
                case "service_append_naming_ignore_super":
                    return true;
                case "service_append_naming_ignore_interface":
                    return true;
                case "service_append_naming_ignore_pattern":
                    return true;
                // append_service_naming_by_http_header is the last multi-value key. Its
                // single-string counterpart, service_naming_by_http_header, has no case here.
                case "append_service_naming_by_http_header":
                    return true;
            }
            // Every key not listed above returns false. That covers single-value keys such as
            // "debug", keys that SetValueAsObject does not know, and a null key. A false answer
            // therefore does not tell the caller whether the key exists at all.
            return false;
        }

    }
}
