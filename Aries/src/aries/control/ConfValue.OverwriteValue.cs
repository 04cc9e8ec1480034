/*
 * Applies one configuration setting, given as a key and its text, to the matching field of the
 * ConfValue partial class. The key picks a case in one large switch. Each case either stores the
 * text unchanged or converts it with a helper chosen by the field's type: ToBool, ToInt32,
 * ToShort, ToInt64, ToByte, ToChar, ToStringArray, ToIntArray, ToConfigNoLockStringSet,
 * ToConfigStringDict or ToStarPatternMatchArray. Keys that match no case go, with their text, to
 * AddExtensionValue along with _extensionOptions. No case reads another setting's field, so calls
 * for different keys don't depend on each other's order, while a repeated key ends with whatever
 * its last call produced.
 */
using System.Collections.Concurrent;

namespace aries.control
{
    public partial class ConfValue
    {
        /**
	     * 파라미터로 받은 attribute가 정의되어 있으면 value를 변경한다
	     */
        public void OverwriteValue(string key, string txt)
        {
            // A C# switch on a string compares ordinally and is case-sensitive, so "Debug" or
            // "appList_WebApp" would not match their cases and would fall to the default branch. A
            // null key matches no case label and also reaches the default branch. Each named case
            // writes only the field whose name equals the key. This method takes no lock, so
            // readers on other threads may see a field before or after the assignment.
            switch (key)
            {
                // List-valued settings follow one shape: the field's current array is handed to
                // ToStringArray together with the text, and the array it returns replaces the
                // field reference. Anything the helper does with the old array or with empty text
                // is decided inside ToStringArray, not here.
                case "appList_webApp":
                    {
                        appList_webApp = ToStringArray(appList_webApp, txt);
                        break;
                    }
                // Boolean settings pass the text and a second flag to ToBool. That flag differs
                // from key to key (true here, false for keys such as enable_sapnco), so copying a
                // case as a template for a new key needs the right flag chosen for the new
                // setting.
                case "appList_autoSelect":
                    {
                        appList_autoSelect = ToBool(txt, true);
                        break;
                    }
                // The exclusion list is kept in its own field, separate from appList_webApp.
                // Setting one key doesn't change the other, and how the two lists combine is left
                // to the code that reads them.
                case "appList_exclude_webApp":
                    {
                        appList_exclude_webApp = ToStringArray(appList_exclude_webApp, txt);
                        break;
                    }
                // Plain string settings are assigned as received: no trimming, parsing or null
                // check happens in this method, so an empty or null txt is stored as is.
                case "custom_id_ruleset":
                    {
                        custom_id_ruleset = txt;
                        break;
                    }
                // The provider-name lists from here through InterSystemsCache are all handled the
                // same way through ToStringArray. Each key replaces only its own list, so
                // configuring one provider leaves the others as they were.
                case "PostgreSQL":
                    {
                        PostgreSQL = ToStringArray(PostgreSQL, txt);
                        break;
                    }
                case "ODPNET":
                    {
                        ODPNET = ToStringArray(ODPNET, txt);
                        break;
                    }
                case "ODPNETManaged":
                    {
                        ODPNETManaged = ToStringArray(ODPNETManaged, txt);
                        break;
                    }
                case "MicrosoftDataSqlClient":
                    {
                        MicrosoftDataSqlClient = ToStringArray(MicrosoftDataSqlClient, txt);
                        break;
                    }
                case "SqlXml":
                    {
                        SqlXml = ToStringArray(SqlXml, txt);
                        break;
                    }
                case "DB2":
                    {
                        DB2 = ToStringArray(DB2, txt);
                        break;
                    }
                case "SqlServerCe":
                    {
                        SqlServerCe = ToStringArray(SqlServerCe, txt);
                        break;
                    }
                // skipMethod is a list field like the provider lists: its current array and the
                // new text both go to ToStringArray, and the returned array becomes the field.
                case "skipMethod":
                    {
                        skipMethod = ToStringArray(skipMethod, txt);
                        break;
                    }
                // Same list handling as skipMethod. The field is reassigned rather than changed in
                // place, so a reader holding the earlier array reference keeps seeing the earlier
                // contents.
                case "excludeWellknownModule":
                    {
                        excludeWellknownModule = ToStringArray(excludeWellknownModule, txt);
                        break;
                    }
                // SAPNCO is a list, while enable_sapnco further down is a separate boolean.
                // Setting either key leaves the other unchanged.
                case "SAPNCO":
                    {
                        SAPNCO = ToStringArray(SAPNCO, txt);
                        break;
                    }
                case "SybaseAseClient":
                    {
                        SybaseAseClient = ToStringArray(SybaseAseClient, txt);
                        break;
                    }
                case "InterSystemsCache":
                    {
                        InterSystemsCache = ToStringArray(InterSystemsCache, txt);
                        break;
                    }
                // The flag passed to ToBool for this key is false, unlike appList_autoSelect
                // above, which passes true.
                case "enable_sapnco":
                    {
                        enable_sapnco = ToBool(txt, false);
                        break;
                    }
                // Integer settings call ToInt32 with the text and the DEFAULT_ constant of the
                // same name. No range check follows here, so zero or negative values are kept if
                // ToInt32 returns them. Only log_max_age and the two auto_stack_trace keys add
                // bounds after conversion.
                case "logger_buffer_size":
                    {
                        logger_buffer_size = ToInt32(txt, DEFAULT_LOGGER_BUFFER_SIZE);
                        break;
                    }
                case "enable_oracle_managed_perf_counter":
                    {
                        enable_oracle_managed_perf_counter = ToBool(txt, false);
                        break;
                    }
                // The resource_modification settings from here to
                // enable_resource_modification_directory_by_hotdeploy are set one key at a time.
                // Nothing here checks that they agree with each other, such as an exclude
                // directory lying inside a checked directory.
                case "enable_resource_modification_directory_unit_trace":
                    {
                        enable_resource_modification_directory_unit_trace = ToBool(txt, true);
                        break;
                    }
                // The interval is taken exactly as ToInt32 gives it. Unlike
                // auto_stack_trace_interval later, no lower bound is applied in this method.
                case "resource_modification_directory_check_interval":
                    {
                        resource_modification_directory_check_interval = ToInt32(txt, DEFAULT_RESOURCE_MODIFICATION_DIRECTORY_CHECK_INTERVAL);
                        break;
                    }
                // The directory, exclude-directory, file-extension and not-stored lists below all
                // use the same ToStringArray replacement. Each one's current array is handed in
                // with the new text.
                case "resource_modification_check_directory":
                    {
                        resource_modification_check_directory = ToStringArray(resource_modification_check_directory, txt);
                        break;
                    }
                case "resource_modification_check_exclude_directory":
                    {
                        resource_modification_check_exclude_directory = ToStringArray(resource_modification_check_exclude_directory, txt);
                        break;
                    }
                case "resource_modification_check_file_extension":
                    {
                        resource_modification_check_file_extension = ToStringArray(resource_modification_check_file_extension, txt);
                        break;
                    }
                case "not_stored_modification_check_directory":
                    {
                        not_stored_modification_check_directory = ToStringArray(not_stored_modification_check_directory, txt);
                        break;
                    }
                // The depth limit is not bounded here, so any integer ToInt32 returns, including
                // zero or a negative number, is stored.
                case "resource_modification_check_directory_depth_limit":
                    {
                        resource_modification_check_directory_depth_limit = ToInt32(txt, DEFAULT_RESOURCE_MODIFICATION_CHECK_DIRECTORY_DEPTH_LIMIT);
                        break;
                    }
                // The cache file path is kept as raw text. The path is not checked, created or
                // normalised in this method.
                case "resource_modification_check_directory_cache_file":
                    {
                        resource_modification_check_directory_cache_file = txt;
                        break;
                    }
                case "enable_resource_modification_directory_by_hotdeploy":
                    {
                        enable_resource_modification_directory_by_hotdeploy = ToBool(txt, false);
                        break;
                    }
                // fake_version is stored as raw text. Nothing here checks its format.
                case "fake_version":
                    {
                        fake_version = txt;
                        break;
                    }
                // The stop_ settings mix raw strings (stop_on_jit, stop_dump_action,
                // stop_on_exception) with one integer, stop_seconds. Only stop_seconds goes
                // through a conversion helper.
                case "stop_on_jit":
                    {
                        stop_on_jit = txt;
                        break;
                    }
                // stop_seconds falls back on DEFAULT_STOP_SECONDS in the ToInt32 call, and no
                // bound is applied afterwards.
                case "stop_seconds":
                    {
                        stop_seconds = ToInt32(txt, DEFAULT_STOP_SECONDS);
                        break;
                    }
                case "stop_dump_action":
                    {
                        stop_dump_action = txt;
                        break;
                    }
                case "stop_on_exception":
                    {
                        stop_on_exception = txt;
                        break;
                    }
                // auto_assigned_id is a list field and uses the same ToStringArray replacement as
                // the other lists.
                case "auto_assigned_id":
                    {
                        auto_assigned_id = ToStringArray(auto_assigned_id, txt);
                        break;
                    }
                // The module setting is stored verbatim as a string.
                case "aries_resolve_module":
                    {
                        aries_resolve_module = txt;
                        break;
                    }
                // The debugger and rejit flags are independent booleans with different second
                // flags: false for enable_with_debugger and true for enable_rejit.
                case "enable_with_debugger":
                    {
                        enable_with_debugger = ToBool(txt, false);
                        break;
                    }
                case "enable_rejit":
                    {
                        enable_rejit = ToBool(txt, true);
                        break;
                    }
                // debug is a plain boolean. It is separate from debugFlag and debugCommand further
                // down, which have their own fields and conversions.
                case "debug":
                    {
                        debug = ToBool(txt, false);
                        break;
                    }
                // Unlike ToStringArray, ToIntArray here gets only the text and a fresh empty
                // array, not the field's current value. The earlier contents of dump_packet_index
                // therefore play no part in the result. The new int[] { } is created on each call,
                // so no array instance is shared between calls.
                case "dump_packet_index":
                    {
                        dump_packet_index = ToIntArray(txt, new int[] { });
                        break;
                    }
                // The expected-packet list goes through ToStringArray with its current value, so
                // it is handled differently from dump_packet_index just above.
                case "dump_packet_expected":
                    {
                        dump_packet_expected = ToStringArray(dump_packet_expected, txt);
                        break;
                    }
                case "enable_dotnet_core_event_trace":
                    {
                        enable_dotnet_core_event_trace = ToBool(txt, false);
                        break;
                    }
                // logTimer keeps the camel-case key spelling. Because matching is case-sensitive,
                // the configuration must use exactly "logTimer".
                case "logTimer":
                    {
                        logTimer = ToInt32(txt, DEFAULT_LOGTIMER);
                        break;
                    }
                // debugFlag is a set, not an array: ToConfigNoLockStringSet gets the current set
                // and the text, and the returned set replaces the field.
                case "debugFlag":
                    {
                        debugFlag = ToConfigNoLockStringSet(debugFlag, txt);
                        break;
                    }
                // The debug command text is stored as given and is not run or parsed here.
                case "debugCommand":
                    {
                        debugCommand = txt;
                        break;
                    }
                // The type-filter, selfmon, log-change and pool-trace flags are separate booleans.
                // Their second flags to ToBool are false, false, false and true.
                case "ignore_loaded_type_filter":
                    {
                        ignore_loaded_type_filter = ToBool(txt, false);
                        break;
                    }
                case "enable_selfmon":
                    {
                        enable_selfmon = ToBool(txt, false);
                        break;
                    }
                case "enable_log_change_option":
                    {
                        enable_log_change_option = ToBool(txt, false);
                        break;
                    }
                case "enable_db_pool_trace":
                    {
                        enable_db_pool_trace = ToBool(txt, true);
                        break;
                    }
                // In the recorder_ group, each base recorder key passes true to ToBool and each
                // matching Debug key passes false. For example, recorder_SystemCpu passes true and
                // recorder_SystemCpuDebug passes false.
                case "recorder_ActiveServiceSummary":
                    {
                        recorder_ActiveServiceSummary = ToBool(txt, true);
                        break;
                    }
                // The key text "recorder_AgentThroughtput" must appear exactly with this spelling
                // in the configuration for this case to match.
                case "recorder_AgentThroughtput":
                    {
                        recorder_AgentThroughtput = ToBool(txt, true);
                        break;
                    }
                case "recorder_SystemCpu":
                    {
                        recorder_SystemCpu = ToBool(txt, true);
                        break;
                    }
                // The Debug variant is its own field. Turning it on does not set
                // recorder_SystemCpu, and turning recorder_SystemCpu off does not clear it.
                case "recorder_SystemCpuDebug":
                    {
                        recorder_SystemCpuDebug = ToBool(txt, false);
                        break;
                    }
                case "recorder_SystemCoreCpu":
                    {
                        recorder_SystemCoreCpu = ToBool(txt, true);
                        break;
                    }
                case "recorder_SystemCoreCpuDebug":
                    {
                        recorder_SystemCoreCpuDebug = ToBool(txt, false);
                        break;
                    }
                case "recorder_DBConnectionRecorder":
                    {
                        recorder_DBConnectionRecorder = ToBool(txt, true);
                        break;
                    }
                // Heap usage follows the same base/Debug pairing, with true for the base key and
                // false for recorder_HeapUsageDebug.
                case "recorder_HeapUsage":
                    {
                        recorder_HeapUsage = ToBool(txt, true);
                        break;
                    }
                case "recorder_HeapUsageDebug":
                    {
                        recorder_HeapUsageDebug = ToBool(txt, false);
                        break;
                    }
                case "recorder_SysMem":
                    {
                        recorder_SysMem = ToBool(txt, true);
                        break;
                    }
                case "recorder_SysMemDebug":
                    {
                        recorder_SysMemDebug = ToBool(txt, false);
                        break;
                    }
                // The platform-object, thread-count and disk recorders below each pass true to
                // ToBool and have no Debug variant in this switch.
                case "recorder_PlatformObject":
                    {
                        recorder_PlatformObject = ToBool(txt, true);
                        break;
                    }
                case "recorder_ThreadCount":
                    {
                        recorder_ThreadCount = ToBool(txt, true);
                        break;
                    }
                case "recorder_DiskOrPartitionCollector":
                    {
                        recorder_DiskOrPartitionCollector = ToBool(txt, true);
                        break;
                    }
                // The startup URL is stored as raw text and is not validated as a URL. The
                // duration and concurrency values that follow are separate integers with their own
                // DEFAULT_ constants.
                case "startup_url":
                    {
                        startup_url = txt;
                        break;
                    }
                case "startup_duration":
                    {
                        startup_duration = ToInt32(txt, DEFAULT_STARTUP_DURATION);
                        break;
                    }
                case "startup_concurrent":
                    {
                        startup_concurrent = ToInt32(txt, DEFAULT_STARTUP_CONCURRENT);
                        break;
                    }
                // adapter_revision is an integer, while the two adapter service settings after it
                // are raw strings.
                case "adapter_revision":
                    {
                        adapter_revision = ToInt32(txt, DEFAULT_ADAPTER_REVISION);
                        break;
                    }
                case "adapter_http_service":
                    {
                        adapter_http_service = txt;
                        break;
                    }
                case "adapter_service":
                    {
                        adapter_service = txt;
                        break;
                    }
                // debug_adapter_load is an independent boolean and does not change the adapter
                // fields above.
                case "debug_adapter_load":
                    {
                        debug_adapter_load = ToBool(txt, false);
                        break;
                    }
                case "enable_default_handler":
                    {
                        enable_default_handler = ToBool(txt, false);
                        break;
                    }
                // viewstate_trace passes true to ToBool. The threshold that follows is a separate
                // integer with no bound applied here.
                case "viewstate_trace":
                    {
                        viewstate_trace = ToBool(txt, true);
                        break;
                    }
                case "viewstate_trace_threshold":
                    {
                        viewstate_trace_threshold = ToInt32(txt, DEFAULT_VIEWSTATE_TRACE_THRESHOLD);
                        break;
                    }
                // The dump and exception-output flags below each have their own second flag to
                // ToBool: true for dump_http_query and output_exception_message, and false for the
                // others.
                case "dump_http_query":
                    {
                        dump_http_query = ToBool(txt, true);
                        break;
                    }
                case "dump_diagnostics_trace_output":
                    {
                        dump_diagnostics_trace_output = ToBool(txt, false);
                        break;
                    }
                case "output_exception_message":
                    {
                        output_exception_message = ToBool(txt, true);
                        break;
                    }
                case "ignore_abort_exception":
                    {
                        ignore_abort_exception = ToBool(txt, false);
                        break;
                    }
                // This flag is a plain boolean. Its effect on which thread sends data lies in the
                // code that reads it.
                case "send_transaction_in_application_thread":
                    {
                        send_transaction_in_application_thread = ToBool(txt, false);
                        break;
                    }
                // The start point is stored as raw text.
                case "application_start_point":
                    {
                        application_start_point = txt;
                        break;
                    }
                case "async_task_trace":
                    {
                        async_task_trace = ToBool(txt, false);
                        break;
                    }
                // The complus_ settings are separate booleans. complus_inplace_call_trace and
                // disable_complus_resource_leak pass true to ToBool, while the other three pass
                // false.
                case "complus_trace":
                    {
                        complus_trace = ToBool(txt, false);
                        break;
                    }
                case "complus_inplace_call_trace":
                    {
                        complus_inplace_call_trace = ToBool(txt, true);
                        break;
                    }
                case "enable_complus_as_external_call":
                    {
                        enable_complus_as_external_call = ToBool(txt, false);
                        break;
                    }
                case "enable_complus_ctor_dispose":
                    {
                        enable_complus_ctor_dispose = ToBool(txt, false);
                        break;
                    }
                case "disable_complus_resource_leak":
                    {
                        disable_complus_resource_leak = ToBool(txt, true);
                        break;
                    }
                // The remoting, webrequest and aspcompat trace flags each pass false to ToBool.
                case "netremoting_trace":
                    {
                        netremoting_trace = ToBool(txt, false);
                        break;
                    }
                case "webrequest_trace":
                    {
                        webrequest_trace = ToBool(txt, false);
                        break;
                    }
                case "aspcompat_trace":
                    {
                        aspcompat_trace = ToBool(txt, false);
                        break;
                    }
                // xmldoc_trace and xmldoc_trace_content are separate flags. Setting the content
                // flag does not turn on xmldoc_trace.
                case "xmldoc_trace":
                    {
                        xmldoc_trace = ToBool(txt, false);
                        break;
                    }
                case "xmldoc_trace_content":
                    {
                        xmldoc_trace_content = ToBool(txt, false);
                        break;
                    }
                // The URL patterns go through ToStarPatternMatchArray instead of ToStringArray,
                // with the field's current value handed in. The field therefore holds that
                // helper's pattern type rather than a plain string array.
                case "xmldoc_trace_content_url_patterns":
                    {
                        xmldoc_trace_content_url_patterns = ToStarPatternMatchArray(xmldoc_trace_content_url_patterns, txt);
                        break;
                    }
                // The maximum content length is an integer with no bound checked here.
                case "xmldoc_trace_content_max_length":
                    {
                        xmldoc_trace_content_max_length = ToInt32(txt, DEFAULT_XMLDOC_TRACE_CONTENT_MAX_LENGTH);
                        break;
                    }
                // The socket, smtp, wcf and WCF guid flags below all pass true to ToBool.
                case "trace_socket":
                    {
                        trace_socket = ToBool(txt, true);
                        break;
                    }
                case "enable_socket_wrapper":
                    {
                        enable_socket_wrapper = ToBool(txt, true);
                        break;
                    }
                case "smtp_send_trace":
                    {
                        smtp_send_trace = ToBool(txt, true);
                        break;
                    }
                case "wcf_trace":
                    {
                        wcf_trace = ToBool(txt, true);
                        break;
                    }
                case "enable_guid_in_wcf":
                    {
                        enable_guid_in_wcf = ToBool(txt, true);
                        break;
                    }
                // ToConfigStringDict gets only the text, not the current wcf_params. The new
                // dictionary is built from txt alone, and the old one is no longer referenced by
                // this field.
                case "wcf_params":
                    {
                        wcf_params = ToConfigStringDict(txt);
                        break;
                    }
                // The loadrequest and logtrace thresholds are plain integers, each with its own
                // DEFAULT_ constant.
                case "loadrequest_trace_threshold":
                    {
                        loadrequest_trace_threshold = ToInt32(txt, DEFAULT_LOADREQUEST_TRACE_THRESHOLD);
                        break;
                    }
                case "logtrace_threshold":
                    {
                        logtrace_threshold = ToInt32(txt, DEFAULT_LOGTRACE_THRESHOLD);
                        break;
                    }
                // Port settings go through ToInt32 only. Nothing here rejects values outside 0 to
                // 65535; that is left to ToInt32 or to the code that opens the port.
                case "aries_service_port":
                    {
                        aries_service_port = ToInt32(txt, DEFAULT_ARIES_SERVICE_PORT);
                        break;
                    }
                // The thread-pool and service-point settings are integers stored here. This method
                // only records the numbers and does not apply them to any pool or manager.
                case "set_min_worker_threads":
                    {
                        set_min_worker_threads = ToInt32(txt, DEFAULT_SET_MIN_WORKER_THREADS);
                        break;
                    }
                case "set_min_iocp_threads":
                    {
                        set_min_iocp_threads = ToInt32(txt, DEFAULT_SET_MIN_IOCP_THREADS);
                        break;
                    }
                case "set_service_point_manager":
                    {
                        set_service_point_manager = ToInt32(txt, DEFAULT_SET_SERVICE_POINT_MANAGER);
                        break;
                    }
                // domain_id, inst_id, alternative_inst_id and inst_id_pool use ToShort, so their
                // fields hold 16-bit signed values. How text outside -32768 to 32767 is treated is
                // decided inside ToShort.
                case "domain_id":
                    {
                        domain_id = ToShort(txt, DEFAULT_DOMAIN_ID);
                        break;
                    }
                case "inst_id":
                    {
                        inst_id = ToShort(txt, DEFAULT_INST_ID);
                        break;
                    }
                case "alternative_inst_id":
                    {
                        alternative_inst_id = ToShort(txt, DEFAULT_ALTERNATIVE_INST_ID);
                        break;
                    }
                // The server address is stored as raw text, and server_port plus the UDP
                // alive-check port are separate integers.
                case "server_address":
                    {
                        server_address = txt;
                        break;
                    }
                case "server_port":
                    {
                        server_port = ToInt32(txt, DEFAULT_SERVER_PORT);
                        break;
                    }
                case "server_alive_check_udp_port":
                    {
                        server_alive_check_udp_port = ToInt32(txt, DEFAULT_SERVER_ALIVE_CHECK_UDP_PORT);
                        break;
                    }
                case "inst_id_pool":
                    {
                        inst_id_pool = ToShort(txt, DEFAULT_INST_ID_POOL);
                        break;
                    }
                // daily_profiler_log passes false to ToBool, and log_rotation below passes true.
                case "daily_profiler_log":
                    {
                        daily_profiler_log = ToBool(txt, false);
                        break;
                    }
                // The log encoding name is stored as text and is not turned into an encoding
                // object here.
                case "log_encoding":
                    {
                        log_encoding = txt;
                        break;
                    }
                case "log_rotation":
                    {
                        log_rotation = ToBool(txt, true);
                        break;
                    }
                // log_max_age is converted with ToShort and then clamped between 0 and
                // DEFAULT_EXPIRE_DATE_FOR_WMONID_COOKIE. That constant is also the one
                // expire_date_for_wmonid_cookie uses, so changing it changes this upper bound too.
                case "log_max_age":
                    {
                        log_max_age = ToShort(txt, DEFAULT_LOG_MAX_AGE);
                        // Text that yields -5 is raised to 0 here, so the stored age is never
                        // negative.
                        if (log_max_age < 0)
                        {
                            log_max_age = 0;
                        }

                        // A value above DEFAULT_EXPIRE_DATE_FOR_WMONID_COOKIE is lowered to that
                        // constant, and a value at or below it is kept. For example, 3 stays 3 if
                        // the constant is larger than 3.
                        if (log_max_age > DEFAULT_EXPIRE_DATE_FOR_WMONID_COOKIE)
                            log_max_age = DEFAULT_EXPIRE_DATE_FOR_WMONID_COOKIE;

                        break;
                    }
                // log_max_size is the only setting here parsed as a 64-bit integer, and its second
                // argument is the literal 0 rather than a DEFAULT_ constant.
                case "log_max_size":
                    {
                        log_max_size = ToInt64(txt, 0);
                        break;
                    }
                // The log directory is stored as raw text and is not created or checked here.
                case "log_dir":
                    {
                        log_dir = txt;
                        break;
                    }
                // enable and enable_jit both pass true to ToBool and are set independently of each
                // other.
                case "enable":
                    {
                        enable = ToBool(txt, true);
                        break;
                    }
                case "enable_jit":
                    {
                        enable_jit = ToBool(txt, true);
                        break;
                    }
                // inst_name is stored as text. add_hostname_to_application_name below is a
                // separate boolean and does not change inst_name in this method.
                case "inst_name":
                    {
                        inst_name = txt;
                        break;
                    }
                case "add_hostname_to_application_name":
                    {
                        add_hostname_to_application_name = ToBool(txt, false);
                        break;
                    }
                // topology_mode passes true to ToBool, and the header key that follows is stored
                // as raw text.
                case "topology_mode":
                    {
                        topology_mode = ToBool(txt, true);
                        break;
                    }
                case "topology_http_header_key":
                    {
                        topology_http_header_key = txt;
                        break;
                    }
                // The HttpOnly and Secure cookie flags are separate booleans, each passing false
                // to ToBool.
                case "enable_http_only_for_wmonid_cookie":
                    {
                        enable_http_only_for_wmonid_cookie = ToBool(txt, false);
                        break;
                    }
                case "enable_secure_for_wmonid_cookie":
                    {
                        enable_secure_for_wmonid_cookie = ToBool(txt, false);
                        break;
                    }
                // This setting's DEFAULT_ constant also caps log_max_age above. The value parsed
                // here is not bounded in this method.
                case "expire_date_for_wmonid_cookie":
                    {
                        expire_date_for_wmonid_cookie = ToInt32(txt, DEFAULT_EXPIRE_DATE_FOR_WMONID_COOKIE);
                        break;
                    }
                // enable_network_encrypt passes false to ToBool and only sets the flag.
                case "enable_network_encrypt":
                    {
                        enable_network_encrypt = ToBool(txt, false);
                        break;
                    }
                // tcp_io_timeout passes the literal 8000 to ToInt32, not a DEFAULT_ constant, and
                // no bound is applied after conversion.
                case "tcp_io_timeout":
                    {
                        tcp_io_timeout = ToInt32(txt, 8000);
                        break;
                    }
                // The send-buffer size and the two thread counts are plain integers with their own
                // DEFAULT_ constants. Zero or negative results are not rejected here.
                case "tcp_send_buffer_size":
                    {
                        tcp_send_buffer_size = ToInt32(txt, DEFAULT_TCP_SEND_BUFFER_SIZE);
                        break;
                    }
                case "send_thread_count":
                    {
                        send_thread_count = ToInt32(txt, DEFAULT_SEND_THREAD_COUNT);
                        break;
                    }
                case "resp_thread_count":
                    {
                        resp_thread_count = ToInt32(txt, DEFAULT_RESP_THREAD_COUNT);
                        break;
                    }
                // The three enable_sherpa_ flags each pass false to ToBool. Turning on the
                // stored-procedure flag does not set enable_sherpa_mssql.
                case "enable_sherpa_oracle":
                    {
                        enable_sherpa_oracle = ToBool(txt, false);
                        break;
                    }
                case "enable_sherpa_mssql":
                    {
                        enable_sherpa_mssql = ToBool(txt, false);
                        break;
                    }
                case "enable_sherpa_mssql_stored_procedure":
                    {
                        enable_sherpa_mssql_stored_procedure = ToBool(txt, false);
                        break;
                    }
                // The three minimum SQL time settings are separate integers with their own
                // DEFAULT_ constants, and nothing here keeps them in any order relative to one
                // another.
                case "min_sql_time_to_collect":
                    {
                        min_sql_time_to_collect = ToInt32(txt, DEFAULT_MIN_SQL_TIME_TO_COLLECT);
                        break;
                    }
                case "min_sql_fetch_time_to_collect":
                    {
                        min_sql_fetch_time_to_collect = ToInt32(txt, DEFAULT_MIN_SQL_FETCH_TIME_TO_COLLECT);
                        break;
                    }
                case "min_sql_time_to_collect_parameter":
                    {
                        min_sql_time_to_collect_parameter = ToInt32(txt, DEFAULT_MIN_SQL_TIME_TO_COLLECT_PARAMETER);
                        break;
                    }
                // collect_db_open_close_message passes true to ToBool.
                case "collect_db_open_close_message":
                    {
                        collect_db_open_close_message = ToBool(txt, true);
                        break;
                    }
                // The four max_number_of_ limits are separate integers with no lower bound applied
                // here, so 0 or a negative value is kept if ToInt32 returns it.
                case "max_number_of_method":
                    {
                        max_number_of_method = ToInt32(txt, DEFAULT_MAX_NUMBER_OF_METHOD);
                        break;
                    }
                case "max_number_of_text":
                    {
                        max_number_of_text = ToInt32(txt, DEFAULT_MAX_NUMBER_OF_TEXT);
                        break;
                    }
                case "max_number_of_sql":
                    {
                        max_number_of_sql = ToInt32(txt, DEFAULT_MAX_NUMBER_OF_SQL);
                        break;
                    }
                case "max_number_of_stack":
                    {
                        max_number_of_stack = ToInt32(txt, DEFAULT_MAX_NUMBER_OF_STACK);
                        break;
                    }
                // The connection-leak flag passes false to ToBool. The fetch-warning count and the
                // stack-trace SQL time after it are plain integers.
                case "enable_connection_leak_trace":
                    {
                        enable_connection_leak_trace = ToBool(txt, false);
                        break;
                    }
                case "sql_fetch_warning_count":
                    {
                        sql_fetch_warning_count = ToInt32(txt, DEFAULT_SQL_FETCH_WARNING_COUNT);
                        break;
                    }
                case "stacktrace_by_sqltime":
                    {
                        stacktrace_by_sqltime = ToInt32(txt, DEFAULT_STACKTRACE_BY_SQLTIME);
                        break;
                    }
                // enable_parse_sql passes true and enable_parse_sql_tablename passes false. Each
                // is stored on its own field.
                case "enable_parse_sql":
                    {
                        enable_parse_sql = ToBool(txt, true);
                        break;
                    }
                case "enable_parse_sql_tablename":
                    {
                        enable_parse_sql_tablename = ToBool(txt, false);
                        break;
                    }

                // The additional request keys are a list and use the same ToStringArray
                // replacement as the other lists.
                case "url_additional_request_keys":
                    {
                        url_additional_request_keys = ToStringArray(url_additional_request_keys, txt);
                        break;
                    }
                // The cookie domain is stored as raw text.
                case "wmonid_cookie_domain":
                    {
                        wmonid_cookie_domain = txt;
                        break;
                    }
                // using_remote_address_for_wmonid passes false to ToBool and does not change the
                // header-key settings that follow.
                case "using_remote_address_for_wmonid":
                    {
                        using_remote_address_for_wmonid = ToBool(txt, false);
                        break;
                    }
                case "remote_address_header_key":
                    {
                        remote_address_header_key = txt;
                        break;
                    }
                // The delimiter is kept as a whole string, not reduced to a single character, so
                // multi-character delimiters reach the field unchanged.
                case "remote_address_header_key_delimiter":
                    {
                        remote_address_header_key_delimiter = txt;
                        break;
                    }
                // The header index is an integer with no range check here, so a negative or
                // oversized index is stored as ToInt32 returns it.
                case "remote_address_header_key_idx":
                    {
                        remote_address_header_key_idx = ToInt32(txt, DEFAULT_REMOTE_ADDRESS_HEADER_KEY_IDX);
                        break;
                    }
                // The user-agent flag passes true to ToBool. The guid header key that follows is
                // stored as raw text.
                case "enable_trace_http_user_agent":
                    {
                        enable_trace_http_user_agent = ToBool(txt, true);
                        break;
                    }
                case "guid_http_header_key":
                    {
                        guid_http_header_key = txt;
                        break;
                    }
                // enable_guid_from_txid passes false to ToBool. guid_max_length after it is an
                // integer with no bound applied here.
                case "enable_guid_from_txid":
                    {
                        enable_guid_from_txid = ToBool(txt, false);
                        break;
                    }
                case "guid_max_length":
                    {
                        guid_max_length = ToInt32(txt, DEFAULT_GUID_MAX_LENGTH);
                        break;
                    }
                // The method exception event passes false to ToBool, while the SQL and
                // external-call exception events pass true.
                case "enable_method_exception_event":
                    {
                        enable_method_exception_event = ToBool(txt, false);
                        break;
                    }
                case "enable_sql_exception_event":
                    {
                        enable_sql_exception_event = ToBool(txt, true);
                        break;
                    }
                case "enable_externalcall_exception_event":
                    {
                        enable_externalcall_exception_event = ToBool(txt, true);
                        break;
                    }
                // The SQL and MongoDB trace flags each pass true to ToBool.
                case "enable_sql_trace":
                    {
                        enable_sql_trace = ToBool(txt, true);
                        break;
                    }
                case "enable_mongodb_trace":
                    {
                        enable_mongodb_trace = ToBool(txt, true);
                        break;
                    }
                // ignore_sql_trace_service is a set built by ToConfigNoLockStringSet from the
                // current set and the text, like debugFlag.
                case "ignore_sql_trace_service":
                    {
                        ignore_sql_trace_service = ToConfigNoLockStringSet(ignore_sql_trace_service, txt);
                        break;
                    }
                // enable_multi_tier_trace passes true to ToBool.
                case "enable_multi_tier_trace":
                    {
                        enable_multi_tier_trace = ToBool(txt, true);
                        break;
                    }
                // The two MongoDB collection thresholds are separate integers with their own
                // DEFAULT_ constants.
                case "mongodb_collect_object_base_length":
                    {
                        mongodb_collect_object_base_length = ToInt32(txt, DEFAULT_MONGODB_COLLECT_OBJECT_BASE_LENGTH);
                        break;
                    }
                case "mongodb_collect_object_base_elapsed_time":
                    {
                        mongodb_collect_object_base_elapsed_time = ToInt32(txt, DEFAULT_MONGODB_COLLECT_OBJECT_BASE_ELAPSED_TIME);
                        break;
                    }
                // profile_http_header is a list, while profile_http_header_all is a separate flag.
                // Setting the flag does not clear or fill the list.
                case "profile_http_header":
                    {
                        profile_http_header = ToStringArray(profile_http_header, txt);
                        break;
                    }
                case "profile_http_header_all":
                    {
                        profile_http_header_all = ToBool(txt, false);
                        break;
                    }
                // The parameter and POST tracking lists use ToStringArray with their current
                // values. profile_http_value_length is a plain integer.
                case "profile_http_parameter":
                    {
                        profile_http_parameter = ToStringArray(profile_http_parameter, txt);
                        break;
                    }
                case "http_post_request_tracking_list":
                    {
                        http_post_request_tracking_list = ToStringArray(http_post_request_tracking_list, txt);
                        break;
                    }
                case "profile_http_value_length":
                    {
                        profile_http_value_length = ToInt32(txt, DEFAULT_PROFILE_HTTP_VALUE_LENGTH);
                        break;
                    }
                // The ignore-URL prefix and postfix lists are arrays, while ignore_url further
                // down is a set built with ToConfigNoLockStringSet. The three keys update three
                // different fields.
                case "ignore_url_post_request_parsing_prefix":
                    {
                        ignore_url_post_request_parsing_prefix = ToStringArray(ignore_url_post_request_parsing_prefix, txt);
                        break;
                    }
                case "ignore_url_postfix":
                    {
                        ignore_url_postfix = ToStringArray(ignore_url_postfix, txt);
                        break;
                    }
                // ignore_url goes through ToConfigNoLockStringSet with its current set, like
                // debugFlag and ignore_sql_trace_service.
                case "ignore_url":
                    {
                        ignore_url = ToConfigNoLockStringSet(ignore_url, txt);
                        break;
                    }
                case "ignore_url_prefix":
                    {
                        ignore_url_prefix = ToStringArray(ignore_url_prefix, txt);
                        break;
                    }
                // The complus call patterns and user-agent header lists are plain string arrays
                // replaced through ToStringArray.
                case "ignore_complus_call_pattern":
                    {
                        ignore_complus_call_pattern = ToStringArray(ignore_complus_call_pattern, txt);
                        break;
                    }
                case "ignore_user_agent_header":
                    {
                        ignore_user_agent_header = ToStringArray(ignore_user_agent_header, txt);
                        break;
                    }
                // The reject-log flag and the query-string flag each pass true to ToBool.
                case "enable_reject_log":
                    {
                        enable_reject_log = ToBool(txt, true);
                        break;
                    }
                case "include_query_string_in_reject_log":
                    {
                        include_query_string_in_reject_log = ToBool(txt, true);
                        break;
                    }
                // request_reject_type is a plain integer. The reject message and redirect URL
                // after it are stored as raw text.
                case "request_reject_type":
                    {
                        request_reject_type = ToInt32(txt, DEFAULT_REQUEST_REJECT_TYPE);
                        break;
                    }
                case "request_reject_message":
                    {
                        request_reject_message = txt;
                        break;
                    }
                case "request_reject_redirect_url":
                    {
                        request_reject_redirect_url = txt;
                        break;
                    }
                // ip_filter is a list field updated through ToStringArray.
                case "ip_filter":
                    {
                        ip_filter = ToStringArray(ip_filter, txt);
                        break;
                    }
                // ToIntArray gets the text and a new four-element array { 0, 1000, 3000, 8000 },
                // built on each call, so no instance is shared between calls. As with
                // dump_packet_index, the current active_interval is not passed in.
                case "active_interval":
                    {
                        active_interval = ToIntArray(txt, new int[] { 0, 1000, 3000, 8000 });
                        break;
                    }
                // The two dump_active_service values are separate integers with their own DEFAULT_
                // constants.
                case "dump_active_service":
                    {
                        dump_active_service = ToInt32(txt, DEFAULT_DUMP_ACTIVE_SERVICE);
                        break;
                    }
                case "dump_active_service_over_count":
                    {
                        dump_active_service_over_count = ToInt32(txt, DEFAULT_DUMP_ACTIVE_SERVICE_OVER_COUNT);
                        break;
                    }
                // The valrebex_front settings mix booleans (enable_valrebex_front,
                // enable_valrebex_front_hosting_url, valrebex_front_only, each passing false) with
                // raw strings. Setting a URL does not turn on its matching enable flag.
                case "enable_valrebex_front":
                    {
                        enable_valrebex_front = ToBool(txt, false);
                        break;
                    }
                case "valrebex_front_js":
                    {
                        valrebex_front_js = txt;
                        break;
                    }
                case "valrebex_front_response_url":
                    {
                        valrebex_front_response_url = txt;
                        break;
                    }
                case "enable_valrebex_front_hosting_url":
                    {
                        enable_valrebex_front_hosting_url = ToBool(txt, false);
                        break;
                    }
                case "valrebex_front_hosting_url":
                    {
                        valrebex_front_hosting_url = txt;
                        break;
                    }
                case "valrebex_front_only":
                    {
                        valrebex_front_only = ToBool(txt, false);
                        break;
                    }
                // The encoding name is stored as text and is not checked here.
                case "valrebex_front_encoding":
                    {
                        valrebex_front_encoding = txt;
                        break;
                    }

                // The queue size is an integer with no bound applied here.
                case "send_recv_queue_max_size":
                    {
                        send_recv_queue_max_size = ToInt32(txt, DEFAULT_SEND_RECV_QUEUE_MAX_SIZE);
                        break;
                    }
                // The dump directory is stored as raw text, and the call-stack limit after it is a
                // plain integer.
                case "service_dump_dir":
                    {
                        service_dump_dir = txt;
                        break;
                    }
                case "service_dump_callstack_limit":
                    {
                        service_dump_callstack_limit = ToInt32(txt, DEFAULT_SERVICE_DUMP_CALLSTACK_LIMIT);
                        break;
                    }
                // enable_auto_stack_trace passes false to ToBool. The threshold, interval and
                // count below are stored even while this flag is off.
                case "enable_auto_stack_trace":
                    {
                        enable_auto_stack_trace = ToBool(txt, false);
                        break;
                    }
                // The threshold passes the literal 8000 to ToInt32 and is then raised to at least
                // 3000. For example, 1000 becomes 3000, while 5000 and 8000 stay as they are.
                case "auto_stack_trace_threshold":
                    {
                        auto_stack_trace_threshold = ToInt32(txt, 8000);
                        if (auto_stack_trace_threshold < 3000)
                        {
                            auto_stack_trace_threshold = 3000;
                        }

                        break;
                    }
                // The interval is raised to at least 1000. For example, 500 becomes 1000 and 2000
                // stays 2000, whatever DEFAULT_AUTO_STACK_TRACE_INTERVAL is.
                case "auto_stack_trace_interval":
                    {
                        auto_stack_trace_interval = ToInt32(txt, DEFAULT_AUTO_STACK_TRACE_INTERVAL);
                        if (auto_stack_trace_interval < 1000)
                            auto_stack_trace_interval = 1000;
                        break;
                    }
                // The collect count has no lower bound here, unlike the threshold and interval
                // above.
                case "auto_stack_trace_collect_count":
                    {
                        auto_stack_trace_collect_count = ToInt32(txt, DEFAULT_AUTO_STACK_TRACE_COLLECT_COUNT);
                        break;
                    }
                // callstack_sourceinfo passes false to ToBool.
                case "callstack_sourceinfo":
                    {
                        callstack_sourceinfo = ToBool(txt, false);
                        break;
                    }
                // The instant-queue and auto-queue limits and callstack_timeout are separate
                // integers, each with its own DEFAULT_ constant and no bound applied here.
                case "callstack_max_instant_queue":
                    {
                        callstack_max_instant_queue = ToInt32(txt, DEFAULT_CALLSTACK_MAX_INSTANT_QUEUE);
                        break;
                    }
                case "callstack_max_auto_queue":
                    {
                        callstack_max_auto_queue = ToInt32(txt, DEFAULT_CALLSTACK_MAX_AUTO_QUEUE);
                        break;
                    }
                case "callstack_timeout":
                    {
                        callstack_timeout = ToInt32(txt, DEFAULT_CALLSTACK_TIMEOUT);
                        break;
                    }
                // The cluster and namespace are stored as raw text.
                case "kubernetes_cluster":
                    {
                        kubernetes_cluster = txt;
                        break;
                    }
                case "kubernetes_namespace":
                    {
                        kubernetes_namespace = txt;
                        break;
                    }
                // The regular expression is kept as raw text and is not compiled or checked here,
                // so a malformed pattern is still stored.
                case "replace_url_regex":
                    {
                        replace_url_regex = txt;
                        break;
                    }
                // profile_max_size is an integer. The profile_ CPU and member flags after it each
                // have their own second flag to ToBool.
                case "profile_max_size":
                    {
                        profile_max_size = ToInt32(txt, DEFAULT_PROFILE_MAX_SIZE);
                        break;
                    }
                case "profile_method_cpu":
                    {
                        profile_method_cpu = ToBool(txt, false);
                        break;
                    }
                case "profile_db_cpu":
                    {
                        profile_db_cpu = ToBool(txt, true);
                        break;
                    }
                case "profile_externalcall_cpu":
                    {
                        profile_externalcall_cpu = ToBool(txt, true);
                        break;
                    }
                case "profile_cpu":
                    {
                        profile_cpu = ToBool(txt, true);
                        break;
                    }
                case "profile_compiler_generated":
                    {
                        profile_compiler_generated = ToBool(txt, false);
                        break;
                    }
                case "profile_getset_property":
                    {
                        profile_getset_property = ToBool(txt, false);
                        break;
                    }
                case "profile_dynamic":
                    {
                        profile_dynamic = ToBool(txt, true);
                        break;
                    }
                // repetitive_call_reject_type uses ToByte with the literal 1, so the field holds a
                // byte.
                case "repetitive_call_reject_type":
                    {
                        repetitive_call_reject_type = ToByte(txt, 1);
                        break;
                    }
                // The repetitive-call flags below each pass false to ToBool and are stored
                // separately from the IP lists and limits that follow.
                case "repetitive_call_check_only_transaction_without_wmonid":
                    {
                        repetitive_call_check_only_transaction_without_wmonid = ToBool(txt, false);
                        break;
                    }
                case "enable_repetitive_call_observation":
                    {
                        enable_repetitive_call_observation = ToBool(txt, false);
                        break;
                    }
                // The allowed and blocked IP lists are separate arrays, each updated through
                // ToStringArray. Nothing here checks whether an address appears in both.
                case "repetitive_call_allowed_ip_address":
                    {
                        repetitive_call_allowed_ip_address = ToStringArray(repetitive_call_allowed_ip_address, txt);
                        break;
                    }
                case "repetitive_call_blocked_ip_address":
                    {
                        repetitive_call_blocked_ip_address = ToStringArray(repetitive_call_blocked_ip_address, txt);
                        break;
                    }
                // The limit count and check time are integers with their own DEFAULT_ constants.
                // The redirect URL and message are raw text.
                case "repetitive_call_limit_count":
                    {
                        repetitive_call_limit_count = ToInt32(txt, DEFAULT_REPETITIVE_CALL_LIMIT_COUNT);
                        break;
                    }
                case "repetitive_call_check_only_same_url_call":
                    {
                        repetitive_call_check_only_same_url_call = ToBool(txt, false);
                        break;
                    }
                case "repetitive_call_reject_redirect_url":
                    {
                        repetitive_call_reject_redirect_url = txt;
                        break;
                    }
                case "repetitive_call_check_second_time":
                    {
                        repetitive_call_check_second_time = ToInt32(txt, DEFAULT_REPETITIVE_CALL_CHECK_SECOND_TIME);
                        break;
                    }
                case "repetitive_call_reject_message":
                    {
                        repetitive_call_reject_message = txt;
                        break;
                    }
                // The method parameter, method return and SQL bind-parameter lengths are separate
                // integers with no bound applied here.
                case "profile_method_parameter_value_length":
                    {
                        profile_method_parameter_value_length = ToInt32(txt, DEFAULT_PROFILE_METHOD_PARAMETER_VALUE_LENGTH);
                        break;
                    }
                case "profile_method_return_value_length":
                    {
                        profile_method_return_value_length = ToInt32(txt, DEFAULT_PROFILE_METHOD_RETURN_VALUE_LENGTH);
                        break;
                    }
                case "sql_profile_bind_param_length":
                    {
                        sql_profile_bind_param_length = ToInt32(txt, DEFAULT_SQL_PROFILE_BIND_PARAM_LENGTH);
                        break;
                    }
                // The naming-on-first-execute and nested external-call flags each pass false to
                // ToBool.
                case "service_append_naming_use_first_execute":
                    {
                        service_append_naming_use_first_execute = ToBool(txt, false);
                        break;
                    }
                case "profile_externalcall_nested":
                    {
                        profile_externalcall_nested = ToBool(txt, false);
                        break;
                    }
                // The four _ntype settings use ToChar with 'F', so each field holds a single char.
                case "profile_service_ntype":
                    {
                        profile_service_ntype = ToChar(txt, 'F');
                        break;
                    }
                case "profile_externalcall_ntype":
                    {
                        profile_externalcall_ntype = ToChar(txt, 'F');
                        break;
                    }
                case "profile_service_append_ntype":
                    {
                        profile_service_append_ntype = ToChar(txt, 'F');
                        break;
                    }
                case "service_append_naming_ntype":
                    {
                        service_append_naming_ntype = ToChar(txt, 'F');
                        break;
                    }
                // The service user, guid and client-IP parameter and return lists all use
                // ToStringArray with their current arrays.
                case "service_user_param":
                    {
                        service_user_param = ToStringArray(service_user_param, txt);
                        break;
                    }
                case "service_guid_param":
                    {
                        service_guid_param = ToStringArray(service_guid_param, txt);
                        break;
                    }
                case "service_user_return":
                    {
                        service_user_return = ToStringArray(service_user_return, txt);
                        break;
                    }
                case "service_guid_return":
                    {
                        service_guid_return = ToStringArray(service_guid_return, txt);
                        break;
                    }
                case "transaction_client_ip_parameter":
                    {
                        transaction_client_ip_parameter = ToStringArray(transaction_client_ip_parameter, txt);
                        break;
                    }
                case "transaction_client_ip_return":
                    {
                        transaction_client_ip_return = ToStringArray(transaction_client_ip_return, txt);
                        break;
                    }
                // The profile_method_ settings from here to profile_method_return are lists that
                // include or ignore by class, super, interface, pattern, access, parameter and
                // return. Each key replaces only its own array.
                case "profile_method_class":
                    {
                        profile_method_class = ToStringArray(profile_method_class, txt);
                        break;
                    }
                case "profile_method_super":
                    {
                        profile_method_super = ToStringArray(profile_method_super, txt);
                        break;
                    }
                case "profile_method_interface":
                    {
                        profile_method_interface = ToStringArray(profile_method_interface, txt);
                        break;
                    }
                case "profile_method_pattern":
                    {
                        profile_method_pattern = ToStringArray(profile_method_pattern, txt);
                        break;
                    }
                case "profile_method_ignore_class":
                    {
                        profile_method_ignore_class = ToStringArray(profile_method_ignore_class, txt);
                        break;
                    }
                case "profile_method_ignore_super":
                    {
                        profile_method_ignore_super = ToStringArray(profile_method_ignore_super, txt);
                        break;
                    }
                case "profile_method_ignore_interface":
                    {
                        profile_method_ignore_interface = ToStringArray(profile_method_ignore_interface, txt);
                        break;
                    }
                case "profile_method_ignore_pattern":
                    {
                        profile_method_ignore_pattern = ToStringArray(profile_method_ignore_pattern, txt);
                        break;
                    }
                case "profile_method_access":
                    {
                        profile_method_access = ToStringArray(profile_method_access, txt);
                        break;
                    }
                case "profile_method_param":
                    {
                        profile_method_param = ToStringArray(profile_method_param, txt);
                        break;
                    }
                case "profile_method_return":
                    {
                        profile_method_return = ToStringArray(profile_method_return, txt);
                        break;
                    }
                // The profile_service_ lists mirror the method lists above with their own fields,
                // so service settings leave the method lists unchanged.
                case "profile_service_class":
                    {
                        profile_service_class = ToStringArray(profile_service_class, txt);
                        break;
                    }
                case "profile_service_super":
                    {
                        profile_service_super = ToStringArray(profile_service_super, txt);
                        break;
                    }
                case "profile_service_interface":
                    {
                        profile_service_interface = ToStringArray(profile_service_interface, txt);
                        break;
                    }
                case "profile_service_pattern":
                    {
                        profile_service_pattern = ToStringArray(profile_service_pattern, txt);
                        break;
                    }
                case "profile_service_ignore_class":
                    {
                        profile_service_ignore_class = ToStringArray(profile_service_ignore_class, txt);
                        break;
                    }
                case "profile_service_ignore_super":
                    {
                        profile_service_ignore_super = ToStringArray(profile_service_ignore_super, txt);
                        break;
                    }
                case "profile_service_ignore_interface":
                    {
                        profile_service_ignore_interface = ToStringArray(profile_service_ignore_interface, txt);
                        break;
                    }
                case "profile_service_ignore_pattern":
                    {
                        profile_service_ignore_pattern = ToStringArray(profile_service_ignore_pattern, txt);
                        break;
                    }
                case "profile_service_access":
                    {
                        profile_service_access = ToStringArray(profile_service_access, txt);
                        break;
                    }
                case "profile_service_name_param":
                    {
                        profile_service_name_param = ToStringArray(profile_service_name_param, txt);
                        break;
                    }
                case "profile_service_name_return":
                    {
                        profile_service_name_return = ToStringArray(profile_service_name_return, txt);
                        break;
                    }
                // The external-call name and filter lists follow the same ToStringArray
                // replacement and are stored apart from the method and service lists.
                case "profile_externalcall_name_param":
                    {
                        profile_externalcall_name_param = ToStringArray(profile_externalcall_name_param, txt);
                        break;
                    }
                case "profile_externalcall_name_return":
                    {
                        profile_externalcall_name_return = ToStringArray(profile_externalcall_name_return, txt);
                        break;
                    }
                case "profile_externalcall_class":
                    {
                        profile_externalcall_class = ToStringArray(profile_externalcall_class, txt);
                        break;
                    }
                case "profile_externalcall_super":
                    {
                        profile_externalcall_super = ToStringArray(profile_externalcall_super, txt);
                        break;
                    }
                case "profile_externalcall_interface":
                    {
                        profile_externalcall_interface = ToStringArray(profile_externalcall_interface, txt);
                        break;
                    }
                case "profile_externalcall_pattern":
                    {
                        profile_externalcall_pattern = ToStringArray(profile_externalcall_pattern, txt);
                        break;
                    }
                case "profile_externalcall_ignore_class":
                    {
                        profile_externalcall_ignore_class = ToStringArray(profile_externalcall_ignore_class, txt);
                        break;
                    }
                case "profile_externalcall_ignore_super":
                    {
                        profile_externalcall_ignore_super = ToStringArray(profile_externalcall_ignore_super, txt);
                        break;
                    }
                case "profile_externalcall_ignore_interface":
                    {
                        profile_externalcall_ignore_interface = ToStringArray(profile_externalcall_ignore_interface, txt);
                        break;
                    }
                case "profile_externalcall_ignore_pattern":
                    {
                        profile_externalcall_ignore_pattern = ToStringArray(profile_externalcall_ignore_pattern, txt);
                        break;
                    }
                // The service_append_naming_ lists are separate fields from the profile_service_
                // lists, even where the suffixes (class, super, interface, pattern) match.
                case "service_append_naming_param":
                    {
                        service_append_naming_param = ToStringArray(service_append_naming_param, txt);
                        break;
                    }
                case "service_append_naming_return":
                    {
                        service_append_naming_return = ToStringArray(service_append_naming_return, txt);
                        break;
                    }
                case "service_append_naming_pattern":
                    {
                        service_append_naming_pattern = ToStringArray(service_append_naming_pattern, txt);
                        break;
                    }
                case "service_append_naming_class":
                    {
                        service_append_naming_class = ToStringArray(service_append_naming_class, txt);
                        break;
                    }
                case "service_append_naming_super":
                    {
                        service_append_naming_super = ToStringArray(service_append_naming_super, txt);
                        break;
                    }
                case "service_append_naming_interface":
                    {
                        service_append_naming_interface = ToStringArray(service_append_naming_interface, txt);
                        break;
                    }
                case "service_append_naming_ignore_class":
                    {
                        service_append_naming_ignore_class = ToStringArray(service_append_naming_ignore_class, txt);
                        break;
                    }
                case "service_append_naming_ignore_super":
                    {
                        service_append_naming_ignore_super = ToStringArray(service_append_naming_ignore_super, txt);
                        break;
                    }
                case "service_append_naming_ignore_interface":
                    {
                        service_append_naming_ignore_interface = ToStringArray(service_append_naming_ignore_interface, txt);
                        break;
                    }
                case "service_append_naming_ignore_pattern":
                    {
                        service_append_naming_ignore_pattern = ToStringArray(service_append_naming_ignore_pattern, txt);
                        break;
                    }
                // service_naming_by_http_header is a single raw string, while
                // append_service_naming_by_http_header is a list through ToStringArray.
                case "service_naming_by_http_header":
                    {
                        service_naming_by_http_header = txt;
                        break;
                    }
                case "append_service_naming_by_http_header":
                    {
                        append_service_naming_by_http_header = ToStringArray(append_service_naming_by_http_header, txt);
                        break;
                    }
                // Any key not matched above, including a null key or a known name in a different
                // letter case, ends up here instead of in a named field.
                default:
                    {
                        // The key and raw text go to AddExtensionValue together with
                        // _extensionOptions. How duplicates or empty values are stored there is
                        // decided inside that method.
                        AddExtensionValue(_extensionOptions, key, txt);
                    }
                    break;
            }
        }
    }
}
