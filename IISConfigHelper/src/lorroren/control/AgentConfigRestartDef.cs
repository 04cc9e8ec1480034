/*
 * Decides whether a configuration key name belongs to one fixed set, returning true for a listed
 * name and false for anything else. The set is held entirely in the case labels of a single string
 * switch, so adding or removing a name means editing that list. Matching is the exact, ordinal
 * comparison that a C# string switch performs, with no trimming and no change of case.
 */
using System;

namespace lorroren.control
{
    class AgentConfigRestartDef
    {
        /// <summary>
        /// A null value matches no case label and falls to default, so it returns false without
        /// throwing.
        /// </summary>
        public static Boolean hasName(string value)
        {
            
        // Case matters: "PostgreSQL" returns true but "postgresql" or " PostgreSQL" returns false,
        // because no label equals them exactly.
        switch (value)
        {
            // Every label here falls through to the one return true, so a new name needs only
            // another case line, and repeating a label that is already present stops the file from
            // compiling.
            case "PostgreSQL":
            case "ODPNET":
            case "SqlXml":
            case "SAPNCO":
            case "ODPNETManaged":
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
               return true;
            // Any name not written above reaches this branch, so a misspelled key cannot be told
            // apart from a name that was never in the set.
            default:
               return false;    

        };
        }
    }
}
