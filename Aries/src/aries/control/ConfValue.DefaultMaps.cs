/*
 * Builds the two static default-option tables that ConfValue keeps, an advanced one and a total
 * one, on any call that finds the advanced table null or empty. Each table is a TMAP from a
 * setting key to a default wrapped by a STRINGS factory: fromString for scalars, fromStringArray
 * for lists and fromNoLockSetString for sets. Keys are mostly AgentConfigDef constants reached
 * through the ConfKeys alias, plus CNAME constants of several config classes and one literal
 * string key. Every key of the advanced table is also in the total table with the same default,
 * and the total table adds many more.
 */
using System.Collections.Concurrent;

using ConfKeys = aries.control.AgentConfigDef;
using aries.util;
using aries.lang;
using aries.config;

namespace aries.control 
{
	public partial class ConfValue
	{
        /// <summary>
        /// Fills both default tables and returns nothing; callers read the results through
        /// _advancedDefaultOptions and _totalDefaultOptions. Each table is built in a fresh local
        /// TMAP and assigned to its field only once that map is complete. The two fields are
        /// assigned at different moments, the advanced one first, so the order of the two
        /// assignments matters to any reader of the fields.
        /// </summary>
        private static void InitializeDefaultToMap()
        {
            // The guard tests only the advanced table. A null field, or one holding zero entries,
            // means both tables are built again and both fields replaced. A non-empty advanced
            // table skips all the work, whatever _totalDefaultOptions holds at that moment.
            if (_advancedDefaultOptions != null && _advancedDefaultOptions.Count != 0)
            {
                // Returning here leaves both fields pointing at the maps they already hold, and no
                // entry in them is reset to its default.
                return;
            }

            // value1 becomes the advanced table; it stays in a local until fully populated, so the
            // field is only ever given a complete map.
            TMAP value1 = new TMAP();
            // value2 becomes the total table. It receives every key put into value1, with the same
            // defaults, plus many keys only it carries, such as the app list, instance ids, server
            // address, log, recorder, repetitive-call and per-method profiling keys.
            TMAP value2 = new TMAP();
            
            // Entries keyed by a literal string and by the CNAME constants of several config
            // classes each get a null string-array default. This group has nine entries in the
            // advanced table; the total table repeats them and adds three more CNAME keys.
            value1.put("PostgreSQL", STRINGS.fromStringArray(null));
            value1.put(ODPNetConfig.CNAME, STRINGS.fromStringArray(null));
            value1.put(ODPNetManagedConfig.CNAME, STRINGS.fromStringArray(null));
            value1.put(MicrosoftDataSqlClientConfig.CNAME, STRINGS.fromStringArray(null));
            value1.put(SqlXmlConfig.CNAME, STRINGS.fromStringArray(null));
            value1.put(DB2Config.CNAME, STRINGS.fromStringArray(null));
            value1.put(SAPNCOConfig.CNAME, STRINGS.fromStringArray(null));
            value1.put(SybaseAseClientConfig.CNAME, STRINGS.fromStringArray(null));
            value1.put(InterSystemsCacheConfig.CNAME, STRINGS.fromStringArray(null));

            // From here keys come from AgentConfigDef through the ConfKeys alias. Flags are stored
            // by passing bool literals to STRINGS.fromString and numbers by passing int literals
            // or named constants, so the fromString overload used for each default follows its
            // argument type.
            value1.put(ConfKeys.enable_oracle_managed_perf_counter, STRINGS.fromString(false));
            value1.put(ConfKeys.enable_resource_modification_directory_unit_trace, STRINGS.fromString(true));
            // Named DEFAULT_ constants are read the same way in both tables, so changing one moves
            // the default in both at once. Literal values such as 1000 or 8000 are typed
            // separately in each table and must be edited in both places to keep the tables in
            // step.
            value1.put(ConfKeys.resource_modification_directory_check_interval, STRINGS.fromString(DEFAULT_RESOURCE_MODIFICATION_DIRECTORY_CHECK_INTERVAL));
            value1.put(ConfKeys.resource_modification_check_directory, STRINGS.fromStringArray(null));
            value1.put(ConfKeys.resource_modification_check_exclude_directory, STRINGS.fromStringArray(null));
            // This extension list is the only non-null array default in the advanced table: five
            // extensions written without a leading dot. The total table builds its own separate
            // array with the same five items in the same order.
            value1.put(ConfKeys.resource_modification_check_file_extension, STRINGS.fromStringArray(new string[] { "cshtml", "aspx", "css", "dll", "config" }));
            value1.put(ConfKeys.not_stored_modification_check_directory, STRINGS.fromStringArray(null));
            value1.put(ConfKeys.resource_modification_check_directory_depth_limit, STRINGS.fromString(DEFAULT_RESOURCE_MODIFICATION_CHECK_DIRECTORY_DEPTH_LIMIT));
            value1.put(ConfKeys.enable_resource_modification_directory_by_hotdeploy, STRINGS.fromString(false));
            value1.put(ConfKeys.enable_dotnet_core_event_trace, STRINGS.fromString(false));

            // Startup and adapter keys: the string-valued settings default to null through
            // fromString(null), while adapter_revision starts at the int 0 and startup_duration
            // comes from a named constant.
            value1.put(ConfKeys.startup_url, STRINGS.fromString(null));
            value1.put(ConfKeys.startup_duration, STRINGS.fromString(DEFAULT_STARTUP_DURATION));
			value1.put(ConfKeys.adapter_revision, STRINGS.fromString(0));
			value1.put(ConfKeys.adapter_http_service, STRINGS.fromString(null));
			value1.put(ConfKeys.adapter_service, STRINGS.fromString(null));
            value1.put(ConfKeys.viewstate_trace, STRINGS.fromString(true));
            // viewstate_trace_threshold defaults to 1000; the same literal appears for
            // loadrequest_trace_threshold and profile_max_size, but each is a separate default and
            // none of them reads another.
            value1.put(ConfKeys.viewstate_trace_threshold, STRINGS.fromString(1000));
            value1.put(ConfKeys.dump_http_query, STRINGS.fromString(true));
            value1.put(ConfKeys.dump_diagnostics_trace_output, STRINGS.fromString(false));
            value1.put(ConfKeys.output_exception_message, STRINGS.fromString(true));
            value1.put(ConfKeys.send_transaction_in_application_thread, STRINGS.fromString(false));
            value1.put(ConfKeys.application_start_point, STRINGS.fromString(null));

            // Async, COM+ and remoting tracing all start off except complus_inplace_call_trace,
            // which starts true.
            value1.put(ConfKeys.async_task_trace, STRINGS.fromString(false));
			value1.put(ConfKeys.complus_trace, STRINGS.fromString(false));
			value1.put(ConfKeys.complus_inplace_call_trace, STRINGS.fromString(true));
            value1.put(ConfKeys.enable_complus_as_external_call, STRINGS.fromString(false));
            value1.put(ConfKeys.enable_complus_ctor_dispose, STRINGS.fromString(false));
            value1.put(ConfKeys.netremoting_trace, STRINGS.fromString(false));

            // XML document tracing is off, content capture is off, the URL pattern string is null
            // and the maximum content length comes from a named constant.
            value1.put(ConfKeys.xmldoc_trace, STRINGS.fromString(false));
			value1.put(ConfKeys.xmldoc_trace_content, STRINGS.fromString(false));
			value1.put(ConfKeys.xmldoc_trace_content_url_patterns, STRINGS.fromString(null));
			value1.put(ConfKeys.xmldoc_trace_content_max_length, STRINGS.fromString(DEFAULT_XMLDOC_TRACE_CONTENT_MAX_LENGTH));
			// Socket wrapping, SMTP send tracing and WCF tracing default to true, as does putting
			// a GUID into WCF calls.
			value1.put(ConfKeys.enable_socket_wrapper, STRINGS.fromString(true));
			value1.put(ConfKeys.smtp_send_trace, STRINGS.fromString(true));
            value1.put(ConfKeys.wcf_trace, STRINGS.fromString(true));
            value1.put(ConfKeys.enable_guid_in_wcf, STRINGS.fromString(true));
            // wcf_params gets a new ConfigStringDictionary instance here, and the total table
            // creates its own, so this method does not put the same dictionary object into both
            // tables.
            value1.put(ConfKeys.wcf_params, STRINGS.fromString(new ConfigStringDictionary()));
			value1.put(ConfKeys.loadrequest_trace_threshold, STRINGS.fromString(1000));
			value1.put(ConfKeys.logtrace_threshold, STRINGS.fromString(100));
			value1.put(ConfKeys.aries_service_port, STRINGS.fromString(DEFAULT_ARIES_SERVICE_PORT));

            // Naming, topology and cookie defaults: the hostname suffix is off, topology_mode is
            // on, both cookie attribute flags start false and the cookie expiry comes from a named
            // constant.
            value1.put(ConfKeys.add_hostname_to_application_name, STRINGS.fromString(false));
            value1.put(ConfKeys.topology_mode, STRINGS.fromString(true));
            // Header key defaults are literal strings; topology_http_header_key here and
            // guid_http_header_key further down are set to the same text in both tables.
            value1.put(ConfKeys.topology_http_header_key, STRINGS.fromString("X-J_HTTP_TUID_"));
            value1.put(ConfKeys.enable_http_only_for_wmonid_cookie, STRINGS.fromString(false));
            value1.put(ConfKeys.enable_secure_for_wmonid_cookie, STRINGS.fromString(false));
            value1.put(ConfKeys.expire_date_for_wmonid_cookie, STRINGS.fromString(DEFAULT_EXPIRE_DATE_FOR_WMONID_COOKIE));
            value1.put(ConfKeys.enable_network_encrypt, STRINGS.fromString(false));
            // tcp_io_timeout defaults to the int 8000, the same literal used for
            // auto_stack_trace_threshold; send and response thread counts both start at one.
            value1.put(ConfKeys.tcp_io_timeout, STRINGS.fromString(8000));
            value1.put(ConfKeys.tcp_send_buffer_size, STRINGS.fromString(DEFAULT_TCP_SEND_BUFFER_SIZE));
            value1.put(ConfKeys.send_thread_count, STRINGS.fromString(1));
            value1.put(ConfKeys.resp_thread_count, STRINGS.fromString(1));

            // The sherpa flags all default to false, including the stored-procedure variant.
            value1.put(ConfKeys.enable_sherpa_oracle, STRINGS.fromString(false));
            value1.put(ConfKeys.enable_sherpa_mssql, STRINGS.fromString(false));
            value1.put(ConfKeys.enable_sherpa_mssql_stored_procedure, STRINGS.fromString(false));
            // The three SQL collection minimums start at zero, as does stacktrace_by_sqltime a few
            // entries below.
            value1.put(ConfKeys.min_sql_time_to_collect, STRINGS.fromString(0));
            value1.put(ConfKeys.min_sql_fetch_time_to_collect, STRINGS.fromString(0));
            value1.put(ConfKeys.min_sql_time_to_collect_parameter, STRINGS.fromString(0));
            value1.put(ConfKeys.collect_db_open_close_message, STRINGS.fromString(true));

            // Capacity defaults: 30000 for methods and for stacks, 10000 for SQL, and the text
            // count from DEFAULT_MAX_NUMBER_OF_TEXT; sql_fetch_warning_count also uses 10000.
            value1.put(ConfKeys.max_number_of_method, STRINGS.fromString(30000));
            value1.put(ConfKeys.max_number_of_text, STRINGS.fromString(DEFAULT_MAX_NUMBER_OF_TEXT));
            value1.put(ConfKeys.max_number_of_sql, STRINGS.fromString(10000));
            value1.put(ConfKeys.max_number_of_stack, STRINGS.fromString(30000));
            // Connection leak tracing starts off; enable_parse_sql is on while
            // enable_parse_sql_tablename is off.
            value1.put(ConfKeys.enable_connection_leak_trace, STRINGS.fromString(false));
            value1.put(ConfKeys.sql_fetch_warning_count, STRINGS.fromString(10000));
            value1.put(ConfKeys.stacktrace_by_sqltime, STRINGS.fromString(0));
            value1.put(ConfKeys.enable_parse_sql, STRINGS.fromString(true));
            value1.put(ConfKeys.enable_parse_sql_tablename, STRINGS.fromString(false));

            // Request key and remote address settings: the header key and its delimiter are null
            // strings, remote_address_header_key_idx starts at index 0 and user-agent tracing
            // starts on.
            value1.put(ConfKeys.url_additional_request_keys, STRINGS.fromStringArray(null));
            value1.put(ConfKeys.wmonid_cookie_domain, STRINGS.fromString(null));
            value1.put(ConfKeys.using_remote_address_for_wmonid, STRINGS.fromString(false));
            value1.put(ConfKeys.remote_address_header_key, STRINGS.fromString(null));
            value1.put(ConfKeys.remote_address_header_key_delimiter, STRINGS.fromString(null));
            value1.put(ConfKeys.remote_address_header_key_idx, STRINGS.fromString(0));
            value1.put(ConfKeys.enable_trace_http_user_agent, STRINGS.fromString(true));

            value1.put(ConfKeys.guid_http_header_key, STRINGS.fromString("_J_GUID_"));
            value1.put(ConfKeys.enable_guid_from_txid, STRINGS.fromString(false));
            // guid_max_length is the only negative default in the advanced table, -1; the total
            // table also uses -1, for guid_max_length and for domain_id.
            value1.put(ConfKeys.guid_max_length, STRINGS.fromString(-1));
            value1.put(ConfKeys.enable_method_exception_event, STRINGS.fromString(false));
            // Exception events default on for SQL and external calls but off for methods; SQL,
            // multi-tier and the other database tracing flags start on.
            value1.put(ConfKeys.enable_sql_exception_event, STRINGS.fromString(true));
            value1.put(ConfKeys.enable_externalcall_exception_event, STRINGS.fromString(true));
            value1.put(ConfKeys.enable_sql_trace, STRINGS.fromString(true));
            value1.put(ConfKeys.enable_mongodb_trace, STRINGS.fromString(true));
            // ignore_sql_trace_service and ignore_url use fromNoLockSetString rather than
            // fromStringArray, so these two keys carry a set-typed default, here built from null,
            // while the other ignore lists are string arrays.
            value1.put(ConfKeys.ignore_sql_trace_service, STRINGS.fromNoLockSetString(null));
            value1.put(ConfKeys.enable_multi_tier_trace, STRINGS.fromString(true));
            value1.put(ConfKeys.mongodb_collect_object_base_length, STRINGS.fromString(50));
            value1.put(ConfKeys.mongodb_collect_object_base_elapsed_time, STRINGS.fromString(50));

            // Profiled header, parameter and filter lists all start as null arrays;
            // profile_http_value_length comes from a named constant and profile_http_header_all
            // starts false.
            value1.put(ConfKeys.profile_http_header, STRINGS.fromStringArray(null));
            value1.put(ConfKeys.profile_http_header_all, STRINGS.fromString(false));
            value1.put(ConfKeys.profile_http_parameter, STRINGS.fromStringArray(null));
            value1.put(ConfKeys.http_post_request_tracking_list, STRINGS.fromStringArray(null));
            value1.put(ConfKeys.profile_http_value_length, STRINGS.fromString(DEFAULT_PROFILE_HTTP_VALUE_LENGTH));
            value1.put(ConfKeys.ignore_url_post_request_parsing_prefix, STRINGS.fromStringArray(null));
            value1.put(ConfKeys.ignore_url_postfix, STRINGS.fromStringArray(null));
            value1.put(ConfKeys.ignore_url, STRINGS.fromNoLockSetString(null));
            value1.put(ConfKeys.ignore_url_prefix, STRINGS.fromStringArray(null));
            value1.put(ConfKeys.ignore_complus_call_pattern, STRINGS.fromStringArray(null));
            value1.put(ConfKeys.ignore_user_agent_header, STRINGS.fromStringArray(null));
            // The reject log starts on and includes query strings; ip_filter starts as a null
            // array.
            value1.put(ConfKeys.enable_reject_log, STRINGS.fromString(true));
            value1.put(ConfKeys.include_query_string_in_reject_log, STRINGS.fromString(true));
            value1.put(ConfKeys.ip_filter, STRINGS.fromStringArray(null));

            // dump_active_service defaults to 100 and dump_active_service_over_count to 3; the
            // valrebex_front group is off, with null script and URL strings.
            value1.put(ConfKeys.dump_active_service, STRINGS.fromString(100));
            value1.put(ConfKeys.dump_active_service_over_count, STRINGS.fromString(3));
            value1.put(ConfKeys.enable_valrebex_front, STRINGS.fromString(false));
            value1.put(ConfKeys.valrebex_front_js, STRINGS.fromString(null));
            value1.put(ConfKeys.valrebex_front_response_url, STRINGS.fromString(null));
            value1.put(ConfKeys.enable_valrebex_front_hosting_url, STRINGS.fromString(false));
            value1.put(ConfKeys.valrebex_front_hosting_url, STRINGS.fromString(null));
            value1.put(ConfKeys.valrebex_front_only, STRINGS.fromString(false));
            // service_dump_dir defaults to the literal name service_dump, with no path separator,
            // and service_dump_callstack_limit to 50.
            value1.put(ConfKeys.service_dump_dir, STRINGS.fromString("service_dump"));
            value1.put(ConfKeys.service_dump_callstack_limit, STRINGS.fromString(50));

            // Auto stack trace defaults: disabled, threshold 8000, interval 1000 and a collect
            // count from a named constant.
            value1.put(ConfKeys.enable_auto_stack_trace, STRINGS.fromString(false));
            value1.put(ConfKeys.auto_stack_trace_threshold, STRINGS.fromString(8000));
            value1.put(ConfKeys.auto_stack_trace_interval, STRINGS.fromString(1000));
            value1.put(ConfKeys.auto_stack_trace_collect_count, STRINGS.fromString(DEFAULT_AUTO_STACK_TRACE_COLLECT_COUNT));

            // Callstack defaults: source info off, instant queue 2000, auto queue 1000 and timeout
            // 2000.
            value1.put(ConfKeys.callstack_sourceinfo, STRINGS.fromString(false));
            value1.put(ConfKeys.callstack_max_instant_queue, STRINGS.fromString(2000));
            value1.put(ConfKeys.callstack_max_auto_queue, STRINGS.fromString(1000));
            value1.put(ConfKeys.callstack_timeout, STRINGS.fromString(2000));

            // The cluster and namespace keys default to null strings.
            value1.put(ConfKeys.kubernetes_cluster, STRINGS.fromString(null));
            value1.put(ConfKeys.kubernetes_namespace, STRINGS.fromString(null));

            value1.put(ConfKeys.replace_url_regex, STRINGS.fromString(null));

            // Profiling defaults: size 1000, method CPU off, DB and external-call CPU on, get/set
            // properties off, parameter and return value lengths 80 and bind parameter length 50.
            value1.put(ConfKeys.profile_max_size, STRINGS.fromString(1000));
            value1.put(ConfKeys.profile_method_cpu, STRINGS.fromString(false));
            value1.put(ConfKeys.profile_db_cpu, STRINGS.fromString(true));
            value1.put(ConfKeys.profile_externalcall_cpu, STRINGS.fromString(true));
            value1.put(ConfKeys.profile_getset_property, STRINGS.fromString(false));
            value1.put(ConfKeys.profile_method_parameter_value_length, STRINGS.fromString(80));
            value1.put(ConfKeys.profile_method_return_value_length, STRINGS.fromString(80));
            value1.put(ConfKeys.sql_profile_bind_param_length, STRINGS.fromString(50));
            value1.put(ConfKeys.service_append_naming_use_first_execute, STRINGS.fromString(false));
            value1.put(ConfKeys.profile_externalcall_nested, STRINGS.fromString(false));
            value1.put(ConfKeys.service_naming_by_http_header, STRINGS.fromString(null));
            value1.put(ConfKeys.append_service_naming_by_http_header, STRINGS.fromStringArray(null));

            // The advanced table is published here, before value2 is filled, so code reading
            // _totalDefaultOptions during the rest of this method still sees the value it held
            // before the call.
            _advancedDefaultOptions = value1;

            // The total table starts with keys absent from the advanced table: the app list, its
            // exclusions and custom_id_ruleset, with appList_autoSelect defaulting to true.
            value2.put(ConfKeys.appList_webApp, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.appList_autoSelect, STRINGS.fromString(true));
            value2.put(ConfKeys.appList_exclude_webApp, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.custom_id_ruleset, STRINGS.fromString(null));

            // The same CNAME group as the advanced table, plus SqlServerCeConfig, SkipMethodConfig
            // and ExcludeWellknownModuleConfig, twelve entries in all, each with a null
            // string-array default.
            value2.put("PostgreSQL", STRINGS.fromStringArray(null));
            value2.put(ODPNetConfig.CNAME, STRINGS.fromStringArray(null));
            value2.put(ODPNetManagedConfig.CNAME, STRINGS.fromStringArray(null));
            value2.put(MicrosoftDataSqlClientConfig.CNAME, STRINGS.fromStringArray(null));
            value2.put(SqlXmlConfig.CNAME, STRINGS.fromStringArray(null));
            value2.put(DB2Config.CNAME, STRINGS.fromStringArray(null));
            value2.put(SqlServerCeConfig.CNAME, STRINGS.fromStringArray(null));
            value2.put(SkipMethodConfig.CNAME, STRINGS.fromStringArray(null));
            value2.put(ExcludeWellknownModuleConfig.CNAME, STRINGS.fromStringArray(null));
            value2.put(SAPNCOConfig.CNAME, STRINGS.fromStringArray(null));
            value2.put(SybaseAseClientConfig.CNAME, STRINGS.fromStringArray(null));
            value2.put(InterSystemsCacheConfig.CNAME, STRINGS.fromStringArray(null));

            // enable_sapnco and logger_buffer_size appear only in the total table.
            value2.put(ConfKeys.enable_sapnco, STRINGS.fromString(false));
            value2.put(ConfKeys.logger_buffer_size, STRINGS.fromString(DEFAULT_LOGGER_BUFFER_SIZE));
            value2.put(ConfKeys.enable_oracle_managed_perf_counter, STRINGS.fromString(false));
            value2.put(ConfKeys.enable_resource_modification_directory_unit_trace, STRINGS.fromString(true));
            value2.put(ConfKeys.resource_modification_directory_check_interval, STRINGS.fromString(DEFAULT_RESOURCE_MODIFICATION_DIRECTORY_CHECK_INTERVAL));
            value2.put(ConfKeys.resource_modification_check_directory, STRINGS.fromStringArray(null));

            value2.put(ConfKeys.resource_modification_check_exclude_directory, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.resource_modification_check_file_extension, STRINGS.fromStringArray(new string[] { "cshtml", "aspx", "css", "dll", "config" }));
            value2.put(ConfKeys.not_stored_modification_check_directory, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.resource_modification_check_directory_depth_limit, STRINGS.fromString(DEFAULT_RESOURCE_MODIFICATION_CHECK_DIRECTORY_DEPTH_LIMIT));
            // The directory cache file default is a literal file name starting with a dot; it is
            // the only resource-modification key not also in the advanced table.
            value2.put(ConfKeys.resource_modification_check_directory_cache_file, STRINGS.fromString(".aries-directory-modification-cache"));
            value2.put(ConfKeys.enable_resource_modification_directory_by_hotdeploy, STRINGS.fromString(false));
            // fake_version and the stop_ keys default to null strings except stop_seconds, which
            // is the int 0.
            value2.put(ConfKeys.fake_version, STRINGS.fromString(null));
            value2.put(ConfKeys.stop_on_jit, STRINGS.fromString(null));
            value2.put(ConfKeys.stop_seconds, STRINGS.fromString(0));
            value2.put(ConfKeys.stop_dump_action, STRINGS.fromString(null));
            value2.put(ConfKeys.stop_on_exception, STRINGS.fromString(null));
            value2.put(ConfKeys.auto_assigned_id, STRINGS.fromStringArray(null));
            // aries_resolve_module defaults to the literal text v2; of the three flags after it,
            // only enable_rejit starts true.
            value2.put(ConfKeys.aries_resolve_module, STRINGS.fromString("v2"));
            value2.put(ConfKeys.enable_with_debugger, STRINGS.fromString(false));
            value2.put(ConfKeys.enable_rejit, STRINGS.fromString(true));
            value2.put(ConfKeys.debug, STRINGS.fromString(false));
            // dump_packet_index is stored as the single string AppConfig.ArrayToOneString builds
            // from an empty int array, not as an array default; dump_packet_expected beside it is
            // a null string array.
            value2.put(ConfKeys.dump_packet_index, STRINGS.fromString(AppConfig.ArrayToOneString<int>(new int[] { })));
            value2.put(ConfKeys.dump_packet_expected, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.enable_dotnet_core_event_trace, STRINGS.fromString(false));
            value2.put(ConfKeys.logTimer, STRINGS.fromString(DEFAULT_LOGTIMER));
            // debugFlag is the only set default built from a real, empty NoLockSet<string>
            // instance; the two other set-typed keys in this table pass null.
            value2.put(ConfKeys.debugFlag, STRINGS.fromNoLockSetString(new NoLockSet<string>()));
            value2.put(ConfKeys.debugCommand, STRINGS.fromString(null));
            value2.put(ConfKeys.ignore_loaded_type_filter, STRINGS.fromString(false));
            // enable_selfmon and enable_log_change_option start false and enable_db_pool_trace
            // true; all three exist only in the total table.
            value2.put(ConfKeys.enable_selfmon, STRINGS.fromString(false));
            value2.put(ConfKeys.enable_log_change_option, STRINGS.fromString(false));
            value2.put(ConfKeys.enable_db_pool_trace, STRINGS.fromString(true));
			// Recorder toggles: each main recorder defaults to true, while every recorder key
			// ending in Debug defaults to false.
			value2.put(ConfKeys.recorder_ActiveServiceSummary, STRINGS.fromString(true));
			value2.put(ConfKeys.recorder_AgentThroughtput, STRINGS.fromString(true));
			value2.put(ConfKeys.recorder_SystemCpu, STRINGS.fromString(true));
            value2.put(ConfKeys.recorder_SystemCpuDebug, STRINGS.fromString(false));
			value2.put(ConfKeys.recorder_SystemCoreCpu, STRINGS.fromString(true));
			value2.put(ConfKeys.recorder_SystemCoreCpuDebug, STRINGS.fromString(false));
			value2.put(ConfKeys.recorder_DBConnectionRecorder, STRINGS.fromString(true));
			value2.put(ConfKeys.recorder_HeapUsage, STRINGS.fromString(true));
			value2.put(ConfKeys.recorder_HeapUsageDebug, STRINGS.fromString(false));
			value2.put(ConfKeys.recorder_SysMem, STRINGS.fromString(true));
			value2.put(ConfKeys.recorder_SysMemDebug, STRINGS.fromString(false));
			value2.put(ConfKeys.recorder_PlatformObject, STRINGS.fromString(true));
			value2.put(ConfKeys.recorder_ThreadCount, STRINGS.fromString(true));
			value2.put(ConfKeys.recorder_DiskOrPartitionCollector, STRINGS.fromString(true));
			value2.put(ConfKeys.startup_url, STRINGS.fromString(null));
			value2.put(ConfKeys.startup_duration, STRINGS.fromString(DEFAULT_STARTUP_DURATION));
			// startup_concurrent, defaulting to 1, debug_adapter_load and enable_default_handler
			// appear only in the total table, next to the startup and adapter keys it shares with
			// the advanced one.
			value2.put(ConfKeys.startup_concurrent, STRINGS.fromString(1));
			value2.put(ConfKeys.adapter_revision, STRINGS.fromString(0));
			value2.put(ConfKeys.adapter_http_service, STRINGS.fromString(null));
			value2.put(ConfKeys.adapter_service, STRINGS.fromString(null));
			value2.put(ConfKeys.debug_adapter_load, STRINGS.fromString(false));
			value2.put(ConfKeys.enable_default_handler, STRINGS.fromString(false));
			value2.put(ConfKeys.viewstate_trace, STRINGS.fromString(true));
			value2.put(ConfKeys.viewstate_trace_threshold, STRINGS.fromString(1000));
			value2.put(ConfKeys.dump_http_query, STRINGS.fromString(true));
			value2.put(ConfKeys.dump_diagnostics_trace_output, STRINGS.fromString(false));
			value2.put(ConfKeys.output_exception_message, STRINGS.fromString(true));
			// ignore_abort_exception, false by default, is another key carried only by the total
			// table.
			value2.put(ConfKeys.ignore_abort_exception, STRINGS.fromString(false));
			value2.put(ConfKeys.send_transaction_in_application_thread, STRINGS.fromString(false));
			value2.put(ConfKeys.application_start_point, STRINGS.fromString(null));
			value2.put(ConfKeys.async_task_trace, STRINGS.fromString(false));
			value2.put(ConfKeys.complus_trace, STRINGS.fromString(false));
			value2.put(ConfKeys.complus_inplace_call_trace, STRINGS.fromString(true));
            value2.put(ConfKeys.enable_complus_as_external_call, STRINGS.fromString(false));
            value2.put(ConfKeys.enable_complus_ctor_dispose, STRINGS.fromString(false));
            // disable_complus_resource_leak starts true; it, webrequest_trace, aspcompat_trace and
            // trace_socket exist only in the total table.
            value2.put(ConfKeys.disable_complus_resource_leak, STRINGS.fromString(true));
            value2.put(ConfKeys.netremoting_trace, STRINGS.fromString(false));
			value2.put(ConfKeys.webrequest_trace, STRINGS.fromString(false));
			value2.put(ConfKeys.aspcompat_trace, STRINGS.fromString(false));
			value2.put(ConfKeys.xmldoc_trace, STRINGS.fromString(false));
			value2.put(ConfKeys.xmldoc_trace_content, STRINGS.fromString(false));
			value2.put(ConfKeys.xmldoc_trace_content_url_patterns, STRINGS.fromString(null));
			value2.put(ConfKeys.xmldoc_trace_content_max_length, STRINGS.fromString(DEFAULT_XMLDOC_TRACE_CONTENT_MAX_LENGTH));
			value2.put(ConfKeys.trace_socket, STRINGS.fromString(true));
			value2.put(ConfKeys.enable_socket_wrapper, STRINGS.fromString(true));
			value2.put(ConfKeys.smtp_send_trace, STRINGS.fromString(true));
			value2.put(ConfKeys.wcf_trace, STRINGS.fromString(true));
			value2.put(ConfKeys.enable_guid_in_wcf, STRINGS.fromString(true));
			value2.put(ConfKeys.wcf_params, STRINGS.fromString(new ConfigStringDictionary()));
			value2.put(ConfKeys.loadrequest_trace_threshold, STRINGS.fromString(1000));
			value2.put(ConfKeys.logtrace_threshold, STRINGS.fromString(100));
			value2.put(ConfKeys.aries_service_port, STRINGS.fromString(DEFAULT_ARIES_SERVICE_PORT));
			// Thread and service point settings default to zero; domain_id defaults to -1 while
			// inst_id and alternative_inst_id start at 0.
			value2.put(ConfKeys.set_min_worker_threads, STRINGS.fromString(0));
			value2.put(ConfKeys.set_min_iocp_threads, STRINGS.fromString(0));
			value2.put(ConfKeys.set_service_point_manager, STRINGS.fromString(0));
			value2.put(ConfKeys.domain_id, STRINGS.fromString(-1));
			value2.put(ConfKeys.inst_id, STRINGS.fromString(0));
			value2.put(ConfKeys.alternative_inst_id, STRINGS.fromString(0));

			value2.put(ConfKeys.server_address, STRINGS.fromString("127.0.0.1"));
			value2.put(ConfKeys.server_port, STRINGS.fromString(DEFAULT_SERVER_PORT));
			value2.put(ConfKeys.server_alive_check_udp_port, STRINGS.fromString(0));
			value2.put(ConfKeys.inst_id_pool, STRINGS.fromString(1));
			value2.put(ConfKeys.daily_profiler_log, STRINGS.fromString(false));
			// Log defaults: utf-8 encoding, rotation on, age and size both 0, daily profiler log
			// off and a null directory.
			value2.put(ConfKeys.log_encoding, STRINGS.fromString("utf-8"));
			value2.put(ConfKeys.log_rotation, STRINGS.fromString(true));
			value2.put(ConfKeys.log_max_age, STRINGS.fromString(0));
			value2.put(ConfKeys.log_max_size, STRINGS.fromString(0));
			value2.put(ConfKeys.log_dir, STRINGS.fromString(null));
			// enable and enable_jit both default to true, and inst_name to null.
			value2.put(ConfKeys.enable, STRINGS.fromString(true));
			value2.put(ConfKeys.enable_jit, STRINGS.fromString(true));
			value2.put(ConfKeys.inst_name, STRINGS.fromString(null));
            // From here through ip_filter the keys and values match the advanced table entry for
            // entry, except for the three request_reject keys placed just before ip_filter.
            value2.put(ConfKeys.add_hostname_to_application_name, STRINGS.fromString(false));
            value2.put(ConfKeys.topology_mode, STRINGS.fromString(true));
            value2.put(ConfKeys.topology_http_header_key, STRINGS.fromString("X-J_HTTP_TUID_"));
            value2.put(ConfKeys.enable_http_only_for_wmonid_cookie, STRINGS.fromString(false));
            value2.put(ConfKeys.enable_secure_for_wmonid_cookie, STRINGS.fromString(false));
            value2.put(ConfKeys.expire_date_for_wmonid_cookie, STRINGS.fromString(DEFAULT_EXPIRE_DATE_FOR_WMONID_COOKIE));
            value2.put(ConfKeys.enable_network_encrypt, STRINGS.fromString(false));
            value2.put(ConfKeys.tcp_io_timeout, STRINGS.fromString(8000));
            value2.put(ConfKeys.tcp_send_buffer_size, STRINGS.fromString(DEFAULT_TCP_SEND_BUFFER_SIZE));
            value2.put(ConfKeys.send_thread_count, STRINGS.fromString(1));
            value2.put(ConfKeys.resp_thread_count, STRINGS.fromString(1));

            value2.put(ConfKeys.enable_sherpa_oracle, STRINGS.fromString(false));
            value2.put(ConfKeys.enable_sherpa_mssql, STRINGS.fromString(false));
            value2.put(ConfKeys.enable_sherpa_mssql_stored_procedure, STRINGS.fromString(false));
            value2.put(ConfKeys.min_sql_time_to_collect, STRINGS.fromString(0));
            value2.put(ConfKeys.min_sql_fetch_time_to_collect, STRINGS.fromString(0));
            value2.put(ConfKeys.min_sql_time_to_collect_parameter, STRINGS.fromString(0));
            value2.put(ConfKeys.collect_db_open_close_message, STRINGS.fromString(true));

            value2.put(ConfKeys.max_number_of_method, STRINGS.fromString(30000));
            value2.put(ConfKeys.max_number_of_text, STRINGS.fromString(DEFAULT_MAX_NUMBER_OF_TEXT));
            value2.put(ConfKeys.max_number_of_sql, STRINGS.fromString(10000));
            value2.put(ConfKeys.max_number_of_stack, STRINGS.fromString(30000));
            value2.put(ConfKeys.enable_connection_leak_trace, STRINGS.fromString(false));
            value2.put(ConfKeys.sql_fetch_warning_count, STRINGS.fromString(10000));
            value2.put(ConfKeys.stacktrace_by_sqltime, STRINGS.fromString(0));
            value2.put(ConfKeys.enable_parse_sql, STRINGS.fromString(true));
            value2.put(ConfKeys.enable_parse_sql_tablename, STRINGS.fromString(false));

            value2.put(ConfKeys.url_additional_request_keys, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.wmonid_cookie_domain, STRINGS.fromString(null));
            value2.put(ConfKeys.using_remote_address_for_wmonid, STRINGS.fromString(false));
            value2.put(ConfKeys.remote_address_header_key, STRINGS.fromString(null));
            value2.put(ConfKeys.remote_address_header_key_delimiter, STRINGS.fromString(null));
            value2.put(ConfKeys.remote_address_header_key_idx, STRINGS.fromString(0));
            value2.put(ConfKeys.enable_trace_http_user_agent, STRINGS.fromString(true));

            value2.put(ConfKeys.guid_http_header_key, STRINGS.fromString("_J_GUID_"));
            value2.put(ConfKeys.enable_guid_from_txid, STRINGS.fromString(false));
            value2.put(ConfKeys.guid_max_length, STRINGS.fromString(-1));
            value2.put(ConfKeys.enable_method_exception_event, STRINGS.fromString(false));
            value2.put(ConfKeys.enable_sql_exception_event, STRINGS.fromString(true));
            value2.put(ConfKeys.enable_externalcall_exception_event, STRINGS.fromString(true));
            value2.put(ConfKeys.enable_sql_trace, STRINGS.fromString(true));
            value2.put(ConfKeys.enable_mongodb_trace, STRINGS.fromString(true));
            value2.put(ConfKeys.ignore_sql_trace_service, STRINGS.fromNoLockSetString(null));
            value2.put(ConfKeys.enable_multi_tier_trace, STRINGS.fromString(true));
            value2.put(ConfKeys.mongodb_collect_object_base_length, STRINGS.fromString(50));
            value2.put(ConfKeys.mongodb_collect_object_base_elapsed_time, STRINGS.fromString(50));

            value2.put(ConfKeys.profile_http_header, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.profile_http_header_all, STRINGS.fromString(false));
            value2.put(ConfKeys.profile_http_parameter, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.http_post_request_tracking_list, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.profile_http_value_length, STRINGS.fromString(DEFAULT_PROFILE_HTTP_VALUE_LENGTH));
            value2.put(ConfKeys.ignore_url_post_request_parsing_prefix, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.ignore_url_postfix, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.ignore_url, STRINGS.fromNoLockSetString(null));
            value2.put(ConfKeys.ignore_url_prefix, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.ignore_complus_call_pattern, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.ignore_user_agent_header, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.enable_reject_log, STRINGS.fromString(true));
            value2.put(ConfKeys.include_query_string_in_reject_log, STRINGS.fromString(true));
            // Reject defaults: request_reject_type 0, a literal message text and the relative
            // redirect path /error.html.
            value2.put(ConfKeys.request_reject_type, STRINGS.fromString(0));
            value2.put(ConfKeys.request_reject_message, STRINGS.fromString("Workload so high. Your request rejected. Try again later! -ARIES-"));
            value2.put(ConfKeys.request_reject_redirect_url, STRINGS.fromString("/error.html"));
            value2.put(ConfKeys.ip_filter, STRINGS.fromStringArray(null));

            // active_interval is one string that AppConfig.ArrayToOneString builds from the four
            // ints 0, 1000, 3000 and 8000, in that ascending order; the exact joined form is
            // whatever that helper produces.
            value2.put(ConfKeys.active_interval, STRINGS.fromString(AppConfig.ArrayToOneString<int>(new int[] { 0, 1000, 3000, 8000 })));
            value2.put(ConfKeys.dump_active_service, STRINGS.fromString(100));
            value2.put(ConfKeys.dump_active_service_over_count, STRINGS.fromString(3));
            value2.put(ConfKeys.enable_valrebex_front, STRINGS.fromString(false));
            value2.put(ConfKeys.valrebex_front_js, STRINGS.fromString(null));
            value2.put(ConfKeys.valrebex_front_response_url, STRINGS.fromString(null));
            value2.put(ConfKeys.enable_valrebex_front_hosting_url, STRINGS.fromString(false));
            value2.put(ConfKeys.valrebex_front_hosting_url, STRINGS.fromString(null));
            value2.put(ConfKeys.valrebex_front_only, STRINGS.fromString(false));
            value2.put(ConfKeys.valrebex_front_encoding, STRINGS.fromString("utf-8"));
            // send_recv_queue_max_size and valrebex_front_encoding exist only in the total table,
            // the encoding defaulting to utf-8 like log_encoding.
            value2.put(ConfKeys.send_recv_queue_max_size, STRINGS.fromString(DEFAULT_SEND_RECV_QUEUE_MAX_SIZE));
            value2.put(ConfKeys.service_dump_dir, STRINGS.fromString("service_dump"));
            value2.put(ConfKeys.service_dump_callstack_limit, STRINGS.fromString(50));
            
            value2.put(ConfKeys.enable_auto_stack_trace, STRINGS.fromString(false));
            value2.put(ConfKeys.auto_stack_trace_threshold, STRINGS.fromString(8000));
            value2.put(ConfKeys.auto_stack_trace_interval, STRINGS.fromString(1000));
            value2.put(ConfKeys.auto_stack_trace_collect_count, STRINGS.fromString(DEFAULT_AUTO_STACK_TRACE_COLLECT_COUNT));

            value2.put(ConfKeys.callstack_sourceinfo, STRINGS.fromString(false));
            value2.put(ConfKeys.callstack_max_instant_queue, STRINGS.fromString(2000));
            value2.put(ConfKeys.callstack_max_auto_queue, STRINGS.fromString(1000));
            value2.put(ConfKeys.callstack_timeout, STRINGS.fromString(2000));

            value2.put(ConfKeys.kubernetes_cluster, STRINGS.fromString(null));
            value2.put(ConfKeys.kubernetes_namespace, STRINGS.fromString(null));

            value2.put(ConfKeys.replace_url_regex, STRINGS.fromString(null));

            value2.put(ConfKeys.profile_max_size, STRINGS.fromString(1000));
            value2.put(ConfKeys.profile_method_cpu, STRINGS.fromString(false));
            value2.put(ConfKeys.profile_db_cpu, STRINGS.fromString(true));
            value2.put(ConfKeys.profile_externalcall_cpu, STRINGS.fromString(true));
            // profile_cpu, profile_compiler_generated and profile_dynamic appear only in the total
            // table; profile_cpu and profile_dynamic start true.
            value2.put(ConfKeys.profile_cpu, STRINGS.fromString(true));
            value2.put(ConfKeys.profile_compiler_generated, STRINGS.fromString(false));
            value2.put(ConfKeys.profile_getset_property, STRINGS.fromString(false));
            value2.put(ConfKeys.profile_dynamic, STRINGS.fromString(true));

            // Repetitive-call defaults exist only in the total table: observation off, reject type
            // 1, limit count 30 and check time 30, with null address lists, redirect URL and
            // message.
            value2.put(ConfKeys.repetitive_call_reject_type, STRINGS.fromString(1));
            value2.put(ConfKeys.repetitive_call_check_only_transaction_without_wmonid, STRINGS.fromString(false));
            value2.put(ConfKeys.enable_repetitive_call_observation, STRINGS.fromString(false));
            value2.put(ConfKeys.repetitive_call_allowed_ip_address, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.repetitive_call_blocked_ip_address, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.repetitive_call_limit_count, STRINGS.fromString(30));
            value2.put(ConfKeys.repetitive_call_check_only_same_url_call, STRINGS.fromString(false));
            value2.put(ConfKeys.repetitive_call_reject_redirect_url, STRINGS.fromString(null));
            value2.put(ConfKeys.repetitive_call_check_second_time, STRINGS.fromString(30));
            value2.put(ConfKeys.repetitive_call_reject_message, STRINGS.fromString(null));
            value2.put(ConfKeys.profile_method_parameter_value_length, STRINGS.fromString(80));
            value2.put(ConfKeys.profile_method_return_value_length, STRINGS.fromString(80));
            value2.put(ConfKeys.sql_profile_bind_param_length, STRINGS.fromString(50));
            value2.put(ConfKeys.service_append_naming_use_first_execute, STRINGS.fromString(false));
            value2.put(ConfKeys.profile_externalcall_nested, STRINGS.fromString(false));
            // The four ntype keys default to the char literal 'F', not the string "F"; changing
            // the literal's type can change which fromString overload is used.
            value2.put(ConfKeys.profile_service_ntype, STRINGS.fromString('F'));
            value2.put(ConfKeys.profile_externalcall_ntype, STRINGS.fromString('F'));
            value2.put(ConfKeys.profile_service_append_ntype, STRINGS.fromString('F'));
            value2.put(ConfKeys.service_append_naming_ntype, STRINGS.fromString('F'));
            // User, GUID and client-IP extraction lists, by parameter and by return value, all
            // start as null arrays.
            value2.put(ConfKeys.service_user_param, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.service_guid_param, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.service_user_return, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.service_guid_return, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.transaction_client_ip_parameter, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.transaction_client_ip_return, STRINGS.fromStringArray(null));
            // Method, service and external-call profiling filters follow one layout: class, super,
            // interface and pattern include lists, then their ignore counterparts, each a null
            // array; method and service also get an access list.
            value2.put(ConfKeys.profile_method_class, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_method_super, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_method_interface, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_method_pattern, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_method_ignore_class, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_method_ignore_super, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_method_ignore_interface, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_method_ignore_pattern, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.profile_method_access, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_method_param, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_method_return, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_service_class, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_service_super, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_service_interface, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_service_pattern, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_service_ignore_class, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_service_ignore_super, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_service_ignore_interface, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_service_ignore_pattern, STRINGS.fromStringArray(null));
            value2.put(ConfKeys.profile_service_access, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_service_name_param, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_service_name_return, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_externalcall_name_param, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_externalcall_name_return, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_externalcall_class, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_externalcall_super, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_externalcall_interface, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_externalcall_pattern, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_externalcall_ignore_class, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_externalcall_ignore_super, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_externalcall_ignore_interface, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.profile_externalcall_ignore_pattern, STRINGS.fromStringArray(null));
			// The service_append_naming filters carry the same include and ignore lists, listed
			// here with param, return and pattern ahead of class.
			value2.put(ConfKeys.service_append_naming_param, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.service_append_naming_return, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.service_append_naming_pattern, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.service_append_naming_class, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.service_append_naming_super, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.service_append_naming_interface, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.service_append_naming_ignore_class, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.service_append_naming_ignore_super, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.service_append_naming_ignore_interface, STRINGS.fromStringArray(null));
			value2.put(ConfKeys.service_append_naming_ignore_pattern, STRINGS.fromStringArray(null));
            // These two header naming keys close both tables, one a null string and the other a
            // null array.
            value2.put(ConfKeys.service_naming_by_http_header, STRINGS.fromString(null));
            value2.put(ConfKeys.append_service_naming_by_http_header, STRINGS.fromStringArray(null));
            
            // Assigning the total table is the last step; only after this line are both fields set
            // by this call.
            _totalDefaultOptions = value2;
        }
     }
}
