/*
 * Three static lookups each test whether a configuration key belongs to a fixed set: keys that can
 * be set per instance, database provider names, and keys whose change needs an agent restart. Each
 * hasName is a stateless, exact string comparison that reads no shared data, so the classes can be
 * called in any order and from any thread. A caller classifies a key by asking each set
 * separately. The sets answer independently, except that every provider name also appears in the
 * restart set, so a provider entry reports as both a provider and a restart key.
 */
namespace aries.control
{
    /// <summary>
    ///  각 인스턴스 마다 설정 가능한 속성의 이름을 정의합니다.
    /// </summary>
    class AgentConfigPerInstanceDef
    {
        /// <summary>
        /// Returns true only when value equals one of the listed keys exactly. Matching is ordinal
        /// and case-sensitive, so "Profile_CPU" or a key with surrounding spaces returns false, and
        /// a null value falls to default and returns false instead of throwing. For example,
        /// hasName("ip_filter") is true and hasName("ip_filter ") is false.
        /// </summary>
        public static bool hasName(string value)
        {
            // The compiler rejects duplicate case labels, so each key is listed once, and the
            // order of the labels has no effect on the result. Adding a key here changes only this
            // method's answer, because the restart list below is a separate switch.
            switch (value)
            {
                // Every label from here down falls through to the single return true. None of
                // these names also appears in the restart set.
                case "enable_dotnet_core_event_trace":
                case "dump_active_service_over_count":
                case "auto_stack_trace_collect_count":
                case "viewstate_trace":
                case "dump_http_query":
                case "smtp_send_trace":
                case "guid_max_length":
                case "active_interval":
                case "viewstate_trace_threshold":
                case "remote_address_header_key":
                case "profile_http_value_length":
                case "auto_stack_trace_interval":
                case "dump_diagnostics_trace_output":
                case "expire_date_for_wmonid_cookie":
                case "remote_address_header_key_idx":
                case "enable_method_exception_event":
                case "sql_profile_bind_param_length":
                case "service_naming_by_http_header":
                case "output_exception_message":
                case "topology_http_header_key":
                case "ignore_sql_trace_service":
                case "ignore_user_agent_header":
                case "callstack_max_auto_queue":
                case "profile_externalcall_cpu":
                case "ignore_abort_exception":
                case "enable_network_encrypt":
                case "profile_http_parameter":
                case "async_task_trace":
                case "enable_parse_sql":
                case "enable_sql_trace":
                case "service_dump_dir":
                case "profile_max_size":
                case "complus_inplace_call_trace":
                case "enable_parse_sql_tablename":
                case "enable_sql_exception_event":
                case "jennifer_front_hosting_url":
                case "auto_stack_trace_threshold":
                case "profile_externalcall_ntype":
                case "enable_complus_ctor_dispose":
                case "loadrequest_trace_threshold":
                case "url_additional_request_keys":
                case "ignore_complus_call_pattern":
                case "jennifer_front_response_url":
                case "callstack_max_instant_queue":
                case "profile_externalcall_nested":
                case "service_append_naming_ntype":
                case "xmldoc_trace":
                case "xmldoc_trace_content":
                case "enable_sherpa_oracle":
                case "wmonid_cookie_domain":
                case "guid_http_header_key":
                case "enable_mongodb_trace":
                case "callstack_sourceinfo":
                case "kubernetes_namespace":
                case "xmldoc_trace_content_url_patterns":
                case "enable_jennifer_front_hosting_url":
                case "xmldoc_trace_content_max_length":
                case "enable_secure_for_wmonid_cookie":
                case "using_remote_address_for_wmonid":
                case "http_post_request_tracking_list":
                case "enable_socket_wrapper":
                case "stacktrace_by_sqltime":
                case "enable_guid_from_txid":
                case "enable_jennifer_front":
                case "profile_service_ntype":
                case "wcf_trace":
                case "ip_filter":
                case "enable_guid_in_wcf":
                case "logtrace_threshold":
                case "aries_service_port":
                case "ignore_url_postfix":
                case "kubernetes_cluster":
                case "profile_method_cpu":
                case "wcf_params":
                case "ignore_url":
                case "add_hostname_to_application_name":
                case "topology_mode":
                case "enable_http_only_for_wmonid_cookie":
                case "mongodb_collect_object_base_length":
                case "include_query_string_in_reject_log":
                case "profile_method_return_value_length":
                case "enable_sherpa_mssql":
                case "profile_http_header":
                case "dump_active_service":
                case "jennifer_front_only":
                case "enable_sherpa_mssql_stored_procedure":
                case "append_service_naming_by_http_header":
                case "enable_connection_leak_trace":
                case "enable_trace_http_user_agent":
                case "service_dump_callstack_limit":
                case "profile_service_append_ntype":
                case "sql_fetch_warning_count":
                case "enable_multi_tier_trace":
                case "profile_http_header_all":
                case "enable_auto_stack_trace":
                case "remote_address_header_key_delimiter":
                case "enable_externalcall_exception_event":
                case "mongodb_collect_object_base_elapsed_time":
                case "ignore_url_post_request_parsing_prefix":
                case "ignore_url_prefix":
                case "enable_reject_log":
                case "jennifer_front_js":
                case "callstack_timeout":
                case "profile_db_cpu":
                case "profile_cpu":
                case "profile_method_parameter_value_length":
                case "service_append_naming_use_first_execute":
                    // Reached by any of the listed per-instance keys.
                    return true;
                // Any unlisted key, the empty string and null all end here.
                default:
                    return false;
            }
        }
    }

