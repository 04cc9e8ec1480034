namespace aries.core
{
    /// <summary>
    /// Names of agent configuration keys; renaming a value changes which key is looked up.
    /// </summary>
    public class AgentBaseConfigDef    //do not modify!
    {
        /**
        * true or false
        */
        public const string enable = "enable";
        /**
         * paht of configuration file
         */
        public const string config_dir = "config_dir";

        /**
         * Domain oid for an agent to setup.
         */
        public const string domain_id = "domain_id";

        /**
         * instance oid for an agent to setup<br/>
         * instance oid의 구분 범위는 하나의 domain 안에서이다.
         */
        public const string inst_id = "inst_id";
        /**
         * System environment variable name<br/>
         * If inst_id is configured as auto, this parameter is used to extract inst_id pool from system environment variables
         */
        public const string inst_id_pool = "inst_id_pool";

        /**
         * Ordinal number of the agent object<br/>
         * An agent object is displayed only when this number is configured.
         */
        public const string agent_id = "agent_id";
        /**
         * agent name for visual identification
         */
        public const string agent_name = "agent_name";

        /**
         * log file encoding
         */
        public const string log_encoding = "log_encoding";

        /**
         * log file split rotation<br/>
         * daily / hourly
         */
        public const string log_rotation = "log_rotation";

        /**
         * log file level<br/>
         * fail / info / debug /trace
         */
        public const string log_level = "log_level";

        /**
         * ignoring log message classname<br>
         * comma-seperated classnames to ignore system log messages
         */
        public const string log_ignore = "log_ignore";

        /**
         * whether the topology is hosted or on-premise
         */
        public const string topology_mode = "topology_mode";

        /**
         * configuration of custom request-header key of TUID, 
         * which can be used with topology_mode = onpremise
         */
        public const string topology_http_header_key = "topology_http_header_key";

        /**
         * an agent maintain server IP address
         */
        public const string server_address = "server_address";

        /**
         * an agent maintain server port
         */
        public const string server_port = "server_port";
    }
}
