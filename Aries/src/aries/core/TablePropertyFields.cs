/*
 * String keys for table properties. start and the two collection_ trace count keys repeat text
 * from ParameterFields, and agent_id matches AgentBaseConfigDef.agent_id.
 */
namespace aries.core
{
    public class TablePropertyFields    //do not modify!
    {
        public const string total = "total";
        public const string start = "start";
        public const string collection_minimum_trace_count = "collection_minimum_trace_count";
        public const string collection_auto_stack_trace_count = "collection_auto_stack_trace_count";
        public const string dir = "dir";
        public const string ip = "ip";
        public const string agent_id = "agent_id";
        public const string short_name = "short_name";
    }
}
