/*
 * Names the configuration lists the agent reads for profiling: service naming from user or guid
 * parameters and returns, client ip, and class, super, interface and pattern rules with ignore
 * variants.
 */
namespace aries.control
{
    public enum ProfileConfType
    {
        service_user_param,
        service_guid_param,
        service_user_return,
        service_guid_return,
        transaction_client_ip_parameter,
        transaction_client_ip_return,
        /// <summary>
        /// The explicit 6 matches the implicit numbering after the first six members. Each later
        /// member counts up by one, ending with service_append_naming_ignore_pattern at 47, so
        /// inserting a member shifts every value after it.
        /// </summary>
        profile_method_class = 6,
        profile_method_super,
        profile_method_interface,
        profile_method_pattern,
        profile_method_ignore_class,
        profile_method_ignore_super,
        profile_method_ignore_interface,
        profile_method_ignore_pattern,
        profile_method_access,
        profile_method_param,
        profile_method_return,
        profile_service_class,
        profile_service_super,
        profile_service_interface,
        profile_service_pattern,
        profile_service_ignore_class,
        profile_service_ignore_super,
        profile_service_ignore_interface,
        profile_service_ignore_pattern,
        profile_service_access,
        profile_service_name_param,
        profile_service_name_return,
        profile_externalcall_name_param,
        profile_externalcall_name_return,
        profile_externalcall_class,
        profile_externalcall_super,
        profile_externalcall_interface,
        profile_externalcall_pattern,
        profile_externalcall_ignore_class,
        profile_externalcall_ignore_super,
        profile_externalcall_ignore_interface,
        profile_externalcall_ignore_pattern,
        service_append_naming_param,
        service_append_naming_return,
        service_append_naming_pattern,
        service_append_naming_class,
        service_append_naming_super,
        service_append_naming_interface,
        service_append_naming_ignore_class,
        service_append_naming_ignore_super,
        service_append_naming_ignore_interface,
        service_append_naming_ignore_pattern
    }
}
