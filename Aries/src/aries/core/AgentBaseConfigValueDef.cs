/*
 * Values for the same-named keys in AgentBaseConfigDef.
 */
namespace aries.core
{    
    public class AgentBaseConfigValueDef    //do not modify!
    {
        public const bool topology_mode = true;
        public const string topology_http_header_key = "X-J_HTTP_TUID_";
    }
}
