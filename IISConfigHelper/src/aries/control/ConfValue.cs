/*
 * Decides which configuration keys may repeat. IsMultiValue returns true for a fixed,
 * case-sensitive set of key names. JavaProperties.ProcessLine uses that answer to append each
 * occurrence of such a key to a list instead of overwriting a single value. DEBUGFLAGS holds
 * string constants for debug flag names.
 */
namespace aries.control
{
    internal class ConfValue
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so 'debugflag' or 'IGNORE_URL' is not multi-value
        /// and keeps only its last value. Adding a key here changes where its values live:
        /// JavaProperties then stores them only in its list dictionary, so Get on that key returns
        /// null and readers must use GetList or GetAsStringList.
        /// </summary>
        public static bool IsMultiValue(string key)
        {
            // Each listed key collects all of its lines. Each line's value can itself be a
            // bracketed comma list, which GetAsStringList splits further.
            switch (key)
            {
                case "appList_webApp":
                case "appList_exclude_webApp":
                case "PostgreSQL":
                case "ODPNET":
                case "ODPNETManaged":
                case "MicrosoftDataSqlClient":
                case "SqlXml":
                case "DB2":
                case "SqlServerCe":
                case "skipMethod":
                case "excludeWellknownModule":
                case "SAPNCO":
                case "SybaseAseClient":
                case "InterSystemsCache":
                case "resource_modification_check_directory":
                case "resource_modification_check_exclude_directory":
                case "resource_modification_check_file_extension":
                case "not_stored_modification_check_directory":
                case "auto_assigned_id":
                case "dump_packet_expected":
                case "debugFlag":
                case "startup_url":
                case "xmldoc_trace_content_url_patterns":
                case "url_additional_request_keys":
                case "ignore_sql_trace_service":
                case "profile_http_header":
                case "profile_http_parameter":
                case "http_post_request_tracking_list":
                case "ignore_url_post_request_parsing_prefix":
                case "ignore_url_postfix":
                case "ignore_url":
                case "ignore_url_prefix":
                case "ignore_complus_call_pattern":
                case "ignore_user_agent_header":
                case "ip_filter":
                case "repetitive_call_allowed_ip_address":
                case "repetitive_call_blocked_ip_address":
                case "service_user_param":
                case "service_guid_param":
                case "service_user_return":
                case "service_guid_return":
                case "transaction_client_ip_parameter":
                case "transaction_client_ip_return":
                case "profile_method_class":
                case "profile_method_super":
                case "profile_method_interface":
                case "profile_method_pattern":
                case "profile_method_ignore_class":
                case "profile_method_ignore_super":
                case "profile_method_ignore_interface":
                case "profile_method_ignore_pattern":
                case "profile_method_access":
                case "profile_method_param":
                case "profile_method_return":
                case "profile_service_class":
                case "profile_service_super":
                case "profile_service_interface":
                case "profile_service_pattern":
                case "profile_service_ignore_class":
                case "profile_service_ignore_super":
                case "profile_service_ignore_interface":
                case "profile_service_ignore_pattern":
                case "profile_service_access":
                case "profile_service_name_param":
                case "profile_service_name_return":
                case "profile_externalcall_name_param":
                case "profile_externalcall_name_return":
                case "profile_externalcall_class":
                case "profile_externalcall_super":
                case "profile_externalcall_interface":
                case "profile_externalcall_pattern":
                case "profile_externalcall_ignore_class":
                case "profile_externalcall_ignore_super":
                case "profile_externalcall_ignore_interface":
                case "profile_externalcall_ignore_pattern":
                case "service_append_naming_param":
                case "service_append_naming_return":
                case "service_append_naming_pattern":
                case "service_append_naming_class":
                case "service_append_naming_super":
                case "service_append_naming_interface":
                case "service_append_naming_ignore_class":
                case "service_append_naming_ignore_super":
                case "service_append_naming_ignore_interface":
                case "service_append_naming_ignore_pattern":
                case "append_service_naming_by_http_header":
                    return true;
            }

            // Any unlisted key falls through to false, and so does null, because a switch on a
            // null string takes no case.
            return false;
        }

        /// <summary>
        /// String constants for debug flag names. debugFlag is listed above as multi-value, so
        /// every debugFlag line in a file is kept.
        /// </summary>
        public class DEBUGFLAGS
        {
            public const string LogAll = "All";
            public const string LogFileLoaded = "LogFile.Loaded";
            public const string SessionConnected = "Session.Connected";
            public const string SessionDisconnected = "Session.Disconnected";
            public const string SessionRequest = "Session.Request";
            public const string AgentFiles = "Agent.Files";
            public const string NamedPipe = "NamedPipe.Perf";
            public const string NativeClassLoaded = "Native.ClassLoaded";
            public const string RejitModified = "Rejit.Modified";
            public const string WCFShowHandler = "WCF.showHandler";
            public const string ThreadStack = "Core.ThreadStack";
            public const string DebugDump = "DebugDump.Info";
        }
    }
}
