/*
 * Converts the raw value of one configuration key into the matching typed field of ConfValue and
 * reports whether that conversion was flagged invalid. SetValueAsTYPE chooses a case by the key's
 * exact name and calls one TYPE converter on the supplied value. The converter is handed three
 * things: a shared invalid flag, the target field by reference, and a key-specific value as its
 * third argument. The converters cover strings, string arrays, booleans, Int32, byte, char, int
 * arrays, star-pattern arrays, dictionaries and sets. Two keys are clamped to a minimum after
 * conversion.
 */
using aries.config;
using aries.lang;
using aries.util;
using System;

namespace aries.control
{
    public partial class ConfValue
    {
        #region SetValueAsTYPE(string key, TYPE type)
        /// <summary>
        /// Handles exactly one key per call and touches at most one field. The return value is the
        /// invalid flag after that single conversion, so a caller that feeds many keys must combine
        /// the results itself. Key matching is the ordinal, case-sensitive string comparison of a
        /// C# switch: "postgresql" matches no case, falls to default and returns false with nothing
        /// changed. A null key also matches no case label and lands in default. For default and the
        /// three no-op keys, type is never read.
        /// </summary>
        public bool SetValueAsTYPE(String key, TYPE type)
        {
            // Starts false and is passed by reference into whichever converter runs. Since at most
            // one converter runs per call, the flag returned at the end reflects only this key's
            // conversion. Keys that reach no converter always return false.
            bool invalid = false;
            // C# forbids duplicate case labels and fall-through between sections. Each key string
            // can therefore appear only once, and every section must end in break. Adding a key
            // that already exists here fails to compile rather than silently shadowing the earlier
            // case.
            switch (key)
            {
                // The keys from here through InterSystemsCache all pass null as the third argument
                // to ToStringArray, each writing its own same-named field. A ref argument must
                // match the parameter type exactly. A new key using this converter therefore needs
                // a field of the same type as these.
                case "PostgreSQL":
                    type.ToStringArray(ref invalid, ref this.PostgreSQL, null);
                    break;
                case "ODPNET":
                    type.ToStringArray(ref invalid, ref this.ODPNET, null);
                    break;
                case "ODPNETManaged":
                    type.ToStringArray(ref invalid, ref this.ODPNETManaged, null);
                    break;
                case "MicrosoftDataSqlClient":
                    type.ToStringArray(ref invalid, ref this.MicrosoftDataSqlClient, null);
                    break;
                case "SqlXml":
                    type.ToStringArray(ref invalid, ref this.SqlXml, null);
                    break;
                case "DB2":
                    type.ToStringArray(ref invalid, ref this.DB2, null);
                    break;
                case "SAPNCO":
                    type.ToStringArray(ref invalid, ref this.SAPNCO, null);
                    break;
                case "SybaseAseClient":
                    type.ToStringArray(ref invalid, ref this.SybaseAseClient, null);
                    break;
                case "InterSystemsCache":
                    type.ToStringArray(ref invalid, ref this.InterSystemsCache, null);
                    break;
                // Boolean keys go through ToBool. The third argument differs per key: this one
                // passes false, while enable_resource_modification_directory_unit_trace just below
                // passes true. Copying a case as a template for a new key means choosing that
                // literal deliberately.
                case "enable_oracle_managed_perf_counter":
                    type.ToBool(ref invalid, ref this.enable_oracle_managed_perf_counter, false);
                    break;                    
                case "enable_resource_modification_directory_unit_trace":
                    type.ToBool(ref invalid, ref this.enable_resource_modification_directory_unit_trace, true);
                    break;
                // Integer keys pass one of the class's DEFAULT_ constants as the third argument
                // instead of an inline literal. Changing such a constant changes what ToInt32
                // receives for this key and for any other case that shares the same constant name.
                case "resource_modification_directory_check_interval":
                    type.ToInt32(ref invalid, ref this.resource_modification_directory_check_interval, DEFAULT_RESOURCE_MODIFICATION_DIRECTORY_CHECK_INTERVAL);
                    break;
                case "resource_modification_check_directory":
                    type.ToStringArray(ref invalid, ref this.resource_modification_check_directory, null);
                    break;
                case "resource_modification_check_exclude_directory":
                    type.ToStringArray(ref invalid, ref this.resource_modification_check_exclude_directory, null);
                    break;
                case "resource_modification_check_file_extension":
                    // The only string-array key here with a non-null third argument. The array
                    // expression is evaluated, and so a new five-element array is built, each time
                    // this case runs. It runs only for this key, not for the other string-array
                    // keys.
                    type.ToStringArray(ref invalid, ref this.resource_modification_check_file_extension, new string[] { "cshtml", "aspx", "css", "dll", "config" });
                    break;
                case "not_stored_modification_check_directory":
                    type.ToStringArray(ref invalid, ref this.not_stored_modification_check_directory, null);
                    break;
                case "resource_modification_check_directory_depth_limit":
                    type.ToInt32(ref invalid, ref this.resource_modification_check_directory_depth_limit, DEFAULT_RESOURCE_MODIFICATION_CHECK_DIRECTORY_DEPTH_LIMIT);
                    break;
                case "enable_resource_modification_directory_by_hotdeploy":
                    type.ToBool(ref invalid, ref this.enable_resource_modification_directory_by_hotdeploy, false);
                    break;
                // The startup_url, adapter_http_service, adapter_service and
                // application_start_point keys below use ToStringValue with null. They target
                // single string fields rather than arrays, so their fields must match
                // ToStringValue's ref parameter type, not ToStringArray's.
                case "enable_dotnet_core_event_trace":
                    type.ToBool(ref invalid, ref this.enable_dotnet_core_event_trace, false);
                    break;
                case "startup_url":
                    type.ToStringValue(ref invalid, ref this.startup_url, null);
                    break;
                case "startup_duration":
                    type.ToInt32(ref invalid, ref this.startup_duration, DEFAULT_STARTUP_DURATION);
                    break;
                case "adapter_revision":
                    type.ToInt32(ref invalid, ref this.adapter_revision, DEFAULT_ADAPTER_REVISION);
                    break;
                case "adapter_http_service":
                    type.ToStringValue(ref invalid, ref this.adapter_http_service, null);
                    break;
                case "adapter_service":
                    type.ToStringValue(ref invalid, ref this.adapter_service, null);
                    break;
                case "viewstate_trace":
                    type.ToBool(ref invalid, ref this.viewstate_trace, true);
                    break;
                case "viewstate_trace_threshold":
                    type.ToInt32(ref invalid, ref this.viewstate_trace_threshold, DEFAULT_VIEWSTATE_TRACE_THRESHOLD);
                    break;
                case "dump_http_query":
                    type.ToBool(ref invalid, ref this.dump_http_query, true);
                    break;
                case "dump_diagnostics_trace_output":
                    type.ToBool(ref invalid, ref this.dump_diagnostics_trace_output, false);
                    break;
                case "output_exception_message":
                    type.ToBool(ref invalid, ref this.output_exception_message, true);
                    break;
                case "send_transaction_in_application_thread":
                    type.ToBool(ref invalid, ref this.send_transaction_in_application_thread, false);
                    break;
                case "application_start_point":
                    type.ToStringValue(ref invalid, ref this.application_start_point, null);
                    break;
                case "async_task_trace":
                    type.ToBool(ref invalid, ref this.async_task_trace, false);
                    break;
                case "complus_trace":
                    type.ToBool(ref invalid, ref this.complus_trace, false);
                    break;
                case "complus_inplace_call_trace":
                    type.ToBool(ref invalid, ref this.complus_inplace_call_trace, true);
                    break;
                case "enable_complus_as_external_call":
                    type.ToBool(ref invalid, ref this.enable_complus_as_external_call, false);
                    break;
                case "enable_complus_ctor_dispose":
                    type.ToBool(ref invalid, ref this.enable_complus_ctor_dispose, false);
                    break;
                case "netremoting_trace":
                    type.ToBool(ref invalid, ref this.netremoting_trace, false);
                    break;
                case "xmldoc_trace":
                    type.ToBool(ref invalid, ref this.xmldoc_trace, false);
                    break;
                case "xmldoc_trace_content":
                    type.ToBool(ref invalid, ref this.xmldoc_trace_content, false);
                    break;
                case "xmldoc_trace_content_url_patterns":
                    // The only key that goes through ToStarPatternMatchArray. Its field must match
                    // that converter's ref parameter type, not a plain string array. Switching it
                    // to ToStringArray would need the field's type changed too.
                    type.ToStarPatternMatchArray(ref invalid, ref this.xmldoc_trace_content_url_patterns, null);
                    break;
                case "xmldoc_trace_content_max_length":
                    type.ToInt32(ref invalid, ref this.xmldoc_trace_content_max_length, DEFAULT_XMLDOC_TRACE_CONTENT_MAX_LENGTH);
                    break;
                case "enable_socket_wrapper":
                    type.ToBool(ref invalid, ref this.enable_socket_wrapper, true);
                    break;
                case "smtp_send_trace":
                    type.ToBool(ref invalid, ref this.smtp_send_trace, true);
                    break;
                case "wcf_trace":
                    type.ToBool(ref invalid, ref this.wcf_trace, true);
                    break;
                case "enable_guid_in_wcf":
                    type.ToBool(ref invalid, ref this.enable_guid_in_wcf, true);
                    break;
                case "wcf_params":
                    // Passes a ConfigStringDictionary created here as the third argument. A new
                    // dictionary instance is constructed on every call that reaches this case.
                    type.StringToDict(ref invalid, ref this.wcf_params, new ConfigStringDictionary());
                    break;
                case "loadrequest_trace_threshold":
                    type.ToInt32(ref invalid, ref this.loadrequest_trace_threshold, DEFAULT_LOADREQUEST_TRACE_THRESHOLD);
                    break;
                case "logtrace_threshold":
                    type.ToInt32(ref invalid, ref this.logtrace_threshold, DEFAULT_LOGTRACE_THRESHOLD);
                    break;
                case "aries_service_port":
                    type.ToInt32(ref invalid, ref this.aries_service_port, DEFAULT_ARIES_SERVICE_PORT);
                    break;
                // The add_hostname_to_application_name and topology keys follow. The
                // topology_http_header_key case passes a string literal rather than null as
                // ToStringValue's third argument, unlike most string keys here.
                case "add_hostname_to_application_name":
                    type.ToBool(ref invalid, ref this.add_hostname_to_application_name, false);
                    break;                    
                case "topology_mode":
                    type.ToBool(ref invalid, ref this.topology_mode, true);
                    break;
                case "topology_http_header_key":
                    // One of the few string keys with a non-null literal third argument. The
                    // others are guid_http_header_key, request_reject_message,
                    // request_reject_redirect_url and service_dump_dir. Editing the literal
                    // changes what ToStringValue receives for this key only.
                    type.ToStringValue(ref invalid, ref this.topology_http_header_key, "X-J_HTTP_TUID_");
                    break;
                case "enable_http_only_for_wmonid_cookie":
                    type.ToBool(ref invalid, ref this.enable_http_only_for_wmonid_cookie, false);
                    break;
                case "enable_secure_for_wmonid_cookie":
                    type.ToBool(ref invalid, ref this.enable_secure_for_wmonid_cookie, false);
                    break;
                case "expire_date_for_wmonid_cookie":
                    type.ToInt32(ref invalid, ref this.expire_date_for_wmonid_cookie, DEFAULT_EXPIRE_DATE_FOR_WMONID_COOKIE);
                    break;

                // Network keys. tcp_io_timeout passes the literal 8000 rather than a DEFAULT_
                // constant. A search for DEFAULT_ constants will not find this value, so it must
                // be changed here directly.
                case "enable_network_encrypt":
                    type.ToBool(ref invalid, ref this.enable_network_encrypt, false);
                    break;
                case "tcp_io_timeout":
                    type.ToInt32(ref invalid, ref this.tcp_io_timeout, 8000);
                    break;
                case "tcp_send_buffer_size":
                    type.ToInt32(ref invalid, ref this.tcp_send_buffer_size, DEFAULT_TCP_SEND_BUFFER_SIZE);
                    break;
                case "send_thread_count":
                    type.ToInt32(ref invalid, ref this.send_thread_count, DEFAULT_SEND_THREAD_COUNT);
                    break;
                case "resp_thread_count":
                    type.ToInt32(ref invalid, ref this.resp_thread_count, DEFAULT_RESP_THREAD_COUNT);
                    break;

                // SQL collection keys. They mix ToBool flags with ToInt32 thresholds and limits,
                // each reading its own DEFAULT_ constant. The four max_number_of_ keys use four
                // distinct constants, so changing one does not move the others.
                case "enable_sherpa_oracle":
                    type.ToBool(ref invalid, ref this.enable_sherpa_oracle, false);
                    break;
                case "enable_sherpa_mssql":
                    type.ToBool(ref invalid, ref this.enable_sherpa_mssql, false);
                    break;
                case "enable_sherpa_mssql_stored_procedure":
                    type.ToBool(ref invalid, ref this.enable_sherpa_mssql_stored_procedure, false);
                    break;
                case "min_sql_time_to_collect":
                    type.ToInt32(ref invalid, ref this.min_sql_time_to_collect, DEFAULT_MIN_SQL_TIME_TO_COLLECT);
                    break;
                case "min_sql_fetch_time_to_collect":
                    type.ToInt32(ref invalid, ref this.min_sql_fetch_time_to_collect, DEFAULT_MIN_SQL_FETCH_TIME_TO_COLLECT);
                    break;
                case "min_sql_time_to_collect_parameter":
                    type.ToInt32(ref invalid, ref this.min_sql_time_to_collect_parameter, DEFAULT_MIN_SQL_TIME_TO_COLLECT_PARAMETER);
                    break;
                case "collect_db_open_close_message":
                    type.ToBool(ref invalid, ref this.collect_db_open_close_message, true);
                    break;
                case "max_number_of_method":
                    type.ToInt32(ref invalid, ref this.max_number_of_method, DEFAULT_MAX_NUMBER_OF_METHOD);
                    break;
                case "max_number_of_text":
                    type.ToInt32(ref invalid, ref this.max_number_of_text, DEFAULT_MAX_NUMBER_OF_TEXT);
                    break;
                case "max_number_of_sql":
                    type.ToInt32(ref invalid, ref this.max_number_of_sql, DEFAULT_MAX_NUMBER_OF_SQL);
                    break;
                case "max_number_of_stack":
                    type.ToInt32(ref invalid, ref this.max_number_of_stack, DEFAULT_MAX_NUMBER_OF_STACK);
                    break;
                case "enable_connection_leak_trace":
                    type.ToBool(ref invalid, ref this.enable_connection_leak_trace, false);
                    break;
                case "sql_fetch_warning_count":
                    type.ToInt32(ref invalid, ref this.sql_fetch_warning_count, DEFAULT_SQL_FETCH_WARNING_COUNT);
                    break;
                case "stacktrace_by_sqltime":
                    type.ToInt32(ref invalid, ref this.stacktrace_by_sqltime, DEFAULT_STACKTRACE_BY_SQLTIME);
                    break;
                // Two neighbouring SQL parsing flags with opposite third arguments.
                // enable_parse_sql passes true and enable_parse_sql_tablename passes false.
                case "enable_parse_sql":
                    type.ToBool(ref invalid, ref this.enable_parse_sql, true);
                    break;
                case "enable_parse_sql_tablename":
                    type.ToBool(ref invalid, ref this.enable_parse_sql_tablename, false);
                    break;

                // Keys for request identification follow. String-valued ones pass null, while
                // remote_address_header_key_idx is read as an Int32 with its own constant.
                case "url_additional_request_keys":
                    type.ToStringArray(ref invalid, ref this.url_additional_request_keys, null);
                    break;
                case "wmonid_cookie_domain":
                    type.ToStringValue(ref invalid, ref this.wmonid_cookie_domain, null);
                    break;
                case "using_remote_address_for_wmonid":
                    type.ToBool(ref invalid, ref this.using_remote_address_for_wmonid, false);
                    break;
                case "remote_address_header_key":
                    type.ToStringValue(ref invalid, ref this.remote_address_header_key, null);
                    break;
                case "remote_address_header_key_delimiter":
                    type.ToStringValue(ref invalid, ref this.remote_address_header_key_delimiter, null);
                    break;
                case "remote_address_header_key_idx":
                    type.ToInt32(ref invalid, ref this.remote_address_header_key_idx, DEFAULT_REMOTE_ADDRESS_HEADER_KEY_IDX);
                    break;

                case "enable_trace_http_user_agent":
                    type.ToBool(ref invalid, ref this.enable_trace_http_user_agent, true);
                    break;

                // guid_http_header_key passes a non-null literal header name, and guid_max_length
                // is read as an Int32 with its own constant.
                case "guid_http_header_key":
                    type.ToStringValue(ref invalid, ref this.guid_http_header_key, "_J_GUID_");
                    break;
                case "enable_guid_from_txid":
                    type.ToBool(ref invalid, ref this.enable_guid_from_txid, false);
                    break;
                case "guid_max_length":
                    type.ToInt32(ref invalid, ref this.guid_max_length, DEFAULT_GUID_MAX_LENGTH);
                    break;

                // Exception and trace toggles. Within this block only
                // enable_method_exception_event passes false as the third argument; the rest pass
                // true.
                case "enable_method_exception_event":
                    type.ToBool(ref invalid, ref this.enable_method_exception_event, false);
                    break;
                case "enable_sql_exception_event":
                    type.ToBool(ref invalid, ref this.enable_sql_exception_event, true);
                    break;
                case "enable_externalcall_exception_event":
                    type.ToBool(ref invalid, ref this.enable_externalcall_exception_event, true);
                    break;
                case "enable_sql_trace":
                    type.ToBool(ref invalid, ref this.enable_sql_trace, true);
                    break;
                case "enable_mongodb_trace":
                    type.ToBool(ref invalid, ref this.enable_mongodb_trace, true);
                    break;
                case "ignore_sql_trace_service":
                    // Uses StringToNoLockSet rather than ToStringArray, so
                    // ignore_sql_trace_service must be of that converter's set type. ignore_url
                    // further down is the only other key read this way.
                    type.StringToNoLockSet(ref invalid, ref this.ignore_sql_trace_service, null);
                    break;
                case "enable_multi_tier_trace":
                    type.ToBool(ref invalid, ref this.enable_multi_tier_trace, true);
                    break;
                case "mongodb_collect_object_base_length":
                    type.ToInt32(ref invalid, ref this.mongodb_collect_object_base_length, DEFAULT_MONGODB_COLLECT_OBJECT_BASE_LENGTH);
                    break;
                case "mongodb_collect_object_base_elapsed_time":
                    type.ToInt32(ref invalid, ref this.mongodb_collect_object_base_elapsed_time, DEFAULT_MONGODB_COLLECT_OBJECT_BASE_ELAPSED_TIME);
                    break;
                    
                // HTTP profiling keys. Header and parameter lists are string arrays,
                // profile_http_header_all is a single boolean, and profile_http_value_length is an
                // Int32 with its own constant.
                case "profile_http_header":
                    type.ToStringArray(ref invalid, ref this.profile_http_header, null);
                    break;
                case "profile_http_header_all":
                    type.ToBool(ref invalid, ref this.profile_http_header_all, false);
                    break;
                case "profile_http_parameter":
                    type.ToStringArray(ref invalid, ref this.profile_http_parameter, null);
                    break;
                case "http_post_request_tracking_list":
                    type.ToStringArray(ref invalid, ref this.http_post_request_tracking_list, null);
                    break;
                case "profile_http_value_length":
                    type.ToInt32(ref invalid, ref this.profile_http_value_length, DEFAULT_PROFILE_HTTP_VALUE_LENGTH);
                    break;
                case "ignore_url_post_request_parsing_prefix":
                    type.ToStringArray(ref invalid, ref this.ignore_url_post_request_parsing_prefix, null);
                    break;
                case "ignore_url_postfix":
                    type.ToStringArray(ref invalid, ref this.ignore_url_postfix, null);
                    break;
                // ignore_url is read as a set through StringToNoLockSet, while its neighbours
                // ignore_url_prefix and ignore_url_postfix are read as string arrays. The three
                // fields are therefore of different types, and a case cannot be copied between
                // them without changing the converter.
                case "ignore_url":
                    type.StringToNoLockSet(ref invalid, ref this.ignore_url, null);
                    break;
                case "ignore_url_prefix":
                    type.ToStringArray(ref invalid, ref this.ignore_url_prefix, null);
                    break;
                case "ignore_complus_call_pattern":
                    type.ToStringArray(ref invalid, ref this.ignore_complus_call_pattern, null);
                    break;
                case "ignore_user_agent_header":
                    type.ToStringArray(ref invalid, ref this.ignore_user_agent_header, null);
                    break;

                // Request rejection keys. request_reject_type is an Int32, while the message and
                // redirect URL pass non-null string literals as ToStringValue's third argument.
                case "enable_reject_log":
                    type.ToBool(ref invalid, ref this.enable_reject_log, true);
                    break;
                case "include_query_string_in_reject_log":
                    type.ToBool(ref invalid, ref this.include_query_string_in_reject_log, true);
                    break;
                case "request_reject_type":
                    type.ToInt32(ref invalid, ref this.request_reject_type, DEFAULT_REQUEST_REJECT_TYPE);
                    break;
                case "request_reject_message":
                    type.ToStringValue(ref invalid, ref this.request_reject_message, "Workload so high. Your request rejected. Try again later! -ARIES-");
                    break;
                case "request_reject_redirect_url":
                    type.ToStringValue(ref invalid, ref this.request_reject_redirect_url, "/error.html");
                    break;
                case "ip_filter":
                    type.ToStringArray(ref invalid, ref this.ip_filter, null);
                    break;

                // ToIntArray receives a four-element array literal, created anew each time this
                // case runs. Its elements are 0, 1000, 3000 and 8000, in ascending order.
                case "active_interval":
                    type.ToIntArray(ref invalid, ref this.active_interval, new int[] { 0, 1000, 3000, 8000 });
                    break;
                case "dump_active_service":
                    type.ToInt32(ref invalid, ref this.dump_active_service, DEFAULT_DUMP_ACTIVE_SERVICE);
                    break;
                case "dump_active_service_over_count":
                    type.ToInt32(ref invalid, ref this.dump_active_service_over_count, DEFAULT_DUMP_ACTIVE_SERVICE_OVER_COUNT);
                    break;

                // Two groups of valrebex_front keys follow, each a boolean switch plus string
                // values that pass null as the third argument.
                case "enable_valrebex_front":
                    type.ToBool(ref invalid, ref this.enable_valrebex_front, false);
                    break;
                case "valrebex_front_js":
                    type.ToStringValue(ref invalid, ref this.valrebex_front_js, null);
                    break;
                case "valrebex_front_response_url":
                    type.ToStringValue(ref invalid, ref this.valrebex_front_response_url, null);
                    break;

                case "enable_valrebex_front_hosting_url":
                    type.ToBool(ref invalid, ref this.enable_valrebex_front_hosting_url, false);
                    break;
                case "valrebex_front_hosting_url":
                    type.ToStringValue(ref invalid, ref this.valrebex_front_hosting_url, null);
                    break;
                case "valrebex_front_only":
                    type.ToBool(ref invalid, ref this.valrebex_front_only, false);
                    break;
                
                // service_dump_dir passes the relative literal "service_dump" as the third
                // argument. service_dump_callstack_limit is an Int32 with its own constant.
                case "service_dump_dir":
                    type.ToStringValue(ref invalid, ref this.service_dump_dir, "service_dump");
                    break;
                case "service_dump_callstack_limit":
                    type.ToInt32(ref invalid, ref this.service_dump_callstack_limit, DEFAULT_SERVICE_DUMP_CALLSTACK_LIMIT);
                    break;

                case "enable_auto_stack_trace":
                    type.ToBool(ref invalid, ref this.enable_auto_stack_trace, false);
                    break;
                // After ToInt32 returns, any value below 3000 is raised to 3000 whether or not
                // invalid was set. For example, a converted 1200 becomes 3000, while 3000 or 5000
                // stay unchanged. The ToInt32 third argument here is the literal 8000, which
                // already satisfies the floor.
                case "auto_stack_trace_threshold":
                    type.ToInt32(ref invalid, ref this.auto_stack_trace_threshold, 8000);
                    // The floor check reads the field after the converter has written it, so it
                    // must stay after the ToInt32 call. Moving it before the call would test the
                    // previous value and let a new low value through.
                    if (this.auto_stack_trace_threshold < 3000)
                    {
                        this.auto_stack_trace_threshold = 3000;
                    }
                    break;
                // Same pattern with a floor of 1000. A converted 250 becomes 1000, while 1000 and
                // above are kept. The floor applies whatever DEFAULT_AUTO_STACK_TRACE_INTERVAL is,
                // so a constant below 1000 would also be raised here.
                case "auto_stack_trace_interval":
                    type.ToInt32(ref invalid, ref this.auto_stack_trace_interval, DEFAULT_AUTO_STACK_TRACE_INTERVAL);
                    if (this.auto_stack_trace_interval < 1000)
                    {
                        this.auto_stack_trace_interval = 1000;
                    }
                    break;
                // Unlike the threshold and interval keys above, the collect count and the
                // callstack queue and timeout values that follow are stored exactly as ToInt32
                // leaves them, with no floor applied.
                case "auto_stack_trace_collect_count":
                    type.ToInt32(ref invalid, ref this.auto_stack_trace_collect_count, DEFAULT_AUTO_STACK_TRACE_COLLECT_COUNT);
                    break;
                case "callstack_sourceinfo":
                    type.ToBool(ref invalid, ref this.callstack_sourceinfo, false);
                    break;
                case "callstack_max_instant_queue":
                    type.ToInt32(ref invalid, ref this.callstack_max_instant_queue, DEFAULT_CALLSTACK_MAX_INSTANT_QUEUE);
                    break;
                case "callstack_max_auto_queue":
                    type.ToInt32(ref invalid, ref this.callstack_max_auto_queue, DEFAULT_CALLSTACK_MAX_AUTO_QUEUE);
                    break;
                case "callstack_timeout":
                    type.ToInt32(ref invalid, ref this.callstack_timeout, DEFAULT_CALLSTACK_TIMEOUT);
                    break;                    
                // kubernetes_cluster, kubernetes_namespace and replace_url_regex are single
                // strings passed null. replace_url_regex is stored through ToStringValue and is
                // not compiled or checked in this method.
                case "kubernetes_cluster":
                    type.ToStringValue(ref invalid, ref this.kubernetes_cluster, null);
                    break;
                case "kubernetes_namespace":
                    type.ToStringValue(ref invalid, ref this.kubernetes_namespace, null);
                    break;
                case "replace_url_regex":
                    type.ToStringValue(ref invalid, ref this.replace_url_regex, null);
                    break;                                                        
                // Profiling size and CPU flags follow. profile_method_cpu and
                // profile_getset_property pass false, while profile_db_cpu and
                // profile_externalcall_cpu pass true.
                case "profile_max_size":
                    type.ToInt32(ref invalid, ref this.profile_max_size, DEFAULT_PROFILE_MAX_SIZE);
                    break;
                case "profile_method_cpu":
                    type.ToBool(ref invalid, ref this.profile_method_cpu, false);
                    break;
                case "profile_db_cpu":
                    type.ToBool(ref invalid, ref this.profile_db_cpu, true);
                    break;
                case "profile_externalcall_cpu":
                    type.ToBool(ref invalid, ref this.profile_externalcall_cpu, true);
                    break;
                case "profile_getset_property":
                    type.ToBool(ref invalid, ref this.profile_getset_property, false);
                    break;
                // The only key read through ToByte, with the literal 1 as its third argument. Its
                // field must match ToByte's ref parameter type.
                case "repetitive_call_reject_type":
                    type.ToByte(ref invalid, ref this.repetitive_call_reject_type, 1);
                    break;
                // The remaining repetitive_call keys are read with the converter matching each
                // field: booleans for the mode switches, string arrays for the allowed and blocked
                // address lists, Int32 for the count and seconds, and single strings for the
                // redirect URL and message.
                case "repetitive_call_check_only_transaction_without_wmonid":
                    type.ToBool(ref invalid, ref this.repetitive_call_check_only_transaction_without_wmonid, false);
                    break;
                case "enable_repetitive_call_observation":
                    type.ToBool(ref invalid, ref this.enable_repetitive_call_observation, false);
                    break;
                case "repetitive_call_allowed_ip_address":
                    type.ToStringArray(ref invalid, ref this.repetitive_call_allowed_ip_address, null);
                    break;
                case "repetitive_call_blocked_ip_address":
                    type.ToStringArray(ref invalid, ref this.repetitive_call_blocked_ip_address, null);
                    break;
                case "repetitive_call_limit_count":
                    type.ToInt32(ref invalid, ref this.repetitive_call_limit_count, DEFAULT_REPETITIVE_CALL_LIMIT_COUNT);
                    break;
                case "repetitive_call_check_only_same_url_call":
                    type.ToBool(ref invalid, ref this.repetitive_call_check_only_same_url_call, false);
                    break;
                case "repetitive_call_reject_redirect_url":
                    type.ToStringValue(ref invalid, ref this.repetitive_call_reject_redirect_url, null);
                    break;
                case "repetitive_call_check_second_time":
                    type.ToInt32(ref invalid, ref this.repetitive_call_check_second_time, DEFAULT_REPETITIVE_CALL_CHECK_SECOND_TIME);
                    break;
                case "repetitive_call_reject_message":
                    type.ToStringValue(ref invalid, ref this.repetitive_call_reject_message, null);
                    break;
                // Three length limits, each an Int32 read with its own DEFAULT_ constant. They are
                // separate values; changing one constant does not affect the other two.
                case "profile_method_parameter_value_length":
                    type.ToInt32(ref invalid, ref this.profile_method_parameter_value_length, DEFAULT_PROFILE_METHOD_PARAMETER_VALUE_LENGTH);
                    break;
                case "profile_method_return_value_length":
                    type.ToInt32(ref invalid, ref this.profile_method_return_value_length, DEFAULT_PROFILE_METHOD_RETURN_VALUE_LENGTH);
                    break;
                case "sql_profile_bind_param_length":
                    type.ToInt32(ref invalid, ref this.sql_profile_bind_param_length, DEFAULT_SQL_PROFILE_BIND_PARAM_LENGTH);
                    break;
                case "service_append_naming_use_first_execute":
                    type.ToBool(ref invalid, ref this.service_append_naming_use_first_execute, false);
                    break;
                case "profile_externalcall_nested":
                    type.ToBool(ref invalid, ref this.profile_externalcall_nested, false);
                    break;
                // Four keys use ToChar, each passing the literal 'F'. These are the only char
                // fields set in this method, so a new char-valued key would follow this pattern.
                case "profile_service_ntype":
                    type.ToChar(ref invalid, ref this.profile_service_ntype, 'F');
                    break;
                case "profile_externalcall_ntype":
                    type.ToChar(ref invalid, ref this.profile_externalcall_ntype, 'F');
                    break;
                case "profile_service_append_ntype":
                    type.ToChar(ref invalid, ref this.profile_service_append_ntype, 'F');
                    break;
                case "service_append_naming_ntype":
                    type.ToChar(ref invalid, ref this.service_append_naming_ntype, 'F');
                    break;
                // From here to append_service_naming_by_http_header, almost every key is a
                // ToStringArray with null. They are grouped by family: service user and guid,
                // transaction client ip, profile_method, profile_service, profile_externalcall and
                // service_append_naming.
                case "service_user_param":
                    type.ToStringArray(ref invalid, ref this.service_user_param, null);
                    break;
                case "service_guid_param":
                    type.ToStringArray(ref invalid, ref this.service_guid_param, null);
                    break;
                case "service_user_return":
                    type.ToStringArray(ref invalid, ref this.service_user_return, null);
                    break;
                case "service_guid_return":
                    type.ToStringArray(ref invalid, ref this.service_guid_return, null);
                    break;
                case "transaction_client_ip_parameter":
                    type.ToStringArray(ref invalid, ref this.transaction_client_ip_parameter, null);
                    break;
                case "transaction_client_ip_return":
                    type.ToStringArray(ref invalid, ref this.transaction_client_ip_return, null);
                    break;
                // The profile_method family has class, super, interface and pattern lists, a
                // matching set of ignore_ lists, and access, param and return lists. Each key
                // writes its own field, so adding a selector means a new field and a new case.
                case "profile_method_class":
                    type.ToStringArray(ref invalid, ref this.profile_method_class, null);
                    break;
                case "profile_method_super":
                    type.ToStringArray(ref invalid, ref this.profile_method_super, null);
                    break;
                case "profile_method_interface":
                    type.ToStringArray(ref invalid, ref this.profile_method_interface, null);
                    break;
                case "profile_method_pattern":
                    type.ToStringArray(ref invalid, ref this.profile_method_pattern, null);
                    break;
                case "profile_method_ignore_class":
                    type.ToStringArray(ref invalid, ref this.profile_method_ignore_class, null);
                    break;
                case "profile_method_ignore_super":
                    type.ToStringArray(ref invalid, ref this.profile_method_ignore_super, null);
                    break;
                case "profile_method_ignore_interface":
                    type.ToStringArray(ref invalid, ref this.profile_method_ignore_interface, null);
                    break;
                case "profile_method_ignore_pattern":
                    type.ToStringArray(ref invalid, ref this.profile_method_ignore_pattern, null);
                    break;
                case "profile_method_access":
                    type.ToStringArray(ref invalid, ref this.profile_method_access, null);
                    break;
                case "profile_method_param":
                    type.ToStringArray(ref invalid, ref this.profile_method_param, null);
                    break;
                case "profile_method_return":
                    type.ToStringArray(ref invalid, ref this.profile_method_return, null);
                    break;
                // The profile_service family mirrors the profile_method keys and adds name_param
                // and name_return lists. Each is read independently as a string array with null.
                case "profile_service_class":
                    type.ToStringArray(ref invalid, ref this.profile_service_class, null);
                    break;
                case "profile_service_super":
                    type.ToStringArray(ref invalid, ref this.profile_service_super, null);
                    break;
                case "profile_service_interface":
                    type.ToStringArray(ref invalid, ref this.profile_service_interface, null);
                    break;
                case "profile_service_pattern":
                    type.ToStringArray(ref invalid, ref this.profile_service_pattern, null);
                    break;
                case "profile_service_ignore_class":
                    type.ToStringArray(ref invalid, ref this.profile_service_ignore_class, null);
                    break;
                case "profile_service_ignore_super":
                    type.ToStringArray(ref invalid, ref this.profile_service_ignore_super, null);
                    break;
                case "profile_service_ignore_interface":
                    type.ToStringArray(ref invalid, ref this.profile_service_ignore_interface, null);
                    break;
                case "profile_service_ignore_pattern":
                    type.ToStringArray(ref invalid, ref this.profile_service_ignore_pattern, null);
                    break;
                case "profile_service_access":
                    type.ToStringArray(ref invalid, ref this.profile_service_access, null);
                    break;
                case "profile_service_name_param":
                    type.ToStringArray(ref invalid, ref this.profile_service_name_param, null);
                    break;
                case "profile_service_name_return":
                    type.ToStringArray(ref invalid, ref this.profile_service_name_return, null);
                    break;
                // The profile_externalcall family starts with name_param and name_return lists,
                // then class, super, interface and pattern selectors with their ignore_
                // counterparts.
                case "profile_externalcall_name_param":
                    type.ToStringArray(ref invalid, ref this.profile_externalcall_name_param, null);
                    break;
                case "profile_externalcall_name_return":
                    type.ToStringArray(ref invalid, ref this.profile_externalcall_name_return, null);
                    break;
                case "profile_externalcall_class":
                    type.ToStringArray(ref invalid, ref this.profile_externalcall_class, null);
                    break;
                case "profile_externalcall_super":
                    type.ToStringArray(ref invalid, ref this.profile_externalcall_super, null);
                    break;
                case "profile_externalcall_interface":
                    type.ToStringArray(ref invalid, ref this.profile_externalcall_interface, null);
                    break;
                case "profile_externalcall_pattern":
                    type.ToStringArray(ref invalid, ref this.profile_externalcall_pattern, null);
                    break;
                case "profile_externalcall_ignore_class":
                    type.ToStringArray(ref invalid, ref this.profile_externalcall_ignore_class, null);
                    break;
                case "profile_externalcall_ignore_super":
                    type.ToStringArray(ref invalid, ref this.profile_externalcall_ignore_super, null);
                    break;
                case "profile_externalcall_ignore_interface":
                    type.ToStringArray(ref invalid, ref this.profile_externalcall_ignore_interface, null);
                    break;
                case "profile_externalcall_ignore_pattern":
                    type.ToStringArray(ref invalid, ref this.profile_externalcall_ignore_pattern, null);
                    break;
                // The service_append_naming family mirrors the selector layout above with its own
                // fields. Its ntype is set earlier through ToChar.
                case "service_append_naming_param":
                    type.ToStringArray(ref invalid, ref this.service_append_naming_param, null);
                    break;
                case "service_append_naming_return":
                    type.ToStringArray(ref invalid, ref this.service_append_naming_return, null);
                    break;
                case "service_append_naming_pattern":
                    type.ToStringArray(ref invalid, ref this.service_append_naming_pattern, null);
                    break;
                case "service_append_naming_class":
                    type.ToStringArray(ref invalid, ref this.service_append_naming_class, null);
                    break;
                case "service_append_naming_super":
                    type.ToStringArray(ref invalid, ref this.service_append_naming_super, null);
                    break;
                case "service_append_naming_interface":
                    type.ToStringArray(ref invalid, ref this.service_append_naming_interface, null);
                    break;
                case "service_append_naming_ignore_class":
                    type.ToStringArray(ref invalid, ref this.service_append_naming_ignore_class, null);
                    break;
                case "service_append_naming_ignore_super":
                    type.ToStringArray(ref invalid, ref this.service_append_naming_ignore_super, null);
                    break;
                case "service_append_naming_ignore_interface":
                    type.ToStringArray(ref invalid, ref this.service_append_naming_ignore_interface, null);
                    break;
                case "service_append_naming_ignore_pattern":
                    type.ToStringArray(ref invalid, ref this.service_append_naming_ignore_pattern, null);
                    break;
                // service_naming_by_http_header is a single string, but
                // append_service_naming_by_http_header just below is a string array. The two
                // fields are of different types and need different converters.
                case "service_naming_by_http_header":
                    type.ToStringValue(ref invalid, ref this.service_naming_by_http_header, null);
                    break;
                case "append_service_naming_by_http_header":
                    type.ToStringArray(ref invalid, ref this.append_service_naming_by_http_header, null);
                    break;

                // These three keys are matched but do nothing: no converter runs, no field
                // changes, and invalid stays false. The result is the same as an unknown key
                // reaching default.
                case "appList_webApp":
                    break;
                case "enable_selfmon":
                    break;
                case "server_address":
                    break;
                
                // Any key not listed above reaches this branch. It changes no field and never
                // reads type, so the method returns false for it.
                default:
                    break;
            }
            // The return value is true only if the converter for this key set the flag. A no-op or
            // unknown key always returns false.
            return invalid;
        }
        #endregion
    }
}
