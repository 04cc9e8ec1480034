/*
 * Maps configuration key strings to the current values of the ConfValue fields that share their
 * names, and bundles the profiling-rule fields into a ProfileSet. GetValue looks a key up by its
 * exact text: each named case returns the field of the same name as an object, any other key is
 * looked up in _extensionOptions, and the result is null when neither has it. GetMethodProfileSet
 * copies 48 of those fields into a SortedList keyed by ProfileConfType and passes it to a new
 * ProfileSet; GetValue also serves every one of those fields under the same key name. Both methods
 * only read the fields and never set them, so each returns whatever the fields hold at the moment
 * it is called, and neither has to be called before the other.
 */
using System.Collections.Generic;
using aries.config;
using aries.util;

namespace aries.control
{
    public partial class ConfValue
    {
        //
        // Configuration
        //
        public object GetValue(string key)
        {
            // Dispatches on the exact key text. A C# string switch compares with ordinal,
            // case-sensitive equality, so "Debug" or "debug " falls through to default and does
            // not match "debug". Each case returns the field's value at the time of the call,
            // boxed if the field is a value type, and nothing is cached, so a change to a field
            // shows up on the next call. C# rejects duplicate case labels, so every key string
            // here maps to exactly one field, and the order of the cases has no effect on the
            // result.
            switch (key)
            {
                // Each key string is spelled exactly like the field it returns. A new field can be
                // read here only after a case with its name is added; until then a request for it
                // goes to the default branch and returns null, unless the extension options hold
                // that same name.
                case "appList_webApp":
                    return appList_webApp;
                case "appList_autoSelect":
                    return appList_autoSelect;
                case "appList_exclude_webApp":
                    return appList_exclude_webApp;
                case "custom_id_ruleset":
                    return custom_id_ruleset;
                // PostgreSQL through SqlServerCe only return the fields of the same name; this
                // lookup checks nothing and loads nothing for them. Matching still needs the
                // capitals as shown, so "postgresql" never reaches the PostgreSQL case.
                case "PostgreSQL":
                    return PostgreSQL;
                case "ODPNET":
                    return ODPNET;
                case "ODPNETManaged":
                    return ODPNETManaged;
                case "MicrosoftDataSqlClient":
                    return MicrosoftDataSqlClient;
                case "SqlXml":
                    return SqlXml;
                case "DB2":
                    return DB2;
                case "SqlServerCe":
                    return SqlServerCe;
                // camelCase keys such as skipMethod and excludeWellknownModule sit among
                // snake_case ones. The switch cares only about the exact characters, so
                // "skipmethod" or "skip_method" end in the default branch.
                case "skipMethod":
                    return skipMethod;
                case "excludeWellknownModule":
                    return excludeWellknownModule;
                case "SAPNCO":
                    return SAPNCO;
                case "SybaseAseClient":
                    return SybaseAseClient;
                case "InterSystemsCache":
                    return InterSystemsCache;
                // enable_sapnco and SAPNCO are two separate keys backed by two separate fields;
                // neither is an alias of the other, and reading one never consults the other.
                case "enable_sapnco":
                    return enable_sapnco;
                // Numeric settings come back as object. If the field is a value type, a caller
                // must unbox to that exact type: unboxing a boxed int as long, for example, throws
                // InvalidCastException.
                case "logger_buffer_size":
                    return logger_buffer_size;
                case "enable_oracle_managed_perf_counter":
                    return enable_oracle_managed_perf_counter;
                // The resource_modification_ keys share a prefix but are matched as whole strings.
                // Asking for "resource_modification_check_directory" returns that one field and
                // never the related _exclude_directory, _file_extension or _depth_limit values.
                case "enable_resource_modification_directory_unit_trace":
                    return enable_resource_modification_directory_unit_trace;
                case "resource_modification_directory_check_interval":
                    return resource_modification_directory_check_interval;
                case "resource_modification_check_directory":
                    return resource_modification_check_directory;
                case "resource_modification_check_exclude_directory":
                    return resource_modification_check_exclude_directory;
                case "resource_modification_check_file_extension":
                    return resource_modification_check_file_extension;
                case "not_stored_modification_check_directory":
                    return not_stored_modification_check_directory;
                case "resource_modification_check_directory_depth_limit":
                    return resource_modification_check_directory_depth_limit;
                case "resource_modification_check_directory_cache_file":
                    return resource_modification_check_directory_cache_file;
                case "enable_resource_modification_directory_by_hotdeploy":
                    return enable_resource_modification_directory_by_hotdeploy;
                case "fake_version":
                    return fake_version;
                // stop_on_jit, stop_seconds, stop_dump_action and stop_on_exception are four
                // independent fields; this method never reads or combines one when another is
                // requested.
                case "stop_on_jit":
                    return stop_on_jit;
                case "stop_seconds":
                    return stop_seconds;
                case "stop_dump_action":
                    return stop_dump_action;
                case "stop_on_exception":
                    return stop_on_exception;
                case "auto_assigned_id":
                    return auto_assigned_id;
                case "aries_resolve_module":
                    return aries_resolve_module;
                case "enable_with_debugger":
                    return enable_with_debugger;
                case "enable_rejit":
                    return enable_rejit;
                // debug, debugFlag and debugCommand are distinct keys. "debug" matches only itself
                // and never serves as a prefix for the other two.
                case "debug":
                    return debug;
                case "dump_packet_index":
                    return dump_packet_index;
                case "dump_packet_expected":
                    return dump_packet_expected;
                case "enable_dotnet_core_event_trace":
                    return enable_dotnet_core_event_trace;
                case "logTimer":
                    return logTimer;
                case "debugFlag":
                    return debugFlag;
                case "debugCommand":
                    return debugCommand;
                case "ignore_loaded_type_filter":
                    return ignore_loaded_type_filter;
                case "enable_selfmon":
                    return enable_selfmon;
                case "enable_log_change_option":
                    return enable_log_change_option;
                case "enable_db_pool_trace":
                    return enable_db_pool_trace;
                // Each recorder_ key has its own field. The Debug variants, such as
                // recorder_SystemCpuDebug, are separate entries and are not flags derived from
                // their base key such as recorder_SystemCpu.
                case "recorder_ActiveServiceSummary":
                    return recorder_ActiveServiceSummary;
                // This key must be passed with the spelling shown, recorder_AgentThroughtput; any
                // other spelling misses this case and lands in the default branch.
                case "recorder_AgentThroughtput":
                    return recorder_AgentThroughtput;
                case "recorder_SystemCpu":
                    return recorder_SystemCpu;
                case "recorder_SystemCpuDebug":
                    return recorder_SystemCpuDebug;
                case "recorder_SystemCoreCpu":
                    return recorder_SystemCoreCpu;
                case "recorder_SystemCoreCpuDebug":
                    return recorder_SystemCoreCpuDebug;
                case "recorder_DBConnectionRecorder":
                    return recorder_DBConnectionRecorder;
                case "recorder_HeapUsage":
                    return recorder_HeapUsage;
                case "recorder_HeapUsageDebug":
                    return recorder_HeapUsageDebug;
                case "recorder_SysMem":
                    return recorder_SysMem;
                case "recorder_SysMemDebug":
                    return recorder_SysMemDebug;
                case "recorder_PlatformObject":
                    return recorder_PlatformObject;
                case "recorder_ThreadCount":
                    return recorder_ThreadCount;
                case "recorder_DiskOrPartitionCollector":
                    return recorder_DiskOrPartitionCollector;
                case "startup_url":
                    return startup_url;
                case "startup_duration":
                    return startup_duration;
                case "startup_concurrent":
                    return startup_concurrent;
                case "adapter_revision":
                    return adapter_revision;
                case "adapter_http_service":
                    return adapter_http_service;
                case "adapter_service":
                    return adapter_service;
                case "debug_adapter_load":
                    return debug_adapter_load;
                case "enable_default_handler":
                    return enable_default_handler;
                case "viewstate_trace":
                    return viewstate_trace;
                // Thresholds such as viewstate_trace_threshold are returned as stored. No range
                // check or default is applied here, so a zero or negative value reaches the caller
                // unchanged.
                case "viewstate_trace_threshold":
                    return viewstate_trace_threshold;
                case "dump_http_query":
                    return dump_http_query;
                case "dump_diagnostics_trace_output":
                    return dump_diagnostics_trace_output;
                case "output_exception_message":
                    return output_exception_message;
                case "ignore_abort_exception":
                    return ignore_abort_exception;
                case "send_transaction_in_application_thread":
                    return send_transaction_in_application_thread;
                case "application_start_point":
                    return application_start_point;
                case "async_task_trace":
                    return async_task_trace;
                // complus_trace and the other complus_ keys are read independently. This lookup
                // applies no dependency between them, so asking for complus_inplace_call_trace
                // returns its own field whatever complus_trace holds.
                case "complus_trace":
                    return complus_trace;
                case "complus_inplace_call_trace":
                    return complus_inplace_call_trace;
                case "enable_complus_as_external_call":
                    return enable_complus_as_external_call;
                case "enable_complus_ctor_dispose":
                    return enable_complus_ctor_dispose;
                case "disable_complus_resource_leak":
                    return disable_complus_resource_leak;
                case "netremoting_trace":
                    return netremoting_trace;
                case "webrequest_trace":
                    return webrequest_trace;
                case "aspcompat_trace":
                    return aspcompat_trace;
                case "xmldoc_trace":
                    return xmldoc_trace;
                case "xmldoc_trace_content":
                    return xmldoc_trace_content;
                case "xmldoc_trace_content_url_patterns":
                    return xmldoc_trace_content_url_patterns;
                case "xmldoc_trace_content_max_length":
                    return xmldoc_trace_content_max_length;
                case "trace_socket":
                    return trace_socket;
                case "enable_socket_wrapper":
                    return enable_socket_wrapper;
                case "smtp_send_trace":
                    return smtp_send_trace;
                case "wcf_trace":
                    return wcf_trace;
                case "enable_guid_in_wcf":
                    return enable_guid_in_wcf;
                case "wcf_params":
                    return wcf_params;
                case "loadrequest_trace_threshold":
                    return loadrequest_trace_threshold;
                case "logtrace_threshold":
                    return logtrace_threshold;
                // aries_service_port and server_port are different keys backed by different
                // fields; a request for one never returns the other.
                case "aries_service_port":
                    return aries_service_port;
                case "set_min_worker_threads":
                    return set_min_worker_threads;
                case "set_min_iocp_threads":
                    return set_min_iocp_threads;
                case "set_service_point_manager":
                    return set_service_point_manager;
                case "domain_id":
                    return domain_id;
                // inst_id, alternative_inst_id and inst_id_pool are three separate fields.
                // GetValue does not fall back from one to another when a value is empty or null.
                case "inst_id":
                    return inst_id;
                case "alternative_inst_id":
                    return alternative_inst_id;
                case "server_address":
                    return server_address;
                case "server_port":
                    return server_port;
                case "server_alive_check_udp_port":
                    return server_alive_check_udp_port;
                case "inst_id_pool":
                    return inst_id_pool;
                case "daily_profiler_log":
                    return daily_profiler_log;
                case "log_encoding":
                    return log_encoding;
                case "log_rotation":
                    return log_rotation;
                case "log_max_age":
                    return log_max_age;
                case "log_max_size":
                    return log_max_size;
                // log_dir is returned as stored; this method does not normalise, resolve or check
                // the path.
                case "log_dir":
                    return log_dir;
                // The short key "enable" matches only that exact string. The many enable_ keys are
                // separate cases and never reach this one.
                case "enable":
                    return enable;
                case "enable_jit":
                    return enable_jit;
                case "inst_name":
                    return inst_name;
                case "add_hostname_to_application_name":
                    return add_hostname_to_application_name;
                case "topology_mode":
                    return topology_mode;
                case "topology_http_header_key":
                    return topology_http_header_key;
                case "enable_http_only_for_wmonid_cookie":
                    return enable_http_only_for_wmonid_cookie;
                case "enable_secure_for_wmonid_cookie":
                    return enable_secure_for_wmonid_cookie;
                case "expire_date_for_wmonid_cookie":
                    return expire_date_for_wmonid_cookie;
                case "enable_network_encrypt":
                    return enable_network_encrypt;
                case "tcp_io_timeout":
                    return tcp_io_timeout;
                case "tcp_send_buffer_size":
                    return tcp_send_buffer_size;
                case "send_thread_count":
                    return send_thread_count;
                case "resp_thread_count":
                    return resp_thread_count;
                case "enable_sherpa_oracle":
                    return enable_sherpa_oracle;
                case "enable_sherpa_mssql":
                    return enable_sherpa_mssql;
                case "enable_sherpa_mssql_stored_procedure":
                    return enable_sherpa_mssql_stored_procedure;
                // The minimum-time settings for SQL collection are returned raw, with no unit
                // conversion or bounds applied by this method.
                case "min_sql_time_to_collect":
                    return min_sql_time_to_collect;
                case "min_sql_fetch_time_to_collect":
                    return min_sql_fetch_time_to_collect;
                case "min_sql_time_to_collect_parameter":
                    return min_sql_time_to_collect_parameter;
                case "collect_db_open_close_message":
                    return collect_db_open_close_message;
                // The max_number_of_ limits are also returned raw; this method enforces no cap or
                // minimum, so a zero or negative limit passes through unchanged.
                case "max_number_of_method":
                    return max_number_of_method;
                case "max_number_of_text":
                    return max_number_of_text;
                case "max_number_of_sql":
                    return max_number_of_sql;
                case "max_number_of_stack":
                    return max_number_of_stack;
                case "enable_connection_leak_trace":
                    return enable_connection_leak_trace;
                case "sql_fetch_warning_count":
                    return sql_fetch_warning_count;
                case "stacktrace_by_sqltime":
                    return stacktrace_by_sqltime;
                case "enable_parse_sql":
                    return enable_parse_sql;
                case "enable_parse_sql_tablename":
                    return enable_parse_sql_tablename;
                case "url_additional_request_keys":
                    return url_additional_request_keys;
                case "wmonid_cookie_domain":
                    return wmonid_cookie_domain;
                case "using_remote_address_for_wmonid":
                    return using_remote_address_for_wmonid;
                // The header key, its delimiter and its index are kept in three fields and
                // returned one at a time; combining them into one rule is left to whoever reads
                // them.
                case "remote_address_header_key":
                    return remote_address_header_key;
                case "remote_address_header_key_delimiter":
                    return remote_address_header_key_delimiter;
                case "remote_address_header_key_idx":
                    return remote_address_header_key_idx;
                case "enable_trace_http_user_agent":
                    return enable_trace_http_user_agent;
                case "guid_http_header_key":
                    return guid_http_header_key;
                case "enable_guid_from_txid":
                    return enable_guid_from_txid;
                case "guid_max_length":
                    return guid_max_length;
                case "enable_method_exception_event":
                    return enable_method_exception_event;
                case "enable_sql_exception_event":
                    return enable_sql_exception_event;
                case "enable_externalcall_exception_event":
                    return enable_externalcall_exception_event;
                case "enable_sql_trace":
                    return enable_sql_trace;
                case "enable_mongodb_trace":
                    return enable_mongodb_trace;
                case "ignore_sql_trace_service":
                    return ignore_sql_trace_service;
                case "enable_multi_tier_trace":
                    return enable_multi_tier_trace;
                case "mongodb_collect_object_base_length":
                    return mongodb_collect_object_base_length;
                case "mongodb_collect_object_base_elapsed_time":
                    return mongodb_collect_object_base_elapsed_time;
                case "profile_http_header":
                    return profile_http_header;
                case "profile_http_header_all":
                    return profile_http_header_all;
                case "profile_http_parameter":
                    return profile_http_parameter;
                case "http_post_request_tracking_list":
                    return http_post_request_tracking_list;
                case "profile_http_value_length":
                    return profile_http_value_length;
                case "ignore_url_post_request_parsing_prefix":
                    return ignore_url_post_request_parsing_prefix;
                case "ignore_url_postfix":
                    return ignore_url_postfix;
                // ignore_url, ignore_url_prefix, ignore_url_postfix and
                // ignore_url_post_request_parsing_prefix are each matched as whole key strings, so
                // a key is never resolved by prefix to a neighbouring entry.
                case "ignore_url":
                    return ignore_url;
                case "ignore_url_prefix":
                    return ignore_url_prefix;
                case "ignore_complus_call_pattern":
                    return ignore_complus_call_pattern;
                case "ignore_user_agent_header":
                    return ignore_user_agent_header;
                case "enable_reject_log":
                    return enable_reject_log;
                case "include_query_string_in_reject_log":
                    return include_query_string_in_reject_log;
                case "request_reject_type":
                    return request_reject_type;
                case "request_reject_message":
                    return request_reject_message;
                case "request_reject_redirect_url":
                    return request_reject_redirect_url;
                case "ip_filter":
                    return ip_filter;
                case "active_interval":
                    return active_interval;
                case "dump_active_service":
                    return dump_active_service;
                case "dump_active_service_over_count":
                    return dump_active_service_over_count;
                // enable_valrebex_front, enable_valrebex_front_hosting_url and
                // valrebex_front_hosting_url are separate keys; each returns only its own field,
                // and none of them is gated by another here.
                case "enable_valrebex_front":
                    return enable_valrebex_front;
                case "valrebex_front_js":
                    return valrebex_front_js;
                case "valrebex_front_response_url":
                    return valrebex_front_response_url;
                case "enable_valrebex_front_hosting_url":
                    return enable_valrebex_front_hosting_url;
                case "valrebex_front_hosting_url":
                    return valrebex_front_hosting_url;
                case "valrebex_front_only":
                    return valrebex_front_only;
                case "valrebex_front_encoding":
                    return valrebex_front_encoding;
                case "send_recv_queue_max_size":
                    return send_recv_queue_max_size;
                case "service_dump_dir":
                    return service_dump_dir;
                case "service_dump_callstack_limit":
                    return service_dump_callstack_limit;
                case "enable_auto_stack_trace":
                    return enable_auto_stack_trace;
                case "auto_stack_trace_threshold":
                    return auto_stack_trace_threshold;
                case "auto_stack_trace_interval":
                    return auto_stack_trace_interval;
                case "auto_stack_trace_collect_count":
                    return auto_stack_trace_collect_count;
                case "callstack_sourceinfo":
                    return callstack_sourceinfo;
                case "callstack_max_instant_queue":
                    return callstack_max_instant_queue;
                case "callstack_max_auto_queue":
                    return callstack_max_auto_queue;
                case "callstack_timeout":
                    return callstack_timeout;
                case "kubernetes_cluster":
                    return kubernetes_cluster;
                case "kubernetes_namespace":
                    return kubernetes_namespace;
                // Returned as stored; nothing here compiles or checks the value as a regular
                // expression.
                case "replace_url_regex":
                    return replace_url_regex;
                case "profile_max_size":
                    return profile_max_size;
                case "profile_method_cpu":
                    return profile_method_cpu;
                case "profile_db_cpu":
                    return profile_db_cpu;
                case "profile_externalcall_cpu":
                    return profile_externalcall_cpu;
                case "profile_cpu":
                    return profile_cpu;
                case "profile_compiler_generated":
                    return profile_compiler_generated;
                case "profile_getset_property":
                    return profile_getset_property;
                case "profile_dynamic":
                    return profile_dynamic;
                // The nine repetitive_call_ keys and enable_repetitive_call_observation are
                // scattered rather than grouped. Case order does not matter, so moving these lines
                // changes nothing.
                case "repetitive_call_reject_type":
                    return repetitive_call_reject_type;
                case "repetitive_call_check_only_transaction_without_wmonid":
                    return repetitive_call_check_only_transaction_without_wmonid;
                case "enable_repetitive_call_observation":
                    return enable_repetitive_call_observation;
                case "repetitive_call_allowed_ip_address":
                    return repetitive_call_allowed_ip_address;
                case "repetitive_call_blocked_ip_address":
                    return repetitive_call_blocked_ip_address;
                case "repetitive_call_limit_count":
                    return repetitive_call_limit_count;
                case "repetitive_call_check_only_same_url_call":
                    return repetitive_call_check_only_same_url_call;
                case "repetitive_call_reject_redirect_url":
                    return repetitive_call_reject_redirect_url;
                case "repetitive_call_check_second_time":
                    return repetitive_call_check_second_time;
                case "repetitive_call_reject_message":
                    return repetitive_call_reject_message;
                case "profile_method_parameter_value_length":
                    return profile_method_parameter_value_length;
                case "profile_method_return_value_length":
                    return profile_method_return_value_length;
                case "sql_profile_bind_param_length":
                    return sql_profile_bind_param_length;
                // service_append_naming_use_first_execute shares the service_append_naming_ prefix
                // but is not among the fields GetMethodProfileSet copies, so among the shown code
                // only this method returns it.
                case "service_append_naming_use_first_execute":
                    return service_append_naming_use_first_execute;
                // profile_externalcall_nested and the four _ntype keys (profile_service_ntype,
                // profile_externalcall_ntype, profile_service_append_ntype,
                // service_append_naming_ntype) are also absent from the ProfileSet map.
                case "profile_externalcall_nested":
                    return profile_externalcall_nested;
                case "profile_service_ntype":
                    return profile_service_ntype;
                case "profile_externalcall_ntype":
                    return profile_externalcall_ntype;
                case "profile_service_append_ntype":
                    return profile_service_append_ntype;
                case "service_append_naming_ntype":
                    return service_append_naming_ntype;
                // From here through service_append_naming_ignore_pattern, every key is one of the
                // 48 entries GetMethodProfileSet copies. Both methods read the same fields, so a
                // value read here equals the one a map built at the same moment received, unless
                // the field is reassigned in between.
                case "service_user_param":
                    return service_user_param;
                case "service_guid_param":
                    return service_guid_param;
                case "service_user_return":
                    return service_user_return;
                case "service_guid_return":
                    return service_guid_return;
                case "transaction_client_ip_parameter":
                    return transaction_client_ip_parameter;
                case "transaction_client_ip_return":
                    return transaction_client_ip_return;
                // The profile_method_ group has 11 keys: class, super, interface and pattern,
                // their four ignore_ counterparts, and access, param and return.
                case "profile_method_class":
                    return profile_method_class;
                case "profile_method_super":
                    return profile_method_super;
                case "profile_method_interface":
                    return profile_method_interface;
                case "profile_method_pattern":
                    return profile_method_pattern;
                case "profile_method_ignore_class":
                    return profile_method_ignore_class;
                case "profile_method_ignore_super":
                    return profile_method_ignore_super;
                case "profile_method_ignore_interface":
                    return profile_method_ignore_interface;
                case "profile_method_ignore_pattern":
                    return profile_method_ignore_pattern;
                case "profile_method_access":
                    return profile_method_access;
                case "profile_method_param":
                    return profile_method_param;
                case "profile_method_return":
                    return profile_method_return;

                // The profile_service_ group also has 11 keys and mirrors the profile_method_
                // group, with name_param and name_return in place of param and return.
                case "profile_service_class":
                    return profile_service_class;
                case "profile_service_super":
                    return profile_service_super;
                case "profile_service_interface":
                    return profile_service_interface;
                case "profile_service_pattern":
                    return profile_service_pattern;
                case "profile_service_ignore_class":
                    return profile_service_ignore_class;
                case "profile_service_ignore_super":
                    return profile_service_ignore_super;
                case "profile_service_ignore_interface":
                    return profile_service_ignore_interface;
                case "profile_service_ignore_pattern":
                    return profile_service_ignore_pattern;
                case "profile_service_access":
                    return profile_service_access;
                case "profile_service_name_param":
                    return profile_service_name_param;
                case "profile_service_name_return":
                    return profile_service_name_return;

                // The profile_externalcall_ group has 10 keys. Unlike the method and service
                // groups, it has no access key.
                case "profile_externalcall_name_param":
                    return profile_externalcall_name_param;
                case "profile_externalcall_name_return":
                    return profile_externalcall_name_return;
                case "profile_externalcall_class":
                    return profile_externalcall_class;
                case "profile_externalcall_super":
                    return profile_externalcall_super;
                case "profile_externalcall_interface":
                    return profile_externalcall_interface;
                case "profile_externalcall_pattern":
                    return profile_externalcall_pattern;
                case "profile_externalcall_ignore_class":
                    return profile_externalcall_ignore_class;
                case "profile_externalcall_ignore_super":
                    return profile_externalcall_ignore_super;
                case "profile_externalcall_ignore_interface":
                    return profile_externalcall_ignore_interface;
                case "profile_externalcall_ignore_pattern":
                    return profile_externalcall_ignore_pattern;

                // The service_append_naming_ group has 10 keys and no access key either; its
                // param, return and pattern entries come first here, but order has no effect.
                case "service_append_naming_param":
                    return service_append_naming_param;
                case "service_append_naming_return":
                    return service_append_naming_return;
                case "service_append_naming_pattern":
                    return service_append_naming_pattern;
                case "service_append_naming_class":
                    return service_append_naming_class;
                case "service_append_naming_super":
                    return service_append_naming_super;
                case "service_append_naming_interface":
                    return service_append_naming_interface;
                case "service_append_naming_ignore_class":
                    return service_append_naming_ignore_class;
                case "service_append_naming_ignore_super":
                    return service_append_naming_ignore_super;
                case "service_append_naming_ignore_interface":
                    return service_append_naming_ignore_interface;
                case "service_append_naming_ignore_pattern":
                    return service_append_naming_ignore_pattern;

                // These last two named keys are not part of the ProfileSet map and can be read
                // only through GetValue.
                case "service_naming_by_http_header":
                    return service_naming_by_http_header;
                case "append_service_naming_by_http_header":
                    return append_service_naming_by_http_header;
                // Any key no case names ends here, including a null key, since a null string
                // matches no case label.
                default:
                    // Only keys that no case above names reach this lookup. An extension option
                    // registered under a built-in name such as "debug" is therefore never
                    // returned: the named field always wins.
                    if (_extensionOptions.ContainsKey(key))
                    {
                        // Read only after ContainsKey has confirmed the key, so this indexer is
                        // reached just for keys the collection reports it holds.
                        return _extensionOptions[key];
                    }

                    // A null result means either an unknown key or a known field whose value is
                    // null; callers cannot tell the two apart from the return value alone.
                    return null;
            }
        }

