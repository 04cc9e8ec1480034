/*
 * Names profile configuration settings as one enum, grouped by prefix into service and client-IP,
 * method, service, external-call and service-naming entries, most groups pairing parameter or
 * return items with include and ignore filters by class, super, interface or pattern.
 */
using System.Windows.Forms;


namespace lorroren.control
{
    public enum ProfileConfType
    {
        /// <summary>
        /// Values are implicit and follow declaration order from 0, so inserting or reordering
        /// members shifts every later value.
        /// </summary>
        service_user_param,
        service_guid_param,
        service_user_return,
        service_guid_return,
        transaction_client_ip_parameter,
        transaction_client_ip_return,

        /// <summary>
        /// The method group starts at value 6.
        /// </summary>
        profile_method_class,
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

        /// <summary>
        /// External-call entries start at 28 and, unlike the method and service groups, have no
        /// access entry.
        /// </summary>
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

        /// <summary>
        /// Naming entries run from 38 to 47, the last value.
        /// </summary>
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