    /// <summary>
    ///  DB Provider별로 제공하는 properties를 정의합니다.
    /// </summary>
    class AgentConfigDBProviderDef
    {
        /// <summary>
        /// Checks a provider name against nine fixed names, using the same exact, case-sensitive
        /// rule as the method above. For example, "ODPNET" and "ODPNETManaged" are separate
        /// entries, and "odpnet" returns false.
        /// </summary>
        public static bool hasName(string value)
        {
            switch (value)
            {
                // These are mixed-case provider identifiers rather than snake_case keys like the
                // per-instance names, so a caller has to pass them exactly as spelled.
                case "PostgreSQL":
                case "ODPNET":
                case "SqlXml":
                case "SAPNCO":
                case "ODPNETManaged":
                case "MicrosoftDataSqlClient":
                case "DB2":
                case "SybaseAseClient":
                case "InterSystemsCache":
                    // True only for one of the nine provider names above.
                    return true;
                // Null, the empty string and any other provider name return false.
                default:
                    return false;
            }
        }
    }

    /// <summary>
    ///  Agent를 재시작해야하는 property를 정의합니다.
    ///  <br/>
    /// ex> trace, client IP, instrumentation
    /// </summary>
    class AgentConfigRestartDef
    {
        /// <summary>
        /// Reports whether the named setting is in the set that needs an agent restart. It uses the
        /// same exact, case-sensitive matching, and a null value returns false.
        /// </summary>
        public static bool hasName(string value)
        {
            switch (value)
            {
                // All nine names accepted by AgentConfigDBProviderDef.hasName are repeated in this
                // list, so a provider name is also a restart key. A provider added only to that
                // list would report as a provider but not as a restart key.
                case "PostgreSQL":
                case "ODPNET":
                case "SqlXml":
                case "SAPNCO":
                case "ODPNETManaged":
                // The rest are snake_case keys, and many come in families sharing a prefix such as
                // profile_method_, profile_service_, profile_externalcall_ or
                // service_append_naming_. Their suffixes include class, super, interface and
                // pattern, along with their ignore_ forms. Each variant is a separate label, so a
                // family member that is not listed returns false even when its siblings return
                // true.
                case "complus_trace":
                case "MicrosoftDataSqlClient":
                case "profile_method_pattern":
                case "profile_service_access":
                case "DB2":
                case "SybaseAseClient":
                case "InterSystemsCache":
                case "netremoting_trace":
                case "send_thread_count":
                case "resp_thread_count":
                case "application_start_point":
                case "profile_service_pattern":
                case "tcp_io_timeout":
                case "tcp_send_buffer_size":
                case "profile_method_class":
                case "profile_method_super":
                case "profile_method_param":
                case "service_user_param":
                case "service_guid_param":
                case "service_user_return":
                case "service_guid_return":
                case "transaction_client_ip_parameter":
                case "profile_method_ignore_interface":
                case "profile_externalcall_name_param":
                case "service_append_naming_interface":
                case "transaction_client_ip_return":
                case "profile_service_ignore_class":
                case "profile_service_ignore_super":
                case "profile_externalcall_pattern":
                case "service_append_naming_return":
                case "profile_method_interface":
                case "profile_method_ignore_class":
                case "service_append_naming_class":
                case "profile_method_ignore_super":
                case "service_append_naming_super":
                case "profile_service_name_return":
                case "service_append_naming_param":
                case "profile_method_ignore_pattern":
                case "service_append_naming_pattern":
                case "profile_method_access":
                case "profile_method_return":
                case "profile_service_class":
                case "profile_service_super":
                case "profile_service_interface":
                case "profile_service_ignore_interface":
                case "profile_externalcall_name_return":
                case "profile_service_ignore_pattern":
                case "profile_externalcall_interface":
                case "profile_service_name_param":
                case "profile_externalcall_class":
                case "profile_externalcall_super":
                case "profile_externalcall_ignore_class":
                case "profile_externalcall_ignore_super":
                case "profile_externalcall_ignore_interface":
                case "profile_externalcall_ignore_pattern":
                case "service_append_naming_ignore_class":
                case "service_append_naming_ignore_super":
                case "service_append_naming_ignore_interface":
                case "service_append_naming_ignore_pattern":
                    // Reached only by the provider names and the snake_case restart keys listed
                    // above.
                    return true;
                // Anything else returns false here, including every key that
                // AgentConfigPerInstanceDef.hasName accepts.
                default:
                    return false;
            }
        }
    }
}