        /// <summary>
        /// Builds a new map and a new ProfileSet on every call from the current values of 48 rule
        /// fields. A field reassigned afterwards is not reflected in a set already returned, so
        /// call this again to pick up the change.
        /// </summary>
        public ProfileSet GetMethodProfileSet()
        {
            // SortedList orders entries by ProfileConfType, that is by the enum's underlying
            // numeric values and not by the order written here, so rearranging these lines changes
            // nothing. The initializer assigns through the indexer setter, so a repeated
            // ProfileConfType would overwrite the earlier entry without throwing; each type
            // appears once here. A null field is stored as a null value, which SortedList permits.
            SortedList<ProfileConfType, string[]> profileMap = new SortedList<ProfileConfType, string[]>
            {
                [ProfileConfType.service_user_param] = service_user_param,
                [ProfileConfType.service_guid_param] = service_guid_param,
                [ProfileConfType.service_user_return] = service_user_return,
                [ProfileConfType.service_guid_return] = service_guid_return,
                [ProfileConfType.transaction_client_ip_parameter] = transaction_client_ip_parameter,
                [ProfileConfType.transaction_client_ip_return] = transaction_client_ip_return,
                [ProfileConfType.profile_method_class] = profile_method_class,
                [ProfileConfType.profile_method_super] = profile_method_super,
                [ProfileConfType.profile_method_interface] = profile_method_interface,
                [ProfileConfType.profile_method_pattern] = profile_method_pattern,
                [ProfileConfType.profile_method_ignore_class] = profile_method_ignore_class,
                [ProfileConfType.profile_method_ignore_super] = profile_method_ignore_super,
                [ProfileConfType.profile_method_ignore_interface] = profile_method_ignore_interface,
                [ProfileConfType.profile_method_ignore_pattern] = profile_method_ignore_pattern,
                [ProfileConfType.profile_method_access] = profile_method_access,
                [ProfileConfType.profile_method_param] = profile_method_param,
                [ProfileConfType.profile_method_return] = profile_method_return,
                [ProfileConfType.profile_service_class] = profile_service_class,
                [ProfileConfType.profile_service_super] = profile_service_super,
                [ProfileConfType.profile_service_interface] = profile_service_interface,
                [ProfileConfType.profile_service_pattern] = profile_service_pattern,
                [ProfileConfType.profile_service_ignore_class] = profile_service_ignore_class,
                [ProfileConfType.profile_service_ignore_super] = profile_service_ignore_super,
                [ProfileConfType.profile_service_ignore_interface] = profile_service_ignore_interface,
                [ProfileConfType.profile_service_ignore_pattern] = profile_service_ignore_pattern,
                [ProfileConfType.profile_service_access] = profile_service_access,
                [ProfileConfType.profile_service_name_param] = profile_service_name_param,
                [ProfileConfType.profile_service_name_return] = profile_service_name_return,
                [ProfileConfType.profile_externalcall_name_param] = profile_externalcall_name_param,
                [ProfileConfType.profile_externalcall_name_return] = profile_externalcall_name_return,
                [ProfileConfType.profile_externalcall_class] = profile_externalcall_class,
                [ProfileConfType.profile_externalcall_super] = profile_externalcall_super,
                [ProfileConfType.profile_externalcall_interface] = profile_externalcall_interface,
                [ProfileConfType.profile_externalcall_pattern] = profile_externalcall_pattern,
                [ProfileConfType.profile_externalcall_ignore_class] = profile_externalcall_ignore_class,
                [ProfileConfType.profile_externalcall_ignore_super] = profile_externalcall_ignore_super,
                [ProfileConfType.profile_externalcall_ignore_interface] = profile_externalcall_ignore_interface,
                [ProfileConfType.profile_externalcall_ignore_pattern] = profile_externalcall_ignore_pattern,
                [ProfileConfType.service_append_naming_param] = service_append_naming_param,
                [ProfileConfType.service_append_naming_return] = service_append_naming_return,
                [ProfileConfType.service_append_naming_pattern] = service_append_naming_pattern,
                [ProfileConfType.service_append_naming_class] = service_append_naming_class,
                [ProfileConfType.service_append_naming_super] = service_append_naming_super,
                [ProfileConfType.service_append_naming_interface] = service_append_naming_interface,
                [ProfileConfType.service_append_naming_ignore_class] = service_append_naming_ignore_class,
                [ProfileConfType.service_append_naming_ignore_super] = service_append_naming_ignore_super,
                [ProfileConfType.service_append_naming_ignore_interface] = service_append_naming_ignore_interface,
                [ProfileConfType.service_append_naming_ignore_pattern] = service_append_naming_ignore_pattern
            };

            // ProfileSet receives the map itself; this method keeps no reference to it after
            // returning.
            return new ProfileSet(profileMap);
        }
    }
}
