/*
 * Fills the shared static table `_envOptionSet` of the partial `ConfValue` class with pairs that
 * map an `ARIES_`-prefixed, upper-case environment variable name to an option key string.
 * `InitializeEnvOptionSet` has no branches or loops, only one indexer assignment per pair. The
 * table holds none of these entries until it has run, so a lookup made earlier finds none of them.
 * Most values are the variable name with one leading `ARIES_` removed and the rest lower-cased.
 * Several entries keep mixed case instead, so every value is written out by hand rather than
 * computed from its key.
 */
using aries.util;

namespace aries.control
{
    public partial class ConfValue
    {
        /// <summary>
        /// Takes no arguments and returns nothing; `_envOptionSet` must already exist, because
        /// every line indexes into it. It reads no environment variable itself; it only records
        /// which variable name goes with which option key. A second call repeats the same writes
        /// with the same literals. Adding an option means adding one line here with both strings
        /// spelled out in full.
        /// </summary>
        public static void InitializeEnvOptionSet()
        {
            // These first values keep camel case inside each word group. `ARIES_APPLIST_WEBAPP`
            // gives `appList_webApp`, while lower-casing the name would give `applist_webapp`, a
            // different string. Copying such a value by hand from the variable name would
            // therefore go wrong.
            _envOptionSet["ARIES_APPLIST_WEBAPP"] = "appList_webApp";
            _envOptionSet["ARIES_APPLIST_AUTOSELECT"] = "appList_autoSelect";
            _envOptionSet["ARIES_APPLIST_EXCLUDE_WEBAPP"] = "appList_exclude_webApp";
            // This entry follows the plain rule: drop `ARIES_` from `ARIES_CUSTOM_ID_RULESET` and
            // lower-case the rest to get `custom_id_ruleset`.
            _envOptionSet["ARIES_CUSTOM_ID_RULESET"] = "custom_id_ruleset";
            // The provider entries through `ARIES_SQLSERVERCE` keep their own capitalisation.
            // `ARIES_POSTGRESQL` gives `PostgreSQL`, `ARIES_ODPNETMANAGED` gives `ODPNETManaged`
            // and `ARIES_MICROSOFTDATASQLCLIENT` gives `MicrosoftDataSqlClient`. Lower-cased, each
            // of these would be a different string.
            _envOptionSet["ARIES_POSTGRESQL"] = "PostgreSQL";
            _envOptionSet["ARIES_ODPNET"] = "ODPNET";
            _envOptionSet["ARIES_ODPNETMANAGED"] = "ODPNETManaged";
            _envOptionSet["ARIES_MICROSOFTDATASQLCLIENT"] = "MicrosoftDataSqlClient";
            _envOptionSet["ARIES_SQLXML"] = "SqlXml";
            _envOptionSet["ARIES_DB2"] = "DB2";
            _envOptionSet["ARIES_SQLSERVERCE"] = "SqlServerCe";
            // The variable names here have no underscore between their words, yet the values mark
            // the word break with case. `ARIES_SKIPMETHOD` becomes `skipMethod` and
            // `ARIES_EXCLUDEWELLKNOWNMODULE` becomes `excludeWellknownModule`.
            _envOptionSet["ARIES_SKIPMETHOD"] = "skipMethod";
            _envOptionSet["ARIES_EXCLUDEWELLKNOWNMODULE"] = "excludeWellknownModule";
            // `ARIES_SAPNCO` and `ARIES_ENABLE_SAPNCO` are two separate entries, and their values
            // differ in case as well as in prefix: `SAPNCO` against `enable_sapnco`.
            _envOptionSet["ARIES_SAPNCO"] = "SAPNCO";
            _envOptionSet["ARIES_SYBASEASECLIENT"] = "SybaseAseClient";
            _envOptionSet["ARIES_INTERSYSTEMSCACHE"] = "InterSystemsCache";
            _envOptionSet["ARIES_ENABLE_SAPNCO"] = "enable_sapnco";
            // From here the strip-and-lower-case rule holds again, except for the entries called
            // out below. For example, `ARIES_LOGGER_BUFFER_SIZE` becomes `logger_buffer_size`.
            _envOptionSet["ARIES_LOGGER_BUFFER_SIZE"] = "logger_buffer_size";
            _envOptionSet["ARIES_ENABLE_ORACLE_MANAGED_PERF_COUNTER"] = "enable_oracle_managed_perf_counter";
            // The nine resource-modification entries have names that start alike.
            // `..._CHECK_DIRECTORY` is a prefix of `..._CHECK_DIRECTORY_DEPTH_LIMIT` and
            // `..._CHECK_DIRECTORY_CACHE_FILE`, but each whole name is its own key with its own
            // value.
            _envOptionSet["ARIES_ENABLE_RESOURCE_MODIFICATION_DIRECTORY_UNIT_TRACE"] = "enable_resource_modification_directory_unit_trace";
            _envOptionSet["ARIES_RESOURCE_MODIFICATION_DIRECTORY_CHECK_INTERVAL"] = "resource_modification_directory_check_interval";
            _envOptionSet["ARIES_RESOURCE_MODIFICATION_CHECK_DIRECTORY"] = "resource_modification_check_directory";
            _envOptionSet["ARIES_RESOURCE_MODIFICATION_CHECK_EXCLUDE_DIRECTORY"] = "resource_modification_check_exclude_directory";
            _envOptionSet["ARIES_RESOURCE_MODIFICATION_CHECK_FILE_EXTENSION"] = "resource_modification_check_file_extension";
            _envOptionSet["ARIES_NOT_STORED_MODIFICATION_CHECK_DIRECTORY"] = "not_stored_modification_check_directory";
            _envOptionSet["ARIES_RESOURCE_MODIFICATION_CHECK_DIRECTORY_DEPTH_LIMIT"] = "resource_modification_check_directory_depth_limit";
            _envOptionSet["ARIES_RESOURCE_MODIFICATION_CHECK_DIRECTORY_CACHE_FILE"] = "resource_modification_check_directory_cache_file";
            _envOptionSet["ARIES_ENABLE_RESOURCE_MODIFICATION_DIRECTORY_BY_HOTDEPLOY"] = "enable_resource_modification_directory_by_hotdeploy";
            _envOptionSet["ARIES_FAKE_VERSION"] = "fake_version";
            // The four `ARIES_STOP_` entries map to four distinct `stop_` keys, each formed by the
            // plain rule, such as `ARIES_STOP_SECONDS` to `stop_seconds`.
            _envOptionSet["ARIES_STOP_ON_JIT"] = "stop_on_jit";
            _envOptionSet["ARIES_STOP_SECONDS"] = "stop_seconds";
            _envOptionSet["ARIES_STOP_DUMP_ACTION"] = "stop_dump_action";
            _envOptionSet["ARIES_STOP_ON_EXCEPTION"] = "stop_on_exception";
            _envOptionSet["ARIES_AUTO_ASSIGNED_ID"] = "auto_assigned_id";
            // This variable name carries the prefix twice. Removing one leading `ARIES_` from
            // `ARIES_ARIES_RESOLVE_MODULE` leaves `ARIES_RESOLVE_MODULE`, and lower-casing that
            // gives `aries_resolve_module`, the value shown. No entry in this method has the
            // single-prefix name `ARIES_RESOLVE_MODULE` as its key.
            _envOptionSet["ARIES_ARIES_RESOLVE_MODULE"] = "aries_resolve_module";
            _envOptionSet["ARIES_ENABLE_WITH_DEBUGGER"] = "enable_with_debugger";
            _envOptionSet["ARIES_ENABLE_REJIT"] = "enable_rejit";
            // `ARIES_DEBUG` is the leading text of `ARIES_DEBUGFLAG`, `ARIES_DEBUGCOMMAND` and
            // `ARIES_DEBUG_ADAPTER_LOAD`. Since keys are whole names, it stands as its own entry
            // mapping to `debug` only.
            _envOptionSet["ARIES_DEBUG"] = "debug";
            _envOptionSet["ARIES_DUMP_PACKET_INDEX"] = "dump_packet_index";
            _envOptionSet["ARIES_DUMP_PACKET_EXPECTED"] = "dump_packet_expected";
            _envOptionSet["ARIES_ENABLE_DOTNET_CORE_EVENT_TRACE"] = "enable_dotnet_core_event_trace";
            // These three values return to camel case: `ARIES_LOGTIMER` gives `logTimer`,
            // `ARIES_DEBUGFLAG` gives `debugFlag` and `ARIES_DEBUGCOMMAND` gives `debugCommand`.
            _envOptionSet["ARIES_LOGTIMER"] = "logTimer";
            _envOptionSet["ARIES_DEBUGFLAG"] = "debugFlag";
            _envOptionSet["ARIES_DEBUGCOMMAND"] = "debugCommand";
            _envOptionSet["ARIES_IGNORE_LOADED_TYPE_FILTER"] = "ignore_loaded_type_filter";
            _envOptionSet["ARIES_ENABLE_SELFMON"] = "enable_selfmon";
            _envOptionSet["ARIES_ENABLE_LOG_CHANGE_OPTION"] = "enable_log_change_option";
            _envOptionSet["ARIES_ENABLE_DB_POOL_TRACE"] = "enable_db_pool_trace";
            // Each recorder value is a lower-case `recorder_` followed by a PascalCase name that
            // matches the variable name letter for letter apart from case. For example,
            // `ARIES_RECORDER_HEAPUSAGE` gives `recorder_HeapUsage`. Every `...DEBUG` variant is a
            // separate key whose value appends `Debug`, as in `recorder_HeapUsageDebug`.
            _envOptionSet["ARIES_RECORDER_ACTIVESERVICESUMMARY"] = "recorder_ActiveServiceSummary";
            _envOptionSet["ARIES_RECORDER_AGENTTHROUGHTPUT"] = "recorder_AgentThroughtput";
            _envOptionSet["ARIES_RECORDER_SYSTEMCPU"] = "recorder_SystemCpu";
            _envOptionSet["ARIES_RECORDER_SYSTEMCPUDEBUG"] = "recorder_SystemCpuDebug";
            _envOptionSet["ARIES_RECORDER_SYSTEMCORECPU"] = "recorder_SystemCoreCpu";
            _envOptionSet["ARIES_RECORDER_SYSTEMCORECPUDEBUG"] = "recorder_SystemCoreCpuDebug";
            _envOptionSet["ARIES_RECORDER_DBCONNECTIONRECORDER"] = "recorder_DBConnectionRecorder";
            _envOptionSet["ARIES_RECORDER_HEAPUSAGE"] = "recorder_HeapUsage";
            _envOptionSet["ARIES_RECORDER_HEAPUSAGEDEBUG"] = "recorder_HeapUsageDebug";
            _envOptionSet["ARIES_RECORDER_SYSMEM"] = "recorder_SysMem";
            _envOptionSet["ARIES_RECORDER_SYSMEMDEBUG"] = "recorder_SysMemDebug";
            _envOptionSet["ARIES_RECORDER_PLATFORMOBJECT"] = "recorder_PlatformObject";
            _envOptionSet["ARIES_RECORDER_THREADCOUNT"] = "recorder_ThreadCount";
            _envOptionSet["ARIES_RECORDER_DISKORPARTITIONCOLLECTOR"] = "recorder_DiskOrPartitionCollector";
            // From this entry to the end of the method, every value is the variable name with one
            // leading `ARIES_` removed and the remainder lower-cased. `ARIES_STARTUP_URL` becomes
            // `startup_url`. A new entry added below can follow the same rule.
            _envOptionSet["ARIES_STARTUP_URL"] = "startup_url";
            _envOptionSet["ARIES_STARTUP_DURATION"] = "startup_duration";
            _envOptionSet["ARIES_STARTUP_CONCURRENT"] = "startup_concurrent";
            _envOptionSet["ARIES_ADAPTER_REVISION"] = "adapter_revision";
            _envOptionSet["ARIES_ADAPTER_HTTP_SERVICE"] = "adapter_http_service";
            _envOptionSet["ARIES_ADAPTER_SERVICE"] = "adapter_service";
            _envOptionSet["ARIES_DEBUG_ADAPTER_LOAD"] = "debug_adapter_load";
            _envOptionSet["ARIES_ENABLE_DEFAULT_HANDLER"] = "enable_default_handler";
            // `ARIES_VIEWSTATE_TRACE` and `ARIES_VIEWSTATE_TRACE_THRESHOLD` are two keys, and the
            // shorter name matches only itself, not the longer one.
            _envOptionSet["ARIES_VIEWSTATE_TRACE"] = "viewstate_trace";
            _envOptionSet["ARIES_VIEWSTATE_TRACE_THRESHOLD"] = "viewstate_trace_threshold";
            _envOptionSet["ARIES_DUMP_HTTP_QUERY"] = "dump_http_query";
            _envOptionSet["ARIES_DUMP_DIAGNOSTICS_TRACE_OUTPUT"] = "dump_diagnostics_trace_output";
            _envOptionSet["ARIES_OUTPUT_EXCEPTION_MESSAGE"] = "output_exception_message";
            _envOptionSet["ARIES_IGNORE_ABORT_EXCEPTION"] = "ignore_abort_exception";
            _envOptionSet["ARIES_SEND_TRANSACTION_IN_APPLICATION_THREAD"] = "send_transaction_in_application_thread";
            _envOptionSet["ARIES_APPLICATION_START_POINT"] = "application_start_point";
            _envOptionSet["ARIES_ASYNC_TASK_TRACE"] = "async_task_trace";
            _envOptionSet["ARIES_COMPLUS_TRACE"] = "complus_trace";
            _envOptionSet["ARIES_COMPLUS_INPLACE_CALL_TRACE"] = "complus_inplace_call_trace";
            _envOptionSet["ARIES_ENABLE_COMPLUS_AS_EXTERNAL_CALL"] = "enable_complus_as_external_call";
            _envOptionSet["ARIES_ENABLE_COMPLUS_CTOR_DISPOSE"] = "enable_complus_ctor_dispose";
            _envOptionSet["ARIES_DISABLE_COMPLUS_RESOURCE_LEAK"] = "disable_complus_resource_leak";
            _envOptionSet["ARIES_NETREMOTING_TRACE"] = "netremoting_trace";
            _envOptionSet["ARIES_WEBREQUEST_TRACE"] = "webrequest_trace";
            _envOptionSet["ARIES_ASPCOMPAT_TRACE"] = "aspcompat_trace";
            _envOptionSet["ARIES_XMLDOC_TRACE"] = "xmldoc_trace";
            _envOptionSet["ARIES_XMLDOC_TRACE_CONTENT"] = "xmldoc_trace_content";
            _envOptionSet["ARIES_XMLDOC_TRACE_CONTENT_URL_PATTERNS"] = "xmldoc_trace_content_url_patterns";
            _envOptionSet["ARIES_XMLDOC_TRACE_CONTENT_MAX_LENGTH"] = "xmldoc_trace_content_max_length";
            _envOptionSet["ARIES_TRACE_SOCKET"] = "trace_socket";
            _envOptionSet["ARIES_ENABLE_SOCKET_WRAPPER"] = "enable_socket_wrapper";
            _envOptionSet["ARIES_SMTP_SEND_TRACE"] = "smtp_send_trace";
            _envOptionSet["ARIES_WCF_TRACE"] = "wcf_trace";
            _envOptionSet["ARIES_ENABLE_GUID_IN_WCF"] = "enable_guid_in_wcf";
            _envOptionSet["ARIES_WCF_PARAMS"] = "wcf_params";
            _envOptionSet["ARIES_LOADREQUEST_TRACE_THRESHOLD"] = "loadrequest_trace_threshold";
            _envOptionSet["ARIES_LOGTRACE_THRESHOLD"] = "logtrace_threshold";
            // Like `ARIES_ARIES_RESOLVE_MODULE` above, this name repeats the prefix. Stripping one
            // `ARIES_` and lower-casing gives `aries_service_port`, which differs from the
            // `server_port` key mapped from `ARIES_SERVER_PORT` a few entries below.
            _envOptionSet["ARIES_ARIES_SERVICE_PORT"] = "aries_service_port";
            _envOptionSet["ARIES_SET_MIN_WORKER_THREADS"] = "set_min_worker_threads";
            _envOptionSet["ARIES_SET_MIN_IOCP_THREADS"] = "set_min_iocp_threads";
            _envOptionSet["ARIES_SET_SERVICE_POINT_MANAGER"] = "set_service_point_manager";
            _envOptionSet["ARIES_DOMAIN_ID"] = "domain_id";
            // `ARIES_INST_ID`, `ARIES_ALTERNATIVE_INST_ID` and `ARIES_INST_ID_POOL` all contain
            // `INST_ID` but are three independent keys with three values.
            _envOptionSet["ARIES_INST_ID"] = "inst_id";
            _envOptionSet["ARIES_ALTERNATIVE_INST_ID"] = "alternative_inst_id";
            _envOptionSet["ARIES_SERVER_ADDRESS"] = "server_address";
            _envOptionSet["ARIES_SERVER_PORT"] = "server_port";
            _envOptionSet["ARIES_SERVER_ALIVE_CHECK_UDP_PORT"] = "server_alive_check_udp_port";
            _envOptionSet["ARIES_INST_ID_POOL"] = "inst_id_pool";
            _envOptionSet["ARIES_DAILY_PROFILER_LOG"] = "daily_profiler_log";
            // The five `ARIES_LOG_` entries map to `log_` keys by the plain rule. For example,
            // `ARIES_LOG_MAX_SIZE` gives `log_max_size`.
            _envOptionSet["ARIES_LOG_ENCODING"] = "log_encoding";
            _envOptionSet["ARIES_LOG_ROTATION"] = "log_rotation";
            _envOptionSet["ARIES_LOG_MAX_AGE"] = "log_max_age";
            _envOptionSet["ARIES_LOG_MAX_SIZE"] = "log_max_size";
            _envOptionSet["ARIES_LOG_DIR"] = "log_dir";
            // `ARIES_ENABLE` is the shortest name here and the leading text of many others, such
            // as `ARIES_ENABLE_JIT` on the next line. It maps only to `enable`.
            _envOptionSet["ARIES_ENABLE"] = "enable";
            _envOptionSet["ARIES_ENABLE_JIT"] = "enable_jit";
            _envOptionSet["ARIES_INST_NAME"] = "inst_name";
            _envOptionSet["ARIES_ADD_HOSTNAME_TO_APPLICATION_NAME"] = "add_hostname_to_application_name";
            _envOptionSet["ARIES_TOPOLOGY_MODE"] = "topology_mode";
            _envOptionSet["ARIES_TOPOLOGY_HTTP_HEADER_KEY"] = "topology_http_header_key";
            _envOptionSet["ARIES_ENABLE_HTTP_ONLY_FOR_WMONID_COOKIE"] = "enable_http_only_for_wmonid_cookie";
            _envOptionSet["ARIES_ENABLE_SECURE_FOR_WMONID_COOKIE"] = "enable_secure_for_wmonid_cookie";
            _envOptionSet["ARIES_EXPIRE_DATE_FOR_WMONID_COOKIE"] = "expire_date_for_wmonid_cookie";
            _envOptionSet["ARIES_ENABLE_NETWORK_ENCRYPT"] = "enable_network_encrypt";
            _envOptionSet["ARIES_TCP_IO_TIMEOUT"] = "tcp_io_timeout";
            _envOptionSet["ARIES_TCP_SEND_BUFFER_SIZE"] = "tcp_send_buffer_size";
            _envOptionSet["ARIES_SEND_THREAD_COUNT"] = "send_thread_count";
            _envOptionSet["ARIES_RESP_THREAD_COUNT"] = "resp_thread_count";
            // `ARIES_ENABLE_SHERPA_MSSQL` and `ARIES_ENABLE_SHERPA_MSSQL_STORED_PROCEDURE` are
            // separate keys despite the shared start, as are the Oracle and MSSQL forms.
            _envOptionSet["ARIES_ENABLE_SHERPA_ORACLE"] = "enable_sherpa_oracle";
            _envOptionSet["ARIES_ENABLE_SHERPA_MSSQL"] = "enable_sherpa_mssql";
            _envOptionSet["ARIES_ENABLE_SHERPA_MSSQL_STORED_PROCEDURE"] = "enable_sherpa_mssql_stored_procedure";
            // `ARIES_MIN_SQL_TIME_TO_COLLECT` and `ARIES_MIN_SQL_TIME_TO_COLLECT_PARAMETER` differ
            // only by a suffix, yet each maps to its own key.
            _envOptionSet["ARIES_MIN_SQL_TIME_TO_COLLECT"] = "min_sql_time_to_collect";
            _envOptionSet["ARIES_MIN_SQL_FETCH_TIME_TO_COLLECT"] = "min_sql_fetch_time_to_collect";
            _envOptionSet["ARIES_MIN_SQL_TIME_TO_COLLECT_PARAMETER"] = "min_sql_time_to_collect_parameter";
            _envOptionSet["ARIES_COLLECT_DB_OPEN_CLOSE_MESSAGE"] = "collect_db_open_close_message";
            // Four `ARIES_MAX_NUMBER_OF_` entries follow, one for each of method, text, SQL and
            // stack. Each gives a `max_number_of_` key by the plain rule.
            _envOptionSet["ARIES_MAX_NUMBER_OF_METHOD"] = "max_number_of_method";
            _envOptionSet["ARIES_MAX_NUMBER_OF_TEXT"] = "max_number_of_text";
            _envOptionSet["ARIES_MAX_NUMBER_OF_SQL"] = "max_number_of_sql";
            _envOptionSet["ARIES_MAX_NUMBER_OF_STACK"] = "max_number_of_stack";
            _envOptionSet["ARIES_ENABLE_CONNECTION_LEAK_TRACE"] = "enable_connection_leak_trace";
            _envOptionSet["ARIES_SQL_FETCH_WARNING_COUNT"] = "sql_fetch_warning_count";
            _envOptionSet["ARIES_STACKTRACE_BY_SQLTIME"] = "stacktrace_by_sqltime";
            _envOptionSet["ARIES_ENABLE_PARSE_SQL"] = "enable_parse_sql";
            _envOptionSet["ARIES_ENABLE_PARSE_SQL_TABLENAME"] = "enable_parse_sql_tablename";
            _envOptionSet["ARIES_URL_ADDITIONAL_REQUEST_KEYS"] = "url_additional_request_keys";
            _envOptionSet["ARIES_WMONID_COOKIE_DOMAIN"] = "wmonid_cookie_domain";
            _envOptionSet["ARIES_USING_REMOTE_ADDRESS_FOR_WMONID"] = "using_remote_address_for_wmonid";
            // The three `REMOTE_ADDRESS_HEADER_KEY` entries, the bare name plus its `_DELIMITER`
            // and `_IDX` forms, are distinct keys mapping to matching lower-case values.
            _envOptionSet["ARIES_REMOTE_ADDRESS_HEADER_KEY"] = "remote_address_header_key";
            _envOptionSet["ARIES_REMOTE_ADDRESS_HEADER_KEY_DELIMITER"] = "remote_address_header_key_delimiter";
            _envOptionSet["ARIES_REMOTE_ADDRESS_HEADER_KEY_IDX"] = "remote_address_header_key_idx";
            _envOptionSet["ARIES_ENABLE_TRACE_HTTP_USER_AGENT"] = "enable_trace_http_user_agent";
            _envOptionSet["ARIES_GUID_HTTP_HEADER_KEY"] = "guid_http_header_key";
            _envOptionSet["ARIES_ENABLE_GUID_FROM_TXID"] = "enable_guid_from_txid";
            _envOptionSet["ARIES_GUID_MAX_LENGTH"] = "guid_max_length";
            // The three exception-event switches differ only in the word after `ENABLE_`: method,
            // SQL or external call.
            _envOptionSet["ARIES_ENABLE_METHOD_EXCEPTION_EVENT"] = "enable_method_exception_event";
            _envOptionSet["ARIES_ENABLE_SQL_EXCEPTION_EVENT"] = "enable_sql_exception_event";
            _envOptionSet["ARIES_ENABLE_EXTERNALCALL_EXCEPTION_EVENT"] = "enable_externalcall_exception_event";
            _envOptionSet["ARIES_ENABLE_SQL_TRACE"] = "enable_sql_trace";
            _envOptionSet["ARIES_ENABLE_MONGODB_TRACE"] = "enable_mongodb_trace";
            _envOptionSet["ARIES_IGNORE_SQL_TRACE_SERVICE"] = "ignore_sql_trace_service";
            _envOptionSet["ARIES_ENABLE_MULTI_TIER_TRACE"] = "enable_multi_tier_trace";
            _envOptionSet["ARIES_MONGODB_COLLECT_OBJECT_BASE_LENGTH"] = "mongodb_collect_object_base_length";
            _envOptionSet["ARIES_MONGODB_COLLECT_OBJECT_BASE_ELAPSED_TIME"] = "mongodb_collect_object_base_elapsed_time";
            // `ARIES_PROFILE_HTTP_HEADER` and `ARIES_PROFILE_HTTP_HEADER_ALL` are two entries, so
            // the `_ALL` form is a key of its own rather than a variant of the first.
            _envOptionSet["ARIES_PROFILE_HTTP_HEADER"] = "profile_http_header";
            _envOptionSet["ARIES_PROFILE_HTTP_HEADER_ALL"] = "profile_http_header_all";
            _envOptionSet["ARIES_PROFILE_HTTP_PARAMETER"] = "profile_http_parameter";
            _envOptionSet["ARIES_HTTP_POST_REQUEST_TRACKING_LIST"] = "http_post_request_tracking_list";
            _envOptionSet["ARIES_PROFILE_HTTP_VALUE_LENGTH"] = "profile_http_value_length";
            _envOptionSet["ARIES_IGNORE_URL_POST_REQUEST_PARSING_PREFIX"] = "ignore_url_post_request_parsing_prefix";
            // The three URL-ignore entries, the bare `ARIES_IGNORE_URL` plus its `_PREFIX` and
            // `_POSTFIX` forms, map to three separate keys.
            _envOptionSet["ARIES_IGNORE_URL_POSTFIX"] = "ignore_url_postfix";
            _envOptionSet["ARIES_IGNORE_URL"] = "ignore_url";
            _envOptionSet["ARIES_IGNORE_URL_PREFIX"] = "ignore_url_prefix";
            _envOptionSet["ARIES_IGNORE_COMPLUS_CALL_PATTERN"] = "ignore_complus_call_pattern";
            _envOptionSet["ARIES_IGNORE_USER_AGENT_HEADER"] = "ignore_user_agent_header";
            // Five entries that start with `ARIES_ENABLE_REJECT_LOG`,
            // `ARIES_INCLUDE_QUERY_STRING_IN_REJECT_LOG` or `ARIES_REQUEST_REJECT_` follow. Their
            // values are formed by the plain rule.
            _envOptionSet["ARIES_ENABLE_REJECT_LOG"] = "enable_reject_log";
            _envOptionSet["ARIES_INCLUDE_QUERY_STRING_IN_REJECT_LOG"] = "include_query_string_in_reject_log";
            _envOptionSet["ARIES_REQUEST_REJECT_TYPE"] = "request_reject_type";
            _envOptionSet["ARIES_REQUEST_REJECT_MESSAGE"] = "request_reject_message";
            _envOptionSet["ARIES_REQUEST_REJECT_REDIRECT_URL"] = "request_reject_redirect_url";
            _envOptionSet["ARIES_IP_FILTER"] = "ip_filter";
            _envOptionSet["ARIES_ACTIVE_INTERVAL"] = "active_interval";
            _envOptionSet["ARIES_DUMP_ACTIVE_SERVICE"] = "dump_active_service";
            _envOptionSet["ARIES_DUMP_ACTIVE_SERVICE_OVER_COUNT"] = "dump_active_service_over_count";
            // Front-end injection options share the "valrebex_front" stem. The
            // ENABLE_..._HOSTING_URL and ..._HOSTING_URL keys are a switch and its value, and both
            // must be present for the pair to be settable.
            _envOptionSet["ARIES_ENABLE_VALREBEX_FRONT"] = "enable_valrebex_front";
            _envOptionSet["ARIES_VALREBEX_FRONT_JS"] = "valrebex_front_js";
            _envOptionSet["ARIES_VALREBEX_FRONT_RESPONSE_URL"] = "valrebex_front_response_url";
            _envOptionSet["ARIES_ENABLE_VALREBEX_FRONT_HOSTING_URL"] = "enable_valrebex_front_hosting_url";
            _envOptionSet["ARIES_VALREBEX_FRONT_HOSTING_URL"] = "valrebex_front_hosting_url";
            _envOptionSet["ARIES_VALREBEX_FRONT_ONLY"] = "valrebex_front_only";
            _envOptionSet["ARIES_VALREBEX_FRONT_ENCODING"] = "valrebex_front_encoding";
            // The entries from here return to general options after the front-end group, still
            // lower-cased.
            _envOptionSet["ARIES_SEND_RECV_QUEUE_MAX_SIZE"] = "send_recv_queue_max_size";
            _envOptionSet["ARIES_SERVICE_DUMP_DIR"] = "service_dump_dir";
            _envOptionSet["ARIES_SERVICE_DUMP_CALLSTACK_LIMIT"] = "service_dump_callstack_limit";
            // The four auto-stack-trace entries share the `auto_stack_trace` words. Only the first
            // carries `ENABLE_`, giving `enable_auto_stack_trace`.
            _envOptionSet["ARIES_ENABLE_AUTO_STACK_TRACE"] = "enable_auto_stack_trace";
            _envOptionSet["ARIES_AUTO_STACK_TRACE_THRESHOLD"] = "auto_stack_trace_threshold";
            _envOptionSet["ARIES_AUTO_STACK_TRACE_INTERVAL"] = "auto_stack_trace_interval";
            _envOptionSet["ARIES_AUTO_STACK_TRACE_COLLECT_COUNT"] = "auto_stack_trace_collect_count";
            // The four `ARIES_CALLSTACK_` entries give four `callstack_` keys, such as
            // `callstack_timeout`.
            _envOptionSet["ARIES_CALLSTACK_SOURCEINFO"] = "callstack_sourceinfo";
            _envOptionSet["ARIES_CALLSTACK_MAX_INSTANT_QUEUE"] = "callstack_max_instant_queue";
            _envOptionSet["ARIES_CALLSTACK_MAX_AUTO_QUEUE"] = "callstack_max_auto_queue";
            _envOptionSet["ARIES_CALLSTACK_TIMEOUT"] = "callstack_timeout";
            _envOptionSet["ARIES_KUBERNETES_CLUSTER"] = "kubernetes_cluster";
            _envOptionSet["ARIES_KUBERNETES_NAMESPACE"] = "kubernetes_namespace";
            _envOptionSet["ARIES_REPLACE_URL_REGEX"] = "replace_url_regex";
            _envOptionSet["ARIES_PROFILE_MAX_SIZE"] = "profile_max_size";
            _envOptionSet["ARIES_PROFILE_METHOD_CPU"] = "profile_method_cpu";
            _envOptionSet["ARIES_PROFILE_DB_CPU"] = "profile_db_cpu";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_CPU"] = "profile_externalcall_cpu";
            _envOptionSet["ARIES_PROFILE_CPU"] = "profile_cpu";
            _envOptionSet["ARIES_PROFILE_COMPILER_GENERATED"] = "profile_compiler_generated";
            _envOptionSet["ARIES_PROFILE_GETSET_PROPERTY"] = "profile_getset_property";
            _envOptionSet["ARIES_PROFILE_DYNAMIC"] = "profile_dynamic";
            // The ten repetitive-call entries all share the `repetitive_call` words but are not
            // kept in alphabetical order. Only `ARIES_ENABLE_REPETITIVE_CALL_OBSERVATION` puts
            // `ENABLE_` first, so its value begins with `enable_`.
            _envOptionSet["ARIES_REPETITIVE_CALL_REJECT_TYPE"] = "repetitive_call_reject_type";
            _envOptionSet["ARIES_REPETITIVE_CALL_CHECK_ONLY_TRANSACTION_WITHOUT_WMONID"] = "repetitive_call_check_only_transaction_without_wmonid";
            _envOptionSet["ARIES_ENABLE_REPETITIVE_CALL_OBSERVATION"] = "enable_repetitive_call_observation";
            _envOptionSet["ARIES_REPETITIVE_CALL_ALLOWED_IP_ADDRESS"] = "repetitive_call_allowed_ip_address";
            _envOptionSet["ARIES_REPETITIVE_CALL_BLOCKED_IP_ADDRESS"] = "repetitive_call_blocked_ip_address";
            _envOptionSet["ARIES_REPETITIVE_CALL_LIMIT_COUNT"] = "repetitive_call_limit_count";
            _envOptionSet["ARIES_REPETITIVE_CALL_CHECK_ONLY_SAME_URL_CALL"] = "repetitive_call_check_only_same_url_call";
            _envOptionSet["ARIES_REPETITIVE_CALL_REJECT_REDIRECT_URL"] = "repetitive_call_reject_redirect_url";
            _envOptionSet["ARIES_REPETITIVE_CALL_CHECK_SECOND_TIME"] = "repetitive_call_check_second_time";
            _envOptionSet["ARIES_REPETITIVE_CALL_REJECT_MESSAGE"] = "repetitive_call_reject_message";
            _envOptionSet["ARIES_PROFILE_METHOD_PARAMETER_VALUE_LENGTH"] = "profile_method_parameter_value_length";
            _envOptionSet["ARIES_PROFILE_METHOD_RETURN_VALUE_LENGTH"] = "profile_method_return_value_length";
            _envOptionSet["ARIES_SQL_PROFILE_BIND_PARAM_LENGTH"] = "sql_profile_bind_param_length";
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_USE_FIRST_EXECUTE"] = "service_append_naming_use_first_execute";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_NESTED"] = "profile_externalcall_nested";
            // The four `NTYPE` entries split into `profile_` and `service_append_naming_`
            // prefixes, and each one is mapped separately.
            _envOptionSet["ARIES_PROFILE_SERVICE_NTYPE"] = "profile_service_ntype";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_NTYPE"] = "profile_externalcall_ntype";
            _envOptionSet["ARIES_PROFILE_SERVICE_APPEND_NTYPE"] = "profile_service_append_ntype";
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_NTYPE"] = "service_append_naming_ntype";
            // The user, GUID and client-IP entries come in `_PARAM`/`_RETURN` pairs, using
            // `_PARAMETER` for the client-IP one. Each form of a pair is its own key.
            _envOptionSet["ARIES_SERVICE_USER_PARAM"] = "service_user_param";
            _envOptionSet["ARIES_SERVICE_GUID_PARAM"] = "service_guid_param";
            _envOptionSet["ARIES_SERVICE_USER_RETURN"] = "service_user_return";
            _envOptionSet["ARIES_SERVICE_GUID_RETURN"] = "service_guid_return";
            _envOptionSet["ARIES_TRANSACTION_CLIENT_IP_PARAMETER"] = "transaction_client_ip_parameter";
            _envOptionSet["ARIES_TRANSACTION_CLIENT_IP_RETURN"] = "transaction_client_ip_return";
            // The method, service, external-call and service-append-naming families each have the
            // same eight filter suffixes: `CLASS`, `SUPER`, `INTERFACE` and `PATTERN`, plus their
            // `IGNORE_` forms. The method and service families also have an `_ACCESS` entry.
            _envOptionSet["ARIES_PROFILE_METHOD_CLASS"] = "profile_method_class";
            _envOptionSet["ARIES_PROFILE_METHOD_SUPER"] = "profile_method_super";
            _envOptionSet["ARIES_PROFILE_METHOD_INTERFACE"] = "profile_method_interface";
            _envOptionSet["ARIES_PROFILE_METHOD_PATTERN"] = "profile_method_pattern";
            _envOptionSet["ARIES_PROFILE_METHOD_IGNORE_CLASS"] = "profile_method_ignore_class";
            _envOptionSet["ARIES_PROFILE_METHOD_IGNORE_SUPER"] = "profile_method_ignore_super";
            _envOptionSet["ARIES_PROFILE_METHOD_IGNORE_INTERFACE"] = "profile_method_ignore_interface";
            _envOptionSet["ARIES_PROFILE_METHOD_IGNORE_PATTERN"] = "profile_method_ignore_pattern";
            _envOptionSet["ARIES_PROFILE_METHOD_ACCESS"] = "profile_method_access";
            _envOptionSet["ARIES_PROFILE_METHOD_PARAM"] = "profile_method_param";
            _envOptionSet["ARIES_PROFILE_METHOD_RETURN"] = "profile_method_return";
            _envOptionSet["ARIES_PROFILE_SERVICE_CLASS"] = "profile_service_class";
            _envOptionSet["ARIES_PROFILE_SERVICE_SUPER"] = "profile_service_super";
            _envOptionSet["ARIES_PROFILE_SERVICE_INTERFACE"] = "profile_service_interface";
            _envOptionSet["ARIES_PROFILE_SERVICE_PATTERN"] = "profile_service_pattern";
            _envOptionSet["ARIES_PROFILE_SERVICE_IGNORE_CLASS"] = "profile_service_ignore_class";
            _envOptionSet["ARIES_PROFILE_SERVICE_IGNORE_SUPER"] = "profile_service_ignore_super";
            _envOptionSet["ARIES_PROFILE_SERVICE_IGNORE_INTERFACE"] = "profile_service_ignore_interface";
            _envOptionSet["ARIES_PROFILE_SERVICE_IGNORE_PATTERN"] = "profile_service_ignore_pattern";
            _envOptionSet["ARIES_PROFILE_SERVICE_ACCESS"] = "profile_service_access";
            // The service and external-call families name their parameter and return entries
            // `NAME_PARAM` and `NAME_RETURN`, so `ARIES_PROFILE_SERVICE_NAME_PARAM` gives
            // `profile_service_name_param`.
            _envOptionSet["ARIES_PROFILE_SERVICE_NAME_PARAM"] = "profile_service_name_param";
            _envOptionSet["ARIES_PROFILE_SERVICE_NAME_RETURN"] = "profile_service_name_return";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_NAME_PARAM"] = "profile_externalcall_name_param";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_NAME_RETURN"] = "profile_externalcall_name_return";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_CLASS"] = "profile_externalcall_class";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_SUPER"] = "profile_externalcall_super";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_INTERFACE"] = "profile_externalcall_interface";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_PATTERN"] = "profile_externalcall_pattern";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_IGNORE_CLASS"] = "profile_externalcall_ignore_class";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_IGNORE_SUPER"] = "profile_externalcall_ignore_super";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_IGNORE_INTERFACE"] = "profile_externalcall_ignore_interface";
            _envOptionSet["ARIES_PROFILE_EXTERNALCALL_IGNORE_PATTERN"] = "profile_externalcall_ignore_pattern";
            // This family lists `PARAM`, `RETURN` and `PATTERN` before `CLASS`, unlike the profile
            // families above. The values still follow the plain rule, such as
            // `service_append_naming_ignore_pattern`.
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_PARAM"] = "service_append_naming_param";
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_RETURN"] = "service_append_naming_return";
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_PATTERN"] = "service_append_naming_pattern";
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_CLASS"] = "service_append_naming_class";
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_SUPER"] = "service_append_naming_super";
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_INTERFACE"] = "service_append_naming_interface";
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_IGNORE_CLASS"] = "service_append_naming_ignore_class";
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_IGNORE_SUPER"] = "service_append_naming_ignore_super";
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_IGNORE_INTERFACE"] = "service_append_naming_ignore_interface";
            _envOptionSet["ARIES_SERVICE_APPEND_NAMING_IGNORE_PATTERN"] = "service_append_naming_ignore_pattern";
            // These last two names differ in word order.
            // `ARIES_APPEND_SERVICE_NAMING_BY_HTTP_HEADER` begins with `APPEND_`, so its value is
            // `append_service_naming_by_http_header`, not `service_append_naming_...` as in the
            // family above.
            _envOptionSet["ARIES_SERVICE_NAMING_BY_HTTP_HEADER"] = "service_naming_by_http_header";
            _envOptionSet["ARIES_APPEND_SERVICE_NAMING_BY_HTTP_HEADER"] = "append_service_naming_by_http_header";
        }
    }
}
